namespace AncientDesk.Core.Update;

/// <summary>A catalogue base offered by the server.</summary>
public sealed record BaseUpdateInfo(string Version, string Url, string Checksum, long SizeBytes);
