/*
 * Builds the dashboard tile for one recent PDF in code: a flat button that holds a thumbnail
 * frame, the file name, its last-opened text and an optional progress line. Each part binds to
 * properties of the PdfFile that the template sets as its data context. The frame's border brush
 * and thickness come from the "RecentSelection" converter, which receives both the item's Path and
 * the SelectedRecentPath of the element named "DashRoot". A click passes the file stored in the
 * button's Tag to MainViewModel.OpenRecentAsync.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using AncientDesk.Core.Models;

namespace AncientDesk.App.Views;

public partial class DashboardView : UserControl
{
    public DashboardView() => InitializeComponent();

    /// <summary>
    /// A new template is created each time this property is read, and each tile it builds comes
    /// from BuildRecentItem.
    /// </summary>
    public IDataTemplate RecentItemTemplate => new FuncDataTemplate<PdfFile>(BuildRecentItem);

    private Control BuildRecentItem(PdfFile? file, INameScope scope)
    {
        // The Tag keeps the item, so the click handler can get the file back from the sender.
        var button = new Button
        {
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Cursor = new Cursor(StandardCursorType.Hand),
            VerticalAlignment = VerticalAlignment.Top,
            VerticalContentAlignment = VerticalAlignment.Top,
            Tag = file,
        };
        button.Click += OnRecentClicked;

        var selectionConverter = this.FindResource("RecentSelection") as IMultiValueConverter;

        var thumbFrame = new Border
        {
            Width = 160,
            Height = 160,
            CornerRadius = new CornerRadius(10),
            ClipToBounds = true,
        };
        thumbFrame.Bind(Border.BackgroundProperty, thumbFrame.GetResourceObservable("BackgroundBrush"));
        // The second binding reaches the root element's data context, so the highlight follows the
        // selection held by the view model and not by the item. The "brush" parameter asks the
        // converter for a border colour.
        thumbFrame.Bind(Border.BorderBrushProperty, new MultiBinding
        {
            Converter = selectionConverter,
            ConverterParameter = "brush",
            Bindings =
            {
                new Binding("Path"),
                new Binding("DataContext.SelectedRecentPath") { ElementName = "DashRoot" },
            },
        });
        // The same pair of inputs with the "thickness" parameter gives the border width.
        thumbFrame.Bind(Border.BorderThicknessProperty, new MultiBinding
        {
            Converter = selectionConverter,
            ConverterParameter = "thickness",
            Bindings =
            {
                new Binding("Path"),
                new Binding("DataContext.SelectedRecentPath") { ElementName = "DashRoot" },
            },
        });

        var thumbnail = new Image
        {
            Stretch = Stretch.Uniform,
            Margin = new Thickness(6),
        };
        // The thumbnail path string is turned into an image by the "PathToBitmap" converter
        // resource.
        thumbnail.Bind(Image.SourceProperty, new Binding("ThumbnailPath")
        {
            Converter = this.FindResource("PathToBitmap") as IValueConverter,
        });
        thumbFrame.Child = thumbnail;

        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 13,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));

        var detail = new TextBlock
        {
            FontSize = 11,
        };
        detail.Bind(TextBlock.TextProperty, new Binding("LastOpenedText"));
        detail.Classes.Add("muted");

        var progress = new TextBlock
        {
            FontSize = 11,
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        progress.Bind(TextBlock.TextProperty, new Binding("ProgressText"));
        progress.Bind(TextBlock.ForegroundProperty, progress.GetResourceObservable("AccentBrush"));
        // The progress line is shown only while HasProgress is true.
        progress.Bind(Visual.IsVisibleProperty, new Binding("HasProgress"));

        var panel = new StackPanel
        {
            Width = 160,
            Spacing = 6,
        };
        panel.Children.Add(thumbFrame);
        panel.Children.Add(title);
        panel.Children.Add(detail);
        panel.Children.Add(progress);

        button.Content = panel;
        return button;
    }

    /// <summary>
    /// Nothing happens unless the sender is a Button whose Tag holds a PdfFile and the view's data
    /// context is a MainViewModel.
    /// </summary>
    private void OnRecentClicked(object? sender, RoutedEventArgs e)
    {
        if (sender is Button b && b.Tag is PdfFile f && DataContext is ViewModels.MainViewModel vm)
            _ = vm.OpenRecentAsync(f);
    }
}
