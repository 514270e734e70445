/*
 * Builds a CSV export of the whole collection. It loads every coin through the collection service
 * and writes a fixed header row with one row per coin, filling blank coin fields from the coin's
 * CoinType. The text is built in memory, then written in one call to the target path as UTF-8 with
 * a byte order mark.
 */
using System.Globalization;
using System.Text;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Export;

namespace AncientDesk.Services.Export;

public class CsvExportService : IExportService
{
    private readonly ICollectionService _collection;

    public CsvExportService(ICollectionService collection)
    {
        _collection = collection;
    }

    public async Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default)
    {
        var coins = await _collection.GetAllAsync(ct);
        var sb = new StringBuilder();
        // The 18 header names must stay in the same order and count as the 18 values joined for
        // each row below, or columns shift.
        sb.AppendLine(string.Join(",",
            "Inventaire", "Autorite", "Denomination", "Atelier", "DateDe", "DateA", "Metal",
            "PoidsG", "DiametreMm", "Axe", "Etat", "PrixPaye", "Devise", "DateAchat",
            "ValeurEstimee", "Vendeur", "Favori", "Notes"));

        foreach (var c in coins)
        {
            var t = c.CoinType;
            // The coin's own values win over its type's (null means use the CoinType value); a coin
            // with a type writes its type's years, one without a type its own date text in DateDe.
            var ownDate = t is null && !string.IsNullOrWhiteSpace(c.DateText);
            // Mint always comes from the type. Dates of purchase are written as yyyy-MM-dd, and
            // the favourite flag as "oui" or "non", none of them quoted.
            sb.AppendLine(string.Join(",",
                Csv(c.InventoryNumber),
                Csv(Coalesce(c.Authority, t?.Authority)),
                Csv(Coalesce(c.Denomination, t?.Denomination)),
                Csv(t?.Mint),
                ownDate ? Csv(c.DateText) : Num(t?.DateFrom),
                ownDate ? "" : Num(t?.DateTo),
                Csv(Coalesce(c.Material, t?.Material)),
                Num(c.WeightGrams),
                Num(c.DiameterMm),
                Num(c.AxisHours),
                Csv(c.Grade),
                Num(c.PurchasePrice),
                Csv(c.PurchaseCurrency),
                c.PurchaseDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? "",
                Num(c.EstimatedValue),
                Csv(c.Seller),
                c.IsFavorite ? "oui" : "non",
                Csv(c.Notes)));
        }

        // UTF8Encoding(true) writes a byte order mark, so readers can tell the accented text is
        // UTF-8.
        await File.WriteAllTextAsync(targetPath, sb.ToString(), new UTF8Encoding(true), ct);
    }

    /// <summary>
    /// An empty or null value becomes an empty, unquoted field. Any other value is always quoted,
    /// with inner quotes doubled, so commas and line breaks stay inside the field: He said "ave"
    /// becomes "He said ""ave""".
    /// </summary>
    private static string Csv(string? value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return "";
        }

        var escaped = value.Replace("\"", "\"\"");
        return "\"" + escaped + "\"";
    }

    /// <summary>
    /// Whitespace-only counts as missing: own "  " with type "AR" yields "AR", and both null yields
    /// null, which Csv writes as "".
    /// </summary>
    private static string? Coalesce(string? own, string? fromType) =>
        string.IsNullOrWhiteSpace(own) ? fromType : own;

    /// <summary>
    /// Numbers go out unquoted, so the invariant culture matters: 3.25 stays "3.25" and never
    /// "3,25", which would split into two columns.
    /// </summary>
    private static string Num(decimal? v) =>
        v?.ToString(CultureInfo.InvariantCulture) ?? "";

    private static string Num(int? v) =>
        v?.ToString(CultureInfo.InvariantCulture) ?? "";
}
