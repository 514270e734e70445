/*
 * Converts stored French catalogue terms (materials, denominations, authorities, regions, periods,
 * coin cultures and era suffixes) to English for display, and converts English display text back
 * to the stored French values. Display methods go through Translate or Material. These check
 * English on every call and return the input when French is active or when no entry matches. Input
 * methods go through Back, which uses reverse tables built once from the English tables when the
 * type initializes. Regions and periods have no reverse table, so they are display-only. The
 * methods ending in English ignore the active language and return null on a miss.
 */
using AncientDesk.Core.Entities;

namespace AncientDesk.Core;

/// <summary>
/// Catalogue vocabulary in English, following <see cref="CoinType.IsEnglishProvider"/>
/// (checked on each call, so switching language is immediate).
/// Materials, denominations and authorities are translated for display and mapped
/// back to their stored French values on input.
/// </summary>
public static class CatalogTerms
{
    /// <summary>
    /// A missing provider counts as French, so the class works before CoinType.IsEnglishProvider is
    /// set; the delegate is invoked again on every read.
    /// </summary>
    public static bool English => CoinType.IsEnglishProvider?.Invoke() ?? false;

    private static readonly Dictionary<string, string> MaterialsEn =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Or"] = "Gold",
            ["Électrum"] = "Electrum",
            ["Argent"] = "Silver",
            ["Billon"] = "Billon",
            ["Fourrée"] = "Plated (fourrée)",
            ["Bronze"] = "Bronze",
            ["Orichalque"] = "Orichalcum",
            ["Orichalcum"] = "Orichalcum",
            ["Cuivre"] = "Copper",
            ["Potin"] = "Potin",
            ["Étain"] = "Tin",
            ["Plomb"] = "Lead",
            ["Plomb-étain"] = "Lead-tin",
        };

    /// <summary>
    /// Denomination capitalizes whatever comes out of this table, so a lowercase stored "denier"
    /// displays as "Denarius" in English and as "Denier" in French.
    /// </summary>
    private static readonly Dictionary<string, string> DenominationsEn =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Denier"] = "Denarius",
            ["Quinaire"] = "Quinarius",
            ["Antoninien"] = "Antoninianus",
            ["Silique"] = "Siliqua",
            ["Sesterce"] = "Sestertius",
            ["Trémissis"] = "Tremissis",
            ["Statère"] = "Stater",
            ["Quart de statère"] = "Quarter stater",
            ["Tétradrachme"] = "Tetradrachm",
            ["Didrachme"] = "Didrachm",
            ["Drachme"] = "Drachm",
            ["Hémidrachme"] = "Hemidrachm",
            ["Obole"] = "Obol",
        };

    /// <summary>
    /// Each English value here is distinct, so Reverse keeps a back-mapping for every authority.
    /// </summary>
    private static readonly Dictionary<string, string> AuthoritiesEn =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["République romaine"] = "Roman Republic",
            ["Incertaines, Tribus de Gaule celtique"] = "Uncertain tribes of Celtic Gaul",
            ["Aduatuques"] = "Aduatuci",
            ["Ambiens"] = "Ambiani",
            ["Andécaves"] = "Andecavi",
            ["Arvernes"] = "Arverni",
            ["Atrébates"] = "Atrebates",
            ["Aulerques"] = "Aulerci",
            ["Aulerques Cénomans"] = "Aulerci Cenomani",
            ["Aulerques Diablintes"] = "Aulerci Diablintes",
            ["Aulerques Éburovices"] = "Aulerci Eburovices",
            ["Bellovaques"] = "Bellovaci",
            ["Bituriges"] = "Bituriges",
            ["Cadurques"] = "Cadurci",
            ["Calètes"] = "Caleti",
            ["Éburons"] = "Eburones",
            ["Éduens"] = "Aedui",
            ["Leuques"] = "Leuci",
            ["Lexoviens"] = "Lexovii",
            ["Lingons"] = "Lingones",
            ["Lémovices"] = "Lemovices",
            ["Médiomatriques"] = "Mediomatrici",
            ["Ménapiens"] = "Menapii",
            ["Morins"] = "Morini",
            ["Namnètes"] = "Namnetes",
            ["Nerviens"] = "Nervii",
            ["Osismes"] = "Osismii",
            ["Pétrocores"] = "Petrocorii",
            ["Pictons"] = "Pictones",
            ["Rèmes"] = "Remi",
            ["Rutènes"] = "Ruteni",
            ["Santons"] = "Santones",
            ["Ségusiaves"] = "Segusiavi",
            ["Sénons"] = "Senones",
            ["Séquanes"] = "Sequani",
            ["Suessions"] = "Suessiones",
            ["Trévires"] = "Treveri",
            ["Turons"] = "Turones",
            ["Vénètes"] = "Veneti",
            ["Véliocasses"] = "Veliocasses",
            ["Volques Arécomiques"] = "Volcae Arecomici",
            ["Volques Tectosages"] = "Volcae Tectosages",
        };

    /// <summary>
    /// Only one region is known; any other region is shown exactly as stored.
    /// </summary>
    private static readonly Dictionary<string, string> RegionsEn =
        new(StringComparer.OrdinalIgnoreCase) { ["Gaule"] = "Gaul" };

    /// <summary>
    /// Used only by Period; periods have no reverse lookup.
    /// </summary>
    private static readonly Dictionary<string, string> PeriodsEn =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["République romaine"] = "Roman Republic",
            ["Haut-Empire"] = "Early Empire",
            ["Bas-Empire"] = "Late Empire",
            ["Gauloises"] = "Gaulish",
            ["Inconnu"] = "Unknown",
        };

    /// <summary>French material name → English; the input unchanged when unknown or when French is active.</summary>
    public static string Material(string french) =>
        string.IsNullOrWhiteSpace(french) || !English ? french :
        french.Trim() is var key && MaterialsEn.TryGetValue(key, out var en) ? en :
        key.StartsWith("Or ", StringComparison.OrdinalIgnoreCase) && key.EndsWith('‰') ?
        // Gold with a fineness: "Or 87,5‰" → "Gold 87.5‰".
        "Gold " + key[3..].Replace(',', '.') : french;

    /// <summary>
    /// Capitalize runs after Translate, so it also applies in French mode and to unknown values;
    /// null and "" come back unchanged.
    /// </summary>
    public static string Denomination(string french) =>
        Capitalize(Translate(DenominationsEn, french));

    // Upper-cases the first letter and leaves the rest as it is.
    private static string Capitalize(string s) =>
        string.IsNullOrEmpty(s) || char.IsUpper(s[0]) ? s
        : char.ToUpperInvariant(s[0]) + s[1..];

    /// <summary>
    /// Falls back to the stored French name when the tribe is not in AuthoritiesEn, so "Carnutes"
    /// displays unchanged in both languages.
    /// </summary>
    public static string Authority(string french) => Translate(AuthoritiesEn, french);

    /// <summary>Period badge keys are French; unknown or empty keys stay as they are.</summary>
    public static string Period(string frenchKey) => Translate(PeriodsEn, frenchKey) ?? frenchKey;

    /// <summary>
    /// Matching ignores case and surrounding spaces, so "gaule " displays as "Gaul" in English.
    /// </summary>
    public static string Region(string french) => Translate(RegionsEn, french);

    /// <summary>French material name → English whatever the active language; null when unknown.</summary>
    public static string MaterialEnglish(string french) =>
        french == null || !MaterialsEn.TryGetValue(french.Trim(), out var en) ? null : en;

    /// <summary>
    /// Unlike Denomination, this neither capitalizes nor falls back to the input: an unknown name
    /// gives null.
    /// </summary>
    public static string DenominationEnglish(string french) =>
        french == null || !DenominationsEn.TryGetValue(french.Trim(), out var en) ? null : en;

    /// <summary>
    /// Trims and ignores case like Translate, but returns null instead of the input on a miss,
    /// whatever the active language.
    /// </summary>
    public static string AuthorityEnglish(string french) =>
        french == null || !AuthoritiesEn.TryGetValue(french.Trim(), out var en) ? null : en;

    /// <summary>Display form (in the active language) back to the stored French value.</summary>
    public static string AuthorityFromDisplay(string display) => Back(AuthoritiesFr, display);

    /// <summary>
    /// Inverse of Material. The fineness branch runs only in English mode, and only for text that
    /// starts with "Gold " and ends with ‰. Everything else goes through Back, so "Silver" gives
    /// "Argent" and an unknown label comes back as typed.
    /// </summary>
    public static string MaterialFromDisplay(string display) =>
        English && display?.Trim() is { } key && key.StartsWith("Gold ", StringComparison.OrdinalIgnoreCase) && key.EndsWith('‰') ?
        // Gold with a fineness, as Material displays it: "Gold 87.5‰" → "Or 87,5‰".
        "Or " + key[5..].Replace('.', ',') : Back(MaterialsFr, display);

    /// <summary>
    /// Case-insensitive, so "tetradrachm" gives "Tétradrachme"; in French mode the input is
    /// returned as is.
    /// </summary>
    public static string DenominationFromDisplay(string display) => Back(DenominationsFr, display);

    /// <summary>Coin culture label in the active language.</summary>
    public static string Culture(CoinCulture culture) => English ? culture switch
    {
        CoinCulture.RomanImperial => "Roman Imperial",
        CoinCulture.RomanRepublican => "Roman Republican",
        CoinCulture.Gaulish => "Gaulish",
        CoinCulture.Greek => "Greek",
        CoinCulture.Byzantine => "Byzantine",
        CoinCulture.RomanProvincial => "Roman Provincial",
        _ => "Other",
    } : culture switch
    {
        CoinCulture.RomanImperial => "Romain impérial",
        CoinCulture.RomanRepublican => "Romain républicain",
        CoinCulture.Gaulish => "Gauloises",
        CoinCulture.Greek => "Grecques",
        CoinCulture.Byzantine => "Byzantines",
        CoinCulture.RomanProvincial => "Provinciales",
        _ => "Autre",
    };

    /// <summary>
    /// Read afresh on each access, so a language switch affects the next date label built.
    /// </summary>
    public static string BcSuffix => English ? "BC" : "av. J.-C.";

    public static string AdSuffix => English ? "AD" : "apr. J.-C.";

    /// <summary>
    /// Shared by Denomination, Authority, Period and Region. The lookup uses the trimmed key, but a
    /// miss returns the original text, so " Arvernes " becomes "Arverni" while " Carnutes " keeps
    /// its spaces.
    /// </summary>
    private static string Translate(Dictionary<string, string> en, string french) =>
        string.IsNullOrWhiteSpace(french) || !English ? french :
        en.TryGetValue(french.Trim(), out var translated) ? translated : french;

    /// <summary>
    /// Only English mode maps back, because in French mode the displayed text already is the stored
    /// value. A trimmed, case-insensitive match is needed; otherwise the display text is returned
    /// unchanged, null included.
    /// </summary>
    private static string Back(Dictionary<string, string> fr, string display) =>
        English && display != null && fr.TryGetValue(display.Trim(), out var french) ? french : display;

    /// <summary>
    /// Builds an English-to-French lookup from a French-to-English table, keyed ignoring case so
    /// that input typed in any case still matches.
    /// </summary>
    private static Dictionary<string, string> Reverse(Dictionary<string, string> en)
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (fr, translated) in en)
        {
            // Two French spellings on the same English label ("Orichalque"/"Orichalcum"):
            // the first one wins.
            map.TryAdd(translated, fr);
        }

        return map;
    }

    /// <summary>
    /// Static initializers run in textual order, so these reverse tables must stay below the
    /// English tables they read; placed above them, Reverse would receive null during type
    /// initialization.
    /// </summary>
    private static readonly Dictionary<string, string> AuthoritiesFr = Reverse(AuthoritiesEn);

    private static readonly Dictionary<string, string> MaterialsFr = Reverse(MaterialsEn);

    private static readonly Dictionary<string, string> DenominationsFr = Reverse(DenominationsEn);
}
