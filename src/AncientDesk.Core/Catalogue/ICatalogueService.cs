using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Catalogue;

/// <summary>
/// Paging contract: CountAsync and GetPageAsync take the same filter, so a page count is total
/// divided by take.
/// </summary>
public interface ICatalogueService
{
    Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default);

    /// <summary>Page of types matching the filter.</summary>
    Task<IReadOnlyList<CoinType>> GetPageAsync(
        int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default);

    /// <summary>Distinct material values across the entire catalogue, sorted.</summary>
    Task<IReadOnlyList<string>> GetMaterialsAsync(CancellationToken ct = default);

    /// <summary>Distinct denominations across the entire catalogue, sorted.</summary>
    Task<IReadOnlyList<string>> GetDenominationsAsync(CancellationToken ct = default);

    /// <summary>Distinct authorities across the catalogue, sorted.</summary>
    Task<IReadOnlyList<string>> GetAuthoritiesAsync(CancellationToken ct = default);

    /// <summary>Distinct Roman authorities, sorted.</summary>
    Task<IReadOnlyList<string>> GetRomanAuthoritiesAsync(CancellationToken ct = default);

    /// <summary>Distinct Gaulish tribal attributions, sorted.</summary>
    Task<IReadOnlyList<string>> GetGaulishTribesAsync(CancellationToken ct = default);

    /// <summary>All coin-type search suggestion candidates (for autocomplete).</summary>
    Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default);

    /// <summary>Up to <paramref name="limit"/> other coin types of the same culture
    /// and (authority, tribe) group, excluding <paramref name="excludeId"/>.</summary>
    Task<IReadOnlyList<CoinType>> GetRelatedTypesAsync(
        Guid excludeId,
        CoinCulture culture,
        string? authority,
        string? tribe,
        int limit = 12,
        CancellationToken ct = default);

    /// <summary>Count of coin types in the (culture, authority, tribe) group.</summary>
    Task<int> CountGroupAsync(
        CoinCulture culture,
        string? authority,
        string? tribe,
        CancellationToken ct = default);

    /// <summary>Returns the type with related data (numbers + images) eagerly loaded.</summary>
    Task<CoinType?> GetByIdAsync(Guid id, CancellationToken ct = default);

    /// <summary>
    /// Saves edits to an existing type; images are changed through SetTypeImageAsync instead.
    /// </summary>
    Task UpdateTypeAsync(CoinType type, CancellationToken ct = default);
    /// <summary>
    /// One image per side of a type; the side chooses which image slot is set.
    /// </summary>
    Task SetTypeImageAsync(Guid typeId, ImageSide side, ImageAsset image, CancellationToken ct = default);

    /// <summary>Deletes a coin type.</summary>
    Task DeleteTypeAsync(Guid id, CancellationToken ct = default);
}
