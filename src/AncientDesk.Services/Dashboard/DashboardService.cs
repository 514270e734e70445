/*
 * Builds the collection dashboard by combining the user's owned coins with the catalogue of coin
 * types. GetStatsAsync loads owned coins with their images and attaches catalogue types through
 * the resolver. It also loads every catalogue type with its images, then derives counts, value
 * totals, year span, top authorities, period shares, recent acquisitions and a featured coin.
 * User-entered values win over catalogue values through Coalesce. Periods are first classified
 * into fixed keys, then translated and coloured in BuildPeriods.
 */
using AncientDesk.Core;
using AncientDesk.Core.Dashboard;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using AncientDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Services.Dashboard;

public class DashboardService : IDashboardService
{
    private readonly CatalogDbContext _catalog;
    private readonly UserDbContext _user;
    private readonly CoinTypeResolver _resolver;

    public DashboardService(CatalogDbContext catalog, UserDbContext user, CoinTypeResolver resolver)
    {
        _catalog = catalog;
        _user = user;
        _resolver = resolver;
    }

    public async Task<DashboardStats> GetStatsAsync(CancellationToken ct = default)
    {
        var owned = await _user.CollectionCoins.AsNoTracking()
            .Where(c => c.Status == CoinStatus.Owned)
            .Include(c => c.Images)
            .ToListAsync(ct);
        // Every later read of c.CoinType comes after this call, so authorities, mints, years and
        // periods for owned coins rely on it running first.
        await _resolver.AttachAsync(owned, ct);

        int catalogueCount = await _catalog.CoinTypes.AsNoTracking().CountAsync(ct);
        // A collection with no owned coins is flagged so the dashboard can fall back to the
        // catalogue-wide figures.
        bool basedOnCatalogue = owned.Count == 0;
        var types = await _catalog.CoinTypes.AsNoTracking().Include(t => t.Images).ToListAsync(ct);

        var authorities = owned.Select(c => Coalesce(c.Authority, c.CoinType?.Authority))
                               .Where(a => !string.IsNullOrWhiteSpace(a)).Select(a => a!).ToList();
        var mints       = owned.Select(c => c.CoinType?.Mint)
                               .Where(m => !string.IsNullOrWhiteSpace(m)).Select(m => m!).ToList();
        // Both ends of each type's range go into one pool, so coins dated -44..-42 and 117..138
        // give PeriodFrom -44 and PeriodTo 138.
        var years       = owned.SelectMany(c => new[] { c.CoinType?.DateFrom, c.CoinType?.DateTo })
                               .Where(y => y.HasValue).Select(y => y!.Value).ToList();

        var topAuthorities    = TopAuthorities(types.Select(t => t.Authority));
        var topCollectionAuth = TopAuthorities(authorities);

        var periodDist    = BuildPeriods(types.Select(t => ClassifyPeriod(t)));
        var periodDistCol = BuildPeriods(owned.Select(c => ClassifyPeriod(c.CoinType)));

        // Thumbnail order: the user's own obverse image, then any user-owned image, then the
        // catalogue obverse, then any catalogue image. A coin image without IsUserOwned is skipped
        // by the first two steps.
        var recent = owned.OrderByDescending(c => c.CreatedAt).Take(24).Select(c => new RecentAcquisition(
            c.Id,
            CatalogTerms.Authority(Coalesce(c.Authority, c.CoinType?.Authority)),
            CatalogTerms.Denomination(Coalesce(c.Denomination, c.CoinType?.Denomination)),
            c.CoinType?.Mint, c.CoinType?.DateFrom, c.CoinType?.DateTo, c.CreatedAt,
            ThumbnailPath: c.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse && i.IsUserOwned)?.LocalPath
                              ?? c.Images.FirstOrDefault(i => i.IsUserOwned)?.LocalPath
                              ?? c.CoinType?.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse)?.LocalPath
                              ?? c.CoinType?.Images.FirstOrDefault()?.LocalPath,
            PurchaseDate: c.PurchaseDate)).ToList();

        return new DashboardStats
        {
            CollectionCount      = owned.Count,
            EstimatedValueTotal  = owned.Sum(c => c.EstimatedValue ?? 0m),
            AuthorityCount       = authorities.Distinct().Count(),
            MintCount            = mints.Distinct().Count(),
            PeriodFrom           = years.Count > 0 ? years.Min() : null,
            PeriodTo             = years.Count > 0 ? years.Max() : null,
            CatalogueTypeCount   = catalogueCount,
            TopAuthorities       = topAuthorities,
            TopAuthoritiesCollection = topCollectionAuth,
            PeriodDistribution   = periodDist,
            PeriodDistributionCollection = periodDistCol,
            RecentAcquisitions   = recent,
            BasedOnCatalogue     = basedOnCatalogue,
            Featured             = BuildFeatured(types)
        };
    }

    /// <summary>
    /// Groups on the raw string before translating it, so two spellings that translate to one label
    /// stay separate entries. Ties keep the order in which each value first appeared, because
    /// GroupBy and OrderByDescending preserve order.
    /// </summary>
    private static List<LabeledCount> TopAuthorities(IEnumerable<string?> source) =>
        source.Where(a => !string.IsNullOrWhiteSpace(a))
              .Select(a => a!)
              .GroupBy(a => a)
              .Select(g => new LabeledCount(CatalogTerms.Authority(g.Key), g.Count()))
              .OrderByDescending(x => x.Count)
              .Take(5)
              .ToList();

    /// <summary>Part chronologique normalisée, en libellé francisé, avec sa couleur (palette fixe par période).</summary>
    private static List<PeriodSlice> BuildPeriods(IEnumerable<string> labels)
    {
        // Keys are the untranslated period labels from ClassifyPeriod, which PeriodColors is keyed
        // on; any key missing from the table gets the fallback colour.
        var counts = labels.GroupBy(l => l)
                           .Select(g => (Period: g.Key, Count: g.Count()))
                           .OrderByDescending(x => x.Count)
                           .ToList();
        int total = counts.Sum(x => x.Count);
        if (total == 0) return new List<PeriodSlice>();
        // Shares are rounded to one decimal each, so three slices of 1 give 33.3 apiece and add up
        // to 99.9.
        return counts.Select(x => new PeriodSlice(
                CatalogTerms.Period(x.Period), x.Count,
                Math.Round(100.0 * x.Count / total, 1),
                PeriodColors.TryGetValue(x.Period, out var col) ? col : "#C7CDD6")).ToList();
    }

    // ---------- Featured ----------

    public async Task<FeaturedCoin?> GetFeaturedAsync(Guid coinTypeId, CancellationToken ct = default)
    {
        // Returns null when no catalogue type has this id.
        var c = await _catalog.CoinTypes.AsNoTracking()
            .Include(x => x.Images)
            .FirstOrDefaultAsync(x => x.Id == coinTypeId, ct);
        return c is null ? null : BuildFeatured(c);
    }

    private static FeaturedCoin? BuildFeatured(List<CoinType> catalogueTypes)
    {
        // Takes the first type with an obverse image, else the first with any image; with no
        // images anywhere there is no featured coin.
        var featured = catalogueTypes.FirstOrDefault(x => x.Images.Any(i => i.Side == ImageSide.Obverse))
                       ?? catalogueTypes.FirstOrDefault(x => x.Images.Any());
        return featured is null ? null : BuildFeatured(featured);
    }

    private static FeaturedCoin BuildFeatured(CoinType t)
    {
        // When no image is marked obverse, the first image is shown in its place; the reverse
        // stays null unless one is marked Reverse.
        var obverse = t.Images.FirstOrDefault(i => i.Side == ImageSide.Obverse) ?? t.Images.FirstOrDefault();
        var reverse = t.Images.FirstOrDefault(i => i.Side == ImageSide.Reverse);
        // Blank parts are dropped before joining, so a type with only a mint yields just the mint,
        // without separators.
        string meta = string.Join(" — ", new[] { t.DenominationLocalized, t.Mint, FormatRange(t.DateFrom, t.DateTo) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        var culture = DeskSuite.Localization.Localizer.Current.Culture;
        return new FeaturedCoin(
            t.Id,
            string.IsNullOrWhiteSpace(t.Authority) ? DeskSuite.Localization.Localizer.Current["PdfCoinType"] : t.AuthorityLocalized, meta,
            t.AuthorityLocalized, t.Mint, FormatRange(t.DateFrom, t.DateTo),
            t.MaterialLocalized, t.ReferencePrimary ?? t.RicReference,
            t.ObverseLegend, t.ReverseLegend, t.ObverseDescriptionLocalized,
            obverse?.LocalPath, reverse?.LocalPath,
            t.TypeFormat,
            t.WeightGrams is decimal w ? $"{w.ToString(culture)} g" : null,
            t.DiameterMm is decimal dm ? $"{dm.ToString(culture)} mm" : null,
            t.AxisHours is int ah ? $"{ah} h" : null);
    }

    // ---------- Helpers ----------

    /// <summary>La fiche de l'utilisateur l'emporte ; sinon le type du catalogue rattaché.</summary>
    private static string? Coalesce(string? userValue, string? catalogueValue) =>
        string.IsNullOrWhiteSpace(userValue) ? catalogueValue : userValue;

    /// <summary>Normalise l'étendue d'années, en « 27 av. J.-C. » plutôt que le « -27 » des données.</summary>
    private static string FormatRange(int? from, int? to)
    {
        // from -27 and to 14 gives "27 " plus BcSuffix, then " – 14". Equal ends, or only one end
        // known, give a single year.
        if (from is null && to is null) return "";
        if (from is not null && to is not null && from != to) return Year(from.Value) + " – " + Year(to.Value);
        return Year(from ?? to!.Value);

        static string Year(int y)
            => y >= 0 ? $"{y}" : $"{-y} {CatalogTerms.BcSuffix}";
    }

    /// <summary>Part chronologique d'un bien. La culture (monnaie gauloise, République romaine) prime sur les
    /// dates ; sinon la première année connue situe le type.</summary>
    private static string ClassifyPeriod(CoinType? type)
    {
        // Culture is checked before dates, so a Gaulish type dated 100 is still "Gauloises".
        if (type is null) return "Inconnu";
        switch (type.Culture)
        {
            case CoinCulture.Gaulish: return "Gauloises";
            case CoinCulture.RomanRepublican: return "République romaine";
        }
        // DateFrom wins over DateTo. Traced: -30 gives République romaine, -27 and 284 give
        // Haut-Empire, 285 gives Bas-Empire.
        int? year = type.DateFrom ?? type.DateTo;
        if (year is null) return "Inconnu";
        if (year < -27) return "République romaine";
        if (year <= 284) return "Haut-Empire";
        return "Bas-Empire";
    }

    private static readonly Dictionary<string, string> PeriodColors = new()
    {
        ["République romaine"] = "#2C7FDC",
        ["Haut-Empire"]        = "#86BB78",
        ["Bas-Empire"]         = "#F16D50",
        ["Gauloises"]          = "#67AEF1",
        ["Grecques"]           = "#C2A15A",
        ["Inconnu"]            = "#C7CDD6"
    };
}
