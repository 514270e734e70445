/*
 * Lists the wanted coin types from the wishlist service. The list is loaded once, when the view
 * model is built, and summary and empty flags are kept in step after each change. Commands
 * navigate to the catalogue or to a type's detail, or take an entry off the wishlist.
 */
using System.Collections.ObjectModel;
using AncientDesk.App.Services;
using AncientDesk.Core.Catalogue;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

public partial class WishlistViewModel : ViewModelBase
{
    private readonly IWishlistService _wishlist;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CoinTypeListItem> Items { get; } = [];

    [ObservableProperty]
    private bool _isEmpty;

    [ObservableProperty]
    private string _summary = "";

    public WishlistViewModel(IWishlistService wishlist, IServiceProvider sp, NavigationService navigation)
    {
        _wishlist = wishlist;
        _sp = sp;
        _navigation = navigation;
        // Not awaited, so Items, IsEmpty and Summary fill in after construction returns.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var rows = await _wishlist.GetWantedAsync();
        Items.Clear();
        foreach (var ct in rows)
            // Un manquant : le compteur d'emplacements ne concerne pas une wishlist.
            Items.Add(new CoinTypeListItem(ct, null, null, true));
        IsEmpty = Items.Count == 0;
        Summary = L.F("WlCountWanted", Items.Count);
    }

    [RelayCommand]
    private void OpenCatalogue() => _navigation.Navigate(_sp.GetRequiredService<CatalogueViewModel>());

    /// <summary>
    /// ActivatorUtilities resolves the detail view model's other dependencies from the provider and
    /// passes item.Id as an extra constructor argument.
    /// </summary>
    public void Open(CoinTypeListItem item)
        => _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, item.Id));

    [RelayCommand]
    private async Task Remove(CoinTypeListItem? item)
    {
        if (item is null) return;
        // The service is updated first. If that call throws, the entry stays in the list.
        await _wishlist.SetWantedAsync(item.Id, false);
        Items.Remove(item);
        IsEmpty = Items.Count == 0;
        Summary = L.F("WlCountWanted", Items.Count);
    }
}
