/*
 * Headless test of the import/export page. It exports the collection to a picked CSV path, writes
 * a backup zip, deletes the coin and restores it from the backup. It then feeds a file with a .zip
 * name that is not a backup and checks that the data stay as they were. Restore pairs
 * PickedFile.Answer with ScreenHost.Confirmed, because restoring first asks for confirmation in a
 * dialog.
 */
using AncientDesk.App.ViewModels;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AncientDesk.Tests.App.ScreenHost;

namespace AncientDesk.Tests.App;

public class ImportExportTests : IDisposable
{
    public void Dispose() => PickedFile.Next = null;

    /// <summary>Picks <paramref name="zip"/> and answers the confirmation as the user would.</summary>
    private static Task Restore(ScreenHost host, ImportExportViewModel page, string zip)
    {
        PickedFile.Answer(zip);
        return host.Confirmed(() => page.RestoreCommand.ExecuteAsync(null));
    }

    [AvaloniaFact]
    public async Task The_page_exports_the_collection_as_CSV_backs_it_up_and_restores_the_backup()
    {
        var host = new ScreenHost();
        var (services, main) = (host.Services, host.Main);
        var collection = services.GetRequiredService<ICollectionService>();
        var coin = await collection.AddAsync(new CollectionCoin { InventoryNumber = "AD-0042", Authority = "Auguste" });
        var page = services.GetRequiredService<ImportExportViewModel>();

        // A new GUID per file under the temp folder keeps runs from colliding.
        var csv = Path.Combine(Path.GetTempPath(), "ancientdesk-tests", Guid.NewGuid().ToString("N") + ".csv");
        PickedFile.Answer(csv);
        await page.ExportCsvCommand.ExecuteAsync(null);
        Assert.Equal(L("fr", "IeCsvCreated") + " " + csv, page.Status);
        Assert.Contains("AD-0042", File.ReadAllText(csv));

        await page.BackupCommand.ExecuteAsync(null);
        // The status is the localized prefix, a space, then the path; slicing from Length + 1
        // drops both and leaves the zip's path.
        var zip = page.Status[(L("fr", "IeBackupCreated").Length + 1)..];
        Assert.True(File.Exists(zip));
        await collection.DeleteAsync(coin);

        await Restore(host, page, zip);
        Assert.Equal(L("fr", "IeRestored"), page.Status);
        // The coin deleted above is found again by the id that AddAsync returned, and with its
        // inventory number.
        Assert.Equal("AD-0042", (await collection.GetByIdAsync(coin))?.InventoryNumber);
        Assert.IsType<DashboardViewModel>(main.CurrentPage);

        // A file that is no backup leaves the data as it was and says why, instead of "restoring…".
        var notBackup = Path.ChangeExtension(csv, ".zip");
        // The CSV copied under a .zip name has the right extension but no backup inside.
        File.Copy(csv, notBackup);
        // A fresh page instance, so the status read below comes only from this second restore.
        var restart = services.GetRequiredService<ImportExportViewModel>();
        await Restore(host, restart, notBackup);
        Assert.StartsWith(L("fr", "CrashAvoided"), restart.Status);
        // Only the coin brought back by the first restore remains.
        Assert.Single(await collection.GetAllAsync());
    }
}
