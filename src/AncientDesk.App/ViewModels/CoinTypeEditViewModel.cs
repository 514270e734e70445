/*
 * Edits one catalogue coin type. The constructor starts loading the stored entry into
 * string-backed form fields. Save then rebuilds a whole CoinType from those fields and passes it
 * to the catalogue service. Blank text fields become null. Numbers are parsed with French culture,
 * and decimals also accept invariant format, so input that cannot be parsed is saved as null.
 * Images are re-stored only when the user picked a new file for that side in this form. Save and
 * Cancel both end by navigating to a new detail view model for the same id.
 */
using System.Globalization;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Images;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>Édition d'une entrée du catalogue.</summary>
public partial class CoinTypeEditViewModel : ViewModelBase
{
    public string[] Denominations { get; } = DenominationCatalog.All;

    private readonly Guid _id;
    private readonly ICatalogueService _catalogue;
    private readonly IImageStorage _imageStorage;
    private readonly DialogService _dialog;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;
    /// <summary>
    /// Set only by the pick commands. Save checks them so that images shown from the stored entry
    /// are not copied into storage again.
    /// </summary>
    private bool _obversePicked;
    private bool _reversePicked;
    /// <summary>The load started by the constructor; Save awaits it, so a load that failed is
    /// reported there and does not write the blank form over the stored entry.</summary>
    private readonly Task _loading;

    [ObservableProperty] private string _typeTitle = "";
    [ObservableProperty] private string _typeSubtitle = "";
    [ObservableProperty] private string? _obverseImagePath;
    [ObservableProperty] private string? _reverseImagePath;

    [ObservableProperty] private string _authority = "";
    [ObservableProperty] private string _tribe = "";
    [ObservableProperty] private string _denomination = "";
    public string[] Materials { get; } = MaterialCatalog.All;

    [ObservableProperty] private string _material = "";
    [ObservableProperty] private string _mint = "";
    [ObservableProperty] private string _region = "";
    [ObservableProperty] private string _typeFormat = "";
    [ObservableProperty] private string _weightText = "";
    [ObservableProperty] private string _diameterText = "";
    [ObservableProperty] private string _axisText = "";
    [ObservableProperty] private string _dateFromText = "";
    [ObservableProperty] private string _dateToText = "";
    [ObservableProperty] private string _description = "";
    [ObservableProperty] private string _obverseLegend = "";
    [ObservableProperty] private string _obverseDescription = "";
    [ObservableProperty] private string _reverseLegend = "";
    [ObservableProperty] private string _reverseDescription = "";
    [ObservableProperty] private string _referencePrimary = "";
    [ObservableProperty] private string _ricReference = "";
    [ObservableProperty] private string _crawfordReference = "";
    [ObservableProperty] private string _notes = "";

    public CoinTypeEditViewModel(Guid id, ICatalogueService catalogue, IImageStorage imageStorage, DialogService dialog, NavigationService navigation, NotificationService notifications, IServiceProvider sp)
    {
        _id = id;
        _catalogue = catalogue;
        _imageStorage = imageStorage;
        _dialog = dialog;
        _navigation = navigation;
        _notifications = notifications;
        _sp = sp;
        // Fields fill in after construction. If the id is not found, they stay empty.
        _loading = LoadAsync();
    }

    public static CoinTypeEditViewModel Create(IServiceProvider sp, Guid id) => new(
        id,
        sp.GetRequiredService<ICatalogueService>(),
        sp.GetRequiredService<IImageStorage>(),
        sp.GetRequiredService<DialogService>(),
        sp.GetRequiredService<NavigationService>(),
        sp.GetRequiredService<NotificationService>(),
        sp);

