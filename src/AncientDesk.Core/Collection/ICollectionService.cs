using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Collection;

/// <summary>
/// Owns collection coins together with their images and provenance.
/// </summary>
public interface ICollectionService
{
    Task<IReadOnlyList<CollectionCoin>> GetAllAsync(CancellationToken ct = default);
    Task<CollectionCoin?> GetByIdAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Returns the id of the new coin.
    /// </summary>
    Task<Guid> AddAsync(CollectionCoin coin, CancellationToken ct = default);
    Task UpdateAsync(CollectionCoin coin, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);

    /// <summary>Removes the current collection image (if any), stores the new one, links it.</summary>
    Task ReplaceImageAsync(Guid coinId, ImageAsset image, CancellationToken ct = default);

    /// <summary>
    /// Takes the whole provenance list for the coin at once; an empty sequence leaves it with no
    /// events.
    /// </summary>
    Task SetProvenanceAsync(Guid coinId, IEnumerable<ProvenanceEvent> events, CancellationToken ct = default);
    /// <summary>Suggests the next free inventory number.</summary>
    Task<string> SuggestInventoryNumberAsync(CancellationToken ct = default);

    /// <summary>Coins that have at least one provenance event.</summary>
    Task<IReadOnlyList<CollectionCoin>> GetWithProvenanceAsync(CancellationToken ct = default);

    /// <summary>Coins marked for sale.</summary>
    Task<IReadOnlyList<CollectionCoin>> GetForSaleAsync(CancellationToken ct = default);
}
