/*
 * Drives the coin-type sheet and the type editor through a headless Avalonia ScreenHost. It checks
 * three things: what the view models expose, what the views render, and what ends up in the
 * catalogue and wishlist services. Each test seeds a type, then creates a view model from the
 * host's service provider with that type's id and opens it. Because loading is asynchronous, the
 * tests wait with Until or Pump before asserting. A BindingLog stays open for the whole test, so
 * any binding error raised on the way fails the closing Assert.Empty(log.Errors).
 */
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AncientDesk.Tests.App.ScreenHost;

namespace AncientDesk.Tests.App;

public class TypeSheetTests
{
    [AvaloniaFact]
    public async Task The_sheet_shows_its_group_and_related_types_and_goes_to_the_wishlist()
    {
        var host = new ScreenHost();
        var denarius = await host.Type("Auguste", "Denier");
        // Owning one coin of the type is what makes IsOwned true and OwnedGroupText report a count
        // of 1 below.
        await host.AddCoin(denarius, 120);
        // Created before the sheet is opened, so binding errors raised while the view is first
        // built are captured too.
        using var log = new BindingLog();
        var vm = host.Open(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(host.Services, denarius.Id));
        // Open returns as soon as the page is shown, while the sheet is still loading, so the
        // asserts must wait for IsLoading to turn false.
        ScreenHost.Until(() => !vm.IsLoading, "the sheet");

        Assert.IsType<CoinTypeDetailView>(host.Page);
        // Expected texts are formatted from the French resources through L, so wording changes in
        // the resources do not break the test. Here the group holds 2 catalogue types.
        Assert.Equal(string.Format(L("fr", "DetTypesInCatalogueCount"), 2), vm.CatalogueCountText);
        Assert.Equal(string.Format(L("fr", "DetOwnedInCollectionCount"), 1), vm.OwnedGroupText);
        Assert.True(vm.IsOwned);
        // Exactly one related type is listed. It is kept for the last step, which clicks its card.
        var related = Assert.Single(vm.RelatedCoins);
        Assert.Equal("Quinaire", related.Title);
        Assert.Contains(vm.References, r => r.Reference.Contains("207"));
        // A click on the obverse opens its preview.
        host.Click(host.Buttons("relcard").First());
        // The preview is the only window owned by the main window. Its content is an Image whose
        // Source must be a decoded Bitmap, not a path.
        var preview = Assert.Single(host.Window.OwnedWindows);
        Assert.Equal(L("fr", "DetPreviewWindowTitle"), preview.Title);
        Assert.IsType<Avalonia.Media.Imaging.Bitmap>(((Image)preview.Content!).Source);
        // Closing it leaves the main window with no owned windows for the steps that follow.
        preview.Close();
        // The references tab lists them.
        vm.SelectTabCommand.Execute("2");
        // Lets layout run so the references tab's visuals exist before the tree is searched.
        ScreenHost.Pump();
        // Only effectively visible blocks count, so the same reference text on a hidden tab cannot
        // satisfy the check.
        Assert.Contains(host.Page.GetVisualDescendants().OfType<SelectableTextBlock>(), t => t.IsEffectivelyVisible && t.Inlines?.Text?.Contains("207") == true);

        await vm.AddToWishlistCommand.ExecuteAsync(null);
        // The confirmation appears as a notice on the main view model, not on the sheet.
        Assert.Equal(L("fr", "DetAddedToWishlist"), host.Main.Notice);
        var wishlist = host.Open(host.Get<WishlistViewModel>());
        ScreenHost.Until(() => wishlist.Items.Count == 1, "the wishlist");
        Assert.Equal(denarius.Id, wishlist.Items[0].Id);
        Assert.Equal(string.Format(L("fr", "WlCountWanted"), 1), wishlist.Summary);
        // Its cross takes it off the list.
        host.Click(host.Page.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "×"));
        ScreenHost.Until(() => wishlist.IsEmpty, "the removal");
        // The removal is checked against the service as well, so it must be persisted and not just
        // dropped from the view.
        Assert.Empty(await host.Get<IWishlistService>().GetWantedIdsAsync());

