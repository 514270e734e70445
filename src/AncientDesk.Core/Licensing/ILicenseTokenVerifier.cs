namespace AncientDesk.Core.Licensing;

/// <summary>
/// Verify for trust decisions; Peek only for display.
/// </summary>
public interface ILicenseTokenVerifier
{
    /// <summary>
    /// Validates the token's signature and decodes its claims.
    /// </summary>
    LicenseToken Verify(string rawToken);

    /// <summary>
    /// Decodes claims without checking signature or expiry.
    /// </summary>
    LicenseToken Peek(string rawToken);
}
