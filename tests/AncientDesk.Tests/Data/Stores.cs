using AncientDesk.Core.Entities;
using AncientDesk.Data;
using AncientDesk.Services.Catalogue;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.Tests.Data;

/// <summary>
/// catalog.db (a copy of the shipped seed, indexed as at start-up) and a fresh user.db in a new
/// data folder, opened the way ServiceConfiguration opens them.
/// </summary>
internal sealed class Stores
{
    public string CatalogPath { get; }
    public string UserPath { get; }

    public Stores()
    {
        var data = Path.Combine(TestSetup.NewDataRoot(), "data");
        Directory.CreateDirectory(data);
        CatalogPath = Path.Combine(data, "catalog.db");
        UserPath = Path.Combine(data, "user.db");
        File.Copy(SeedPath(), CatalogPath);
        CatalogSearchIndex.EnsureCreated(CatalogPath);
        using var user = User();
        user.Database.EnsureCreated();
    }

    public CatalogDbContext Catalog() =>
        new(new DbContextOptionsBuilder<CatalogDbContext>().UseSqlite("Data Source=" + CatalogPath).Options);

    public UserDbContext User() =>
        new(new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=" + UserPath).Options);

    public CoinTypeResolver Resolver() => new(Catalog());

    /// <summary>The seed type with this primary reference, with its images.</summary>
    public CoinType Type(string reference)
    {
        using var db = Catalog();
        return db.CoinTypes.AsNoTracking().Include(t => t.Images).Single(t => t.ReferencePrimary == reference);
    }

    private static string SeedPath()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "AncientDesk.sln"))) dir = dir.Parent;
        return Path.Combine(dir.FullName, "seed", "ancientdesk-reference.db");
    }
}
