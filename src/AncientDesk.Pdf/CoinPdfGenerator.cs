/*
 * Builds A4 PDF documents with QuestPDF from coin data: a sheet for one owned coin, a sheet for
 * one catalogue type, and an inventory report over many coins. Each public method first gathers
 * its values, with the coin's own fields taking priority over those of its catalogue type. It then
 * lays out a header, content and footer, writes the file synchronously to the target path and
 * returns an already completed task. They share the static ImagesRoot, which resolves relative
 * image paths, and the localizer, whose strings and culture are read at each call. Helpers for
 * picking images, labelled rows, table cells, money and year ranges are shared by all three.
 */
using AncientDesk.Core;
using AncientDesk.Core.Entities;
using AncientDesk.Core.Pdf;
using DeskSuite.Localization;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Globalization;

namespace AncientDesk.Pdf;

/// <summary>
/// Fiches de pièces (A4) générées avec QuestPDF — aucune dépendance GTK.
/// </summary>
public class CoinPdfGenerator : ICoinPdfGenerator
{
    /// <summary>
    /// Hex colours used throughout: Navy for default text and table headers, Bronze for the brand
    /// line and section titles, Muted for labels, footers and secondary text.
    /// </summary>
    private const string Navy = "#1B2A4A";
    private const string Bronze = "#B0894F";
    private const string Muted = "#6B7688";

    /// <summary>
    /// The culture the localizer currently holds, read at each use.
    /// </summary>
    private static CultureInfo Culture => Localizer.Current.Culture;

    /// <summary>
    /// Looks the key up in whichever localizer is current at the moment of the call, so a document
    /// takes its text language from the localizer in effect while it is generated.
    /// </summary>
    private static string T(string key) => Localizer.Current[key];

    static CoinPdfGenerator()
    {
        // A static constructor runs once, before the first use of the type, so the setting is in
        // place before any Document.Create call below.
        QuestPDF.Settings.License = LicenseType.Professional;
    }

    /// <summary>Racine d'images locales (pour résoudre les chemins relatifs).</summary>
    public static string? ImagesRoot { get; set; }

    /// <summary>
    /// Blank or null input gives null. A rooted path is returned unchanged. A relative path is
    /// joined to ImagesRoot when that is set, so "a/b.jpg" under "/data/img" becomes
    /// "/data/img/a/b.jpg". Without ImagesRoot it stays relative and is resolved against the
    /// process working directory.
    /// </summary>
    private static string? ResolvePath(string? p)
    {
        if (string.IsNullOrWhiteSpace(p)) return null;
        if (Path.IsPathRooted(p)) return p;
        return ImagesRoot != null ? Path.Combine(ImagesRoot, p) : p;
    }

    /// <summary>
    /// Used as a filter so that only image paths found on disk reach the layout. Null, blank and
    /// missing files all give false.
    /// </summary>
    private static bool ResolvedExists(string? p)
    {
        var full = ResolvePath(p);
        return full != null && File.Exists(full);
    }

    /// <summary>
    /// Takes the first image on the requested side whose file exists; any later images on that side
    /// are ignored.
    /// </summary>
    private static ImageAsset? PickTypeSide(CoinType t, ImageSide side) =>
        t.Images.FirstOrDefault(i => i.Side == side && ResolvedExists(i.LocalPath));

    /// <summary>Avers et revers du catalogue ; à défaut, la première image disponible.</summary>
    private static List<ImageAsset> CatalogObverseReverse(CoinType? t)
    {
        // The result holds at most two images, obverse first so that it lands on the left of the
        // image row. A null type gives an empty list.
        var list = new List<ImageAsset>();
        if (t == null) return list;

        var obv = PickTypeSide(t, ImageSide.Obverse);
        if (obv != null) list.Add(obv);
        var rev = PickTypeSide(t, ImageSide.Reverse);
        if (rev != null) list.Add(rev);

        // Anciennes images non orientées : une seule au lieu d'un angle vide.
        if (list.Count == 0)
        {
            // Reached only when no image on either side exists on disk. It picks the first
            // existing image in list order, whatever its side.
            var any = t.Images.FirstOrDefault(i => ResolvedExists(i.LocalPath));
            if (any != null) list.Add(any);
        }

        return list;
    }

