using Avalonia.Controls;
using Avalonia.Interactivity;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

/// <summary>
/// Exchanges list. Each card shows a preview; clicking it opens the item.
/// </summary>
public partial class ExchangesView : UserControl
{
    public ExchangesView() => InitializeComponent();

    /// <summary>
    /// Cards share one click handler; the clicked button's DataContext is the item from the
    /// ItemsControl template.
    /// </summary>
    private void OnCardClicked(object? sender, RoutedEventArgs e)
    {
        // Does nothing unless both the card item and the view model are present.
        if (sender is Control c && c.DataContext is CollectionListItem item &&
            DataContext is ExchangesViewModel vm)
            vm.Open(item);
    }
}
