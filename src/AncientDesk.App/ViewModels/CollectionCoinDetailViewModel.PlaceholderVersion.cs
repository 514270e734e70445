/*
 * Holds the display state for one collection coin, identified by an inventory string. It exposes
 * text properties, Has* visibility flags and a provenance list for the view to bind to. The
 * constructor sets only the navigation service and Inventory, so every other property keeps its
 * default unless assigned. The Has* flags are separate properties, and nothing here derives them
 * from the text they guard. Commands go back, open the edit or type detail page for the linked
 * CoinType, and show or hide the zoom overlay.
 */
using System.Collections.ObjectModel;
using System.Runtime.Versioning;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Enums;
using AncientDesk.Services;

namespace AncientDesk.App.ViewModels;

public partial class CollectionCoinDetailViewModel : ViewModelBase
{
    private readonly INavigationService _nav;

    [ObservableProperty]
    private string _title = string.Empty;

    [ObservableProperty]
    private string _subtitle = string.Empty;

    [ObservableProperty]
    private string _inventory = string.Empty;

    [ObservableProperty]
    private CoinType? _coinType;

    [ObservableProperty]
    private string? _obverseImagePath;

    [ObservableProperty]
    private bool _hasReverse;

    [ObservableProperty]
    private string? _reverseImagePath;

    [ObservableProperty]
    private string _authority = string.Empty;

    [ObservableProperty]
    private string _denomination = string.Empty;

    [ObservableProperty]
    private string _mint = string.Empty;

    [ObservableProperty]
    private string _date = string.Empty;

    [ObservableProperty]
    private string _material = string.Empty;

    [ObservableProperty]
    private string _weight = string.Empty;

    [ObservableProperty]
    private string _diameter = string.Empty;

    [ObservableProperty]
    private string _axis = string.Empty;

    [ObservableProperty]
    private string _grade = string.Empty;

    [ObservableProperty]
    private string _reference = string.Empty;

    [ObservableProperty]
    private string? _purchaseText;

    [ObservableProperty]
    private string? _purchaseDateText;

    [ObservableProperty]
    private string? _sellerText;

    [ObservableProperty]
    private string? _estimatedValueText;

    [ObservableProperty]
    private bool _hasProvenance;

    /// <summary>
    /// The collection is get-only and created once. A bound view therefore sees items change inside
    /// the same instance rather than a replaced list.
    /// </summary>
    public ObservableCollection<ProvenanceEvent> Provenance { get; } = new();

    [ObservableProperty]
    private bool _hasLegends;

    [ObservableProperty]
    private string? _obverseLegend;

    [ObservableProperty]
    private string? _reverseLegend;

    [ObservableProperty]
    private bool _hasDescription;

    [ObservableProperty]
    private string? _description;

    [ObservableProperty]
    private bool _hasNotes;

    [ObservableProperty]
    private string? _notes;

    [ObservableProperty]
    private bool _hasLinkedType;

    // Zoom overlay state
    [ObservableProperty]
    private bool _zoomVisible;

    /// <summary>
    /// Inventory is stored as given, with no check for empty text.
    /// </summary>
    public CollectionCoinDetailViewModel(INavigationService nav, string inventory)
    {
        _nav = nav;
        Inventory = inventory;
    }

    [RelayCommand]
    private void Back()
    {
        _nav.GoBack();
    }

    [RelayCommand]
    private void ShowZoom(string? imagePath)
    {
        // A null or empty path leaves the overlay hidden. The path is only checked and never
        // stored.
        if (!string.IsNullOrEmpty(imagePath))
            ZoomVisible = true;
    }

    [RelayCommand]
    private void Edit()
    {
        // The same CoinType instance is passed on, so date changes saved on the edit page land on
        // this object.
        if (CoinType != null)
            _nav.NavigateTo(new CoinTypeEditViewModel(_nav, CoinType));
    }

    // Navigates to the linked TypeDetail page
    [RelayCommand]
    private void OpenType()
    {
        // The type page receives the Id as text, for example "42" for Id 42. Nothing happens while
        // CoinType is null.
        if (CoinType != null)
            _nav.NavigateTo(new TypeDetailViewModel(_nav, CoinType.Id.ToString()));
    }

    [RelayCommand]
    private async Task ExportPdfAsync()
    {
        // The finally block clears IsBusy on every exit path, including exceptions.
        IsBusy = true;
        try
        {
            await Task.CompletedTask;
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task DeleteAsync()
    {
        IsBusy = true;
        try
        {
            await Task.CompletedTask;
            // The page is left only after the awaited work completes, and IsBusy is cleared
            // afterwards in finally.
            _nav.GoBack();
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private void CloseZoom()
    {
        // This reverses ShowZoom and can run whether or not the overlay is currently visible.
        ZoomVisible = false;
    }
}
