using AncientDesk.Core;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Catalogue;

/// <summary>
/// Browses and edits the reference catalogue in catalog.db. Filter values are the stored French
/// values; a missing type is ignored silently by the write methods.
/// </summary>
public class CatalogueService : ICatalogueService
{
    private static readonly CoinCulture[] RomanCultures =
        [CoinCulture.RomanImperial, CoinCulture.RomanRepublican, CoinCulture.RomanProvincial];

    private readonly CatalogDbContext _db;

    public CatalogueService(CatalogDbContext db)
    {
        _db = db;
    }

    public async Task<int> CountAsync(CatalogueFilter? filter = null, CancellationToken ct = default)
        => await Filtered(filter).CountAsync(ct);

    public async Task<IReadOnlyList<CoinType>> GetPageAsync(
        int skip, int take, CatalogueFilter? filter = null, CancellationToken ct = default)
        => await Filtered(filter)
            .Include(t => t.Images)
            .OrderBy(t => t.Authority).ThenBy(t => t.DateFrom).ThenBy(t => t.Id)
            .Skip(skip).Take(take)
            .ToListAsync(ct);

    public Task<IReadOnlyList<string>> GetMaterialsAsync(CancellationToken ct = default)
        => DistinctAsync(_db.CoinTypes.Select(t => t.Material), ct);

    public Task<IReadOnlyList<string>> GetDenominationsAsync(CancellationToken ct = default)
        => DistinctAsync(_db.CoinTypes.Select(t => t.Denomination), ct);

    public Task<IReadOnlyList<string>> GetAuthoritiesAsync(CancellationToken ct = default)
        => DistinctAsync(_db.CoinTypes.Select(t => t.Authority), ct);

    public Task<IReadOnlyList<string>> GetRomanAuthoritiesAsync(CancellationToken ct = default)
        => DistinctAsync(_db.CoinTypes.Where(t => RomanCultures.Contains(t.Culture)).Select(t => t.Authority), ct);

    /// <summary>A Gaulish type without a tribe is listed under its authority.</summary>
    public Task<IReadOnlyList<string>> GetGaulishTribesAsync(CancellationToken ct = default)
        => DistinctAsync(_db.CoinTypes.Where(t => t.Culture == CoinCulture.Gaulish).Select(t => t.Tribe ?? t.Authority), ct);

    public async Task<IReadOnlyList<string>> GetSearchSuggestionsAsync(CancellationToken ct = default)
    {
        var rows = await _db.CoinTypes.AsNoTracking()
            .Select(t => new { t.Authority, t.Tribe, t.Denomination, t.Mint })
            .ToListAsync(ct);
        return Sorted(rows.SelectMany(r => new[] { r.Authority, r.Tribe, r.Denomination, r.Mint }));
    }

    public async Task<IReadOnlyList<CoinType>> GetRelatedTypesAsync(
        Guid excludeId, CoinCulture culture, string? authority, string? tribe, int limit = 12, CancellationToken ct = default)
        => await Group(culture, authority, tribe)
            .Where(t => t.Id != excludeId)
            .Include(t => t.Images)
            .OrderBy(t => t.DateFrom).ThenBy(t => t.Id)
            .Take(limit)
            .ToListAsync(ct);

    public async Task<int> CountGroupAsync(CoinCulture culture, string? authority, string? tribe, CancellationToken ct = default)
        => await Group(culture, authority, tribe).CountAsync(ct);

    public async Task<CoinType?> GetByIdAsync(Guid id, CancellationToken ct = default)
        => await _db.CoinTypes.AsNoTracking()
            .Include(t => t.Images)
            .Include(t => t.References)
            .Include(t => t.ExternalIdentifiers)
            .AsSplitQuery()
            .FirstOrDefaultAsync(t => t.Id == id, ct);

