/*
 * Tests OcreClient's Atom paging and JSON-LD fetch, and AnsCollectionClient's search, specimen
 * reading and NUDS parsing, all against FakeSource. Ans serves a three-object collection in which
 * 1944.100.1 is not served, 1944.100.2 lacks a reverse and 1944.100.3 is complete. This forces the
 * search to walk past the first two objects. Specimen builds the JSON-LD @graph each object
 * returns.
 */
using AncientDesk.Import.Ocre;
using Xunit;
using static AncientDesk.Tests.Import.FakeSource;

namespace AncientDesk.Tests.Import;

public class OcreAnsTests
{
    [Fact]
    public async Task Ocre_type_ids_run_over_feed_pages_keep_each_id_once_and_stop_on_an_empty_page()
    {
        const string Id = "http://numismatics.org/ocre/id/";
        // Keys are the start values the client asks for. A start not listed here makes the
        // dictionary lookup throw, so the client must ask for 0, 2 and then 4.
        var pages = new Dictionary<string, string[]>
        {
            ["0"] = [Id + "ric.1(2).aug.1a", Id + "ric.1(2).aug.1b"],
            ["2"] = [Id + "RIC.1(2).AUG.1B", Id + "ric.1(2).aug.2"],
            ["4"] = [],
        };
        var src = new FakeSource(r => r.RequestUri!.AbsolutePath == "/ocre/feed/" && Query(r.RequestUri)["q"] == "Augustus"
            ? Ok(Atom(pages[Query(r.RequestUri)["start"]!])) : null);
        // throttleMs 0 keeps the paging from pausing between requests.
        var ocre = new OcreClient(src.Client(), throttleMs: 0);

        // The upper-case repeat of aug.1b is dropped as a duplicate, ids are stripped of the OCRE
        // prefix, and the empty page at start 4 ends the run.
        Assert.Equal(new[] { "ric.1(2).aug.1a", "ric.1(2).aug.1b", "ric.1(2).aug.2" }, await ocre.GetTypeIdsAsync("Augustus", 10));
        Assert.Equal(3, src.Requests.Count);
        // Once max is reached no further page is asked for.
        Assert.Equal(new[] { "ric.1(2).aug.1a" }, await ocre.GetTypeIdsAsync("Augustus", 1));
        // Reaching max on the first page costs exactly one more request.
        Assert.Equal(4, src.Requests.Count);
    }

    [Fact]
    public async Task Ocre_record_is_the_same_json_ld_by_id_and_by_uri()
    {
        const string uri = "https://numismatics.org/ocre/id/ric.1(2).aug.207";
        // Only the .jsonld form of the URI is served.
        var src = new FakeSource(r => r.RequestUri!.AbsoluteUri == uri + ".jsonld" ? Ok($$"""{"@id":"{{uri}}"}""") : null);
        var ocre = new OcreClient(src.Client());

        var byId = await ocre.GetRecordJsonLdAsync("ric.1(2).aug.207");
        Assert.Contains(uri, byId);
        // Asking by URI, with or without the .jsonld suffix, reaches the same document as asking
        // by id.
        Assert.Equal(byId, await ocre.GetRecordJsonLdByUriAsync(uri));
        Assert.Equal(byId, await ocre.GetRecordJsonLdByUriAsync(uri + ".jsonld"));
    }

    /// <summary>A specimen @graph: the object node, its obverse (thumbnail only) and, if asked, its reverse.</summary>
    static string Specimen(string id, bool withReverse)
    {
        var obj = "http://numismatics.org/collection/" + id;
        // The reverse node carries both a depiction and a thumbnail, so the test can check which
        // one wins.
        var reverse = withReverse
            ? $$$""",{"@id":"{{{obj}}}#reverse","foaf:depiction":[{"@id":"https://img.test/{{{id}}}.rev.jpg"}],"foaf:thumbnail":{"@id":"https://img.test/t.jpg"}}"""
            : "";
        return $$$"""
            {"@graph":[
              {"@id":"{{{obj}}}","nmo:hasTypeSeriesItem":{"@id":"http://numismatics.org/ocre/id/ric.1(2).aug.207"},
               "nmo:hasWeight":{"@value":"3.82"},"nmo:hasDiameter":[{"@value":"19.5"}],"nmo:hasAxis":{"@value":"6"}},
              {"@id":"{{{obj}}}#obverse","foaf:thumbnail":{"@id":"https://img.test/{{{id}}}.obv.jpg"}}{{{reverse}}}
            ]}
            """;
    }

