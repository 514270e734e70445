namespace AncientDesk.App.ViewModels;

using AncientDesk.Core;

/// <summary>Holder / authority entry for the combo filter. Headers filter on the
/// culture and era.</summary>
public record AuthorityOption(
    string Text,
    bool IsHeader = false,
    CoinCulture? CultureFilter = null,
    string? PeriodFilter = null,
    string? Value = null)
{
    /// <summary>
    /// Items are always selectable; a header is selectable only when it carries a culture or period
    /// filter to apply.
    /// </summary>
    public bool IsSelectable => IsHeader ? CultureFilter is not null || PeriodFilter is not null : true;
}
