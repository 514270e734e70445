/*
 * Asks a license server for a newer catalog package, downloads it, checks an optional SHA-256
 * checksum, takes over only its reference images and then records the version. CheckAsync posts
 * the stored license token to the server's /base/download endpoint and turns the JSON reply into a
 * BaseUpdateInfo, which DownloadAndStageAsync then consumes. The installed version is kept in the
 * catalog version file. A postponed version is kept in a separate marker file as
 * version|timestamp; CheckAsync reads that marker and a successful install deletes it. Every
 * failure inside CheckAsync produces null instead of an exception.
 */
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;
using AncientDesk.Core.Update;
using DeskSuite.Localization;
using System.IO.Compression;
using System.Net.Http.Json;
using System.Security.Cryptography;

namespace AncientDesk.Infrastructure;

/// <summary>
/// Fragt neue Katalog-Stände beim Lizenzserver ab (Lizenz-Token), lädt sie herunter,
/// übernimmt die mitgelieferten Referenzbilder und merkt sich die installierte Version.
/// </summary>
public class BaseUpdateService : IBaseUpdateService
{
    /// <summary>
    /// Static, so all instances share one client and its connections.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromMinutes(30) };
    private static readonly TimeSpan PostponeDelay = TimeSpan.FromDays(14);

    private readonly AppPaths _paths;
    private readonly ILicenseStore _store;
    private readonly IProductConfigProvider _product;

    public BaseUpdateService(AppPaths paths, ILicenseStore store, IProductConfigProvider product)
    {
        _paths = paths; _store = store; _product = product;
    }

    /// <summary>
    /// Trimmed so that a trailing newline in the file does not break the ordinal comparison in
    /// CheckAsync; the value is null while no version is installed.
    /// </summary>
    public string? InstalledVersion =>
        File.Exists(_paths.CatalogVersionFile) ? File.ReadAllText(_paths.CatalogVersionFile).Trim() : null;

    public async Task<BaseUpdateInfo?> CheckAsync(CancellationToken ct = default)
    {
        var token = _store.Load()?.RawToken;
        var server = _product.Get().LicenseServerUrl;
        // Without a stored token or a configured server URL there is nothing to ask, so no request
        // is sent.
        if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(server)) return null;

