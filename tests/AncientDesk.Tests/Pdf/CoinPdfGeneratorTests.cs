/*
 * Tests the PDF generator by building coins and types in memory, writing real PNG files under a
 * fresh images folder, generating a PDF and reading it back with PdfPig to check each page's text,
 * words and image widths. The constructor points the generator's static ImagesRoot at this test's
 * folder, so relative image paths resolve there. Most PNGs get a distinct width, so the sorted
 * widths show which files were drawn.
 */
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Pdf;
using AncientDesk.Pdf;
using DeskSuite.Localization;
using SkiaSharp;
using UglyToad.PdfPig;
using Xunit;

namespace AncientDesk.Tests.Pdf;

public class CoinPdfGeneratorTests
{
    // One instance for every test, as the app registers it (a singleton).
    private static readonly ICoinPdfGenerator Pdf = new CoinPdfGenerator();

    /// <summary>
    /// Each test instance gets its own data root, so the image files and PDFs of one test never
    /// meet another's.
    /// </summary>
    private readonly string _root = TestSetup.NewDataRoot();
    private readonly string _images;

    public CoinPdfGeneratorTests()
    {
        // As ServiceConfiguration does: the images folder under the data root.
        _images = Path.Combine(_root, "images");
        // ImagesRoot is static and shared by the single generator, so each test resets it to its
        // own folder before generating.
        CoinPdfGenerator.ImagesRoot = _images;
    }

