namespace AncientDesk.Import.Ocre;

/// <summary>
/// One physical specimen of an OCRE coin type: obverse/reverse image URLs
/// together with metrology data.
/// </summary>
public record AnsSpecimen(
    string ObjectId,
    string ObverseUrl,
    string ReverseUrl,
    string OcreTypeId,
    decimal? WeightGrams,
    decimal? DiameterMm,
    int? AxisHours,
    string? TypeSeriesUri = null);
