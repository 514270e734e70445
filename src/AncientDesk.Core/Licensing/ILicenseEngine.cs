/*
 * License engine contract: it exposes the current mode and state, runs activation, trial requests,
 * validation and device deactivation as async operations returning LicenseResult, and raises
 * StateChanged.
 */
namespace AncientDesk.Core.Licensing;

public interface ILicenseEngine
{
    LicenseMode Mode { get; }
    LicenseState State { get; }

    Task InitializeAsync(CancellationToken ct = default);

    /// <summary>Refreshes cached license state (call after the license store changes).</summary>
    void Refresh();

    Task<LicenseResult> ActivateAsync(string email, string key, CancellationToken ct = default);
    Task<LicenseResult> RequestTrialAsync(string email, CancellationToken ct = default);
    Task<LicenseResult> ValidateAsync(CancellationToken ct = default);
    Task<LicenseResult> DeactivateDeviceAsync(CancellationToken ct = default);
    event EventHandler StateChanged;
}
