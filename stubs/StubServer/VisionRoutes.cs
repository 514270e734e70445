// Stand-in for the cloud vision APIs (the Anthropic messages route and the OpenAI chat-completions
// route). Each answers in its API's reply format with a plain text computed from the request (the
// model and the images received, with their sizes) stating that no identification was made.
using System.Text.Json;

namespace AncientDesk.StubServer;

internal static class VisionRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/v1/messages", (JsonElement body) =>
        {
            var text = Describe(body, part => part.GetProperty("type").GetString() == "image"
                ? part.GetProperty("source").GetProperty("data").GetString() : null);
            return Results.Json(new { content = new[] { new { text } } });
        });
        app.MapPost("/v1/chat/completions", (JsonElement body) =>
        {
            var text = Describe(body, part => part.GetProperty("type").GetString() == "image_url"
                && part.GetProperty("image_url").GetProperty("url").GetString() is { } url ? url[(url.IndexOf(',') + 1)..] : null);
            return Results.Json(new { choices = new[] { new { message = new { content = text } } } });
        });
    }

    /// <summary>The stand-in text; imageData returns a content part's base64 image, or null.</summary>
    private static string Describe(JsonElement body, Func<JsonElement, string?> imageData)
    {
        var model = body.GetProperty("model").GetString();
        var sizes = body.GetProperty("messages").EnumerateArray()
            .SelectMany(msg => msg.GetProperty("content").EnumerateArray())
            .Select(imageData).OfType<string>()
            .Select(data => Convert.FromBase64String(data).Length).ToList();
        return $"Stand-in vision server: model {model} received {sizes.Count} image(s)" +
               (sizes.Count > 0 ? $" ({string.Join(", ", sizes.Select(s => $"{s} bytes"))})" : "") +
               "; no identification was made.";
    }
}
