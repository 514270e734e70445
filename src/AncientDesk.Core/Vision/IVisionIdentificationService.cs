namespace AncientDesk.Core.Vision;

/// <summary>Identification of a coin by a cloud vision model from its obverse and
/// reverse photos.</summary>
public interface IVisionIdentificationService
{
    /// <summary>
    /// Meant to be checked before IdentifyAsync, which needs a configured provider.
    /// </summary>
    bool IsConfigured { get; }

    /// <summary>Human label for the active provider.</summary>
    string ProviderLabel { get; }

    /// <summary>
    /// Identifies a coin from both its obverse and reverse photos.
    /// </summary>
    Task<VisionResult> IdentifyAsync(
        string obverseImagePath, string reverseImagePath, CancellationToken ct = default);
}
