namespace AncientDesk.Import.Numista;

/// <summary>Fiche de type Numista (endpoint /types/{id} de l'API v3).</summary>
public record NumistaTypeDetail(
    int Id, string Url, string? Title,
    string? IssuerCode, string? IssuerName,
    int? MinYear, int? MaxYear,
    string? Denomination, string? Composition,
    double? Size, double? Weight,
    string? ObverseDescription, string? ObverseLettering,
    string? ReverseDescription, string? ReverseLettering,
    string? Comments,
    IReadOnlyList<NumistaReference> References,
    // Illustrations — `picture` est une URL d'image directe (CDN, sans clé API).
    // Licence affichée par le site : droits + licence de la photo.
    string? ObversePictureUrl = null, string? ObversePictureCopyright = null,
    string? ObversePictureCopyrightUrl = null,
    string? ReversePictureUrl = null, string? ReversePictureCopyright = null,
    string? ReversePictureCopyrightUrl = null,
    string? ObversePictureLicenseName = null, string? ObversePictureLicenseUrl = null,
    string? ReversePictureLicenseName = null, string? ReversePictureLicenseUrl = null);
