/*
 * Avalonia user control whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace AncientDesk.App.Views;

public partial class StatisticsView : UserControl
{
    public StatisticsView() => InitializeComponent();
}
