using AncientDesk.Core.Settings;

namespace AncientDesk.App.Services;

/// <summary>Whether the main window shows the ticker band; kept in the user settings.</summary>
public sealed class TickerService(ISettingsStore store)
{
    public event Action? VisibleChanged;

    public bool Visible
    {
        get => store.Load().ShowTicker;
        set
        {
            var s = store.Load();
            if (s.ShowTicker == value) return;
            s.ShowTicker = value;
            store.Save(s);
            VisibleChanged?.Invoke();
        }
    }
}
