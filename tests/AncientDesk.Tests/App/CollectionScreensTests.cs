/*
 * Drives the collection screens end to end under Avalonia's headless test runner. Each test builds
 * its own ScreenHost and works the view models the way the views' controls would. It checks the
 * outcome in the view models' properties, in the texts visible in the rendered views and in what
 * ICollectionService reads back. Loads run asynchronously, so a step that depends on one waits
 * with Until first. Two tests also install a BindingLog and end by asserting that no binding error
 * was logged.
 */
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core.Collection;
using AncientDesk.Tests.Infrastructure;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;
using static AncientDesk.Tests.App.ScreenHost;

namespace AncientDesk.Tests.App;

/// <summary>Collection, coin sheet, coin editor, trays, coins for sale and statistics, behind the gate: the
/// main window as start-up builds it (its dialog owner set), on a fresh data folder with the seed catalogue.</summary>
public class CollectionScreensTests
{
    /// <summary>
    /// Reads every effectively visible TextBlock in the view's visual tree. A block made of inlines
    /// gives the concatenated text of its Run elements, and a null Text gives an empty string, so
    /// callers match plain strings without null checks.
    /// </summary>
    private static IEnumerable<string> Texts(Control view) =>
        view.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible)
            .Select(t => t.Inlines is { Count: > 0 } runs ? string.Concat(runs.OfType<Avalonia.Controls.Documents.Run>().Select(r => r.Text)) : t.Text ?? "");

    /// <summary>A coin added through the coin editor, as a user fills it in.</summary>
    private static async Task<Guid> AddCoin(ScreenHost ui, Guid? typeId, string? photo, Action<CollectionCoinEditViewModel> fill)
    {
        // The saved coin is found again by its inventory number, so the editor's load must set
        // that number before fill runs. First throws if no saved coin carries it.
        var edit = CollectionCoinEditViewModel.Create(ui.Services, fromCoinTypeId: typeId, initialObversePhotoPath: photo);
        Until(() => edit.InventoryNumber != "");
        fill(edit);
        await edit.SaveCommand.ExecuteAsync(null);
        return (await ui.Services.GetRequiredService<ICollectionService>().GetAllAsync()).First(c => c.InventoryNumber == edit.InventoryNumber).Id;
    }

    [AvaloniaFact]
    public async Task A_coin_added_from_a_type_with_a_cropped_photo_and_a_provenance_row_shows_in_the_collection()
    {
        var ui = new ScreenHost();
        using var log = new BindingLog();
        var type = await ui.Type("Auguste", "Denier");
        var photo = ImageTests.Picture(ui.Root, 1, 400);
        var edit = CollectionCoinEditViewModel.Create(ui.Services, fromCoinTypeId: type.Id, initialObversePhotoPath: photo);
        ui.Open(edit);
        var view = Assert.IsType<CollectionCoinEditView>(ui.Page);
        // Authority is copied from the chosen type by the editor's asynchronous load, so the
        // assertions wait for it.
        Until(() => edit.Authority != "");
        Assert.Equal("Auguste", edit.Authority);
        Assert.True(edit.HasObverseUserPhoto);
        Assert.True(edit.ReverseIsReference);

        // Crop: draw a frame around the left half of the photo on the overlay and apply it.
        edit.CropObverseCommand.Execute(null);
        // Running the queued UI jobs lets the crop overlay appear before the drag targets
        // CropCanvas.
        Dispatcher.UIThread.RunJobs();
        ui.Drag(view.FindControl<Canvas>("CropCanvas")!, new Point(10, 140), new Point(280, 420));
        ButtonOf(view, "CceApply").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.False(edit.CropVisible);
        // Applying the crop yields a new image path instead of rewriting the path of the photo
        // passed in.
        Assert.NotEqual(photo, edit.ObverseImagePath);
        using (var cropped = SKBitmap.Decode(edit.ObverseImagePath))
            Assert.InRange(cropped.Width, 150, 250);

        edit.NewProvenanceHouse = "Maison Rollin";
        edit.NewProvenanceLot = "412";
        edit.NewProvenanceYear = "1987";
        edit.AddProvenanceCommand.Execute(null);
        // A year no date can hold leaves the row undated.
        edit.NewProvenanceSeller = "Vente Drouot";
        edit.NewProvenanceYear = "0";
        edit.AddProvenanceCommand.Execute(null);
        Assert.Null(edit.ProvenanceEvents[1].Date);
        Dispatcher.UIThread.RunJobs();
        // The lot is rendered with a "Lot" prefix in the provenance list, which shows the row
        // reached the view and not only the view model.
        Assert.Contains("Lot 412", Texts(view.FindControl<ItemsControl>("ProvenanceList")!));
        edit.Grade = "TTB";
        await edit.SaveCommand.ExecuteAsync(null);

        // Saving navigates back to the collection page, where the new coin appears after its
        // asynchronous load.
        Assert.IsType<CollectionViewModel>(ui.Main.CurrentPage);
        var list = Assert.IsType<CollectionView>(ui.Page);
        Until(() => ((CollectionViewModel)ui.Main.CurrentPage!).Items.Count == 1);
        Dispatcher.UIThread.RunJobs();
        var item = ((CollectionViewModel)ui.Main.CurrentPage!).Items[0];
        // The stored photo lives under the collection images folder, not at the test's own picture
        // path.
        Assert.StartsWith(ui.Services.GetRequiredService<AncientDesk.Infrastructure.AppPaths>().CollectionImagesDir, item.ObverseImagePath);
        Assert.Contains("TTB", Texts(list));
        Assert.Contains(list.GetVisualDescendants().OfType<Image>(), i => i.IsEffectivelyVisible && i.Source is not null);
        var coin = await ui.Services.GetRequiredService<ICollectionService>().GetByIdAsync(item.Id);
        // Rows are ordered by their Order value: the first keeps its auction house and the second
        // has none.
        Assert.Equal(["Maison Rollin", null], coin!.ProvenanceEvents.OrderBy(p => p.Order).Select(p => p.AuctionHouse));
        Assert.Empty(log.Errors);
    }

    [AvaloniaFact]
    public async Task The_coin_sheet_shows_the_coin_exports_it_as_PDF_and_an_edit_keeps_its_legends_and_provenance_until_it_is_deleted()
    {
        var ui = new ScreenHost();
        using var log = new BindingLog();
        var type = await ui.Type("Auguste", "Denier");
        // The coin gets a legend, a purchase price, a grade and one provenance row that names a
        // collection.
        var id = await AddCoin(ui, type.Id, ImageTests.Picture(ui.Root, 1, 400), e =>
        {
            e.ObverseLegend = "CAESAR AVGVSTVS";
            e.PurchasePriceText = "350";
            e.Grade = "TB+";
            e.NewProvenanceCollection = "Collection Dupré";
            e.AddProvenanceCommand.Execute(null);
        });
        // A field this page does not show (filled by an older version) must survive an edit.
        var coins = ui.Services.GetRequiredService<ICollectionService>();
        var coin = await coins.GetByIdAsync(id);
        coin!.AuctionHouse = "Maison Rollin";
        await coins.UpdateAsync(coin);
        // Kept so the end of the test can check that replacing the photo deletes this file.
        var firstPhoto = Assert.Single(coin.Images).LocalPath;

        var collection = (CollectionViewModel)ui.Main.CurrentPage!;
        Until(() => collection.Items.Count == 1);
        collection.OpenCommand.Execute(collection.Items[0]);
        var sheet = Assert.IsType<CollectionCoinDetailViewModel>(ui.Main.CurrentPage);
        var view = Assert.IsType<CollectionCoinDetailView>(ui.Page);
        // Inventory shows "—" until the sheet's load fills it.
        Until(() => sheet.Inventory != "—");
        Dispatcher.UIThread.RunJobs();
        var texts = Texts(view).ToList();
        Assert.Contains("TB+", texts);
        Assert.Contains("Collection Dupré", texts);
        Assert.Contains("Maison Rollin", texts);
        // Legend and price are shown inside longer strings, so only their ends are matched: the
        // price 350 is followed by its EUR unit.
        Assert.Contains(texts, t => t.EndsWith("CAESAR AVGVSTVS"));
        Assert.Contains(texts, t => t.StartsWith("350") && t.EndsWith("EUR"));
        Assert.Contains(view.GetVisualDescendants().OfType<Image>(), i => i.IsEffectivelyVisible && i.Source is not null);

        // The sheet's PDF command writes the file the save dialog answers.
        var pdfPath = Path.Combine(ui.Root, "sheet.pdf");
        // The save dialog is answered with this path, and the finally clears the pending answer
        // whether or not the export throws.
        PickedFile.Answer(pdfPath);
        try { await sheet.ExportPdfCommand.ExecuteAsync(null); }
        finally { PickedFile.Next = null; }
        // The inventory number must appear in the PDF's text, read across every page.
        using (var pdf = PdfDocument.Open(pdfPath))
            Assert.Contains(sheet.Inventory, string.Concat(pdf.GetPages().Select(p => p.Text)));

        sheet.EditCommand.Execute(null);
        var edit = Assert.IsType<CollectionCoinEditViewModel>(ui.Main.CurrentPage);
        Assert.IsType<CollectionCoinEditView>(ui.Page);
        // Waiting for both flags ensures the editor has loaded the stored coin, including its one
        // provenance row.
        Until(() => edit.IsEdit && edit.ProvenanceEvents.Count == 1);
        Assert.Equal("CAESAR AVGVSTVS", edit.ObverseLegend);
        edit.Grade = "TTB";
        // A frame started in the margin above the photo crops from the photo's top edge down to the frame's bottom.
        edit.CropObverseCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        var editView = (CollectionCoinEditView)ui.Page;
        ui.Drag(editView.FindControl<Canvas>("CropCanvas")!, new Point(10, 20), new Point(550, 280));
        ButtonOf(editView, "CceApply").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        using (var cropped = SKBitmap.Decode(edit.ObverseImagePath))
            Assert.InRange(cropped.Height, 140, 160);
        await edit.SaveCommand.ExecuteAsync(null);
        coin = await coins.GetByIdAsync(id);
        // Three values are checked: the grade changed here, the legend reloaded from storage and
        // the auction house the editor never showed. All must come back after the save.
        Assert.Equal(("TTB", "CAESAR AVGVSTVS", "Maison Rollin"), (coin!.Grade, coin.ObverseLegend, coin.AuctionHouse));
        Assert.Equal("Collection Dupré", Assert.Single(coin.ProvenanceEvents).Collection);
        // The replaced photo's file is gone, the new one stored.
        var photo = Assert.Single(coin.Images).LocalPath;
        Assert.True(File.Exists(photo));
        Assert.False(File.Exists(firstPhoto));

        // The sheet is opened directly by id, with ActivatorUtilities passing the id to its
        // constructor. Deleting it must return to the collection, remove the coin and delete its
        // stored photo file.
        ui.Open(ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(ui.Services, id));
        await ui.Confirmed(() => ((CollectionCoinDetailViewModel)ui.Main.CurrentPage!).DeleteCommand.ExecuteAsync(null));
        Assert.IsType<CollectionViewModel>(ui.Main.CurrentPage);
        Assert.Null(await coins.GetByIdAsync(id));
        Assert.False(File.Exists(photo));
        Assert.Empty(log.Errors);
    }

    [AvaloniaFact]
    public async Task An_edit_whose_load_fails_reports_it_on_save_and_leaves_the_coin_as_stored()
    {
        var ui = new ScreenHost();
        // A coin with only an authority and a grade, and no type or photo.
        var id = await AddCoin(ui, null, null, e => { e.Authority = "Trajan"; e.Grade = "TTB"; });
        var db = ui.Get<AncientDesk.Data.UserDbContext>().Database;
        // The coin's valuations cannot be read, so opening it fails while its own row can still be written.
        db.ExecuteSqlRaw("ALTER TABLE ValuationEntries RENAME TO ValuationEntriesAside");
        var edit = CollectionCoinEditViewModel.Create(ui.Services, coinId: id);
        // Pump lets the editor's load run and fail before the save is attempted.
        Pump();
        await edit.SaveCommand.ExecuteAsync(null);
        // The notice only has to begin with the French save-failure text; whatever follows it is
        // not checked.
        Assert.StartsWith(L("fr", "CceSaveFailed"), ui.Main.Notice);
        // The table is restored so the coin can be read again. Authority and grade must be
        // unchanged, so a save after a failed load does not write the unloaded form over the
        // stored row.
        db.ExecuteSqlRaw("ALTER TABLE ValuationEntriesAside RENAME TO ValuationEntries");
        var coin = await ui.Get<ICollectionService>().GetByIdAsync(id);
        Assert.Equal(("Trajan", "TTB"), (coin!.Authority, coin.Grade));
    }

    [AvaloniaFact]
    public async Task Only_coins_marked_for_sale_are_listed_for_sale_and_open_in_the_editor()
    {
        var ui = new ScreenHost();
        // Two coins, only the first marked for sale.
        await AddCoin(ui, null, null, e => { e.Authority = "Trajan"; e.IsForSale = true; });
        await AddCoin(ui, null, null, e => e.Authority = "Hadrien");
        ui.Main.SelectedNav = ui.Main.NavItems.Single(n => n.Key == "Exchanges");
        var page = Assert.IsType<ExchangesViewModel>(ui.Main.CurrentPage);
        Until(() => page.Items.Count > 0);
        Assert.Equal("Trajan", Assert.Single(page.Items).Authority);
        Assert.Contains("Trajan", Texts(Assert.IsType<ExchangesView>(ui.Page)));
        // Opening a listed coin goes to the editor in edit mode, with its for-sale flag loaded.
        page.Open(page.Items[0]);
        var edit = Assert.IsType<CollectionCoinEditViewModel>(ui.Main.CurrentPage);
        Until(() => edit.IsEdit);
        Assert.Equal(("Trajan", true), (edit.Authority, edit.IsForSale));
    }

    [AvaloniaFact]
    public async Task A_coin_placed_in_a_tray_slot_can_be_removed_and_returns_unassigned_when_the_tray_is_deleted()
    {
        var ui = new ScreenHost();
        var id = await AddCoin(ui, null, null, e => e.Authority = "Trajan");
        var trays = ui.Services.GetRequiredService<TraysViewModel>();
        trays.NewTrayName = "Médaillier A";
        trays.NewTrayRows = "2";
        trays.NewTrayColumns = "3";
        await trays.CreateTrayCommand.ExecuteAsync(null);
        Assert.Equal("Médaillier A", trays.SelectedTrayName);
        // Two rows by three columns give 6 slots. Index 4 is then the second slot of the second
        // row, counting from zero as row 1, column 1.
        Assert.Equal(6, trays.Slots.Count);

        trays.SlotClicked(trays.Slots[4]);
        Assert.True(trays.ShowPicker);
        await trays.PickCoinAsync(Assert.Single(trays.Unassigned));
        Assert.Equal(id, trays.Slots[4].CoinId);
        Assert.Empty(trays.Unassigned);
        // The tray's info text includes the count of placed coins, here 1.
        Assert.Contains("1", Assert.Single(trays.Trays).Info);

        // Removing the coin empties the slot and puts the coin back among the unassigned ones.
        await trays.RemoveFromTrayAsync(trays.Slots[4]);
        Assert.True(trays.Slots[4].IsEmpty);
        Assert.Single(trays.Unassigned);

        trays.SlotClicked(trays.Slots[0]);
        await trays.PickCoinAsync(trays.Unassigned[0]);
        await ui.Confirmed(() => trays.DeleteTrayCommand.ExecuteAsync(null));
        Assert.Empty(trays.Trays);
        Assert.False(trays.HasSelection);
        // After the tray with the coin in slot 0 is deleted and a new tray is created, the
        // unassigned list holds that coin again. This shows the deletion freed it.
        await trays.CreateTrayCommand.ExecuteAsync(null);
        Assert.Equal(id, Assert.Single(trays.Unassigned).Id);
    }

    [AvaloniaFact]
    public async Task Statistics_of_a_known_collection()
    {
        var ui = new ScreenHost();
        // One coin takes its authority Auguste from the type and is bought for 350. The other is
        // entered with Auguste and 150.
        await AddCoin(ui, (await ui.Type("Auguste", "Denier")).Id, null, e => e.PurchasePriceText = "350");
        await AddCoin(ui, null, null, e => { e.Authority = "Auguste"; e.PurchasePriceText = "150"; });
        ui.Main.SelectedNav = ui.Main.NavItems.Single(n => n.Key == "Stats");
        var stats = Assert.IsType<StatisticsViewModel>(ui.Main.CurrentPage);
        var view = Assert.IsType<StatisticsView>(ui.Page);
        // The licence is locked, so the page offers activation and loads nothing.
        Assert.True(stats.IsDemo);
        Assert.Equal(("0", "0 €"), (stats.CollectionCount, stats.PurchaseTotal));
        Assert.Contains(L("fr", "PremiumLockTitle"), Texts(view));
        // Behind the gate: the load an unlocked licence starts.
        await (Task)typeof(StatisticsViewModel).GetMethod("LoadAsync", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.Invoke(stats, null)!;
        // The two coins count as 2 and 350 + 150 give 500 €. Both share the authority Auguste, so
        // it tops the list with 2.
        Assert.Equal(("2", "500 €"), (stats.CollectionCount, stats.PurchaseTotal));
        Assert.Equal(("Auguste", "2"), (stats.TopAuthorities[0].Label, stats.TopAuthorities[0].Value));
        // One coin has a type of the High Empire, the other no type: two periods, half each.
        Assert.Equal([50.0, 50.0], stats.ByPeriod.Select(p => p.Percent));
    }
}