        try
        {
            using var resp = await Http.PostAsJsonAsync(server.TrimEnd('/') + "/base/download", new { token }, ct);
            if (!resp.IsSuccessStatusCode) return null;
            var body = await resp.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>(ct);
            // A missing or false available flag means there is no update; a non-boolean value
            // makes GetBoolean throw, and the catch turns that into null.
            if (!body.TryGetProperty("available", out var avail) || !avail.GetBoolean()) return null;
            var version = body.GetProperty("version").GetString() ?? "";
            var url = body.GetProperty("url").GetString() ?? "";
            // Checksum and size are optional: an empty checksum skips verification, and a size of
            // 0 only matters if the response also lacks Content-Length.
            var checksum = body.TryGetProperty("checksum", out var cs) ? cs.GetString() ?? "" : "";
            var size = body.TryGetProperty("size", out var sz) ? sz.GetInt64() : 0L;
            if (string.IsNullOrWhiteSpace(url)) return null;
            // Bereits installierter Stand ⇒ nichts anzubieten.
            if (!string.IsNullOrWhiteSpace(version) && string.Equals(version, InstalledVersion, StringComparison.Ordinal))
                return null;
            // Zurückgestellter Stand ⇒ innerhalb der Frist nicht erneut melden.
            if (IsPostponed(version)) return null;
            return new BaseUpdateInfo(version, url, checksum, size);
        }
        catch { return null; }  // Kein Netz ⇒ einfach nicht angeboten
    }

    public async Task DownloadAndStageAsync(BaseUpdateInfo info, IProgress<double>? progress, CancellationToken ct = default)
    {
        _paths.EnsureDirectories();
        // The file name is fixed, so a new download overwrites whatever an interrupted earlier one
        // left behind.
        var tmpZip = Path.Combine(_paths.DataDir, "catalog-download.zip");

        using (var resp = await Http.GetAsync(info.Url, HttpCompletionOption.ResponseHeadersRead, ct))
        {
            resp.EnsureSuccessStatusCode();
            // The HTTP Content-Length is used first, then the size reported by CheckAsync; if both
            // are missing, progress is only reported at the very end.
            var total = resp.Content.Headers.ContentLength ?? info.SizeBytes;
            await using var src = await resp.Content.ReadAsStreamAsync(ct);
            await using var dst = File.Create(tmpZip);
            var buffer = new byte[81920];
            long read = 0; int n;
            while ((n = await src.ReadAsync(buffer, ct)) > 0)
            {
                await dst.WriteAsync(buffer.AsMemory(0, n), ct);
                read += n;
                // Capped at 0.98, so 1.0 is reported only after verification, extraction and the
                // version write; for example, 50 of 50 MB still reports 0.98.
                if (total > 0) progress?.Report(Math.Min(0.98, (double)read / total));
            }
        }

        // Prüfsumme
        if (!string.IsNullOrWhiteSpace(info.Checksum))
        {
            string hash;
            await using (var fs = File.OpenRead(tmpZip))
                hash = Convert.ToHexString(await SHA256.HashDataAsync(fs, ct)).ToLowerInvariant();
            // ToHexString yields uppercase hex, so both sides are lowercased, and the server value
            // is also trimmed before the ordinal comparison.
            if (!string.Equals(hash, info.Checksum.Trim().ToLowerInvariant(), StringComparison.Ordinal))
            {
                File.Delete(tmpZip);
                throw new InvalidOperationException(Localizer.Current["DlCorrupted"]);
            }
        }

        // Nur die Bilder übernehmen — die Datenbank bleibt in Ruhe.
        using (var archive = ZipFile.OpenRead(tmpZip))
            foreach (var entry in archive.Entries)
            {
                // Directory entries end in a slash and carry no data, so they are skipped.
                if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\")) continue;
                var rel = entry.FullName.Replace('\\', '/');
                if (rel.StartsWith("images/reference/", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the file name is kept, so images/reference/a/x.jpg and
                    // images/reference/b/x.jpg both end up as x.jpg, and the later entry
                    // overwrites the earlier one.
                    var target = Path.Combine(_paths.ReferenceImagesDir, Path.GetFileName(rel));
                    entry.ExtractToFile(target, overwrite: true);
                }
            }
        File.Delete(tmpZip);

        // Erst NACH vollständiger Prüfung verbindlich übernehmen.
        await File.WriteAllTextAsync(_paths.CatalogVersionFile, info.Version, ct);
        // Erfolgreich übernommen ⇒ Rückstell-Merker aufheben.
        if (File.Exists(PostponeFile)) File.Delete(PostponeFile);
        progress?.Report(1.0);
    }

    /// <summary>
    /// Merkt sich, dass diese Version zurückgestellt wurde; sie wird dann für
    /// <see cref="PostponeDelay"/> nicht erneut angeboten.
    /// </summary>
    public void Postpone(BaseUpdateInfo info)
    {
        try
        {
            _paths.EnsureDirectories();
            // The "O" format keeps the UTC kind, which IsPostponed reads back with RoundtripKind.
            File.WriteAllText(PostponeFile, info.Version + "|" + DateTime.UtcNow.ToString("O"));
        }
        catch { /* nicht-fatal */ }
    }

    private string PostponeFile => Path.Combine(_paths.DataDir, "catalog.version.later");
    private bool IsPostponed(string version)
    {
        try
        {
            if (!File.Exists(PostponeFile)) return false;
            var parts = File.ReadAllText(PostponeFile).Trim().Split('|');
            // A marker matches only the same version string and only for 14 days, so one written
            // 13 days ago still hides the version and one written 15 days ago does not; an
            // unreadable or malformed marker counts as not postponed.
            return parts.Length == 2 && parts[0] == version
                && DateTime.TryParse(parts[1], null, System.Globalization.DateTimeStyles.RoundtripKind, out var t)
                && DateTime.UtcNow - t < PostponeDelay;
        }
        catch { return false; }
    }
}
