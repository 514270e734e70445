using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Data;
using Microsoft.Data.Sqlite;
using Xunit;

namespace AncientDesk.Tests.Data;

public class CatalogSearchIndexTests
{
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
        Assert.Equal(2, Count(stores.CatalogPath, "\"edu\"*"));

        using var db = stores.Catalog();
        var type = new CoinType { Culture = CoinCulture.Gaulish, Tribe = "Rèmes", Denomination = "Bronze" };
        db.CoinTypes.Add(type);
        db.SaveChanges();
        Assert.Equal(1, Count(stores.CatalogPath, "\"remes\"*"));

        type.Tribe = "Leuques";
        db.SaveChanges();
        Assert.Equal(0, Count(stores.CatalogPath, "\"remes\"*"));
        Assert.Equal(1, Count(stores.CatalogPath, "\"leuques\""));

        db.CoinTypes.Remove(type);
        db.SaveChanges();
        Assert.Equal(0, Count(stores.CatalogPath, "\"leuques\""));
    }
}
