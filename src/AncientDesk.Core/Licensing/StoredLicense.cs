namespace AncientDesk.Core.Licensing;

/// <summary>
/// What is kept on disk: the raw token and the server's last answers. An empty instance means no licence.
/// </summary>
public sealed record StoredLicense(
    string? RawToken = null,
    int ActiveDevices = 0,
    int MaxDevices = 0,
    DateTime? LastValidationAt = null,
    string? Notice = null)
{
    public static StoredLicense Empty { get; } = new();
}
