using System.Globalization;
using AncientDesk.App.Services;
using Avalonia.Data.Converters;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace AncientDesk.App.Converters;

/// <summary>
/// Image path (absolute, or relative to the images folder as the databases store it) → bitmap; null when
/// there is no readable file. A numeric parameter decodes to that width, to keep large photos light.
/// </summary>
public sealed class PathToBitmapConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var path = ImagePathResolver.Resolve(value as string);
        if (path is null || !File.Exists(path)) return null;
        try
        {
            using var stream = File.OpenRead(path);
            return int.TryParse(parameter?.ToString(), out var width) && width > 0
                ? Bitmap.DecodeToWidth(stream, width)
                : new Bitmap(stream);
        }
        catch (Exception)
        {
            return null; // not an image Skia can read
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}

/// <summary>"#RRGGBB" (or a colour name) → brush; null when it does not parse.</summary>
public sealed class StringToBrushConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string s && Color.TryParse(s, out var color) ? new SolidColorBrush(color) : null;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
