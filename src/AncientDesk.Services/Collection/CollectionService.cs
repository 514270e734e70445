/*
 * Stores and reads the coins in a user's collection through the EF Core context. Read methods run
 * no-tracking queries, each with its own set of includes, and pass the loaded coins to the
 * resolver's AttachAsync before returning them. Write methods load tracked rows, change them and
 * save once per call. Update, image replacement, provenance and delete return without saving when
 * the coin id is not found.
 */
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using AncientDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Collection;

public class CollectionService : ICollectionService
{
    private readonly UserDbContext _db;
    private readonly CoinTypeResolver _resolver;

    public CollectionService(UserDbContext db, CoinTypeResolver resolver)
    {
        _db = db;
        _resolver = resolver;
    }

    /// <summary>
    /// Loads every coin with its images only, newest CreatedAt first, and hands the whole list to
    /// the resolver in one call.
    /// </summary>
    public async Task<IReadOnlyList<CollectionCoin>> GetAllAsync(CancellationToken ct = default)
    {
        var coins = await _db.CollectionCoins
            .AsNoTracking()
            .Include(c => c.Images)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }

    /// <summary>
    /// The detail query also includes provenance events and valuations. The resolver is called only
    /// when a coin was found, wrapped in a one-element array.
    /// </summary>
    public async Task<CollectionCoin?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        var coin = await _db.CollectionCoins
            .AsNoTracking()
            .Include(c => c.Images)
            .Include(c => c.ProvenanceEvents)
            .Include(c => c.Valuations)
            .FirstOrDefaultAsync(c => c.Id == id, ct);
        if (coin is not null)
        {
            await _resolver.AttachAsync(new[] { coin }, ct);
        }
        return coin;
    }

    /// <summary>
    /// Any CreatedAt or UpdatedAt the caller set is overwritten, and both get the same instant. The
    /// returned Id is read after saving.
    /// </summary>
    public async Task<Guid> AddAsync(CollectionCoin coin, CancellationToken ct = default)
    {
        coin.CreatedAt = DateTime.UtcNow;
        coin.UpdatedAt = coin.CreatedAt;
        _db.CollectionCoins.Add(coin);
        await _db.SaveChangesAsync(ct);
        return coin.Id;
    }

    /// <summary>
    /// Copies the listed scalar fields from the incoming coin onto the tracked row, and only that
    /// row is saved. Id, CreatedAt and the image, provenance and valuation collections are not
    /// copied, so they keep their stored values.
    /// </summary>
    public async Task UpdateAsync(CollectionCoin coin, CancellationToken ct = default)
    {
        var existing = await _db.CollectionCoins.FirstOrDefaultAsync(c => c.Id == coin.Id, ct);
        if (existing is null)
        {
            return;
        }

        existing.CoinTypeId = coin.CoinTypeId;
        existing.InventoryNumber = coin.InventoryNumber;
        existing.Status = coin.Status;
        existing.WeightGrams = coin.WeightGrams;
        existing.DiameterMm = coin.DiameterMm;
        existing.AxisHours = coin.AxisHours;
        existing.Grade = coin.Grade;
        existing.Surface = coin.Surface;
        existing.Patina = coin.Patina;
        existing.PurchasePrice = coin.PurchasePrice;
        existing.PurchaseCurrency = coin.PurchaseCurrency;
        existing.PurchaseDate = coin.PurchaseDate;
        existing.EstimatedValue = coin.EstimatedValue;
        existing.EstimatedCurrency = coin.EstimatedCurrency;
        existing.EstimatedAt = coin.EstimatedAt;
        existing.Seller = coin.Seller;
        existing.AuctionHouse = coin.AuctionHouse;
        existing.AuctionName = coin.AuctionName;
        existing.LotNumber = coin.LotNumber;
        existing.IsFavorite = coin.IsFavorite;
        existing.IsForSale = coin.IsForSale;
        existing.Authority = coin.Authority;
        existing.Denomination = coin.Denomination;
        existing.Material = coin.Material;
        existing.DateText = coin.DateText;
        existing.Description = coin.Description;
        existing.ObverseLegend = coin.ObverseLegend;
        existing.ReverseLegend = coin.ReverseLegend;
        existing.PresumedMetal = coin.PresumedMetal;
        existing.ReadableLegend = coin.ReadableLegend;
        existing.Notes = coin.Notes;
        existing.UpdatedAt = DateTime.UtcNow;

        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Removes only user-owned images on the same side as the new one, so other images on that side
    /// stay. The removal and the insert are saved in one SaveChangesAsync call.
    /// </summary>
    public async Task ReplaceImageAsync(Guid coinId, ImageAsset image, CancellationToken ct = default)
    {
        var coin = await _db.CollectionCoins
            .Include(c => c.Images)
            .FirstOrDefaultAsync(c => c.Id == coinId, ct);
        if (coin is null)
        {
            return;
        }

        var oldImages = coin.Images
            .Where(i => i.IsUserOwned && i.Side == image.Side)
            .ToList();
        _db.ImageAssets.RemoveRange(oldImages);

        // A fresh Id replaces any Id the caller set, and the image is always marked user-owned.
        image.Id = Guid.NewGuid();
        image.CollectionCoinId = coinId;
        image.IsUserOwned = true;
        _db.ImageAssets.Add(image);

        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Replaces the coin's whole provenance list. An empty sequence clears it. Incoming events are
    /// copied into new entities with new Ids, so the caller's objects are never tracked.
    /// </summary>
    public async Task SetProvenanceAsync(Guid coinId, IEnumerable<ProvenanceEvent> events, CancellationToken ct = default)
    {
        var exists = await _db.CollectionCoins.AnyAsync(c => c.Id == coinId, ct);
        if (!exists)
        {
            return;
        }

        var existing = await _db.ProvenanceEvents.Where(p => p.CollectionCoinId == coinId).ToListAsync(ct);
        _db.ProvenanceEvents.RemoveRange(existing);

        var order = 0;
        foreach (var e in events)
        {
            _db.ProvenanceEvents.Add(new ProvenanceEvent
            {
                Id = Guid.NewGuid(),
                CollectionCoinId = coinId,
                EventType = e.EventType,
                Seller = e.Seller,
                AuctionHouse = e.AuctionHouse,
                Collection = e.Collection,
                LotNumber = e.LotNumber,
                Date = e.Date,
                Url = e.Url,
                Price = e.Price,
                Currency = e.Currency,
                DocumentPath = e.DocumentPath,
                Notes = e.Notes,
                Order = order++,
            });
        }

        await _db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        // FindAsync can return an entity the context already tracks without querying the database.
        var entity = await _db.CollectionCoins.FindAsync(new object[] { id }, ct);
        if (entity is null)
        {
            return;
        }
        _db.CollectionCoins.Remove(entity);
        await _db.SaveChangesAsync(ct);
    }

    public async Task<string> SuggestInventoryNumberAsync(CancellationToken ct = default)
    {
        // The suggestion follows the row count or, when higher, the highest AD-nnnn number in use,
        // so a deletion never makes it repeat an existing inventory number. With 41 coins it
        // yields "AD-0042".
        var count = await _db.CollectionCoins.CountAsync(ct);
        // The "AD-" prefix filter runs in the database, and the suffix parsing runs in memory. A
        // suffix that is not an integer counts as 0. DefaultIfEmpty keeps Max from throwing when
        // no number matches. With 41 coins and "AD-0050" in use, the result is 50.
        var highest = (await _db.CollectionCoins.Where(c => c.InventoryNumber.StartsWith("AD-"))
            .Select(c => c.InventoryNumber).ToListAsync(ct))
            .Select(n => int.TryParse(n[3..], out var k) ? k : 0).DefaultIfEmpty(0).Max();
        // The 0000 format pads to at least four digits. Past 9999 the result grows, for example to
        // "AD-10000".
        return $"AD-{Math.Max(count, highest) + 1:0000}";
    }

    /// <summary>
    /// Keeps only coins with at least one provenance event, and loads those events but not the
    /// images.
    /// </summary>
    public async Task<IReadOnlyList<CollectionCoin>> GetWithProvenanceAsync(CancellationToken ct = default)
    {
        var coins = await _db.CollectionCoins
            .AsNoTracking()
            .Include(c => c.ProvenanceEvents)
            .Where(c => c.ProvenanceEvents.Any())
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }

    /// <summary>
    /// Keeps only coins flagged IsForSale, with their images, newest first.
    /// </summary>
    public async Task<IReadOnlyList<CollectionCoin>> GetForSaleAsync(CancellationToken ct = default)
    {
        var coins = await _db.CollectionCoins
            .AsNoTracking()
            .Include(c => c.Images)
            .Where(c => c.IsForSale)
            .OrderByDescending(c => c.CreatedAt)
            .ToListAsync(ct);
        await _resolver.AttachAsync(coins, ct);
        return coins;
    }
}