    /// <summary>
    /// Each path gets an equal-width cell of the given height, with a 12-point gap before every
    /// cell except the first. FitArea scales the picture to fit its box. With no paths, no item is
    /// added, so the column inserts no empty space.
    /// </summary>
    private static void ImageRow(ColumnDescriptor col, IReadOnlyList<string> paths, float height)
    {
        if (paths.Count == 0) return;
        col.Item().Row(row =>
        {
            for (var k = 0; k < paths.Count; k++)
            {
                if (k > 0) row.ConstantItem(12);
                row.RelativeItem().Height(height).Image(paths[k]).FitArea();
            }
        });
    }

    public Task GenerateCollectionCoinAsync(CollectionCoin coin, string targetPath, CancellationToken ct = default)
    {
        // The coin may have no catalogue type, hence the null-conditional reads of t below.
        // Coalesce lets a non-blank coin field override the type's value.
        var t = coin.CoinType;
        var authority = CatalogTerms.Authority(Coalesce(coin.Authority, t?.Authority));
        var denomination = CatalogTerms.Denomination(Coalesce(coin.Denomination, t?.Denomination));
        var material = CatalogTerms.Material(Coalesce(coin.Material, t?.Material));
        // Free-text dating on the coin wins; otherwise the type's year range is formatted, which
        // is empty when the type has no years.
        var dateStr = !string.IsNullOrWhiteSpace(coin.DateText) ? coin.DateText : DateRange(t?.DateFrom, t?.DateTo);
        // When the authority comes back null, the localized "specimen" text becomes the heading.
        var title = authority ?? T("PdfSpecimen");

        // Blank parts are dropped before joining, so no doubled separators appear. For example, a
        // denomination "Denarius", a missing mint and a date "117" give "Denarius — 117".
        var subtitle = string.Join(" — ", new[] { denomination, t?.Mint, dateStr }.Where(s => !string.IsNullOrWhiteSpace(s)));
        // Keeps at most two of the owner's photos, in stored order. The null-forgiving operator
        // holds because ResolvedExists returned true only for non-null paths.
        var imagePaths = coin.Images.Where(i => i.IsUserOwned && ResolvedExists(i.LocalPath))
            .Select(i => ResolvePath(i.LocalPath)!).Take(2).ToList();
        // Sans photo personnelle : avers + revers de l'image catalogue
        if (imagePaths.Count == 0)
            imagePaths = CatalogObverseReverse(t).Select(i => ResolvePath(i.LocalPath)!).ToList();

        // The document is built and written to targetPath in a single synchronous call. Nothing is
        // written before this point.
        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(11).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("ANCIENTDESK").FontSize(13).Bold().FontColor(Bronze).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfCollectionSheet")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Bronze);
                });

                page.Content().PaddingVertical(16).Column(col =>
                {
                    col.Spacing(14);
                    ImageRow(col, imagePaths, 180);

                    col.Item().Column(c =>
                    {
                        c.Item().Text(title).FontSize(22).Bold();
                        if (!string.IsNullOrWhiteSpace(subtitle))
                            c.Item().Text(subtitle).FontSize(12).FontColor(Muted);
                    });

                    col.Item().Column(c =>
                    {
                        c.Spacing(4);
                        // Info adds no row for a blank value, so only filled fields appear, and
                        // the label column stays aligned for the rows that do.
                        Info(c, T("PdfInventoryNumber"), coin.InventoryNumber);
                        Info(c, T("PdfAuthority"), authority);
                        Info(c, T("PdfDenomination"), denomination);
                        Info(c, T("PdfMint"), t?.Mint);
                        Info(c, T("PdfDate"), dateStr);
                        Info(c, T("PdfMetal"), material);
                        // Numbers use the localizer's culture. With a culture that uses a decimal
                        // comma, a weight of 3.45 prints as "3,45 g".
                        Info(c, T("PdfWeight"), coin.WeightGrams is { } w ? w.ToString(Culture) + " g" : null);
                        Info(c, T("PdfDiameter"), coin.DiameterMm is { } dm ? dm.ToString(Culture) + " mm" : null);
                        Info(c, T("PdfAxis"), coin.AxisHours is { } h ? $"{h} h" : null);
                        Info(c, T("PdfGrade"), coin.Grade);
                        // The currency code is appended exactly as stored, unlike the report,
                        // which turns euros into "€".
                        Info(c, T("PdfPricePaid"), coin.PurchasePrice is { } pp ? pp.ToString(Culture) + " " + coin.PurchaseCurrency : null);
                        Info(c, T("PdfEstimatedValueIndicative"), coin.EstimatedValue is { } ev ? ev.ToString(Culture) + " " + coin.EstimatedCurrency : null);
                        Info(c, T("PdfReference"), t?.ReferencePrimary ?? t?.RicReference);
                    });

                    // The section title is emitted only when there is at least one event. The
                    // events are listed by their Order value, not by their stored sequence.
                    if (coin.ProvenanceEvents.Count > 0)
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfProvenance")).FontSize(13).Bold().FontColor(Bronze);
                            foreach (var p in coin.ProvenanceEvents.OrderBy(e => e.Order))
                            {
                                // Each event becomes one bullet made of its non-blank parts, with
                                // the date reduced to its year. For example, a seller "X", lot
                                // "12" and a date in 1998 give "• X — 12 — 1998".
                                var bits = new[] { p.AuctionHouse, p.Collection, p.Seller, p.LotNumber, p.Date?.ToString("yyyy", Culture) }
                                    .Where(s => !string.IsNullOrWhiteSpace(s));
                                c.Item().Text("• " + string.Join(" — ", bits));
                            }
                        });
                    }

                    // Each legend falls back separately to the type's legend, so one side can come
                    // from the coin and the other from the catalogue.
                    var obvLegend = Coalesce(coin.ObverseLegend, t?.ObverseLegend);
                    var revLegend = Coalesce(coin.ReverseLegend, t?.ReverseLegend);
                    if (!string.IsNullOrWhiteSpace(obvLegend) || !string.IsNullOrWhiteSpace(revLegend))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfLegends")).FontSize(13).Bold().FontColor(Bronze);
                            // The localized label is prepended with no separator, so any colon or
                            // space must be part of the localized text.
                            if (!string.IsNullOrWhiteSpace(obvLegend)) c.Item().Text(T("PdfObverseLabel") + obvLegend);
                            if (!string.IsNullOrWhiteSpace(revLegend)) c.Item().Text(T("PdfReverseLabel") + revLegend);
                        });
                    }

                    // The description and notes sections only appear when their text is non-blank.
                    if (!string.IsNullOrWhiteSpace(coin.Description))
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfDescription")).FontSize(13).Bold().FontColor(Bronze);
                            c.Item().Text(coin.Description);
                        });

                    if (!string.IsNullOrWhiteSpace(coin.Notes))
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfNotes")).FontSize(13).Bold().FontColor(Bronze);
                            c.Item().Text(coin.Notes);
                        });
                });

                // The footer is repeated on every page that the content spills onto.
                page.Footer().Column(col =>
                {
                    col.Item().PaddingTop(6).LineHorizontal(0.5f).LineColor(Muted);
                    col.Item().PaddingTop(4).Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                });
            });
        }).GeneratePdf(targetPath);
        // The PDF has been fully written by the time this task is returned.
        return Task.CompletedTask;
    }

    public Task GenerateCoinTypeAsync(CoinType t, string targetPath, CancellationToken ct = default)
    {
        // The type sheet uses the type's localized properties directly, instead of passing raw
        // values through CatalogTerms as the coin sheet does.
        var title = t.AuthorityLocalized ?? T("PdfCoinType");
        var subtitle = string.Join(" — ", new[] { t.DenominationLocalized, t.Mint, DateRange(t.DateFrom, t.DateTo) }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        var images = CatalogObverseReverse(t);

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(11).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("ANCIENTDESK").FontSize(13).Bold().FontColor(Bronze).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfReferenceSheet")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Bronze);
                });

                page.Content().PaddingVertical(16).Column(col =>
                {
                    col.Spacing(14);
                    // The same selected images drive both this row and the credit line below, so
                    // every credit matches a picture that is shown.
                    ImageRow(col, images.Select(i => ResolvePath(i.LocalPath)!).ToList(), 200);

                    col.Item().Column(c =>
                    {
                        c.Item().Text(title).FontSize(22).Bold();
                        if (!string.IsNullOrWhiteSpace(subtitle))
                            c.Item().Text(subtitle).FontSize(12).FontColor(Muted);
                    });

                    col.Item().Column(c =>
                    {
                        c.Spacing(4);
                        Info(c, T("PdfAuthority"), t.AuthorityLocalized);
                        Info(c, T("PdfDenomination"), t.DenominationLocalized);
                        Info(c, T("PdfMint"), t.Mint);
                        Info(c, T("PdfDate"), DateRange(t.DateFrom, t.DateTo));
                        Info(c, T("PdfMetal"), t.MaterialLocalized);
                        // The fallback chain here goes one step further than the coin sheet, to
                        // the Crawford reference.
                        Info(c, T("PdfReference"), t.ReferencePrimary ?? t.RicReference ?? t.CrawfordReference);
                    });

                    if (!string.IsNullOrWhiteSpace(t.ObverseLegend) || !string.IsNullOrWhiteSpace(t.ReverseLegend))
                    {
                        col.Item().Column(c =>
                        {
                            c.Item().PaddingTop(6).Text(T("PdfLegends")).FontSize(13).Bold().FontColor(Bronze);
                            if (!string.IsNullOrWhiteSpace(t.ObverseLegend)) c.Item().Text(T("PdfObverseLabel") + t.ObverseLegend);
                            if (!string.IsNullOrWhiteSpace(t.ReverseLegend)) c.Item().Text(T("PdfReverseLabel") + t.ReverseLegend);
                        });
                    }

                    // Only images with a licence name are credited, each as "source — licence".
                    // Distinct merges images that share both source and licence into one credit.
                    // The localized template must hold a {0} placeholder for the joined list.
                    var credits = images.Where(i => !string.IsNullOrWhiteSpace(i.LicenseName))
                        .Select(i => i.Source + " — " + i.LicenseName).Distinct().ToList();
                    if (credits.Count > 0)
                        col.Item().Text(string.Format(T("PdfImages"), string.Join(" ; ", credits)))
                            .FontSize(8).FontColor(Muted);
                });

                page.Footer().Column(col =>
                {
                    col.Item().PaddingTop(6).LineHorizontal(0.5f).LineColor(Muted);
                    col.Item().PaddingTop(4).Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                });
            });
        }).GeneratePdf(targetPath);
        return Task.CompletedTask;
    }

    public Task GenerateCollectionReportAsync(IReadOnlyList<CollectionCoin> coins, string targetPath, CancellationToken ct = default)
    {
        // Coins without any authority land after the named ones, which follow the current
        // culture's comparison. Ties are broken by inventory number, with a missing number
        // sorting as empty.
        var ordered = coins.OrderBy(c => Coalesce(c.Authority, c.CoinType?.Authority) is null)
                           .ThenBy(c => Coalesce(c.Authority, c.CoinType?.Authority) ?? "", StringComparer.Create(Culture, false))
                           .ThenBy(c => c.InventoryNumber ?? "", StringComparer.Create(Culture, false)).ToList();
        // Totals use the unsorted input and are kept apart per currency, as no exchange rates
        // exist; an amount without a currency counts in euros. A missing estimate counts as 0, so
        // a coin with no estimate still lowers the gap of its currency by its purchase price.
        var totals = coins.Where(c => c.PurchasePrice != null)
            .Select(c => (Cur: Coalesce(c.PurchaseCurrency, "EUR"), Purchase: c.PurchasePrice.Value, Estimated: 0m))
            .Concat(coins.Where(c => c.EstimatedValue != null)
                .Select(c => (Cur: Coalesce(c.EstimatedCurrency, "EUR"), Purchase: 0m, Estimated: c.EstimatedValue.Value)))
            .GroupBy(x => x.Cur).Select(g => (Cur: g.Key, Purchase: g.Sum(x => x.Purchase), Estimated: g.Sum(x => x.Estimated)))
            .DefaultIfEmpty((Cur: "EUR", Purchase: 0m, Estimated: 0m)).ToList();

        Document.Create(doc =>
        {
            doc.Page(page =>
            {
                page.Margin(40);
                page.Size(PageSizes.A4);
                page.DefaultTextStyle(x => x.FontSize(10).FontColor(Navy));

                page.Header().Column(col =>
                {
                    col.Item().Text("ANCIENTDESK").FontSize(13).Bold().FontColor(Bronze).LetterSpacing(0.2f);
                    col.Item().Text(T("PdfCollectionReport")).FontSize(9).FontColor(Muted);
                    col.Item().PaddingTop(6).LineHorizontal(1).LineColor(Bronze);
                });

                page.Content().PaddingVertical(14).Column(col =>
                {
                    col.Spacing(14);

                    col.Item().Row(row =>
                    {
                        // This counts every coin passed in, including those without any price or
                        // estimate.
                        Metric(row, T("PdfCoinsInCollection"), coins.Count.ToString("N0", Culture));
                        // Each currency gets its own line in the metric boxes.
                        Metric(row, T("PdfAcquisitionCost"), string.Join("\n", totals.Select(x => Money(x.Purchase, x.Cur))));
                        Metric(row, T("PdfEstimatedValue"), string.Join("\n", totals.Select(x => Money(x.Estimated, x.Cur))));
                        // Negative amounts already carry their own minus sign, so "+" is added
                        // only for zero or above. A gap of 0 prints as "+0 €". With an estimated
                        // total of 1 200 and a purchase total of 1 500, the gap is -300.
                        Metric(row, T("PdfEstimatedGap"), string.Join("\n", totals.Select(x => (x.Estimated >= x.Purchase ? "+" : "") + Money(x.Estimated - x.Purchase, x.Cur))));
                    });

                    col.Item().PaddingTop(4).Text(T("PdfInventory")).FontSize(13).Bold().FontColor(Bronze);

                    col.Item().Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            // The constant columns have fixed widths in points. The four relative
                            // columns share the remaining width in the ratio 3:3:2:2.
                            c.ConstantColumn(58);   // n°
                            c.RelativeColumn(3);    // autorité
                            c.RelativeColumn(3);    // dénomination
                            c.RelativeColumn(2);    // atelier
                            c.RelativeColumn(2);    // date
                            c.ConstantColumn(42);   // état
                            c.ConstantColumn(62);   // prix
                            c.ConstantColumn(62);   // valeur
                        });

                        // QuestPDF repeats a table header on each page the table spans, so the
                        // column titles reappear on every page of a long inventory.
                        table.Header(h =>
                        {
                            HeaderCell(h.Cell(), T("PdfNumberShort"));
                            HeaderCell(h.Cell(), T("PdfAuthority"));
                            HeaderCell(h.Cell(), T("PdfDenomination"));
                            HeaderCell(h.Cell(), T("PdfMint"));
                            HeaderCell(h.Cell(), T("PdfDate"));
                            HeaderCell(h.Cell(), T("PdfGrade"));
                            HeaderCell(h.Cell(), T("PdfPricePaid"));
                            HeaderCell(h.Cell(), T("PdfEstimatedShort"));
                        });

                        // The background colour alternates per coin, starting with white for the
                        // first row.
                        bool zebra = false;
                        foreach (var c in ordered)
                        {
                            var t = c.CoinType;
                            var bg = zebra ? "#F5F2EB" : "#FFFFFF";
                            zebra = !zebra;
                            var d = !string.IsNullOrWhiteSpace(c.DateText) ? c.DateText : DateRange(t?.DateFrom, t?.DateTo);
                            // The table fills its cells in sequence, so exactly eight calls per
                            // coin must follow the column order. One missing or extra call would
                            // shift every later cell.
                            BodyCell(table, bg, c.InventoryNumber);
                            BodyCell(table, bg, CatalogTerms.Authority(Coalesce(c.Authority, t?.Authority)));
                            BodyCell(table, bg, CatalogTerms.Denomination(Coalesce(c.Denomination, t?.Denomination)));
                            BodyCell(table, bg, t?.Mint);
                            BodyCell(table, bg, d);
                            BodyCell(table, bg, c.Grade);
                            // Each price carries its own currency symbol, because the rows can mix
                            // currencies.
                            BodyCell(table, bg, c.PurchasePrice != null ? Money(c.PurchasePrice.Value, c.PurchaseCurrency) : null);
                            BodyCell(table, bg, c.EstimatedValue != null ? Money(c.EstimatedValue.Value, c.EstimatedCurrency) : null);
                        }
                    });

                    col.Item().PaddingTop(2)
                        .Text(T("PdfEstimatedFootnote"))
                        .FontSize(8).Italic().FontColor(Muted);
                });

                page.Footer().Row(row =>
                {
                    row.RelativeItem().Text(T("PdfExportedFrom")).FontSize(8).FontColor(Muted);
                    // The total page count is only known once layout is finished, which QuestPDF
                    // handles for this placeholder. The result reads like "3 / 7".
                    row.ConstantItem(120).AlignRight().Text(txt =>
                    {
                        txt.CurrentPageNumber().FontSize(8).FontColor(Muted);
                        txt.Span(" / ").FontSize(8).FontColor(Muted);
                        txt.TotalPages().FontSize(8).FontColor(Muted);
                    });
                });
            });
        }).GeneratePdf(targetPath);
        return Task.CompletedTask;
    }

    /// <summary>
    /// The N0 format shows no decimals, using the current culture's group separator, and the
    /// currency follows: the euro sign for euros or no currency, else the currency as stored.
    /// </summary>
    private static string Money(decimal v, string? currency) => v.ToString("N0", Culture) + " " + (Coalesce(currency, "EUR") == "EUR" ? "€" : currency);

    /// <summary>
    /// Each box takes an equal share of the row and is followed by a 10-point spacer, so the last
    /// box also has a gap on its right.
    /// </summary>
    private static void Metric(RowDescriptor row, string label, string value)
    {
        row.RelativeItem().Border(1).BorderColor("#E4DECF").Padding(8).Column(c =>
        {
            c.Item().Text(label).FontSize(8).FontColor(Muted);
            c.Item().Text(value).FontSize(14).Bold();
        });
        row.ConstantItem(10);
    }

    private static void HeaderCell(IContainer container, string text) =>
        container.Background(Navy).Padding(5).Text(text).FontSize(8).Bold().FontColor("#FFFFFF");

    /// <summary>
    /// A blank value becomes an em dash, so an empty cell is still visibly filled and the striping
    /// stays even.
    /// </summary>
    private static void BodyCell(TableDescriptor table, string bg, string? value) =>
        table.Cell().Background(bg).PaddingVertical(4).PaddingHorizontal(5)
             .Text(string.IsNullOrWhiteSpace(value) ? "—" : value).FontSize(8);

    /// <summary>
    /// The label gets a fixed 170-point column and the value the rest of the row. A blank value
    /// adds nothing at all, not even the label.
    /// </summary>
    private static void Info(ColumnDescriptor col, string label, string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        col.Item().Row(row =>
        {
            row.ConstantItem(170).Text(label).FontColor(Muted);
            row.RelativeItem().Text(value);
        });
    }

    /// <summary>
    /// Only a blank first value falls through, and the second value is then returned as it is, even
    /// when it is blank too. For example, Coalesce("  ", "Trajan") gives "Trajan" and
    /// Coalesce(null, null) gives null.
    /// </summary>
    private static string? Coalesce(string? a, string? b) => string.IsNullOrWhiteSpace(a) ? b : a;

    /// <summary>Plage d'années avec suffixe d'ère localisé ; une seule année si début et fin sont égaux.</summary>
    private static string DateRange(int? from, int? to)
    {
        // Negative years are shown as positive numbers followed by the localized era suffix. Zero
        // counts as non-negative and prints as "0".
        string Year(int y) => y >= 0 ? y.ToString(Culture) : (-y).ToString(Culture) + " " + CatalogTerms.BcSuffix;
        if (from == null && to == null) return "";
        // With both bounds set, -44 and 14 give "44 " plus the suffix, then " – 14". Equal bounds
        // give a single year.
        if (from != null && to != null) return from == to ? Year(from.Value) : $"{Year(from.Value)} – {Year(to.Value)}";
        // With only one bound known, that year is shown alone. When both are missing, the empty
        // string returned above is treated as blank by the callers.
        return Year((from ?? to!).Value);
    }
}
