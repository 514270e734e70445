/*
 * Copies a chosen image into the collection images folder under a fresh GUID file name, keeping
 * its lowercased extension or using .jpg if it has none. It returns the stored path together with
 * the uppercase hex SHA-256 of the copy.
 */
using AncientDesk.Core.Images;
using System.Security.Cryptography;

namespace AncientDesk.Infrastructure;

/// <summary>Speichert hochgeladene Sammlungs-Bilder dauerhaft im App-Datenverzeichnis (mit SHA256).</summary>
public class ImageStorage : IImageStorage
{
    private readonly AppPaths _paths;
    public ImageStorage(AppPaths paths) => _paths = paths;

    public async Task<StoredImage> SaveCollectionImageAsync(string sourcePath, CancellationToken ct = default)
    {
        Directory.CreateDirectory(_paths.CollectionImagesDir);
        var extension = Path.GetExtension(sourcePath);
        if (string.IsNullOrWhiteSpace(extension)) extension = ".jpg";
        var targetPath = Path.Combine(_paths.CollectionImagesDir, $"{Guid.NewGuid():N}{extension.ToLowerInvariant()}");
        await using (var src = File.OpenRead(sourcePath))
        await using (var dst = File.Create(targetPath))
        {
            await src.CopyToAsync(dst, ct);
        }
        // The hash is computed from the copy after it has been fully written and closed, so it
        // describes the stored file.
        await using var fs = File.OpenRead(targetPath);
        var hash = await SHA256.HashDataAsync(fs, ct);
        return new StoredImage(targetPath, Convert.ToHexString(hash));
    }

    public void DeleteIfExists(string localPath)
    {
        if (!string.IsNullOrWhiteSpace(localPath) && File.Exists(localPath))
            File.Delete(localPath);
    }
}
