/*
 * Resolves every file and folder location the app uses from one root directory. The root is fixed
 * in the constructor, and every other property is recomputed from it on each read, so all paths
 * follow the same root. Data files sit under Root/data, images under Root/images with reference,
 * collection and thumbnails subfolders, and the settings, product, license and crash files sit
 * directly under Root. EnsureDirectories has to run before any writer that expects these folders
 * to exist.
 */
using System.IO;

namespace AncientDesk.Infrastructure;

/// <summary>Zentrale Pfadauflösung. Override über die Umgebungsvariable ANCIENTDESK_DATA_ROOT für Tests.</summary>
public class AppPaths
{
    public string Root { get; }
    public string DataDir => Path.Combine(Root, "data");
    public string LegacyDatabase => Path.Combine(DataDir, "ancientdesk.db");
    public string CatalogDatabase => Path.Combine(DataDir, "catalog.db");
    public string UserDatabase => Path.Combine(DataDir, "user.db");
    public string CatalogVersionFile => Path.Combine(DataDir, "catalog.version");
    public string CatalogHashFile => Path.Combine(DataDir, "catalog.hash");
    public string StagedCatalogDatabase => Path.Combine(DataDir, "catalog.db.incoming");
    public string PendingCatalogVersionFile => Path.Combine(DataDir, "catalog.version.incoming");
    public string ImagesDir => Path.Combine(Root, "images");
    public string ReferenceImagesDir => Path.Combine(ImagesDir, "reference");
    public string CollectionImagesDir => Path.Combine(ImagesDir, "collection");
    public string ThumbnailsDir => Path.Combine(ImagesDir, "thumbnails");
    public string BackupsDir => Path.Combine(Root, "backups");
    public string DocumentsDir => Path.Combine(Root, "documents");
    public string SettingsFile => Path.Combine(Root, "settings.json");
    public string ProductFile => Path.Combine(Root, "product.json");
    public string LicenseFile => Path.Combine(Root, "license.json");
    public string CrashLogFile => Path.Combine(Root, "crash.log");

    /// <param name="rootOverride">Tests übergeben hier ein Temp-/In-Memory-Verzeichnis.</param>
    /// <remarks>Setzt man die Env-Variable ANCIENTDESK_DATA_ROOT, landen ALLE Nutzerdaten dort statt im AppData —
    /// so können Tests die echte Datenbank nicht beschädigen oder verwaisen.</remarks>
    public AppPaths(string? rootOverride = null)
    {
        // Order of precedence: an explicit rootOverride wins, then the environment variable if it
        // is set and non-empty, and otherwise a fixed subfolder of the ApplicationData folder.
        Root = rootOverride ?? (Environment.GetEnvironmentVariable("ANCIENTDESK_DATA_ROOT") is { Length: > 0 } envPath
            ? envPath
            : Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "AncientDesk"));
    }

    public void EnsureDirectories()
    {
        // CreateDirectory also creates missing parents, so Root and images need not be listed
        // separately, and it leaves existing folders as they are.
        foreach (var dir in new[] { DataDir, ReferenceImagesDir, CollectionImagesDir, ThumbnailsDir, BackupsDir, DocumentsDir })
            Directory.CreateDirectory(dir);
    }
}
