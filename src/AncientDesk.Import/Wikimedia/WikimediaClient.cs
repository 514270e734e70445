using System.Text.Json;
using System.Text.RegularExpressions;

namespace AncientDesk.Import.Wikimedia;

/// <summary>
/// Typed client for the Wikimedia Commons MediaWiki Action API.
/// No authentication or API key is used.
/// </summary>
public partial class WikimediaClient
{
    private const string ApiBase = "https://commons.wikimedia.org/w/api.php";
    private readonly HttpClient _http;

    public WikimediaClient(HttpClient http) => _http = http;

    /// <summary>
    /// Search Wikimedia Commons for files matching <paramref name="query"/>
    /// (e.g. "Roman denarius silver"). Returns up to <paramref name="limit"/>
    /// results with their license metadata.
    /// </summary>
    public async Task<List<WikimediaImage>> SearchAsync(
        string query, int limit, CancellationToken ct = default)
    {
        // gsrnamespace=6 limits the search to files, %7C is an encoded pipe joining the two iiprop
        // values, and iiurlwidth=600 makes the API return a thumburl at 600 px wide.
        var url = $"{ApiBase}?action=query&generator=search" +
            $"&gsrsearch={Uri.EscapeDataString(query)}&gsrnamespace=6&gsrlimit={limit}" +
            "&prop=imageinfo&iiprop=url%7Cextmetadata&iiurlwidth=600&format=json";

        // This throws HttpRequestException on a non-success status, so it does not return an empty
        // list.
        var body = await _http.GetStringAsync(url, ct);
        using var doc = JsonDocument.Parse(body);

        var results = new List<WikimediaImage>();
        // A response without query.pages means no matches.
        if (!doc.RootElement.TryGetProperty("query", out var queryRoot)
            || !queryRoot.TryGetProperty("pages", out var pages))
            return results; // no results

        // The pages object is keyed by page id, and results follow the order of its properties.
        foreach (var pageProp in pages.EnumerateObject())
        {
            var page = pageProp.Value;
            var title = GetString(page, "title") ?? "";

            // Pages without any imageinfo are skipped.
            if (!page.TryGetProperty("imageinfo", out var imageinfo)
                || imageinfo.GetArrayLength() == 0) continue;
            var info = imageinfo[0];

            // When extmetadata is missing, each GetExt call returns null.
            var meta = info.TryGetProperty("extmetadata", out var extmetadata) ? extmetadata : (JsonElement?)null;
            results.Add(new WikimediaImage
            {
                Title = title,
                ImageUrl = GetString(info, "url") ?? "",
                ThumbUrl = GetString(info, "thumburl"),
                DescriptionUrl = GetString(info, "descriptionurl") ?? "",
                LicenseShortName = Strip(GetExt(meta, "LicenseShortName")),
                LicenseUrl = GetExt(meta, "LicenseUrl"),
                Artist = Strip(GetExt(meta, "Artist")),
                CreditLine = Strip(GetExt(meta, "Credit"))
            });
        }
        return results;
    }

    private static string? GetString(JsonElement el, string prop) =>
        el.TryGetProperty(prop, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;

    /// <summary>
    /// Each extmetadata entry is an object whose "value" holds the text, and any other shape gives
    /// null.
    /// </summary>
    private static string? GetExt(JsonElement? extmetadata, string key)
    {
        if (extmetadata is not { ValueKind: JsonValueKind.Object }) return null;
        return extmetadata.Value.TryGetProperty(key, out var obj)
            && obj.TryGetProperty("value", out var val)
            && val.ValueKind == JsonValueKind.String ? val.GetString() : null;
    }

    /// <summary>
    /// Tags are stripped before entities are decoded, so a decoded "&amp;lt;" is kept as text.
    /// "&lt;b&gt;Museum&lt;/b&gt; &amp;amp; Library" becomes "Museum &amp; Library", and text that
    /// is blank after stripping becomes null.
    /// </summary>
    private static string? Strip(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return null;
        var text = TagRegex().Replace(html, "").Trim();
        return string.IsNullOrWhiteSpace(text) ? null : System.Net.WebUtility.HtmlDecode(text);
    }

    [GeneratedRegex("<[^>]+>")]
    private static partial Regex TagRegex();
}

/// <summary>One file returned by the Commons search results.</summary>
public record WikimediaImage
{
    public string Title { get; init; } = "";
    public string ImageUrl { get; init; } = "";
    public string? ThumbUrl { get; init; }
    public string DescriptionUrl { get; init; } = "";
    public string? LicenseShortName { get; init; }
    public string? LicenseUrl { get; init; }
    public string? Artist { get; init; }
    public string? CreditLine { get; init; }

    /// <summary>
    /// Whether the license is accepted for the commercial shop — allows Public Domain,
    /// CC0 and CC BY, rejects any NC clause or ShareAlike condition.
    /// </summary>
    public bool IsCommercialWhitelisted => LicenseWhitelist.IsAllowed(LicenseShortName);

    /// <summary>
    /// This is true for any name starting with "CC BY", including those IsCommercialWhitelisted
    /// rejects.
    /// </summary>
    public bool RequiresAttribution =>
        LicenseShortName != null && LicenseShortName.StartsWith("CC BY", StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// License whitelist for the commercial shop: Public Domain, CC0 and CC BY
/// qualify. NC / SA conditions are explicitly rejected.
/// </summary>
public static class LicenseWhitelist
{
    public static bool IsAllowed(string? licenseShortName)
    {
        if (string.IsNullOrWhiteSpace(licenseShortName)) return false;
        var l = licenseShortName.Trim();
        // The rejections run first, so "CC BY-SA 4.0" returns false even though it starts with "CC
        // BY".
        if (l.Contains("SA", StringComparison.OrdinalIgnoreCase)) return false;
        if (l.Contains("NC", StringComparison.OrdinalIgnoreCase)) return false;
        if (l.Contains("Public domain", StringComparison.OrdinalIgnoreCase)) return true;
        // "PD" counts only as the whole name.
        if (l.Equals("PD", StringComparison.OrdinalIgnoreCase)) return true;
        if (l.StartsWith("CC0", StringComparison.OrdinalIgnoreCase)) return true;
        if (l.StartsWith("CC BY", StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }
}
