using AncientDesk.Core.Entities;
using AncientDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Catalogue;

/// <summary>
/// Collection coins live in user.db and their types in catalog.db, so no query can join them; this
/// sets each coin's CoinType (with its images) from the catalogue after the coins are loaded.
/// </summary>
public class CoinTypeResolver
{
    private readonly CatalogDbContext _catalog;

    public CoinTypeResolver(CatalogDbContext catalog)
    {
        _catalog = catalog;
    }

    /// <summary>Coins whose type is not in the catalogue keep a null CoinType.</summary>
    public async Task AttachAsync(IEnumerable<CollectionCoin> coins, CancellationToken ct = default)
    {
        var list = coins.ToList();
        var ids = list.Where(c => c.CoinTypeId != null).Select(c => c.CoinTypeId!.Value).Distinct().ToList();
        if (ids.Count == 0) return;

        var types = await _catalog.CoinTypes.AsNoTracking()
            .Include(t => t.Images)
            .Where(t => ids.Contains(t.Id))
            .ToDictionaryAsync(t => t.Id, ct);
        foreach (var coin in list)
        {
            coin.CoinType = coin.CoinTypeId is { } id && types.TryGetValue(id, out var t) ? t : null;
        }
    }
}
