namespace AncientDesk.Core.Update;

/// <summary>
/// Release channel for the reference catalogue base, updated independently of
/// app versions and staged to be loaded on next launch.
/// </summary>
public interface IBaseUpdateService
{
    /// <summary>The base revision currently installed.</summary>
    string? InstalledVersion { get; }

    /// <summary>Fetches the channel manifest and decides applicability; does not download.</summary>
    Task<BaseUpdateInfo?> CheckAsync(CancellationToken ct = default);

    /// <summary>Downloads the artifact and stages it for the next launch.</summary>
    Task DownloadAndStageAsync(
        BaseUpdateInfo info,
        IProgress<double>? progress,
        CancellationToken ct = default);

    /// <summary>Records that this offer was seen and should be postponed.</summary>
    void Postpone(BaseUpdateInfo info);
}
