/*
 * Headless tests of the identify page. Photo makes a collector-like picture from a seed reference
 * image, and PickedFile hands it to the import commands in place of the file dialog. The test then
 * checks the status texts, the ranking of candidates with one side and with two, the opening of
 * the chosen type's sheet, and a crop drawn partly outside the picture. Dispose clears
 * PickedFile.Next, so a later test's picker returns nothing unless it answers again.
 */
using AncientDesk.App.ViewModels;
using AncientDesk.Infrastructure;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xunit;
using static AncientDesk.Tests.App.ScreenHost;

namespace AncientDesk.Tests.App;

public class IdentifyTests : IDisposable
{
    public void Dispose() => PickedFile.Next = null;

    /// <summary>A photo of a seed face: its reference image rescaled and re-encoded, as a collector's own picture would differ.</summary>
    internal static string Photo(IServiceProvider services, string face)
    {
        var paths = services.GetRequiredService<AppPaths>();
        using var source = SKBitmap.Decode(Path.Combine(paths.ReferenceImagesDir, face + ".jpg"));
        // Rescaling to 300×300 and re-encoding as JPEG at quality 70 gives pixels that differ from
        // the reference, so a match cannot come from identical bytes.
        using var rescaled = source.Resize(new SKImageInfo(300, 300), SKFilterQuality.High);
        // The file is named after the face inside the data root, so two calls for the same face
        // overwrite each other.
        var photo = Path.Combine(paths.Root, "photo-" + face + ".jpg");
        // The using block closes the file before its path is returned, so the import can open it.
        using (var file = File.Create(photo)) rescaled.Encode(file, SKEncodedImageFormat.Jpeg, 70);
        return photo;
    }

    [AvaloniaFact]
    public async Task A_photo_ranks_its_type_first_with_one_side_and_with_two_and_opens_its_sheet()
    {
        var host = new ScreenHost();
        var (services, main) = (host.Services, host.Main);
        var vm = services.GetRequiredService<IdentifyViewModel>();

        // A lone reverse leaves the prompt for the obverse; both sides make the pair ready.
        PickedFile.Answer(Photo(services, "auguste-denier-lyon-rev"));
        await vm.ImportReverseCommand.ExecuteAsync(null);
        Assert.Equal(L("fr", "IdStatusInitial"), vm.Status);
        await vm.IdentifyCommand.ExecuteAsync(null);
        Assert.Equal(L("fr", "IdStatusMatchesOne"), vm.Status);
        var first = vm.Candidates[0];
        // Only the reverse was given, yet the top candidate shows the obverse reference of the
        // same type, which is that type's thumbnail.
        Assert.Equal("reference/auguste-denier-lyon-obv.jpg", first.ThumbnailPath);
        Assert.True(first.Similarity > vm.Candidates[1].Similarity);

        PickedFile.Answer(Photo(services, "auguste-denier-lyon-obv"));
        await vm.ImportObverseCommand.ExecuteAsync(null);
        Assert.Equal(L("fr", "IdStatusBothReady"), vm.Status);
        await vm.IdentifyCommand.ExecuteAsync(null);
        Assert.Equal(L("fr", "IdStatusMatchesBoth"), vm.Status);
        // Adding the obverse must keep the same type first.
        Assert.Equal(first.CoinTypeId, vm.Candidates[0].CoinTypeId);
        Assert.True(vm.HasCandidates && !vm.NoMatch);

        vm.SelectCandidateCommand.Execute(vm.Candidates[0]);
        // Choosing a candidate navigates the main window to the type's sheet, which loads in the
        // background.
        var sheet = Assert.IsType<CoinTypeDetailViewModel>(main.CurrentPage);
        ScreenHost.Until(() => !sheet.IsLoading, "the sheet");
        Assert.Equal(first.ThumbnailPath, sheet.ObverseImagePath);

        // A frame drawn wholly below a letterboxed photo crops a sliver of its bottom edge.
        host.Open(vm);
        var photo = AncientDesk.Tests.Infrastructure.ImageTests.Picture(host.Root, 1, 400);
        PickedFile.Answer(photo);
        await vm.ImportObverseCommand.ExecuteAsync(null);
        vm.CropObverseCommand.Execute(null);
        ScreenHost.Pump();
        // The points are in the canvas's own coordinates and are translated to the window inside
        // Drag.
        host.Drag(host.Page.FindControl<Canvas>("CropCanvas")!, new(100, 500), new(300, 550));
        ButtonOf(host.Page, "CceApply").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Assert.False(vm.CropVisible);
        // Applying the crop writes a new image, so the obverse path no longer equals the picked
        // file.
        Assert.NotEqual(photo, vm.ObversePhotoPath);
    }
}
