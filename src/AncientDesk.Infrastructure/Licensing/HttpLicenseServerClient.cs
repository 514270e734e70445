/*
 * Sends licensing requests (activate, validate, deactivate, trial) as JSON POSTs to a server whose
 * base URL comes from product configuration, and turns the JSON replies into activation and
 * validation results. Every request goes through one private post helper. It maps a missing URL,
 * network failures and unexpected status codes to an unavailable-server exception. It maps
 * 400/403/404 replies that carry an error code to a rejection exception with a localised message.
 * Missing device counts in replies fall back to one active device and the configured limit.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;
using DeskSuite.Localization;

namespace AncientDesk.Infrastructure.Licensing;

/// <summary>
/// Talks to the licensing server API. Configuration (product code,
/// max devices, server base URL) comes from the injected
/// <see cref="IProductConfigProvider"/>; outcome messages are localised via
/// <see cref="Localizer"/> since this is a presentation boundary.
/// </summary>
public class HttpLicenseServerClient : ILicenseServerClient
{
    /// <summary>
    /// One client is shared by all instances; hitting the 20-second timeout raises
    /// TaskCanceledException, which PostAsync reports as an unreachable server.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    /// <summary>
    /// Used only when reading response bodies into a JsonElement.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    private readonly IProductConfigProvider _product;

    public HttpLicenseServerClient(IProductConfigProvider product) => _product = product;

    public async Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default)
    {
        var cfg = _product.Get();
        var body = new
        {
            email,
            license_key = key,
            product_code = cfg.ProductCode,
            device_fingerprint = deviceFingerprint,
            device_name = Environment.OSVersion.ToString(),
            app_version = cfg.CurrentMajorVersion.ToString(),
        };
        // The token is required: GetProperty throws if the reply lacks it, and a JSON null becomes
        // an empty string.
        var json = await PostAsync("/activate", body, ct);
        return new ServerActivation(
            json.GetProperty("token").GetString() ?? "",
            json.TryGetProperty("active_devices", out var ad) ? ad.GetInt32() : 1,
            json.TryGetProperty("max_devices", out var md) ? md.GetInt32() : cfg.MaxDevices);
    }

    public async Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default)
    {
        var json = await PostAsync("/validate", new { token = rawToken }, ct);
        // Valid is false unless the reply has "valid" set to true, and the notice is null when
        // absent.
        return new ServerValidation(
            json.TryGetProperty("valid", out var v) && v.GetBoolean(),
            json.TryGetProperty("active_devices", out var ad) ? ad.GetInt32() : 1,
            json.TryGetProperty("max_devices", out var md) ? md.GetInt32() : _product.Get().MaxDevices,
            json.TryGetProperty("notice", out var n) ? n.GetString() : null);
    }

    /// <summary>
    /// The reply body is discarded, so only success or an exception reaches the caller.
    /// </summary>
    public Task DeactivateAsync(string rawToken, CancellationToken ct = default) =>
        PostAsync("/devices/deactivate", new { token = rawToken }, ct);

    public Task RequestTrialAsync(string email, CancellationToken ct = default) =>
        // Send the active UI language along with the trial request.
        PostAsync("/demo", new { email, product_code = _product.Get().ProductCode, lang = Localizer.Current.Language }, ct);

    private async Task<JsonElement> PostAsync(string path, object body, CancellationToken ct)
    {
        // Read on every request rather than cached in the instance.
        var baseUrl = _product.Get().LicenseServerUrl;
        if (string.IsNullOrWhiteSpace(baseUrl))
            throw new LicenseServerUnavailableException(Localizer.Current["LicErrNotConfigured"]);

        HttpResponseMessage resp;
        try
        {
            resp = await Http.PostAsJsonAsync(baseUrl.TrimEnd('/') + path, body, ct);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            throw new LicenseServerUnavailableException(Localizer.Current["LicErrUnreachable"]);
        }

        using (resp)
        {
            // A non-JSON body leaves this at default, whose ValueKind is Undefined; the rejection
            // check below rules that out by requiring an Object.
            JsonElement json = default;
            try
            {
                json = await resp.Content.ReadFromJsonAsync<JsonElement>(Json, ct);
            }
            catch (JsonException)
            {
                /* non-JSON body */
            }

            if (resp.IsSuccessStatusCode)
                return json;

            // For example, a 403 with {"error":"device_limit_reached","max_devices":3} throws a
            // rejection whose message is formatted with 3.
            if (resp.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Forbidden or HttpStatusCode.NotFound
                && json.ValueKind == JsonValueKind.Object
                && json.TryGetProperty("error", out var err) && err.GetString() is { } code)
            {
                int? max = json.TryGetProperty("max_devices", out var md) ? md.GetInt32() : null;
                throw new LicenseRejectedException(code, Translate(code, max));
            }

            // Every other failure ends here with the numeric status, including 5xx replies and 4xx
            // replies without an error string.
            throw new LicenseServerUnavailableException(Localizer.Current.Format("LicErrServerDown", (int)resp.StatusCode));
        }
    }

    /// <summary>
    /// Specific codes are matched first; any other code starting with "license_" gets the inactive
    /// message, and anything else gets a generic rejection. The device-limit text uses 2 when no
    /// maximum was supplied.
    /// </summary>
    internal static string Translate(string code, int? maxDevices = null)
    {
        var L = Localizer.Current;
        return code switch
        {
            "invalid_license" => L["LicErrInvalidLicense"],
            "email_mismatch" => L["LicErrEmailMismatch"],
            "license_expired" => L["LicErrExpired"],
            "device_limit_reached" => L.Format("LicErrDeviceLimit", maxDevices ?? 2),
            "invalid_email" => L["LicMsgInvalidEmail"],
            "unknown_product" => L["LicErrTrialUnavailable"],
            "demo_unavailable" => L["LicErrTrialUnavailable"],
            "captcha" => L["LicErrCaptcha"],
            "invalid_request" or "bad_request" => L["LicEnterCredentials"],
            _ when code.StartsWith("license_", StringComparison.Ordinal) => L["LicMsgInactive"],
            _ => L["LicErrRejected"],
        };
    }
}
