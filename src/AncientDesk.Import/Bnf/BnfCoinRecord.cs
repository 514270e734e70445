namespace AncientDesk.Import.Bnf;

/// <summary>Description d'une monnaie gauloise issue du catalogue BnF 'Monnaie gauloise - Type ...', normalisée française.</summary>
public record BnfCoinRecord(
    string ArkCb,        // ark:/12148/cb414291169
    string Title,        // "Monnaie gauloise - Type dit de l'Agar - AMBIANI - Bronze"
    string Denomination,
    string Metal,
    string TribeFr,
    string TypeName,
    int? DateFrom,
    int? DateTo,
    decimal? DiameterMm);
