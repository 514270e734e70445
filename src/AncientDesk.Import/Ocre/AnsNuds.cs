namespace AncientDesk.Import.Ocre;

/// <summary>
/// ANS NUDS type metadata — the `.xml` Collections API document. Just the
/// dossier-shaping subset: Authority/Region/Mint group coins; the
/// obverse/reverse sides carry their own legend/type. State (corpname) and
/// authority (persname) are separate fields.
/// </summary>
public record AnsNuds(
    string? Denomination,   // drachm, denarius…
    string? Material,       // AR, AV, AE
    string? Authority,      // typeDesc authority persname
    string? State,          // state/polity corporation name
    string? Region,         // geogname role=region
    string? Mint,           // geogname role=mint
    string? ObverseLegend,  // obverse legend
    string? ObverseType,    // obverse type/description
    string? ReverseLegend,  // reverse legend
    string? ReverseType,    // reverse type/description
    int? DateFrom,          // fromDate/@standardDate, else date/@standardDate
    int? DateTo);           // toDate/@standardDate, else date/@standardDate
