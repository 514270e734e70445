namespace AncientDesk.Core.Update;

/// <summary>
/// App updates: check a manifest, then download the installer and verify it.
/// </summary>
public interface IUpdateService
{
    /// <summary>
    /// Only checks; no installer is downloaded here.
    /// </summary>
    Task<UpdateCheckResult> CheckForUpdateAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Downloads the installer to <paramref name="destinationPath"/> and verifies it against
    /// the manifest.
    /// </summary>
    Task<bool> DownloadAndVerifyAsync(
        UpdateManifest manifest,
        string destinationPath,
        IProgress<double>? progress = null,
        CancellationToken cancellationToken = default);
}
