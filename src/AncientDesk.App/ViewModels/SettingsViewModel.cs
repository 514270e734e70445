/*
 * Backs a settings screen that keeps AI provider choices in the settings store, mirrors the
 * license engine's state into display strings, and offers commands for update checks, license
 * actions, purchase, theme, and backup. The constructor loads the stored AI fields and takes a
 * first license snapshot. Each license command awaits the engine, shows its message, then calls
 * RefreshLicense so the displayed text follows the engine. CheckUpdateAsync stores the found
 * manifest in a field that DownloadUpdateAsync reads, so a download can only start after a check
 * has found a newer version.
 */
using AncientDesk.App.Services;
using AncientDesk.Core.Backup;
using AncientDesk.Core.Settings;
using Avalonia;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;
using AncientDesk.Core.Update;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace AncientDesk.App.ViewModels;

public partial class SettingsViewModel : ViewModelBase
{
    private readonly IBackupService _backup;
    private readonly NotificationService _notifications;
    private readonly ISettingsStore _settingsStore;
    private readonly ILicenseEngine _license;
    private readonly ProductConfig _product;
    private readonly LanguageService _language;

    /// <summary>Checks the version manifest and, when a newer version exists, offers the download + install flow.</summary>
    private readonly IUpdateService _update;
    private readonly AppUpdatePrompt _updatePrompt;
    /// <summary>
    /// Holds the manifest from the most recent check that reported an update, and is null
    /// otherwise.
    /// </summary>
    private UpdateManifest? _availableUpdate;
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private bool _isCheckingUpdate;

    [ObservableProperty] private bool _isFull;
    [ObservableProperty] private int _aiProviderIndex;
    private readonly TickerService _ticker;
    [ObservableProperty] private bool _showTicker;
    /// <summary>
    /// The selected index is used both to index this array and as a cast to VisionProvider, so the
    /// entry order must match that enum's values. The array is rebuilt on every read, so it uses
    /// the current language.
    /// </summary>
    public string[] AiProviders => [L.T("SettingsAiProviderNone"), L.T("SettingsAiProviderClaude"), L.T("SettingsAiProviderOpenAi")];

    public string AppVersion { get; } = AncientDesk.Core.AppInfo.Version;
    [ObservableProperty] private string _backupStatus = "";
    [ObservableProperty] private string _updateStatus = "";
    [ObservableProperty] private bool _isDemo = true;
    [ObservableProperty] private string _licenseModeText = "";
    [ObservableProperty] private string _licenseDetailText = "";
    [ObservableProperty] private string _devicesText = "";
    [ObservableProperty] private string _lastValidationText = "";
    [ObservableProperty] private string _activationEmail = "";
    [ObservableProperty] private string _activationKey = "";
    [ObservableProperty] private string _licenseStatus = "";
    [ObservableProperty] private string _anthropicApiKey = "";
    [ObservableProperty] private string _openAiApiKey = "";
    [ObservableProperty] private string _claudeModel = "claude-haiku-4-5";
    [ObservableProperty] private string _openAiModel = "gpt-4o";
    [ObservableProperty] private string _aiStatus = "";

    public ObservableCollection<SourceInfo> Sources { get; } = new()
    {
        new("OCRE — Online Coins of the Roman Empire", "Open Database License (ODbL)", "https://numismatics.org/ocre/"),
        new("CRRO — Coinage of the Roman Republic Online", "Open Database License (ODbL)", "https://numismatics.org/crro/"),
        new("Nomisma.org", "CC BY 4.0", "https://nomisma.org/"),
        new("BnF — Catalogue général", "Licence Ouverte de l'État", "https://catalogue.bnf.fr/"),
        new("Digital Muret — INHA", "CC BY 4.0", "https://digitalmuret.inha.fr/"),
        new("The Metropolitan Museum of Art — Open Access", "CC0", "https://www.metmuseum.org/"),
        new("Wikimedia Commons", L.T("SettingsLicensePerFile"), "https://commons.wikimedia.org/"),
    };

