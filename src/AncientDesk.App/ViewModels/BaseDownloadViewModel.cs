/*
 * Offers a database bundle download. The constructor formats its size, Download stages the bundle
 * through IBaseUpdateService with progress, Later postpones it, and Restart relaunches the
 * executable so the staged bundle can be applied. IsDownloading and IsDone together drive
 * CanDownload, so downloading is possible only before a first success and again after a failure.
 */
using AncientDesk.App.Services;
using AncientDesk.Core.Update;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AncientDesk.App.ViewModels;

/// <summary>Offers a database bundle download, staged to be applied after a restart.</summary>
public partial class BaseDownloadViewModel : ViewModelBase
{
    private readonly IBaseUpdateService _update;
    private readonly BaseUpdateInfo _info;

    [ObservableProperty] private string _sizeText = "";
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDownload))]
    private bool _isDownloading;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDownload))]
    private bool _isDone;
    [ObservableProperty] private double _progress;
    [ObservableProperty] private string _status = "";

    public bool CanDownload => !IsDownloading && !IsDone;

    public event Action? CloseRequested;

    public BaseDownloadViewModel(IBaseUpdateService update, BaseUpdateInfo info)
    {
        _update = update;
        _info = info;
        // The size is shown in mebibytes with fr-FR grouping whatever the UI culture: 157286400
        // bytes becomes "≈ 150 Mo". A size of zero or less leaves the text empty.
        SizeText = info.SizeBytes > 0
            ? "≈ " + (info.SizeBytes / 1024.0 / 1024.0).ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("fr-FR")) + " Mo"
            : "";
    }

    [RelayCommand]
    private async Task Download()
    {
        IsDownloading = true;
        Status = L.T("DlDownloading");
        try
        {
            // With the default token the download cannot be cancelled. Progress values are stored
            // as reported, without scaling.
            await _update.DownloadAndStageAsync(_info, new Progress<double>(p => Progress = p), default);
            IsDownloading = false;
            IsDone = true;
            Status = L.T("DlDone");
        }
        catch (Exception e)
        {
            // Both flags end false, so CanDownload turns true again and allows a retry.
            IsDownloading = false;
            Progress = 0;
            Status = L.T("DlFailed") + " " + e.Message;
        }
    }

    [RelayCommand]
    private void Later()
    {
        _update.Postpone(_info);
        CloseRequested?.Invoke();
    }

    [RelayCommand]
    private void Restart()
    {
        // The staged bundle is applied on the next start.
        try
        {
            var exe = Environment.ProcessPath;
            if (!string.IsNullOrWhiteSpace(exe))
            {
                // Launch failures are swallowed. Exit(0) runs in every case, so the app closes
                // even if the relaunch failed.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exe) { UseShellExecute = true });
            }
        }
        catch { /* best effort; the user can restart manually */ }
        Environment.Exit(0);
    }
}