    /// <summary>
    /// Matches on the path only. The search feed also requires the exact query, and 1944.100.1
    /// falls through to a 404.
    /// </summary>
    static FakeSource Ans() => new(r => r.RequestUri!.AbsolutePath switch
    {
        "/search/feed/" when Query(r.RequestUri)["q"] == "augustus denarius" => Ok(Atom("http://numismatics.org/collection/1944.100.1",
            "http://numismatics.org/collection/1944.100.2", "http://numismatics.org/collection/1944.100.3")),
        "/collection/1944.100.2.jsonld" => Ok(Specimen("1944.100.2", withReverse: false)),
        "/collection/1944.100.3.jsonld" => Ok(Specimen("1944.100.3", withReverse: true)),
        "/collection/1944.100.3.xml" => Ok(Nuds),
        _ => null,
    });

    [Fact]
    public async Task Ans_search_skips_failing_and_faceless_objects_for_the_first_typed_specimen_with_faces()
    {
        var ans = new AnsCollectionClient(Ans().Client());

        // The limit of 2 keeps the first two feed ids, with the collection prefix removed.
        Assert.Equal(new[] { "1944.100.1", "1944.100.2" }, await ans.SearchObjectIdsAsync("augustus denarius", 2));
        // 1944.100.1 answers 404 and 1944.100.2 has no reverse; the depiction wins over the thumbnail.
        Assert.Null(await ans.GetSpecimenAsync("1944.100.2"));
        // The obverse comes from its thumbnail, as that is all it has. The type id is the tail of
        // hasTypeSeriesItem, the diameter is the first element of its array, the axis is read as
        // an integer, and the full type URI comes last.
        Assert.Equal(
            new AnsSpecimen("1944.100.3", "https://img.test/1944.100.3.obv.jpg", "https://img.test/1944.100.3.rev.jpg",
                "ric.1(2).aug.207", 3.82m, 19.5m, 6, "http://numismatics.org/ocre/id/ric.1(2).aug.207"),
            await ans.FindTypedWithFacesAsync("augustus denarius"));
    }

    const string Nuds = """
        <nuds xmlns="http://nomisma.org/nuds" xmlns:xlink="http://www.w3.org/1999/xlink">
          <descMeta><typeDesc>
            <date standardDate="4">AD 4</date><fromDate standardDate="-2">2 BC</fromDate>
            <denomination>denarius</denomination><material>ar</material>
            <authority><persname xlink:role="authority"> Augustus </persname><corpname xlink:role="issuer">Roman Empire</corpname></authority>
            <geographic><geogname xlink:role="Mint">Lugdunum</geogname><geogname xlink:role="region">Gaul</geogname></geographic>
            <obverse><legend>CAESAR AVGVSTVS DIVI F PATER PATRIAE</legend><type><description>Laureate head right</description></type></obverse>
            <reverse><legend> </legend><type><description>Gaius and Lucius standing facing</description></type></reverse>
          </typeDesc></descMeta>
        </nuds>
        """;

    [Fact]
    public async Task Ans_nuds_record_is_fetched_and_parsed()
    {
        // The record is fetched from the object's .xml URL.
        var xml = await new AnsCollectionClient(Ans().Client()).GetNudsXmlAsync("1944.100.3");

        // Roles match whatever their case, the first corpname stands in for a missing state, a blank
        // legend is null and the missing toDate falls back on <date>.
        Assert.Equal(
            new AnsNuds("denarius", "ar", "Augustus", "Roman Empire", "Gaul", "Lugdunum",
                "CAESAR AVGVSTVS DIVI F PATER PATRIAE", "Laureate head right", null, "Gaius and Lucius standing facing", -2, 4),
            AnsNudsParser.Parse(xml));
    }
}