    public SettingsViewModel(IBackupService backup, NotificationService notifications, ISettingsStore settingsStore,
                             ILicenseEngine license, IProductConfigProvider product, LanguageService language,
                             TickerService ticker, IUpdateService update, AppUpdatePrompt updatePrompt)
    {
        _update = update;
        _updatePrompt = updatePrompt;
        _ticker = ticker;
        // Assigns the backing field rather than the property, so OnShowTickerChanged does not run
        // and write the value back to the ticker during construction.
        _showTicker = ticker.Visible;
        _backup = backup;
        _notifications = notifications;
        _settingsStore = settingsStore;
        _license = license;
        _product = product.Get();
        _language = language;

        // Missing API keys become empty strings for the text boxes. Blank model names fall back to
        // the same defaults that SaveAiSettings writes.
        var s = _settingsStore.Load();
        AiProviderIndex = (int)s.VisionProvider;
        AnthropicApiKey = s.AnthropicApiKey ?? "";
        OpenAiApiKey = s.OpenAiApiKey ?? "";
        ClaudeModel = string.IsNullOrWhiteSpace(s.ClaudeModel) ? "claude-haiku-4-5" : s.ClaudeModel;
        OpenAiModel = string.IsNullOrWhiteSpace(s.OpenAiModel) ? "gpt-4o" : s.OpenAiModel;
        RefreshLicense();
    }

    partial void OnShowTickerChanged(bool value) => _ticker.Visible = value;

    [RelayCommand]
    private async Task CheckUpdateAsync()
    {
        // Ignores repeated clicks while a check is still in progress.
        if (IsCheckingUpdate) return;
        IsCheckingUpdate = true;
        UpdateStatus = L.T("UpdateChecking");
        try
        {
            var result = await _update.CheckForUpdateAsync();
            // A null result or a result with no update clears the manifest, which also turns off
            // IsUpdateAvailable.
            _availableUpdate = result?.IsUpdateAvailable == true ? result.Manifest : null;
            IsUpdateAvailable = _availableUpdate is not null;
            // Cases are tried in order: a "network" error, then any other error, then an available
            // update. A null result matches none of the property patterns and reads as up to date.
            UpdateStatus = result switch
            {
                { Error: "network" } => L.T("UpdateUnavailable"),
                { Error: { } err }   => L.F("UpdateFailed", err),
                { IsUpdateAvailable: true, Manifest: { } m } => L.F("UpdateAvailable", m.Version),
                _ => L.T("UpdateUpToDate"),
            };
        }
        finally
        {
            // Runs even if the check throws, so the checking flag cannot stay set.
            IsCheckingUpdate = false;
        }
    }

    [RelayCommand]
    private async Task DownloadUpdateAsync()
    {
        if (_availableUpdate is null) return;
        await _updatePrompt.ShowAsync(_availableUpdate);
    }

    private void RefreshLicense()
    {
        var s = _license.State;
        // These flags come from different state fields, so a state can be unlocked while its mode
        // is not Full.
        IsFull = s.IsUnlocked;
        IsDemo = s.Mode != LicenseMode.Full;

        LicenseModeText = s.Mode switch
        {
            LicenseMode.Trial => L.F("SettingsLicenseTrial", s.TrialDaysLeft(DateTime.UtcNow) ?? 0),
            LicenseMode.Full => L.T("SettingsLicenseFull"),
            _ => L.T("SettingsLicenseLocked"),
        };
        // Outside a trial, blank parts are dropped before joining, so a type "Pro" with an empty
        // email shows just "Pro".
        LicenseDetailText = s.Mode == LicenseMode.Trial
            ? L.T("SettingsTrialDetail")
            : string.Join(" · ", new[] { s.LicenseType, s.Email }.Where(x => !string.IsNullOrWhiteSpace(x)));
        // Shows active and maximum devices, for example "2/3", and only when the license is
        // unlocked.
        DevicesText = IsFull
            ? $"{L.T("SettingsDevices")} {s.ActiveDevices}/{s.MaxDevices}"
            : "";
        // Converts the timestamp to local time and formats it day first.
        LastValidationText = s.LastValidationAt is { } t
            ? L.T("SettingsLastCheck") + " " + t.ToLocalTime().ToString("dd/MM/yyyy HH:mm")
            : "";

        // LicenseStatus is replaced only when the engine has a notice, so otherwise the last
        // command's message stays visible.
        if (!string.IsNullOrWhiteSpace(s.Notice))
            LicenseStatus = s.Notice!;
    }

