/*
 * Queries the Numista v3 REST API and maps its JSON into NumistaTypeSummary and NumistaTypeDetail
 * records. Every request is built by Get, which attaches the API key header, and is sent on the
 * injected HttpClient. Responses are parsed with JsonDocument and read through the Str, Int and
 * Dbl helpers, which turn missing or wrongly typed properties into null. The search throws on an
 * HTTP failure, while the detail lookup returns null instead.
 */
using System.Net;
using System.Text.Json;

namespace AncientDesk.Import.Numista;

public class NumistaClient(HttpClient http, string apiKey)
{
    private const string Base = "https://api.numista.com/v3";
    private readonly HttpClient _http = http;
    private readonly string _apiKey = apiKey;

    /// <summary>
    /// Builds a new request on each call, because an HttpRequestMessage cannot be sent twice; the
    /// key header is added without format validation.
    /// </summary>
    private HttpRequestMessage Get(string url)
    {
        var req = new HttpRequestMessage(HttpMethod.Get, url);
        req.Headers.TryAddWithoutValidation("Numista-API-Key", _apiKey);
        return req;
    }

    /// <summary>Liste les types Numista d'un pays, catégorie monnaies. Retourne (items, total).</summary>
    public async Task<(List<NumistaTypeSummary> Items, int Total)> SearchByIssuerAsync(
        string issuerCode, int page = 1, int count = 50, string lang = "fr", CancellationToken ct = default)
    {
        string url = $"{Base}/types?category=coin&issuer={Uri.EscapeDataString(issuerCode)}&count={count}&page={page}&lang={lang}";
        using var resp = await _http.SendAsync(Get(url), ct);
        // Throws HttpRequestException on a non-success status, so search failures reach callers as
        // exceptions, unlike GetTypeAsync.
        resp.EnsureSuccessStatusCode();
        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
        var root = doc.RootElement;
        // Returned as the total alongside the page items; falls back to 0 when absent or not a
        // number.
        int total = root.TryGetProperty("count", out var c) && c.ValueKind == JsonValueKind.Number ? c.GetInt32() : 0;

        var list = new List<NumistaTypeSummary>();
        if (root.TryGetProperty("types", out var arr) && arr.ValueKind == JsonValueKind.Array)
        {
            foreach (var t in arr.EnumerateArray())
            {
                // A type without a numeric id is still listed, with id 0, rather than skipped.
                int id = Int(t, "id") ?? 0;
                // Str yields null for a missing, non-string or blank property and HTML-decodes the
                // rest, so "&amp;" becomes "&".
                string? title = Str(t, "title");
                string? iCode = IssuerCode(t);
                string? iName = IssuerName(t);
                int? min = Int(t, "min_year");
                int? max = Int(t, "max_year");
                list.Add(new NumistaTypeSummary(id, title, iCode, iName, min, max));
            }
        }
        return (list, total);
    }

    /// <summary>Fiche détaillée d'un type Numista. Retourne null si la requête échoue.</summary>
    public async Task<NumistaTypeDetail?> GetTypeAsync(int id, string lang = "fr", CancellationToken ct = default)
    {
        using var resp = await _http.SendAsync(Get($"{Base}/types/{id}?lang={lang}"), ct);
        // Any non-success status yields null rather than an exception.
        if (!resp.IsSuccessStatusCode)
            return null;
        using var doc = JsonDocument.Parse(await resp.Content.ReadAsStringAsync(ct));
        var root = doc.RootElement;

        var refs = new List<NumistaReference>();
        if (root.TryGetProperty("references", out var arr) && arr.ValueKind == JsonValueKind.Array)
        {
            foreach (var r in arr.EnumerateArray())
            {
                string? catalogue = r.TryGetProperty("catalogue", out var cat) ? Str(cat, "code") : null;
                string? number = Str(r, "number");
                // A reference is kept only when both the catalogue code and the number are
                // non-blank, so a partial reference is dropped.
                if (!string.IsNullOrWhiteSpace(catalogue) && !string.IsNullOrWhiteSpace(number))
                    refs.Add(new NumistaReference(catalogue, number));
            }
        }

        bool hasObv = root.TryGetProperty("obverse", out var obv);
        bool hasRev = root.TryGetProperty("reverse", out var rev);
        // The denomination comes from value.currency.name and stays null if either object is
        // absent.
        string? denomination = root.TryGetProperty("value", out var val) && val.TryGetProperty("currency", out var cur)
            ? Str(cur, "name") : null;
        string? composition = root.TryGetProperty("composition", out var comp) ? Str(comp, "text") : null;

        // Arguments are positional, so their order must match the NumistaTypeDetail parameters,
        // including the trailing picture and licence fields. The id falls back to the requested
        // one when the body lacks it.
        return new NumistaTypeDetail(
            Int(root, "id") ?? id, Str(root, "url")!, Str(root, "title"),
            IssuerCode(root), IssuerName(root),
            Int(root, "min_year"), Int(root, "max_year"),
            denomination, composition,
            Dbl(root, "size"), Dbl(root, "weight"),
            hasObv ? Str(obv, "description") : null, hasObv ? Str(obv, "lettering") : null,
            hasRev ? Str(rev, "description") : null, hasRev ? Str(rev, "lettering") : null,
            Str(root, "comments"),
            refs,
            hasObv ? Str(obv, "picture") : null, hasObv ? Str(obv, "picture_copyright") : null,
            hasObv ? Str(obv, "picture_copyright_url") : null,
            hasRev ? Str(rev, "picture") : null, hasRev ? Str(rev, "picture_copyright") : null,
            hasRev ? Str(rev, "picture_copyright_url") : null,
            hasObv ? Str(obv, "picture_license_name") : null, hasObv ? Str(obv, "picture_license_url") : null,
            hasRev ? Str(rev, "picture_license_name") : null, hasRev ? Str(rev, "picture_license_url") : null);
    }

    /// <summary>
    /// Both issuer helpers return null when the issuer object is missing, so summaries and details
    /// share the same fallback.
    /// </summary>
    private static string? IssuerCode(JsonElement t) =>
        t.TryGetProperty("issuer", out var iss) ? Str(iss, "code") : null;
    private static string? IssuerName(JsonElement t) =>
        t.TryGetProperty("issuer", out var iss) ? Str(iss, "name") : null;

    // ----------- Helpers JSON -----------
    private static string? Str(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(v.GetString())
            ? WebUtility.HtmlDecode(v.GetString()!) : null;
    /// <summary>
    /// GetInt32 throws FormatException when the number is not a whole value within Int32 range, for
    /// example 1950.5.
    /// </summary>
    private static int? Int(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : null;
    /// <summary>
    /// A number written as an integer in JSON, such as 5, still reads as the double 5.0.
    /// </summary>
    private static double? Dbl(JsonElement e, string name)
        => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : null;
}
