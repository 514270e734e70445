/*
 * Code-behind for the dashboard view that passes a click on a recent acquisition item to the view
 * model's open-recent command.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace AncientDesk.App.Views
{
    public partial class DashboardView : UserControl
    {
        public DashboardView()
        {
            InitializeComponent();
        }

        // Обробник CODE-BEHIND
        private void OnRecentClicked(object sender, RoutedEventArgs e)
        {
            // Clicks whose sender's DataContext is not a RecentAcquisition are ignored.
            if (sender is Control control && control.DataContext is Core.Dashboard.RecentAcquisition acq)
            {
                // Nothing runs unless the view's own DataContext is a DashboardViewModel.
                if (DataContext is ViewModels.DashboardViewModel vm)
                {
                    vm.OpenRecentCommand.Execute(acq);
                }
            }
        }
    }
}
