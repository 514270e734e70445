/*
 * Loads one collected coin by id and turns it into display strings, taking the coin's own value
 * first, then its linked catalog type's, then a dash when both are blank. Loading starts in the
 * constructor without being awaited, so the bound properties show their defaults until the data
 * arrives. Commands navigate back, to the editor or to the linked type, open and close an image
 * zoom, export a PDF, and delete the coin along with its user-owned photo files. Export and delete
 * each read the coin again through the collection service instead of reusing what loading read.
 */
using System.Collections.ObjectModel;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Images;
using AncientDesk.Core.Pdf;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

public partial class CollectionCoinDetailViewModel : ViewModelBase
{
    /// <summary>
    /// A fixed French culture formats every number and date here, whatever the current thread
    /// culture is.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Fr = System.Globalization.CultureInfo.GetCultureInfo("fr-FR");
    private readonly Guid _coinId;
    private readonly ICollectionService _collection;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;
    /// <summary>
    /// Set only by a successful load; it stays null when the coin is missing or has no type, which
    /// leaves HasLinkedType false and makes OpenType do nothing.
    /// </summary>
    private Guid? _coinTypeId;

    [ObservableProperty] private string _title = L.T("CcdMyCoinFallback");
    [ObservableProperty] private string _subtitle = "";
    [ObservableProperty] private string _inventory = "—";
    [ObservableProperty] private string _authority = "—";
    [ObservableProperty] private string _denomination = "—";
    [ObservableProperty] private string _mint = "—";
    [ObservableProperty] private string _date = "—";
    [ObservableProperty] private string _material = "—";
    [ObservableProperty] private string _weight = "—";
    [ObservableProperty] private string _diameter = "—";
    [ObservableProperty] private string _axis = "—";
    [ObservableProperty] private string _grade = "—";
    [ObservableProperty] private string _reference = "—";
    [ObservableProperty] private string? _obverseImagePath;
    [ObservableProperty] private string? _reverseImagePath;
    [ObservableProperty] private bool _hasReverse;
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty] private string? _zoomImagePath;
    [ObservableProperty] private string? _description;
    [ObservableProperty] private bool _hasDescription;
    [ObservableProperty] private string? _obverseLegend;
    [ObservableProperty] private string? _reverseLegend;
    [ObservableProperty] private bool _hasLegends;
    [ObservableProperty] private string? _notes;
    [ObservableProperty] private bool _hasNotes;
    [ObservableProperty] private bool _hasLinkedType;
    [ObservableProperty] private bool _hasProvenance;
    [ObservableProperty] private string _purchaseText = "—";
    [ObservableProperty] private string _purchaseDateText = "—";
    [ObservableProperty] private string _sellerText = "—";
    [ObservableProperty] private string _estimatedValueText = "—";
    public ObservableCollection<ProvenanceEvent> Provenance { get; } = new();

    public CollectionCoinDetailViewModel(Guid coinId, ICollectionService collection, ICoinPdfGenerator pdf,
        DialogService dialog, NavigationService navigation, NotificationService notifications, IServiceProvider sp)
    {
        _coinId = coinId;
        _collection = collection;
        _pdf = pdf;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // The task is discarded, so the constructor returns before loading finishes, and an
        // exception from LoadAsync does not reach the caller.
        _ = LoadAsync();
    }

    private async Task LoadAsync()
    {
        var coin = await _collection.GetByIdAsync(_coinId);
        // For a missing coin only the title changes; every other field keeps its dash or null
        // default.
        if (coin is null)
        {
            Title = L.T("CcdCollectedCoinFallback");
            return;
        }
        _coinTypeId = coin.CoinTypeId;
        var ct = coin.CoinType;
        // Only user-owned images count, and the first match for each side wins; a null image list
        // or no match gives null.
        var obv = coin.Images?.Where(i => i.IsUserOwned && i.Side == ImageSide.Obverse).Select(i => i.LocalPath).FirstOrDefault();
        var rev = coin.Images?.Where(i => i.IsUserOwned && i.Side == ImageSide.Reverse).Select(i => i.LocalPath).FirstOrDefault();

        // Nested fallback: type title, then auction name, then the localized default. The
        // default is never blank, so the result is never null.
        Title = FirstNonEmpty(ct?.AuthorityLocalized, FirstNonEmpty(coin.AuctionName, L.T("CcdMyCoinFallback")))!;
        // Auction name first, then seller, then an empty string, so the subtitle is never null.
        Subtitle = FirstNonEmpty(coin.AuctionName, coin.Seller ?? "");
        Inventory = Dash(coin.InventoryNumber);
        // The coin's own values win over its type's, as in the collection list.
        Authority = Dash(CatalogTerms.Authority(FirstNonEmpty(coin.Authority, ct?.Authority)));
        Denomination = Dash(CatalogTerms.Denomination(FirstNonEmpty(coin.Denomination, ct?.Denomination)));
        // Mint and reference have no coin-level value and come from the type alone.
        Mint = Dash(ct?.Mint);
        // With no type the fallback is null, so a blank DateText shows a dash.
        Date = Dash(FirstNonEmpty(coin.DateText, ct is null ? null : CoinFormat.DateRange(ct.DateFrom, ct.DateTo)));
        Material = Dash(CatalogTerms.Material(FirstNonEmpty(coin.Material, ct?.Material)));
        // "0.0#" keeps one to two decimals with a comma: 8 becomes "8,0 g", and 8.456 becomes
        // "8,46 g".
        Weight = (coin.WeightGrams ?? ct?.WeightGrams) is { } w ? $"{w.ToString("0.0#", Fr)} g" : "—";
        Diameter = (coin.DiameterMm ?? ct?.DiameterMm) is { } d ? $"{d.ToString("0.0#", Fr)} mm" : "—";
        Axis = Dash((coin.AxisHours ?? ct?.AxisHours)?.ToString());
        Grade = Dash(coin.Grade);
        // The ?? here checks only for null, so an empty primary reference is not replaced by the
        // RIC one, and Dash then shows a dash.
        Reference = Dash(ct?.ReferencePrimary ?? ct?.RicReference);

        ObverseImagePath = obv;
        ReverseImagePath = rev;
        HasReverse = !string.IsNullOrWhiteSpace(rev);

        // Unlike the fields above, ?? is used, so an empty or whitespace coin description hides
        // the type's text and HasDescription ends up false.
        Description = coin.Description ?? ct?.ObverseDescriptionLocalized;
        HasDescription = !string.IsNullOrWhiteSpace(Description);
        ObverseLegend = coin.ObverseLegend ?? ct?.ObverseLegend;
        ReverseLegend = coin.ReverseLegend ?? ct?.ReverseLegend;
        HasLegends = !string.IsNullOrWhiteSpace(ObverseLegend) || !string.IsNullOrWhiteSpace(ReverseLegend);
        Notes = coin.Notes;
        HasNotes = !string.IsNullOrWhiteSpace(coin.Notes);
        HasLinkedType = _coinTypeId.HasValue;

        // Amounts use the French "N0" format, e.g. 1234.5 becomes "1 235" with a narrow no-break
        // space as the group separator.
        PurchaseText = coin.PurchasePrice is { } price
            ? price.ToString("N0", Fr) + " " + (coin.PurchaseCurrency ?? "")
            : "—";
        // The "d" pattern under fr-FR gives day/month/year, for example 05/03/2021.
        PurchaseDateText = coin.PurchaseDate?.ToString("d", Fr) ?? "—";
        // Auction house name wins over the seller; "—" only when both are blank or
        // whitespace.
        SellerText = FirstNonEmpty(coin.AuctionHouse ?? "", FirstNonEmpty(coin.Seller ?? "", "—"))!;
        // Same format as the purchase price; a null currency leaves a trailing space after the
        // number.
        EstimatedValueText = coin.EstimatedValue is { } value ? value.ToString("N0", Fr) + " " + (coin.EstimatedCurrency ?? "") : "—";

        Provenance.Clear();
        // Events are shown in ascending Order; a null event list adds nothing, and HasProvenance
        // stays false.
        foreach (var evt in coin.ProvenanceEvents?.OrderBy(e => e.Order) ?? Enumerable.Empty<ProvenanceEvent>())
            Provenance.Add(evt);
        HasProvenance = Provenance.Count > 0;
    }

    [RelayCommand]
    private void Back() => _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());

    [RelayCommand]
    private void ShowZoom(string? path)
    {
        // A blank path is ignored, so the zoom overlay never opens without an image.
        if (string.IsNullOrWhiteSpace(path))
            return;
        ZoomImagePath = path;
        ZoomVisible = true;
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    [RelayCommand]
    private void Edit() => _navigation.Navigate(CollectionCoinEditViewModel.Create(_sp, _coinId));

    [RelayCommand]
    private void OpenType()
    {
        // The type id is handed to ActivatorUtilities as an extra constructor argument, and the
        // other arguments come from the container.
        if (_coinTypeId is { } id)
            _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, id));
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        var coin = await _collection.GetByIdAsync(_coinId);
        if (coin is null) return;
        // The suggested name is "AncientDesk_" plus the inventory number; a null path means the
        // dialog was cancelled, and nothing is written.
        var path = await _dialog.SaveFileAsync("AncientDesk_" + coin.InventoryNumber, "pdf", L.T("DashPdfDocument"));
        if (path is null) return;
        await _pdf.GenerateCollectionCoinAsync(coin, path);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    [RelayCommand]
    private async Task Delete()
    {
        if (!await _dialog.ConfirmAsync(L.T("Delete"), L.T("CcdDeleteConfirm")))
            return;
        // The coin's own photo files go with it; the rows alone would leave them in the folder.
        var photos = (await _collection.GetByIdAsync(_coinId))?.Images.Where(i => i.IsUserOwned).ToList() ?? [];
        // The photo list is taken before this call because the image rows go with the coin.
        await _collection.DeleteAsync(_coinId);
        // Files are removed only after the database delete, so no file is removed when DeleteAsync
        // throws.
        foreach (var photo in photos) _sp.GetRequiredService<IImageStorage>().DeleteIfExists(photo.LocalPath);
        _notifications.Notify(L.T("CcdDeleted"));
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    }

    /// <summary>
    /// Whitespace-only text counts as empty and becomes a dash.
    /// </summary>
    private static string Dash(string? v) => string.IsNullOrWhiteSpace(v) ? "—" : v!;
    /// <summary>
    /// Returns b unchanged when a is blank, so the result can still be null or blank; callers wrap
    /// it in Dash or pass a non-blank default.
    /// </summary>
    private static string? FirstNonEmpty(string? a, string? b) => string.IsNullOrWhiteSpace(a) ? b : a;
}
