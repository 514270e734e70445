/*
 * Builds the collection screen: a list of the user's coins, an empty flag and a count summary. The
 * constructor starts loading the service's coins and wraps each in a CollectionListItem. That item
 * merges the user's own record with its catalog type, preferring the record's values. The commands
 * navigate to a new-coin editor or to the detail view of a chosen item.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>View item over a collection coin. Authority, denomination and date come primarily from the user's own record; the catalog type fills gaps.</summary>
public class CollectionListItem
{
    public Guid Id { get; }
    public Guid? CoinTypeId { get; }
    public string Authority { get; }
    public string Denomination { get; }
    public string MintAndDate { get; }
    public string Grade { get; }
    public bool IsFavorite { get; }
    public string? ObverseImagePath { get; }
    public bool HasImage => !string.IsNullOrWhiteSpace(ObverseImagePath);

    public CollectionListItem(CollectionCoin c)
    {
        Id = c.Id;
        CoinTypeId = c.CoinTypeId;
        var type = c.CoinType;
        // Whitespace-only values count as empty, so a blank record authority falls through to the
        // catalog type's authority; when the lookup yields null, the localized "to identify" text
        // is shown.
        Authority = CatalogTerms.Authority(FirstNonEmpty(c.Authority, type?.Authority)) ?? L.T("CollCoinToIdentify");
        Denomination = CatalogTerms.Denomination(FirstNonEmpty(c.Denomination, type?.Denomination)) ?? "";

        var date = !string.IsNullOrWhiteSpace(c.DateText) ? c.DateText : CoinFormat.DateRange(type?.DateFrom, type?.DateTo);
        // Blank parts are dropped before joining: Mint "Rome" with DateText "AD 117" gives "Rome,
        // AD 117", and a missing mint gives just "AD 117".
        MintAndDate = string.Join(", ", new[] { type?.Mint, date }.Where(s => !string.IsNullOrWhiteSpace(s)));
        Grade = c.Grade ?? "";
        IsFavorite = c.IsFavorite;

        // User-owned obverse first, then any user-owned image, then the catalog's obverse, then
        // any catalog image.
        var img = c.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse && i.IsUserOwned)
                  ?? c.Images.FirstOrDefault(i => i.IsUserOwned)
                  ?? type?.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)
                  ?? type?.Images.FirstOrDefault();
        ObverseImagePath = img?.LocalPath;
    }

    /// <summary>
    /// Returns null when every value is null or whitespace.
    /// </summary>
    private static string? FirstNonEmpty(params string?[] values) => values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));
}

public partial class CollectionViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    public ObservableCollection<CollectionListItem> Items { get; } = new();

    [ObservableProperty] private bool _isEmpty;
    [ObservableProperty] private string _summary = "";

    public CollectionViewModel(ICollectionService collection, IServiceProvider sp, NavigationService navigation)
    {
        _collection = collection; _sp = sp; _navigation = navigation;
        // Not awaited, so Items, IsEmpty and Summary fill in after construction returns.
        LoadAsync();
    }

    private async Task LoadAsync()
    {
        var all = await _collection.GetAllAsync();
        Items.Clear();
        foreach (var c in all) Items.Add(new CollectionListItem(c));
        IsEmpty = Items.Count == 0;
        Summary = L.F("CollCountInCollection", Items.Count);
    }

    [RelayCommand]
    private void Add() => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp));

    [RelayCommand]
    private void Open(CollectionListItem? item)
    {
        if (item == null) return;
        // The item's Id is passed as an explicit constructor argument; other parameters come from
        // the service provider.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(_sp, item.Id));
    }
}
