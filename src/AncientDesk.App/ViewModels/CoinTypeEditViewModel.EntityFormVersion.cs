/*
 * Lets the user edit a coin type. The constructor copies an existing CoinType into bindable text,
 * enum and flag properties, and any missing value becomes an empty string. SaveAsync needs a
 * non-blank Description. It then parses the two date texts as integers and writes them onto the
 * loaded CoinType before going back through the navigation service. Cancel goes back without
 * writing anything. The entity is a reference type, so those date writes change the same instance
 * the caller passed in and show wherever else that object is held.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Enums;
using AncientDesk.Services;

namespace AncientDesk.App.ViewModels;

public partial class CoinTypeEditViewModel : ViewModelBase
{
    private readonly INavigationService _nav;

    [ObservableProperty]
    private CoinType? _coinType;

    [ObservableProperty]
    private string _authorityName = string.Empty;

    [ObservableProperty]
    private string _levantineDateText = string.Empty;

    [ObservableProperty]
    private string _denominationInput = string.Empty;

    [ObservableProperty]
    private string _mintInput = string.Empty;

    [ObservableProperty]
    private Material _selectedMaterial = Material.Silver;

    [ObservableProperty]
    private string _weightText = string.Empty;

    [ObservableProperty]
    private string _diameterText = string.Empty;

    [ObservableProperty]
    private string _axisText = string.Empty;

    [ObservableProperty]
    private string _referencePrimary = string.Empty;

    [ObservableProperty]
    private string _crawfordReference = string.Empty;

    [ObservableProperty]
    private string _ocrnReference = string.Empty;

    [ObservableProperty]
    private string _esmReference = string.Empty;

    [ObservableProperty]
    private bool _hasReverse;

    [ObservableProperty]
    private string _notes = string.Empty;

    [ObservableProperty]
    private bool _isNew;

    // === Dating fields ===
    [ObservableProperty]
    private string _dateFromText = string.Empty;
    [ObservableProperty]
    private string _dateToText = string.Empty;

    // === Text fields ===
    [ObservableProperty]
    private string _description = string.Empty;
    [ObservableProperty]
    private string _obverseLegend = string.Empty;
    [ObservableProperty]
    private string _obverseDescription = string.Empty;
    [ObservableProperty]
    private string _reverseLegend = string.Empty;
    [ObservableProperty]
    private string _reverseDescription = string.Empty;

    // === Additional reference fields ===
    [ObservableProperty]
    private string _ricReference = string.Empty;

    /// <summary>
    /// With a null coinType every field keeps its default: empty strings, Material.Silver, false
    /// flags and a null CoinType.
    /// </summary>
    public CoinTypeEditViewModel(INavigationService nav, CoinType? coinType = null)
    {
        _nav = nav;

        // Load existing data into editable fields
        if (coinType != null)
        {
            CoinType = coinType;
            AuthorityName = coinType.Authority?.Name ?? string.Empty;
            LevantineDateText = coinType.StartDate?.ToString() ?? string.Empty;
            DenominationInput = coinType.Denomination?.Name ?? string.Empty;
            MintInput = coinType.Mint?.Name ?? string.Empty;
            SelectedMaterial = coinType.Material;
            WeightText = coinType.PrimaryWeight?.ToString() ?? string.Empty;
            DiameterText = coinType.PrimaryDiameter?.ToString() ?? string.Empty;
            ReferencePrimary = coinType.PrimaryReference ?? string.Empty;
            CrawfordReference = coinType.CrawfordNumber ?? string.Empty;
            // Extract RIC, OCRN, ESM from AdditionalReferences by Standard
            RicReference = coinType.AdditionalReferences?.FirstOrDefault(r => r.Standard == ReferenceStandard.RIC)?.Value ?? string.Empty;
            OcrnReference = coinType.AdditionalReferences?.FirstOrDefault(r => r.Standard == ReferenceStandard.OCRN)?.Value ?? string.Empty;
            EsmReference = coinType.AdditionalReferences?.FirstOrDefault(r => r.Standard == ReferenceStandard.ESM)?.Value ?? string.Empty;
            HasReverse = coinType.HasReverse;
            Notes = coinType.Notes ?? string.Empty;

            // DateFromText reads StartDate just as LevantineDateText does, so a StartDate of -44
            // shows "-44" in both. A null date shows as empty.
            DateFromText = coinType.StartDate.HasValue ? coinType.StartDate.Value.ToString() : string.Empty;
            DateToText = coinType.EndDate.HasValue ? coinType.EndDate.Value.ToString() : string.Empty;
            Description = coinType.Description ?? string.Empty;
            ObverseLegend = coinType.ObverseLegend ?? string.Empty;
            ObverseDescription = coinType.ObverseDescription ?? string.Empty;
            ReverseLegend = coinType.ReverseLegend ?? string.Empty;
            ReverseDescription = coinType.ReverseDescription ?? string.Empty;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // The check runs before IsBusy is set, so a missing Description returns without the busy
        // flag ever changing.
        if (string.IsNullOrWhiteSpace(Description))
        {
            ShowError("Description is required.");
            return;
        }

        IsBusy = true;
        try
        {
            // Parse DateFromText/DateToText into numeric fields
            if (!string.IsNullOrWhiteSpace(DateFromText) && int.TryParse(DateFromText, out var parsedDateFrom))
            {
                // When the view model was built without an entity, CoinType is null and the parsed
                // value is dropped.
                if (CoinType != null)
                    CoinType.StartDate = parsedDateFrom;
            }
            if (!string.IsNullOrWhiteSpace(DateToText) && int.TryParse(DateToText, out var parsedDateTo))
            {
                if (CoinType != null)
                    CoinType.EndDate = parsedDateTo;
            }

            await Task.CompletedTask;
            // Navigation happens inside the try, so the finally block resets IsBusy even if GoBack
            // throws.
            _nav.GoBack();
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private void Cancel()
    {
        // Cancel writes nothing back, so the entity keeps its values and the edited text is
        // discarded with this view model.
        _nav.GoBack();
    }
}
