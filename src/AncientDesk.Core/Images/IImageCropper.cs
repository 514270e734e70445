namespace AncientDesk.Core.Images;

/// <summary>
/// Crops a source image to a normalized region (0..1 fractions of width/height)
/// and returns a path to a temporary image. The Core owns only the seam: the
/// imaging engine lives in the platform layer, beside <see cref="IImageBackgroundRemover"/>.
/// </summary>
public interface IImageCropper
{
    /// <summary>
    /// Returns a path to a temporary image; the caller owns cleanup.
    /// </summary>
    string? CropToTemp(string sourcePath, double relX, double relY, double relW, double relH);
}
