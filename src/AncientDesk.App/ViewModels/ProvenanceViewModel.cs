/*
 * Loads the collection's coins with their provenance and turns each one into a display item. Each
 * item's title comes from the catalogue authority, or the inventory number if there is none,
 * followed by one formatted line per sale in event order. Loading starts from the constructor
 * without being awaited, so Items fills later and IsEmpty is set only when loading ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AncientDesk.Core.Collection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AncientDesk.App.ViewModels;

/// <summary>Une pièce de la collection dans la provenance : le nom de l'autorité du catalogue
/// (à défaut le n° d'inventaire), le n° d'inventaire et ses ventes.</summary>
public record ProvenanceCoinItem(string Title, string Subtitle,
    ObservableCollection<string> Events);

/// <summary>Chronologie des ventes des pièces de la collection.</summary>
public partial class ProvenanceViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;

    public ObservableCollection<ProvenanceCoinItem> Items { get; } = new();
    [ObservableProperty] private bool _isEmpty;

    public ProvenanceViewModel(ICollectionService collection)
    {
        _collection = collection;
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var coins = await _collection.GetWithProvenanceAsync();
        Items.Clear();
        foreach (var c in coins)
        {
            // The coin's own authority is tried before its type's authority; if the catalogue term
            // comes back null, the inventory number is used as the title.
            var name = AncientDesk.Core.CatalogTerms.Authority(c.Authority ?? c.CoinType?.Authority)
                ?? c.InventoryNumber;
            var evts = new ObservableCollection<string>(
                c.ProvenanceEvents.OrderBy(e => e.Order).Select(Format));
            Items.Add(new ProvenanceCoinItem(name, c.InventoryNumber, evts));
        }
        IsEmpty = Items.Count == 0;
    }

    private static string Format(AncientDesk.Core.Entities.ProvenanceEvent e)
    {
        // Parts keep this fixed order, and blank ones are dropped at the join. For example, a sale
        // with only a 2004 date and a price of 1500 in EUR reads "2004  ·  1 500 EUR", with the
        // digits grouped the French way.
        var parts = new[]
        {
            e.AuctionHouse,
            e.Collection,
            e.Seller,
            string.IsNullOrWhiteSpace(e.LotNumber) ? null : "Lot " + e.LotNumber,
            e.Date?.Year.ToString(Fr),
            e.Price is { } p ? p.ToString("N0", Fr) + " " + e.Currency : null,
        };
        var kept = parts.Where(s => !string.IsNullOrWhiteSpace(s));
        return string.Join("  ·  ", kept);
    }

    /// <summary>
    /// Year and price are always formatted in French, whatever the current culture is.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");
}
