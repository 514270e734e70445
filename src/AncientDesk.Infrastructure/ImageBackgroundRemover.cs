using AncientDesk.Core.Images;
using SkiaSharp;

namespace AncientDesk.Infrastructure;

/// <summary>Stellt Bilder frei: entfernt einen hellen, einheitlichen Hintergrund per Flutfüllung vom Rand her.</summary>
public class ImageBackgroundRemover : IImageBackgroundRemover
{
    private readonly AppPaths _paths;
    public ImageBackgroundRemover(AppPaths paths) => _paths = paths;

    // Großzügige Toleranzen: Der Hintergrund einer Fotografie variiert viel stärker als
    // ein scharf definierter Rand im Bild-Editor.
    private const double FloodTolerance = 44;
    /// <summary>
    /// The uniformity check is stricter than the flood tolerance, so a border has to be clearly
    /// even before the flood may spread more loosely.
    /// </summary>
    private const double GuardTolerance = 40;
    private const double MinLuminance = 200;
    /// <summary>
    /// At least 80 % of the border samples must lie near the mean colour. Otherwise the method
    /// returns null and leaves the image unchanged.
    /// </summary>
    private const double MinUniformRatio = 0.80;

    /// <inheritdoc />
    public string? RemoveBackgroundToTemp(string sourcePath)
    {
        try
        {
            var full = Path.IsPathRooted(sourcePath) ? sourcePath : Path.Combine(_paths.ImagesDir, sourcePath);
            if (!File.Exists(full)) return null;
            using var src = SKBitmap.Decode(full);
            if (src is null) return null;
            var w = src.Width; var h = src.Height;
            // Images smaller than 4 pixels in either dimension are rejected before any pixel
            // access.
            if (w < 4 || h < 4) return null;

            using var bmp = new SKBitmap(new SKImageInfo(w, h, SKColorType.Rgba8888, SKAlphaType.Unpremul));

            // Hintergrundfarbe als Mittelwert aller Randpixel.
            (byte r, byte g, byte b) BorderMean()
            {
                // This samples every border pixel, and the corners are counted
                // twice. n is always greater than 0 because w and h are at least 4.
                long r = 0, g = 0, b = 0; int n = 0;
                void Sample(int x, int y) { var c = bmp.GetPixel(x, y); r += c.Red; g += c.Green; b += c.Blue; n++; }
                for (int x = 0; x < w; x++) { Sample(x, 0); Sample(x, h - 1); }
                for (int y = 0; y < h; y++) { Sample(0, y); Sample(w - 1, y); }
                return ((byte)(r / n), (byte)(g / n), (byte)(b / n));
            }

            using (var cvs = new SKCanvas(bmp))
            {
                // Drawing onto a cleared Rgba8888 unpremultiplied bitmap normalises every source
                // format, so GetPixel and SetPixel see the same layout.
                cvs.Clear(SKColors.Transparent);
                cvs.DrawBitmap(src, 0, 0);
            }
            var (br, bg, bb) = BorderMean();

            // The background must be light, using the Rec. 601 luminance weights. For example,
            // pure grey (200,200,200) passes exactly at the threshold.
            if (0.299 * br + 0.587 * bg + 0.114 * bb < MinLuminance) return null;
            int within = 0; int total = 0;
            // Ist der Rand wirklich einheitlich? Sonst würde Motivfläche mit entfernt.
            void Check(int x, int y)
            { if (Dist(bmp.GetPixel(x, y), br, bg, bb) <= GuardTolerance) within++; total++; }
            for (int x = 0; x < w; x++) { Check(x, 0); Check(x, h - 1); }
            for (int y = 0; y < h; y++) { Check(0, y); Check(w - 1, y); }
            if (within < total * MinUniformRatio) return null;

            var visited = new bool[w * h];
            var queue = new Queue<int>();
            void Push(int x, int y)
            {
                if (x < 0 || y < 0 || x >= w || y >= h) return;
                var idx = y * w + x;
                if (visited[idx]) return;
                // Pixels are marked visited only when they match, so a non-matching pixel can be
                // tested again from another neighbour, but it is never enqueued.
                if (Dist(bmp.GetPixel(x, y), br, bg, bb) <= FloodTolerance) { visited[idx] = true; queue.Enqueue(idx); }
            }
            // Vom Rand her fluten
            for (int x = 0; x < w; x++) { Push(x, 0); Push(x, h - 1); }
            for (int y = 0; y < h; y++) { Push(0, y); Push(w - 1, y); }
            int cleared = 0;
            while (queue.Count > 0)
            { var idx = queue.Dequeue(); int x = idx % w, y = idx / w; bmp.SetPixel(x, y, SKColors.Transparent); cleared++;
              Push(x - 1, y); Push(x + 1, y); Push(x, y - 1); Push(x, y + 1); }
            // If nothing was cleared there is no point writing a file, so null is returned.
            if (cleared == 0) return null;

            using var img = SKImage.FromBitmap(bmp);
            using var data = img.Encode(SKEncodedImageFormat.Png, 100);
            var folder = Path.Combine(Path.GetTempPath(), "AncientDesk");
            Directory.CreateDirectory(folder);
            var targetPath = Path.Combine(folder, $"detour_{Guid.NewGuid():N}.png");
            using var ws = File.Create(targetPath);
            data.SaveTo(ws);
            return targetPath;
        }
        catch { return null; }  // Ein Ausfall dieser Zusatzhilfe darf die App nicht beeinträchtigen.
    }

    private static double Dist(SKColor c, byte r, byte g, byte b)
    {
        int dr = c.Red - r, dg = c.Green - g, db = c.Blue - b;
        return Math.Sqrt(dr * dr + dg * dg + db * db);
    }
}