    /// <summary>Writes a plain PNG under the images folder and returns its relative path.</summary>
    private string Png(string name, int width, int height = 100)
    {
        var path = Path.Combine(_images, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var bitmap = new SKBitmap(width, height);
        // The red channel follows the width (110 gives red 110), so the pixels differ with the
        // width.
        bitmap.Erase(new SKColor((byte)(width % 256), 120, 60));
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
        // Returns the relative name rather than the full path, so callers can store it as a
        // LocalPath that resolves against ImagesRoot.
        return name;
    }

    private static ImageAsset Image(string path, ImageSide side, bool owned = false) =>
        new() { LocalPath = path, Side = side, IsUserOwned = owned };

    /// <summary>Text and image widths of each page.</summary>
    private static List<(string Text, List<int> ImageWidths, IEnumerable<string> Words)> Read(string path)
    {
        using var doc = PdfDocument.Open(path);
        // Widths are sorted so that assertions do not depend on where the images are placed; words
        // stay in reading order so inventory numbers can be checked in sequence.
        return doc.GetPages().Select(p => (p.Text, p.GetImages().Select(i => i.WidthInSamples).OrderBy(w => w).ToList(),
            (IEnumerable<string>)p.GetWords().Select(w => w.Text).ToList())).ToList();
    }

    [Fact]
    public async Task CollectionSheet_ShowsPhotosProvenanceLegendsAndNotes()
    {
        var type = new CoinType { Authority = "Auguste", Mint = "Lugdunum", ReverseLegend = "C L CAESARES", RicReference = "RIC I 207" };
        type.Images.Add(Image(Png("reference/type.png", 90), ImageSide.Obverse));
        var coin = new CollectionCoin
        {
            CoinType = type, InventoryNumber = "AD-0042", Authority = " ", Notes = "Nettoyée en 2019",
            ObverseLegend = "CAESAR AVGVSTVS DIVI F PATER PATRIAE",
        };
        // One photo by a path relative to the images folder, one by a full path.
        coin.Images.Add(Image(Png("collection/a.png", 110), ImageSide.Obverse, owned: true));
        // Path.Combine makes this one an absolute path under the images folder, which must resolve
        // as well as a relative one.
        coin.Images.Add(Image(Path.Combine(_images, Png("collection/b.png", 130)), ImageSide.Reverse, owned: true));
        // Order 2 is added before Order 1, so the expected order can only come from the Order
        // field, not from insertion order.
        coin.ProvenanceEvents.Add(new ProvenanceEvent { AuctionHouse = "CNG", LotNumber = "123", Date = new DateTime(2015, 5, 1), Order = 2 });
        coin.ProvenanceEvents.Add(new ProvenanceEvent { Collection = "Coll. Dupont", Date = new DateTime(1978, 1, 1), Order = 1 });

        var path = Path.Combine(_root, "sheet.pdf");
        await Pdf.GenerateCollectionCoinAsync(coin, path);

        var page = Assert.Single(Read(path));
        // The type's 90-wide image is absent because the coin has its own photos.
        Assert.Equal([110, 130], page.ImageWidths);
        // The coin's Authority is blank, so "Auguste" can only come from the type.
        foreach (var value in new[] { "AD-0042", "Auguste", "Lugdunum", "RIC I 207", "CAESAR AVGVSTVS DIVI F PATER PATRIAE", "C L CAESARES", "Nettoyée en 2019" })
            Assert.Contains(value, page.Text);
        // Provenance by its Order, blank parts left out.
        Assert.True(page.Text.IndexOf("Coll. Dupont — 1978") < page.Text.IndexOf("CNG — 123 — 2015"));
        // A detail the coin lacks drops its label too.
        Assert.DoesNotContain(Localizer.Current["PdfGrade"], page.Text);
    }

    [Fact]
    public async Task CollectionSheet_WithoutPhoto_UsesTypeImages()
    {
        var type = new CoinType { Authority = "Trajan" };
        type.Images.Add(Image("reference/missing.png", ImageSide.Obverse));
        type.Images.Add(Image(Png("reference/obv.png", 100), ImageSide.Obverse));
        type.Images.Add(Image(Png("reference/edge.png", 70), ImageSide.Edge));
        type.Images.Add(Image(Png("reference/rev.png", 200), ImageSide.Reverse));
        var coin = new CollectionCoin { CoinType = type, InventoryNumber = "AD-0001" };
        // This owned photo's file does not exist, and the next image is not user-owned, so the
        // coin counts as having no photo.
        coin.Images.Add(Image("collection/gone.png", ImageSide.Obverse, owned: true));
        coin.Images.Add(Image(Png("collection/catalogue-copy.png", 50), ImageSide.Obverse));
        var path = Path.Combine(_root, "fallback.pdf");

        await Pdf.GenerateCollectionCoinAsync(coin, path);
        // 100 and 200 are the type's existing obverse and reverse; the missing file and the
        // 70-wide edge image are left out.
        Assert.Equal([100, 200], Assert.Single(Read(path)).ImageWidths);

        // A type with no obverse or reverse image: its one existing image, whatever its side.
        type.Images.RemoveAll(i => i.Side != ImageSide.Edge);
        await Pdf.GenerateCollectionCoinAsync(coin, path);
        // Only the 70-wide edge image remains, and it is drawn.
        Assert.Equal([70], Assert.Single(Read(path)).ImageWidths);
    }

    [Fact]
    public async Task TypeSheet_ShowsAuthorityReferenceAndImageCredits()
    {
        var type = new CoinType { Authority = "Vercingétorix", Denomination = "Statère", CrawfordReference = "RRC 452/1", ObverseLegend = "VERCINGETORIXS" };
        foreach (var (name, side) in new[] { ("obv.png", ImageSide.Obverse), ("rev.png", ImageSide.Reverse) })
            type.Images.Add(new ImageAsset { LocalPath = Png("reference/" + name, 100), Side = side, Source = "Wikimedia Commons", LicenseName = "CC BY-SA 4.0" });
        var path = Path.Combine(_root, "type.pdf");

        await Pdf.GenerateCoinTypeAsync(type, path);

        var page = Assert.Single(Read(path));
        Assert.Equal(2, page.ImageWidths.Count);
        foreach (var value in new[] { "Vercingétorix", "Statère", "RRC 452/1", "VERCINGETORIXS" })
            Assert.Contains(value, page.Text);
        // The credit shared by both images is listed once.
        Assert.Single(page.Text.Split(Localizer.Current.Format("PdfImages", "Wikimedia Commons — CC BY-SA 4.0")).Skip(1));
    }

    [Fact]
    public async Task Report_ListsCoinsInCultureOrder_WithTotals_AndPagesHeaderAndFooter()
    {
        // French order puts "Élagabal" between "Auguste" and "Zénon" (ordinal order would put it last);
        // coins with no authority come after the named ones.
        string?[] authorities = ["Zénon", "Élagabal", "Auguste", null];
        // Coin i gets authorities[i % 4] (1 Élagabal, 2 Auguste, 3 none, 4 Zénon), and its number
        // runs from AD-0060 down to AD-0001, so creation order is the reverse of number order.
        var coins = Enumerable.Range(1, 60).Select(i => new CollectionCoin
        {
            InventoryNumber = $"AD-{61 - i:D4}",
            CoinType = new CoinType { Authority = authorities[i % 4], Mint = "Roma", DateFrom = 100 },
            PurchasePrice = 25,
            // One coin with no estimate still counts its price in the gap.
            EstimatedValue = i == 7 ? null : 22,
        }).ToList();
        var path = Path.Combine(_root, "report.pdf");

        await Pdf.GenerateCollectionReportAsync(coins, path);

        var pages = Read(path);
        Assert.True(pages.Count > 1);
        var fr = Localizer.Current.Culture;
        // 60 coins × 25 = 1500 paid; 59 estimates × 22 = 1298; the gap is 1298 − 1500 = −202.
        foreach (var total in new[] { "60", 1500.ToString("N0", fr) + " €", 1298.ToString("N0", fr) + " €", "-202 €" })
            Assert.Contains(total, pages[0].Text);
        for (var n = 1; n <= pages.Count; n++)
        {
            Assert.Contains(Localizer.Current["PdfEstimatedShort"], pages[n - 1].Text);
            // Every page must carry the estimate column header and an "n / total" footer.
            Assert.Contains($"{n} / {pages.Count}", pages[n - 1].Text);
        }
        // Expected order: named authorities in French order, then no authority, with ties broken
        // by inventory number.
        var expected = coins.OrderBy(c => Array.IndexOf(["Auguste", "Élagabal", "Zénon", null], c.CoinType!.Authority))
            .ThenBy(c => c.InventoryNumber, StringComparer.Ordinal).Select(c => c.InventoryNumber);
        Assert.Equal(expected, pages.SelectMany(p => p.Words.Where(w => w.StartsWith("AD-"))));

        // Amounts in different currencies are totalled apart, each with its own currency.
        await Pdf.GenerateCollectionReportAsync([
            new CollectionCoin { PurchasePrice = 100, PurchaseCurrency = "CHF", EstimatedValue = 150, EstimatedCurrency = "CHF" },
            new CollectionCoin { PurchasePrice = 40, EstimatedValue = 30 }], path);
        var text = Assert.Single(Read(path)).Text;
        // The CHF coin gives 100, 150 and +50; the coin with no currency is totalled in euros: 40,
        // 30 and −10.
        foreach (var total in new[] { "100 CHF", "150 CHF", "+50 CHF", "40 €", "30 €", "-10 €" })
            Assert.Contains(total, text);
    }
}
