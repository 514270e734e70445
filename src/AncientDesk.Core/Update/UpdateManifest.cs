namespace AncientDesk.Core.Update;

/// <summary>
/// Describes an available update package.
/// </summary>
/// <param name="Version">Version of the available package.</param>
/// <param name="Url">URL of the installer.</param>
/// <param name="Sha256">SHA-256 of the installer.</param>
/// <param name="Signature">Signature of the installer.</param>
/// <param name="Mandatory">Whether the update is mandatory.</param>
/// <param name="ReleaseNotes">Optional release notes.</param>
public sealed record UpdateManifest(
    string Version,
    string Url,
    string Sha256,
    string Signature,
    bool Mandatory = false,
    string ReleaseNotes = "");
