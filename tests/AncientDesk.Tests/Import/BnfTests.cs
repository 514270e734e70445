/*
 * Exercises BnfGallicaClient against a FakeSource that answers each request by its URL. It covers
 * SRU search of the BnF catalogue, resolving a Gallica ark from data.bnf RDF, reading faces from a
 * IIIF manifest, and retrying after HTTP 429. Each test checks both the values returned and the
 * exact requests sent, read back from FakeSource.Requests.
 */
using System.Net;
using System.Net.Http.Headers;
using AncientDesk.Import.Bnf;
using Xunit;
using static AncientDesk.Tests.Import.FakeSource;

namespace AncientDesk.Tests.Import;

public class BnfTests
{
    /// <summary>
    /// Wraps Dublin Core fields in the SRW record envelope the parser walks through.
    /// </summary>
    static string Record(string dc) => $"<srw:record><srw:recordData><oai_dc:dc>{dc}</oai_dc:dc></srw:recordData></srw:record>";

    // One page of SRU Dublin Core: two coins, one record without an ARK and one that is no coin.
    static readonly string Sru =
        """<srw:searchRetrieveResponse xmlns:srw="http://www.loc.gov/zing/srw/" xmlns:oai_dc="http://www.openarchives.org/OAI/2.0/oai_dc/" xmlns:dc="http://purl.org/dc/elements/1.1/">""" +
        "<srw:numberOfRecords>57</srw:numberOfRecords><srw:records>" +
        Record("<dc:identifier>https://catalogue.bnf.fr/ark:/12148/cb41429305c</dc:identifier>" +
               "<dc:title>cb41429305c: [Denier, Argent, Fonds celtique, Ambiani, Type au cheval]</dc:title>" +
               "<dc:type>monnaie</dc:type><dc:date>-52 environ</dc:date><dc:format>1 monnaie : 97 x 108 mm</dc:format>") +
        Record("<dc:identifier>notice sans ark</dc:identifier><dc:title>[Statère, Or]</dc:title><dc:type>monnaie</dc:type>") +
        Record("<dc:identifier>ark:/12148/cb1</dc:identifier><dc:title>[Dessin]</dc:title><dc:type>image fixe</dc:type>") +
        Record("<dc:identifier>ark:/12148/cb2</dc:identifier><dc:title>[Statère, Or, Type à la lyre]</dc:title>" +
               "<dc:type>Coin</dc:type><dc:format>18,5 mm</dc:format>") +
        "</srw:records></srw:searchRetrieveResponse>";

    [Fact]
    public async Task Sru_search_follows_the_https_redirect_and_reads_coins_and_total()
    {
        // catalogue.bnf.fr sends plain http to itself; the client asks again over https.
        var src = new FakeSource(r => r.RequestUri!.Scheme == "http"
            ? new HttpResponseMessage(HttpStatusCode.MovedPermanently) { Headers = { Location = r.RequestUri } }
            : r.RequestUri.AbsoluteUri.StartsWith("https://catalogue.bnf.fr/api/SRU?") ? Ok(Sru) : null);
        // The client is built over the fake handler, so every request, redirects included, goes
        // through FakeSource.
        var bnf = new BnfGallicaClient(src.Client());

        // 21 and 20 become the startRecord and maximumRecords of the SRU request, as the assert
        // below shows.
        var (items, total) = await bnf.SearchCoinsAsync("Ambiani", 21, 20);

        // The total comes from numberOfRecords (57), not from the number of records parsed from
        // the page.
        Assert.Equal(57, total);
        // The last request is the https one made after the redirect.
        var q = Query(src.Requests[^1]);
        // The client puts "monnaie" before the searched term and limits the doctype to "o".
        Assert.Equal(("searchRetrieve", "21", "20", "bib.anywhere all \"monnaie Ambiani\" and bib.doctype any \"o\""),
            (q["operation"], q["startRecord"], q["maximumRecords"], q["query"]));
        // Of the four records, the one without an ARK and the "image fixe" are dropped, and type
        // "Coin" is kept like "monnaie". The identifier keeps only its ark part. The title gives
        // denomination, metal, tribe and the type with its leading "Type" removed. "-52 environ"
        // gives -52 for both bounds. "97 x 108 mm" gives 97, the first number, and "18,5 mm" gives
        // 18.5.
        Assert.Equal(new[]
        {
            new BnfCoinRecord("ark:/12148/cb41429305c", "cb41429305c: [Denier, Argent, Fonds celtique, Ambiani, Type au cheval]",
                "Denier", "Argent", "Ambiani", "au cheval", -52, -52, 97m),
            // No tribe in the title: the searched tribe stands in.
            new BnfCoinRecord("ark:/12148/cb2", "[Statère, Or, Type à la lyre]", "Statère", "Or", "Ambiani", "à la lyre", null, null, 18.5m),
        }, items);

        // The Fonds celtique search reuses the same SRU page, so only its query string differs.
        var (celtic, _) = await bnf.SearchFondsCeltiqueAsync(1, 20);
        Assert.Equal("bib.doctype any \"o\" and bib.anywhere all \"fonds celtique\"", Query(src.Requests[^1])["query"]);
        // Without a searched tribe there is nothing to stand in, so the lyre stater's tribe stays
        // null.
        Assert.Null(celtic[1].TribeFr);
    }

