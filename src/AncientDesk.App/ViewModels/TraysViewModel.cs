/*
 * Shows coin trays as grids of slots and lets the user create, rename and delete trays and put
 * coins into positions or take them out. Selecting a tray stores its id and size, and
 * RefreshSlotsAsync then rebuilds Slots with one entry per position, along with the Unassigned
 * coin list. Each change goes through ITrayService and then reloads the slots and the tray
 * summaries. Placing a coin takes two calls: SlotClicked on an empty slot records a pending
 * position, and PickCoinAsync then uses it.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Trays;

namespace AncientDesk.App.ViewModels;

public partial class TraysViewModel : ViewModelBase
{
    private readonly ITrayService _trays;
    private readonly NavigationService _navigation;
    private readonly DialogService _dialog;
    private readonly NotificationService _notifications;
    private readonly IServiceProvider _sp;
    /// <summary>
    /// Null means no tray is selected, and the tray commands return early.
    /// </summary>
    private Guid? _selectedTrayId;
    /// <summary>
    /// Rows and columns of the selected tray give the slot count; a pending position of -1 means no
    /// empty slot is waiting for a coin.
    /// </summary>
    private int _selectedRows, _selectedCols, _pendingPosition = -1;

    public bool IsFull { get; }
    public bool IsDemo => !IsFull;

[ObservableProperty] private bool _hasTrays;
    [RelayCommand]
    private void ActivateLicense() => _navigation.Navigate(_sp.GetRequiredService<SettingsViewModel>());
    [ObservableProperty] private bool _hasSelection;
    [ObservableProperty] private string _selectedTrayName = "";
    [ObservableProperty] private string _editTrayName = "";
    [ObservableProperty] private string _editTrayLocation = "";
    [ObservableProperty] private int _gridColumns = 5;
    [ObservableProperty] private bool _showPicker;
    [ObservableProperty] private string _newTrayName = "";
    [ObservableProperty] private string _newTrayRows = "5";
    [ObservableProperty] private string _newTrayColumns = "5";
    [ObservableProperty] private string _newTrayLocation = "";
    [ObservableProperty] private bool _zoomVisible;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasZoomImage))] private string? _zoomImagePath;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasZoomBack))] private string? _zoomBackImagePath;
    public bool HasZoomImage => !string.IsNullOrWhiteSpace(ZoomImagePath);
    public bool HasZoomBack => !string.IsNullOrWhiteSpace(ZoomBackImagePath);
    [ObservableProperty] private string _zoomLabel = "";

    public ObservableCollection<TrayItem> Trays { get; } = new();
    public ObservableCollection<TraySlot> Slots { get; } = new();
    public ObservableCollection<CoinChip> Unassigned { get; } = new();

    public TraysViewModel(ITrayService trays, NavigationService navigation, DialogService dialog,
        NotificationService notifications, ILicenseEngine license, IServiceProvider sp)
    {
        _trays = trays;
        _navigation = navigation;
        _dialog = dialog;
        _notifications = notifications;
        _sp = sp;
        // The license state is read once here, so a later unlock does not change IsFull on this
        // instance.
        IsFull = license.State.IsUnlocked;
        // The constructor starts the load without awaiting it, and only when the license is
        // unlocked.
        if (IsFull) _ = LoadTraysAsync();
    }

    private async Task LoadTraysAsync()
    {
        var all = await _trays.GetAllAsync();
        Trays.Clear();
        foreach (var t in all)
            Trays.Add(new TrayItem(t.Id, t.Name, t.PhysicalLocation,
                L.F("TrTraySummary", t.Rows, t.Columns, t.Coins.Count), t.Rows, t.Columns));
        HasTrays = Trays.Count > 0;
    }

    [RelayCommand]
    private async Task CreateTray()
    {
        // Input that is not a number falls back to 5, so "abc" rows gives a tray of 5 rows.
        int rows = int.TryParse(NewTrayRows, out int parsedRows) ? parsedRows : 5;
        int cols = int.TryParse(NewTrayColumns, out int parsedCols) ? parsedCols : 5;
        var name = string.IsNullOrWhiteSpace(NewTrayName) ? L.T("TrDefaultName") : NewTrayName;
        var id = await _trays.CreateAsync(name, rows, cols, NullIfEmpty(NewTrayLocation));
        NewTrayName = NewTrayLocation = "";
        await LoadTraysAsync();
        // Finds the new tray by the id returned from CreateAsync and selects it; if it is not in
        // the list, the current selection stays.
        var created = Trays.FirstOrDefault(t => t.Id == id);
        if (created is not null) await SelectTrayAsync(created);
    }

    public async Task SelectTrayAsync(TrayItem tray)
    {
        _selectedTrayId = tray.Id;
        _selectedRows = tray.Rows;
        _selectedCols = tray.Columns;
        // Set to the tray's column count so the flat Slots list can be laid out row by row.
        GridColumns = tray.Columns;
        SelectedTrayName = tray.Name;
        EditTrayName = tray.Name;
        EditTrayLocation = tray.Location ?? "";
        HasSelection = true;
        ShowPicker = false;
        await RefreshSlotsAsync();
    }

    [RelayCommand]
    private async Task RenameTray()
    {
        if (_selectedTrayId is not { } id) return;
        if (string.IsNullOrWhiteSpace(EditTrayName)) { _notifications.Notify(L.T("TrNameEmpty")); return; }
        await _trays.RenameAsync(id, EditTrayName, NullIfEmpty(EditTrayLocation));
        // The shown name is trimmed here, while RenameAsync gets EditTrayName as typed.
        SelectedTrayName = EditTrayName.Trim();
        await LoadTraysAsync();
        _notifications.Notify(L.T("TrRenamed"));
    }

    [RelayCommand]
    private async Task DeleteTray()
    {
        if (_selectedTrayId is not { } id) return;
        var ok = await _dialog.ConfirmAsync(L.T("TrDeleteTitle"), L.F("TrDeleteConfirm", SelectedTrayName));
        if (!ok) return;
        await _trays.DeleteAsync(id);
        // The id is cleared before reloading so slot and rename commands no longer act on the
        // deleted tray.
        _selectedTrayId = null;
        HasSelection = false;
        Slots.Clear();
        await LoadTraysAsync();
        _notifications.Notify(L.T("TrDeleted"));
    }

    private async Task RefreshSlotsAsync()
    {
        if (_selectedTrayId is not { } id) return;
        // Coins with no position are dropped; ToDictionary throws if two coins report the same
        // position.
        var coins = (await _trays.GetTrayCoinsAsync(id))
            .Where(c => c.TrayPosition.HasValue)
            .ToDictionary(c => c.TrayPosition!.Value, c => c);

        Slots.Clear();
        // Positions run 0 to rows*cols-1 in row order: a 3x4 tray has 12 slots, and position 5 is
        // row 1, column 1. A coin whose position is outside that range gets no slot.
        for (int i = 0; i < _selectedRows * _selectedCols; i++)
        {
            if (coins.TryGetValue(i, out var c))
                Slots.Add(new TraySlot(i, c.Id, FrontImage(c), BackImage(c), Label(c), false));
            else
                Slots.Add(new TraySlot(i, null, null, null, "", true));
        }

        var free = await _trays.GetUnassignedAsync();
        Unassigned.Clear();
        foreach (var c in free)
            Unassigned.Add(new CoinChip(c.Id, Label(c), FrontImage(c)));
    }

    /// <summary>Click on a slot: empty => open coin picker; with coin => zoom.</summary>
    public void SlotClicked(TraySlot slot)
    {
        if (_selectedTrayId is null) return;
        if (slot.IsEmpty)
        {
            _pendingPosition = slot.Position;
            // The pending position is stored either way, but the picker opens only when unassigned
            // coins exist.
            ShowPicker = Unassigned.Count > 0;
        }
        else
        {
            ZoomImagePath = slot.ImagePath;
            ZoomBackImagePath = slot.BackImagePath;
            ZoomLabel = slot.Label;
            ZoomVisible = true;
        }
    }

    public async Task RemoveFromTrayAsync(TraySlot slot)
    {
        if (slot.CoinId is not { } coinId) return;
        await _trays.UnassignAsync(coinId);
        await RefreshSlotsAsync();
        // Reloading the trays updates the coin count shown in the tray summary.
        await LoadTraysAsync();
    }

    [RelayCommand]
    private void CloseZoom() => ZoomVisible = false;

    public async Task PickCoinAsync(CoinChip chip)
    {
        if (_selectedTrayId is not { } id || _pendingPosition < 0) return;
        await _trays.AssignAsync(chip.Id, id, _pendingPosition);
        // The position is reset, so each further pick needs another click on an empty slot.
        _pendingPosition = -1;
        ShowPicker = false;
        await RefreshSlotsAsync();
        await LoadTraysAsync();
    }

    [RelayCommand]
    private void CancelPick() => ShowPicker = false;

    private static string Label(CollectionCoin c) =>
        CatalogTerms.Authority(c.Authority ?? c.CoinType?.Authority) ?? c.InventoryNumber;

    private static string? FrontImage(CollectionCoin c) =>
        c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Obverse)?.LocalPath
        ?? c.Images.FirstOrDefault(i => i.IsUserOwned)?.LocalPath
        ?? c.CoinType?.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)?.LocalPath
        ?? c.CoinType?.Images.FirstOrDefault()?.LocalPath;

    private static string? BackImage(CollectionCoin c) =>
        c.Images.FirstOrDefault(i => i.IsUserOwned && i.Side == ImageSide.Reverse)?.LocalPath
        ?? c.CoinType?.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse)?.LocalPath;

    /// <summary>
    /// Blank or whitespace input becomes null; anything else is stored trimmed.
    /// </summary>
    private static string? NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
