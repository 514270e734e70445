/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace AncientDesk.App.Views;

public partial class PlaceholderView : UserControl
{
    public PlaceholderView()
    {
        // Controls declared in the markup exist only after this call.
        InitializeComponent();
    }
}
