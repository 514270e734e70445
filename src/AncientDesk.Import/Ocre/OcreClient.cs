using System.Xml.Linq;

namespace AncientDesk.Import.Ocre;

/// <summary>
/// Reaches the public OCRE API over plain HTTPS (the web API is
/// unauthenticated and needs no SDK). Feed → a catalog's type ids; one type
/// as JSON-LD.
/// </summary>
public class OcreClient
{
    private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
    private readonly HttpClient _http;
    private readonly int _throttleMs;

    public OcreClient(HttpClient http, int throttleMs = 200)
    {
        _http = http;
        _throttleMs = throttleMs;
    }

    /// <summary>Type ids from the feed for a query (e.g. coinage authority),
    /// page by page until `max`.</summary>
    public async Task<List<string>> GetTypeIdsAsync(string query, int max,
        CancellationToken ct = default)
    {
        var ids = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var start = 0;

        while (ids.Count < max)
        {
            var url = $"{BaseUrl}/feed/?q={Uri.EscapeDataString(query)}&start={start}";
            var page = await _http.GetStringAsync(url, ct);
            var entries = XDocument.Parse(page).Descendants(Atom + "entry").ToList();
            // An empty page is the only stop when the feed holds fewer than max unique ids.
            // Without it the loop would never end.
            if (entries.Count == 0) break;

            foreach (var entry in entries)
            {
                // An entry id is the type's full address (…/ocre/id/ric.1(2).aug.1a); its last
                // path segment is the type id.
                var id = entry.Element(Atom + "id")?.Value?.Trim().Split('/')[^1];
                // seen.Add is false for an id already taken (compared case-insensitively), so an
                // id repeated across pages is kept once.
                if (string.IsNullOrWhiteSpace(id) || !seen.Add(id)) continue;
                ids.Add(id);
                if (ids.Count >= max) break;
            }
            // Advances by the entries on the page, not by the ids kept. Skipped duplicates or
            // blanks therefore never cause the same page to be fetched again.
            start += entries.Count;
            // Waits only between pages. A throttle of zero or less turns the delay off.
            if (_throttleMs > 0) await Task.Delay(_throttleMs, ct);
        }
        return ids;
    }

    /// <summary>One type record as JSON-LD (id is extensionless).</summary>
    public async Task<string> GetRecordJsonLdAsync(string ocreId,
        CancellationToken ct = default)
        => await _http.GetStringAsync($"{BaseUrl}/id/{ocreId}.jsonld", ct);

    /// <summary>A type by its JSON-LD id URI.</summary>
    public async Task<string> GetRecordJsonLdByUriAsync(string typeUri,
        CancellationToken ct = default)
    {
        // Adds ".jsonld" only when it is absent, so "…/id/x" and "…/id/x.jsonld" fetch the same
        // URL.
        return await _http.GetStringAsync(
            typeUri.EndsWith(".jsonld", StringComparison.OrdinalIgnoreCase)
                ? typeUri : typeUri + ".jsonld", ct);
    }

    private const string BaseUrl = "https://numismatics.org/ocre";
}
