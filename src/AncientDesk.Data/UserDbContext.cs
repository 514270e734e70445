using AncientDesk.Core.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace AncientDesk.Data;

public static class DbSplitMigrator
{
    /// <summary>
    /// Einmalige, verlustfreie Aufteilung: alle drei Tabellengruppen standen in EINER Datei.
    /// Ist schon alter Bestand da, aber noch keine Nutzerdatei, wird genommen:
    ///  - Katalogdatei = kompletter alter Bestand minus Nutzer-Tabellen (+ Bild-Zeilen der Coins)
    ///  - Nutzerdatei  = Sammlungs-Tabellen (+ Bild-Zeilen der Sammlung), Katalog-Spuren raus
    /// </summary>
    public static void SplitIfNeeded(string oldDbPath, string catalogDbPath, string userDbPath)
    {
        // Only the user file counts as already split: it is moved into place last, so a split that
        // stopped before it is redone from the legacy file, which is still there.
        if (File.Exists(userDbPath)) return;                                 // bereits gesplittet
        if (!File.Exists(oldDbPath)) return;                                 // Frischinstallation

        // ── Katalogdatei aus dem Vollbestand ──
        Copy(oldDbPath, catalogDbPath);
        // Catalog image rows stay while images tied to personal coins are removed, because the
        // personal tables are dropped from this file.
        WithConnection(catalogDbPath, cn =>
        {
            // Foreign keys are switched off so tables can be dropped in any order without
            // referencing rows blocking or cascading.
            Exec(cn, "PRAGMA foreign_keys=OFF;");
            // Bild-Zeilen der Sammlung aus Katalog-Bildtabelle weg
            Exec(cn, "DELETE FROM ImageAssets WHERE CollectionCoinId IS NOT NULL;");
            // Sammlungs-Tabellen im Katalog weg (bewusst loeschen)
            foreach (var t in new[] { "ProvenanceEvents", "ValuationEntries", "CollectionCoins", "Trays" })
                Exec(cn, $"DROP TABLE IF EXISTS \"{t}\";");
            // VACUUM shrinks the file after the drops; it cannot run inside a transaction, so each
            // statement runs on its own.
            Exec(cn, "VACUUM;");
        });

        // ── Nutzerdatei ── (erst unter Zwischennamen, damit eine halbe Datei nie als fertig gilt)
        var userTmpPath = userDbPath + ".split";
        Copy(oldDbPath, userTmpPath);
        WithConnection(userTmpPath, cn =>
        {
            Exec(cn, "PRAGMA foreign_keys=OFF;");
            // Katalog-Bild-Zeilen weg (bleiben im Katalog)
            Exec(cn, "DELETE FROM ImageAssets WHERE CoinTypeId IS NOT NULL;");
            // Such-Trigger + FTS + Katalog-Tabellen im User-Store weg
            foreach (var tr in new[] { "CoinTypes_ai", "CoinTypes_ad", "CoinTypes_au" })
                Exec(cn, $"DROP TRIGGER IF EXISTS {tr};");
            // The search triggers are dropped before their tables, since they refer to CoinTypes
            // and the search table.
            Exec(cn, "DROP TABLE IF EXISTS CoinTypeSearch;");
            foreach (var t in new[] { "CoinReferences", "ExternalIdentifiers", "SourceRecords", "CoinTypes" })
                Exec(cn, $"DROP TABLE IF EXISTS \"{t}\";");

            // Merkliste neu anlegen
            Exec(cn, "CREATE TABLE IF NOT EXISTS \"Wishlist\" (\"Id\" TEXT NOT NULL CONSTRAINT \"PK_Wishlist\" PRIMARY KEY, \"CoinTypeId\" TEXT NOT NULL, \"Notes\" TEXT NULL, \"TargetPrice\" TEXT NULL, \"Priority\" INTEGER NULL, \"AddedAt\" TEXT NOT NULL);");
            // The unique index allows each coin type on the wishlist only once; the model matches
            // it with a unique index.
            Exec(cn, "CREATE UNIQUE INDEX IF NOT EXISTS \"IX_Wishlist_CoinTypeId\" ON \"Wishlist\" (\"CoinTypeId\");");
            Exec(cn, "VACUUM;");
        });

        // Pooled connections can keep the old and the new file open, which would make the renames
        // below fail on Windows.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Move(userTmpPath, userDbPath);
        // The old file is only renamed after both new files exist, so a failed split leaves it in
        // place; a rename failure is swallowed and the next start returns early because the user
        // file already exists.
        try { File.Move(oldDbPath, oldDbPath + ".pre-split.bak", overwrite: true); } catch { }   // alles Alte bleibt vorerst als Backup
    }

