/*
 * Headless tests that drive the dashboard and catalogue pages through ScreenHost on a fresh data
 * folder, checking the dashboard figures, the catalogue's filters, search and paging, and the
 * detail panel, wishlist heart and delete cross of its cards. Each test opens a page through
 * navigation. ScreenHost.Until then runs UI jobs until the page's background load reaches an
 * expected item count, so assertions never read a half-loaded page. Clicks go through
 * ScreenHost.Click, so both a button's Click handler and its command run. Where a BindingLog is
 * opened before the page, the test ends by requiring it to hold no errors.
 */
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Xunit;
using static AncientDesk.Tests.App.ScreenHost;

namespace AncientDesk.Tests.App;

public class DashboardAndCatalogueTests
{
    [AvaloniaFact]
    public async Task The_dashboard_shows_the_figures_of_a_two_coin_collection()
    {
        var host = new ScreenHost();
        // The coins are added before the dashboard opens, so its first load counts them. 120 + 80
        // gives the "200 €" estimate asserted below, and the test expects two authorities and two
        // mints from these two types.
        await host.AddCoin(await host.Type("Auguste", "Denier"), 120);
        await host.AddCoin(await host.Type("Trajan", "Sesterce"), 80);
        using var log = new BindingLog();
        var vm = host.Open(host.Get<DashboardViewModel>());
        // Two recent acquisitions mean the background load has finished, so every figure asserted
        // next is final.
        ScreenHost.Until(() => vm.RecentAcquisitions.Count == 2, "the recent coins");

        Assert.IsType<DashboardView>(host.Page);
        Assert.Equal("2", vm.CollectionCount);
        Assert.Equal("200 €", vm.EstimatedValue);
        Assert.Equal("2", vm.AuthorityCount);
        Assert.Equal("2", vm.MintCount);
        Assert.Equal("2 av. J.-C. – 111 apr. J.-C.", vm.PeriodCovered);
        // This is the size of the whole catalogue, not of the collection: the same 15 types the
        // catalogue tests wait for.
        Assert.Equal("15", vm.CatalogueCount);
        Assert.Equal("1 / 2", vm.FeaturedPosition);
        // The collection scope: its two coins in the ring, its two authorities in the top list.
        vm.SelectDistributionScopeCommand.Execute("1");
        Assert.Equal("2", vm.DistributionCenterValue);
        Assert.Equal(["Auguste", "Trajan"], vm.TopAuthorities.Select(a => a.Label).Order());

        // A click on the second recent card features it.
        host.Click(host.Buttons("recent").ElementAt(1));
        // Featuring another coin runs through UI jobs, so the position is polled rather than read
        // at once.
        ScreenHost.Until(() => vm.FeaturedPosition == "2 / 2", "the second coin");
        // AddCoin gives every coin the grade "TTB", so this only shows that the featured detail
        // was refilled, not which coin it is; the position above tells the coins apart.
        Assert.Equal("TTB", vm.FeaturedGrade);
        Assert.Empty(log.Errors);
    }

    [AvaloniaFact]
    public async Task The_catalogue_filters_by_culture_and_authority_and_searches()
    {
        var host = new ScreenHost();
        var vm = host.Open(host.Get<CatalogueViewModel>());
        // The test expects the 15 seed types to load before any filter is set.
        ScreenHost.Until(() => vm.Items.Count == 15, "the catalogue");
        Assert.Equal(7, vm.CultureOptions.Count);

        // The label comes from CatalogTerms, so the comparison holds in whatever language is
        // active instead of resting on a literal.
        var gaulish = CatalogTerms.Culture(CoinCulture.Gaulish);
        vm.SelectedCulture = gaulish;
        ScreenHost.Until(() => vm.Items.Count == 4, "the Gaulish types");
        Assert.All(vm.Items, i => Assert.Equal(gaulish, i.CultureLabel));
        // Culture and authority combine: the Aedui among the Gaulish types.
        vm.SelectedAuthorityOption = vm.AuthorityOptions.Single(o => o.Value == "Éduens");
        ScreenHost.Until(() => vm.Items.Count == 2, "the Aedui");

        // The reset also clears the Gaulish culture, so the two Augustus types are counted across
        // the whole catalogue.
        vm.ResetFiltersCommand.Execute(null);
        vm.SelectedAuthorityOption = vm.AuthorityOptions.Single(o => o.Value == "Auguste");
        ScreenHost.Until(() => vm.Items.Count == 2, "Augustus");
        Assert.All(vm.Items, i => Assert.Equal("Auguste", i.Authority));
        vm.ShowListCommand.Execute(null);
        // The list mode swaps templates; Pump lets the view rebuild before its visible "row"
        // buttons are counted.
        ScreenHost.Pump();
        Assert.Equal(2, host.Buttons("row").Count());

        vm.Query = "Trajan";
        ScreenHost.Until(() => vm.Items.Count == 1, "the search");
        Assert.Equal("Sesterce", vm.Items[0].Denomination);
        // The summary is checked against the French format string filled with the count and the
        // query, so a change to the locale text does not break the test.
        Assert.Equal(string.Format(L("fr", "CatResultsForQuery"), 1, "Trajan"), vm.ResultSummary);
    }

