using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace AncientDesk.App.Converters;

/// <summary>
/// Tabs and chips: the bound value (a tab index, a scope) against the ConverterParameter, compared as text
/// since the parameter comes from markup as a string. Each converter gives what its markup sets when they match.
/// </summary>
public abstract class EqualsConverterBase : IValueConverter
{
    protected abstract object? Pick(bool equal);

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Pick(string.Equals(value?.ToString(), parameter?.ToString(), StringComparison.Ordinal));

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();

    /// <summary>A brush of the current theme (Styles/Resources.axaml).</summary>
    internal static IBrush? Theme(string key) =>
        Application.Current is { } app && app.TryGetResource(key, app.ActualThemeVariant, out var brush) ? brush as IBrush : null;
}

/// <summary>Equal → true: shows the panel of the selected tab.</summary>
public sealed class EqualsConverter : EqualsConverterBase
{
    protected override object? Pick(bool equal) => equal;
}

/// <summary>Equal → accent, else secondary text: the label of a tab.</summary>
public sealed class EqualsToBrushConverter : EqualsConverterBase
{
    protected override object? Pick(bool equal) => Theme(equal ? "AccentBrush" : "TextSecondaryBrush");
}

/// <summary>Equal → accent, else transparent: the underline of the selected tab on the type sheet.</summary>
public sealed class EqualsToBlueBrushConverter : EqualsConverterBase
{
    protected override object? Pick(bool equal) => equal ? Theme("AccentBrush") : Brushes.Transparent;
}

/// <summary>Equal → accent, else the soft accent: the background of a selected chip.</summary>
public sealed class EqualsToChipBgConverter : EqualsConverterBase
{
    protected override object? Pick(bool equal) => Theme(equal ? "AccentBrush" : "AccentSoftBrush");
}

/// <summary>Equal → white, else primary text: the label of a chip, readable on either background.</summary>
public sealed class EqualsToChipFgConverter : EqualsConverterBase
{
    protected override object? Pick(bool equal) => equal ? Brushes.White : Theme("TextPrimaryBrush");
}

/// <summary>
/// The dashboard's recent acquisitions: [the card's coin id, the selected id] → the accent border of the card
/// shown in the carousel ("brush"), or its thickness ("thickness").
/// </summary>
public sealed class RecentSelectionConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        var selected = values.Count == 2 && values[0] is Guid id && values[1] is Guid current && id == current;
        return parameter as string == "thickness"
            ? new Thickness(selected ? 2 : 1)
            : selected ? EqualsConverterBase.Theme("AccentBrush") : EqualsConverterBase.Theme("BorderBrush");
    }
}
