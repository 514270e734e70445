/*
 * Builds the dashboard's shared converters and the code-built templates for its lists.
 * AddConverterResources registers the converters in the view's own Resources, and the category row
 * template later looks up "StringToBrush" by key, so registration must happen before any row is
 * realized. Both item templates bind text colours through resource observables, so they follow
 * later resource changes. The horizontal items panel builds a fresh StackPanel for each list that
 * uses it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using AncientDesk.App.Converters;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class DashboardView
{
	/// <summary>
	/// Keys are the lookup names used by FindResource here and by any resource references to this
	/// view; reassigning a key replaces the earlier converter.
	/// </summary>
	private void AddConverterResources()
	{
		Resources["PathToBitmap"] = new PathToBitmapConverter();
		Resources["StringToBrush"] = new StringToBrushConverter();
		Resources["Equals"] = new EqualsConverter();
		Resources["EqualsToBrush"] = new EqualsToBrushConverter();
		Resources["EqualsToChipBg"] = new EqualsToChipBgConverter();
		Resources["EqualsToChipFg"] = new EqualsToChipFgConverter();
		Resources["RecentSelection"] = new RecentSelectionConverter();
	}

	private IDataTemplate CreateCategoryRowTemplate()
	{
		return new FuncDataTemplate<CategoryRow>((_, _) =>
		{
			// With Auto,*,Auto the name column takes all spare width, pinning the dot left and the
			// percentage to the right edge.
			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
				Margin = new Thickness(0, 5, 0, 5)
			};

			var dot = new Ellipse
			{
				Width = 11,
				Height = 11,
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(dot, 0);
			// The converter is looked up each time a row is built; if the key is not found, the
			// cast yields null and the binding runs without a converter.
			dot.Bind(Shape.FillProperty, new Binding("color")
			{
				Converter = this.FindResource("StringToBrush") as IValueConverter
			});
			grid.Children.Add(dot);

			var name = new TextBlock
			{
				Margin = new Thickness(8, 0, 0, 0),
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(name, 1);
			name.Bind(TextBlock.TextProperty, new Binding("name"));
			name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("TextPrimaryBrush"));
			grid.Children.Add(name);

			var percent = new TextBlock
			{
				Margin = new Thickness(12, 0, 0, 0),
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(percent, 2);
			// StringFormat appends a percent sign, so a pct of 42 shows as "42%".
			percent.Bind(TextBlock.TextProperty, new Binding("pct") { StringFormat = "{0}%" });
			percent.Classes.Add("muted");
			grid.Children.Add(percent);

			return grid;
		});
	}

	private IDataTemplate CreateRecentEntryTemplate()
	{
		return new FuncDataTemplate<RecentEntry>((_, _) =>
		{
			var panel = new StackPanel
			{
				Margin = new Thickness(0, 4, 0, 4),
				Spacing = 4
			};

			var grid = new Grid
			{
				ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
			};

			// The geometry is fetched once per built item, unlike the brushes, which track
			// resource changes.
			var icon = new Avalonia.Controls.Shapes.Path
			{
				Data = this.FindResource("IconCrown") as Geometry
			};
			icon.Bind(Shape.FillProperty, icon.GetResourceObservable("AccentBrush"));

			// The Viewbox scales the icon geometry to 15 by 15 whatever its own coordinate size.
			var iconBox = new Viewbox
			{
				Width = 15,
				Height = 15,
				VerticalAlignment = VerticalAlignment.Center,
				Margin = new Thickness(0, 0, 8, 0),
				Child = icon
			};
			Grid.SetColumn(iconBox, 0);
			grid.Children.Add(iconBox);

			var name = new TextBlock
			{
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(name, 1);
			name.Bind(TextBlock.TextProperty, new Binding("Name"));
			name.Bind(TextBlock.ForegroundProperty, name.GetResourceObservable("TextPrimaryBrush"));
			grid.Children.Add(name);

			var count = new TextBlock
			{
				FontWeight = FontWeight.SemiBold,
				VerticalAlignment = VerticalAlignment.Center
			};
			Grid.SetColumn(count, 2);
			count.Bind(TextBlock.TextProperty, new Binding("FoundCount"));
			count.Bind(TextBlock.ForegroundProperty, count.GetResourceObservable("AccentBrush"));
			grid.Children.Add(count);

			panel.Children.Add(grid);

			var bar = new ProgressBar();
			bar.Classes.Add("bar");
			bar.Bind(ProgressBar.ValueProperty, new Binding("Share"));
			panel.Children.Add(bar);

			return panel;
		});
	}

	private static ITemplate<Panel?> CreateHorizontalItemsPanel()
	{
		// The factory runs for each use, so every list gets its own panel instance.
		return new FuncTemplate<Panel?>(() => new StackPanel
		{
			Orientation = Orientation.Horizontal,
			Spacing = 12
		});
	}
}