    [RelayCommand]
    private void BuyLicense()
    {
        var url = _product.PurchaseUrl;
        // With no purchase URL configured, a notification is shown instead.
        if (string.IsNullOrWhiteSpace(url))
        {
            _notifications.Notify(L.T("SettingsPurchaseSoon"));
            return;
        }
        // Opens the URL through the shell; if that fails, the URL itself is shown in a
        // notification.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch { _notifications.Notify(url); }
    }

    [RelayCommand]
    private async Task Activate()
    {
        LicenseStatus = L.T("SettingsActivating");
        // The status line is replaced by the engine's message whether activation succeeds or
        // fails.
        var result = await _license.ActivateAsync(ActivationEmail, ActivationKey);
        LicenseStatus = result.Message;
        if (result.Success)
        {
            // The key is cleared only after success, so a failed attempt can be corrected and
            // retried.
            ActivationKey = "";
            _notifications.Notify("✓ " + L.T("SettingsActivate"));
        }
        RefreshLicense();
    }

    [RelayCommand]
    private async Task ValidateLicense()
    {
        LicenseStatus = L.T("SettingsChecking");
        var result = await _license.ValidateAsync();
        LicenseStatus = result.Message;
        RefreshLicense();
    }

    [RelayCommand]
    private async Task DeactivateDevice()
    {
        var result = await _license.DeactivateDeviceAsync();
        LicenseStatus = result.Message;
        // This notification appears regardless of whether deactivation succeeded.
        _notifications.Notify(L.T("SettingsDeactivateDevice"));
        RefreshLicense();
    }

    [RelayCommand]
    private void SaveAiSettings()
    {
        // Reloads the stored settings and changes only the AI fields, so other stored values are
        // kept.
        var s = _settingsStore.Load();
        s.VisionProvider = (VisionProvider)AiProviderIndex;
        // Blank keys are saved as null and other keys are trimmed, while blank model names fall
        // back to the defaults.
        s.AnthropicApiKey = string.IsNullOrWhiteSpace(AnthropicApiKey) ? null : AnthropicApiKey.Trim();
        s.OpenAiApiKey = string.IsNullOrWhiteSpace(OpenAiApiKey) ? null : OpenAiApiKey.Trim();
        s.ClaudeModel = string.IsNullOrWhiteSpace(ClaudeModel) ? "claude-haiku-4-5" : ClaudeModel.Trim();
        s.OpenAiModel = string.IsNullOrWhiteSpace(OpenAiModel) ? "gpt-4o" : OpenAiModel.Trim();
        _settingsStore.Save(s);

        // Index 0 is the "none" entry; any other index names the chosen provider in the status
        // message.
        AiStatus = AiProviderIndex == 0
            ? L.T("SettingsAiDisabled")
            : L.T("SettingsAiSaved") + " — " + AiProviders[AiProviderIndex] + ".";
        _notifications.Notify("✓ " + L.T("SettingsAiSave"));
    }

    [RelayCommand]
    private void ToggleTheme()
    {
        var app = Avalonia.Application.Current;
        if (app is null) return;
        // Decides from the theme actually shown, so a switch works even when the requested variant
        // still follows the system.
        app.RequestedThemeVariant = app.ActualThemeVariant == ThemeVariant.Dark
            ? ThemeVariant.Light
            : ThemeVariant.Dark;
    }

    [RelayCommand]
    private async Task Backup()
    {
        BackupStatus = L.T("SettingsBackupInProgress");
        var path = await _backup.CreateBackupAsync();
        // Shows only the file name from the path the backup service returns.
        BackupStatus = L.T("SettingsLastBackup") + " " + Path.GetFileName(path);
        _notifications.Notify("✓ " + L.T("SettingsBackupNow"));
    }
}
