namespace AncientDesk.Import.Nomisma;

/// <summary>Mappe les URI Nomisma vers un libellé lisible (dénomination, métal...).</summary>
public static class NomismaUri
{
    /// <summary>Dernier segment d'une URI Nomisma (ex : .../roman/denarius -> denarius).</summary>
    public static string Slug(string uri)
    {
        // Returns null for a null or blank URI, so callers must handle a null slug.
        if (string.IsNullOrWhiteSpace(uri)) return null;
        // Trailing slashes are trimmed first, so ".../denarius/" still yields "denarius".
        var t = uri.TrimEnd('/');
        int i = t.LastIndexOf('/');
        // A URI with no slash is returned whole.
        return i >= 0 && i < t.Length - 1 ? t.Substring(i + 1) : t;
    }

    /// <summary>Libellé lisible (capitalisé) du dernier segment de l'URI.</summary>
    public static string Label(string uri)
    {
        var slug = Slug(uri);
        if (string.IsNullOrWhiteSpace(slug)) return null;
        // '_' and '-' both split words, so "quarter_stater" becomes "Quarter Stater".
        var parts = slug.Split(new[] { '_', '-' }, System.StringSplitOptions.RemoveEmptyEntries);
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < parts.Length; i++)
        {
            if (i > 0) sb.Append(' ');
            sb.Append(FormatWord(parts[i]));
        }
        return sb.ToString();
    }

    // Capitalise, SAUF les numéraux romains et codes métal.
    private static string FormatWord(string w)
    {
        // numéraux romains / codes métal de 4 lettres au plus : ae, ar, av, bi, el, ae3...
        if (w.Length <= 4 && (IsRomanNumeral(w) || IsMetalCode(w)))
            return w.ToUpperInvariant();
        // Never called with an empty word, because Label drops empty entries when splitting.
        return char.ToUpper(w[0], System.Globalization.CultureInfo.InvariantCulture) + w.Substring(1);
    }

    private static bool IsMetalCode(string w)
    {
        var l = w.ToLowerInvariant();
        return l == "ae" || l == "ar" || l == "av" || l == "el" || l == "bi"
            || (l.StartsWith("ae") && l.Length <= 3); // ae4, ae², ae3...
    }

    private static bool IsRomanNumeral(string w)
    {
        var l = w.ToLowerInvariant();
        foreach (var c in l) if ("cdilmvx".IndexOf(c) < 0) return false;
        // Only the letters c, d, i, l, m, v and x count, so words like "mix" or "dix" are
        // uppercased too.
        return w.Length > 0;
    }
}
