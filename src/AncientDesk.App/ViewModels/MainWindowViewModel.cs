using AncientDesk.App.Services;
using AncientDesk.Core;
using AncientDesk.Core.Backup;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Dashboard;
using AncientDesk.Core.Licensing;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.ViewModels;

/// <summary>The licence as the sidebar's trial card shows it.</summary>
public record LicenseAccess(bool IsTrial, string AccessMessage);

/// <summary>
/// The main window: search, language, theme and settings in the top bar; the ticker band; the sidebar with
/// the pages, the collection's count per culture, the trial card and the backup; the current page; and the
/// bottom notice where NotificationService messages appear.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    /// <summary>The dashboard first, then the pages whose Nav* label keys exist.</summary>
    private static readonly (string Key, string LabelKey, Type Page)[] Pages =
    [
        ("Dashboard", "NavDashboard", typeof(DashboardViewModel)),
        ("Catalogue", "NavCatalogue", typeof(CatalogueViewModel)),
        ("Collection", "NavCollection", typeof(CollectionViewModel)),
        ("Wishlist", "NavWishlist", typeof(WishlistViewModel)),
        ("Trays", "NavTrays", typeof(TraysViewModel)),
        ("Exchanges", "NavExchanges", typeof(ExchangesViewModel)),
        ("Identify", "NavIdentify", typeof(IdentifyViewModel)),
        ("Stats", "NavStats", typeof(StatisticsViewModel)),
        ("ImportExport", "NavImportExport", typeof(ImportExportViewModel)),
    ];

    private readonly IServiceProvider _sp;
    private readonly NavigationService _navigation;
    private readonly NotificationService _notifications;
    private readonly TickerService _ticker;
    private readonly LanguageService _language;
    private readonly ILicenseEngine _license;
    private readonly IBackupService _backup;
    private readonly DispatcherTimer _noticeTimer = new() { Interval = TimeSpan.FromSeconds(4) };
    private TickerInsights? _insights;
    private bool _syncingNav;

    [ObservableProperty] private string _searchText = "";
    [ObservableProperty] private IReadOnlyList<string> _suggestions = [];
    [ObservableProperty] private bool _isTickerVisible;
    [ObservableProperty] private IReadOnlyList<string> _tickerItems = [];
    [ObservableProperty] private LicenseAccess _access = new(false, "");
    [ObservableProperty] private string _lastBackupText = "";
    [ObservableProperty] private IReadOnlyList<CultureCount> _cultures = [];
    [ObservableProperty] private bool _hasCultures;
    [ObservableProperty] private NavItem? _selectedNav;
    [ObservableProperty] private ViewModelBase? _currentPage;
    [ObservableProperty] private bool _isNoticeVisible;
    [ObservableProperty] private string _notice = "";

    public IReadOnlyList<NavItem> NavItems { get; } = Pages.Select(p => new NavItem(p.Key, p.LabelKey, "IconNav" + p.Key)).ToList();

    public IReadOnlyList<LanguageInfo> Languages => _language.Available;

    public LanguageInfo? CurrentLanguage
    {
        get => Languages.FirstOrDefault(l => l.Code == _language.Current);
        set { if (value is not null) _language.Set(value.Code); }
    }

    public MainWindowViewModel(IServiceProvider sp, NavigationService navigation, NotificationService notifications,
        TickerService ticker, LanguageService language, ILicenseEngine license, IBackupService backup)
    {
        _sp = sp;
        _navigation = navigation;
        _notifications = notifications;
        _ticker = ticker;
        _language = language;
        _license = license;
        _backup = backup;
        _noticeTimer.Tick += (_, _) => { _noticeTimer.Stop(); IsNoticeVisible = false; };

        navigation.Navigated += OnNavigated;
        notifications.Notified += ShowNotice;
        ticker.VisibleChanged += () => IsTickerVisible = ticker.Visible;
        language.Changed += OnLanguageChanged;
        // The engine may report from a worker thread.
        license.StateChanged += (_, _) => Dispatcher.UIThread.Post(OnLicenseChanged);

        IsTickerVisible = ticker.Visible;
        OnLicenseChanged();
        RefreshLastBackup();
        SelectedNav = NavItems[0];
        _ = LoadSuggestionsAsync();
    }

    private Type PageOf(NavItem item) => Pages.First(p => p.Key == item.Key).Page;

    partial void OnSelectedNavChanged(NavItem? value)
    {
        if (!_syncingNav && value is not null)
            _navigation.Navigate((ViewModelBase)_sp.GetRequiredService(PageOf(value)));
    }

    private void OnNavigated(ViewModelBase page)
    {
        CurrentPage = page;
        // The sidebar follows pages opened from elsewhere (a search, a quick action) without navigating again.
        _syncingNav = true;
        SelectedNav = NavItems.FirstOrDefault(n => PageOf(n) == page.GetType());
        _syncingNav = false;
        // A page may have changed the collection: the counts and the ticker are read again.
        _ = LoadInsightsAsync();
    }

    /// <summary>Opens the catalogue on the search text.</summary>
    [RelayCommand]
    private void Search()
    {
        var catalogue = _sp.GetRequiredService<CatalogueViewModel>();
        if (!string.IsNullOrWhiteSpace(SearchText)) catalogue.Query = SearchText.Trim();
        _navigation.Navigate(catalogue);
    }

    private async Task LoadSuggestionsAsync() =>
        Suggestions = await _sp.GetRequiredService<ICatalogueService>().GetSearchSuggestionsAsync();

    private async Task LoadInsightsAsync()
    {
        _insights = await _sp.GetRequiredService<ITickerInsightsService>().GetAsync();
        ShowInsights();
    }

    private void ShowInsights()
    {
        if (_insights is not { } i) return;
        Cultures = i.Cultures.Select(c => new CultureCount(CatalogTerms.Culture(c.Culture), c.OwnedTypes)).ToList();
        HasCultures = Cultures.Count > 0;
        var items = new List<string> { L.F("CatTypesInCatalogueTotal", i.CatalogueTypes) };
        items.AddRange(i.Cultures.Select(c => $"{CatalogTerms.Culture(c.Culture)} {c.OwnedTypes}/{c.CatalogueTypes}"));
        if (i.MostRepresented is { } a)
            items.Add($"{CatalogTerms.Authority(a.Authority)} {a.OwnedTypes}/{a.CatalogueTypes}");
        foreach (var (key, type) in new[] { ("TickerLatest", i.LatestAcquisition), ("TickerFeatured", i.Featured), ("TickerOldest", i.Oldest) })
            if (type is not null)
                items.Add(L.F(key, string.Join(" · ", new[] { type.AuthorityLocalized, type.DenominationLocalized,
                    CoinFormat.DateRange(type.DateFrom, type.DateTo) }.Where(s => !string.IsNullOrWhiteSpace(s)))));
        TickerItems = items;
    }

    [RelayCommand]
    private void HideTicker() => _ticker.Visible = false;

    /// <summary>Switches between the light and the dark theme, as the settings' button does.</summary>
    [RelayCommand]
    private void ToggleTheme() => _sp.GetRequiredService<SettingsViewModel>().ToggleThemeCommand.Execute(null);

    [RelayCommand]
    private void OpenSettings() => _navigation.Navigate(_sp.GetRequiredService<SettingsViewModel>());

    /// <summary>The trial card's buy button: the settings' Buy command (the purchase page).</summary>
    [RelayCommand]
    private void OpenLicenseEmail() => _sp.GetRequiredService<SettingsViewModel>().BuyLicenseCommand.Execute(null);

    [RelayCommand]
    private async Task BackupNow()
    {
        LastBackupText = L.T("DashBackupInProgress");
        var path = await _backup.CreateBackupAsync();
        RefreshLastBackup();
        _notifications.Notify(L.T("DashBackupCreated") + " " + Path.GetFileName(path));
    }

    private void RefreshLastBackup() => LastBackupText = _backup.LastBackupAt() is { } at
        ? L.T("SettingsLastBackup") + " " + at.ToLocalTime().ToString("g", Localizer.Current.Culture)
        : "";

    private void OnLicenseChanged()
    {
        RefreshAccess();
        if (!string.IsNullOrWhiteSpace(_license.State.Notice)) ShowNotice(_license.State.Notice);
    }

    private void RefreshAccess()
    {
        var s = _license.State;
        Access = s.Mode == LicenseMode.Trial
            ? new LicenseAccess(true, L.F("SettingsLicenseTrial", s.TrialDaysLeft(DateTime.UtcNow) ?? 0))
            : new LicenseAccess(false, "");
    }

    private void ShowNotice(string message)
    {
        Notice = message;
        IsNoticeVisible = true;
        _noticeTimer.Stop();
        _noticeTimer.Start();
    }

    private void OnLanguageChanged()
    {
        foreach (var item in NavItems) item.RaiseLabelChanged();
        OnPropertyChanged(nameof(CurrentLanguage));
        RefreshAccess();
        RefreshLastBackup();
        ShowInsights();
    }
}
