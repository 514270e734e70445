using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Services;

/// <summary>The page the main window shows. "Back" commands navigate to a fresh page, so there is no history.</summary>
public sealed class NavigationService
{
    public ViewModelBase? Current { get; private set; }

    public event Action<ViewModelBase>? Navigated;

    public void Navigate(ViewModelBase page)
    {
        Current = page;
        Navigated?.Invoke(page);
    }
}
