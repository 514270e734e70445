using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using AncientDesk.Data;
using AncientDesk.Core.Entities;
using AncientDesk.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace AncientDesk.App.Bootstrap;

public static class AppDatabaseInitializer
{
    /// <summary>
    /// Order matters: the staged swap and the reference refresh must replace the catalog file
    /// before any context opens it, and the FK repair must run after EnsureCreated so a brand-new
    /// user database is left alone.
    /// </summary>
    public static void Initialize(AppPaths paths)
    {
        paths.EnsureDirectories();
        ApplyStagedCatalogIfPresent(paths);
        // Split runs before the reference refresh so a legacy single database is divided first;
        // the refresh then may overwrite the catalog half with the shipped copy.
        DbSplitMigrator.SplitIfNeeded(paths.LegacyDatabase, paths.CatalogDatabase, paths.UserDatabase);
        RefreshCatalogFromReferenceIfChanged(paths);
        var catalogOptions = new DbContextOptionsBuilder<CatalogDbContext>()
            .UseSqlite($"Data Source={paths.CatalogDatabase}")
            .Options;
        var userOptions = new DbContextOptionsBuilder<UserDbContext>()
            .UseSqlite($"Data Source={paths.UserDatabase}")
            .Options;
        // EnsureCreated only runs when neither the staged file nor the reference copy produced a
        // catalog, giving an empty schema instead of a missing file.
        if (!File.Exists(paths.CatalogDatabase))
        {
            using var catalogDb = new CatalogDbContext(catalogOptions);
            catalogDb.Database.EnsureCreated();
        }
        // The search's full-text table is created once the catalogue is in place, when it lacks one.
        CatalogSearchIndex.EnsureCreated(paths.CatalogDatabase);
        using (var userDb = new UserDbContext(userOptions))
        {
            userDb.Database.EnsureCreated();
        }
        RepairDanglingCoinTypeFkIfNeeded(paths.UserDatabase);
        AddMissingCollectionCoinColumnsIfNeeded(paths.UserDatabase);
        ClearFrozenCatalogDescriptionsOnce(paths.UserDatabase);
        SeedWishlistOnce(paths, catalogOptions, userOptions);
    }

    private static void SeedWishlistOnce(AppPaths paths,
        DbContextOptions<CatalogDbContext> catalogOptions, DbContextOptions<UserDbContext> userOptions)
    {
        if (!File.Exists(paths.CatalogDatabase)) return;
        // The marker beside the user database ends the seeding once it has run, so entries the
        // user removes later are not added back at the next start.
        var marker = Path.Combine(Path.GetDirectoryName(paths.UserDatabase)!, ".wishlist-seeded");
        if (File.Exists(marker)) return;
        try
        {
            using var userDb = new UserDbContext(userOptions);
            // Seeding runs only while the user wishlist is empty, so once the user has any entry
            // the catalog's wanted flags are never copied again.
            if (userDb.Wishlist.Any()) { File.WriteAllText(marker, DateTime.UtcNow.ToString("O")); return; }
            using var catalogDb = new CatalogDbContext(catalogOptions);
            var wanted = catalogDb.CoinTypes.AsNoTracking()
                .Where(t => t.IsWanted)
                .Select(t => new { t.Id, t.WantedNotes, t.TargetPrice, t.WantedPriority })
                .ToList();
            if (wanted.Count == 0) return;
            foreach (var w in wanted)
                userDb.Wishlist.Add(new UserWishlist { CoinTypeId = w.Id, Notes = w.WantedNotes, TargetPrice = w.TargetPrice, Priority = w.WantedPriority });
            userDb.SaveChanges();
            File.WriteAllText(marker, DateTime.UtcNow.ToString("O"));
        }
        catch { }
    }

