namespace AncientDesk.Core.Product;

/// <summary>
/// Product facts read from product.json; the licence public key is never read from a file.
/// </summary>
public sealed class ProductConfig
{
    public string ProductCode { get; set; } = AppInfo.ProductName;
    public int CurrentMajorVersion { get; set; }
    public int MaxDevices { get; set; } = 2;
    public int TrialDays { get; set; } = 14;
    public decimal Price { get; set; }
    public string? PurchaseUrl { get; set; }
    public string? LicenseServerUrl { get; set; }
    public string UpdateManifestUrl { get; set; } = AppInfo.UpdateEndpoint;
    public string AnthropicBaseUrl { get; set; } = "https://api.anthropic.com";
    public string OpenAiBaseUrl { get; set; } = "https://api.openai.com";
    /// <summary>Ed25519 public key (base64) for installer signatures; licence tokens use the constant alone.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string PublicKey { get; set; } = "";
}
