/*
 * Cuts a rectangle, given as fractions of the image's width and height, out of an image file,
 * writes it as a JPEG at quality 92 to a new uniquely named temp file, and returns that path. A
 * missing or undecodable file, or any exception, returns null instead.
 */
using AncientDesk.Core.Images;
using SkiaSharp;

namespace AncientDesk.Infrastructure;

/// <summary>Schneidet einen Bildausschnitt (relativ zum Bild) in eine temporäre JPEG-Datei aus.</summary>
public class ImageCropper : IImageCropper
{
    private readonly AppPaths _paths;
    public ImageCropper(AppPaths paths) => _paths = paths;

    /// <inheritdoc />
    public string? CropToTemp(string sourcePath, double relX, double relY, double relW, double relH)
    {
        try
        {
            var full = Path.IsPathRooted(sourcePath) ? sourcePath : Path.Combine(_paths.ImagesDir, sourcePath);
            if (!File.Exists(full)) return null;
            using var src = SKBitmap.Decode(full);
            if (src is null) return null;
            var x = (int)Math.Round(relX * src.Width);
            var y = (int)Math.Round(relY * src.Height);
            var w = (int)Math.Round(relW * src.Width);
            var h = (int)Math.Round(relH * src.Height);
            // Clamping keeps the origin inside the image and the size at least 1 pixel without
            // running past the right or bottom edge; for example, on a 1000-px-wide image, relX
            // 0.9 and relW 0.5 give x = 900 and w = 100.
            x = Math.Clamp(x, 0, src.Width - 1);
            y = Math.Clamp(y, 0, src.Height - 1);
            w = Math.Clamp(w, 1, src.Width - x);
            h = Math.Clamp(h, 1, src.Height - y);
            using var dst = new SKBitmap(w, h, false);
            if (!src.ExtractSubset(dst, SKRectI.Create(x, y, w, h))) return null;
            using var image = SKImage.FromBitmap(dst);
            using var data = image.Encode(SKEncodedImageFormat.Jpeg, 92);
            var folder = Path.Combine(Path.GetTempPath(), "AncientDesk");
            Directory.CreateDirectory(folder);
            var target = Path.Combine(folder, $"crop_{Guid.NewGuid():N}.jpg");
            using var ws = File.Create(target);
            data.SaveTo(ws);
            return target;
        }
        catch { return null; }  // Ein ungültiger Ausschnitt darf die gesamte Bearbeitung nicht scheitern lassen.
    }
}
