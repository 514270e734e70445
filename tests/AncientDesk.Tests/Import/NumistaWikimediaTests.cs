/*
 * Tests the Numista API client, the two Numista licence classifiers, and the Wikimedia Commons
 * client with its commercial whitelist. The Numista fake serves a body only when the request
 * carries the Numista-API-Key header with the expected key, so a request without the key gets a
 * 404. The theories pair licence strings with the French label and the flags they must map to.
 */
using AncientDesk.Import.Numista;
using AncientDesk.Import.Wikimedia;
using Xunit;
using static AncientDesk.Tests.Import.FakeSource;

namespace AncientDesk.Tests.Import;

public class NumistaWikimediaTests
{
    /// <summary>The Numista API: answers only requests that carry the key.</summary>
    static FakeSource Numista(Func<Uri, string?> body) => new(r =>
        r.Headers.TryGetValues("Numista-API-Key", out var key) && key.Single() == "test-key" && body(r.RequestUri!) is { } b
            ? Ok(b) : null);

    [Fact]
    public async Task Numista_search_lists_the_issuer_types_and_total()
    {
        // The expected URL fixes the query the client builds: coin category, issuer, count=50, the
        // page asked for and lang=fr.
        var src = Numista(u => u.AbsoluteUri == "https://api.numista.com/v3/types?category=coin&issuer=gaule&count=50&page=2&lang=fr"
            ? """
              {"count":123,"types":[
                {"id":101,"title":"Denier &quot;au cavalier&quot;","issuer":{"code":"gaule","name":"Gaule"},"min_year":-80,"max_year":-50},
                {"title":"Potin sans id"}]}
              """ : null);

        // The key given here must reach the request header, or the fake answers 404.
        var (items, total) = await new NumistaClient(src.Client(), "test-key").SearchByIssuerAsync("gaule", page: 2);

        Assert.Equal(123, total);
        // HTML entities in titles are decoded. A type without an id gets 0, and a missing issuer
        // or missing years give nulls.
        Assert.Equal(new[]
        {
            new NumistaTypeSummary(101, "Denier \"au cavalier\"", "gaule", "Gaule", -80, -50),
            new NumistaTypeSummary(0, "Potin sans id", null, null, null, null),
        }, items);
    }

    [Fact]
    public async Task Numista_type_detail_decodes_entities_keeps_complete_references_and_a_failed_request_gives_null()
    {
        // Of the four references, only the first has both a catalogue code and a number. The
        // others lack a number, lack a catalogue, or have a blank code.
        var src = Numista(u => u.AbsoluteUri == "https://api.numista.com/v3/types/42?lang=fr"
            ? """
              {"id":42,"url":"https://fr.numista.com/42","title":"Auguste &amp; ses petits-fils",
               "value":{"currency":{"name":"Denier"}},"composition":{"text":"Argent"},"size":19.5,"weight":3.82,
               "obverse":{"description":"T&ecirc;te laur&eacute;e","lettering":"CAESAR AVGVSTVS","picture":"https://cdn.test/42o.jpg",
                          "picture_copyright":"CNG","picture_license_name":"CC BY-SA 3.0"},
               "references":[{"catalogue":{"code":"RIC"},"number":"207"},{"catalogue":{"code":"BMC"}},{"number":"12"},
                             {"catalogue":{"code":" "},"number":"3"}]}
              """ : null);
        var numista = new NumistaClient(src.Client(), "test-key");

        var d = await numista.GetTypeAsync(42);

        Assert.NotNull(d);
        // The denomination comes from value.currency.name and the composition from
        // composition.text, and entities such as &ecirc; and &amp; are decoded.
        Assert.Equal(("Auguste & ses petits-fils", "Tête laurée", "Denier", "Argent", 3.82, "CC BY-SA 3.0"),
            (d.Title, d.ObverseDescription, d.Denomination, d.Composition, d.Weight, d.ObversePictureLicenseName));
        // The JSON has no reverse, so its description is null.
        Assert.Null(d.ReverseDescription);
        // Only the complete reference survives; incomplete ones are dropped, not kept half-filled.
        Assert.Equal(new[] { new NumistaReference("RIC", "207") }, d.References);
        // Type 43 is not served, and the 404 comes back as null.
        Assert.Null(await numista.GetTypeAsync(43));
    }

