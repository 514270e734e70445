using Avalonia.Controls;

namespace AncientDesk.App.Views;

/// <summary>Carries no logic; every action is a SettingsViewModel command.</summary>
public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
