namespace AncientDesk.Core.Update;

/// <summary>Outcome of an app update check; Error is "network" when the server cannot be reached.</summary>
public sealed record UpdateCheckResult(bool IsUpdateAvailable, UpdateManifest? Manifest = null, string? Error = null);
