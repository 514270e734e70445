/*
 * Loads one catalogue coin type by id and turns it into display text for a detail page, then
 * overlays the user's own copy and exposes commands for navigation, wishlist, PDF export and
 * printing. The constructor starts LoadAsync without awaiting it. LoadAsync fetches the type,
 * fills the metadata with "—" for blanks, reads the whole collection once for ownership and group
 * counts, then fetches related types. IsLoading stays true until that chain ends; a missing type
 * sets NotFound and stops early. Commands build new view models from the service provider and hand
 * them to the navigation service.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Pdf;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>Fiche type détaillée (métadonnées, légendes, références, possession).</summary>
public partial class CoinTypeDetailViewModel : ViewModelBase
{
    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IWishlistService _wishlist;
    private readonly ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    /// <summary>
    /// Id of the first owned copy matching this type, set by LoadOwnershipAsync; stays null when
    /// nothing is owned.
    /// </summary>
    private Guid? _myCoinId;
    /// <summary>
    /// Stays null until LoadAsync finds the type, which is why ExportPdf and Print check it before
    /// use.
    /// </summary>
    private CoinType _type = null!;

    /// <summary>
    /// Read on every access, so number and date formatting follows whatever culture the localizer
    /// holds at that moment.
    /// </summary>
    private static System.Globalization.CultureInfo UiCulture => DeskSuite.Localization.Localizer.Current.Culture;

    /// <summary>
    /// Starts true so the view shows the loading state before the unawaited LoadAsync has run.
    /// </summary>
    [ObservableProperty] private bool _isLoading = true;
    [ObservableProperty] private bool _notFound;

    [ObservableProperty] private string _breadcrumb = L.T("NavCatalogue");
    [ObservableProperty] private string _title = "";
    [ObservableProperty] private string _subtitle = "";

    // Métadonnées générales
    [ObservableProperty] private string _authority = "—";
    [ObservableProperty] private string _mint = "—";
    [ObservableProperty] private string _date = "—";
    [ObservableProperty] private string _material = "—";
    [ObservableProperty] private string _denomination = "—";
    [ObservableProperty] private string _typeFormat = "—";
    [ObservableProperty] private string _weight = "—";
    [ObservableProperty] private string _diameter = "—";
    [ObservableProperty] private string _axis = "—";
    [ObservableProperty] private string _referencePrimary = "—";

    // Légendes / descriptions
    [ObservableProperty] private string? _obverseLegend;
    [ObservableProperty] private string? _reverseLegend;
    [ObservableProperty] private string? _obverseDescription;
    [ObservableProperty] private string? _reverseDescription;
    [ObservableProperty] private string? _generalDescription;
    [ObservableProperty] private bool _hasGeneralDescription;

    // Images
    [ObservableProperty] private string? _obverseImagePath;
    [ObservableProperty] private string? _reverseImagePath;
    [ObservableProperty] private bool _hasImage;
    [ObservableProperty] private bool _hasReverse;
    [ObservableProperty] private string? _imageLicense;
    [ObservableProperty] private string? _imageCredit;
    [ObservableProperty] private string? _imageSource;

    // Données / licence
    [ObservableProperty] private string? _sourceName;
    [ObservableProperty] private string? _sourceUrl;
    /// <summary>
    /// Default licence label; LoadAsync replaces it with "—" when the source name is exactly
    /// "Wikimedia Commons".
    /// </summary>
    [ObservableProperty] private string _dataLicense = "ODbL-1.0";

    // Onglets
    [ObservableProperty] private int _selectedTab;

    // Ma collection
    [ObservableProperty] private bool _isOwned;
    [ObservableProperty] private string _ownedStatus = L.T("DetNotOwned");
    [ObservableProperty] private string? _myNotes;
    [ObservableProperty] private bool _hasNotes;
    [ObservableProperty] private string _purchasePriceText = "—";
    [ObservableProperty] private string _purchaseDateText = "—";
    [ObservableProperty] private string _sellerText = "—";
    [ObservableProperty] private string _estimatedValueText = "—";

    // Contexte (bandeau)
    [ObservableProperty] private string _periodLabel = "—";
    [ObservableProperty] private string _groupLabel = "";

    // Tableau récapitulatif + références + liens externes
    [ObservableProperty] private string _catalogueCountText = "";
    [ObservableProperty] private string _ownedGroupText = "";
    [ObservableProperty] private bool _hasSourceLink;

    public ObservableCollection<RelatedCoinItem> RelatedCoins { get; } = [];
    [ObservableProperty] private string _relatedTitle = "";
    [ObservableProperty] private bool _hasRelated;
    /// <summary>
    /// Plain lists with no change notifications; they are refilled during LoadAsync, before
    /// IsLoading goes false.
    /// </summary>
    public List<CoinReference> References { get; } = [];
    public List<ExternalIdentifier> ExternalIdentifiers { get; } = [];

    public CoinTypeDetailViewModel(Guid id, ICatalogueService catalogue, IWishlistService wishlist,
        ICollectionService collection, ICoinPdfGenerator pdf, DialogService dialog, IServiceProvider sp,
        NavigationService navigation, NotificationService notifications)
    {
        _id = id;
        _catalogue = catalogue;
        _wishlist = wishlist;
        _collection = collection;
        _pdf = pdf;
        _dialog = dialog;
        _sp = sp;
        _navigation = navigation;
        _notifications = notifications;
        // The task is discarded, so an exception thrown while loading is not observed here and
        // IsLoading would stay true.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        IsLoading = true;
        var t = await _catalogue.GetByIdAsync(_id);
        if (t is null)
        {
            NotFound = true;
            IsLoading = false;
            return;
        }
        _type = t;

        Breadcrumb = L.T("NavCatalogue") + "  ›  " + t.CultureLocalized;
        // Blank parts are dropped before joining. Example: blank Authority gives the fallback
        // label; Denomination "Denarius" with a blank Mint gives "fallback — Denarius". The blank
        // test uses Authority, but the text shown is AuthorityLocalized.
        Title = string.Join(" — ", new[] { string.IsNullOrWhiteSpace(t.Authority) ? L.T("CceTypeFallback") : t.AuthorityLocalized,
            string.Join(", ", new[] { t.DenominationLocalized, t.Mint }.Where(s => !string.IsNullOrWhiteSpace(s))) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        Subtitle = CoinFormat.DateRange(t.DateFrom, t.DateTo);

        Authority = Dash(t.AuthorityLocalized);
        Mint = Dash(t.Mint);
        Date = Dash(CoinFormat.DateRange(t.DateFrom, t.DateTo));
        Material = Dash(t.MaterialLocalized);
        Denomination = Dash(t.DenominationLocalized);
        TypeFormat = Dash(t.TypeFormat);
        Weight = t.WeightGrams is { } w ? w.ToString(UiCulture) + " g" : "—";
        Diameter = t.DiameterMm is { } d ? d.ToString(UiCulture) + " mm" : "—";
        Axis = t.AxisHours is { } a ? $"{a} h" : "—";
        // Takes the first non-null of ReferencePrimary, RicReference and CrawfordReference; an
        // empty string stops the chain and then shows as "—".
        ReferencePrimary = Dash(t.ReferencePrimary ?? t.RicReference ?? t.CrawfordReference);

        ObverseLegend = t.ObverseLegend;
        ReverseLegend = t.ReverseLegend;
        ObverseDescription = t.ObverseDescriptionLocalized;
        ReverseDescription = t.ReverseDescriptionLocalized;
        GeneralDescription = t.DisplayDescriptionLocalized;
        HasGeneralDescription = !string.IsNullOrWhiteSpace(GeneralDescription);

        SourceName = t.SourceName;
        SourceUrl = t.SourceUrl;
        HasSourceLink = !string.IsNullOrWhiteSpace(t.SourceUrl);
        // Exact, case-sensitive match on the source name.
        DataLicense = t.SourceName == "Wikimedia Commons" ? "—" : "ODbL-1.0";

        PeriodLabel = PeriodOf(t);
        GroupLabel = GroupNameOf(t);

        // The obverse falls back to the first image of any side, but the reverse has no fallback,
        // so a single unlabelled image shows only as the obverse.
        var obv = t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse) ?? t.Images.FirstOrDefault();
        var rev = t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);
        // With no image, the image fields keep their initial null and false values.
        if (obv is not null)
        {
            ObverseImagePath = obv.LocalPath;
            HasImage = true;
            ImageLicense = obv.LicenseName;
            ImageCredit = obv.Creator ?? obv.CreditLine;
            ImageSource = obv.Source;
        }
        ReverseImagePath = rev?.LocalPath;
        HasReverse = rev is not null;

        References.Clear();
        References.AddRange(t.References);
        ExternalIdentifiers.Clear();
        ExternalIdentifiers.AddRange(t.ExternalIdentifiers);

        // Fetched once and shared by the ownership panel and the group count below.
        var all = await _collection.GetAllAsync();
        await LoadOwnershipAsync(all);

        // Compteurs groupe : dans le référentiel + dans « Ma collection ».
        CatalogueCountText = L.F("DetTypesInCatalogueCount", await _catalogue.CountGroupAsync(t.Culture, t.Authority, t.Tribe));
        // A collection coin with no CoinType never counts toward the group.
        var ownedInGroup = all.Count(c => SameGroup(c.CoinType, t));
        OwnedGroupText = ownedInGroup > 0 ? L.F("DetOwnedInCollectionCount", ownedInGroup) : L.T("DetNoneInCollection");

        var related = await _catalogue.GetRelatedTypesAsync(_id, t.Culture, t.Authority, t.Tribe, limit: 14);
        RelatedCoins.Clear();
        foreach (var r in related)
        {
            var img = r.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse) ?? r.Images.FirstOrDefault();
            RelatedCoins.Add(new RelatedCoinItem(r.Id, img?.LocalPath, Dash(r.DenominationLocalized), CoinFormat.DateRange(r.DateFrom, r.DateTo)));
        }
        HasRelated = RelatedCoins.Count > 0;
        // Uses the group name in the heading only when GroupLabel is not blank.
        RelatedTitle = string.IsNullOrWhiteSpace(GroupLabel) ? L.T("DetSimilarCoins") : L.F("DetOtherCoins", GroupLabel);

        IsLoading = false;
    }

    /// <summary>Même série ? Tribu pour la Gaule, sinon autorité d'émission.</summary>
    private static bool SameGroup(CoinType? c, CoinType t)
    {
        // Gaulish types group by Tribe, falling back to Authority on either side; other cultures
        // group by Authority. Comparison ignores case, so Tribe "X" matches "x". A blank key on
        // the current type never matches, so an ungrouped type counts zero owned coins.
        if (c is null) return false;
        if (t.Culture == CoinCulture.Gaulish)
        {
            var aTribe = c.Tribe ?? c.Authority;
            var bTribe = t.Tribe ?? t.Authority;
            return !string.IsNullOrWhiteSpace(bTribe) && string.Equals(aTribe, bTribe, StringComparison.OrdinalIgnoreCase);
        }
        return !string.IsNullOrWhiteSpace(t.Authority) && string.Equals(c.Authority, t.Authority, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Libellé de période dérivé de la culture et des dates.</summary>
    private static string PeriodOf(CoinType t) => t.Culture switch
    {
        CoinCulture.Gaulish => L.T("PeriodCelticGaul"),
        CoinCulture.RomanRepublican => L.T("PeriodRomanRepublic"),
        CoinCulture.RomanImperial => (t.DateFrom ?? 0) >= 284 ? L.T("PeriodLateEmpire") : L.T("PeriodEarlyEmpire"),
        CoinCulture.RomanProvincial => L.T("PeriodRomanProvincial"),
        CoinCulture.Greek => L.T("PeriodGreekWorld"),
        CoinCulture.Byzantine => L.T("PeriodByzantine"),
        _ => "—"
    };

    /// <summary>Libellé du regroupement (tribu pour la Gaule, sinon prince/autorité).</summary>
    private static string GroupNameOf(CoinType t)
    {
        // Gaulish labels pass the tribe, or the authority when the tribe is blank, through
        // CatalogTerms.Authority. Other cultures show Ruler or Authority as stored. A null result
        // becomes "".
        if (t.Culture == CoinCulture.Gaulish)
            return CatalogTerms.Authority(!string.IsNullOrWhiteSpace(t.Tribe) ? t.Tribe! : t.Authority) ?? "";
        return (!string.IsNullOrWhiteSpace(t.Ruler) ? t.Ruler : t.Authority) ?? "";
    }

    private async Task LoadOwnershipAsync(IReadOnlyList<CollectionCoin> all)
    {
        // Ownership is matched by CoinTypeId against the collection read in LoadAsync.
        var owned = all.Where(c => c.CoinTypeId == _id).ToList();
        IsOwned = owned.Count > 0;
        // One copy shows the plain owned label; two or more show the count.
        OwnedStatus = IsOwned ? (owned.Count == 1 ? L.T("CatalogueOwned") : L.F("DetOwnedCount", owned.Count)) : L.T("DetNotOwned");
        // With nothing owned, the purchase and value fields keep their "—" defaults.
        if (owned.Count == 0) return;

        // With several copies, only the first one's details and images are shown.
        var c = owned[0];
        _myCoinId = c.Id;
        MyNotes = c.Notes;
        HasNotes = !string.IsNullOrWhiteSpace(c.Notes);
        // "N0" rounds to a whole number with group separators. Example under en-US: 1234.4 gives
        // "1,234", followed by the purchase currency.
        PurchasePriceText = c.PurchasePrice is { } p ? p.ToString("N0", UiCulture) + " " + c.PurchaseCurrency : "—";
        PurchaseDateText = c.PurchaseDate?.ToString("d", UiCulture) ?? "—";
        SellerText = Dash(c.Seller);
        EstimatedValueText = c.EstimatedValue is { } v ? v.ToString("N0", UiCulture) + " " + c.EstimatedCurrency : "—";

        // Runs after the catalogue images were set, so user-owned pictures replace them. The
        // obverse falls back to any user-owned image, while the reverse needs the Reverse side.
        var myObverse = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse) ?? c.Images.FirstOrDefault(i => i.IsUserOwned);
        var myReverse = c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse);
        if (myObverse is not null) { ObverseImagePath = myObverse.LocalPath; HasImage = true; }
        if (myReverse is not null) { ReverseImagePath = myReverse.LocalPath; HasReverse = true; }

    }

    /// <summary>
    /// Null, empty and whitespace-only values all show as "—".
    /// </summary>
    private static string Dash(string? value) => string.IsNullOrWhiteSpace(value) ? "—" : value;

    // ---------------------------------------------------------------- Commandes

    [RelayCommand]
    private void SelectTab(string index)
    {
        // The view passes the tab index as a string; text that isn't a number leaves the tab
        // unchanged.
        if (int.TryParse(index, out var i)) SelectedTab = i;
    }

    [RelayCommand]
    private void Back()
    {
        // Builds a fresh catalogue view model, with its constructor arguments resolved from the
        // service provider.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CatalogueViewModel>(_sp));
    }

    [RelayCommand]
    private void AddToCollection()
        => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, null, fromCoinTypeId: _id));

    [RelayCommand]
    private async Task AddToWishlist()
    {
        // The notification appears only after the wishlist call completes; if that call throws, no
        // notification is shown.
        await _wishlist.SetWantedAsync(_id, true);
        _notifications.Notify(L.T("DetAddedToWishlist"));
    }

    [RelayCommand]
    private void EditType()
        => _navigation.Navigate(CoinTypeEditViewModel.Create(_sp, _id));

    [RelayCommand]
    private void OpenRelated(Guid id)
    {
        // Ignores an empty id and the type already shown, so the same page is not opened again.
        if (id == Guid.Empty || id == _id) return;
        // The id is passed explicitly; the other constructor parameters come from the service
        // provider.
        _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id));
    }

    [RelayCommand]
    private void OpenSource()
    {
        if (string.IsNullOrWhiteSpace(SourceUrl)) return;
        // UseShellExecute lets the operating system open the URL with its default handler. If that
        // fails, the link is shown in a notification instead.
        try { Process.Start(new ProcessStartInfo(SourceUrl) { UseShellExecute = true }); }
        catch { _notifications.Notify(L.T("DetLinkPrefix") + " " + SourceUrl); }
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        if (_type is null) return;
        // The suggested file name uses the raw Authority, not the localized one. A null path means
        // the dialog produced no file, and nothing is generated.
        var path = await _dialog.SaveFileAsync("AncientDesk_" + _type.Authority, "pdf", L.T("DashPdfDocument"));
        if (path is null) return;
        // ResolveImages rewrites the image paths on _type itself before generation.
        await _pdf.GenerateCoinTypeAsync(ResolveImages(_type), path);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    [RelayCommand]
    private async Task Print()
    {
        if (_type is null) return;
        // The "N" format writes the id as 32 hex digits with no hyphens, so printing the same type
        // again overwrites the same temp file.
        var temp = Path.Combine(Path.GetTempPath(), $"AncientDesk_{_type.Id:N}.pdf");
        await _pdf.GenerateCoinTypeAsync(ResolveImages(_type), temp);
        // If no program opens the PDF, the notification gives the generated file path instead.
        try { Process.Start(new ProcessStartInfo(temp) { UseShellExecute = true }); }
        catch { _notifications.Notify(L.T("DetPdfGenerated") + " " + temp); }
    }

    /// <summary>Réinjecte l'image du cache local pour le PDF (chemins relatifs résolus au dossier de l'app).</summary>
    private static CoinType ResolveImages(CoinType t)
    {
        // Changes LocalPath on the assets of the passed instance and returns that same instance. A
        // path the resolver cannot resolve is left unchanged, and later calls resolve
        // already-resolved paths again.
        foreach (var asset in t.Images)
        {
            var resolved = ImagePathResolver.Resolve(asset.LocalPath);
            if (resolved is not null) asset.LocalPath = resolved;
        }
        return t;
    }
}
