using System.Text.RegularExpressions;

namespace AncientDesk.Services.Search;

/// <summary>
/// Turns free text into an FTS5 MATCH string for CoinTypeSearch: every word becomes a quoted
/// prefix term, so "den ar" gives "den"* "ar"* and FTS operators or quotes typed by the user are
/// never read as syntax.
/// </summary>
public static class FtsQueryBuilder
{
    /// <summary>Null when the text holds no letter or digit, so the caller skips the query.</summary>
    public static string? Build(string? query)
    {
        if (string.IsNullOrWhiteSpace(query)) return null;
        var terms = Regex.Matches(query, @"[\p{L}\p{Mn}\p{N}]+").Select(m => $"\"{m.Value}\"*").ToList();
        return terms.Count == 0 ? null : string.Join(" ", terms);
    }
}
