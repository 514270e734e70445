/*
 * Builds in code the converters and controls used as templates by the coin-type detail view. It
 * makes two kinds of control: fact lines that show a bold label followed by a value, and clickable
 * cards for related items that show an image, a title and a subtitle. Each builder creates a new
 * control whose content binds by property name to whatever data context it receives. Brushes are
 * looked up as resources from each control itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using AncientDesk.App.Converters;
using DeskSuite.Localization.Avalonia;

namespace AncientDesk.App.Views
{
    public partial class CoinTypeDetailView : UserControl
    {
        public CoinTypeDetailView()
        {
            // Loads this view's markup into the instance and creates the controls it declares.
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// Holds stateless factory methods, and each call returns a new object, so no control or
        /// converter instance is shared between two templated items.
        /// </summary>
        private static class TemplateParts
        {
            public static object CreatePathToBitmapConverter()
            {
                return new PathToBitmapConverter();
            }

            public static object CreateEqualsConverter()
            {
                return new EqualsConverter();
            }

            public static object CreateEqualsToBlueBrushConverter()
            {
                return new EqualsToBlueBrushConverter();
            }

            public static Control BuildFactLine()
            {
                var text = new TextBlock
                {
                    FontSize = 13,
                    Margin = new Thickness(0, 2, 0, 2)
                };
                // Binding to a resource observable, rather than doing a one-time lookup, lets the
                // foreground follow later changes to the TextPrimaryBrush resource.
                text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("TextPrimaryBrush"));

                var label = new Run { FontWeight = FontWeight.SemiBold };
                label.Bind(Run.TextProperty, new Binding("Label"));
                text.Inlines!.Add(label);
                // A plain space separates the two runs, so a Label of "Weight" and a Value of "3.4
                // g" read as "Weight 3.4 g".
                text.Inlines.Add(" ");

                var value = new Run();
                value.Bind(Run.TextProperty, new Binding("Value"));
                text.Inlines.Add(value);

                return text;
            }

            /// <summary>
            /// Works like BuildFactLine but has no vertical margin and adds the separator as an
            /// explicit Run.
            /// </summary>
            public static Control BuildCompactFactLine()
            {
                var text = new TextBlock { FontSize = 13 };
                text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("TextPrimaryBrush"));

                var label = new Run { FontWeight = FontWeight.SemiBold };
                label.Bind(Run.TextProperty, new Binding("Label"));
                text.Inlines!.Add(label);
                text.Inlines.Add(new Run(" "));

                var value = new Run();
                value.Bind(Run.TextProperty, new Binding("Value"));
                text.Inlines.Add(value);

                return text;
            }

            /// <summary>
            /// Lays its children out in a single row with 12 units between them.
            /// </summary>
            public static Control BuildRelatedPanel()
            {
                return new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 12
                };
            }

            public static Control BuildRelatedCard()
            {
                var button = new Button { Width = 140 };
                button.Classes.Add("relcard");
                // The card's own DataContext is the related item, so the command is taken from the
                // DataContext of the nearest ItemsControl ancestor. The item's Id is passed as the
                // parameter so the command knows which item to open.
                button.Bind(Button.CommandProperty, new Binding("DataContext.OpenRelatedCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(ItemsControl)
                    }
                });
                button.Bind(Button.CommandParameterProperty, new Binding("Id"));
                // The tooltip text comes from the localization extension with the key
                // DetTipOpenSheet, and ProvideValue is called directly with a null service
                // provider.
                ToolTip.SetTip(button, new TExtension("DetTipOpenSheet").ProvideValue(null!));

                var content = new StackPanel { Spacing = 6 };
                button.Content = content;

                // A fixed 118-unit square sits inside the 140-wide button, and ClipToBounds keeps
                // the image inside the frame.
                var frame = new Border
                {
                    Width = 118,
                    Height = 118,
                    CornerRadius = new CornerRadius(10),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    ClipToBounds = true
                };
                frame.Bind(Border.BackgroundProperty, frame.GetResourceObservable("BackgroundBrush"));

                // The 7-unit margin leaves a 104 by 104 area (118 − 2×7), and the image is scaled
                // uniformly into it, so its aspect ratio is kept.
                var image = new Image
                {
                    Stretch = Stretch.Uniform,
                    Margin = new Thickness(7)
                };
                // The converter turns the ImagePath value into an image source, and each card gets
                // its own converter instance.
                image.Bind(Image.SourceProperty, new Binding("ImagePath")
                {
                    Converter = new PathToBitmapConverter()
                });
                frame.Child = image;
                content.Children.Add(frame);

                // Ellipsis trimming stops long titles from growing past the card's fixed width.
                var title = new TextBlock
                {
                    FontSize = 12.5,
                    FontWeight = FontWeight.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                title.Bind(TextBlock.TextProperty, new Binding("Title"));
                title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("TextPrimaryBrush"));
                content.Children.Add(title);

                var subtitle = new TextBlock
                {
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
                // No foreground is bound here, so the subtitle's look is left to styles that match
                // the "muted" class.
                subtitle.Classes.Add("muted");
                content.Children.Add(subtitle);

                return button;
            }
        }
    }
}
