using AncientDesk.Core.Licensing;
using DeskSuite.Localization;

namespace AncientDesk.Infrastructure.Licensing;

/// <summary>
/// Works out the licence state from the stored token (locked unless a token verifies) and runs the
/// server operations; every outcome is a LicenseResult with a translated message, never an exception.
/// </summary>
public class LicenseEngine : ILicenseEngine
{
    private readonly ILicenseStore _store;
    private readonly ILicenseTokenVerifier _verifier;
    private readonly ILicenseServerClient _server;
    private readonly IDeviceFingerprintService _device;
    private readonly TimeProvider _time;

    public LicenseEngine(ILicenseStore store, ILicenseTokenVerifier verifier, ILicenseServerClient server,
        IDeviceFingerprintService device, TimeProvider time)
    {
        _store = store; _verifier = verifier; _server = server; _device = device; _time = time;
    }

    public LicenseState State { get; private set; } = LicenseState.Locked;
    public LicenseMode Mode => State.Mode;
    public event EventHandler? StateChanged;

    private static Localizer L => Localizer.Current;
    private DateTime Now => _time.GetUtcNow().UtcDateTime;

    /// <summary>
    /// Called synchronously on the UI thread at start-up, so it awaits nothing and throws nothing:
    /// the stored token is checked offline here, and online revalidation is left to ValidateAsync.
    /// </summary>
    public Task InitializeAsync(CancellationToken ct = default)
    {
        try { Refresh(); }
        catch (Exception) { State = LicenseState.Locked; }
        return Task.CompletedTask;
    }

    public void Refresh()
    {
        var next = Compute(_store.Load());
        if (next == State) return;
        State = next;
        StateChanged?.Invoke(this, EventArgs.Empty);
    }

    private LicenseState Compute(StoredLicense stored)
    {
        if (string.IsNullOrWhiteSpace(stored.RawToken)) return LicenseState.Locked;
        // The claims are read even from a token that does not verify, so the licence window can
        // pre-fill the e-mail; they never unlock anything by themselves.
        LicenseToken? claims = null;
        try { claims = _verifier.Peek(stored.RawToken); } catch (Exception) { /* unreadable token */ }
        var mode = LicenseMode.Locked;
        var expired = false;
        try
        {
            claims = _verifier.Verify(stored.RawToken);
            mode = claims.IsTrial ? LicenseMode.Trial : LicenseMode.Full;
        }
        catch (LicenseRejectedException ex) when (ex.Code == "license_expired" && claims?.IsTrial == true)
        {
            // A genuine trial past its end stays a trial, marked expired, so the window says why.
            mode = LicenseMode.Trial;
            expired = true;
        }
        catch (Exception) { /* does not verify: locked */ }
        return new LicenseState
        {
            Mode = mode, TrialExpired = expired, ExpiresAt = claims?.ExpiresAt, Email = claims?.Email,
            LicenseType = claims?.LicenseType, Notice = stored.Notice, ActiveDevices = stored.ActiveDevices,
            MaxDevices = stored.MaxDevices, LastValidationAt = stored.LastValidationAt,
        };
    }

    public async Task<LicenseResult> ActivateAsync(string email, string key, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(key))
            return LicenseResult.Fail(L["LicEnterCredentials"]);
        ServerActivation? activation = null;
        var error = await TryServerAsync(async () =>
        {
            activation = await _server.ActivateAsync(email.Trim(), key.Trim(), _device.Fingerprint(), ct);
            // The server's token is kept only if it verifies against the product key.
            _verifier.Verify(activation.Token);
        });
        if (error is not null) return LicenseResult.Fail(error);
        _store.Save(new StoredLicense(activation!.Token, activation.ActiveDevices, activation.MaxDevices, Now));
        Refresh();
        return LicenseResult.Ok(StateMessage());
    }

    public async Task<LicenseResult> RequestTrialAsync(string email, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(email)) return LicenseResult.Fail(L["LicMsgInvalidEmail"]);
        // The server e-mails a trial key, which the user then activates like any key.
        var error = await TryServerAsync(() => _server.RequestTrialAsync(email.Trim(), ct));
        return error is null ? LicenseResult.Ok(L["LicTrialHint"]) : LicenseResult.Fail(error);
    }

    public async Task<LicenseResult> ValidateAsync(CancellationToken ct = default)
    {
        var stored = _store.Load();
        if (string.IsNullOrWhiteSpace(stored.RawToken)) return LicenseResult.Fail(L["LicMsgInactive"]);
        string message;
        try
        {
            var answer = await _server.ValidateAsync(stored.RawToken, ct);
            if (answer.Valid)
            {
                _store.Save(stored with
                {
                    ActiveDevices = answer.ActiveDevices, MaxDevices = answer.MaxDevices,
                    LastValidationAt = Now, Notice = answer.Notice,
                });
                Refresh();
                return LicenseResult.Ok(answer.Notice ?? StateMessage());
            }
            message = answer.Notice ?? L["LicMsgInactive"];
        }
        catch (LicenseRejectedException ex) { message = ex.Message; }
        catch (LicenseServerUnavailableException ex)
        {
            // Offline: the locally verified state stays as it is.
            return LicenseResult.Fail(ex.Message);
        }
        // The server no longer accepts this licence: it is removed, which locks the app.
        _store.Clear();
        Refresh();
        return LicenseResult.Fail(message);
    }

    public async Task<LicenseResult> DeactivateDeviceAsync(CancellationToken ct = default)
    {
        var raw = _store.Load().RawToken;
        var error = string.IsNullOrWhiteSpace(raw) ? null : await TryServerAsync(() => _server.DeactivateAsync(raw, ct));
        // The licence leaves this device whatever the server answered.
        _store.Clear();
        Refresh();
        return error is null ? LicenseResult.Ok(StateMessage()) : LicenseResult.Fail(error);
    }

    /// <summary>Runs a server call; null on success, else the translated message.</summary>
    private static async Task<string?> TryServerAsync(Func<Task> call)
    {
        try
        {
            await call();
            return null;
        }
        catch (Exception ex) when (ex is LicenseRejectedException or LicenseServerUnavailableException)
        {
            return ex.Message;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // E.g. a success answer that is not the expected JSON.
            return L["LicErrRejected"];
        }
    }

    private string StateMessage() => State.Mode switch
    {
        LicenseMode.Full => L["SettingsLicenseFull"],
        LicenseMode.Trial => L.Format("SettingsLicenseTrial", State.TrialDaysLeft(Now) ?? 0),
        _ => L["SettingsLicenseLocked"],
    };
}
