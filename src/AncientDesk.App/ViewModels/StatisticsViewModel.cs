/*
 * Builds the collection statistics screen. When the license state is unlocked at construction, the
 * constructor starts LoadAsync without awaiting it. LoadAsync reads every coin and the catalogue
 * count, then fills the headline strings and the bar and period collections that the view binds
 * to. In demo mode nothing is loaded and the defaults stay as they are. The ActivateLicense
 * command then navigates to the settings view model, which it resolves from the service provider.
 * Bars ranks labels by how often they occur, and ClassifyPeriod with PeriodColors feeds the period
 * breakdown.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Dashboard;
using AncientDesk.Core.Licensing;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>
/// Statistiques de la collection : indicateurs clés puis répartitions. En
/// version démo, aucune donnée n'est chargée : les analyses restent
/// acquises à l'activation.
/// </summary>
public partial class StatisticsViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly ICatalogueService _catalogue;
    private readonly NavigationService _navigation;
    private readonly IServiceProvider _sp;

    // Les nombres et montants sont formatés selon la culture d'affichage courante.
    private static CultureInfo UiCulture => Localizer.Current.Culture;

    /// <summary>
    /// Read only once, in the constructor. Unlocking later does not make this instance load its
    /// data.
    /// </summary>
    public bool IsFull { get; }
    public bool IsDemo => !IsFull;

    /// <summary>
    /// These defaults are what demo mode displays, because LoadAsync never runs there.
    /// </summary>
    [ObservableProperty] private bool _isEmpty = true;
    [ObservableProperty] private string _collectionCount = "0";
    [ObservableProperty] private string _purchaseTotal = "0 €";
    [ObservableProperty] private string _estimatedTotal = "0 €";
    [ObservableProperty] private string _catalogueCount = "0";
    [ObservableProperty] private string _authorityCount = "0";
    [ObservableProperty] private string _mintCount = "0";

    public ObservableCollection<PeriodSlice> ByPeriod { get; } = [];
    public ObservableCollection<StatBar> ByMetal { get; } = [];
    public ObservableCollection<StatBar> ByDenomination { get; } = [];
    public ObservableCollection<StatBar> TopAuthorities { get; } = [];
    public ObservableCollection<StatBar> ExpensesByYear { get; } = [];

    public StatisticsViewModel(
        ICollectionService collection,
        ICatalogueService catalogue,
        NavigationService navigation,
        ILicenseEngine license,
        IServiceProvider sp)
    {
        _collection = collection;
        _catalogue = catalogue;
        _navigation = navigation;
        _sp = sp;
        IsFull = license.State.IsUnlocked;

        if (IsFull)
        {
            // The task is discarded, so the properties and collections change as each await inside
            // LoadAsync completes.
            _ = LoadAsync();
        }
    }

    [RelayCommand]
    private void ActivateLicense() => _navigation.Navigate(_sp.GetRequiredService<SettingsViewModel>());

    private async Task LoadAsync()
    {
        var coins = await _collection.GetAllAsync();
        var catalogueTotal = await _catalogue.CountAsync();
        CatalogueCount = catalogueTotal.ToString("N0", UiCulture);
        IsEmpty = coins.Count == 0;
        CollectionCount = coins.Count.ToString("N0", UiCulture);
        // A missing price counts as zero. For example, prices of 120 and null give "120 €" before
        // culture grouping.
        PurchaseTotal = $"{coins.Sum(c => c.PurchasePrice ?? 0).ToString("N0", UiCulture)} €";
        EstimatedTotal = $"{coins.Sum(c => c.EstimatedValue ?? 0).ToString("N0", UiCulture)} €";

        // The coin's own value wins unless it is blank, in which case its type's value is used.
        // Values are normalised by CatalogTerms, and blanks are dropped after normalising.
        // Duplicates are kept so that Bars can count occurrences.
        var authorities = coins.Select(c => CatalogTerms.Authority(FirstNonEmpty(c.Authority, c.CoinType?.Authority)))
            .Where(NotEmpty).ToList();
        var mints = coins.Select(c => c.CoinType?.Mint).Where(NotEmpty).ToList();
        AuthorityCount = authorities.Distinct().Count().ToString("N0", UiCulture);
        MintCount = mints.Distinct().Count().ToString("N0", UiCulture);

        Fill(TopAuthorities, Bars(authorities, 6));
        Fill(ByMetal, Bars(coins.Select(c => CatalogTerms.Material(FirstNonEmpty(c.Material, c.CoinType?.Material))).Where(NotEmpty), 6));
        Fill(ByDenomination, Bars(coins.Select(c => CatalogTerms.Denomination(FirstNonEmpty(c.Denomination, c.CoinType?.Denomination))).Where(NotEmpty), 6));

        // Répartition par période historique.
        var groups = coins
            .GroupBy(c => ClassifyPeriod(c.CoinType))
            .Select(g => (Key: g.Key, Count: g.Count()))
            .OrderByDescending(x => x.Count).ToList();
        // This equals coins.Count, since every coin falls into exactly one period group.
        var total = groups.Sum(x => x.Count);
        ByPeriod.Clear();
        foreach (var (key, count) in groups)
        {
            // The percentage is rounded to one decimal, so 1 coin out of 3 gives 33.3. The label
            // is translated, but the colour lookup uses the untranslated key that ClassifyPeriod
            // returns.
            ByPeriod.Add(new PeriodSlice(CatalogTerms.Period(key), count,
                total == 0 ? 0 : Math.Round(100.0 * count / total, 1),
                PeriodColors.TryGetValue(key, out var hex) ? hex : "#C7CDD6"));
        }

        // Coins without a purchase date are left out of this chart. Within each calendar year,
        // null prices add zero.
        var byYear = coins
            .Where(c => c.PurchaseDate.HasValue)
            .GroupBy(c => c.PurchaseDate!.Value.Year)
            .Select(g => (Year: g.Key, Amount: g.Sum(c => c.PurchasePrice ?? 0)))
            .OrderBy(x => x.Year).ToList();
        var maxAmount = byYear.Count > 0 ? byYear.Max(x => x.Amount) : 0m;
        ExpensesByYear.Clear();
        foreach (var (year, amount) in byYear)
        {
            // The width is relative to the largest year: 500 against a maximum of 2000 gives 25.
            // The zero check covers years whose amounts sum to zero.
            ExpensesByYear.Add(new StatBar(
                year.ToString(),
                $"{amount.ToString("N0", UiCulture)} €",
                maxAmount == 0 ? 0 : (double)(100m * amount / maxAmount)));
        }
    }

    /// <summary>Regroupement par occurrence, barres proportionnelles au rang 1.</summary>
    private static List<StatBar> Bars(IEnumerable<string> values, int take)
    {
        // Grouping uses exact string equality. Because the sort is stable, equal counts keep the
        // order in which labels first appeared.
        var grouped = values.GroupBy(v => v)
            .Select(g => (Label: g.Key, Count: g.Count()))
            .OrderByDescending(x => x.Count)
            .Take(take)
            .ToList();
        // The bar with the top count gets 100. Counts of 6 and 3 give widths of 100 and 50.
        var max = grouped.Count > 0 ? grouped.Max(x => x.Count) : 1;
        return grouped.Select(g => new StatBar(g.Label, g.Count.ToString(UiCulture), max == 0 ? 0 : 100.0 * g.Count / max)).ToList();
    }

    private static void Fill(ObservableCollection<StatBar> target, List<StatBar> items)
    {
        // Items are added one by one, so the view receives a change notification for each one.
        target.Clear();
        foreach (var bar in items)
        {
            target.Add(bar);
        }
    }

    private static bool NotEmpty(string? s) => !string.IsNullOrWhiteSpace(s);

    /// <summary>
    /// This returns b even when b is blank or null, so callers filter the result with NotEmpty.
    /// </summary>
    private static string? FirstNonEmpty(string? a, string? b) =>
        string.IsNullOrWhiteSpace(a) ? b : a;

    /// <summary>Classe une pièce dans l'une des périodes d'orientation.</summary>
    private static string ClassifyPeriod(AncientDesk.Core.Entities.CoinType? type)
    {
        if (type is null)
        {
            return "Inconnu";
        }

        // Culture is checked before dates, so Gaulish and Republican types ignore their date
        // fields.
        if (type.Culture == AncientDesk.Core.CoinCulture.Gaulish)
        {
            return "Gauloises";
        }

        if (type.Culture == AncientDesk.Core.CoinCulture.RomanRepublican)
        {
            return "République romaine";
        }

        // DateFrom is preferred, and negative years are BC. For example, -44 gives République
        // romaine, -27 and 284 give Haut-Empire, and 300 gives Bas-Empire.
        var year = type.DateFrom ?? type.DateTo;
        if (year is null)
        {
            return "Inconnu";
        }

        // These strings must match the keys of PeriodColors exactly. Otherwise the slice falls
        // back to the default colour.
        return year < -27 ? "République romaine" : year <= 284 ? "Haut-Empire" : "Bas-Empire";
    }

    /// <summary>Couleur de référence par période, en cohérence avec le tableau de bord.</summary>
    private static readonly Dictionary<string, string> PeriodColors = new()
    {
        ["République romaine"] = "#B0894F",
        ["Haut-Empire"] = "#1B2A4A",
        ["Bas-Empire"] = "#5B79A8",
        ["Gauloises"] = "#7A9E7E",
        ["Inconnu"] = "#C7CDD6"
    };
}
