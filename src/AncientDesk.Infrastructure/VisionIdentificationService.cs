using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using AncientDesk.Core.Product;
using AncientDesk.Core.Settings;
using AncientDesk.Core.Vision;
using DeskSuite.Localization;

namespace AncientDesk.Infrastructure;

/// <summary>
/// Identifies a coin from its photos with the cloud model chosen in the settings: the Anthropic
/// messages API or the OpenAI chat-completions API, at the base URL of the product configuration.
/// Settings are read on every call, since the user can change them at any time.
/// </summary>
public class VisionIdentificationService : IVisionIdentificationService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(120) };

    private const string Prompt =
        "The photos show one ancient coin (obverse and/or reverse). Identify it and answer with a single JSON " +
        "object and nothing else, with these string fields, null when unknown: authority, denomination, mint, " +
        "material, dateText, obverseLegend, reverseLegend, confidence (low, medium or high), description.";

    private readonly ISettingsStore _settings;
    private readonly IProductConfigProvider _product;

    public VisionIdentificationService(ISettingsStore settings, IProductConfigProvider product)
    {
        _settings = settings; _product = product;
    }

    public bool IsConfigured => Key(_settings.Load()) is not null;

    public string ProviderLabel
    {
        get
        {
            var s = _settings.Load();
            return s.VisionProvider switch
            {
                VisionProvider.Claude => $"Claude ({Model(s)})",
                VisionProvider.OpenAI => $"OpenAI ({Model(s)})",
                _ => "",
            };
        }
    }

    public async Task<VisionResult> IdentifyAsync(string obverseImagePath, string reverseImagePath, CancellationToken ct = default)
    {
        var settings = _settings.Load();
        if (Key(settings) is not { } key) return VisionResult.Fail(Localizer.Current["IdAiConfigFirst"]);
        // Either photo may be missing; one is enough.
        var photos = new[] { obverseImagePath, reverseImagePath }
            .Where(p => !string.IsNullOrWhiteSpace(p) && File.Exists(p)).ToList();
        if (photos.Count == 0) return VisionResult.Fail(Localizer.Current["IdAiFailed"]);
        try
        {
            var claude = settings.VisionProvider == VisionProvider.Claude;
            using var request = claude ? ClaudeRequest(settings, key, photos) : OpenAiRequest(settings, key, photos);
            using var resp = await Http.SendAsync(request, ct);
            var body = await resp.Content.ReadFromJsonAsync<JsonElement>(ct);
            if (!resp.IsSuccessStatusCode)
                return VisionResult.Fail(body.TryGetProperty("error", out var e) && e.ValueKind == JsonValueKind.Object
                    && e.TryGetProperty("message", out var m) ? m.GetString() ?? "" : $"HTTP {(int)resp.StatusCode}");
            var text = claude
                ? body.GetProperty("content")[0].GetProperty("text").GetString()
                : body.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString();
            return Map(text ?? "");
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !ct.IsCancellationRequested)
        {
            return VisionResult.Fail(ex.Message);
        }
    }

    private HttpRequestMessage ClaudeRequest(AppSettings s, string key, List<string> photos)
    {
        var content = photos.Select(p => (object)new
        {
            type = "image",
            source = new { type = "base64", media_type = MediaType(p), data = Convert.ToBase64String(File.ReadAllBytes(p)) },
        }).Append(new { type = "text", text = Prompt });
        var request = new HttpRequestMessage(HttpMethod.Post, _product.Get().AnthropicBaseUrl.TrimEnd('/') + "/v1/messages")
        {
            Content = JsonContent.Create(new { model = Model(s), max_tokens = 1024, messages = new[] { new { role = "user", content } } }),
        };
        request.Headers.Add("x-api-key", key);
        request.Headers.Add("anthropic-version", "2023-06-01");
        return request;
    }

    private HttpRequestMessage OpenAiRequest(AppSettings s, string key, List<string> photos)
    {
        var content = photos.Select(p => (object)new
        {
            type = "image_url",
            image_url = new { url = $"data:{MediaType(p)};base64,{Convert.ToBase64String(File.ReadAllBytes(p))}" },
        }).Prepend(new { type = "text", text = Prompt });
        var request = new HttpRequestMessage(HttpMethod.Post, _product.Get().OpenAiBaseUrl.TrimEnd('/') + "/v1/chat/completions")
        {
            Content = JsonContent.Create(new { model = Model(s), messages = new[] { new { role = "user", content } } }),
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key);
        return request;
    }

    /// <summary>The JSON object in the model's answer; an answer in prose becomes the description.</summary>
    private static VisionResult Map(string text)
    {
        var start = text.IndexOf('{');
        var end = text.LastIndexOf('}');
        JsonElement json;
        try
        {
            if (start < 0 || end < start) throw new JsonException();
            json = JsonDocument.Parse(text[start..(end + 1)]).RootElement;
        }
        catch (JsonException)
        {
            return new VisionResult { Success = true, Description = text.Trim() };
        }
        string? Field(string name) =>
            json.EnumerateObject().FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)).Value is var v
            && v.ValueKind is not (JsonValueKind.Undefined or JsonValueKind.Null)
                ? v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()
                : null;
        return new VisionResult
        {
            Success = true, Authority = Field("authority"), Denomination = Field("denomination"), Mint = Field("mint"),
            Material = Field("material"), DateText = Field("dateText"), ObverseLegend = Field("obverseLegend"),
            ReverseLegend = Field("reverseLegend"), Confidence = Field("confidence"), Description = Field("description"),
        };
    }

    private static string? Key(AppSettings s) => (s.VisionProvider switch
    {
        VisionProvider.Claude => s.AnthropicApiKey,
        VisionProvider.OpenAI => s.OpenAiApiKey,
        _ => null,
    }) is { } key && !string.IsNullOrWhiteSpace(key) ? key.Trim() : null;

    private static string? Model(AppSettings s) => s.VisionProvider == VisionProvider.Claude ? s.ClaudeModel : s.OpenAiModel;

    private static string MediaType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".webp" => "image/webp",
        ".gif" => "image/gif",
        _ => "image/jpeg",
    };
}
