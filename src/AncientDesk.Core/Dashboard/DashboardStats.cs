namespace AncientDesk.Core.Dashboard;

/// <summary>
/// Aggregated collection statistics shown on the dashboard home (periods, catalog distribution).
/// </summary>
public record DashboardStats
{
    /// <summary>
    /// The counts stay 0 and the list properties stay empty arrays rather than null when nothing is
    /// set, so the view can bind without null checks.
    /// </summary>
    public int CollectionCount { get; init; }
    /// <summary>
    /// Decimal keeps the summed value free of binary rounding drift.
    /// </summary>
    public decimal EstimatedValueTotal { get; init; }
    public int AuthorityCount { get; init; }
    public int MintCount { get; init; }

    /// <summary>Collection year range for the overview status band. Null when no collection yet.</summary>
    public int? PeriodFrom { get; init; }
    /// <summary>
    /// Nullable like PeriodFrom, so an empty collection shows no range instead of a misleading 0 to
    /// 0.
    /// </summary>
    public int? PeriodTo { get; init; }

    /// <summary>Number of coin types in the reference catalogue.</summary>
    public int CatalogueTypeCount { get; init; }

    /// <summary>Distribution of the shared reference catalogue by period.</summary>
    public IReadOnlyList<PeriodSlice> PeriodDistribution { get; init; } = Array.Empty<PeriodSlice>();

    /// <summary>Top authorities in the catalogue.</summary>
    public IReadOnlyList<LabeledCount> TopAuthorities { get; init; } = Array.Empty<LabeledCount>();

    /// <summary>Period distribution derived from the collection itself (each coin's catalogue type).</summary>
    public IReadOnlyList<PeriodSlice> PeriodDistributionCollection { get; init; } = Array.Empty<PeriodSlice>();

    /// <summary>Top authorities in the collection (distinct, for the mini list).</summary>
    public IReadOnlyList<LabeledCount> TopAuthoritiesCollection { get; init; } = Array.Empty<LabeledCount>();

    /// <summary>The most recently added coins, newest first (home dashboard).</summary>
    public IReadOnlyList<RecentAcquisition> RecentAcquisitions { get; init; } = Array.Empty<RecentAcquisition>();

    /// <summary>
    /// True when no coin is owned, so the dashboard shows catalogue figures; the view needs to know
    /// which source it got.
    /// </summary>
    public bool BasedOnCatalogue { get; init; }

    /// <summary>The collection's showcase coin, or null when there's nothing to feature.</summary>
    public FeaturedCoin? Featured { get; init; }
}