    public async Task UpdateTypeAsync(CoinType type, CancellationToken ct = default)
    {
        // The editor sends a new CoinType holding only the fields it edits, so those are copied
        // onto the stored row; culture, source data and the rest stay as they are.
        var existing = await _db.CoinTypes.FirstOrDefaultAsync(t => t.Id == type.Id, ct);
        if (existing is null) return;

        existing.Authority = type.Authority;
        existing.Tribe = type.Tribe;
        existing.Denomination = type.Denomination;
        existing.Material = type.Material;
        existing.Mint = type.Mint;
        existing.Region = type.Region;
        existing.TypeFormat = type.TypeFormat;
        existing.WeightGrams = type.WeightGrams;
        existing.DiameterMm = type.DiameterMm;
        existing.AxisHours = type.AxisHours;
        existing.DateFrom = type.DateFrom;
        existing.DateTo = type.DateTo;
        existing.FrenchDisplayDescription = type.FrenchDisplayDescription;
        existing.ObverseLegend = type.ObverseLegend;
        existing.ObverseDescription = type.ObverseDescription;
        existing.ReverseLegend = type.ReverseLegend;
        existing.ReverseDescription = type.ReverseDescription;
        existing.ReferencePrimary = type.ReferencePrimary;
        existing.RicReference = type.RicReference;
        existing.CrawfordReference = type.CrawfordReference;
        existing.Notes = type.Notes;
        await _db.SaveChangesAsync(ct);
    }

    public async Task SetTypeImageAsync(Guid typeId, ImageSide side, ImageAsset image, CancellationToken ct = default)
    {
        if (!await _db.CoinTypes.AnyAsync(t => t.Id == typeId, ct)) return;

        // One image per side: the rows of that side go, the files stay (they may be shared
        // reference images).
        _db.ImageAssets.RemoveRange(await _db.ImageAssets.Where(i => i.CoinTypeId == typeId && i.Side == side).ToListAsync(ct));
        image.Id = Guid.NewGuid();
        image.CoinTypeId = typeId;
        image.Side = side;
        _db.ImageAssets.Add(image);
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Images, references and identifiers go by cascade; collection coins live in user.db and keep
    /// their CoinTypeId.
    /// </summary>
    public async Task DeleteTypeAsync(Guid id, CancellationToken ct = default)
    {
        var entity = await _db.CoinTypes.FindAsync(new object[] { id }, ct);
        if (entity is null) return;
        _db.CoinTypes.Remove(entity);
        await _db.SaveChangesAsync(ct);
    }

    private IQueryable<CoinType> Filtered(CatalogueFilter? f)
    {
        var q = _db.CoinTypes.AsNoTracking();
        if (f is null) return q;
        if (f.Culture is { } culture) q = q.Where(t => t.Culture == culture);
        if (f.Material is { } material) q = q.Where(t => t.Material == material);
        if (f.Denomination is { } denomination) q = q.Where(t => t.Denomination == denomination);
        // The authority picker also lists Gaulish tribes, so the value may stand in either field.
        if (f.Authority is { } authority) q = q.Where(t => t.Authority == authority || t.Tribe == authority);
        return f.Period is { } period ? InPeriod(q, period) : q;
    }

    /// <summary>
    /// No period is stored, so it is derived as DashboardService.ClassifyPeriod does: Gaulish and
    /// Roman Republican culture first, else the first known year (before -27, up to 284, after).
    /// </summary>
    private static IQueryable<CoinType> InPeriod(IQueryable<CoinType> q, string period)
    {
        var byDate = q.Where(t => t.Culture != CoinCulture.Gaulish && t.Culture != CoinCulture.RomanRepublican);
        return period switch
        {
            "Gauloises" => q.Where(t => t.Culture == CoinCulture.Gaulish),
            "République romaine" => q.Where(t => t.Culture == CoinCulture.RomanRepublican
                || (t.Culture != CoinCulture.Gaulish && (t.DateFrom ?? t.DateTo) < -27)),
            "Haut-Empire" => byDate.Where(t => (t.DateFrom ?? t.DateTo) >= -27 && (t.DateFrom ?? t.DateTo) <= 284),
            "Bas-Empire" => byDate.Where(t => (t.DateFrom ?? t.DateTo) > 284),
            _ => q,
        };
    }

    /// <summary>
    /// Groups as the type detail does: Gaulish types by tribe (else authority), the others by
    /// authority, always within one culture.
    /// </summary>
    private IQueryable<CoinType> Group(CoinCulture culture, string? authority, string? tribe)
    {
        var q = _db.CoinTypes.AsNoTracking().Where(t => t.Culture == culture);
        if (culture != CoinCulture.Gaulish) return q.Where(t => t.Authority == authority);
        var key = tribe ?? authority;
        return q.Where(t => (t.Tribe ?? t.Authority) == key);
    }

    private static async Task<IReadOnlyList<string>> DistinctAsync(IQueryable<string?> values, CancellationToken ct)
        => Sorted(await values.Distinct().ToListAsync(ct));

    private static IReadOnlyList<string> Sorted(IEnumerable<string?> values)
        => values.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v!.Trim())
            .Distinct().Order(StringComparer.CurrentCulture).ToList();
}
