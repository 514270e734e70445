/*
 * A view model for browsing a coin-type catalogue. Filter pickers combine canonical lists with
 * values found in the database, and lookup dictionaries turn the chosen display labels back into
 * stored values. Each load is either a free-text search, capped at SearchLimit and not paged, or a
 * filtered page with a total count. InitAsync runs from the constructor and loads the options, the
 * user's collection photos and the wishlist before its own reload, and a Preset that arrives
 * earlier is held until then. Every filter change returns to page one and reloads, and a reload
 * token drops stale results. A one-permit semaphore keeps list loads and detail lookups from
 * running at the same time.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Search;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>
/// Catalogue DB : recherche / parcours filtré / liste paginée.
/// Détail d’un type : panneau latéral (sans fenêtre flottante).
/// </summary>
public partial class CatalogueViewModel : ViewModelBase
{
    /// <summary>
    /// Serves both as the "100" page size and as the row cap for free-text search.
    /// </summary>
    private const int SearchLimit = 100;

    private readonly ICatalogueService _catalogue;
    private readonly ISearchService _search;
    private readonly ICollectionService _collection;
    private readonly IWishlistService _wishlist;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;

    // Images de ma collection par type + souhaits
    private readonly Dictionary<Guid, string> _userObv = new();
    /// <summary>
    /// Maps a coin type id to a user-owned photo path, one map per side.
    /// LoadCollectionOverlaysAsync fills them, and ReloadAsync reads them to build each list item.
    /// </summary>
    private readonly Dictionary<Guid, string> _userRev = new();
    /// <summary>
    /// LoadCollectionOverlaysAsync replaces this set, and ToggleWishlistAsync keeps it in step so
    /// that rebuilt items show the right wish state.
    /// </summary>
    private HashSet<Guid> _wantedIds = new();

    /// <summary>
    /// Each ReloadAsync increments this, and a run whose copy no longer matches discards its rows
    /// and leaves IsBusy to the newer run.
    /// </summary>
    private int _reloadToken;
    /// <summary>
    /// Zero-based page index, so the page shown to the user is _page + 1.
    /// </summary>
    private int _page;
    private int _total;
    /// <summary>
    /// Id of the type shown in the side panel, used by OpenFullSheet, AddDetailToCollection and
    /// DeleteTypeAsync.
    /// </summary>
    private Guid? _detailId;

    /// <summary>
    /// Allows one permit, so ReloadAsync and SelectAsync never call the catalogue or collection
    /// services at the same time.
    /// </summary>
    private readonly SemaphoreSlim _dbGate = new(1, 1);
    /// <summary>
    /// Belongs to the newest pending query debounce, and the next keystroke cancels it.
    /// </summary>
    private CancellationTokenSource? _debounceCts;

    // Pré-sélection depuis un accès rapide (ex. carte Tableau de bord)
    private CoinCulture? _pendingCulture;
    /// <summary>
    /// Holds a preset until options exist, because authority matching needs AuthorityOptions to be
    /// filled.
    /// </summary>
    private string? _pendingAuthority;
    /// <summary>
    /// Set by InitAsync only after every picker and overlay has loaded.
    /// </summary>
    private bool _optionsLoaded;

    // Valeurs machine ↔ libellé affiché
    private readonly Dictionary<string, CoinCulture> _cultureValues = new();
    private readonly Dictionary<string, string> _periodValues = new(); // libellé → valeur interne
    private readonly Dictionary<string, string> _materialValues = new(); // libellé → valeur canonique
    /// <summary>
    /// Maps a translated denomination label to its raw value, as _materialValues does for
    /// materials.
    /// </summary>
    private readonly Dictionary<string, string> _denominationValues = new();

    /// <summary>
    /// Only these cultures are offered in the culture picker, and in this order.
    /// </summary>
    private static readonly CoinCulture[] FilterCultures =
    [
        CoinCulture.RomanImperial, CoinCulture.RomanRepublican, CoinCulture.RomanProvincial,
        CoinCulture.Greek, CoinCulture.Gaulish, CoinCulture.Byzantine,
    ];

    /// <summary>
    /// Converts the picker label to a row count: "50" gives 50, "100" gives SearchLimit, the
    /// localized "all" label gives int.MaxValue, and anything else gives 25. With int.MaxValue the
    /// page count is always 1, so the offset stays 0.
    /// </summary>
    private int CurrentPageSize => SelectedPageSize switch
    {
        "50" => 50,
        "100" => SearchLimit,
        _ when SelectedPageSize == PageSizeAll => int.MaxValue,
        _ => 25,
    };

    [ObservableProperty] private bool _isListView;
    [ObservableProperty] private string _query = "";
    [ObservableProperty] private string _resultSummary = "";
    [ObservableProperty] private string _pageInfo = "";
    [ObservableProperty] private bool _canPrev;
    [ObservableProperty] private bool _canNext;
    [ObservableProperty] private bool _isBusy;

    /// <summary>
    /// The selected filters hold display labels, not stored values, and BuildFilter maps them back.
    /// A label with no mapping, such as the "all" entries, means no constraint.
    /// </summary>
    [ObservableProperty] private string _selectedCulture = AllCultures;
    [ObservableProperty] private string _selectedMaterial = AllMaterials;
    [ObservableProperty] private string _selectedDenomination = AllDenominations;
    /// <summary>
    /// May be a group header, which carries a culture or period filter instead of an authority
    /// value.
    /// </summary>
    [ObservableProperty] private AuthorityOption? _selectedAuthorityOption;
    [ObservableProperty] private string _selectedPeriod = AllPeriods;
    [ObservableProperty] private string _selectedPageSize = "25";

    /// <summary>
    /// The last entry is a localized label, which CurrentPageSize compares against PageSizeAll.
    /// </summary>
    public ObservableCollection<string> PageSizeOptions { get; } = ["25", "50", "100", PageSizeAll];
    public ObservableCollection<string> CultureOptions { get; } = [AllCultures];
    public ObservableCollection<string> MaterialOptions { get; } = [AllMaterials];
    public ObservableCollection<string> DenominationOptions { get; } = [AllDenominations];
    /// <summary>Options du picker d'autorité (titres de groupe compris).</summary>
    public ObservableCollection<AuthorityOption> AuthorityOptions { get; } = [];
    public ObservableCollection<string> PeriodOptions { get; } = [AllPeriods];
    public ObservableCollection<CoinTypeListItem> Items { get; } = [];

    /// <summary>
    /// SelectAsync fills these side-panel fields, and Dash shows "—" when a value is blank.
    /// </summary>
    [ObservableProperty] private bool _detailVisible;
    /// <summary>
    /// Tab index of the side panel: SelectAsync opens tab 0 when there is a description and tab 1
    /// otherwise.
    /// </summary>
    [ObservableProperty] private int _detailTab;
    [ObservableProperty] private string _detailTitle = "";
    [ObservableProperty] private string _detailSubtitle = "";
    [ObservableProperty] private string _detailDescription = "";
    [ObservableProperty] private bool _hasDetailDescription;
    [ObservableProperty] private string _detailAuthority = "—";
    [ObservableProperty] private string _detailMint = "—";
    [ObservableProperty] private string _detailDate = "—";
    [ObservableProperty] private string _detailMaterial = "—";
    [ObservableProperty] private string _detailReference = "—";
    [ObservableProperty] private string? _detailObverseLegend;
    [ObservableProperty] private string? _detailReverseLegend;
    [ObservableProperty] private string? _detailObverseImagePath;
    [ObservableProperty] private string? _detailReverseImagePath;
    [ObservableProperty] private bool _detailHasReverse;
    /// <summary>
    /// Full-size image overlay, driven by ShowZoom and CloseZoom.
    /// </summary>
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;

    // Libellés recalculés à chaque changement de langue.
    private static string AllCultures => L.T("CatAllCultures");
    private static string AllMaterials => L.T("CatAllMaterials");
    private static string AllDenominations => L.T("CatAllDenominations");
    private static string AllAuthorities => L.T("CatAllAuthorities");
    private static string AllPeriods => L.T("CatAllPeriods");
    /// <summary>
    /// Read each time it is used, so comparisons always use the label in the current language.
    /// </summary>
    private static string PageSizeAll => L.T("CatPageAll");

    public CatalogueViewModel(
        ICatalogueService catalogue,
        ISearchService search,
        ICollectionService collection,
        IWishlistService wishlist,
        IServiceProvider sp,
        NavigationService navigation)
    {
        _catalogue = catalogue;
        _search = search;
        _collection = collection;
        _wishlist = wishlist;
        _sp = sp;
        _navigation = navigation;
        // The displayed culture label is both the picker entry and the key that leads back to the
        // enum value.
        foreach (var c in FilterCultures)
        {
            string label = CatalogTerms.Culture(c);
            _cultureValues[label] = c;
            CultureOptions.Add(label);
        }

        // The key gives the translated label, and the second value is the stored period string
        // that the filter sends to the catalogue.
        foreach (var (key, label) in new[]
        {
            ("PeriodRomanRepublic", "République romaine"),
            ("PeriodEarlyEmpireShort", "Haut-Empire"),
            ("PeriodLateEmpireShort", "Bas-Empire"),
            ("PeriodGaulish", "Gauloises"),
        })
        {
            // The same translated text is used as the dictionary key and as the picker entry, so a
            // selection maps straight back to the stored period.
            _periodValues[L.T(key)] = label;
            PeriodOptions.Add(L.T(key));
        }

        // InitAsync charge les options puis (re)charge la liste.
        _ = InitAsync();
    }

    /// <summary>
    /// Material and denomination pickers come first, then authorities, then collection overlays.
    /// Overlays must be present before the final reload so that items carry user photos and wish
    /// state. A pending preset works through the property change handlers, which start their own
    /// reload.
    /// </summary>
    private async Task InitAsync()
    {
        // Canonical materials come first, then values present in the database, with duplicates
        // dropped by their translated label.
        AddOptions(MaterialOptions, _materialValues, CatalogTerms.Material, MaterialCatalog.All,
            await _catalogue.GetMaterialsAsync());
        AddOptions(DenominationOptions, _denominationValues, CatalogTerms.Denomination, DenominationCatalog.All,
            await _catalogue.GetDenominationsAsync());

        // Setting the "all" authority here already starts a reload through its change handler, and
        // the later reload replaces it through the token.
        await BuildAuthorityOptionsAsync();
        await LoadCollectionOverlaysAsync();
        _optionsLoaded = true;

        if (_pendingCulture is not null || _pendingAuthority is not null)
            ApplyPreset();
        else
            await ReloadAsync();
    }

    /// <summary>
    /// Can be called before or after initialization. Before, the values are stored and InitAsync
    /// applies them; after, they apply at once.
    /// </summary>
    public void Preset(CoinCulture? culture, string? authority)
    {
        _pendingCulture = culture;
        _pendingAuthority = authority;
        if (_optionsLoaded)
            ApplyPreset();
    }

    /// <summary>
    /// Clears the pending values first so that a later InitAsync or Preset does not apply them
    /// again.
    /// </summary>
    private void ApplyPreset()
    {
        CoinCulture? culture = _pendingCulture;
        string? authority = _pendingAuthority;
        _pendingCulture = null;
        _pendingAuthority = null;

        // The authority is matched case-insensitively against the Value of leaf options only. An
        // unknown authority leaves the selection unchanged.
        if (authority is not null)
        {
            // Autorités : l'option porte son filtre précis.
            var match = AuthorityOptions.FirstOrDefault(o =>
                !o.IsHeader && string.Equals(o.Value, authority, StringComparison.OrdinalIgnoreCase));
            if (match is not null) SelectedAuthorityOption = match;
        }

        // The culture is selected by its display label, and BuildFilter maps it back. A group
        // option with a CultureFilter still takes priority over it.
        if (culture is { } c)
        {
            // « Monnaies romaines » ou « Monnaies gauloises » depuis le tableau de bord.
            SelectedCulture = CatalogTerms.Culture(c);
        }
    }

    /// <summary>Construit le picker : groupes (en-têtes) et autorités.</summary>
    private async Task BuildAuthorityOptionsAsync()
    {
        // Roman authorities come only from the database, while the Gaulish list merges canonical
        // peoples with tribes stored in the database.
        var roman = await _catalogue.GetRomanAuthoritiesAsync();
        var romans = UnionOrdered([], roman, sort: true);

        var gaulish = await _catalogue.GetGaulishTribesAsync();
        var gauls = UnionOrdered(AuthorityCatalog.GaulishPeoples, gaulish, sort: true);

        AuthorityOptions.Clear();
        // Must stay first, because ResetFilters selects FirstOrDefault.
        var all = new AuthorityOption(AllAuthorities);
        AuthorityOptions.Add(all);

        // Groupes = raccourcis vers l'ensemble de la phase (Période stockée, pas d'autorité).
        AuthorityOptions.Add(new AuthorityOption(L.T("AuthGroupRepublic"), IsHeader: true, PeriodFilter: "République romaine"));
        AuthorityOptions.Add(new AuthorityOption(L.T("AuthGroupEarlyEmpire"), IsHeader: true, PeriodFilter: "Haut-Empire"));
        AuthorityOptions.Add(new AuthorityOption(L.T("AuthGroupLateEmpire"), IsHeader: true, PeriodFilter: "Bas-Empire"));
        foreach (var a in romans)
            AuthorityOptions.Add(new AuthorityOption(CatalogTerms.Authority(a), Value: a));

        AuthorityOptions.Add(new AuthorityOption(L.T("AuthGroupGauls"), IsHeader: true, CultureFilter: CoinCulture.Gaulish));
        // Gaulish entries are sorted again by their translated text under the current UI culture,
        // ignoring case. Roman entries keep the order of their raw values.
        var gaulOptions = gauls
            .Select(g => new AuthorityOption(CatalogTerms.Authority(g), Value: g))
            .OrderBy(o => o.Text, StringComparer.Create(Localizer.Current.Culture, ignoreCase: true));
        foreach (var o in gaulOptions) AuthorityOptions.Add(o);

        SelectedAuthorityOption = all;
    }

    /// <summary>
    /// Canonical values come first, and each is trimmed and kept only once, ignoring case, so the
    /// first spelling wins. Blank values are dropped. Example: canonical ["X"] with database [" x
    /// ", "Y", ""] gives ["X", "Y"].
    /// </summary>
    private static List<string> UnionOrdered(IEnumerable<string> canonical, IEnumerable<string> fromDb, bool sort)
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var list = new List<string>();
        foreach (var v in canonical.Concat(fromDb))
        {
            if (string.IsNullOrWhiteSpace(v)) continue;
            var t = v.Trim();
            if (seen.Add(t)) list.Add(t);
        }

        if (sort) list.Sort(StringComparer.CurrentCulture);
        return list;
    }

    /// <summary>
    /// Ajoute les valeurs canoniques puis celles réellement présentes en base, sans
    /// doublon (comparaison sur le libellé traduit).
    /// </summary>
    private static void AddOptions(
        ObservableCollection<string> target,
        Dictionary<string, string> values,
        Func<string, string> display,
        IEnumerable<string> canonical,
        IEnumerable<string> fromDb)
    {
        // Seeded with the existing entries, so the "all" label already present is never added
        // twice.
        var seen = new HashSet<string>(target, StringComparer.OrdinalIgnoreCase);
        foreach (var source in canonical.Concat(fromDb))
        {
            if (string.IsNullOrWhiteSpace(source)) continue;
            // Falls back to the raw value when the display function returns null.
            var label = display(source) ?? source;
            // Duplicates are detected by translated label, so when two raw values translate the
            // same, only the first is kept and mapped.
            if (!seen.Add(label)) continue;
            values[label] = source;
            target.Add(label);
        }
    }

    /// <summary>
    /// Each call cancels the previous wait, so only a query left unchanged for 180 ms starts a
    /// reload. The check after the delay also catches a cancellation that comes just as the delay
    /// finishes.
    /// </summary>
    private async void DebouncedReload()
    {
        _debounceCts?.Cancel();
        var cts = _debounceCts = new CancellationTokenSource();
        try { await Task.Delay(180, cts.Token); }
        catch (TaskCanceledException) { return; }

        if (!cts.IsCancellationRequested)
            await ReloadAsync();
    }

    // ---- Chargement ---- //

    /// <summary>Autorité choisie (sélection feuille seulement, jamais un en-tête de groupe).</summary>
    private string? SelectedAuthorityValue =>
        SelectedAuthorityOption is { IsHeader: false } opt && opt.Text != AllAuthorities
            ? opt.Value ?? opt.Text
            : null;

    /// <summary>
    /// Filtre issu des contrôles, en valeurs canoniques. Culture, période et autorité
    /// restent des filtres distincts : tout se combine.
    /// </summary>
    private CatalogueFilter BuildFilter() =>
        new(
            SelectedAuthorityOption?.CultureFilter ?? (_cultureValues.TryGetValue(SelectedCulture, out var c) ? c : null),
            _materialValues.TryGetValue(SelectedMaterial, out var m) ? m : null,
            _denominationValues.TryGetValue(SelectedDenomination, out var d) ? d : null,
            SelectedAuthorityValue,
            SelectedAuthorityOption?.PeriodFilter ?? (_periodValues.TryGetValue(SelectedPeriod, out var peri) ? peri : null));

    /// <summary>Remet tous les filtres à leur valeur par défaut.</summary>
    [RelayCommand]
    private void ResetFilters()
    {
        // Each setter fires its change handler and reload, and the token ensures that only the
        // last result is shown.
        SelectedCulture = AllCultures;
        SelectedMaterial = AllMaterials;
        SelectedDenomination = AllDenominations;
        SelectedAuthorityOption = AuthorityOptions.FirstOrDefault();
        SelectedPeriod = AllPeriods;
    }

    private async Task ReloadAsync()
    {
        // The token is taken before waiting on the gate, so a later call makes this one obsolete
        // even while it waits.
        int token = ++_reloadToken;
        IsBusy = true;
        try
        {
            bool searching = !string.IsNullOrWhiteSpace(Query);
            var filter = BuildFilter();
            int pageSize = CurrentPageSize;

            await _dbGate.WaitAsync();
            IReadOnlyList<CoinType> rows;
            try
            {
                // Runs after the gate is acquired, so an outdated call skips the database work
                // altogether.
                if (token != _reloadToken) return; // une frappe plus récente a pris le relais.
                if (searching)
                {
                    // A non-blank query ignores every filter and the page size, and returns at
                    // most SearchLimit rows.
                    rows = await _search.SearchCoinTypesAsync(Query, SearchLimit);
                }
                else
                {
                    // The offset is the page index times the page size: page index 2 with 25 rows
                    // gives offset 50.
                    _total = await _catalogue.CountAsync(filter);
                    rows = await _catalogue.GetPageAsync(_page * pageSize, pageSize, filter);
                }
            }
            finally
            {
                _dbGate.Release();
            }

            // Checked again because a newer reload may have started while this one was querying.
            if (token != _reloadToken) return; // requête plus récente en cours.

            Items.Clear();
            // Each row is wrapped with the user's photo paths and wish state from the overlay
            // maps.
            foreach (var t in rows)
            {
                Items.Add(new CoinTypeListItem(
                    t,
                    _userObv.TryGetValue(t.Id, out var obv) ? obv : null,
                    _userRev.TryGetValue(t.Id, out var rev) ? rev : null,
                    _wantedIds.Contains(t.Id)));
            }

            if (searching)
            {
                ResultSummary = L.F("CatResultsForQuery", Items.Count, Query);
                PageInfo = "";
                CanPrev = CanNext = false;
                return;
            }

            // Never less than 1. A total of 0 gives 1 page, and 51 rows at 25 per page gives 3
            // pages, with CanNext true on page index 0 and 1.
            int pageCount = Math.Max(1, (int)Math.Ceiling(_total / (double)pageSize));
            ResultSummary = L.F("CatTypesInCatalogueTotal", _total);
            // A single page shows the item count instead of "page x of y".
            PageInfo = pageCount == 1
                ? L.F("CatShownCount", Items.Count)
                : L.F("CatPageOf", _page + 1, pageCount);
            CanPrev = _page > 0;
            CanNext = _page < pageCount - 1;
        }
        finally
        {
            // Tout rechargement lancé après (changement de filtre) a repris la main :
            // la fin d'un ancien qui le remplace ne doit pas éteindre le spinner.
            if (token == _reloadToken) IsBusy = false;
        }
    }

    // ---- Modes et pagination ---- //

    [RelayCommand] private void ShowGrid() => IsListView = false;
    [RelayCommand] private void ShowList() => IsListView = true;

    [RelayCommand]
    private void NextPage()
    {
        // Uses the flags from the last completed reload, which keeps _page within range.
        if (!CanNext) return;
        _page++;
        _ = ReloadAsync();
    }

    [RelayCommand]
    private void PrevPage()
    {
        if (!CanPrev) return;
        _page--;
        _ = ReloadAsync();
    }

    /// <summary>
    /// Tout changement de filtre repart de la page 1 avant de recharger, qu'il vienne
    /// de l'UI ou non.
    /// </summary>
    partial void OnQueryChanged(string value) { _page = 0; DebouncedReload(); }
    /// <summary>
    /// Query changes are debounced, while picker changes reload at once.
    /// </summary>
    partial void OnSelectedCultureChanged(string value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedMaterialChanged(string value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedDenominationChanged(string value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedAuthorityOptionChanged(AuthorityOption? value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedPeriodChanged(string value) { _page = 0; _ = ReloadAsync(); }
    partial void OnSelectedPageSizeChanged(string value) { _page = 0; _ = ReloadAsync(); }

    /// <summary>Change l'onglet du panneau de détail.</summary>
    [RelayCommand]
    private void SelectTab(string index)
    {
        // The view passes the tab index as a string, and text that is not a number is ignored.
        if (int.TryParse(index, out int i)) DetailTab = i;
    }

    /// <summary>
    /// Uses the display description when one exists. Otherwise it joins the obverse and reverse
    /// descriptions with a newline, and returns an empty string when there are none.
    /// </summary>
    private static string DescriptionOf(CoinType t)
    {
        if (!string.IsNullOrWhiteSpace(t.DisplayDescriptionLocalized))
            return t.DisplayDescriptionLocalized.Trim();
        return string.Join(Environment.NewLine,
            new[] { t.ObverseDescriptionLocalized, t.ReverseDescriptionLocalized }
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim()));
    }

    /// <summary>
    /// Marks the selection by reference first. The type and the whole collection are then read
    /// under the gate. If the type no longer exists, the panel is left as it was.
    /// </summary>
    public async Task SelectAsync(CoinTypeListItem item)
    {
        foreach (var it in Items)
            it.IsSelected = ReferenceEquals(it, item);

        CoinType? t;
        IReadOnlyList<CollectionCoin> collection;
        await _dbGate.WaitAsync();
        try
        {
            t = await _catalogue.GetByIdAsync(item.Id);
            collection = t is not null ? await _collection.GetAllAsync() : [];
        }
        finally
        {
            _dbGate.Release();
        }
        if (t is null) return;

        _detailId = t.Id;
        DetailDescription = DescriptionOf(t);
        HasDetailDescription = DetailDescription.Length > 0;
        // Opens on the description tab only when there is text to show.
        DetailTab = HasDetailDescription ? 0 : 1;
        // Falls back to a generic title when the raw authority is blank, even if a localized form
        // exists.
        DetailTitle = string.IsNullOrWhiteSpace(t.Authority) ? L.T("CceTypeFallback") : t.AuthorityLocalized;
        DetailSubtitle = string.Join(" — ",
            new[] { t.DenominationLocalized, t.Mint, CoinFormat.DateRange(t.DateFrom, t.DateTo) }.Where(s => !string.IsNullOrWhiteSpace(s)));
        DetailAuthority = Dash(t.AuthorityLocalized);
        DetailMint = Dash(t.Mint);
        DetailDate = Dash(CoinFormat.DateRange(t.DateFrom, t.DateTo));
        DetailMaterial = Dash(t.MaterialLocalized);
        // Uses the primary reference and falls back to the RIC reference.
        DetailReference = Dash(t.ReferencePrimary ?? t.RicReference);
        DetailObverseLegend = t.ObverseLegend;
        DetailReverseLegend = t.ReverseLegend;

        // Falls back to any image when none is marked obverse, so a type with a single image still
        // shows it.
        var obv = t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)
                  ?? t.Images.FirstOrDefault();
        var rev = t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);

        DetailObverseImagePath = obv?.LocalPath;
        DetailReverseImagePath = rev?.LocalPath;
        DetailHasReverse = rev is not null;

        // The first collection coin of this type supplies the user's own photos, which replace the
        // catalogue images side by side.
        var mine = collection.FirstOrDefault(c => c.CoinTypeId == t.Id);
        if (mine is not null)
        {
            var obvImg = mine.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)
                         ?? mine.Images.FirstOrDefault(i => i.IsUserOwned);
            var revImg = mine.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse);
            if (obvImg is not null) DetailObverseImagePath = obvImg.LocalPath;
            if (revImg is not null)
            {
                DetailReverseImagePath = revImg.LocalPath;
                DetailHasReverse = true;
            }
        }

        DetailVisible = true;
    }

    [RelayCommand]
    private void CloseDetail() => DetailVisible = false;

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    /// <summary>
    /// The service is called first, so if it throws, the item and the local set stay unchanged.
    /// </summary>
    public async Task ToggleWishlistAsync(CoinTypeListItem item)
    {
        bool newValue = !item.IsWanted;
        await _wishlist.SetWantedAsync(item.Id, newValue);
        item.IsWanted = newValue;
        // Reloads rebuild the hearts from this set, so it follows the change.
        if (newValue) _wantedIds.Add(item.Id); else _wantedIds.Remove(item.Id);
    }

    /// <summary>
    /// Supprime une monnaie du catalogue commun, après confirmation (action definitive,
    /// utile pour retirer un type importe par erreur).
    /// </summary>
    public async Task DeleteTypeAsync(CoinTypeListItem item)
    {
        // Resolved at call time from the service provider, not held as a field.
        var dialogs = _sp.GetRequiredService<DialogService>();
        var label = string.Join(" — ", new[] { item.Authority, item.Denomination }.Where(s => !string.IsNullOrWhiteSpace(s)));
        if (!await dialogs.ConfirmAsync(L.T("CatTipDeleteCatalogue"), L.F("CatDeleteTypeConfirm", label)))
            return;

        // The item is removed locally and _total is reduced, floored at 0. The summary and page
        // text refresh on the next reload.
        await _catalogue.DeleteTypeAsync(item.Id);

        // Retrait local immediat, sans recharger la liste.
        Items.Remove(item);
        // Closes the side panel if it is showing the deleted type.
        if (_detailId == item.Id) DetailVisible = false;
        _total = Math.Max(0, _total - 1);
        _sp.GetRequiredService<NotificationService>().Notify(L.T("NotifyTypeDeleted"));
    }

    [RelayCommand]
    private void OpenFullSheet()
    {
        if (_detailId is not { } id) return;
        // The detail view model receives the id as a constructor argument, and its other
        // dependencies come from the service provider.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id));
    }

    [RelayCommand]
    private void AddDetailToCollection()
    {
        if (_detailId is not { } id) return;
        // Opens the collection editor already linked to the type shown in the panel.
        _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, fromCoinTypeId: id));
    }

    /// <summary>
    /// Images de ma collection (par monnaie du catalogue commun), pour montrer d'abord
    /// mes propres photos dans le catalogue, ainsi que les types souhaités. Le catalogue
    /// commun reste inchangé.
    /// </summary>
    private async Task LoadCollectionOverlaysAsync()
    {
        // For each type, the first collection coin with a fitting user-owned photo wins. The
        // obverse map prefers an obverse-side photo and falls back to any user-owned one, while
        // the reverse map takes reverse-side photos only. Coins without a type are skipped.
        _userObv.Clear();
        _userRev.Clear();
        foreach (var c in await _collection.GetAllAsync())
        {
            if (c.CoinTypeId is not { } typeId) continue;

            if (!_userObv.ContainsKey(typeId))
            {
                var obv = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)
                          ?? c.Images.FirstOrDefault(i => i.IsUserOwned);
                if (obv is not null) _userObv[typeId] = obv.LocalPath;
            }

            if (!_userRev.ContainsKey(typeId))
            {
                var rev = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse);
                if (rev is not null) _userRev[typeId] = rev.LocalPath;
            }
        }

        var wanted = await _wishlist.GetWantedIdsAsync();
        // Replaced, not merged, so removals made elsewhere are picked up.
        _wantedIds = wanted.ToHashSet();
    }

    /// <summary>
    /// Shows an em dash for null or blank values, so that empty detail fields stay visible.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v;
}
