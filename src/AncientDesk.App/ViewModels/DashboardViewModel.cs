/*
 * Backs the dashboard screen. The constructor starts an unawaited load that reads stats from the
 * dashboard service, formats them with the UI culture into bindable strings, and caches both the
 * catalogue and collection distributions so the donut and Top 5 can switch scope without
 * reloading. The recent acquisitions list drives a wrapping carousel of featured coins. Each entry
 * first shows placeholders from the summary item, then is refined from the dashboard service in
 * catalogue mode or from the full collection coin otherwise. Two private ids, the collection coin
 * id and the type id, record what is featured and decide how Open, Edit and Delete behave.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Backup;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Dashboard;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Pdf;

namespace AncientDesk.App.ViewModels;

public partial class DashboardViewModel : ViewModelBase
{
    private readonly IDashboardService _dashboard;
    private readonly IBackupService _backup;
    private readonly AncientDesk.Core.Collection.ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly NavigationService _navigation;
    private readonly DialogService _dialog;
    private readonly NotificationService _notifications;
    /// <summary>
    /// Used to resolve target view models when navigating and to read the license engine once at
    /// construction.
    /// </summary>
    private readonly IServiceProvider _sp;

    // Culture de l'interface en cours (suit le sélecteur de langue).
    private static System.Globalization.CultureInfo UiCulture => DeskSuite.Localization.Localizer.Current.Culture;

    /// <summary>
    /// Every stat starts as an em dash, so the view shows a placeholder until LoadAsync has filled
    /// it.
    /// </summary>
    [ObservableProperty] private string _collectionCount = "—";
    [ObservableProperty] private string _estimatedValue = "—";
    [ObservableProperty] private string _authorityCount = "—";
    [ObservableProperty] private string _mintCount = "—";
    [ObservableProperty] private string _periodCovered = "—";
    [ObservableProperty] private string _catalogueCount = "—";
    [ObservableProperty] private bool _isCollectionEmpty = true;
    [ObservableProperty] private string _widgetsSourceLabel = "";
    [ObservableProperty] private string _saveStatus = "";

    // Le centre du donut suit l'échelle active.
    // Bascule d'échelle du donut : 0 = le CATALOGUE, 1 = votre
    // collection (pièces possédées).
    [ObservableProperty] private int _distributionScope;
    /// <summary>
    /// True only when the collection has coins and at least one of its two distributions is
    /// non-empty; scope 1 is never applied while this is false.
    /// </summary>
    [ObservableProperty] private bool _hasCollectionData;

    // Données cataloguées (référence, ordre du Top 5) et propres à la collection.
    private IReadOnlyList<PeriodSlice> _periodCatalogue = Array.Empty<PeriodSlice>();
    private IReadOnlyList<PeriodSlice> _periodCollection = Array.Empty<PeriodSlice>();
    private IReadOnlyList<LabeledCount> _topCatalogue = Array.Empty<LabeledCount>();
    private IReadOnlyList<LabeledCount> _topCollection = Array.Empty<LabeledCount>();

    /// <summary>
    /// Both are rewritten by ApplyScope so the donut centre always matches the active scope.
    /// </summary>
    [ObservableProperty] private string _distributionCenterValue = "—";
    [ObservableProperty] private string _distributionCenterLabel = "types";

    public ObservableCollection<PeriodSlice> PeriodDistribution { get; } = new();

    public ObservableCollection<TopAuthorityItem> TopAuthorities { get; } = new();

    public ObservableCollection<RecentAcquisition> RecentAcquisitions { get; } = new();

    [ObservableProperty] private string _featuredTitle = "";
    [ObservableProperty] private string _featuredSubtitle = "";
    [ObservableProperty] private string _featuredAuthority = "—";
    [ObservableProperty] private string _featuredMint = "—";
    [ObservableProperty] private string _featuredDate = "—";
    [ObservableProperty] private string _featuredMaterial = "—";
    [ObservableProperty] private string _featuredWeight = "—";
    [ObservableProperty] private string _featuredDiameter = "—";
    [ObservableProperty] private string _featuredAxis = "—";
    [ObservableProperty] private string _featuredGrade = "—";
    [ObservableProperty] private string _featuredReference = "—";

    // La pièce en vedette (progressive disclosure : l'état vit, l'interface se déplie).
    [ObservableProperty] private bool _hasFeatured;
    [ObservableProperty] private string? _featuredObverseLegend;
    [ObservableProperty] private string? _featuredReverseLegend;
    [ObservableProperty] private string? _featuredDescription;
    [ObservableProperty] private string? _featuredObverseImagePath;
    [ObservableProperty] private string? _featuredReverseImagePath;
    [ObservableProperty] private bool _featuredHasReverse;

    // Navigation entre les pièces récentes + popup plein écran.
    private int _featuredIndex;
    /// <summary>
    /// One-based position text, for example "2 / 5".
    /// </summary>
    [ObservableProperty] private string _featuredPosition = "";
    [ObservableProperty] private bool _canNavigateFeatured;
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;
    /// <summary>
    /// Mirrors the CollectionCoinId of the carousel item on display, so the recent list can
    /// highlight it.
    /// </summary>
    [ObservableProperty] private Guid? _selectedRecentId;
    [ObservableProperty] private int _selectedTab;
    [ObservableProperty] private bool _hasRecentAcquisitions;

    // Emplacement d'achat de licence. Visible uniquement hors licence complète (essai).
    [ObservableProperty] private bool _showBuyLicense;

    public DashboardViewModel(
        IDashboardService dashboard,
        IBackupService backup,
        AncientDesk.Core.Collection.ICollectionService collection,
        ICoinPdfGenerator pdf,
        NavigationService navigation,
        DialogService dialog,
        NotificationService notifications,
        IServiceProvider sp)
    {
        _dashboard = dashboard;
        _backup = backup;
        _collection = collection;
        _pdf = pdf;
        _navigation = navigation;
        _dialog = dialog;
        _notifications = notifications;
        _sp = sp;
        // Computed once here; any mode other than Full shows the buy slot, and a later mode change
        // is not picked up by this instance.
        ShowBuyLicense = sp.GetRequiredService<AncientDesk.Core.Licensing.ILicenseEngine>().Mode
            != AncientDesk.Core.Licensing.LicenseMode.Full;
        // Started without awaiting, so the constructor returns with placeholder values and any
        // exception from the load is not observed here.
        _ = LoadAsync();
    }

    [RelayCommand]
    private void ActivateLicense() => _navigation.Navigate(_sp.GetRequiredService<SettingsViewModel>());

    private async Task LoadAsync()
    {
        // "N0" adds the UI culture's group separators, for example 1234 becomes "1,234" under an
        // English culture.
        var s = await _dashboard.GetStatsAsync();
        CollectionCount = s.CollectionCount.ToString("N0", UiCulture);
        // A total of zero or less is shown as "0 €".
        EstimatedValue = s.EstimatedValueTotal > 0 ? s.EstimatedValueTotal.ToString("N0", UiCulture) + " €" : "0 €";
        AuthorityCount = s.AuthorityCount.ToString("N0", UiCulture);
        MintCount = s.MintCount.ToString("N0", UiCulture);
        // Both bounds must be present; for example -44 and 14 give "44 " plus BcSuffix, a dash,
        // then "14 " plus AdSuffix.
        PeriodCovered = s.PeriodFrom is int from && s.PeriodTo is int to ? $"{FormatYear(from)} – {FormatYear(to)}" : "—";
        CatalogueCount = s.CatalogueTypeCount.ToString("N0", UiCulture);
        IsCollectionEmpty = s.CollectionCount == 0;

        // Stored before the featured coin is loaded, because LoadFeaturedFromItemAsync reads it to
        // choose its data source.
        _basedOnCatalogue = s.BasedOnCatalogue;
        WidgetsSourceLabel = s.BasedOnCatalogue ? L.T("DashBasedOnCatalogue") : "";

        // Le mode Catalogue affiche d'abord la répartition du fonds de référence.
        _periodCatalogue = s.PeriodDistribution;
        _periodCollection = s.PeriodDistributionCollection;
        _topCatalogue = s.TopAuthorities;
        _topCollection = s.TopAuthoritiesCollection;
        HasCollectionData = s.CollectionCount > 0
            && (s.PeriodDistributionCollection.Count > 0 || s.TopAuthoritiesCollection.Count > 0);
        // Falls back to the catalogue scope when there is no collection data. ApplyScope is still
        // called explicitly because the cached lists were just replaced, and the change hook only
        // fires when the scope value actually changes.
        if (!HasCollectionData) DistributionScope = 0;
        ApplyScope();

        // Cleared and refilled in place so view bindings to the same ObservableCollection stay
        // attached.
        RecentAcquisitions.Clear();
        foreach (var r in s.RecentAcquisitions) RecentAcquisitions.Add(r);
        HasRecentAcquisitions = RecentAcquisitions.Count > 0;
        // Previous and next are enabled only with two or more items.
        CanNavigateFeatured = RecentAcquisitions.Count > 1;
        // Recent acquisitions take precedence; the service's own Featured coin is used only when
        // the list is empty.
        if (RecentAcquisitions.Count > 0) await ShowFeaturedAtAsync(0);
        else if (s.Featured is { } f) PopulateFeatured(f);
    }

    /// <summary>
    /// Negative years are BC and lose their sign, so -44 gives "44 " plus BcSuffix; zero and
    /// positive years get AdSuffix.
    /// </summary>
    private static string FormatYear(int y) => y < 0 ? $"{-y} {AncientDesk.Core.CatalogTerms.BcSuffix}" : $"{y} {AncientDesk.Core.CatalogTerms.AdSuffix}";

    private async Task ShowFeaturedAtAsync(int index)
    {
        if (RecentAcquisitions.Count == 0) return;
        var n = RecentAcquisitions.Count;
        // Wraps in both directions: with n = 5, index -1 gives ((-1 % 5) + 5) % 5 = 4 and index 5
        // gives 0, so Previous on the first coin shows the last one.
        _featuredIndex = ((index % n) + n) % n;
        // Toute mise en vedette présente la Fiche : le carrousel « pièce du mois »
        // reste toujours sur son premier onglet au changement de face/pièce.
        SelectedTab = 0;
        FeaturedPosition = $"{_featuredIndex + 1} / {n}";
        var item = RecentAcquisitions[_featuredIndex];
        SelectedRecentId = item.CollectionCoinId;
        await LoadFeaturedFromItemAsync(item);
    }

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // A blank path is ignored so the popup never opens without an image.
        if (string.IsNullOrWhiteSpace(path)) return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    [RelayCommand]
    private Task PreviousFeatured() => ShowFeaturedAtAsync(_featuredIndex - 1);

    [RelayCommand]
    private Task NextFeatured() => ShowFeaturedAtAsync(_featuredIndex + 1);

    [RelayCommand]
    private void SelectTab(string? index)
    {
        // The parameter arrives as a string from the view; non-numeric text is ignored, and
        // numbers are not range-checked.
        if (int.TryParse(index, out var i))
            SelectedTab = i;
    }

    [RelayCommand]
    private void SelectDistributionScope(string? scope)
    {
        // Any value other than 1, or 1 while there is no collection data, falls back to scope 0.
        if (int.TryParse(scope, out var selected))
            DistributionScope = selected == 1 && HasCollectionData ? 1 : 0;
    }

    /// <summary>
    /// Generated hook; it runs only when the value really changes.
    /// </summary>
    partial void OnDistributionScopeChanged(int value) => ApplyScope();

    // Applique l'échelle choisie : alimente le donut, le Top 5 et le centre — jamais
    // de mélange référence/collection.
    private void ApplyScope()
    {
        var fromCollection = DistributionScope == 1 && HasCollectionData;

        var periods = fromCollection ? _periodCollection : _periodCatalogue;
        PeriodDistribution.Clear();
        foreach (var p in periods) PeriodDistribution.Add(p);

        var authorities = fromCollection ? _topCollection : _topCatalogue;
        TopAuthorities.Clear();
        // Bar widths are relative to the largest count: counts 40 and 10 give 100 and 25. The
        // value 1 for an empty list avoids calling Max on an empty sequence, and the maxA == 0
        // check avoids 0/0 when every count is zero.
        var maxA = authorities.Count > 0 ? authorities.Max(a => a.Count) : 1;
        foreach (var a in authorities)
            TopAuthorities.Add(new TopAuthorityItem(a.Label, a.Count, maxA == 0 ? 0 : 100.0 * a.Count / maxA));

        // Reuses the already formatted count strings, so LoadAsync must set them before ApplyScope
        // runs.
        DistributionCenterValue = fromCollection ? CollectionCount : CatalogueCount;
        DistributionCenterLabel = fromCollection ? L.T("DashCenterCoins") : L.T("DashCenterTypes");
    }

    private void PopulateFeatured(FeaturedCoin f)
    {
        HasFeatured = true;
        // The type id is set and the coin id cleared, so Open and Edit act on the type.
        _featuredTypeId = f.Id;
        // A reference coin has no collection coin, so EditFeatured creates a new coin from the type
        // and DeleteFeatured refuses.
        _featuredCollectionCoinId = null;

        FeaturedTitle = f.Title;
        FeaturedSubtitle = f.Subtitle;
        FeaturedAuthority = Dash(AncientDesk.Core.CatalogTerms.Authority(f.Authority));
        FeaturedMint = Dash(f.Mint);
        FeaturedDate = Dash(f.DateText);
        FeaturedMaterial = Dash(AncientDesk.Core.CatalogTerms.Material(f.Material));
        FeaturedWeight = Dash(f.WeightText);
        FeaturedDiameter = Dash(f.DiameterText);
        FeaturedAxis = Dash(f.AxisText);
        FeaturedGrade = "—"; // une pièce de référence n'a pas d'état propre
        FeaturedReference = Dash(f.Reference);
        FeaturedObverseLegend = f.ObverseLegend;
        FeaturedReverseLegend = f.ReverseLegend;
        FeaturedDescription = f.ObverseDescription;
        FeaturedObverseImagePath = f.ObverseImagePath;
        FeaturedReverseImagePath = f.ReverseImagePath;
        FeaturedHasReverse = !string.IsNullOrWhiteSpace(f.ReverseImagePath);
    }

    /// <summary>
    /// Null, empty or whitespace-only values become an em dash.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v!;

    [RelayCommand]
    private void AddPiece()
        => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, null, null));

    [RelayCommand]
    private void OpenCatalogue()
    {
        _navigation.Navigate(_sp.GetRequiredService<CatalogueViewModel>());
    }

    [RelayCommand]
    private void OpenCollection()
        => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    [RelayCommand]
    private void OpenWishlist()
        => _navigation.Navigate(_sp.GetRequiredService<WishlistViewModel>());

    [RelayCommand]
    private void OpenTrays()
        => _navigation.Navigate(_sp.GetRequiredService<TraysViewModel>());

    [RelayCommand]
    private async Task PrintCollection()
    {
        // The collection is loaded before the file dialog, so an empty collection gets a notice
        // and no dialog appears.
        var coins = await _collection.GetAllAsync();
        if (coins.Count == 0) { _notifications.Notify(L.T("DashNoCoinToPrint")); return; }
        var path = await _dialog.SaveFileAsync("AncientDesk_collection", "pdf", L.T("DashPdfDocument"));
        // A null path means the save dialog was cancelled.
        if (path is null) return;
        await _pdf.GenerateCollectionReportAsync(coins, path);
        _notifications.Notify(L.T("DashReportGenerated"));
        OpenFile(path);
    }

    private static void OpenFile(string path)
    {
        // UseShellExecute lets the OS open the PDF with its default handler; any failure is
        // swallowed.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true }); }
        catch { /* l'ouverture du PDF est un confort, pas critique */ }
    }

    // --- Renseigner les champs de la pièce en vedette + actions rapides ---

    private Guid? _featuredCollectionCoinId;
    /// <summary>
    /// The coin id takes priority over the type id in OpenFeatured and EditFeatured, and only the
    /// coin id allows deletion.
    /// </summary>
    private Guid? _featuredTypeId;
    private bool _basedOnCatalogue;

    [RelayCommand]
    private void OpenFeatured()
    {
        // ActivatorUtilities combines services from the container with the id passed as an extra
        // constructor argument.
        if (_featuredCollectionCoinId is { } coinId)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CollectionCoinDetailViewModel>(_sp, coinId));
        else if (_featuredTypeId is { } typeId)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, typeId));
    }

    [RelayCommand]
    private Task OpenRecent(RecentAcquisition? item)
    {
        if (item is null) return Task.CompletedTask;
        // An item not in the current list is shown without moving the carousel index.
        var index = RecentAcquisitions.IndexOf(item);
        return index >= 0 ? ShowFeaturedAtAsync(index) : LoadFeaturedFromItemAsync(item);
    }

    private async Task LoadFeaturedFromItemAsync(RecentAcquisition item)
    {
        HasFeatured = true;
        // Placeholders are written first so the card shows the summary at once while the full
        // record loads. Each field the summary lacks is reset to a dash so nothing from the
        // previously featured coin lingers.
        _featuredTypeId = null;
        // En mode catalogue, la vedette n'est pas rattachée à un coin de la collection.
        _featuredCollectionCoinId = _basedOnCatalogue ? null : item.CollectionCoinId;

        FeaturedTitle = string.IsNullOrWhiteSpace(item.Authority) ? L.T("DashCoinFallbackTitle") : AncientDesk.Core.CatalogTerms.Authority(item.Authority);
        // Only non-blank parts are joined; a denomination and mint with no dates give
        // "denomination — mint".
        FeaturedSubtitle = string.Join(" — ", new[]
        {
            AncientDesk.Core.CatalogTerms.Denomination(item.Denomination),
            item.Mint,
            CoinFormat.DateRange(item.DateFrom, item.DateTo),
        }.Where(s => !string.IsNullOrWhiteSpace(s)));
        FeaturedAuthority = Dash(AncientDesk.Core.CatalogTerms.Authority(item.Authority));
        FeaturedMint = Dash(item.Mint);
        FeaturedDate = Dash(CoinFormat.DateRange(item.DateFrom, item.DateTo));
        FeaturedMaterial = "—";
        FeaturedWeight = "—";
        FeaturedDiameter = "—";
        FeaturedAxis = "—";
        FeaturedGrade = "—";
        FeaturedReference = "—"; // le récent ne memorise pas la référence ; la pièce complète la donnera
        FeaturedObverseLegend = null;
        FeaturedReverseLegend = null;
        FeaturedDescription = null;
        FeaturedObverseImagePath = item.ThumbnailPath;
        FeaturedReverseImagePath = null;
        FeaturedHasReverse = false;

        // If the lookup returns null, the summary placeholders stay and no id is set, so Open and
        // Edit do nothing and Delete reports that it cannot delete a type.
        if (_basedOnCatalogue)
        {
            // Mode catalogue : la fiche vient du service du tableau de bord.
            var coin = await _dashboard.GetFeaturedAsync(item.CollectionCoinId);
            if (coin is not null) PopulateFeatured(coin);
        }
        else
        {
            // Pièce de la collection : la vignette et la fiche viennent du coin lui-même.
            var c = await _collection.GetByIdAsync(item.CollectionCoinId);
            if (c is not null) PopulateFeaturedFromCoin(c);
        }
    }

    private void PopulateFeaturedFromCoin(CollectionCoin c)
    {
        // The type may be null, so every type field is read through a null-conditional access.
        var t = c.CoinType;
        HasFeatured = true;
        _featuredTypeId = c.CoinTypeId;
        _featuredCollectionCoinId = c.Id;

        // Non-blank coin values win over type values through FirstNonEmpty.
        FeaturedTitle = AncientDesk.Core.CatalogTerms.Authority(FirstNonEmpty(c.Authority, t?.Authority)) ?? L.T("DashCoinFallbackTitle");
        FeaturedSubtitle = string.Join(" — ", new[]
        {
            AncientDesk.Core.CatalogTerms.Denomination(FirstNonEmpty(c.Denomination, t?.Denomination)),
            t?.Mint,
            !string.IsNullOrWhiteSpace(c.DateText) ? c.DateText : CoinFormat.DateRange(t?.DateFrom, t?.DateTo),
        }.Where(s => !string.IsNullOrWhiteSpace(s)));

        FeaturedAuthority = Dash(AncientDesk.Core.CatalogTerms.Authority(FirstNonEmpty(c.Authority, t?.Authority)));
        FeaturedMint = Dash(t?.Mint);
        FeaturedDate = Dash(!string.IsNullOrWhiteSpace(c.DateText) ? c.DateText : CoinFormat.DateRange(t?.DateFrom, t?.DateTo));
        FeaturedMaterial = Dash(AncientDesk.Core.CatalogTerms.Material(FirstNonEmpty(c.Material, t?.Material)));

        // Each measure takes the coin's value, otherwise the type's. For example a weight of 3.4
        // gives "3.40 g" under an English culture, and an axis of 6 gives "6 h" without culture
        // formatting.
        var weight = c.WeightGrams ?? t?.WeightGrams;
        var diameter = c.DiameterMm ?? t?.DiameterMm;
        var axis = c.AxisHours ?? t?.AxisHours;
        FeaturedWeight = weight is { } w ? w.ToString("N2", UiCulture) + " g" : "—";
        FeaturedDiameter = diameter is { } d ? d.ToString("N1", UiCulture) + " mm" : "—";
        FeaturedAxis = axis is { } a ? a + " h" : "—";

        FeaturedGrade = Dash(c.Grade);
        // The primary reference is used, otherwise RicReference.
        FeaturedReference = Dash(t?.ReferencePrimary ?? t?.RicReference);
        FeaturedObverseLegend = t?.ObverseLegend;
        FeaturedReverseLegend = t?.ReverseLegend;
        FeaturedDescription = FirstNonEmpty(c.Description, t?.ObverseDescriptionLocalized);

        // Vignette : l'image de la pièce d'abord, puis l'iconographie du type.
        var obverse = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)
                      ?? c.Images.FirstOrDefault(i => i.IsUserOwned);
        var reverse = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse);
        FeaturedObverseImagePath = obverse?.LocalPath
            ?? t?.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)?.LocalPath
            ?? t?.Images.FirstOrDefault()?.LocalPath;
        FeaturedReverseImagePath = reverse?.LocalPath
            ?? t?.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse)?.LocalPath;
        // The reverse face is offered only when some reverse path was found.
        FeaturedHasReverse = !string.IsNullOrWhiteSpace(FeaturedReverseImagePath);
    }

    private static string? FirstNonEmpty(string? a, string? b) => string.IsNullOrWhiteSpace(a) ? b : a;

    /// <summary>Modifier : ouvre la fiche d'édition de la pièce — du coin s'il est possédé, sinon du type.</summary>
    [RelayCommand]
    private void EditFeatured()
    {
        // An owned coin is edited in place; the type is used only when no coin id is set.
        if (_featuredCollectionCoinId is { } coinId)
        {
            _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, coinId, null));
            return;
        }
        if (_featuredTypeId is { } typeId)
            _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, null, typeId));
    }

    /// <summary>Supprimer : retire le coin de votre collection (après confirmation). Un type neutre sans coin ne peut pas être supprimé d'ici (donnée de référence).</summary>
    [RelayCommand]
    private async Task DeleteFeatured()
    {
        if (_featuredCollectionCoinId is { } coinId)
        {
            // A cancelled confirmation leaves everything unchanged.
            if (!await _dialog.ConfirmAsync(L.T("DashDeleteCoinTitle"), L.T("DashDeleteCoinConfirm")))
                return;
            await _collection.DeleteAsync(coinId);
            _notifications.Notify(L.T("CceCoinDeleted"));
            // A full reload refreshes the stats and recent acquisitions and restarts the carousel
            // at the first item.
            await LoadAsync();
        }
        else
            _notifications.Notify(L.T("DashCannotDeleteType"));
    }

    [RelayCommand]
    private async Task Backup()
    {
        SaveStatus = L.T("DashBackupInProgress");
        // The progress text is set before the await so the view shows it during the backup. Only
        // the file name of the returned path is displayed, and an exception leaves the progress
        // text in place.
        var path = await _backup.CreateBackupAsync();
        SaveStatus = L.T("DashBackupCreated") + " " + System.IO.Path.GetFileName(path);
    }
}
