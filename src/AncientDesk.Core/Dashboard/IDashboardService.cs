/*
 * Declares two dashboard contracts: one returns overall statistics and a nullable featured-coin
 * summary for a given coin type, the other returns ticker insights.
 */
using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Dashboard;

public interface IDashboardService
{
    Task<DashboardStats> GetStatsAsync(CancellationToken ct = default);

    /// <summary>Builds the featured-coin summary for an arbitrary type.</summary>
    Task<FeaturedCoin?> GetFeaturedAsync(Guid coinTypeId, CancellationToken ct = default);
}

public interface ITickerInsightsService
{
    Task<TickerInsights> GetAsync(CancellationToken ct = default);
}
