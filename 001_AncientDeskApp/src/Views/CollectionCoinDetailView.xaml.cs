using Avalonia.Controls;

namespace AncientDesk.App.Views;

public partial class CollectionCoinDetailView : UserControl
{
    /// <summary>
    /// Code-behind only loads the markup; no logic lives here.
    /// </summary>
    public CollectionCoinDetailView()
    {
        // Must run first so named controls exist before use.
        InitializeComponent();
    }
}