    // A catalog build staged by an earlier run is swapped in before sqlite opens the catalog.
    private static void ApplyStagedCatalogIfPresent(AppPaths paths)
    {
        if (!File.Exists(paths.StagedCatalogDatabase)) return;
        try
        {
            // Pooled connections can keep the catalog file open, which would make the delete fail.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // The empty suffix deletes the database itself; stale -wal/-shm files left beside a
            // new database would be replayed against it.
            foreach (var ext in new[] { "", "-wal", "-shm" })
            {
                var old = paths.CatalogDatabase + ext;
                if (File.Exists(old)) File.Delete(old);
            }
            File.Move(paths.StagedCatalogDatabase, paths.CatalogDatabase);
            if (File.Exists(paths.PendingCatalogVersionFile))
                File.Move(paths.PendingCatalogVersionFile, paths.CatalogVersionFile, overwrite: true);
        }
        catch { }
    }

    // Reference images next to the reference DB are all copied on first install; afterwards only missing ones are
    // added, so user edits survive catalog updates.
    private static void CopyReferenceImages(string referenceDb, AppPaths paths)
    {
        var srcDir = Path.Combine(Path.GetDirectoryName(referenceDb)!, "images", "reference");
        if (!Directory.Exists(srcDir)) return;
        Directory.CreateDirectory(paths.ReferenceImagesDir);
        // The version file stands in for "images already installed": when it is absent every
        // reference image is copied and overwrites existing ones.
        var hasImages = File.Exists(paths.CatalogVersionFile);
        foreach (var file in Directory.GetFiles(srcDir))
        {
            var dest = Path.Combine(paths.ReferenceImagesDir, Path.GetFileName(file));
            if (!hasImages || !File.Exists(dest)) File.Copy(file, dest, overwrite: true);
        }
    }

    // Copies a sqlite database together with its -wal/-shm sidecars.
    private static void CopyWithWal(string sourceDb, string targetDb)
    {
        File.Copy(sourceDb, targetDb, overwrite: true);
        foreach (var ext in new[] { "-wal", "-shm" })
        {
            var source = sourceDb + ext;
            if (File.Exists(source)) File.Copy(source, targetDb + ext, overwrite: true);
        }
    }

    // The reference catalog ships beside the executable; when its content changes (an app update brings a
    // rebuilt/expanded catalog), refresh the working catalog copy so new entries appear without data loss —
    // user data lives in the user database and is never touched here.
    private static void RefreshCatalogFromReferenceIfChanged(AppPaths paths)
    {
        var reference = TryFindReferenceDb();
        if (reference == null) return;
        string hash;
        // An unreadable reference file leaves the current catalog as is rather than deleting it.
        try { hash = HashFile(reference); } catch { return; }
        var current = File.Exists(paths.CatalogHashFile) ? SafeRead(paths.CatalogHashFile) : null;
        // The hash is compared case-insensitively and the refresh also runs when the catalog file
        // is missing even if the hash matches.
        if (File.Exists(paths.CatalogDatabase) && string.Equals(current, hash, StringComparison.OrdinalIgnoreCase)) return;
        try
        {
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            foreach (var ext in new[] { "", "-wal", "-shm" })
            {
                var old = paths.CatalogDatabase + ext;
                if (File.Exists(old)) File.Delete(old);
            }
            CopyWithWal(reference, paths.CatalogDatabase);
            CopyReferenceImages(reference, paths);
            // The hash is written last, so a copy that fails part-way is retried on the next
            // start.
            File.WriteAllText(paths.CatalogHashFile, hash);
        }
        catch { }
    }

