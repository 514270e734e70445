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
        // Header names are fixed and do not follow the UI language.
        sb.AppendLine(string.Join(",",
            "Inventaire", "Autorite", "Denomination", "Atelier", "DateDe", "DateA", "Metal",
            "PoidsG", "DiametreMm", "Axe", "Etat", "PrixPaye", "Devise", "DateAchat",
            "ValeurEstimee", "Vendeur", "Favori", "Notes"));

        foreach (var c in coins)
        {
            var t = c.CoinType;
            // Numbers and dates use the invariant culture, so decimals always use a dot and commas
            // stay free as field separators.
            sb.AppendLine(string.Join(",",
                Csv(c.InventoryNumber),
                Csv(t?.Authority),
                Csv(t?.Denomination),
                Csv(t?.Mint),
                Num(t?.DateFrom),
                Num(t?.DateTo),
                Csv(t?.Material),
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

        // The UTF-8 byte-order mark is written so spreadsheet programs detect the encoding and
        // show accented text correctly.
        await File.WriteAllTextAsync(targetPath, sb.ToString(), new UTF8Encoding(true), ct);
    }

    /// <summary>
    /// Empty or null values give an empty field; others are always quoted with inner quotes
    /// doubled, so commas and line breaks stay in one field.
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

    private static string Num(decimal? v) =>
        v?.ToString(CultureInfo.InvariantCulture) ?? "";

    private static string Num(int? v) =>
        v?.ToString(CultureInfo.InvariantCulture) ?? "";
}