    [Fact]
    public async Task Gallica_ark_is_resolved_from_the_data_bnf_rdf_and_an_unknown_notice_gives_null()
    {
        // Only this one RDF URL is served. The Gallica ark is the path segment after ark:/12148/
        // in the foaf:depiction resource.
        var src = new FakeSource(r => r.RequestUri!.AbsoluteUri == "https://data.bnf.fr/ark:/12148/cb41429305c.rdf"
            ? Ok("""<rdf:RDF><foaf:depiction rdf:resource="https://gallica.bnf.fr/ark:/12148/btv1b8500123x/f1.item"/></rdf:RDF>""")
            : null);
        var bnf = new BnfGallicaClient(src.Client());

        Assert.Equal("btv1b8500123x", await bnf.ResolveGallicaArkAsync("ark:/12148/cb41429305c"));
        // The unknown notice gets a 404 from the fake, which the client turns into null instead of
        // an exception.
        Assert.Null(await bnf.ResolveGallicaArkAsync("ark:/12148/cb0"));
    }

    [Fact]
    public async Task Faces_are_the_first_two_canvases_of_the_iiif_manifest()
    {
        // Builds a minimal manifest with the given number of canvases.
        static string Manifest(int canvases) =>
            "{\"sequences\":[{\"canvases\":[" + string.Join(",", Enumerable.Repeat("{\"@type\": \"sc:Canvas\"}", canvases)) + "]}]}";
        var src = new FakeSource(r => r.RequestUri!.AbsoluteUri switch
        {
            "https://gallica.bnf.fr/iiif/ark:/12148/btv1b8500123x/manifest.json" => Ok(Manifest(2)),
            "https://gallica.bnf.fr/iiif/ark:/12148/btv1b0000001/manifest.json" => Ok(Manifest(1)),
            _ => null,
        });
        var bnf = new BnfGallicaClient(src.Client());

        const string b = "https://gallica.bnf.fr/iiif/ark:/12148/btv1b8500123x";
        // The two faces are the full native images of canvases f1 and f2 under the IIIF path of
        // the ark.
        Assert.Equal(new BnfFaces("btv1b8500123x", b + "/f1/full/full/0/native.jpg", b + "/f2/full/full/0/native.jpg"),
            await bnf.GetFacesAsync("btv1b8500123x"));
        // A manifest with only one canvas gives no faces at all, not a single face.
        Assert.Null(await bnf.GetFacesAsync("btv1b0000001"));
    }

    [Fact]
    public async Task A_429_is_asked_again_after_its_retry_after()
    {
        // Only the first call gets the 429, and every call after it succeeds.
        var calls = 0;
        var src = new FakeSource(_ => calls++ == 0
            ? new HttpResponseMessage(HttpStatusCode.TooManyRequests) { Headers = { RetryAfter = new RetryConditionHeaderValue(TimeSpan.Zero) } }
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent([1, 2, 3]) });
        var watch = System.Diagnostics.Stopwatch.StartNew();

        var bytes = await new BnfGallicaClient(src.Client()).DownloadBytesAsync("https://gallica.bnf.fr/iiif/ark:/12148/btv1b8500123x/f1/full/full/0/native.jpg");

        Assert.Equal(new byte[] { 1, 2, 3 }, bytes);
        // Exactly one retry is made: two requests in all.
        Assert.Equal(2, src.Requests.Count);
        // Retry-After (0 s) is used rather than the 4 s backoff.
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(3));
    }
}
