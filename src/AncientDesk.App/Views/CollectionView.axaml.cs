/*
 * Avalonia user control whose constructor loads its markup-defined layout via InitializeComponent.
 */
using Avalonia.Controls;

namespace AncientDesk.App.Views;

public partial class CollectionView : UserControl
{
    public CollectionView()
    {
        InitializeComponent();
    }
}
