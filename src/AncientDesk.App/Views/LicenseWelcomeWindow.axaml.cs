using Avalonia.Controls;
using Avalonia.Input;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views
{
    /// <summary>
    /// First-run license / welcome screen. Closes once the view model reports
    /// that the app is unlocked or asks for the window to close.
    /// </summary>
    public partial class LicenseWelcomeWindow : Window
    {
        public LicenseWelcomeWindow()
        {
            InitializeComponent();

            // Subscriptions are added whenever DataContext becomes a LicenseWelcomeViewModel, and
            // earlier ones are never removed, so re-assigning a model leaves the window closing on
            // any of them.
            DataContextChanged += (_, _) =>
            {
                if (DataContext is LicenseWelcomeViewModel vm)
                {
                    vm.Unlocked += () => Close();
                    vm.CloseRequested += () => Close();
                }
            };
        }
    }
}