    [AvaloniaFact]
    public async Task The_catalogue_pages_through_its_types()
    {
        var host = new ScreenHost();
        var catalog = host.Get<CatalogDbContext>();
        // Twenty Probus types added straight to the catalogue context make 35 with the 15 seed
        // types; i % 6 spreads their dates over 276 to 281.
        for (var i = 0; i < 20; i++)
            catalog.CoinTypes.Add(new CoinType { Authority = "Probus", Denomination = "Aurelianus", Culture = CoinCulture.RomanImperial, DateFrom = 276 + i % 6 });
        await catalog.SaveChangesAsync();

        var vm = host.Open(host.Get<CatalogueViewModel>());
        // 25 items on the first page and 10 on the second (35 = 25 + 10) give the "page 1 of 2"
        // text checked next.
        ScreenHost.Until(() => vm.Items.Count == 25, "the first page");
        Assert.Equal(string.Format(L("fr", "CatPageOf"), 1, 2), vm.PageInfo);
        Assert.False(vm.CanPrev);
        vm.NextPageCommand.Execute(null);
        ScreenHost.Until(() => vm.Items.Count == 10, "the second page");
        Assert.True(vm.CanPrev);
        Assert.False(vm.CanNext);
        vm.SelectedPageSize = "50";
        // A page of 50 holds all 35 types, so the page info switches from the "page x of y" format
        // to the shown-count format.
        ScreenHost.Until(() => vm.Items.Count == 35, "one page of 50");
        Assert.Equal(string.Format(L("fr", "CatShownCount"), 35), vm.PageInfo);
    }

    [AvaloniaFact]
    public async Task A_card_opens_the_detail_its_heart_stays_after_a_reload_and_its_cross_deletes_the_type()
    {
        var host = new ScreenHost();
        using var log = new BindingLog();
        var vm = host.Open(host.Get<CatalogueViewModel>());
        ScreenHost.Until(() => vm.Items.Count == 15, "the catalogue");
        // A card is matched to its item through its DataContext, which is the item view model
        // itself.
        var cards = host.Buttons("coincard").ToList();
        var trajan = vm.Items.Single(i => i.Authority == "Trajan");
        var card = cards.Single(c => c.DataContext == trajan);

        host.Click(card);
        ScreenHost.Until(() => vm.DetailVisible, "the detail");
        Assert.True(trajan.IsSelected);
        Assert.Equal("Trajan", vm.DetailTitle);
        Assert.Equal("Rome", vm.DetailMint);

        // The heart: the wishlist holds the type, and a reload (another filter, then back) keeps it.
        host.Click(card.GetVisualDescendants().OfType<Avalonia.Controls.Button>().First(b => b.Classes.Contains("mini")));
        ScreenHost.Until(() => trajan.IsWanted, "the heart");
        Assert.Contains(trajan.Id, await host.Get<IWishlistService>().GetWantedIdsAsync());
        // Switching to Greek and then resetting builds fresh item view models, so the IsWanted
        // checked afterwards must come from the wishlist service and not from the old Trajan item.
        vm.SelectedCulture = CatalogTerms.Culture(CoinCulture.Greek);
        ScreenHost.Until(() => vm.Items.Count == 2, "the Greek types");
        vm.ResetFiltersCommand.Execute(null);
        ScreenHost.Until(() => vm.Items.Count == 15, "the catalogue again");
        Assert.True(vm.Items.Single(i => i.Authority == "Trajan").IsWanted);

        // The cross asks first; confirmed, the type leaves the catalogue.
        var athens = vm.Items.Single(i => i.Authority == "Athènes");
        var cross = host.Buttons("coincard").Single(c => c.DataContext == athens)
            .GetVisualDescendants().OfType<Avalonia.Controls.Button>().Last(b => b.Classes.Contains("mini"));
        host.Click(cross);
        // The confirmation is a window owned by the main window, the owner ScreenHost gives the
        // dialog service, and exactly one must be open.
        var dialog = Assert.Single(host.Window.OwnedWindows);
        host.Click(dialog.GetVisualDescendants().OfType<Avalonia.Controls.Button>().Single(b => b.Classes.Contains("accent")));
        ScreenHost.Until(() => vm.Items.Count == 14, "the deletion");
        // The count is also read from the catalogue service, so the deletion is checked in storage
        // and not only in the view.
        Assert.Equal(14, await host.Get<ICatalogueService>().CountAsync());
        Assert.Empty(log.Errors);
    }
}
