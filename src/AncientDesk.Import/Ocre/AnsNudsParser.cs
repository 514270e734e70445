using System.Globalization;
using System.Xml.Linq;

namespace AncientDesk.Import.Ocre;

/// <summary>
/// Pure parser: the numismatics.org `.xml` endpoint is NUDS. A pure
/// XML→record function with no DB or network.
/// </summary>
public static class AnsNudsParser
{
    public static AnsNuds Parse(string xml)
    {
        var root = XDocument.Parse(xml).Root;
        // A missing typeDesc leaves every field null instead of throwing. Only malformed XML
        // throws, from XDocument.Parse.
        var typeDesc = Descendants(root, "typeDesc").FirstOrDefault();

        // Authority block: role="authority" persname + role="state" corpname;
        // the authority is optional in NUDS (some types give only a state).
        var authority = Descendants(typeDesc, "authority").FirstOrDefault();
        var authorityName = Descendants(authority, "persname")
            .FirstOrDefault(e => RoleIs(e, "authority"))?.Value?.Trim();
        // Uses the first corpname of any role when none is marked state. With no authority block,
        // both this and the authority name are null.
        var state = Descendants(authority, "corpname")
            .FirstOrDefault(e => RoleIs(e, "state"))?.Value?.Trim()
            ?? Descendants(authority, "corpname").FirstOrDefault()?.Value?.Trim();

        // geogname roles: region and mint.
        var region = Descendants(typeDesc, "geogname")
            .FirstOrDefault(e => RoleIs(e, "region"))?.Value?.Trim();
        var mint = Descendants(typeDesc, "geogname")
            .FirstOrDefault(e => RoleIs(e, "mint"))?.Value?.Trim();

        // Obverse/Reverse: legend + type description.
        var obverse = Descendants(typeDesc, "obverse").FirstOrDefault();
        var reverse = Descendants(typeDesc, "reverse").FirstOrDefault();

        // Date range: prefer the explicit fromDate/toDate standardDates, else
        // fall back to <date>.
        var range = ParseDates(typeDesc);

        return new AnsNuds(
            Denomination: ChildText(typeDesc, "denomination"),
            Material: ChildText(typeDesc, "material"),
            Authority: authorityName,
            State: state,
            Region: region,
            Mint: mint,
            ObverseLegend: ChildText(obverse, "legend"),
            ObverseType: TypeDescription(obverse),
            ReverseLegend: ChildText(reverse, "legend"),
            ReverseType: TypeDescription(reverse),
            DateFrom: range.From,
            DateTo: range.To);
    }

    /// Each bound takes its own standardDate (fromDate/toDate), else the one
    /// on <date>.
    private static (int? From, int? To) ParseDates(XElement? typeDesc)
    {
        var date = Descendants(typeDesc, "date").FirstOrDefault();
        var fromDate = Descendants(typeDesc, "fromDate").FirstOrDefault();
        var toDate = Descendants(typeDesc, "toDate").FirstOrDefault();
        // Each bound falls back on its own. A lone <date standardDate="-44"> gives (-44, -44), and
        // fromDate alone gives From from fromDate and To from date.
        int? from = Std(fromDate) ?? Std(date);
        int? to = Std(toDate) ?? Std(date);
        return (from, to);
    }

    private static int? Std(XElement? el)
    {
        if (el is null) return null;
        var attr = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "standardDate")?.Value;
        // standardDate must be a plain integer. A full date such as "-0044-03-15" fails to parse
        // and gives null.
        return int.TryParse(attr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
    }

    // ── helpers ──────────────────────────────────────────────

    private static string? TypeDescription(XElement? face) =>
        ChildText(Descendants(face, "type").FirstOrDefault(), "description");

    /// <summary>
    /// Role values match case-insensitively, so "Mint" and "mint" both count.
    /// </summary>
    private static bool RoleIs(XElement e, string role) =>
        e.Attributes().Any(a => a.Name.LocalName == "role"
            && string.Equals(a.Value, role, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Matches on local name only, so the document's namespace doesn't matter. A null element
    /// yields an empty sequence, which lets the lookups in Parse chain without null checks.
    /// </summary>
    private static IEnumerable<XElement> Descendants(XElement? el, string localName) =>
        el is null ? [] : el.Descendants().Where(e => e.Name.LocalName == localName);

    private static string? ChildText(XElement? el, string localName)
    {
        // Takes the first match at any depth, not just a direct child. Text that is empty or only
        // whitespace becomes null.
        var t = el?.Descendants().FirstOrDefault(e => e.Name.LocalName == localName)?.Value;
        return string.IsNullOrWhiteSpace(t) ? null : t.Trim();
    }
}
