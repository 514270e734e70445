/*
 * Exercises the image services resolved from the app's container against pictures drawn with
 * SkiaSharp: recognition against catalogue photos, relative cropping, background removal and
 * storing a collection copy. A seeded drawing helper makes reference and user photos that differ
 * only in size and encoding, so recognition is tested on near-duplicates; a second helper encodes
 * a bitmap to disk and returns its path. Each test starts a fresh data root and builds its own
 * container before resolving services.
 */
using System.Security.Cryptography;
using AncientDesk.App.Bootstrap;
using AncientDesk.Core.Images;
using AncientDesk.Core.Recognition;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Xunit;

namespace AncientDesk.Tests.Infrastructure;

public class ImageTests
{
    /// <summary>A busy picture of coloured blocks; the same seed draws the same picture at any width.</summary>
    internal static string Picture(string folder, int seed, int width, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
    {
        var random = new Random(seed);
        // Height is three quarters of width with integer division, e.g. 400 gives 300 and 260
        // gives 195.
        var height = width * 3 / 4;
        using var bitmap = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Gray);
            // Fourteen blocks, each a third of the picture wide and high, take their colours and
            // positions from the seeded generator in the same order, so positions scale with
            // width.
            for (var i = 0; i < 14; i++)
            {
                using var paint = new SKPaint { Color = new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256)) };
                canvas.DrawRect(SKRect.Create((float)random.NextDouble() * width, (float)random.NextDouble() * height, width / 3f, height / 3f), paint);
            }
        }
        // The file name joins seed and width, so the same seed at two widths gives two files; any
        // non-PNG format is named .jpg.
        return Save(bitmap, Path.Combine(folder, $"{seed}-{width}.{(format == SKEncodedImageFormat.Png ? "png" : "jpg")}"), format);
    }

    /// <summary>
    /// Encodes the bitmap at quality 80 and writes the bytes to path, returning that path so calls
    /// can be nested.
    /// </summary>
    private static string Save(SKBitmap bitmap, string path, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
    {
        using var image = SKImage.FromBitmap(bitmap);
        using var data = image.Encode(format, 80);
        File.WriteAllBytes(path, data.ToArray());
        return path;
    }

    [Fact]
    public void Recognition_ranks_the_photos_own_type_first_and_returns_nothing_for_unreadable_photos()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var recognition = services.GetRequiredService<ICoinRecognitionService>();
        var images = Path.Combine(root, "images");
        var reference = Directory.CreateDirectory(Path.Combine(images, "reference")).FullName;
        // Catalogue paths are relative to the images folder, as stored in the catalogue.
        IReadOnlyList<string> Ref(int seed) => [Path.GetRelativePath(images, Picture(reference, seed, 400))];
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
        // Type c has no reverse image, so two-sided matching must cope with an empty side.
        var catalogue = new[] { new CoinSidedEntry(a, Ref(1), Ref(2)), new CoinSidedEntry(b, Ref(3), Ref(4)), new CoinSidedEntry(c, Ref(5), []) };
        // The user's photos: the same pictures, smaller and re-encoded as JPEG.
        var obverse = Picture(root, 3, 260, SKEncodedImageFormat.Jpeg);
        var reverse = Picture(root, 4, 260, SKEncodedImageFormat.Jpeg);

        var both = recognition.MatchTwoSided(obverse, reverse, catalogue);
        Assert.Equal(b, both[0].CoinTypeId);
        // The top match, b, must score above 0.9 while the runner-up stays below 0.8; on failure
        // the message lists every similarity.
        Assert.True(both[0].Similarity > 0.9 && both[1].Similarity < 0.8, string.Join(", ", both.Select(m => m.Similarity)));
        // With no obverse, the reverse photo alone still picks b.
        Assert.Equal(b, recognition.MatchTwoSided(null, reverse, catalogue)[0].CoinTypeId);
        // One-sided entries merge both sides' paths, so Match compares the photo against every
        // reference picture of each type.
        var oneSided = catalogue.Select(e => new CoinImageEntry(e.CoinTypeId, [.. e.ObversePaths, .. e.ReversePaths]));
        Assert.Equal(b, recognition.Match(obverse, oneSided)[0].CoinTypeId);

        var broken = Path.Combine(root, "broken.jpg");
        File.WriteAllText(broken, "not an image");
        // A file that does not decode, or one that does not exist, yields an empty list rather
        // than an exception.
        Assert.Empty(recognition.Match(broken, oneSided));
        Assert.Empty(recognition.MatchTwoSided(broken, Path.Combine(root, "missing.jpg"), catalogue));
    }

    [Fact]
    public void Crop_cuts_out_the_relative_region()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        using var bitmap = new SKBitmap(400, 300);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Red);
            using var blue = new SKPaint { Color = SKColors.Blue };
            canvas.DrawRect(200, 0, 200, 300, blue);
        }
        // All four values are 0.5, so the region is half the width and height, offset by half: on
        // 400×300 it is 200×150 and lies in the blue right half.
        var crop = services.GetRequiredService<IImageCropper>().CropToTemp(Save(bitmap, Path.Combine(root, "coin.png")), 0.5, 0.5, 0.5, 0.5);

        using var result = SKBitmap.Decode(crop);
        Assert.Equal((200, 150), (result.Width, result.Height));
        // Pixel (100, 75) is the centre of the 200×150 crop.
        var centre = result.GetPixel(100, 75);
        Assert.True(centre.Blue > 200 && centre.Red < 50, centre.ToString());
    }

    [Fact]
    public void Background_removal_clears_a_light_plain_background_and_refuses_a_busy_one()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var remover = services.GetRequiredService<IImageBackgroundRemover>();
        using var bitmap = new SKBitmap(200, 200);
        using (var canvas = new SKCanvas(bitmap))
        {
            // A near-white background with an antialiased bronze disc of radius 60 centred in the
            // 200×200 square.
            canvas.Clear(new SKColor(245, 245, 240));
            using var bronze = new SKPaint { Color = new SKColor(120, 80, 40), IsAntialias = true };
            canvas.DrawCircle(100, 100, 60, bronze);
        }

        using var result = SKBitmap.Decode(remover.RemoveBackgroundToTemp(Save(bitmap, Path.Combine(root, "plain.png"))));
        // Corner (5, 5) lies outside the disc and must become fully transparent, while the centre
        // stays opaque.
        Assert.Equal((0, 255), (result.GetPixel(5, 5).Alpha, result.GetPixel(100, 100).Alpha));
        // A busy picture of random blocks gives null instead of an output path.
        Assert.Null(remover.RemoveBackgroundToTemp(Picture(root, 6, 200)));
    }

    [Fact]
    public async Task A_stored_image_is_a_copy_in_the_collection_folder_with_its_SHA256()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var source = Picture(root, 7, 100);

        var stored = await services.GetRequiredService<IImageStorage>().SaveCollectionImageAsync(source);

        // The copy sits in images/collection under the data root, and its hash is the uppercase
        // hex SHA-256 of the source bytes.
        Assert.Equal(Path.Combine(root, "images", "collection"), Path.GetDirectoryName(stored.LocalPath));
        Assert.Equal(Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(source))), stored.Sha256);
    }
}
