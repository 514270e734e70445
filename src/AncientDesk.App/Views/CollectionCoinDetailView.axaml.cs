/*
 * Builds the coin detail user control by loading its Avalonia markup through InitializeComponent.
 */
using System.Runtime.Versioning;
using Avalonia.Controls;
using Avalonia.Input;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class CollectionCoinDetailView : UserControl
{
    public CollectionCoinDetailView()
    {
        InitializeComponent();
    }
}
