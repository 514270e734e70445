using Avalonia.Controls;
using AppDownloadViewModel = AncientDesk.App.ViewModels.BaseDownloadViewModel;

namespace AncientDesk.App.Views;

public partial class BaseDownloadWindow : Window
{
    public BaseDownloadWindow()
    {
        InitializeComponent();
        // Subscribes on each DataContext change, so the window closes whenever the assigned view
        // model raises CloseRequested.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is AppDownloadViewModel vm)
                vm.CloseRequested += () => Close();
        };
    }
}