    // Legacy user databases have their CollectionCoins.CoinTypeId FK attached to the user copy of CoinTypes.
    // After the catalog split, CoinTypes holds the live data and a user-side target no longer exists, so any
    // INSERT/UPDATE of a real CoinTypeId fails FK with "no such table: main.CoinTypes". Repair: drop that FK
    // (keeping the column) so catalog ids are accepted; integrity is handled at the app layer.
    private static void RepairDanglingCoinTypeFkIfNeeded(string userDbPath)
    {
        if (!File.Exists(userDbPath)) return;
        try
        {
            using var cn = new SqliteConnection($"Data Source={userDbPath}");
            cn.Open();
            var targets = new List<(string Name, string Sql)>();
            using (var cmd = cn.CreateCommand())
            {
                // Matches on the quoted table name in the stored CREATE text; a table with no such
                // reference is left untouched and the method exits early.
                cmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type='table' AND sql LIKE '%REFERENCES \"CoinTypes\"%'";
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read()) targets.Add((rdr.GetString(0), rdr.GetString(1)));
            }
            if (targets.Count == 0) return;
            RunSql(cn, null, "PRAGMA foreign_keys=OFF");
            using var tx = cn.BeginTransaction();
            foreach (var (table, createSql) in targets)
            {
                // rebuild the table without the dangling CoinTypes FK; dependent indexes are captured first and
                // recreated, because a table rebuild silently drops them
                var rebuilt = table + "_rebuild";
                var newSql = StripCoinTypeForeignKey(createSql, table, rebuilt);
                var indexSql = new List<string>();
                using (var cmd = cn.CreateCommand())
                {
                    cmd.Transaction = tx;
                    cmd.CommandText = "SELECT sql FROM sqlite_master WHERE type='index' AND tbl_name=$t AND sql IS NOT NULL";
                    cmd.Parameters.AddWithValue("$t", table);
                    using var rdr = cmd.ExecuteReader();
                    while (rdr.Read()) indexSql.Add(rdr.GetString(0));
                }
                RunSql(cn, tx, newSql);
                // SELECT * relies on the rebuilt table keeping the same column order, which holds
                // because only constraint text is removed.
                RunSql(cn, tx, $"INSERT INTO \"{rebuilt}\" SELECT * FROM \"{table}\"");
                RunSql(cn, tx, $"DROP TABLE \"{table}\"");
                RunSql(cn, tx, $"ALTER TABLE \"{rebuilt}\" RENAME TO \"{table}\"");
                foreach (var sql in indexSql) RunSql(cn, tx, sql);
            }
            tx.Commit();
            RunSql(cn, null, "PRAGMA foreign_keys=ON");
        }
        catch { }
    }

    private static void AddMissingCollectionCoinColumnsIfNeeded(string userDbPath)
    {
        if (!File.Exists(userDbPath)) return;
        try
        {
            using var cn = new SqliteConnection($"Data Source={userDbPath}");
            cn.Open();
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(\"CollectionCoins\")";
                using var rdr = cmd.ExecuteReader();
                while (rdr.Read()) existing.Add(rdr.GetString(1));
            }
            // An empty result means CollectionCoins does not exist, so no columns are added to a
            // table that isn't there.
            if (existing.Count == 0) return;
            foreach (var column in new[] { "ObverseLegend", "ReverseLegend" })
            {
                if (!existing.Contains(column))
                    RunSql(cn, null, $"ALTER TABLE \"CollectionCoins\" ADD COLUMN \"{column}\" TEXT NULL");
            }
        }
        catch { }
    }

    // Earlier builds copied the catalog description onto linked collection coins, so user copies kept stale
    // text. One-time migration (marker file) that clears those portrait-style copies on linked coins.
    private static void ClearFrozenCatalogDescriptionsOnce(string userDbPath)
    {
        if (!File.Exists(userDbPath)) return;
        var marker = Path.Combine(Path.GetDirectoryName(userDbPath)!, ".desc-frozen-cleared");
        // The marker sits beside the user database, so the clearing runs at most once per data
        // folder and is retried only if it failed before writing the marker.
        if (File.Exists(marker)) return;
        try
        {
            using var cn = new SqliteConnection($"Data Source={userDbPath}");
            cn.Open();
            RunSql(cn, null, @"
                UPDATE CollectionCoins SET Description = NULL
                WHERE CoinTypeId IS NOT NULL AND Description IS NOT NULL AND (
                      Description LIKE 'Buste %' OR Description LIKE 'Tête %' OR Description LIKE 'Bust %'
                   OR Description LIKE 'Head %' OR Description LIKE 'Draped%' OR Description LIKE 'Radiate%'
                   OR Description LIKE 'Laureate%' OR Description LIKE 'Helmeted%' OR Description LIKE 'Diademed%'
                   OR Description LIKE 'Male %' OR Description LIKE 'Female %' OR Description LIKE 'Jugate %'
                   OR Description LIKE 'Bare %' OR Description LIKE 'Veiled %'
                   OR Description LIKE '% holding %' OR Description LIKE '%head of %' OR Description LIKE '%bust of %'
                   OR Description LIKE '% draped,%' OR Description LIKE '% with %')");
            File.WriteAllText(marker, DateTime.UtcNow.ToString("O"));
        }
        catch { }
    }

    private static string StripCoinTypeForeignKey(string createSql, string table, string newTable)
    {
        var sql = createSql.Replace($"CREATE TABLE \"{table}\"", $"CREATE TABLE \"{newTable}\"");
        // This first pass removes a constraint followed by a comma, leaving a newline so the
        // surrounding columns stay separated.
        sql = System.Text.RegularExpressions.Regex.Replace(sql,
            "\\s*CONSTRAINT\\s+\"[^\"]*\"\\s+FOREIGN KEY\\s*\\([^)]*\\)\\s*REFERENCES\\s+\"CoinTypes\"\\s*\\([^)]*\\)(\\s+ON (?:DELETE|UPDATE) (?:SET NULL|SET DEFAULT|CASCADE|RESTRICT|NO ACTION))*\\s*,",
            "\n",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // The second pass catches a constraint that ended the definition list, which leaves a
        // trailing comma before the closing paren for the next step.
        sql = System.Text.RegularExpressions.Regex.Replace(sql,
            "\\s*CONSTRAINT\\s+\"[^\"]*\"\\s+FOREIGN KEY\\s*\\([^)]*\\)\\s*REFERENCES\\s+\"CoinTypes\"\\s*\\([^)]*\\)(\\s+ON (?:DELETE|UPDATE) (?:SET NULL|SET DEFAULT|CASCADE|RESTRICT|NO ACTION))*",
            "",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // guard: drop a comma left dangling directly before the closing paren
        sql = System.Text.RegularExpressions.Regex.Replace(sql, ",\\s*\\)", "\n)");
        return sql;
    }

    private static void RunSql(SqliteConnection cn, SqliteTransaction? tx, string sql)
    {
        using var cmd = cn.CreateCommand();
        cmd.Transaction = tx;
        cmd.CommandText = sql;
        cmd.ExecuteNonQuery();
    }

    private static string HashFile(string path)
    {
        using var stream = File.OpenRead(path);
        return Convert.ToHexString(SHA256.HashData(stream));
    }

    private static string? SafeRead(string path)
    {
        // Trimming lets a hash file with a trailing newline still compare equal.
        try { return File.ReadAllText(path).Trim(); } catch { return null; }
    }

    private static string? TryFindReferenceDb()
    {
        // Installed layouts are checked first; the upward search for a solution file only serves
        // runs from a source tree.
        var beside = new[]
        {
            Path.Combine(AppContext.BaseDirectory, "catalog", "ancientdesk-reference.db"),
            Path.Combine(AppContext.BaseDirectory, "ancientdesk-reference.db")
        };
        foreach (var candidate in beside)
            if (File.Exists(candidate)) return candidate;

        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null)
        {
            if (File.Exists(Path.Combine(dir.FullName, "AncientDesk.slnx")) || File.Exists(Path.Combine(dir.FullName, "AncientDesk.sln")))
            {
                // prefer the full built catalog; fall back to the seed copy
                var dist = Path.Combine(dir.FullName, "tools", "AncientDesk.DataBuilder", "dist", "ancientdesk-reference.sqlite");
                if (File.Exists(dist)) return dist;
                var seed = Path.Combine(dir.FullName, "seed", "ancientdesk-reference.db");
                // When a solution folder is found the search stops there even if neither catalog
                // exists, returning null rather than climbing further.
                return File.Exists(seed) ? seed : null;
            }
            dir = dir.Parent;
        }
        return null;
    }
}
