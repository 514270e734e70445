namespace AncientDesk.Import.Numista;

/// <summary>Un type dans la liste paginée /types de l'API Numista v3.</summary>
public record NumistaTypeSummary(int Id, string? Title, string? IssuerCode, string? IssuerName, int? MinYear, int? MaxYear);

/// <summary>Référence de catalogue d'un type (code du catalogue, numéro).</summary>
public record NumistaReference(string Catalogue, string Number);
