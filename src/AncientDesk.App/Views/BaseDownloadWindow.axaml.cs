/*
 * Avalonia window that closes itself when its BaseDownloadViewModel data context raises
 * CloseRequested.
 */
using Avalonia.Controls;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class BaseDownloadWindow : Window
{
    public BaseDownloadWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            // Any other data context type leaves the window without this close hook.
            if (DataContext is BaseDownloadViewModel vm)
                vm.CloseRequested += () => Close();
        };
    }
}
