namespace AncientDesk.Core.Licensing;

/// <summary>Claims carried by a signed licence token.</summary>
public sealed record LicenseToken(
    string? Email,
    string? LicenseType,
    string? ProductCode,
    string? DeviceFingerprint,
    DateTime? IssuedAt,
    DateTime? ExpiresAt,
    int MaxDevices)
{
    public bool IsTrial => string.Equals(LicenseType, "trial", StringComparison.OrdinalIgnoreCase);
}