    private async Task LoadAsync()
    {
        var type = await _catalogue.GetByIdAsync(_id);
        if (type == null) { return; }

        // The title falls back from localized authority to localized tribe, then to a localized
        // fallback text.
        TypeTitle = type.AuthorityLocalized ?? type.TribeLocalized ?? L.T("EditTypeFallback");
        // Only non-blank parts are joined, so with no denomination the subtitle is just the mint,
        // without a dash.
        TypeSubtitle = string.Join(" — ", new[] { type.DenominationLocalized, type.Mint }.Where(s => !string.IsNullOrWhiteSpace(s)));

        // If no image is marked obverse, the first image of any side is used. With a single
        // reverse image, both previews therefore show that same file.
        var obverse = type.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse) ?? type.Images.FirstOrDefault();
        var reverse = type.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);
        ObverseImagePath = obverse?.LocalPath;
        ReverseImagePath = reverse?.LocalPath;

        Authority = type.Authority ?? "";
        Tribe = type.Tribe ?? "";
        Denomination = type.Denomination ?? "";
        Material = type.Material ?? "";
        Mint = type.Mint ?? "";
        Region = type.Region ?? "";
        TypeFormat = type.TypeFormat ?? "";
        // Numbers are formatted with the same French culture the parsers use, so 3.5 shows as
        // "3,5" and reads back unchanged.
        WeightText = type.WeightGrams?.ToString(Fr) ?? "";
        DiameterText = type.DiameterMm?.ToString(Fr) ?? "";
        AxisText = type.AxisHours?.ToString(Fr) ?? "";
        DateFromText = type.DateFrom?.ToString(Fr) ?? "";
        DateToText = type.DateTo?.ToString(Fr) ?? "";
        Description = type.FrenchDisplayDescription ?? "";
        ObverseLegend = type.ObverseLegend ?? "";
        ObverseDescription = type.ObverseDescription ?? "";
        ReverseLegend = type.ReverseLegend ?? "";
        ReverseDescription = type.ReverseDescription ?? "";
        ReferencePrimary = type.ReferencePrimary ?? "";
        RicReference = type.RicReference ?? "";
        CrawfordReference = type.CrawfordReference ?? "";
        Notes = type.Notes ?? "";
    }

    [RelayCommand]
    private async Task Save()
    {
        await _loading;
        // Only the id and form fields are set here; images are not part of this object and are
        // attached separately after the update.
        var type = new CoinType
        {
            Id = _id,
            Authority = NullIfEmpty(Authority),
            Tribe = NullIfEmpty(Tribe),
            Denomination = NullIfEmpty(Denomination),
            Material = NullIfEmpty(Material),
            Mint = NullIfEmpty(Mint),
            Region = NullIfEmpty(Region),
            TypeFormat = NullIfEmpty(TypeFormat),
            WeightGrams = ParseDecimal(WeightText),
            DiameterMm = ParseDecimal(DiameterText),
            AxisHours = ParseInt(AxisText),
            DateFrom = ParseYear(DateFromText),
            DateTo = ParseYear(DateToText),
            FrenchDisplayDescription = NullIfEmpty(Description),
            ObverseLegend = NullIfEmpty(ObverseLegend),
            ObverseDescription = NullIfEmpty(ObverseDescription),
            ReverseLegend = NullIfEmpty(ReverseLegend),
            ReverseDescription = NullIfEmpty(ReverseDescription),
            ReferencePrimary = NullIfEmpty(ReferencePrimary),
            RicReference = NullIfEmpty(RicReference),
            CrawfordReference = NullIfEmpty(CrawfordReference),
            Notes = NullIfEmpty(Notes),
        };

        // The entry is written before any image is stored, so if an image step throws, the text
        // update has already been applied and no notification or navigation follows.
        await _catalogue.UpdateTypeAsync(type);

        // The path must be non-blank as well as picked.
        if (_obversePicked && !string.IsNullOrWhiteSpace(ObverseImagePath))
        {
            await SaveImageAsync(ImageSide.Obverse, ObverseImagePath);
        }
        if (_reversePicked && !string.IsNullOrWhiteSpace(ReverseImagePath))
        {
            await SaveImageAsync(ImageSide.Reverse, ReverseImagePath);
        }

        _notifications.Notify(L.T("EditSheetUpdatedShort"));
        NavigateToDetail();
    }

    private async Task SaveImageAsync(ImageSide side, string sourcePath)
    {
        // The picked file is copied into image storage, and the asset records the stored path and
        // hash rather than the source path.
        var stored = await _imageStorage.SaveCollectionImageAsync(sourcePath);
        await _catalogue.SetTypeImageAsync(_id, side, new ImageAsset
        {
            Side = side,
            LocalPath = stored.LocalPath,
            Sha256 = stored.Sha256,
            IsUserOwned = true,
            Source = "Utilisateur",
            LicenseName = "—",
        });
    }

    [RelayCommand]
    private async Task PickObverse()
    {
        var path = await _dialog.PickImageAsync();
        // A cancelled dialog returns null and leaves the previous path and picked flag unchanged.
        if (path == null) { return; }
        ObverseImagePath = path;
        _obversePicked = true;
    }

    [RelayCommand]
    private async Task PickReverse()
    {
        var path = await _dialog.PickImageAsync();
        if (path == null) { return; }
        ReverseImagePath = path;
        _reversePicked = true;
    }

    [RelayCommand]
    private void Cancel() => NavigateToDetail();

    /// <summary>
    /// A fresh detail view model is built each time. The id is passed as the explicit constructor
    /// argument, and the other dependencies are resolved from the service provider, so the detail
    /// view reloads from the catalogue.
    /// </summary>
    private void NavigateToDetail() => _navigation.Navigate(ActivatorUtilities.CreateInstance<CoinTypeDetailViewModel>(_sp, _id));

    /// <summary>
    /// Whitespace-only input becomes null; otherwise the value is trimmed, e.g. "  Roma " is saved
    /// as "Roma".
    /// </summary>
    private static string? NullIfEmpty(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private static int? ParseYear(string? text)
        => int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Fr, out var v) ? v : null;

    private static int? ParseInt(string? text)
        => int.TryParse((text ?? "").Trim(), NumberStyles.Integer, Fr, out var v) ? v : null;

    /// <summary>
    /// French rules are tried first, so "3,5" gives 3.5 and "1,234" gives 1.234. "3.5" fails under
    /// French rules and falls through to invariant culture, giving 3.5.
    /// </summary>
    private static decimal? ParseDecimal(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) { return null; }
        var t = text.Trim();
        if (decimal.TryParse(t, NumberStyles.Number, Fr, out var v)) { return v; }
        if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out var vv)) { return vv; }
        return null;
    }

    /// <summary>
    /// Shared by loading and all parsers; changing it alters how every stored number is shown and
    /// read back.
    /// </summary>
    private static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-FR");
}
