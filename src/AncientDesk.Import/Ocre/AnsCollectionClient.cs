using System.Globalization;
using System.Text.Json;
using System.Xml.Linq;

namespace AncientDesk.Import.Ocre;

/// <summary>
/// numismatics.org's public Collections API: specimen records with their
/// obverse/reverse image URLs and OCRE type. Kept separate from OcreClient.
/// Plain HTTPS, no SDK.
/// </summary>
public class AnsCollectionClient
{
    private const string Base = "https://numismatics.org";
    private readonly HttpClient _http;

    public AnsCollectionClient(HttpClient http) => _http = http;

    // ── feed ─────────────────────────────────────────────────

    /// <summary>Collection-object ids the ANS atom feed matches for a query,
    /// first `max`. The feed is free-text, not structured-field.</summary>
    public async Task<List<string>> SearchObjectIdsAsync(string query, int max,
        CancellationToken ct = default)
    {
        var url = $"{Base}/search/feed/?q={Uri.EscapeDataString(query)}";
        var xml = XDocument.Parse(await _http.GetStringAsync(url, ct));
        // Reads only the first page the feed returns, so a max larger than that page yields fewer
        // ids.
        // An entry id is the object's full address (…/collection/1944.100.123); its last path
        // segment is the object id.
        return xml.Descendants(Atom + "entry")
            .Select(e => e.Element(Atom + "id")?.Value?.Trim().Split('/')[^1])
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id!)
            .Take(max)
            .ToList();
    }

    /// <summary>First specimen from a feed query (scanning up to `scan`
    /// collection objects) that bears both an obverse and a reverse
    /// depiction and names an OCRE type.</summary>
    public async Task<AnsSpecimen?> FindTypedWithFacesAsync(string query, int scan = 8,
        CancellationToken ct = default)
    {
        // scan caps the objects fetched, and each one costs a request.
        Exception? failure = null;
        var fetched = false;
        foreach (var id in await SearchObjectIdsAsync(query, scan, ct))
        {
            AnsSpecimen? s;
            try { s = await GetSpecimenAsync(id, ct); fetched = true; }
            catch (Exception e) when (!ct.IsCancellationRequested)
            { failure = e; continue; }       // a failing object skips the
                                             // candidate, not the batch.
            if (s is not null && s.OcreTypeId is not null) return s;
        }
        // When every object failed, that is an error, not "no specimen matched".
        if (!fetched && failure is not null) throw failure;
        return null;
    }

    // ── .xml — NUDS ──────────────────────────────────────────

    /// <summary>Raw NUDS document for a specimen.</summary>
    public Task<string> GetNudsXmlAsync(string objectId,
        CancellationToken ct = default)
        => _http.GetStringAsync($"{Base}/collection/{objectId}.xml", ct);

    // ── .jsonld ─────────────────────────────────────────────

    /// <summary>Specimen record from the @graph: the object node (its
    /// /collection/ id without a fragment) and its #obverse/#reverse faces
    /// with image URLs, plus the OCRE type, weight, diameter and axis.</summary>
    public async Task<AnsSpecimen?> GetSpecimenAsync(string objectId,
        CancellationToken ct = default)
    {
        var json = await _http.GetStringAsync($"{Base}/collection/{objectId}.jsonld", ct);
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        // @graph: /collection/<id>, …#obverse, …#reverse
        if (!root.TryGetProperty("@graph", out var graph)
            || graph.ValueKind != JsonValueKind.Array)
            return null;
        JsonElement? main = null, obverse = null, reverse = null;
        foreach (var item in graph.EnumerateArray())
        {
            var gid = GetId(item) ?? "";
            // Faces are recognised by their id suffix, and the object node is a /collection/ id
            // without a fragment. If several nodes match, the last one wins.
            if (gid.EndsWith("#obverse", StringComparison.OrdinalIgnoreCase))
                obverse = item;
            else if (gid.EndsWith("#reverse", StringComparison.OrdinalIgnoreCase))
                reverse = item;
            else if (gid.Contains("/collection/") && !gid.Contains('#'))
                main = item;
        }
        // Returns null unless the object node and both faces are all present.
        if (main == null || obverse == null || reverse == null) return null;

        // Prefer the depiction, falling back to the thumbnail.
        var imgObv = FirstId(obverse.Value, "foaf:depiction")
                  ?? FirstId(obverse.Value, "foaf:thumbnail");
        var imgRev = FirstId(reverse.Value, "foaf:depiction")
                  ?? FirstId(reverse.Value, "foaf:thumbnail");
        // A face with neither a depiction nor a thumbnail rejects the whole specimen.
        if (string.IsNullOrWhiteSpace(imgObv) || string.IsNullOrWhiteSpace(imgRev))
            return null;

        // OCRE type: nmo:hasTypeSeriesItem → 'https://numismatics.org/ocre/id/…'
        var typeRef = FirstId(main.Value, "nmo:hasTypeSeriesItem");
        var ocreId = typeRef is not null && typeRef.Contains("/ocre/id/")
            ? typeRef[(typeRef.IndexOf("/ocre/id/", StringComparison.Ordinal) + "/ocre/id/".Length)..]
            : null;

        return new AnsSpecimen(
            ObjectId: objectId,
            ObverseUrl: imgObv,
            ReverseUrl: imgRev,
            OcreTypeId: ocreId,
            WeightGrams: FirstDecimal(main.Value, "nmo:hasWeight"),
            DiameterMm: FirstDecimal(main.Value, "nmo:hasDiameter"),
            AxisHours: FirstDecimal(main.Value, "nmo:hasAxis") is decimal a ? (int?)a : null,
            TypeSeriesUri: typeRef);
    }

    // ── JSON-LD reading: ids, and values under "@value" ──────

    private static string? GetId(JsonElement node)
        => node.TryGetProperty("@id", out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() : null;

    private static string? FirstId(JsonElement node, string prop)
        => FirstField(node, prop, "@id");

    /// <summary>
    /// Invariant culture reads "8.42" as 8.42 whatever the machine's culture. A missing or
    /// unparsable value gives null.
    /// </summary>
    private static decimal? FirstDecimal(JsonElement node, string prop)
        => decimal.TryParse(
            FirstField(node, prop, "@value"), NumberStyles.Any,
            CultureInfo.InvariantCulture, out var d) ? d : null;

    private static string? FirstField(JsonElement node, string prop, string field)
    {
        if (!node.TryGetProperty(prop, out var v)) return null;
        // A property holds either one value or an array of them; take the first.
        var first = v.ValueKind == JsonValueKind.Array
            ? (v.GetArrayLength() > 0 ? v[0] : default)
            : v;
        if (first.ValueKind == JsonValueKind.Object && first.TryGetProperty(field, out var f))
            return f.GetString();
        // A bare string is accepted only when reading "@value". A bare string where "@id" is
        // wanted gives null.
        return first.ValueKind == JsonValueKind.String && field == "@value"
            ? first.GetString() : null;
    }

    private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
}
