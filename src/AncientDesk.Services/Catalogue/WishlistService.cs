/*
 * Stores wanted coin type ids in the user database and resolves them against the catalogue
 * database. Read queries run without change tracking. GetWantedAsync reads the ids first, then
 * loads the matching coin types with their images, ordered by Authority. SetWantedAsync adds or
 * removes one row, then saves.
 */
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Catalogue;

public class WishlistService : IWishlistService
{
    private readonly UserDbContext _user;
    private readonly CatalogDbContext _catalog;

    public WishlistService(UserDbContext user, CatalogDbContext catalog)
    {
        _user = user;
        _catalog = catalog;
    }

    public async Task<IReadOnlyList<Guid>> GetWantedIdsAsync(CancellationToken ct = default)
        => await _user.Wishlist.AsNoTracking().Select(w => w.CoinTypeId).ToListAsync(ct);

    public async Task<bool> IsWantedAsync(Guid coinTypeId, CancellationToken ct = default)
        => await _user.Wishlist.AsNoTracking().AnyAsync(w => w.CoinTypeId == coinTypeId, ct);

    public async Task<IReadOnlyList<CoinType>> GetWantedAsync(CancellationToken ct = default)
    {
        var ids = await _user.Wishlist.AsNoTracking().Select(w => w.CoinTypeId).ToListAsync(ct);
        // The early return means an empty wishlist never runs a catalogue query.
        if (ids.Count == 0) return Array.Empty<CoinType>();

        return await _catalog.CoinTypes.AsNoTracking()
            .Include(t => t.Images)
            .Where(t => ids.Contains(t.Id))
            .OrderBy(t => t.Authority)
            .ToListAsync(ct);
    }

    public async Task SetWantedAsync(Guid coinTypeId, bool wanted, CancellationToken ct = default)
    {
        var existing = await _user.Wishlist.FirstOrDefaultAsync(w => w.CoinTypeId == coinTypeId, ct);
        if (wanted)
        {
            // A row is added only when none exists, so marking a coin type wanted twice does not
            // add a second row.
            if (existing is null) _user.Wishlist.Add(new UserWishlist { CoinTypeId = coinTypeId });
        }
        else if (existing is not null)
        {
            _user.Wishlist.Remove(existing);
        }
        // This runs even when nothing changed, such as when unwanting an id that was never wanted.
        await _user.SaveChangesAsync(ct);
    }
}
