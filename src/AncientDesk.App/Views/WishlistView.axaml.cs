/*
 * Loads the wishlist view and passes a clicked card's list item to the view's view model to open.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace AncientDesk.App.Views;

public partial class WishlistView : UserControl
{
    public WishlistView() => InitializeComponent();

    private void OnCardClicked(object? sender, RoutedEventArgs e)
    {
        // Ignores clicks unless the sender's data is a CoinTypeListItem and this view's
        // DataContext is a WishlistViewModel.
        if (sender is Control { DataContext: ViewModels.CoinTypeListItem item }
            && DataContext is ViewModels.WishlistViewModel vm)
            vm.Open(item);
    }
}
