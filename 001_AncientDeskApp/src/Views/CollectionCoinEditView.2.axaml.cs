using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AncientDesk.App.Converters;
using AncientDesk.App.Services;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Windows;
using DeskSuite.Localization.Avalonia;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.Views;

public partial class CollectionCoinEditView : UserControl
{
    private static readonly PathToBitmapConverter PathToBitmap = new PathToBitmapConverter();

    /// <summary>
    /// Each row gets its own freshly built control tree.
    /// </summary>
    private static readonly FuncDataTemplate<object> CoinItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildCoinItem());

    public CollectionCoinEditView()
    {
        InitializeComponent();
    }

    private static Control BuildCoinItem()
    {
        var border = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 6)
        };
        // A resource observable lets the background follow later changes to the brush resource.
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
        BindVisibleText(title, "Title", null);
        details.Children.Add(title);

        details.Children.Add(CreateMutedLine("Subtitle", 12, null));
        details.Children.Add(CreateMutedLine("Details", 12, null));
        // A lot number of 12 shows as "Lot 12".
        details.Children.Add(CreateMutedLine("LotNumber", 11, "Lot {0}"));

        var removeButton = new Button
        {
            Padding = new Thickness(10, 4, 10, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Content = new TExtension("BtnRemove").ProvideValue(null!)
        };
        removeButton.Classes.Add("ghost");
        Grid.SetColumn(removeButton, 1);
        // The row's own DataContext is the coin, so the command is taken from the DataContext of
        // the enclosing ItemsControl, which holds the list.
        removeButton.Bind(Button.CommandProperty, new Binding("DataContext.RemoveCoinCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // An empty binding passes the row's coin itself, so the command knows which coin to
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

    private static void BindVisibleText(TextBlock textBlock, string path, string? stringFormat)
    {
        var textBinding = new Binding(path);
        if (stringFormat != null)
        {
            textBinding.StringFormat = stringFormat;
        }

        textBlock.Bind(TextBlock.TextProperty, textBinding);
        // Visibility tests the raw value at the same path rather than the formatted text, so a row
        // whose LotNumber is empty hides "Lot {0}" entirely instead of showing "Lot ".
        textBlock.Bind(Visual.IsVisibleProperty, new Binding(path)
        {
            Converter = StringConverters.IsNotNullOrEmpty
        });
    }
}
