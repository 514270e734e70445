namespace AncientDesk.Core.Licensing;

/// <summary>Claims carried by a signed licence token.</summary>
public sealed record LicenseToken(
    string? Email,
    string? LicenseType,
    string? ProductCode,
    DateTime? ExpiresAt)
{
    public bool IsTrial => string.Equals(LicenseType, "trial", StringComparison.OrdinalIgnoreCase);
}
