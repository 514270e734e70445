/*
 * Packs the user database with its -wal and -shm sidecar files, the collection images and the
 * documents into a timestamped ZIP in the backups folder, and unpacks such a ZIP back over the
 * live data. Creation writes entries under database/, images/collection/ and documents/ plus a
 * manifest.json, and RestoreAsync reads the same prefixes back, so the two must stay in step.
 * Restore replaces the database files, but it only adds or overwrites image and document files, so
 * files missing from the backup stay in place.
 */
using AncientDesk.Core.Backup;
using System.IO.Compression;
using System.Text.Json;

namespace AncientDesk.Infrastructure;

/// <summary>Erstellt ZIP-Backups (Datenbank + Bilder + Dokumente + Manifest) und restauriert sie.</summary>
public class BackupService : IBackupService
{
    private readonly AppPaths _paths;
    public BackupService(AppPaths paths) => _paths = paths;

    public DateTime? LastBackupAt()
    {
        if (!System.IO.Directory.Exists(_paths.BackupsDir)) return null;
        var last = new DirectoryInfo(_paths.BackupsDir).EnumerateFiles("AncientDesk_Backup_*.zip")
            .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
        // The archives are ordered by UTC write time, but the value returned is the local write
        // time.
        return last?.LastWriteTime;
    }

    /// <summary>Hinweis: Erwartet, dass die Datenbank mit checkpoint() weggeschrieben wurde (macht das Storage).</summary>
    public async Task<string> CreateBackupAsync(CancellationToken ct = default)
    {
        Directory.CreateDirectory(_paths.BackupsDir);
        // The stamp carries milliseconds, so two backups started within the same second still get
        // their own file name for ZipFile.Open in Create mode.
        var stamp = DateTime.Now.ToString("yyyy-MM-dd_HHmmss_fff");
        var zipPath = Path.Combine(_paths.BackupsDir, $"AncientDesk_Backup_{stamp}.zip");
        // The using block disposes the archive before the path is returned, and disposal is what
        // writes the ZIP's central directory.
        using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
        {
            // An empty suffix picks the main database file, and the -wal and -shm companions are
            // added only if they exist.
            foreach (var suffix in new[] { "", "-wal", "-shm" })
            {
                var db = _paths.UserDatabase + suffix;
                if (File.Exists(db)) zip.CreateEntryFromFile(db, "database/" + Path.GetFileName(db));
            }

            AddDirectory(zip, _paths.CollectionImagesDir, "images/collection");
            AddDirectory(zip, _paths.DocumentsDir, "documents");

            var manifest = JsonSerializer.Serialize(new
            {
                application = "AncientDesk",
                createdAt = DateTime.UtcNow,
                userDatabase = Path.GetFileName(_paths.UserDatabase),
            }, new JsonSerializerOptions { WriteIndented = true });
            var entry = zip.CreateEntry("manifest.json");
            await using var writer = new StreamWriter(entry.Open());
            await writer.WriteAsync(manifest);
        }
        return zipPath;
    }

    private static void AddDirectory(ZipArchive zip, string dir, string entryPrefix)
    {
        if (!Directory.Exists(dir)) return;
        foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
        {
            // Backslashes are turned into '/' for the entry name, so a file sub\a.jpg under
            // documents is stored as documents/sub/a.jpg.
            var relative = Path.GetRelativePath(dir, file).Replace('\\', '/');
            zip.CreateEntryFromFile(file, entryPrefix + "/" + relative);
        }
    }

    public Task RestoreAsync(string zipPath, CancellationToken ct = default)
    {
        var tempDir = Path.Combine(Path.GetTempPath(), "AncientDeskRestore_" + Guid.NewGuid().ToString("N"));
        // Extraction runs before anything in the data folder is touched, so a broken archive
        // throws while the live data is still unchanged.
        ZipFile.ExtractToDirectory(zipPath, tempDir);
        try
        {
            _paths.EnsureDirectories();
            // Die Verbindung hat der Aufrufer zuvor auf dieselbe Datei umgeleitet — also nur
            // die Ziel-Verzeichnisse sicherstellen, dann darf die Datenbank ersetzt werden.
            var extractedDb = Path.Combine(tempDir, "database");
            if (Directory.Exists(extractedDb))
            {
                // The user database and the legacy database are both deleted first, each with its
                // sidecars, so no old -wal or -shm file is left next to the restored database.
                foreach (var target in new[] { _paths.UserDatabase, _paths.LegacyDatabase })
                {
                    foreach (var suffix in new[] { "", "-wal", "-shm" })
                    {
                        var leftover = target + suffix;
                        if (File.Exists(leftover)) File.Delete(leftover);
                    }
                }
                // Files keep their archived names, so a backed-up user.db, together with any -wal
                // and -shm files, lands under the same names in the data folder.
                foreach (var file in Directory.GetFiles(extractedDb))
                    File.Copy(file, Path.Combine(_paths.DataDir, Path.GetFileName(file)), overwrite: true);
            }
            ReplaceDirectory(Path.Combine(tempDir, "images", "collection"), _paths.CollectionImagesDir);
            ReplaceDirectory(Path.Combine(tempDir, "documents"), _paths.DocumentsDir);
        }
        finally
        {
            try { Directory.Delete(tempDir, recursive: true); } catch { /* Reste im Temp-Ordner sind harmlos. */ }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Merges instead of replacing: files are copied with overwrite, subfolders are created as
    /// needed, and nothing already in target is removed.
    /// </summary>
    private static void ReplaceDirectory(string source, string target)
    {
        if (!Directory.Exists(source)) return;
        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var relative = Path.GetRelativePath(source, file);
            var targetFile = Path.Combine(target, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(targetFile)!);
            File.Copy(file, targetFile, overwrite: true);
        }
    }
}
