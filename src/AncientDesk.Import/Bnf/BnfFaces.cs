namespace AncientDesk.Import.Bnf;

/// <summary>URLs IIIF des deux faces (avers/revers) pour une notice BnF.</summary>
public record BnfFaces(string GallicaArk, string ObverseUrl, string ReverseUrl);
