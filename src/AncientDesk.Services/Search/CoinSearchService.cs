/*
 * Searches coin types by free text. A full-text MATCH query gives ranked, paged IDs; when the
 * English catalogue terms flag is set, an in-memory English prefix search can top up the first
 * page. Finally the matching CoinType rows are loaded with their images and put back into the ID
 * order.
 */
using System.Globalization;
using System.Text;
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Search;
using AncientDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Search;

public class CoinSearchService : ISearchService
{
    private readonly CatalogDbContext _db;

    public CoinSearchService(CatalogDbContext db)
    {
        _db = db;
    }

    public async Task<IReadOnlyList<CoinType>> SearchCoinTypesAsync(
        string? query,
        int limit = 50,
        int offset = 0,
        CancellationToken ct = default)
    {
        // A null from the builder ends the search with no results and no database query.
        var fts = FtsQueryBuilder.Build(query);
        if (fts == null)
        {
            return Array.Empty<CoinType>();
        }

        // The {0}..{2} placeholders become database parameters rather than text pasted into the
        // SQL. The column is aliased Value because a scalar SqlQueryRaw reads that column name.
        var ftsIds = await _db.Database
            .SqlQueryRaw<string>(
                "SELECT CoinTypeId AS Value FROM CoinTypeSearch WHERE CoinTypeSearch MATCH {0} ORDER BY rank LIMIT {1} OFFSET {2}",
                fts, limit, offset)
            .ToListAsync(ct);

        // Guid.Parse throws if a stored ID is not a valid GUID.
        var guids = ftsIds.Select(Guid.Parse).ToList();

        // The English hits are not paged, so they are added only on the first page and only while
        // it is short. With limit 50 and 12 full-text hits, up to 38 new IDs are appended, and IDs
        // already present are skipped through seen.
        if (Core.CatalogTerms.English && offset == 0 && guids.Count < limit)
        {
            var seen = guids.ToHashSet();
            foreach (var id in await SearchEnglishAsync(query!, ct))
            {
                if (guids.Count >= limit)
                {
                    break;
                }

                if (seen.Add(id))
                {
                    guids.Add(id);
                }
            }
        }

        if (guids.Count == 0)
        {
            return Array.Empty<CoinType>();
        }

        // The Contains filter returns rows in database order, so the rank map restores the
        // full-text-then-English order, and any ID missing from it sorts last.
        var results = await _db.CoinTypes.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => guids.Contains(c.Id))
            .ToListAsync(ct);

        var rank = new Dictionary<Guid, int>();
        for (var i = 0; i < guids.Count; i++)
        {
            rank[guids[i]] = i;
        }

        return results.OrderBy(t => rank.TryGetValue(t.Id, out var r) ? r : int.MaxValue).ToList();
    }

    /// <summary>
    /// Loads a projection of every coin type, ordered by authority then start year. A type is kept
    /// when each normalised query term is a prefix of one of its words, so "hadr silv" keeps a type
    /// whose words include "hadrian" and "silver". A query that normalises to nothing returns an
    /// empty list.
    /// </summary>
    private async Task<IReadOnlyList<Guid>> SearchEnglishAsync(string query, CancellationToken ct)
    {
        var terms = Normalize(query).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (terms.Length == 0)
        {
            return Array.Empty<Guid>();
        }

        var candidates = await _db.CoinTypes.AsNoTracking()
            .OrderBy(t => t.Authority).ThenBy(t => t.DateFrom)
            .Select(t => new
            {
                t.Id,
                t.Authority,
                t.Tribe,
                t.Material,
                t.Denomination,
                t.Mint,
                t.SourceName,
                t.OriginalDescription
            })
            .ToListAsync(ct);

        var ids = new List<Guid>();
        foreach (var t in candidates)
        {
            // The original description is searched only for the OCRE and CRRO sources. string.Join
            // turns null parts into empty text.
            var source = t.SourceName == "OCRE" || t.SourceName == "CRRO"
                ? t.OriginalDescription
                : null;
            var words = Normalize(string.Join(' ',
                t.Authority, CatalogTerms.AuthorityEnglish(t.Authority),
                CatalogTerms.AuthorityEnglish(t.Tribe),
                CatalogTerms.MaterialEnglish(t.Material),
                CatalogTerms.DenominationEnglish(t.Denomination) ?? t.Denomination,
                t.Mint, source)).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // All terms must match (AND). The ordinal comparison works because both sides were
            // lowercased by Normalize.
            if (terms.All(term => words.Any(w => w.StartsWith(term, StringComparison.Ordinal))))
            {
                ids.Add(t.Id);
            }
        }

        return ids;
    }

    /// <summary>
    /// FormD splits accented letters into base letter plus mark, the marks are dropped, letters and
    /// digits are lowercased, and everything else becomes a space: "Néron, Aug." gives "neron  aug
    /// ".
    /// </summary>
    private static string Normalize(string text)
    {
        var sb = new StringBuilder(text.Length);
        var decomposed = text.Normalize(NormalizationForm.FormD);
        foreach (var ch in decomposed)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
            {
                sb.Append(char.IsLetterOrDigit(ch) ? char.ToLowerInvariant(ch) : ' ');
            }
        }

        return sb.ToString();
    }
}
