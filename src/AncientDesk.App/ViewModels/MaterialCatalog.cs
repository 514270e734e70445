namespace AncientDesk.App.ViewModels;

/// <summary>Métaux du catalogue, dans l'ordre noble → commun.</summary>
public static class MaterialCatalog
{
    /// <summary>
    /// Array order is the noble-to-common ranking, so inserting a metal means placing it at its
    /// rank, not appending.
    /// </summary>
    public static readonly string[] All =
        ["Or", "Électrum", "Argent", "Billon", "Fourrée", "Bronze", "Orichalque", "Cuivre", "Potin", "Étain", "Plomb"];
}
