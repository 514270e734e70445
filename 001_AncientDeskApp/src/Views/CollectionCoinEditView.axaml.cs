using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using AncientDesk.App.ViewModels;
using System;

namespace AncientDesk.App.Views;

public partial class CollectionCoinEditView : UserControl
{
    private Point _cropStart;
    private bool _cropDragging;
    private bool _hasSelection;

    public CollectionCoinEditView()
    {
        InitializeComponent();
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
        // Capture keeps move and release events coming when the pointer leaves the canvas
        // mid-drag.
        e.Pointer.Capture(CropCanvas);
    }

    private void OnCropMoved(object? sender, PointerEventArgs e)
    {
        if (!_cropDragging)
        {
            return;
        }

        var position = e.GetPosition(CropCanvas);
        Canvas.SetLeft(CropRect, Math.Min(position.X, _cropStart.X));
        Canvas.SetTop(CropRect, Math.Min(position.Y, _cropStart.Y));
        CropRect.Width = Math.Abs(position.X - _cropStart.X);
        CropRect.Height = Math.Abs(position.Y - _cropStart.Y);
    }

    private void OnCropReleased(object? sender, PointerReleasedEventArgs e)
    {
        _cropDragging = false;
        e.Pointer.Capture(null);
        // Drags under 6 pixels in either direction count as clicks, not selections, so applying
        // commits the crop as it is.
        _hasSelection = CropRect.Width >= 6 && CropRect.Height >= 6;
    }

    private void OnCropApply(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not CollectionCoinEditViewModel vm)
        {
            return;
        }

        // Without a usable selection or a bitmap to measure, the crop is committed unchanged.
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

        // A zero-size layout or image would divide by zero in the scale math below.
        if (canvasWidth <= 0 || canvasHeight <= 0 || imageWidth <= 0 || imageHeight <= 0)
        {
            vm.CommitCrop();
            ResetSelection();
            return;
        }

        // The image is letterboxed, scaled uniformly to fit the canvas; e.g. a 1000x500 bitmap in
        // a 400x400 canvas gets scale 0.4, shows as 400x200 and sits 100 down, so offsetY is 100.
        var displayScale = Math.Min(canvasWidth / imageWidth, canvasHeight / imageHeight);
        var displayWidth = imageWidth * displayScale;
        var displayHeight = imageHeight * displayScale;
        var offsetX = (canvasWidth - displayWidth) / 2;
        var offsetY = (canvasHeight - displayHeight) / 2;

        var left = Canvas.GetLeft(CropRect);
        var top = Canvas.GetTop(CropRect);
        // Rectangle coordinates are canvas-relative, so the letterbox offset is removed before
        // dividing; a drag that starts in the margin clamps to the image edge, and the left edge
        // stays below 1.
        var normalizedLeft = Math.Clamp((left - offsetX) / displayWidth, 0, 0.99);
        var normalizedTop = Math.Clamp((top - offsetY) / displayHeight, 0, 0.99);
        // The width is at least 1% and never runs past the right edge, so left plus width never
        // exceeds 1.
        var normalizedWidth = Math.Clamp(CropRect.Width / displayWidth, 0.01, 1 - normalizedLeft);
        var normalizedHeight = Math.Clamp(CropRect.Height / displayHeight, 0.01, 1 - normalizedTop);

        vm.ApplyCrop(normalizedLeft, normalizedTop, normalizedWidth, normalizedHeight);
        ResetSelection();
    }

    private void ResetSelection()
    {
        _hasSelection = false;
        _cropDragging = false;
        CropRect.IsVisible = false;
        CropRect.Width = 0;
        CropRect.Height = 0;
    }
}
