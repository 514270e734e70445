/*
 * Code-behind for the catalogue view: each click handler reads the coin type item bound to the
 * clicked control and passes it to the view model's select, wishlist-toggle or delete method,
 * starting the task without awaiting it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class CatalogueView : UserControl
{
    public CatalogueView()
    {
        InitializeComponent();
    }

    private void OnCardClicked(object? sender, RoutedEventArgs e)
    {
        // Nothing happens unless the clicked control carries a CoinTypeListItem and this view's
        // DataContext is a CatalogueViewModel.
        if (sender is Control ctrl && ctrl.DataContext is CoinTypeListItem item
            && DataContext is CatalogueViewModel vm)
        {
            _ = vm.SelectAsync(item);
        }
    }

    private void OnHeartClicked(object? sender, RoutedEventArgs e)
    {
        // Marking the event handled stops it from bubbling up to handlers on parent controls.
        e.Handled = true;
        if (sender is Control ctrl && ctrl.DataContext is CoinTypeListItem item
            && DataContext is CatalogueViewModel vm)
        {
            _ = vm.ToggleWishlistAsync(item);
        }
    }

    private void OnDeleteClicked(object? sender, RoutedEventArgs e)
    {
        // Handled for the same reason as the heart click, so the event goes no further up the
        // tree.
        e.Handled = true;
        if (sender is Control ctrl && ctrl.DataContext is CoinTypeListItem item
            && DataContext is CatalogueViewModel vm)
        {
            _ = vm.DeleteTypeAsync(item);
        }
    }
}
