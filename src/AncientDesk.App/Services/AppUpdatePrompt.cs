using AncientDesk.Core.Update;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;

namespace AncientDesk.App.Services;

/// <summary>Shows the "new version" offer window. One window at a time:
/// the startup auto-check and a manual check both funnel here.</summary>
public sealed class AppUpdatePrompt(IUpdateService update, AppUpdateInstaller installer)
{
    private bool _showing;

    /// <summary>Offers <paramref name="manifest"/> to the user. Returns only once the
    /// window closes — callers fire and forget without blocking their own flow.</summary>
    public async Task ShowAsync(UpdateManifest manifest)
    {
        var owner = (Avalonia.Application.Current?.ApplicationLifetime
            as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        // Skips a second offer while one is open, and skips when there is no visible main window
        // to own the modal.
        if (_showing || owner is null || !owner.IsVisible) return;
        _showing = true;
        try
        {
            // The view model is disposed when the window closes, before _showing is reset.
            using var vm = new AppUpdateViewModel(manifest, update, installer);
            var win = new AppUpdateWindow { DataContext = vm };
            await win.ShowDialog(owner);
        }
        finally { _showing = false; }
    }
}
