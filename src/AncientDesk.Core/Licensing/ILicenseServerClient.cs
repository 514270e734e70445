namespace AncientDesk.Core.Licensing;

/// <summary>
/// Network calls to the license server; the raw token is what identifies an activated device.
/// </summary>
public interface ILicenseServerClient
{
    /// <summary>Activates a license key for the given device.</summary>
    Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default);

    /// <summary>Server-side status check using the active raw license token.</summary>
    Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default);

    /// <summary>Frees the current device slot.</summary>
    Task DeactivateAsync(string rawToken, CancellationToken ct = default);

    /// <summary>Requests a trial for the given e-mail address.</summary>
    Task RequestTrialAsync(string email, CancellationToken ct = default);
}