        // The related card opens that type's sheet.
        host.Open(vm);
        host.Click(host.Buttons("relcard").Single(b => b.DataContext == related));
        // Clicking the related card navigates to a new detail view model, which becomes the main
        // window's current page.
        var opened = Assert.IsType<CoinTypeDetailViewModel>(host.Main.CurrentPage);
        ScreenHost.Until(() => !opened.IsLoading, "the related sheet");
        // The opened sheet belongs to the related type, whose dates render as
        // CoinFormat.DateRange(-25, -23).
        Assert.Equal(CoinFormat.DateRange(-25, -23), opened.Subtitle);
        Assert.Empty(log.Errors);
    }

    [AvaloniaFact]
    public async Task Saving_an_edited_type_keeps_its_culture_and_source()
    {
        var host = new ScreenHost();
        var denarius = await host.Type("Auguste", "Denier");
        using var log = new BindingLog();
        var detail = host.Open(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(host.Services, denarius.Id));
        ScreenHost.Until(() => !detail.IsLoading, "the sheet");
        // Editing navigates away from the sheet to a CoinTypeEditViewModel for the same type.
        detail.EditTypeCommand.Execute(null);
        var vm = Assert.IsType<CoinTypeEditViewModel>(host.Main.CurrentPage);
        // The form fills asynchronously, and the stored mint "Lyon" appearing is the sign it has
        // loaded.
        ScreenHost.Until(() => vm.Mint == "Lyon", "the form");
        Assert.IsType<CoinTypeEditView>(host.Page);

        vm.Mint = "Lugdunum";
        // The weight is typed with a French decimal comma, and the save must read it as 3.9 grams.
        vm.WeightText = "3,9";
        await vm.SaveCommand.ExecuteAsync(null);

        // Read back from the database, through a context of its own.
        using var scope = host.Services.CreateScope();
        // Culture, source name, source URL and references are not touched by the form, so these
        // asserts show that saving does not blank fields the editor does not show.
        var saved = (await scope.ServiceProvider.GetRequiredService<ICatalogueService>().GetByIdAsync(denarius.Id))!;
        Assert.Equal("Lugdunum", saved.Mint);
        Assert.Equal(3.9m, saved.WeightGrams);
        Assert.Equal(CoinCulture.RomanImperial, saved.Culture);
        Assert.Equal("OCRE", saved.SourceName);
        Assert.Equal(denarius.SourceUrl, saved.SourceUrl);
        Assert.Equal(2, saved.References.Count);
        // After saving, navigation returns to the detail sheet.
        Assert.IsType<CoinTypeDetailViewModel>(host.Main.CurrentPage);
        Assert.Empty(log.Errors);

        // An editor whose load fails saves nothing over the entry.
        var db = host.Get<AncientDesk.Data.CatalogDbContext>().Database;
        // Renaming a table the editor reads makes its load fail, with no change to any code.
        db.ExecuteSqlRaw("ALTER TABLE ExternalIdentifiers RENAME TO ExternalIdentifiersAside");
        // The editor is built directly rather than through the sheet, so its failed load does not
        // navigate anywhere.
        var failed = CoinTypeEditViewModel.Create(host.Services, denarius.Id);
        ScreenHost.Pump();
        // Saving an editor that never loaded must throw rather than write its empty fields over
        // the stored type.
        await Assert.ThrowsAnyAsync<Exception>(() => failed.SaveCommand.ExecuteAsync(null));
        // The table name is restored so the check below can read the type again.
        db.ExecuteSqlRaw("ALTER TABLE ExternalIdentifiersAside RENAME TO ExternalIdentifiers");
        // The mint from the first save is still there, so the failed editor wrote nothing.
        Assert.Equal("Lugdunum", (await host.Get<ICatalogueService>().GetByIdAsync(denarius.Id))!.Mint);
    }
}
