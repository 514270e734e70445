/*
 * Shows an enlarged obverse or reverse image of a coin type in a separate dark window when one of
 * the two click handlers fires. Each handler reads its image path from the DataContext, cast to
 * CoinTypeDetailViewModel, and passes it to ShowZoom. ShowZoom resolves the path through
 * ImagePathResolver, loads the bitmap, builds the window and opens it over the hosting window when
 * there is one.
 */
using Avalonia.Controls;
using System.IO;
using Avalonia.Interactivity;
using AncientDesk.App.Services;

namespace AncientDesk.App.Views;

using Avalonia.Media.Imaging;
using Avalonia.Platform;
using AncientDesk.App.ViewModels;
using System;

/// <summary>
/// Widok szczegółów typu monety — klikalne miniatury awersu i rewersu otwierają
/// okno podglądu z powiększonym obrazem na ciemnym tle.
/// </summary>
public partial class CoinTypeDetailView : UserControl
{
    public CoinTypeDetailView()
    {
        InitializeComponent();
    }

    private void OnZoomObverse(object? sender, RoutedEventArgs e)
    {
        // A DataContext of any other type yields a null path, which is still handed to ShowZoom.
        ShowZoom((DataContext as CoinTypeDetailViewModel)?.ObverseImagePath);
    }

    private void OnZoomReverse(object? sender, RoutedEventArgs e)
    {
        ShowZoom((DataContext as CoinTypeDetailViewModel)?.ReverseImagePath);
    }

    /// <summary>Otwiera okno z obrazem wskazanego pliku; cichy no-op, jeśli plik nie istnieje.</summary>
    private void ShowZoom(string? path)
    {
        var resolvedPath = ImagePathResolver.Resolve(path);
        if (string.IsNullOrWhiteSpace(resolvedPath) || !File.Exists(resolvedPath)) return;

        Bitmap bitmap;
        try
        {
            // The file stream is disposed as soon as the try block ends, after the Bitmap
            // constructor has read from it.
            using var fs = File.OpenRead(resolvedPath);
            bitmap = new Bitmap(fs);
        }
        catch
        {
            // An unreadable or non-image file ends the zoom silently, the same way a missing file
            // does.
            return;
        }

        var window = new Window
        {
            Title = L.T("DetPreviewWindowTitle"),
            Icon = LoadModalIcon(),
            Width = 780,
            Height = 780,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Background = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#0F141B")),
            Content = new Image
            {
                Source = bitmap,
                Stretch = Avalonia.Media.Stretch.Uniform,
                Margin = new Avalonia.Thickness(24),
                HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center
            }
        };

        // ShowDialog needs an owner Window, so when this view is not hosted in a Window the
        // preview opens non-modally instead.
        if (TopLevel.GetTopLevel(this) is Window owner)
            window.ShowDialog(owner);
        else
            window.Show();
    }

    /// <summary>Ikona okien modalnych jako <see cref="WindowIcon"/> dialogów; null, gdy zasobu brak.</summary>
    private static WindowIcon? LoadModalIcon()
    {
        try
        {
            using var stream = AssetLoader.Open(new Uri("avares://AncientDesk/Assets/icon-modal.png"));
            return new WindowIcon(stream);
        }
        catch
        {
            // A missing or unloadable icon asset leaves the preview window without an icon rather
            // than stopping it from opening.
            return null;
        }
    }
}