    // WAL committen + Datei kopieren (ohne -wal/-shm -> konsistenter Clone)
    private static void Copy(string src, string dst)
    {
        // Checkpointing with TRUNCATE moves all WAL pages into the main file first, so copying
        // only that file gives a complete snapshot without the -wal and -shm files.
        WithConnection(src, cn => Exec(cn, "PRAGMA wal_checkpoint(TRUNCATE);"));
        File.Copy(src, dst, overwrite: true);
    }
    private static void WithConnection(string dbPath, Action<Microsoft.Data.Sqlite.SqliteConnection> action)
    {
        using var cn = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={dbPath}");
        cn.Open();
        action(cn);
    }
    private static void Exec(Microsoft.Data.Sqlite.SqliteConnection cn, string sql)
    {
        using var cmd = cn.CreateCommand();
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }
}

public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<AncientDeskDbContext>
{
    public AncientDeskDbContext CreateDbContext(string[] args)
    {
        var opts = new DbContextOptionsBuilder<AncientDeskDbContext>()
            .UseSqlite("Data Source=ancientdesk-designtime.db")
            .Options;
        return new AncientDeskDbContext(opts);
    }
}

/// <summary>Eigene Nutzerdatei: nur persoenliche Sammlungsobjekte.
/// Kopie der Objekttabellen aus der Hauptdatei - Motive bleiben Katalogreferenzen.</summary>
public class UserDbContext : DbContext
{
    public UserDbContext(DbContextOptions<UserDbContext> options) : base(options) { }

    public DbSet<CollectionCoin> CollectionCoins => Set<CollectionCoin>();
    public DbSet<ImageAsset> ImageAssets => Set<ImageAsset>();
    public DbSet<ProvenanceEvent> ProvenanceEvents => Set<ProvenanceEvent>();
    public DbSet<ValuationEntry> ValuationEntries => Set<ValuationEntry>();
    public DbSet<Tray> Trays => Set<Tray>();
    public DbSet<UserWishlist> Wishlist => Set<UserWishlist>();

    protected override void OnModelCreating(ModelBuilder b)
    {
        base.OnModelCreating(b);

        b.Entity<CollectionCoin>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.InventoryNumber).HasMaxLength(60);
            e.Property(x => x.WeightGrams).HasPrecision(10, 3);
            e.Property(x => x.DiameterMm).HasPrecision(10, 2);
            e.Property(x => x.PurchasePrice).HasPrecision(18, 2);
            e.Property(x => x.EstimatedValue).HasPrecision(18, 2);
            e.HasIndex(x => x.Status);
            e.HasIndex(x => x.InventoryNumber);
            e.HasIndex(x => x.CoinTypeId);
            // CoinType lives in the catalog file, so it is not mapped here; only the CoinTypeId
            // value is stored.
            e.Ignore(x => x.CoinType);
            // Deleting a tray keeps its coins and sets their TrayId to null.
            e.HasOne(x => x.Tray).WithMany(t => t.Coins).HasForeignKey(x => x.TrayId)
             .OnDelete(DeleteBehavior.SetNull);
        });

        b.Entity<ImageAsset>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.LocalPath).HasMaxLength(500);
            e.HasIndex(x => x.CollectionCoinId);
            e.Ignore(x => x.CoinType);
            // Deleting a collection coin also deletes its images, provenance events and
            // valuations.
            e.HasOne(x => x.CollectionCoin).WithMany(c => c.Images).HasForeignKey(x => x.CollectionCoinId)
             .OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<ProvenanceEvent>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Price).HasPrecision(18, 2);
            e.HasIndex(x => x.CollectionCoinId);
            e.HasOne(x => x.CollectionCoin).WithMany(c => c.ProvenanceEvents).HasForeignKey(x => x.CollectionCoinId)
             .OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<ValuationEntry>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Amount).HasPrecision(18, 2);
            e.HasIndex(x => x.CollectionCoinId);
            e.HasOne(x => x.CollectionCoin).WithMany(c => c.Valuations).HasForeignKey(x => x.CollectionCoinId)
             .OnDelete(DeleteBehavior.Cascade);
        });

        b.Entity<Tray>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.Name).HasMaxLength(120);
        });

        b.Entity<UserWishlist>(e =>
        {
            e.HasKey(x => x.Id);
            e.Property(x => x.TargetPrice).HasPrecision(18, 2);
            e.HasIndex(x => x.CoinTypeId).IsUnique();
        });
    }
}
