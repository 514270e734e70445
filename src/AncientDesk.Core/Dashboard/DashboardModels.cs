using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Dashboard;

/// <summary>
/// A featured coin the dashboard shows, with its catalogue record
/// and display-only detail.
/// </summary>
public record FeaturedCoin(
    Guid Id,
    string Title,
    string Subtitle,
    string? Authority,
    string? Mint,
    string? DateText,
    string? Material,
    string? Reference,
    string? ObverseLegend,
    string? ReverseLegend,
    string? ObverseDescription,
    string ObverseImagePath,
    string ReverseImagePath,
    string? TypeFormat = null,
    string? WeightText = null,
    string? DiameterText = null,
    string? AxisText = null);

/// <summary>Catalogue-vs-collection progress for one culture tradition.</summary>
public record CultureProgress(CoinCulture Culture, int OwnedTypes, int CatalogueTypes);

/// <summary>Catalogue-vs-collection progress for one authority.</summary>
public record AuthorityProgress(string Authority, int OwnedTypes, int CatalogueTypes);

/// <summary>
/// Numbers behind the ticker: catalogue and coverage totals, progress per
/// culture and authority, the latest acquisition, the featured coin, the
/// most represented authority and the oldest coin.
/// </summary>
public record TickerInsights(
    int CatalogueTypes,
    int OwnedTypes,
    IReadOnlyList<CultureProgress> Cultures,
    IReadOnlyList<AuthorityProgress> Authorities,
    CoinType? LatestAcquisition,
    CoinType? Featured,
    AuthorityProgress? MostRepresented,
    CoinType? Oldest);
