/*
 * Tests the dashboard statistics and the ticker insights against a fixed collection seeded in the
 * constructor: a coin of type RIC I² 207 valued 400, a coin with no type by Postume valued 60, and
 * a sold coin valued 999. Stats combine these owned coins with catalogue-wide figures read through
 * _stores.Catalog().
 */
using AncientDesk.Core;
using AncientDesk.Core.Dashboard;
using AncientDesk.Core.Entities;
using AncientDesk.Services.Collection;
using AncientDesk.Services.Dashboard;
using AncientDesk.Tests.Data;
using Xunit;

namespace AncientDesk.Tests.Services;

public class DashboardServiceTests
{
    private readonly Stores _stores = new();
    private readonly CoinType _denier;

    public DashboardServiceTests()
    {
        _denier = _stores.Type("RIC I² 207");
        var collection = new CollectionService(_stores.User(), _stores.Resolver());
        // The adds are waited on synchronously because a constructor cannot await, so every test
        // starts with all three coins saved.
        collection.AddAsync(new CollectionCoin { CoinTypeId = _denier.Id, InventoryNumber = "AD-0001", EstimatedValue = 400m }).GetAwaiter().GetResult();
        collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0002", Authority = "Postume", EstimatedValue = 60m }).GetAwaiter().GetResult();
        collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0003", Status = CoinStatus.Sold, EstimatedValue = 999m }).GetAwaiter().GetResult();
    }

    [Fact]
    public async Task Stats_count_owned_coins_and_the_whole_catalogue()
    {
        var service = new DashboardService(_stores.Catalog(), _stores.User(), _stores.Resolver());
        var stats = await service.GetStatsAsync();

        // The sold coin is left out, which gives two coins worth 400 + 60 = 460. There are two
        // authorities (Auguste through the type, and Postume) and one mint (Lyon, from the type).
        Assert.Equal((2, 460m, 2, 1), (stats.CollectionCount, stats.EstimatedValueTotal, stats.AuthorityCount, stats.MintCount));
        Assert.Equal((-2, 4), (stats.PeriodFrom, stats.PeriodTo));
        // Catalogue figures cover all 15 types whether owned or not, and the period distribution
        // also adds up to 15.
        Assert.Equal(15, stats.CatalogueTypeCount);
        Assert.False(stats.BasedOnCatalogue);
        Assert.Equal(2, stats.TopAuthorities[0].Count);
        Assert.Equal(15, stats.PeriodDistribution.Sum(p => p.Count));
        Assert.Equal(4, stats.PeriodDistribution.Single(p => p.Label == "Gauloises").Count);
        // The coin without a type shows its own authority; the other falls back to its type's picture.
        Assert.Equal("reference/auguste-denier-lyon-obv.jpg", stats.RecentAcquisitions.Single(r => r.Mint == "Lyon").ThumbnailPath);
        Assert.Contains(stats.RecentAcquisitions, r => r.Authority == "Postume" && r.ThumbnailPath == null);
        Assert.NotNull(stats.Featured);

        // For a known type, the featured card takes its authority as the title and uses its
        // reverse image. An unknown id gives null.
        var featured = (await service.GetFeaturedAsync(_denier.Id))!;
        Assert.Equal(("Auguste", "reference/auguste-denier-lyon-rev.jpg"), (featured.Title, featured.ReverseImagePath));
        Assert.Null(await service.GetFeaturedAsync(Guid.NewGuid()));
    }

    [Fact]
    public async Task Ticker_insights_report_coverage_latest_want_and_oldest()
    {
        var insights = await new TickerInsightsService(_stores.Catalog(), _stores.User()).GetAsync();

        // One of the 15 catalogue types is owned. Coverage is listed only where something is
        // owned: Roman imperial with 1 of 5 types, and Auguste with 1 of 2.
        Assert.Equal((15, 1), (insights.CatalogueTypes, insights.OwnedTypes));
        Assert.Equal(new CultureProgress(CoinCulture.RomanImperial, 1, 5), Assert.Single(insights.Cultures));
        Assert.Equal(new AuthorityProgress("Auguste", 1, 2), Assert.Single(insights.Authorities));
        Assert.Equal(_denier.Id, insights.LatestAcquisition!.Id);
        Assert.NotEqual(_denier.Id, insights.Featured!.Id);
        Assert.Equal(2, insights.MostRepresented!.CatalogueTypes);
        Assert.Equal("Athènes", insights.Oldest!.Authority);
    }
}
