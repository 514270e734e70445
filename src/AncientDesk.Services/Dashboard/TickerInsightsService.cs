/*
 * Builds a dashboard summary from two databases: all coin types come from the catalog and owned
 * collection coins from the user store, and the two are matched in memory by type id. Per-culture
 * and per-authority progress counts are derived from that match. Three types are also picked (the
 * latest acquisition, a random wanted type that has images, and the earliest-dated type), and each
 * is reloaded as a full entity through LoadAsync.
 */
using AncientDesk.Core;
using AncientDesk.Core.Dashboard;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Dashboard;

public class TickerInsightsService(CatalogDbContext catalog, UserDbContext user) : ITickerInsightsService
{
    public async Task<TickerInsights> GetAsync(CancellationToken ct = default)
    {
        var catalogTypes = await catalog.CoinTypes.AsNoTracking()
            .Select(t => new { t.Id, t.Authority, t.Culture, t.DateFrom })
            .ToListAsync(ct);

        var typeIds = catalogTypes.Select(t => t.Id).ToHashSet();

        // The catalog filter runs after ToListAsync because the two contexts cannot be joined in
        // one query. Owned coins whose type is not in the catalog are dropped.
        var owned = (await user.CollectionCoins.AsNoTracking()
                .Where(c => c.CoinTypeId != null && c.Status == CoinStatus.Owned)
                .Select(c => new { TypeId = c.CoinTypeId!.Value, CreatedAt = c.CreatedAt })
                .ToListAsync(ct))
            .Where(o => typeIds.Contains(o.TypeId))
            .ToList();

        // Distinct type ids, so two owned coins of one type count once in every progress figure.
        var ownedIds = owned.Select(o => o.TypeId).ToHashSet();

        var cultures = catalogTypes.GroupBy(t => t.Culture)
            .Select(g => new CultureProgress(g.Key, g.Count(t => ownedIds.Contains(t.Id)), g.Count()))
            .Where(p => p.OwnedTypes > 0)
            .OrderByDescending(p => p.OwnedTypes)
            .ToList();

        var authorities = catalogTypes
            .Where(t => !string.IsNullOrWhiteSpace(t.Authority))
            .GroupBy(t => t.Authority!)
            .Select(g => new AuthorityProgress(g.Key, g.Count(t => ownedIds.Contains(t.Id)), g.Count()))
            .ToList();

        // Ties on owned count go to the higher share. For example, 3 of 4 (0.75) ranks above 3 of
        // 10 (0.3).
        var topShare = authorities
            .Where(p => p.OwnedTypes > 0)
            .OrderByDescending(p => p.OwnedTypes)
            .ThenByDescending(p => (double)p.OwnedTypes / p.CatalogueTypes)
            .ToList();

        // This is the largest authority by catalogue size, whether owned or not, and is null when
        // no type has an authority.
        var topAuthority = authorities.OrderByDescending(p => p.CatalogueTypes).FirstOrDefault();

        // The Guid? cast makes an empty collection yield null rather than Guid.Empty.
        var latestOwned = owned.OrderByDescending(o => o.CreatedAt).Select(o => (Guid?)o.TypeId).FirstOrDefault();

        var imageTypeIds = await catalog.ImageAssets.AsNoTracking()
            .Where(i => i.CoinTypeId != null)
            .Select(i => i.CoinTypeId!.Value).Distinct().ToListAsync(ct);

        // Unowned types with images are preferred. If all of them are owned, any catalog type with
        // images is used instead, and null is used when none has images.
        var wantList = imageTypeIds.Where(id => typeIds.Contains(id) && !ownedIds.Contains(id)).ToList();
        if (wantList.Count == 0) wantList = imageTypeIds.Where(typeIds.Contains).ToList();
        var wantedTypeId = wantList.Count > 0 ? wantList[Random.Shared.Next(wantList.Count)] : (Guid?)null;

        // Types without DateFrom are skipped.
        var anniversaryTypeId = catalogTypes.Where(t => t.DateFrom.HasValue)
            .OrderBy(t => t.DateFrom).Select(t => (Guid?)t.Id).FirstOrDefault();

        return new TickerInsights(
            catalogTypes.Count,
            ownedIds.Count,
            cultures,
            topShare,
            await LoadAsync(latestOwned, ct),
            await LoadAsync(wantedTypeId, ct),
            topAuthority,
            await LoadAsync(anniversaryTypeId, ct));
    }

    /// <summary>
    /// A null id returns null without querying.
    /// </summary>
    private async Task<CoinType?> LoadAsync(Guid? id, CancellationToken ct)
        => id is null ? null : await catalog.CoinTypes.AsNoTracking().FirstOrDefaultAsync(t => t.Id == id, ct);
}
