/*
 * Maps raw Nomisma facet strings, either metal codes and English metal words or denomination
 * names, to French labels through two fixed lookup tables. Both tables ignore case, and each
 * public method trims its input before the lookup.
 */
namespace AncientDesk.Import.Nomisma;

/// <summary>Normalise les valeurs brutes Nomisma (facettes) en libellés français.</summary>
public static class NumismaticNormalizer
{
    /// <summary>
    /// Short codes and English names share labels, e.g. ar and silver both give Argent.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> Materials =
        new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["ar"] = "Argent", ["av"] = "Or", ["ae"] = "Bronze", ["aes"] = "Bronze",
            ["el"] = "Électrum", ["bi"] = "Billon", ["pb"] = "Plomb", ["or"] = "Orichalque",
            ["cu"] = "Cuivre",
            ["silver"] = "Argent", ["gold"] = "Or", ["bronze"] = "Bronze", ["copper"] = "Cuivre",
            ["lead"] = "Plomb", ["billon"] = "Billon", ["electrum"] = "Électrum",
            ["potin"] = "Potin", ["tin"] = "Étain"
        };

    /// <summary>
    /// Keys may contain a space, as in quarter stater; drachm and drachma both give Drachme, and
    /// unit gives Bronze.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> Denominations =
        new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            ["denarius"] = "Denier", ["aureus"] = "Aureus", ["sestertius"] = "Sesterce",
            ["dupondius"] = "Dupondius", ["as"] = "As", ["antoninianus"] = "Antoninien",
            ["quinarius"] = "Quinaire", ["semis"] = "Semis", ["quadrans"] = "Quadrans",
            ["solidus"] = "Solidus", ["follis"] = "Follis", ["nummus"] = "Nummus",
            ["siliqua"] = "Silique", ["miliarense"] = "Miliarensis", ["tremissis"] = "Trémissis",
            ["stater"] = "Statère", ["quarter stater"] = "Quart de statère", ["drachm"] = "Drachme",
            ["drachma"] = "Drachme", ["hemidrachm"] = "Hémidrachme", ["tetradrachm"] = "Tétradrachme",
            ["obol"] = "Obole", ["unit"] = "Bronze"
        };

    /// <summary>
    /// Null or blank input comes back as given. A value not in the table comes back untrimmed and
    /// untranslated, while " AR " gives Argent.
    /// </summary>
    public static string Material(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return raw;
        return Materials.TryGetValue(raw.Trim(), out var v) ? v : raw;
    }

    /// <summary>
    /// The rules are the same as for Material: "Quarter Stater" gives Quart de statère, and an
    /// unlisted name such as nummi comes back unchanged.
    /// </summary>
    public static string Denomination(string raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return raw;
        return Denominations.TryGetValue(raw.Trim(), out var v) ? v : raw;
    }
}
