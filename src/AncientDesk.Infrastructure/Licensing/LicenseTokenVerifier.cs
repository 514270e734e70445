using System.Buffers.Text;
using System.Text.Json;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;

namespace AncientDesk.Infrastructure.Licensing;

/// <summary>
/// A licence token is <c>base64url(claims JSON).base64url(Ed25519 signature of those bytes)</c>.
/// Verify trusts it only when the signature matches the product's public key (the constant, never a
/// configuration that could be replaced), the product code is this product's and it has not
/// expired; Peek reads the claims without any check, for display.
/// </summary>
public class LicenseTokenVerifier : ILicenseTokenVerifier
{
    private static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        PropertyNameCaseInsensitive = true,
    };

    private readonly ISignatureVerifier _signatures;
    private readonly IProductConfigProvider _product;
    private readonly TimeProvider _time;

    public LicenseTokenVerifier(ISignatureVerifier signatures, IProductConfigProvider product, TimeProvider time)
    {
        _signatures = signatures; _product = product; _time = time;
    }

    /// <exception cref="LicenseRejectedException">Code invalid_license or license_expired.</exception>
    public LicenseToken Verify(string rawToken)
    {
        var config = _product.Get();
        LicenseToken token;
        try
        {
            var (claims, signature) = Split(rawToken);
            if (!_signatures.Verify(claims, signature, Convert.FromBase64String(ProductConfigProvider.PublicKey)))
                throw Rejected("invalid_license");
            token = Decode(claims);
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            throw Rejected("invalid_license");
        }
        if (!string.Equals(token.ProductCode, config.ProductCode, StringComparison.OrdinalIgnoreCase))
            throw Rejected("invalid_license");
        if (token.ExpiresAt is { } end && end.ToUniversalTime() <= _time.GetUtcNow().UtcDateTime)
            throw Rejected("license_expired");
        return token;
    }

    public LicenseToken Peek(string rawToken) => Decode(Split(rawToken).Claims);

    private static (byte[] Claims, byte[] Signature) Split(string rawToken)
    {
        var parts = (rawToken ?? "").Trim().Split('.');
        if (parts.Length != 2) throw new FormatException("A licence token has two parts.");
        return (Base64Url.DecodeFromChars(parts[0]), Base64Url.DecodeFromChars(parts[1]));
    }

    private static LicenseToken Decode(byte[] claims) =>
        JsonSerializer.Deserialize<LicenseToken>(claims, Json) ?? throw new JsonException("Empty licence claims.");

    private static LicenseRejectedException Rejected(string code) => new(code, HttpLicenseServerClient.Translate(code));
}
