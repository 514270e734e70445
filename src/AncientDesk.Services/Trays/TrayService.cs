/*
 * Manages storage trays and which coins sit in them, working on UserDbContext. Trays are created,
 * renamed and deleted as rows. A coin's placement is only its TrayId and TrayPosition fields, set
 * or cleared by assign, unassign and tray deletion. Coin lists are read untracked and passed to
 * CoinTypeResolver before returning. Write methods look the row up by ID, return quietly if it is
 * missing, and save at once.
 */
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using AncientDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Trays;

public class TrayService : Core.Trays.ITrayService
{
    private readonly UserDbContext _db;
    private readonly CoinTypeResolver _resolver;

    public TrayService(UserDbContext db, CoinTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    public async Task<IReadOnlyList<Tray>> GetAllAsync(CancellationToken ct = default)
    {
        // Coins are included so callers get each tray's contents, sorted by name.
        return await _db.Trays.AsNoTracking().Include(t => t.Coins).OrderBy(t => t.Name).ToListAsync(ct);
    }

    public async Task<Guid> CreateAsync(string name, int rows, int columns, string? location, CancellationToken ct = default)
    {
        // A blank name falls back to a default label. Rows and columns are clamped to 1..20, so 0
        // by 35 becomes 1 by 20. The location is stored untrimmed here, unlike in RenameAsync.
        var tray = new Tray
        {
            Name = string.IsNullOrWhiteSpace(name) ? "Nouveau plateau" : name.Trim(),
            Rows = Math.Clamp(rows, 1, 20),
            Columns = Math.Clamp(columns, 1, 20),
            PhysicalLocation = location
        };

        _db.Trays.Add(tray);
        await _db.SaveChangesAsync(ct);
        return tray.Id;
    }

    public async Task RenameAsync(Guid id, string name, string? location, CancellationToken ct = default)
    {
        var entity = await _db.Trays.FirstOrDefaultAsync(t => t.Id == id, ct);
        if (entity == null)
        {
            return;
        }

        // A blank name keeps the current one, while a blank location clears it to null.
        entity.Name = string.IsNullOrWhiteSpace(name) ? entity.Name : name.Trim();
        entity.PhysicalLocation = string.IsNullOrWhiteSpace(location) ? null : location.Trim();
        await _db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        // Coins are loaded so their placement can be cleared in the same save that removes the
        // tray. The coins then appear among the unassigned ones rather than pointing at a missing
        // tray.
        var entity = await _db.Trays.Include(t => t.Coins).FirstOrDefaultAsync(t => t.Id == id, ct);
        if (entity == null)
        {
            return;
        }

        foreach (var coin in entity.Coins)
        {
            coin.TrayId = null;
            coin.TrayPosition = null;
        }

        _db.Trays.Remove(entity);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<CollectionCoin>> GetTrayCoinsAsync(Guid trayId, CancellationToken ct = default)
    {
        var coins = await _db.CollectionCoins.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.TrayId == trayId)
            .ToListAsync(ct);
        // The coins are loaded untracked and handed to the resolver before being returned.
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }

    public async Task<IReadOnlyList<CollectionCoin>> GetUnassignedAsync(CancellationToken ct = default)
    {
        var coins = await _db.CollectionCoins.AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.Status == AncientDesk.Core.CoinStatus.Owned && c.TrayId == null)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }

    /// <summary>
    /// Moving a coin to another tray or slot is the same call: both fields are overwritten.
    /// </summary>
    public async Task AssignAsync(Guid coinId, Guid trayId, int position, CancellationToken ct = default)
    {
        var coin = await _db.CollectionCoins.FirstOrDefaultAsync(c => c.Id == coinId, ct);
        if (coin == null)
        {
            return;
        }

        coin.TrayId = trayId;
        coin.TrayPosition = position;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Clears the same two fields as tray deletion does for each coin.
    /// </summary>
    public async Task UnassignAsync(Guid coinId, CancellationToken ct = default)
    {
        var coin = await _db.CollectionCoins.FirstOrDefaultAsync(c => c.Id == coinId, ct);
        if (coin == null)
        {
            return;
        }

        coin.TrayId = null;
        coin.TrayPosition = null;
        await _db.SaveChangesAsync(ct);
    }
}
