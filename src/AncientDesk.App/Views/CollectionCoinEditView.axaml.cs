/*
 * Lets the user drag a rectangle over a coin image, turns it into fractions of the displayed image
 * and passes them to the view model's ApplyCrop; without a usable selection it calls CommitCrop
 * instead. The three fields are shared by the pointer handlers, which run in the order press,
 * move, release, and the apply handler reads their result. The view also builds each provenance
 * row in code: text lines that hide when their value is empty, and a remove button bound to the
 * list's command.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using AncientDesk.App.ViewModels;
using DeskSuite.Localization.Avalonia;
using System;

namespace AncientDesk.App.Views;

public partial class CollectionCoinEditView : UserControl
{
    /// <summary>
    /// Drag anchor in canvas coordinates, set on press and used by every move to place the
    /// rectangle's corners.
    /// </summary>
    private Point _cropStart;
    private bool _cropDragging;
    /// <summary>
    /// True only after a release that left the rectangle at least 6 by 6; the apply handler reads
    /// it.
    /// </summary>
    private bool _hasSelection;

    /// <summary>
    /// One shared template that builds a new row control for each provenance item.
    /// </summary>
    private static readonly FuncDataTemplate<object> ProvenanceItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildProvenanceItem());

    public CollectionCoinEditView()
    {
        InitializeComponent();
        ProvenanceList.ItemTemplate = ProvenanceItemTemplate;
    }

    private void OnCropPressed(object? sender, PointerPressedEventArgs e)
    {
        _cropStart = e.GetPosition(CropCanvas);
        _cropDragging = true;
        _hasSelection = false;
        Canvas.SetLeft(CropRect, _cropStart.X);
        Canvas.SetTop(CropRect, _cropStart.Y);
        CropRect.Width = 0;
        CropRect.Height = 0;
        CropRect.IsVisible = true;
        // Capturing the pointer keeps move and release events coming to the canvas even when the
        // pointer leaves it.
        e.Pointer.Capture(CropCanvas);
    }

    private void OnCropMoved(object? sender, PointerEventArgs e)
    {
        if (!_cropDragging)
        {
            return;
        }

        var position = e.GetPosition(CropCanvas);
        // Min and Abs let a drag go up or left: start (100, 80) and pointer (40, 120) give left
        // 40, top 80, width 60 and height 40.
        Canvas.SetLeft(CropRect, Math.Min(position.X, _cropStart.X));
        Canvas.SetTop(CropRect, Math.Min(position.Y, _cropStart.Y));
        CropRect.Width = Math.Abs(position.X - _cropStart.X);
        CropRect.Height = Math.Abs(position.Y - _cropStart.Y);
    }

    private void OnCropReleased(object? sender, PointerReleasedEventArgs e)
    {
        _cropDragging = false;
        e.Pointer.Capture(null);
        // A drag narrower or shorter than 6 pixels, for example 5 wide, counts as a click and
        // leaves no selection.
        _hasSelection = CropRect.Width >= 6 && CropRect.Height >= 6;
    }

    private void OnCropApply(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not CollectionCoinEditViewModel vm)
        {
            return;
        }

        // With no selection or a source that is not a Bitmap, the crop is committed without
        // coordinates and the rectangle is cleared.
        if (!_hasSelection || CropImage.Source is not Bitmap bitmap)
        {
            vm.CommitCrop();
            ResetSelection();
            return;
        }

        var canvasWidth = CropCanvas.Bounds.Width;
        var canvasHeight = CropCanvas.Bounds.Height;
        double imageWidth = bitmap.PixelSize.Width;
        double imageHeight = bitmap.PixelSize.Height;

        // Zero bounds mean the canvas has not been laid out yet; returning here also avoids
        // dividing by zero below.
        if (canvasWidth <= 0 || canvasHeight <= 0 || imageWidth <= 0 || imageHeight <= 0)
        {
            vm.CommitCrop();
            ResetSelection();
            return;
        }

        // The image is taken as scaled uniformly to fit and centered: a 400x300 canvas and an
        // 800x400 image give scale 0.5, a displayed size of 400x200, offsetX 0 and offsetY 50.
        var displayScale = Math.Min(canvasWidth / imageWidth, canvasHeight / imageHeight);
        var displayWidth = imageWidth * displayScale;
        var displayHeight = imageHeight * displayScale;
        var offsetX = (canvasWidth - displayWidth) / 2;
        var offsetY = (canvasHeight - displayHeight) / 2;

        var left = Canvas.GetLeft(CropRect);
        var top = Canvas.GetTop(CropRect);
        // Left and top are capped at 0.99 so that a width or height of 1% still fits; with the
        // numbers above, a rectangle at (100, 100) gives left 0.25 and top 0.25.
        var normalizedLeft = Math.Clamp((left - offsetX) / displayWidth, 0, 0.99);
        var normalizedTop = Math.Clamp((top - offsetY) / displayHeight, 0, 0.99);
        // The width runs from that left edge to the rectangle's right edge, so a part in the margin
        // is left out; it is at least 1% and never runs past the right edge, so left plus width
        // never exceeds 1.
        var normalizedWidth = Math.Clamp((left + CropRect.Width - offsetX) / displayWidth - normalizedLeft, 0.01, 1 - normalizedLeft);
        // Continuing the example, a rectangle 100 high gives (200 - 50) / 200 - 0.25 = 0.5.
        var normalizedHeight = Math.Clamp((top + CropRect.Height - offsetY) / displayHeight - normalizedTop, 0.01, 1 - normalizedTop);

        vm.ApplyCrop(normalizedLeft, normalizedTop, normalizedWidth, normalizedHeight);
        ResetSelection();
    }

    /// <summary>
    /// Also runs after both fallback paths, so the next press starts with no stale rectangle.
    /// </summary>
    private void ResetSelection()
    {
        _hasSelection = false;
        _cropDragging = false;
        CropRect.IsVisible = false;
        CropRect.Width = 0;
        CropRect.Height = 0;
    }

    private static Control BuildProvenanceItem()
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 6)
        };
        // A resource observable keeps the row background in step when the resource changes.
        border.Bind(Border.BackgroundProperty, border.GetResourceObservable("BackgroundBrush"));

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        border.Child = grid;

        var details = new StackPanel { Spacing = 2 };
        Grid.SetColumn(details, 0);
        grid.Children.Add(details);

        var title = new TextBlock { FontWeight = FontWeight.SemiBold };
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));
        // The title is hidden whenever AuctionHouse is null or empty.
        BindVisibleText(title, "AuctionHouse", null);
        details.Children.Add(title);

        details.Children.Add(CreateMutedLine("Collection", 12, null));
        details.Children.Add(CreateMutedLine("Seller", 12, null));
        // Shown as "Lot 12"; the line is hidden when there is no lot number.
        details.Children.Add(CreateMutedLine("LotNumber", 11, "Lot {0}"));

        var removeButton = new Button
        {
            Padding = new Thickness(10, 4, 10, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Content = new TExtension("BtnRemove").ProvideValue(null!)
        };
        removeButton.Classes.Add("ghost");
        Grid.SetColumn(removeButton, 1);
        // The row's own DataContext is the provenance event, so the command is taken from the
        // DataContext of the enclosing ItemsControl, which holds the list.
        removeButton.Bind(Button.CommandProperty, new Binding("DataContext.RemoveProvenanceCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // An empty binding passes the row's event itself, so the command knows which event to
        // remove.
        removeButton.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(removeButton);

        return border;
    }

    private static TextBlock CreateMutedLine(string path, double fontSize, string? stringFormat)
    {
        var line = new TextBlock { FontSize = fontSize };
        line.Classes.Add("muted");
        BindVisibleText(line, path, stringFormat);
        return line;
    }

    /// <summary>
    /// Text and IsVisible are bound to the same path, so a missing value hides the whole line. The
    /// visibility check looks at the raw value and ignores the format, so "Lot {0}" is never shown
    /// with an empty number.
    /// </summary>
    private static void BindVisibleText(TextBlock textBlock, string path, string? stringFormat)
    {
        var textBinding = new Binding(path);
        if (stringFormat != null)
        {
            textBinding.StringFormat = stringFormat;
        }

        textBlock.Bind(TextBlock.TextProperty, textBinding);
        textBlock.Bind(Visual.IsVisibleProperty, new Binding(path)
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });
    }
}
