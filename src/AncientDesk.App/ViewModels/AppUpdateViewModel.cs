/*
 * Runs the application-update dialog. One command cleans the download folder, downloads and
 * verifies the installer named by the manifest while reporting progress, then passes the file to
 * AppUpdateInstaller and raises CloseRequested. Later, CancelDownload and Dispose share one
 * CancellationTokenSource. Once it is cancelled, it stops the running download and makes every
 * later run of the command return at once. IsBusy and IsInstalling drive the CanInstall and
 * CanDismiss bindings.
 */
using System.IO;
using System.Threading;
using AncientDesk.App.Services;
using AncientDesk.Core.Update;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace AncientDesk.App.ViewModels;

public partial class AppUpdateViewModel : ViewModelBase, IDisposable
{
    private readonly UpdateManifest _manifest;
    private readonly IUpdateService _update;
    private readonly AppUpdateInstaller _installer;
    /// <summary>
    /// This source is created once and never replaced, so a single cancel disables downloading for
    /// the life of this view model.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanInstall))]
    private bool _isBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanDismiss))]
    private bool _isInstalling;

    /// <summary>
    /// It starts true so the progress bar spins until the first progress report arrives.
    /// </summary>
    [ObservableProperty]
    private bool _isIndeterminate = true;

    [ObservableProperty]
    private double _downloadPercentage;

    [ObservableProperty]
    private string _statusMessage = "";

    public event Action? CloseRequested;

    public AppUpdateViewModel(UpdateManifest manifest, IUpdateService update, AppUpdateInstaller installer)
    {
        _manifest = manifest;
        _update = update;
        _installer = installer;
    }

    public string Version => _manifest.Version;
    public string VersionMessage => L.F("UpdateWindowVersion", _manifest.Version);
    public string ReleaseNotes => _manifest.ReleaseNotes ?? "";
    public bool HasReleaseNotes => !string.IsNullOrWhiteSpace(_manifest.ReleaseNotes);
    public bool CanInstall => !IsBusy;
    public bool CanDismiss => !IsInstalling;

    [RelayCommand]
    private async Task DownloadAndInstallAsync()
    {
        // This guard blocks a second concurrent run and any run after a cancel.
        if (IsBusy || _cancellation.IsCancellationRequested)
        {
            return;
        }

        IsBusy = true;
        IsIndeterminate = true;
        DownloadPercentage = 0;
        StatusMessage = L.T("UpdateDownloadStatus");

        try
        {
            var directory = AppUpdateInstaller.DownloadDirectory;
            CleanDirectory(directory);
            // A new GUID in "N" format (32 hex digits, no hyphens) makes each attempt's file name
            // unique. A leftover file that could not be deleted therefore never collides with the
            // new one.
            var installer = Path.Combine(directory, $"AncientDesk-Setup-{_manifest.Version}-{Guid.NewGuid():N}.exe");
            // Reports arrive as fractions, so 0.42 shows as 42. Reports that come after a cancel
            // or after installing has begun are ignored, so they cannot overwrite the install
            // state.
            var progress = new Progress<double>(p =>
            {
                if (_cancellation.IsCancellationRequested || IsInstalling)
                {
                    return;
                }

                IsIndeterminate = false;
                DownloadPercentage = p * 100;
            });

            var success = await _update.DownloadAndVerifyAsync(_manifest, installer, progress, _cancellation.Token);
            // If the download finishes after a cancel, this throws, and the filtered catch
            // swallows it instead of showing an error or starting the install.
            _cancellation.Token.ThrowIfCancellationRequested();
            if (!success)
            {
                StatusMessage = L.T("UpdateDownloadFailure");
                return;
            }

            IsInstalling = true;
            IsIndeterminate = true;
            StatusMessage = L.T("UpdateInstallStatus");
            // If this throws, IsInstalling is still true, so the catch shows the install-failure
            // message and CloseRequested is not raised.
            _installer.InstallAndExit(installer);
            CloseRequested?.Invoke();
        }
        catch (OperationCanceledException) when (_cancellation.IsCancellationRequested)
        {
            // Cancelled by the user or on dispose; nothing to report.
        }
        catch (Exception)
        {
            StatusMessage = IsInstalling ? L.T("UpdateInstallFailure") : L.T("UpdateDownloadFailure");
        }
        finally
        {
            // This runs on every path, including success and cancel. It re-enables dismissing and
            // installing.
            IsInstalling = false;
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Later()
    {
        // The dialog closes without waiting for the download task to finish.
        CancelDownload();
        CloseRequested?.Invoke();
    }

    public void CancelDownload()
    {
        _cancellation.Cancel();
    }

    public void Dispose()
    {
        // Cancelling before disposing lets a running download see the cancellation.
        _cancellation.Cancel();
        _cancellation.Dispose();
    }

    /// <summary>
    /// Creates the folder if it is missing and deletes only "*.exe" files in it. A file that fails
    /// to delete is skipped so the others are still removed, and any failure to create or list the
    /// folder is ignored.
    /// </summary>
    private static void CleanDirectory(string directory)
    {
        try
        {
            Directory.CreateDirectory(directory);
            foreach (var file in Directory.EnumerateFiles(directory, "*.exe"))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                    // A failed cleanup is non-fatal.
                }
            }
        }
        catch
        {
            // Leave the directory as-is; the GUID makes collisions unlikely.
        }
    }
}
