using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace AncientDesk.App.Converters;

/// <summary>{AssetIcon /Assets/logo.png}: a window icon from the app's own assets.</summary>
public sealed class AssetIconExtension(string path) : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) => new WindowIcon(AssetLoader.Open(Asset.Uri(path)));
}

/// <summary>{AssetImage /Assets/logo.png}: an image from the app's own assets.</summary>
public sealed class AssetImageExtension(string path) : MarkupExtension
{
    public override object ProvideValue(IServiceProvider serviceProvider) => new Bitmap(AssetLoader.Open(Asset.Uri(path)));
}

internal static class Asset
{
    public static Uri Uri(string path) => new("avares://AncientDesk/" + path.TrimStart('/'));
}
