namespace AncientDesk.Core.Images;

/// <summary>
/// Removes the photo background around the subject. The Core owns only the
/// seam: the actual engine lives in the platform layer.
/// </summary>
public interface IImageBackgroundRemover
{
    /// <summary>
    /// Returns a path to a temporary image with the background removed;
    /// the caller owns cleanup.
    /// </summary>
    string? RemoveBackgroundToTemp(string sourcePath);
}