    /// <summary>
    /// ClassifyByName drops the version for CC BY and BY-SA ("CC BY 4.0" becomes "CC BY"). NC, ND,
    /// GFDL and blank names fall back to all rights reserved.
    /// </summary>
    [Theory]
    [InlineData("Domaine public (CC0)", "Domaine public (CC0)", true)]
    [InlineData("CC BY 4.0", "CC BY", true)]
    [InlineData("CC BY-SA 4.0", "CC BY-SA", true)]
    [InlineData("CC BY-NC-SA 4.0", "Tous droits réservés", false)]
    [InlineData("CC BY-ND 2.0", "Tous droits réservés", false)]
    [InlineData("GFDL", "Tous droits réservés", false)]
    [InlineData(" ", "Tous droits réservés", false)]
    public void Numista_licence_name_is_classified(string name, string expected, bool free)
    {
        var info = NumistaLicense.ClassifyByName(name);
        // For these names, commercial use and free reuse are always set together.
        Assert.Equal((expected, free, free), (info.LicenseName, info.CommercialUseAllowed, info.IsFreelyReusable));
    }

    /// <summary>
    /// Classify looks for the licence inside a free credit line and keeps its version, so "cc-by
    /// 3.0" gives CC BY 3.0 with its deed URL. A bare CC BY is taken as 4.0. Unlike ClassifyByName,
    /// a credit that names CC BY-SA is classed as all rights reserved, with no URL.
    /// </summary>
    [Theory]
    [InlineData("© CNG, cc-by 3.0", "CC BY 3.0", "https://creativecommons.org/licenses/by/3.0/")]
    [InlineData("Photo: J. Doe, CC BY", "CC BY 4.0", "https://creativecommons.org/licenses/by/4.0/")]
    [InlineData("public domain", "Domaine public (CC0)", "https://creativecommons.org/publicdomain/zero/1.0/")]
    [InlineData("CC BY-SA 4.0 J. Doe", "Tous droits réservés", null)]
    [InlineData("cc by-nc, Numista", "Tous droits réservés", null)]
    [InlineData("© Classical Numismatic Group", "Tous droits réservés", null)]
    public void Numista_credit_line_is_classified(string credit, string expected, string? url)
    {
        var info = NumistaLicense.Classify(credit);
        Assert.Equal((expected, url), (info.LicenseName, info.LicenseUrl));
    }

    [Fact]
    public async Task Wikimedia_search_reads_files_with_their_licence_and_no_query_block_gives_none()
    {
        // Only api.php with gsrlimit 5 is answered. Any search other than "Roman denarius" gets a
        // reply with no query block.
        var src = new FakeSource(r => Query(r.RequestUri!) is var q && r.RequestUri!.AbsolutePath == "/w/api.php" && q["gsrlimit"] == "5"
            ? Ok(q["gsrsearch"] != "Roman denarius" ? """{"batchcomplete":""}""" : """
                {"query":{"pages":{
                  "101":{"title":"File:Denarius.jpg","imageinfo":[{"url":"https://upload.test/d.jpg","thumburl":"https://upload.test/600px-d.jpg",
                    "descriptionurl":"https://commons.test/File:Denarius.jpg","extmetadata":{
                      "LicenseShortName":{"value":"CC BY-SA 4.0"},"LicenseUrl":{"value":"https://creativecommons.org/licenses/by-sa/4.0"},
                      "Artist":{"value":"<a href=\"//x\">Classical Numismatic Group</a> &amp; co"},"Credit":{"value":"<span> </span>"}}}]},
                  "102":{"title":"File:Missing.jpg"}}}}
                """) : null);
        var wiki = new WikimediaClient(src.Client());

        // Page 102 has no imageinfo and is dropped, which leaves a single image.
        var image = Assert.Single(await wiki.SearchAsync("Roman denarius", 5));
        // The thumbnail URL is used rather than the full file. Artist has its HTML stripped and
        // &amp; decoded, and a credit that is only whitespace once stripped becomes null.
        Assert.Equal(("File:Denarius.jpg", "https://upload.test/600px-d.jpg", "CC BY-SA 4.0", "Classical Numismatic Group & co", null),
            (image.Title, image.ThumbUrl, image.LicenseShortName, image.Artist, image.CreditLine));
        // CC BY-SA is not on the commercial whitelist, but it still requires attribution.
        Assert.False(image.IsCommercialWhitelisted);
        Assert.True(image.RequiresAttribution);
        // A reply without a query block gives an empty list, not an error.
        Assert.Empty(await wiki.SearchAsync("nothing", 5));
    }

    /// <summary>
    /// Versioned CC BY, CC0, "Public domain" and "PD" pass. "PD-old", share-alike, non-commercial,
    /// GFDL and null do not.
    /// </summary>
    [Theory]
    [InlineData("CC BY 4.0", true)]
    [InlineData("CC0", true)]
    [InlineData("Public domain", true)]
    [InlineData("PD", true)]
    [InlineData("PD-old", false)]
    [InlineData("CC BY-SA 3.0", false)]
    [InlineData("CC BY-NC 2.0", false)]
    [InlineData("GFDL", false)]
    [InlineData(null, false)]
    public void Commercial_whitelist_takes_public_domain_cc0_and_cc_by_only(string? licence, bool allowed) =>
        Assert.Equal(allowed, LicenseWhitelist.IsAllowed(licence));
}
