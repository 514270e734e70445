using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Controls.Shapes;

namespace AncientDesk.App.Views;

public partial class IdentifyView : UserControl
{
    private Point _cropStart;
    private bool _cropDragging;
    private bool _hasSelection;

    public IdentifyView()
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

        // Capture keeps move and release events coming when the pointer leaves the canvas.
        e.Pointer.Capture(CropCanvas);
    }

    private void OnCropMoved(object? sender, PointerEventArgs e)
    {
        if (!_cropDragging) return;

        var point = e.GetPosition(CropCanvas);
        // Min and Abs let the user drag in any direction.
        var x = Math.Min(point.X, _cropStart.X);
        var y = Math.Min(point.Y, _cropStart.Y);
        var w = Math.Abs(point.X - _cropStart.X);
        var h = Math.Abs(point.Y - _cropStart.Y);

        Canvas.SetLeft(CropRect, x);
        Canvas.SetTop(CropRect, y);
        CropRect.Width = w;
        CropRect.Height = h;
    }

    private void OnCropReleased(object? sender, PointerReleasedEventArgs e)
    {
        _cropDragging = false;
        e.Pointer.Capture(null);
        // A drag smaller than 6 px on either side counts as a click, so Apply then commits without
        // cropping.
        _hasSelection = CropRect.Width >= 6 && CropRect.Height >= 6;
    }

    private void OnCropApply(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not ViewModels.IdentifyViewModel vm) return;

        // With no usable selection, the image is committed uncropped.
        if (!_hasSelection || CropImage.Source is not Bitmap bitmap)
        {
            vm.CommitCrop();
            ResetSelection();
            return;
        }

        var canvasW = CropCanvas.Bounds.Width;
        var canvasH = CropCanvas.Bounds.Height;
        var srcW = bitmap.PixelSize.Width;
        var srcH = bitmap.PixelSize.Height;
        // Guards the divisions below against zero sizes before layout or loading.
        if (canvasW <= 0 || canvasH <= 0 || srcW <= 0 || srcH <= 0)
        {
            vm.CommitCrop();
            ResetSelection();
            return;
        }

        // CropImage usa Stretch="Uniform" dentro de un Canvas del mismo tamaño →
        // la imagen se ajusta por uniforme y queda centrada. Calculamos las
        // coordenadas relativas a la imagen real.
        var scale = Math.Min(canvasW / srcW, canvasH / srcH);
        var imgW = srcW * scale;
        var imgH = srcH * scale;
        var offsetX = (canvasW - imgW) / 2.0;
        var offsetY = (canvasH - imgH) / 2.0;

        var rectLeft = Canvas.GetLeft(CropRect);
        var rectTop = Canvas.GetTop(CropRect);

        // Convert the rectangle from canvas pixels to fractions of the displayed image. For
        // example, a 560×560 canvas and a 1000×500 bitmap give scale 0.56, imgW 560, imgH 280 and
        // offsetY 140, so a rectangle top of 140 maps to y = 0.
        var x = (rectLeft - offsetX) / imgW;
        var y = (rectTop - offsetY) / imgH;
        // The right and bottom edges of the rectangle, in the same fractions.
        var w = (rectLeft + CropRect.Width - offsetX) / imgW;
        var h = (rectTop + CropRect.Height - offsetY) / imgH;

        // The left edge stays below 1, so a selection right of the image keeps a 1% width.
        x = Math.Clamp(x, 0.0, 0.99);
        y = Math.Clamp(y, 0.0, 0.99);
        // Width runs from the clamped left edge to the right edge, so a part in the margin is left
        // out; it is at least 1% and never runs past the right edge, so x + w ≤ 1. Height is
        // clamped the same way.
        w = Math.Clamp(w - x, 0.01, 1.0 - x);
        h = Math.Clamp(h - y, 0.01, 1.0 - y);

        vm.ApplyCrop(x, y, w, h);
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
