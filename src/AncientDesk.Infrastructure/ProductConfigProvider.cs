using System.Text.Json;
using System.Text.Json.Nodes;
using AncientDesk.Core.Product;

namespace AncientDesk.Infrastructure;

/// <summary>
/// Product facts from product.json beside the executable, overridden field by field by a
/// product.json in the data folder, so a run or a test can point the server URLs elsewhere.
/// </summary>
public class ProductConfigProvider : IProductConfigProvider
{
    /// <summary>
    /// Ed25519 public key (base64) for licence tokens and installer signatures. The maker's key is
    /// not part of this build, so it is empty and every token and installer signature is refused.
    /// It is never read from a file or a setting.
    /// </summary>
    public const string PublicKey = "";

    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };
    private readonly AppPaths _paths;
    public ProductConfigProvider(AppPaths paths) => _paths = paths;

    public ProductConfig Get()
    {
        // Read on every call: the files are small, and an edited override takes effect at once.
        var merged = new JsonObject(new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        foreach (var file in new[] { Path.Combine(AppContext.BaseDirectory, "product.json"), _paths.ProductFile })
            foreach (var (name, value) in Read(file))
                merged[name] = value?.DeepClone();
        var config = merged.Deserialize<ProductConfig>(Json) ?? new ProductConfig();
        config.PublicKey = PublicKey;
        return config;
    }

    private static JsonObject Read(string path)
    {
        try
        {
            if (File.Exists(path) && JsonNode.Parse(File.ReadAllText(path)) is JsonObject fields) return fields;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // An unreadable file overrides nothing.
        }
        return new JsonObject();
    }
}
