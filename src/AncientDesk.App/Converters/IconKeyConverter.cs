using System.Globalization;
using Avalonia;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace AncientDesk.App.Converters;

/// <summary>Nav item key → its icon geometry (resource IconNav + key, Styles/Resources.axaml).</summary>
public sealed class IconKeyConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string key && Application.Current is { } app && app.TryGetResource("IconNav" + key, app.ActualThemeVariant, out var g)
            ? g as Geometry
            : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>Whether the nav item is selected → the fill of its icon on the dark sidebar.</summary>
public sealed class NavIconFillConverter : IValueConverter
{
    private static readonly IBrush Selected = Brushes.White;
    private static readonly IBrush Normal = new SolidColorBrush(Color.Parse("#8FA0B8"));

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? Selected : Normal;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
