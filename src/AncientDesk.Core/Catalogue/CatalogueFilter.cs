using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Catalogue;

/// <summary>
/// Filter state for the catalogue browse grid. Any subset may be provided;
/// null entries are ignored.
/// </summary>
public record CatalogueFilter(
    CoinCulture? Culture = null,
    string? Material = null,
    string? Denomination = null,
    string? Authority = null,
    string? Period = null);
