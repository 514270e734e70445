/*
 * Shows the collection's coins that are for sale and sends the user either to the collection
 * screen or to one coin's edit screen. The constructor starts LoadAsync without awaiting it, so
 * Items, IsEmpty and Summary are filled only after the service call completes.
 */
using System.Collections.ObjectModel;
using AncientDesk.App.Services;
using AncientDesk.Core.Collection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

public partial class ExchangesViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CollectionListItem> Items { get; } = new();

    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private string _summary = "";

    public ExchangesViewModel(ICollectionService collection, IServiceProvider sp, NavigationService navigation)
    {
        _collection = collection;
        _sp = sp;
        _navigation = navigation;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var items = await _collection.GetForSaleAsync();
        // Clearing first means a repeated load replaces the list instead of appending to it.
        Items.Clear();
        foreach (var c in items)
            Items.Add(new CollectionListItem(c));
        IsEmpty = Items.Count == 0;
        Summary = L.F("ExCountForSale", Items.Count);
    }

    [RelayCommand]
    private void OpenCollection() =>
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    /// <summary>
    /// The edit screen is built through its Create factory with the item's Id, not resolved from
    /// the container.
    /// </summary>
    public void Open(CollectionListItem item) =>
        _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, coinId: item.Id));
}
