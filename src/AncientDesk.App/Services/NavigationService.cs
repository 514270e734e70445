using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Services;

/// <summary>The page the main window shows. "Back" commands navigate to a fresh page, so there is no history.</summary>
public sealed class NavigationService
{
    public event Action<ViewModelBase>? Navigated;

    public void Navigate(ViewModelBase page) => Navigated?.Invoke(page);
}
