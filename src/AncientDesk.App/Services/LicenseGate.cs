using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;
using Avalonia.Controls;
using Avalonia.Threading;

namespace AncientDesk.App.Services;

/// <summary>
/// Keeps the program behind the licence: while the licence is locked the welcome window is shown, and
/// the gate opens only when the licence engine reports the licence unlocked.
/// </summary>
public sealed class LicenseGate(ILicenseEngine engine, IProductConfigProvider product)
{
    private bool _showing;

    /// <summary>True at once when unlocked; otherwise shows the welcome window, waits until it closes and
    /// tells whether the licence is unlocked then. Without an owner (start-up) the window is shown, not
    /// opened as a dialog.</summary>
    public async Task<bool> EnsureUnlockedAsync(Window? owner)
    {
        if (engine.State.IsUnlocked) return true;
        var window = new LicenseWelcomeWindow { DataContext = new LicenseWelcomeViewModel(engine, product) };
        _showing = true;
        try
        {
            if (owner is null)
            {
                var closed = new TaskCompletionSource();
                window.Closed += (_, _) => closed.TrySetResult();
                window.Show();
                await closed.Task;
            }
            else await window.ShowDialog(owner);
        }
        finally { _showing = false; }
        return engine.State.IsUnlocked;
    }

    /// <summary>Re-checks the licence every hour (a trial ends with the clock) and on every change; once it
    /// is locked the welcome window comes back, and the program ends if it stays locked.</summary>
    public void StartMonitoring(Window owner, Action onLockedOut)
    {
        var timer = new DispatcherTimer { Interval = TimeSpan.FromHours(1) };
        timer.Tick += (_, _) => engine.Refresh();
        timer.Start();
        engine.StateChanged += (_, _) => Dispatcher.UIThread.Post(async () =>
        {
            if (_showing || engine.State.IsUnlocked) return;
            if (!await EnsureUnlockedAsync(owner))
            {
                timer.Stop();
                onLockedOut();
            }
        });
    }
}
