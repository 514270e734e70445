/*
 * Drives the backup, restore and CSV export screen: each command hands the work to the backup or
 * export service and reports the outcome both in Status and as a notification. Backup and restore
 * catch any exception and pass it to Failed, so Status ends with an error text instead of the
 * in-progress text. Restore first asks for a zip file and a confirmation, and after success
 * navigates to a dashboard view model resolved from the service provider.
 */
using System;
using System.Threading.Tasks;
using AncientDesk.App.Services;
using AncientDesk.Core.Backup;
using AncientDesk.Core.Export;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>Sichern, wiederherstellen, exportieren.</summary>
public partial class ImportExportViewModel : ViewModelBase
{
    private readonly IBackupService _backup;
    private readonly IExportService _export;
    private readonly DialogService _dialog;
    private readonly NotificationService _notifications;
    private readonly NavigationService _navigation;
    /// <summary>
    /// Used only to resolve the dashboard view model that Restore navigates to.
    /// </summary>
    private readonly IServiceProvider _sp;

    [ObservableProperty] private string _status = "";

    public ImportExportViewModel(IBackupService backup, IExportService export, DialogService dialog,
        NotificationService notifications, NavigationService navigation, IServiceProvider sp)
    {
        _backup = backup;
        _export = export;
        _dialog = dialog;
        _notifications = notifications;
        _navigation = navigation;
        _sp = sp;
    }

    [RelayCommand]
    private async Task Backup()
    {
        Status = L.T("DashBackupInProgress");
        string path;
        try { path = await _backup.CreateBackupAsync(); }
        catch (Exception e) { Failed(e); return; }
        // Status shows the full backup path, while the notification below keeps only the file
        // name.
        Status = L.T("IeBackupCreated") + " " + path;
        _notifications.Notify("✓ " + L.T("IeBackupCreated") + " " + System.IO.Path.GetFileName(path));
    }

    // A failure replaces the "in progress" text, which would otherwise stay on screen.
    private void Failed(Exception e) => Status = L.T("CrashAvoided") + " " + e.Message;

    [RelayCommand]
    private async Task Restore()
    {
        var zip = await _dialog.PickFileAsync(L.T("IePickBackup"), L.T("IeBackupFileType"), "*.zip");
        // A cancelled file dialog or a declined confirmation ends the command before Status
        // changes.
        if (zip is null) return;
        if (!await _dialog.ConfirmAsync(L.T("IeRestoreTitle"), L.T("IeRestoreConfirm"))) return;

        Status = L.T("IeRestoreInProgress");
        // Empties the SQLite connection pools before the restore starts, so idle pooled
        // connections no longer keep the database open while it runs.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { await _backup.RestoreAsync(zip); }
        catch (Exception e) { Failed(e); return; }
        _notifications.Notify("✓ " + L.T("IeRestored"));
        Status = L.T("IeRestored");
        _navigation.Navigate(_sp.GetRequiredService<DashboardViewModel>());
    }

    [RelayCommand]
    private async Task ExportCsv()
    {
        var target = await _dialog.SaveFileAsync("AncientDesk_collection", "csv", L.T("IeCsvFileType"));
        if (target is null) return;
        await _export.ExportCollectionCsvAsync(target);
        Status = L.T("IeCsvCreated") + " " + target;
        _notifications.Notify("✓ " + L.T("IeCsvCreated"));
    }
}
