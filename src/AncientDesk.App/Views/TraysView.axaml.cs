/*
 * Routes clicks in the trays view to its TraysViewModel, passing along the tray, slot or coin chip
 * bound to the clicked control. A handler does nothing unless both the sender's and the view's
 * DataContext have the expected types.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class TraysView : UserControl
{
    public TraysView()
    {
        InitializeComponent();
    }

    private void OnTrayClicked(object? sender, RoutedEventArgs e)
    {
        // The task is discarded, so the handler returns at once without awaiting it.
        if (sender is Control { DataContext: TrayItem t } && DataContext is TraysViewModel vm)
            _ = vm.SelectTrayAsync(t);
    }

    private void OnSlotClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: TraySlot s } && DataContext is TraysViewModel vm)
            vm.SlotClicked(s);
    }

    private void OnDeleteSlot(object? sender, RoutedEventArgs e)
    {
        // Set before the checks, so the click stops bubbling to enclosing controls even when
        // nothing is removed.
        e.Handled = true;
        if (sender is Control { DataContext: TraySlot s } && DataContext is TraysViewModel vm)
            _ = vm.RemoveFromTrayAsync(s);
    }

    private void OnPickCoin(object? sender, RoutedEventArgs e)
    {
        if (sender is Control { DataContext: CoinChip c } && DataContext is TraysViewModel vm)
            _ = vm.PickCoinAsync(c);
    }
}
