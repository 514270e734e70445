/*
 * Checks the SQLite full-text table CoinTypeSearch that CatalogSearchIndex keeps in the catalog
 * file, and how DbSplitMigrator recovers from an interrupted split. Counts are read through a raw
 * SqliteConnection, so they reflect what a MATCH finds in the file itself, apart from any EF
 * context.
 */
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace AncientDesk.Tests.Data;

public class CatalogSearchIndexTests
{
    /// <summary>
    /// Opens a fresh connection on each call and passes the query as the parameter $q. COUNT(*)
    /// comes back from SQLite as a 64-bit integer, hence the cast to long.
    /// </summary>
    private static long Count(string db, string match)
    {
        using var cn = new SqliteConnection("Data Source=" + db);
        cn.Open();
        using var cmd = cn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM CoinTypeSearch WHERE CoinTypeSearch MATCH $q";
        cmd.Parameters.AddWithValue("$q", match);
        return (long)cmd.ExecuteScalar()!;
    }

    [Fact]
    public void Index_is_filled_once_and_follows_inserts_updates_and_deletes()
    {
        var stores = new Stores();
        // A second start must neither fail nor index the catalogue twice.
        CatalogSearchIndex.EnsureCreated(stores.CatalogPath);
        // Stores has already run EnsureCreated once, so this is the second run. The seed gives 2
        // prefix hits for "edu", and a duplicate fill would double that.
        Assert.Equal(2, Count(stores.CatalogPath, "\"edu\"*"));

        using var db = stores.Catalog();
        var type = new CoinType { Culture = CoinCulture.Gaulish, Tribe = "Rèmes", Denomination = "Bronze" };
        db.CoinTypes.Add(type);
        db.SaveChanges();
        // The type is found by an unaccented query for the accented tribe "Rèmes", so the index
        // matches "remes" against it.
        Assert.Equal(1, Count(stores.CatalogPath, "\"remes\"*"));

        type.Tribe = "Leuques";
        db.SaveChanges();
        // The update removes the old tribe's terms from the index as well as adding the new ones.
        Assert.Equal(0, Count(stores.CatalogPath, "\"remes\"*"));
        Assert.Equal(1, Count(stores.CatalogPath, "\"leuques\""));

        db.CoinTypes.Remove(type);
        db.SaveChanges();
        // Deleting the type removes its row from the index.
        Assert.Equal(0, Count(stores.CatalogPath, "\"leuques\""));
    }

    [Fact]
    public void Split_stopped_after_the_catalog_file_is_redone_from_the_legacy_file()
    {
        var data = Path.Combine(TestSetup.NewDataRoot(), "data");
        Directory.CreateDirectory(data);
        string Db(string name) => Path.Combine(data, name);
        // Builds a legacy single-file database holding one collection coin.
        using (var legacy = new AncientDeskDbContext(new DbContextOptionsBuilder<AncientDeskDbContext>().UseSqlite("Data Source=" + Db("ancientdesk.db")).Options))
        {
            legacy.Database.EnsureCreated();
            legacy.CollectionCoins.Add(new CollectionCoin { InventoryNumber = "AD-0001" });
            legacy.SaveChanges();
        }
        // The earlier start wrote the catalog file, then stopped before the user file.
        File.Copy(Db("ancientdesk.db"), Db("catalog.db"));

        // catalog.db already exists but user.db does not. The migrator must still produce the user
        // file from the legacy file.
        DbSplitMigrator.SplitIfNeeded(Db("ancientdesk.db"), Db("catalog.db"), Db("user.db"));

        using var user = new UserDbContext(new DbContextOptionsBuilder<UserDbContext>().UseSqlite("Data Source=" + Db("user.db")).Options);
        Assert.Equal("AD-0001", user.CollectionCoins.Single().InventoryNumber);
    }
}
