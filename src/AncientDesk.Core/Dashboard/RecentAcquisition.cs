namespace AncientDesk.Core.Dashboard;

/// <summary>
/// One of the most recently added coins, shown as a chip on the dashboard home.
/// Display-ready fields (<see cref="YearText"/>, <see cref="HasYear"/>,
/// <see cref="HasMint"/>) so the XAML carries no logic.
/// </summary>
public partial record RecentAcquisition(
    Guid      CollectionCoinId,
    string    Authority,
    string    Denomination,
    string?   Mint,
    int?      DateFrom,
    int?      DateTo,
    DateTime  AddedAt,
    string?   ThumbnailPath,
    DateTime? PurchaseDate = null)
{
    /// <summary>
    /// Pre-formatted year label (a single year, a "from – to" range, or "" when neither bound is set).
    /// Negative values get the BC suffix, the others the AD suffix.
    /// </summary>
    public string YearText => FormatYear(DateFrom, DateTo);

    /// <summary>
    /// Driven by the formatted text, so it is false exactly when both bounds are null.
    /// </summary>
    public bool HasYear  => YearText.Length > 0;
    /// <summary>
    /// Whitespace-only mints count as absent, so no blank chip label is shown.
    /// </summary>
    public bool HasMint  => !string.IsNullOrWhiteSpace(Mint);
    /// <summary>
    /// The date pattern is fixed to day/month/year in both languages, and the text is empty when no
    /// purchase date is set.
    /// </summary>
    public string PurchaseText => PurchaseDate is { } p
        ? CatalogTerms.English ? $"Purchased on {p:dd/MM/yyyy}" : $"Acheté le {p:dd/MM/yyyy}"
        : "";

    /// <summary>
    /// Zero falls on the AD side; -44 gives "44" plus the BC suffix.
    /// </summary>
    internal static string FormatYear(int year)
        => year >= 0 ? $"{year} {CatalogTerms.AdSuffix}" : $"{-year} {CatalogTerms.BcSuffix}";

    private static string FormatYear(int? from, int? to)
    {
        if (from == null && to == null) return "";
        // Equal bounds collapse to one year, so 14 to 14 shows once rather than as a range.
        if (from != null && to != null)
            return from == to ? FormatYear(from.Value) : $"{FormatYear(from.Value)} – {FormatYear(to.Value)}";
        // Only one bound is set here; to is non-null whenever from is null.
        var single = from ?? to!.Value;
        return FormatYear(single);
    }
}
