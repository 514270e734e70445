using System.Text.RegularExpressions;

namespace AncientDesk.Import.Numista;

/// <summary>Type de licence affectée à une pièce importée depuis Numista.</summary>
/// <param name="LicenseName">Libellé lisible par l'utilisateur.</param>
/// <param name="LicenseUrl">URL canonique de la licence (null si inconnue/restrictive).</param>
/// <param name="CommercialUseAllowed">La licence autorise les usages commerciaux.</param>
/// <param name="RequiresAttribution">La licence impose de citer l'auteur.</param>
/// <param name="IsFreelyReusable">
/// Vrai si l'objet peut circuler et s'intégrer à un catalogue au titre de l'accès libre
/// (CC BY, CC BY-SA, CC0, domaine public) — c'est la condition que le projet retient pour importer.
/// </param>
public record NumistaLicenseInfo(
    string LicenseName,
    string? LicenseUrl,
    bool CommercialUseAllowed,
    bool RequiresAttribution,
    bool IsFreelyReusable)
{
    /// <summary>
    /// This is a single shared instance. It cannot be changed in place because the record's
    /// properties are init-only.
    /// </summary>
    public static readonly NumistaLicenseInfo Restricted = new(
        LicenseName: "Tous droits réservés",
        LicenseUrl: null,
        CommercialUseAllowed: false,
        RequiresAttribution: false,
        IsFreelyReusable: false);
}

/// <summary>
/// Classification des licences des pièces importées depuis Numista.
/// <para>
/// <see cref="ClassifyByName"/> accepte une <i>chaîne de licence</i> explicite ; <see cref="Classify"/>
/// travaille sur le champ d'attribution en texte libre. Toute licence non reconnue, non commerciale
/// ou sans dérivés est traitée comme restrictive.
/// </para>
/// </summary>
public static class NumistaLicense
{
    /// <summary>
    /// Classe une licence reçue nommée explicitement. <paramref name="licenseName"/>
    /// est le libellé humain (ex: "Domaine public (CC0)", "CC BY-SA 4.0", "CC BY 4.0") et
    /// <paramref name="licenseUrl"/> l'URL canonique associée.
    /// </summary>
    public static NumistaLicenseInfo ClassifyByName(string? licenseName, string? licenseUrl = null)
    {
        // Null, empty or blank input is treated as restrictive, never as free.
        if (string.IsNullOrWhiteSpace(licenseName))
            return NumistaLicenseInfo.Restricted;

        // Lowercasing with the invariant culture makes every later Contains and regex test
        // case-insensitive, with the same result on any machine culture.
        var n = licenseName.ToLowerInvariant();

        // Public domain is tested first, so its keywords win even when other licence tokens appear
        // in the same name.
        if (n.Contains("cc0") || n.Contains("public domain") || n.Contains("domaine public"))
            return new NumistaLicenseInfo(
                "Domaine public (CC0)",
                licenseUrl ?? "https://creativecommons.org/publicdomain/zero/1.0/",
                CommercialUseAllowed: true,
                RequiresAttribution: false,
                IsFreelyReusable: true);

        // The NC and ND tests run before the CC BY test, so "CC BY-NC 4.0" or "CC BY-ND" ends up
        // Restricted rather than CC BY. The \b anchors match "nc" or "nd" at the end of a word, as
        // in "by-nc".
        var restrictsCommerce = Regex.IsMatch(n, @"nc\b") || n.Contains("noncommercial") || n.Contains("non-commercial");
        var restrictsDerivatives = Regex.IsMatch(n, @"nd\b") || n.Contains("noderiv");
        if (restrictsCommerce || restrictsDerivatives)
            return NumistaLicenseInfo.Restricted;

        var shareAlike = Regex.IsMatch(n, @"sa\b") || n.Contains("share");
        if (n.Contains("cc by") || n.Contains("cc-by") || n.Contains("ccby"))
            return new NumistaLicenseInfo(
                shareAlike ? "CC BY-SA" : "CC BY",
                licenseUrl ?? (shareAlike
                    ? "https://creativecommons.org/licenses/by-sa/4.0/"
                    : "https://creativecommons.org/licenses/by/4.0/"),
                CommercialUseAllowed: true,
                RequiresAttribution: true,
                IsFreelyReusable: true);

        // Any name that matches no known free licence is refused.
        return NumistaLicenseInfo.Restricted;
    }

    /// <summary>
    /// Classe d'après le champ d'attribution de l'API (chaîne texte libre). Repli indicatif:
    /// ce champ est l'auteur/crédit. Pour une licence nommée explicitement, appeler
    /// <see cref="ClassifyByName"/>.
    /// </summary>
    public static NumistaLicenseInfo Classify(string? copyright)
    {
        // Null, empty or blank credit lines are treated as restrictive.
        if (string.IsNullOrWhiteSpace(copyright))
            return NumistaLicenseInfo.Restricted;

        var c = copyright.ToLowerInvariant();

        if (c.Contains("cc0") || c.Contains("public domain") || c.Contains("domaine public"))
            return new NumistaLicenseInfo("Domaine public (CC0)",
                "https://creativecommons.org/publicdomain/zero/1.0/",
                CommercialUseAllowed: true, RequiresAttribution: false, IsFreelyReusable: true);

        // Unlike ClassifyByName, any share-alike credit line is not accepted here: the CC BY test
        // below sends it to Restricted.
        var isShareAlike = Regex.IsMatch(c, @"by[\s\-]?sa") || c.Contains("share");

        bool restrictsCommerce = Regex.IsMatch(c, @"by[\s\-]?nc") || c.Contains("noncommercial") || c.Contains("non-commercial");
        bool restrictsDerivatives = Regex.IsMatch(c, @"by[\s\-]?nd") || c.Contains("noderiv");

        // Group 1 is the optional version number. For "© x, cc-by 3.0" it captures "3.0", which
        // gives "CC BY 3.0" with the URL .../licenses/by/3.0/. For "cc by" alone the group fails,
        // and the version falls back to 4.0.
        var ccMatch = Regex.Match(c, @"cc[\s\-]?by(?:[\s\-]?(\d+(?:\.\d+)?))?");
        if (ccMatch.Success && !isShareAlike && !restrictsCommerce && !restrictsDerivatives)
        {
            var version = ccMatch.Groups[1].Success ? ccMatch.Groups[1].Value : "4.0";
            return new NumistaLicenseInfo($"CC BY {version}",
                $"https://creativecommons.org/licenses/by/{version}/",
                CommercialUseAllowed: true, RequiresAttribution: true, IsFreelyReusable: true);
        }

        return NumistaLicenseInfo.Restricted;
    }
}
