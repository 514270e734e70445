/*
 * Wires an AppUpdateViewModel to this Avalonia window, closing the window when the view model asks
 * and cancelling its download whenever the window closes.
 */
using Avalonia.Controls;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class AppUpdateWindow : Window
{
    public AppUpdateWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            if (DataContext is AppUpdateViewModel vm)
            {
                vm.CloseRequested += () => Close();
            }
        };
        Closing += (_, _) =>
        {
            if (DataContext is AppUpdateViewModel vm)
            {
                // This runs on every close, including one triggered by CloseRequested.
                vm.CancelDownload();
            }
        };
    }
}
