using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Catalogue;

/// <summary>
/// The wishlist: catalogue types flagged as wanted.
/// </summary>
public interface IWishlistService
{
    /// <summary>Wanted types with their images eagerly loaded.</summary>
    Task<IReadOnlyList<CoinType>> GetWantedAsync(CancellationToken ct = default);

    /// <summary>Ids of every type on the wishlist.</summary>
    Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default);

    /// <summary>Whether this type is currently on the wishlist.</summary>
    Task<bool> IsWantedAsync(Guid coinTypeId, CancellationToken ct = default);

    /// <summary>Adds (<paramref name="wanted"/> = true) or removes the type from the wishlist.</summary>
    Task SetWantedAsync(Guid coinTypeId, bool wanted, CancellationToken ct = default);
}
