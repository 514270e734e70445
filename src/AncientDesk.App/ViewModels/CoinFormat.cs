/*
 * Writes years as text in the UI culture, a negative year as its absolute value followed by the BC
 * suffix; DateRange builds on Year, and MintAndDate joins the mint with that range.
 */
namespace AncientDesk.App.ViewModels;

using System.Globalization;
using AncientDesk.Core;

/// <summary>Years and date ranges for catalog grids and strikes, formatted with the
/// current localization culture.</summary>
public static class CoinFormat
{
    private static CultureInfo UiCulture => DeskSuite.Localization.Localizer.Current.Culture;

    public static string Year(int year)
        => (year >= 0 ? year.ToString(UiCulture) : (-year).ToString(UiCulture) + " " + CatalogTerms.BcSuffix);

    public static string DateRange(int? from, int? to)
    {
        if (from is null && to is null) return "";
        if (from is not null && to is not null) return from == to ? Year(from.Value) : Year(from.Value) + " – " + Year(to.Value);
        // Only one end is set here, so that single year is shown.
        return Year((from ?? to)!.Value);
    }

    public static string MintAndDate(string? mint, int? from, int? to)
    {
        var d = DateRange(from, to);
        // If either part is blank, only the other is returned; if both are blank, the result is
        // the empty range text.
        return !string.IsNullOrWhiteSpace(mint) && !string.IsNullOrWhiteSpace(d) ? mint + ", " + d
             : string.IsNullOrWhiteSpace(mint) ? d : mint;
    }
}
