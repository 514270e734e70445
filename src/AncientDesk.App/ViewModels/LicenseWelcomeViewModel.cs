/*
 * Backs the welcome and license dialog, which collects an email and key for activation and an
 * email for a trial request, and offers revalidation, purchase and quit. Each async command sets
 * IsBusy, awaits the license engine, then copies the result message and a failed flag into its own
 * status pair. A second call while IsBusy is true returns at once. The Unlocked event is raised
 * only when a call succeeds and the engine state then reports unlocked.
 */
using System;
using System.Threading.Tasks;
using AncientDesk.App.Services;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeskSuite.Localization;

namespace AncientDesk.App.ViewModels;

/// <summary>
/// Begrüßung/Lizenz: Anfordern einer Testlizenz und Schlüssel-Aktivierung. Sie deckt alle Lizenz-Wege ab:
/// Erstnutzung, Testphase, Live-Prüfung, Abgelaufen.
/// </summary>
public partial class LicenseWelcomeViewModel : ViewModelBase
{
    private readonly ILicenseEngine _license;
    private readonly ProductConfig _product;

    [ObservableProperty] private string _email = "";
    [ObservableProperty] private string _licenseKey = "";
    [ObservableProperty] private string _status = "";
    [ObservableProperty] private bool _statusFailed;

    [ObservableProperty] private string _trialEmail = "";
    [ObservableProperty] private string _trialMessage = "";
    [ObservableProperty] private bool _trialFailed;
    [ObservableProperty] private bool _isBusy;

    /// <summary>Hinweis zum Lizenzstand (Testphase, abgelaufen, Lizenztyp).</summary>
    [ObservableProperty] private string _banner = "";
    [ObservableProperty] private bool _hasBanner;

    /// <summary>Erneute Prüfung ist möglich (nicht abgelaufen, Hinweis und Lizenztyp vorhanden).</summary>
    [ObservableProperty] private bool _canRevalidate;

    public string TrialTitle => L.F("LicTrialTitle", _product.TrialDays);
    /// <summary>
    /// Price is formatted with two decimals in the current UI culture, e.g. 29.9 becomes 29,90
    /// under a German culture.
    /// </summary>
    public string BuyLabel => L.F("LicBuyButton",
        _product.Price.ToString("0.00", Localizer.Current.Culture));
    public string BuyCaption => L.F("LicBuyCaption", _product.MaxDevices);

    /// <summary>Das Tor ist offen (Aktivierung oder erneute Prüfung erfolgreich).</summary>
    public event Action? Unlocked;

    /// <summary>Das Dialogfenster soll geschlossen werden (Beenden gewählt).</summary>
    public event Action? CloseRequested;

    public LicenseWelcomeViewModel(ILicenseEngine license, IProductConfigProvider product)
    {
        _license = license;
        _product = product.Get();
        // Both email fields start from the email stored in the license state, or empty when none
        // is stored.
        Email = license.State.Email ?? "";
        TrialEmail = license.State.Email ?? "";
        RefreshBanner();
    }

    private void RefreshBanner()
    {
        var st = _license.State;
        // An expired trial overrides any notice; e.g. TrialExpired with a notice set shows the
        // expired text and leaves CanRevalidate false.
        Banner = st.TrialExpired ? L.T("LicTrialExpired") : (st.Notice ?? "");
        HasBanner = Banner.Length > 0;
        CanRevalidate = !st.TrialExpired && st.Notice is not null && st.LicenseType is not null;
    }

    [RelayCommand]
    private async Task Activate()
    {
        if (IsBusy) return;
        IsBusy = true;
        Status = L.T("LicActivating");
        StatusFailed = false;
        var result = await _license.ActivateAsync(Email, LicenseKey);
        IsBusy = false;
        Status = result.Message;
        StatusFailed = !result.Success;
        // A successful activation that leaves the state locked only shows the message and does not
        // raise Unlocked.
        if (result.Success && _license.State.IsUnlocked) Unlocked?.Invoke();
    }

    [RelayCommand]
    private async Task RequestTrial()
    {
        if (IsBusy) return;
        IsBusy = true;
        TrialMessage = L.T("LicTrialSending");
        TrialFailed = false;
        var result = await _license.RequestTrialAsync(TrialEmail);
        IsBusy = false;
        TrialMessage = result.Message;
        TrialFailed = !result.Success;
        // The trial email is copied into the activation email only if that field is still blank,
        // so an address the user already typed is kept.
        if (result.Success && string.IsNullOrWhiteSpace(Email)) Email = TrialEmail;
    }

    [RelayCommand]
    private async Task Revalidate()
    {
        if (IsBusy) return;
        IsBusy = true;
        var result = await _license.ValidateAsync();
        IsBusy = false;
        // The banner is rebuilt whatever the result, so it matches the license state after
        // validation.
        RefreshBanner();
        if (result.Success && _license.State.IsUnlocked) Unlocked?.Invoke();
        else
        {
            // Any other outcome, including success without unlock, is shown as a failure.
            Status = result.Message;
            StatusFailed = true;
        }
    }

    [RelayCommand]
    private void Buy()
    {
        if (string.IsNullOrWhiteSpace(_product.PurchaseUrl)) return;
        try
        {
            // UseShellExecute lets the operating system open the URL with its default handler
            // instead of treating it as a program path.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(_product.PurchaseUrl)
            {
                UseShellExecute = true
            });
        }
        catch
        {
            // kein Standard-Browser o.Ä. – der Nutzer kann die Seite manuell öffnen
        }
    }

    [RelayCommand]
    private void Quit() => CloseRequested?.Invoke();
}
