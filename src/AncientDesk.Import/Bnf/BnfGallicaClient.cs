/*
 * Fetches BnF catalogue records and Gallica images over HTTP and turns them into BnfCoinRecord and
 * BnfFaces values. Both search methods build a CQL query and pass it to RunSruAsync. That method
 * downloads one SRU page in Dublin Core, keeps the coin records that carry an ark:/12148/
 * identifier, and parses their title, date and format text with the static helpers.
 * ResolveGallicaArkAsync maps a catalogue ARK to a Gallica one, and GetFacesAsync turns that into
 * two image URLs. Every download goes through SendResilientAsync, which handles 429 retries and
 * redirects itself.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace AncientDesk.Import.Bnf;

/// <summary>Accès aux notices BnF : SRU (catalogue.bnf.fr/api/SRU) + ARK Gallica/IIIF (sans clé API).</summary>
public class BnfGallicaClient
{
    private const string Sru = "http://catalogue.bnf.fr/api/SRU";
    /// <summary>
    /// These namespaces locate numberOfRecords and recordData; the dc wrapper and its fields are
    /// matched by local name instead.
    /// </summary>
    private static readonly XNamespace Srw = "http://www.loc.gov/zing/srw/";
    private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";

    /// <summary>
    /// The HttpClient is supplied by the caller and shared by every call; nothing in this class
    /// disposes it.
    /// </summary>
    private readonly HttpClient _http;

    public BnfGallicaClient(HttpClient http) => _http = http;

    /// <summary>Recherche les monnaies gauloises de la BnF pour une tribu (1 page SRU).</summary>
    public async Task<(System.Collections.Generic.List<BnfCoinRecord> Items, int Total)> SearchCoinsAsync(
        string tribeFr, int startRecord, int max, System.Threading.CancellationToken ct = default)
    {
        // The tribe goes inside the quoted phrase, so a tribe of Ambiani yields bib.anywhere all
        // "monnaie Ambiani" and bib.doctype any "o"; it is also passed on as the fallback tribe.
        var cql = "bib.anywhere all \"monnaie " + tribeFr + "\" and bib.doctype any \"o\"";
        return await RunSruAsync(cql, startRecord, max, tribeFr, ct);
    }

    /// <summary>Recherche les monnaies du fonds celtique de la BnF (1 page SRU).</summary>
    public async Task<(System.Collections.Generic.List<BnfCoinRecord> Items, int Total)> SearchFondsCeltiqueAsync(
        int startRecord, int max, System.Threading.CancellationToken ct = default)
    {
        var cql = "bib.doctype any \"o\" and bib.anywhere all \"fonds celtique\"";
        // No fallback tribe here, so a record whose title names no tribe after the fonds celtique
        // segment keeps a null TribeFr.
        return await RunSruAsync(cql, startRecord, max, null, ct);
    }

    private async Task<(System.Collections.Generic.List<BnfCoinRecord> Items, int Total)> RunSruAsync(
        string cql, int startRecord, int max, string fallbackTribe, System.Threading.CancellationToken ct)
    {
        var url = Sru + "?version=1.2&operation=searchRetrieve&recordSchema=dublincore" +
                  $"&startRecord={startRecord}&maximumRecords={max}&query={Uri.EscapeDataString(cql)}";
        var xml = await GetFollowingAsync(url, ct) ?? "";
        var doc = XDocument.Parse(xml);
        // Total is the server's hit count, or 0 when the element is missing or not numeric; it can
        // exceed the number of items returned because records are skipped below.
        int total = int.TryParse(doc.Descendants(Srw + "numberOfRecords").FirstOrDefault()?.Value, out var t) ? t : 0;

        var items = new System.Collections.Generic.List<BnfCoinRecord>();
        foreach (var rec in doc.Descendants(Srw + "recordData"))
        {
            var dc = rec.Descendants().FirstOrDefault(e => e.Name.LocalName == "dc");
            if (dc == null) continue;
            // Only the first identifier containing the ARK prefix is used, and ExtractArk cuts off
            // whatever precedes it, so a catalogue URL ending in /ark:/12148/cbXXXX becomes
            // ark:/12148/cbXXXX.
            var ark = Values(dc, "identifier").FirstOrDefault(v => v.Contains("ark:/12148/"));
            if (string.IsNullOrEmpty(ark)) continue;
            ark = ExtractArk(ark);
            // The title is read before the type check; records whose dc:type values mention
            // neither monnaie nor coin, in any case, are dropped.
            var title = Values(dc, "title").FirstOrDefault();
            // ne garder que les notices de type monnaie.
            if (!Values(dc, "type").ToList().Any(t => t.Contains("monnaie", StringComparison.OrdinalIgnoreCase)
                                                   || t.Contains("coin", StringComparison.OrdinalIgnoreCase)))
                continue;
            // Trace: "cb…: [Statère, Or, fonds celtique, Ambiani, Type au cheval]" gives
            // denomination Statère, tribe Ambiani, type "au cheval" and metal Or.
            var (denom, tribe, typeName, metal) = ParseTitle(title);
            var (from, to) = ParseDate(Values(dc, "date").FirstOrDefault());
            var diam = ParseDiameter(Values(dc, "format").FirstOrDefault());
            // A tribe parsed from the title takes precedence over fallbackTribe.
            items.Add(new BnfCoinRecord(ark, title, denom, metal, tribe ?? fallbackTribe, typeName, from, to, diam));
        }
        return (items, total);
    }

    /// <summary>Résout l'ARK Gallica depuis un ARK de notice BnF (data.bnf.fr/ark:/12148/cb....rdf).</summary>
    public async Task<string?> ResolveGallicaArkAsync(string arkCb, System.Threading.CancellationToken ct = default)
    {
        // Any failure becomes null, including HTTP errors, parse errors and cancellation.
        try
        {
            // The RDF is scanned as text rather than parsed; the first btv1b identifier found is
            // returned without its ark:/12148/ prefix.
            var rdf = await GetFollowingAsync("https://data.bnf.fr/" + arkCb + ".rdf", ct);
            if (rdf == null) return null;
            var m = Regex.Match(rdf, @"ark:/12148/(btv1b[a-z0-9]+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }
        catch { return null; }
    }

    // Suit les redirections (en forçant https) et réessaie sur 429 en respectant Retry-After.
    private async Task<HttpResponseMessage> SendResilientAsync(string url, System.Threading.CancellationToken ct, int maxRedirects = 6, int maxRateLimitRetries = 8)
    {
        // The two counters are separate, so redirects and 429 retries do not use up each other's
        // budget.
        int redirects = 0, rateLimited = 0;
        while (true)
        {
            // A new request is built on every pass because a sent HttpRequestMessage cannot be
            // sent again, and url changes after a redirect.
            using var req = new HttpRequestMessage(HttpMethod.Get, url);
            // ResponseHeadersRead returns once the headers arrive, so status and headers are
            // checked before any body is read.
            var resp = await _http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, ct);

            if (resp.StatusCode == System.Net.HttpStatusCode.TooManyRequests)
            {
                var wait = resp.Headers.RetryAfter?.Delta;
                resp.Dispose();
                if (rateLimited++ >= maxRateLimitRetries)
                    throw new HttpRequestException("429 persistant pour " + url);
                // A Retry-After given in seconds is honoured; otherwise Delta is null and the wait
                // grows 4, 8, 12 … seconds, capped at 30. The eighth retry waits 30 s, and a ninth
                // 429 throws.
                await Task.Delay(wait ?? System.TimeSpan.FromSeconds(System.Math.Min(30, 4 * rateLimited)), ct);
                continue;
            }

            if ((int)resp.StatusCode is >= 300 and < 400)
            {
                var loc = resp.Headers.Location;
                // GetFollowingAsync and DownloadBytesAsync then throw on this 3xx through
                // EnsureSuccessStatusCode.
                if (loc == null) return resp;   // 3xx sans Location exploitable : on renvoie la réponse telle quelle
                resp.Dispose();
                // Six redirects are followed; the seventh throws.
                if (redirects++ >= maxRedirects)
                    throw new HttpRequestException("Trop de redirections pour " + url);
                var abs = loc.IsAbsoluteUri ? loc : new System.Uri(new System.Uri(url), loc);
                url = abs.Scheme == "http"
                    ? new System.UriBuilder(abs) { Scheme = "https", Port = -1 }.Uri.ToString()
                    : abs.ToString();
                continue;
            }

            return resp;
        }
    }

    private async Task<string?> GetFollowingAsync(string url, System.Threading.CancellationToken ct)
    {
        using var resp = await SendResilientAsync(url, ct);
        // Any final response outside 2xx throws HttpRequestException here.
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadAsStringAsync(ct);
    }

    /// <summary>
    /// Unlike the Gallica lookups this has no catch, so HTTP failures reach the caller.
    /// </summary>
    public async Task<byte[]?> DownloadBytesAsync(string url, System.Threading.CancellationToken ct = default)
    {
        using var resp = await SendResilientAsync(url, ct);
        resp.EnsureSuccessStatusCode();
        return await resp.Content.ReadAsByteArrayAsync(ct);
    }

    /// <summary>Retourne les deux faces IIIF si le manifest existe (>= 2 canvases), sinon null.</summary>
    public async Task<BnfFaces?> GetFacesAsync(string gallicaArk, System.Threading.CancellationToken ct = default)
    {
        try
        {
            var json = await GetFollowingAsync(
                "https://gallica.bnf.fr/iiif/ark:/12148/" + gallicaArk + "/manifest.json", ct);
            if (json == null) return null;
            // Canvases are counted by matching the sc:Canvas @type text, without parsing the JSON.
            int canvases = Regex.Matches(json, @"""@type""\s*:\s*""sc:Canvas""").Count;
            if (canvases < 2) return null;
            var baseUrl = "https://gallica.bnf.fr/iiif/ark:/12148/" + gallicaArk;
            // Pages f1 and f2 are taken as obverse and reverse at full native size; any further
            // canvases are ignored.
            return new BnfFaces(gallicaArk, baseUrl + "/f1/full/full/0/native.jpg", baseUrl + "/f2/full/full/0/native.jpg");
        }
        catch { return null; }
    }

    // ---------- helpers ----------

    private static System.Collections.Generic.IEnumerable<string> Values(XElement dc, string local) =>
        dc.Elements().Where(e => e.Name.LocalName == local).Select(e => e.Value.Trim()).Where(v => v.Length > 0);

    private static string ExtractArk(string s)
    {
        // This is an ordinal search; without the prefix the trimmed input is returned as is.
        int i = s.IndexOf("ark:/12148/", StringComparison.Ordinal);
        return i >= 0 ? s[i..].Trim() : s.Trim();
    }

    /// <summary>Découpe le titre sur les virgules → (dénomination, tribu, type, métal).</summary>
    private static (string? Denom, string? Tribe, string? Type, string? Metal) ParseTitle(string? title)
    {
        if (string.IsNullOrWhiteSpace(title)) return (null, null, null, null);
        // Outer brackets are stripped before the colon step, so a title that begins with an ARK
        // keeps its inner opening bracket until then.
        var clean = title.Trim().TrimStart('[').TrimEnd(']');
        var colon = clean.IndexOf(':');
        // Everything up to the first colon is dropped, which removes a prefixed ARK, and so is the bracket that follows it.
        if (colon >= 0) clean = clean.Substring(colon + 1).Trim().TrimStart('['); // "cb41429305c: [...]" → retire l'ARK préfixé
        // Empty segments from doubled commas are dropped, so indices count only non-empty parts.
        var parts = clean.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();

        // The Type segment may sit at any position; "Type au cheval" gives "au cheval".
        string? typeName = parts.FirstOrDefault(p => p.StartsWith("Type ", StringComparison.OrdinalIgnoreCase));
        typeName = typeName?.Substring("Type ".Length).Trim();

        string? denom = parts.ElementAtOrDefault(0);

        // Avec "fonds celtique" : la tribu éventuelle suit immédiatement ce segment.
        string? tribe = null, metal = null;
        // In the trace above fc is 2, so metal is segment 1 and the tribe is segment 3.
        int fc = parts.FindIndex(p => p.Equals("fonds celtique", StringComparison.OrdinalIgnoreCase));
        if (fc >= 0)
        {
            // With fc = 1, segment 1 is fonds celtique itself, so metal stays null.
            if (fc >= 2) metal = parts.ElementAtOrDefault(1); // s'il y a un métal avant
            var candidate = parts.ElementAtOrDefault(fc + 1);
            if (candidate != null && !candidate.StartsWith("Type ", StringComparison.OrdinalIgnoreCase))
                tribe = candidate;
        }
        else
        {
            // Here tribe stays null, and the record falls back on the caller's tribe.
            metal = parts.ElementAtOrDefault(1); // pas de préfixe "fonds celtique"
        }
        return (denom, tribe, typeName, metal);
    }

    /// <summary>"-52..." → (-52, -52) ; nulls si vide ou sans année en tête.</summary>
    private static (int? From, int? To) ParseDate(string? date)
    {
        if (string.IsNullOrWhiteSpace(date)) return (null, null);
        // Only a year at the very start counts: up to four digits with an optional minus. "vers
        // -80" gives nulls, and "-52/-50" gives (-52, -52) because only the first year is read.
        var m = Regex.Match(date.Trim(), @"^(-?\d{1,4})");
        if (m.Success && int.TryParse(m.Groups[1].Value, out var y)) return (y, y);
        return (null, null);
    }

    /// <summary>"97 x 108 mm" → 97.</summary>
    private static decimal? ParseDiameter(string? format)
    {
        if (string.IsNullOrWhiteSpace(format)) return null;
        // The first number of a width × height pair wins; failing that, any number before mm is
        // taken, e.g. "18,5 mm" gives 18.5 once the comma becomes a dot.
        var m = Regex.Match(format, @"(\d+[.,]?\d*)\s*[x×]\s*(\d+[.,]?\d*)\s*mm");
        if (m.Success && decimal.TryParse(m.Groups[1].Value.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var d))
            return d;
        var m2 = Regex.Match(format, @"(\d+[.,]?\d*)\s*mm");
        return m2.Success && decimal.TryParse(m2.Groups[1].Value.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var d2) ? d2 : null;
    }
}
