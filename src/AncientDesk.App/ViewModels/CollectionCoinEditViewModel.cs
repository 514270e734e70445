/*
 * Backs the page that adds a coin to the collection or edits a stored one. The constructor starts
 * LoadAsync, which either fills the form from the stored coin or suggests an inventory number and
 * prefills identification from a catalogue type. Catalogue images fill any empty photo slot as
 * previews flagged as references. Only photos the user picked, cropped or passed in are written by
 * Save. Save builds a fresh coin from the form: a new coin is added with its photos and
 * provenance, while an existing one is updated, its picked photos replaced and old photo files
 * removed, and its provenance rewritten.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Images;
using AncientDesk.Core.Pdf;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

public partial class CollectionCoinEditViewModel : ViewModelBase
{
    private readonly ICollectionService _collection;
    private readonly ICatalogueService _catalogue;
    private readonly IImageStorage _imageStorage;
    private readonly ICoinPdfGenerator _pdf;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    /// <summary>
    /// Resolves the background remover, the cropper and the collection page's view model only when
    /// they are needed.
    /// </summary>
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Null means the page adds a new coin. Save stores the new id here, so a second Save on the
    /// same page takes the update path.
    /// </summary>
    private Guid? _coinId;
    /// <summary>
    /// The catalogue type the coin belongs to. In edit mode PopulateFromCoin replaces it with the
    /// stored coin's own CoinTypeId.
    /// </summary>
    private Guid? _coinTypeId;
    /// <summary>The stored coin being edited: Save keeps the fields this page does not show, and a
    /// replaced or deleted photo's file is removed from its folder.</summary>
    private CollectionCoin? _loaded;
    /// <summary>The load started by the constructor; Save of an existing coin awaits it, so a load
    /// that failed is reported there and does not write the blank form over the stored coin.</summary>
    private readonly Task _loading;

    /// <summary>
    /// These three hold the catalogue type's text, and OverrideOrNull compares the form against
    /// them so that unchanged text is saved as null.
    /// </summary>
    private string? _inheritedDescription;
    private string? _inheritedObverseLegend;
    private string? _inheritedReverseLegend;
    /// <summary>
    /// Set only by a pick, a crop or an initial photo. Save writes a side's image only when its
    /// flag is true, so loaded or reference paths are never stored again.
    /// </summary>
    private bool _obversePicked;
    private bool _reversePicked;
    private readonly string? _initialObversePhotoPath;

    /// <summary>
    /// Shows the add title until LoadAsync switches it for an existing coin.
    /// </summary>
    [ObservableProperty] private string _pageTitle = L.T("HomeAddCoin");
    [ObservableProperty] private string _typeTitle = L.T("CollCoinToIdentify");
    [ObservableProperty] private string _typeSubtitle = "";

    [ObservableProperty] private bool _isEdit;

    [ObservableProperty] private string _authority = "";
    [ObservableProperty] private string _denomination = "";
    [ObservableProperty] private string _material = "";
    [ObservableProperty] private string _dateText = "";
    [ObservableProperty] private string _description = "";
    [ObservableProperty] private string _obverseLegend = "";
    [ObservableProperty] private string _reverseLegend = "";

    public string[] Materials { get; } = MaterialCatalog.All;
    public string[] Denominations { get; } = DenominationCatalog.All;

    [ObservableProperty] private string _inventoryNumber = "";
    [ObservableProperty] private string _weightText = "";
    [ObservableProperty] private string _diameterText = "";
    [ObservableProperty] private string _axisText = "";
    [ObservableProperty] private string _grade = "";

    [ObservableProperty] private string _purchasePriceText = "";
    [ObservableProperty] private string _purchaseCurrency = "EUR";
    [ObservableProperty] private DateTimeOffset? _purchaseDate;
    [ObservableProperty] private string _estimatedValueText = "";
    [ObservableProperty] private string _seller = "";

    [ObservableProperty] private string _notes = "";
    [ObservableProperty] private bool _isFavorite;
    [ObservableProperty] private bool _isOwned = true;
    [ObservableProperty] private bool _isForSale;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasObverseUserPhoto))]
    private string? _obverseImagePath;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReverseUserPhoto))]
    private string? _reverseImagePath;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasObverseUserPhoto))]
    private bool _obverseIsReference;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasReverseUserPhoto))]
    private bool _reverseIsReference;

    /// <summary>
    /// True only for a real path that is not a catalogue preview. Cropping is refused unless it
    /// holds, and the NotifyPropertyChangedFor attributes above keep it current when either input
    /// changes.
    /// </summary>
    public bool HasObverseUserPhoto => !string.IsNullOrWhiteSpace(ObverseImagePath) && !ObverseIsReference;
    public bool HasReverseUserPhoto => !string.IsNullOrWhiteSpace(ReverseImagePath) && !ReverseIsReference;

    /// <summary>
    /// Catalogue image paths set by SetReferenceImages and used by ApplyReferencePreview to fill
    /// empty slots.
    /// </summary>
    private string? _obverseRefPath;
    private string? _reverseRefPath;

    /// <summary>
    /// 0 sends a crop result to the obverse; SetFace treats any other value as the reverse.
    /// </summary>
    private int _cropTarget;
    [ObservableProperty] private bool _cropVisible;
    [ObservableProperty] private string? _cropImagePath;

    /// <summary>
    /// In edit mode this holds the loaded coin's own event objects, sorted by Order.
    /// </summary>
    public ObservableCollection<ProvenanceEvent> ProvenanceEvents { get; } = new();

    /// <summary>
    /// Inputs for the next provenance entry; AddProvenance clears all five after adding one.
    /// </summary>
    [ObservableProperty] private string _newProvenanceHouse = "";
    [ObservableProperty] private string _newProvenanceCollection = "";
    [ObservableProperty] private string _newProvenanceSeller = "";
    [ObservableProperty] private string _newProvenanceLot = "";
    [ObservableProperty] private string _newProvenanceYear = "";

    public CollectionCoinEditViewModel(
        Guid? coinId,
        Guid? fromCoinTypeId,
        ICollectionService collection,
        ICatalogueService catalogue,
        IImageStorage imageStorage,
        ICoinPdfGenerator pdf,
        DialogService dialog,
        NavigationService navigation,
        NotificationService notifications,
        IServiceProvider sp,
        string? initialObversePhotoPath = null)
    {
        _coinId = coinId;
        _coinTypeId = fromCoinTypeId;
        _initialObversePhotoPath = initialObversePhotoPath;
        _collection = collection;
        _catalogue = catalogue;
        _imageStorage = imageStorage;
        _pdf = pdf;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // Fields fill in after construction as each awaited lookup completes.
        _loading = LoadAsync();
    }

    /// <summary>
    /// Resolves every dependency from the provider, so an unregistered service throws here. Leaving
    /// coinId null opens the add form, optionally prefilled from fromCoinTypeId.
    /// </summary>
    public static CollectionCoinEditViewModel Create(IServiceProvider sp, Guid? coinId = null, Guid? fromCoinTypeId = null, string? initialObversePhotoPath = null) => new(
        coinId, fromCoinTypeId,
        sp.GetRequiredService<ICollectionService>(),
        sp.GetRequiredService<ICatalogueService>(),
        sp.GetRequiredService<IImageStorage>(),
        sp.GetRequiredService<ICoinPdfGenerator>(),
        sp.GetRequiredService<DialogService>(),
        sp.GetRequiredService<NavigationService>(),
        sp.GetRequiredService<NotificationService>(),
        sp,
        initialObversePhotoPath);

    /// <summary>
    /// An exception here ends up in _loading and reaches the user only when Save of an existing
    /// coin awaits it.
    /// </summary>
    private async Task LoadAsync()
    {
        if (_coinId is { } id)
        {
            var coin = await _collection.GetByIdAsync(id);
            // A missing coin leaves the form blank, yet the page still switches to edit mode
            // below.
            if (coin is not null) PopulateFromCoin(coin);
            IsEdit = true;
            PageTitle = L.T("CceEditCoinTitle");
            // After PopulateFromCoin this is the stored coin's type, so its reference images come
            // from there.
            if (_coinTypeId is { } tid)
            {
                var type = await _catalogue.GetByIdAsync(tid);
                if (type is not null) SetReferenceImages(type);
            }
        }
        else
        {
            // The add path asks the service for a suggested inventory number before anything else.
            InventoryNumber = await _collection.SuggestInventoryNumberAsync();
            if (_coinTypeId is { } tid)
            {
                var type = await _catalogue.GetByIdAsync(tid);
                if (type is not null)
                {
                    SetTypeHeader(type);
                    PrefillIdentification(type);
                    SetReferenceImages(type);
                }
            }
        }

        // Applied after both paths, so a passed-in photo wins over a stored obverse. It is marked
        // picked so Save stores it.
        if (!string.IsNullOrWhiteSpace(_initialObversePhotoPath))
        {
            ObverseImagePath = _initialObversePhotoPath;
            ObverseIsReference = false;
            _obversePicked = true;
        }

        // Runs last so references only fill slots that are still empty after loading.
        ApplyReferencePreview();
    }

    private void SetReferenceImages(CoinType type)
    {
        // With no obverse-tagged image the obverse falls back to the first image of any side. For
        // example, a type with only a reverse image shows that same image in both slots.
        _obverseRefPath = type.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)?.LocalPath
                          ?? type.Images.FirstOrDefault()?.LocalPath;
        _reverseRefPath = type.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse)?.LocalPath;
    }

    private void ApplyReferencePreview()
    {
        // A reference preview never sets the picked flag, so Save does not store it as the coin's
        // photo.
        if (string.IsNullOrWhiteSpace(ObverseImagePath) && !string.IsNullOrWhiteSpace(_obverseRefPath))
        {
            ObverseImagePath = _obverseRefPath;
            ObverseIsReference = true;
        }

        if (string.IsNullOrWhiteSpace(ReverseImagePath) && !string.IsNullOrWhiteSpace(_reverseRefPath))
        {
            ReverseImagePath = _reverseRefPath;
            ReverseIsReference = true;
        }
    }

    private void PopulateFromCoin(CollectionCoin coin)
    {
        // Kept for Save, which copies the fields this page does not edit, and for deleting old
        // photo files.
        _loaded = coin;
        _coinTypeId = coin.CoinTypeId;
        if (coin.CoinType is not null) SetTypeHeader(coin.CoinType);

        _inheritedDescription = coin.CoinType?.ObverseDescription;
        _inheritedObverseLegend = coin.CoinType?.ObverseLegend;
        _inheritedReverseLegend = coin.CoinType?.ReverseLegend;

        // The coin's own value comes first, then the type's, then empty. Authority, Denomination,
        // Material and DateText are saved through NullIfEmpty, so an inherited value shown here is
        // written to the coin on Save.
        Authority = coin.Authority ?? coin.CoinType?.Authority ?? "";
        Denomination = coin.Denomination ?? coin.CoinType?.Denomination ?? "";
        Material = coin.Material ?? coin.CoinType?.Material ?? "";
        DateText = coin.DateText ?? (coin.CoinType is { } ct ? CoinFormat.DateRange(ct.DateFrom, ct.DateTo) : "");
        Description = coin.Description ?? coin.CoinType?.ObverseDescription ?? "";
        ObverseLegend = coin.ObverseLegend ?? coin.CoinType?.ObverseLegend ?? "";
        ReverseLegend = coin.ReverseLegend ?? coin.CoinType?.ReverseLegend ?? "";

        InventoryNumber = coin.InventoryNumber;
        // Formatted in the current culture; ParseDecimal reads it back with fr-FR first, then
        // invariant.
        WeightText = coin.WeightGrams?.ToString(CultureInfo.CurrentCulture) ?? "";
        DiameterText = coin.DiameterMm?.ToString(CultureInfo.CurrentCulture) ?? "";
        AxisText = coin.AxisHours?.ToString() ?? "";
        Grade = coin.Grade ?? "";

        PurchasePriceText = coin.PurchasePrice?.ToString(CultureInfo.CurrentCulture) ?? "";
        PurchaseCurrency = coin.PurchaseCurrency ?? "EUR";
        // The stored date is given Local kind, so the offset is the machine's local one. Save
        // takes DateTime back from it.
        PurchaseDate = coin.PurchaseDate.HasValue
            ? new DateTimeOffset(DateTime.SpecifyKind(coin.PurchaseDate.Value, DateTimeKind.Local))
            : null;
        EstimatedValueText = coin.EstimatedValue?.ToString(CultureInfo.CurrentCulture) ?? "";
        Seller = coin.Seller ?? "";

        Notes = coin.Notes ?? "";
        IsFavorite = coin.IsFavorite;
        // Any status other than Owned shows unchecked, and Save then writes it as Sold.
        IsOwned = coin.Status == CoinStatus.Owned;
        IsForSale = coin.IsForSale;

        // Only user-owned photos are shown, the first of each side; catalogue images come in as
        // previews later.
        ObverseImagePath = coin.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)?.LocalPath;
        ReverseImagePath = coin.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse)?.LocalPath;

        // The stored event objects themselves are added, so edits to them change those instances.
        foreach (var ev in coin.ProvenanceEvents.OrderBy(e => e.Order))
            ProvenanceEvents.Add(ev);
    }

    private void SetTypeHeader(CoinType type)
    {
        TypeTitle = string.IsNullOrWhiteSpace(type.Authority) ? L.T("CceTypeFallback") : type.AuthorityLocalized;
        // Skips blank parts, so a type with a mint but no date gives something like "Denarius —
        // Rome".
        TypeSubtitle = string.Join(" — ", new[]
        {
            type.DenominationLocalized,
            type.Mint,
            CoinFormat.DateRange(type.DateFrom, type.DateTo),
        }.Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>
    /// Used only on the add path. It also remembers the inherited texts so untouched fields are
    /// saved as null.
    /// </summary>
    private void PrefillIdentification(CoinType type)
    {
        Authority = type.Authority ?? "";
        Denomination = type.Denomination ?? "";
        Material = type.Material ?? "";
        DateText = CoinFormat.DateRange(type.DateFrom, type.DateTo);
        Description = type.ObverseDescription ?? "";
        ObverseLegend = type.ObverseLegend ?? "";
        ReverseLegend = type.ReverseLegend ?? "";

        _inheritedDescription = type.ObverseDescription;
        _inheritedObverseLegend = type.ObverseLegend;
        _inheritedReverseLegend = type.ReverseLegend;
    }

    [RelayCommand]
    private async Task PickObverse()
    {
        var path = await _dialog.PickImageAsync();
        // A cancelled dialog returns null and leaves the current photo as it is.
        if (path is null) return;
        ObverseImagePath = path;
        ObverseIsReference = false;
        _obversePicked = true;
    }

    [RelayCommand]
    private async Task PickReverse()
    {
        var path = await _dialog.PickImageAsync();
        if (path is null) return;
        ReverseImagePath = path;
        ReverseIsReference = false;
        _reversePicked = true;
    }

    /// <summary>
    /// Opens the crop overlay on a copy of the photo's path; the face itself changes only when
    /// ApplyCrop or CommitCrop runs.
    /// </summary>
    [RelayCommand] private void CropObverse() { if (!HasObverseUserPhoto) return; _cropTarget = 0; CropImagePath = ObverseImagePath; CropVisible = true; }
    [RelayCommand] private void CropReverse() { if (!HasReverseUserPhoto) return; _cropTarget = 1; CropImagePath = ReverseImagePath; CropVisible = true; }
    [RelayCommand] private void CancelCrop() => CropVisible = false;

    [RelayCommand]
    private void RemoveBackgroundInCrop()
    {
        // A background-removed image replaces only the crop preview. On failure a notice is shown
        // and the preview is kept.
        if (string.IsNullOrWhiteSpace(CropImagePath)) return;
        var remover = _sp.GetRequiredService<IImageBackgroundRemover>();
        var cutOut = remover.RemoveBackgroundToTemp(CropImagePath);
        if (cutOut is not null) CropImagePath = cutOut;
        else _notifications.Notify(L.T("CceBackgroundNotRemoved"));
    }

    /// <summary>
    /// Passes the relative rectangle to the cropper. If it returns null, the uncropped preview,
    /// possibly background-removed, is applied instead.
    /// </summary>
    public void ApplyCrop(double relX, double relY, double relW, double relH)
    {
        if (string.IsNullOrWhiteSpace(CropImagePath)) { CropVisible = false; return; }
        var cropper = _sp.GetRequiredService<IImageCropper>();
        var cropped = cropper.CropToTemp(CropImagePath, relX, relY, relW, relH);
        SetFace(cropped ?? CropImagePath);
    }

    /// <summary>
    /// Applies the current preview without cropping, for example after only removing the
    /// background.
    /// </summary>
    public void CommitCrop()
    {
        if (!string.IsNullOrWhiteSpace(CropImagePath)) SetFace(CropImagePath);
        else CropVisible = false;
    }

    /// <summary>
    /// Sets the chosen side as a user photo marked picked, then closes the overlay.
    /// </summary>
    private void SetFace(string path)
    {
        if (_cropTarget == 0) { ObverseImagePath = path; ObverseIsReference = false; _obversePicked = true; }
        else { ReverseImagePath = path; ReverseIsReference = false; _reversePicked = true; }
        CropVisible = false;
    }

    [RelayCommand]
    private void AddProvenance()
    {
        // An entry needs a house, a collection or a seller; a lot number or year alone is ignored.
        if (string.IsNullOrWhiteSpace(NewProvenanceHouse)
            && string.IsNullOrWhiteSpace(NewProvenanceCollection)
            && string.IsNullOrWhiteSpace(NewProvenanceSeller))
            return;

        // A year that does not parse, or lies outside 1-9999, leaves the date empty; a parsed year
        // is stored as 1 January of that year.
        int? year = int.TryParse(NewProvenanceYear, out var y) && y is >= 1 and <= 9999 ? y : null;
        // The position is the count before adding, so the new entry goes last. Every entry added
        // here is typed as an auction.
        ProvenanceEvents.Add(new ProvenanceEvent
        {
            AuctionHouse = NullIfEmpty(NewProvenanceHouse),
            Collection = NullIfEmpty(NewProvenanceCollection),
            Seller = NullIfEmpty(NewProvenanceSeller),
            LotNumber = NullIfEmpty(NewProvenanceLot),
            Date = year is { } yr ? new DateTime(yr, 1, 1) : null,
            EventType = ProvenanceEventType.Auction,
            Order = ProvenanceEvents.Count,
        });

        // The chained assignment clears all five inputs at once.
        NewProvenanceHouse = NewProvenanceCollection = NewProvenanceSeller = NewProvenanceLot = NewProvenanceYear = "";
    }

    [RelayCommand]
    private void RemoveProvenance(ProvenanceEvent ev)
    {
        if (ev is not null) ProvenanceEvents.Remove(ev);
    }

    [RelayCommand]
    private async Task Save()
    {
        // Builds a fresh coin from the form. Fields the page does not show are copied from
        // _loaded, and are null for a new coin. A blank inventory number is saved as "AD-0001".
        // The estimate takes the purchase currency, and it is stamped with the current UTC time on
        // every save while it parses.
        var coin = new CollectionCoin
        {
            Id = _coinId ?? Guid.NewGuid(),
            CoinTypeId = _coinTypeId,
            InventoryNumber = string.IsNullOrWhiteSpace(InventoryNumber) ? "AD-0001" : InventoryNumber.Trim(),
            Status = IsOwned ? CoinStatus.Owned : CoinStatus.Sold,
            WeightGrams = ParseDecimal(WeightText),
            DiameterMm = ParseDecimal(DiameterText),
            AxisHours = int.TryParse(AxisText, out var ah) ? ah : null,
            Grade = NullIfEmpty(Grade),
            PurchasePrice = ParseDecimal(PurchasePriceText),
            PurchaseCurrency = NullIfEmpty(PurchaseCurrency),
            PurchaseDate = PurchaseDate?.DateTime,
            EstimatedValue = ParseDecimal(EstimatedValueText),
            EstimatedCurrency = NullIfEmpty(PurchaseCurrency),
            EstimatedAt = ParseDecimal(EstimatedValueText) is not null ? DateTime.UtcNow : null,
            Seller = NullIfEmpty(Seller),
            Notes = NullIfEmpty(Notes),
            IsFavorite = IsFavorite,
            IsForSale = IsForSale,
            Authority = NullIfEmpty(Authority),
            Denomination = NullIfEmpty(Denomination),
            Material = NullIfEmpty(Material),
            DateText = NullIfEmpty(DateText),
            Description = OverrideOrNull(Description, _inheritedDescription),
            ObverseLegend = OverrideOrNull(ObverseLegend, _inheritedObverseLegend),
            ReverseLegend = OverrideOrNull(ReverseLegend, _inheritedReverseLegend),
            Surface = _loaded?.Surface, Patina = _loaded?.Patina, PresumedMetal = _loaded?.PresumedMetal,
            ReadableLegend = _loaded?.ReadableLegend, AuctionHouse = _loaded?.AuctionHouse,
            AuctionName = _loaded?.AuctionName, LotNumber = _loaded?.LotNumber,
        };

        // Read before the add, because the add assigns _coinId.
        bool isNew = _coinId is null;
        try
        {
            if (isNew)
            {
                // Images are attached before AddAsync so they are stored together with the coin.
                await AttachImageIfPicked(coin, ImageSide.Obverse, ObverseImagePath, _obversePicked);
                await AttachImageIfPicked(coin, ImageSide.Reverse, ReverseImagePath, _reversePicked);

                // Renumbers the entries 0, 1, 2… in list order, closing any gaps left by removals.
                int order = 0;
                foreach (var ev in ProvenanceEvents)
                {
                    ev.Order = order++;
                    coin.ProvenanceEvents.Add(ev);
                }

                // Storing the id means a later Save from this page updates instead of adding
                // again.
                _coinId = await _collection.AddAsync(coin);
            }
            else if (_coinId is { } coinId)
            {
                // Rethrows a failed load into the catch below before anything is written.
                await _loading;
                await _collection.UpdateAsync(coin);
                if (_obversePicked) await ReplacePickedImage(coinId, ImageSide.Obverse, ObverseImagePath);
                if (_reversePicked) await ReplacePickedImage(coinId, ImageSide.Reverse, ReverseImagePath);
                // The whole provenance list is handed over after the coin and its images have been
                // saved.
                await _collection.SetProvenanceAsync(coinId, ProvenanceEvents);
            }

            // Navigation happens only on success. A failure keeps the page open and shows the
            // exception message.
            _notifications.Notify(isNew
                ? L.F("CceCoinSaved", coin.InventoryNumber)
                : L.F("CceCoinUpdated", coin.InventoryNumber));
            NavigateToCollection();
        }
        catch (Exception ex)
        {
            _notifications.Notify(L.T("CceSaveFailed") + " " + ex.Message);
        }
    }

    /// <summary>
    /// Copies the file through image storage and records its stored path and hash. Unpicked or
    /// blank sides add nothing.
    /// </summary>
    private async Task AttachImageIfPicked(CollectionCoin coin, ImageSide side, string? path, bool picked)
    {
        if (!picked || string.IsNullOrWhiteSpace(path)) return;
        var stored = await _imageStorage.SaveCollectionImageAsync(path);
        coin.Images.Add(new ImageAsset
        {
            Side = side,
            IsUserOwned = true,
            CommercialUseAllowed = true,
            LocalPath = stored.LocalPath,
            Sha256 = stored.Sha256,
            Source = L.T("CceUserPhoto"),
        });
    }

    private async Task ReplacePickedImage(Guid coinId, ImageSide side, string? path)
    {
        if (string.IsNullOrWhiteSpace(path)) return;
        var stored = await _imageStorage.SaveCollectionImageAsync(path);
        // The old photo files are deleted only after this call returns, so a failed replace leaves
        // them in place.
        await _collection.ReplaceImageAsync(coinId, new ImageAsset
        {
            Side = side,
            IsUserOwned = true,
            CommercialUseAllowed = true,
            LocalPath = stored.LocalPath,
            Sha256 = stored.Sha256,
            Source = L.T("CceUserPhoto"),
        });
        DeleteUserPhotos(side);
    }

    /// <summary>Removes the files of the loaded coin's own photos (of one side, or all), once their rows are gone.</summary>
    private void DeleteUserPhotos(ImageSide? side = null)
    {
        // Reads the images as loaded. With no loaded coin, as after adding, nothing is deleted.
        foreach (var image in _loaded?.Images.Where(i => i.IsUserOwned && (side is null || i.Side == side)) ?? [])
            _imageStorage.DeleteIfExists(image.LocalPath);
    }

    [RelayCommand]
    private void Cancel() => NavigateToCollection();

    [RelayCommand]
    private async Task Delete()
    {
        // An unsaved coin has nothing to delete, so the page just leaves.
        if (_coinId is not { } id) { NavigateToCollection(); return; }
        if (!await _dialog.ConfirmAsync(L.T("DashDeleteCoinTitle"), L.T("CceDeleteCoinConfirm"))) return;
        // The row is deleted before the photo files, so a failed delete keeps the files.
        await _collection.DeleteAsync(id);
        DeleteUserPhotos();
        _notifications.Notify(L.T("CceCoinDeleted"));
        NavigateToCollection();
    }

    [RelayCommand]
    private async Task ExportPdf()
    {
        // Exports the stored coin re-read by id, not the form, so unsaved edits are not included.
        if (_coinId is not { } id) return;
        var coin = await _collection.GetByIdAsync(id);
        if (coin is null) return;
        var suggested = "AncientDesk_" + coin.InventoryNumber;
        var path = await _dialog.SaveFileAsync(suggested, "pdf", L.T("DashPdfDocument"));
        if (path is null) return;
        await _pdf.GenerateCollectionCoinAsync(coin, path);
        _notifications.Notify(L.T("NotifyPdfExported"));
    }

    private void NavigateToCollection()
    {
        // Resolves a CollectionViewModel from the provider on each navigation.
        _navigation.Navigate(_sp.GetRequiredService<CollectionViewModel>());
    }

    /// <summary>
    /// Returns trimmed text, or null for null, empty or whitespace.
    /// </summary>
    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    /// <summary>
    /// Returns the trimmed text only when it differs from the inherited value. For example, with
    /// inherited "IMP CAES", " IMP CAES " gives null while "IMP CAESAR" is kept; the comparison is
    /// ordinal, so a change of case counts as an override.
    /// </summary>
    private static string? OverrideOrNull(string? current, string? inherited)
    {
        var c = current?.Trim();
        if (string.IsNullOrEmpty(c)) return null;
        return string.Equals(c, inherited?.Trim(), StringComparison.Ordinal) ? null : c;
    }

    /// <summary>
    /// fr-FR is tried first, then invariant. So "12,5" gives 12.5, "12.5" fails in fr-FR and gives
    /// 12.5 through invariant, and "1,234" gives 1.234. Text that neither accepts gives null.
    /// </summary>
    private static decimal? ParseDecimal(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var t = text.Trim();
        if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.GetCultureInfo("fr-FR"), out var v)) return v;
        if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out v)) return v;
        return null;
    }
}
