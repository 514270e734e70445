/*
 * Stores collection images from a source path and deletes stored files by local path.
 */
namespace AncientDesk.Core.Images;

public interface IImageStorage
{
    Task<StoredImage> SaveCollectionImageAsync(string sourcePath, CancellationToken ct = default);
    void DeleteIfExists(string localPath);
}
