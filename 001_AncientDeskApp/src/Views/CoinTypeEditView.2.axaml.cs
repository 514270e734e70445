using System.Runtime.Versioning;
using Avalonia.Controls;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class CoinTypeEditView : UserControl
{
    public CoinTypeEditView()
    {
        // Loads the markup; the DataContext is expected to be a CoinTypeEditViewModel.
        InitializeComponent();
    }
}
