/*
 * Searches coin types by query text, paged by limit and offset.
 */
using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Search;

public interface ISearchService
{
    Task<IReadOnlyList<CoinType>> SearchCoinTypesAsync(
        string query, int limit = 50, int offset = 0, CancellationToken ct = default);
}
