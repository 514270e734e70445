// Stand-in for QuestPDF's fluent API (QuestPDF is not served here): only the calls CoinPdfGenerator
// makes. Each call builds an element (Elements.cs); GeneratePdf lays the pages out and draws them
// through SkiaSharp's PDF backend.
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public sealed class Document
{
    /// <summary>
    /// Only one descriptor exists, so a second Page call edits this same page. QuestPDF instead
    /// adds a further page set for each Page call.
    /// </summary>
    private readonly PageDescriptor _page = new();

    private Document() { }

    public static Document Create(Action<Document> handler)
    {
        var document = new Document();
        handler(document);
        return document;
    }

    /// <summary>Describes the document's one page, which flows onto as many sheets as its content needs.</summary>
    public void Page(Action<PageDescriptor> handler) => handler(_page);

    public void GeneratePdf(string filePath)
    {
        // Every sheet is laid out before any is drawn, so the total page count is known.
        var bodies = _page.Paginate().ToList();
        using var stream = File.Create(filePath);
        using var pdf = SKDocument.CreatePdf(stream);
        for (var i = 0; i < bodies.Count; i++)
        {
            var canvas = pdf.BeginPage(_page.PageSize.Width, _page.PageSize.Height);
            _page.Draw(new Ctx { Style = _page.Style, Page = i + 1, Pages = bodies.Count, Canvas = canvas }, bodies[i]);
            pdf.EndPage();
        }
        pdf.Close();
    }
}

public sealed class PageDescriptor
{
    internal PageSize PageSize = PageSizes.A4;
    internal TextStyle Style = TextStyle.Default;
    private float _margin;
    private readonly Container _header = new(), _content = new(), _footer = new();

    internal PageDescriptor() { }

    public void Margin(float value) => _margin = value;
    public void Size(PageSize size) => PageSize = size;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => Style = handler(new TextStyle()).Over(TextStyle.Default);
    public IContainer Header() => _header;
    public IContainer Content() => _content;
    public IContainer Footer() => _footer;

    private float Width => PageSize.Width - 2 * _margin;

    /// <summary>The content cut into page-sized parts, between the header and the footer of each page.</summary>
    internal IEnumerable<Element> Paginate()
    {
        var ctx = new Ctx { Style = Style };
        var room = PageSize.Height - 2 * _margin - _header.Measure(Width, ctx) - _footer.Measure(Width, ctx);
        Element? rest = _content;
        while (rest != null)
        {
            if (rest.Measure(Width, ctx) <= room + Element.Eps) { yield return rest; yield break; }
            // Content that cannot fit even on an empty page is still emitted and then clipped by
            // Draw. QuestPDF stops with a DocumentLayoutException in that case.
            var (head, tail) = rest.Split(Width, room, ctx);
            // Nothing fits on a whole page: it is drawn anyway, clipped to the content area.
            yield return head ?? rest;
            rest = head == null ? null : tail;
        }
    }

    internal void Draw(Ctx ctx, Element body)
    {
        float left = _margin, right = PageSize.Width - _margin, top = _margin, bottom = PageSize.Height - _margin;
        var headerHeight = _header.Measure(Width, ctx);
        var footerHeight = _footer.Measure(Width, ctx);
        _header.Draw(ctx, new SKRect(left, top, right, top + headerHeight));
        _footer.Draw(ctx, new SKRect(left, bottom - footerHeight, right, bottom));
        var area = new SKRect(left, top + headerHeight, right, bottom - footerHeight);
        ctx.Canvas!.Save();
        ctx.Canvas.ClipRect(area);
        body.Draw(ctx, new SKRect(area.Left, area.Top, area.Right, area.Top + body.Measure(Width, ctx)));
        ctx.Canvas.Restore();
    }
}

public sealed class ColumnDescriptor
{
    internal readonly Column Column = new();
    internal ColumnDescriptor() { }

    public void Spacing(float value) => Column.Spacing = value;

    public IContainer Item()
    {
        var item = new Container();
        Column.Items.Add(item);
        return item;
    }
}

public sealed class RowDescriptor
{
    internal readonly Row Row = new();
    internal RowDescriptor() { }

    public IContainer RelativeItem() => Add(null);
    public IContainer ConstantItem(float width) => Add(width);

    private Container Add(float? width)
    {
        var item = new Container();
        Row.Items.Add((width, item));
        return item;
    }
}

public sealed class TableDescriptor
{
    internal readonly Table Table = new();
    internal TableDescriptor() { }

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));
    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.Header));
    public IContainer Cell() => new TableCellDescriptor(Table.Cells).Cell();
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly Table _table;
    internal TableColumnsDefinitionDescriptor(Table table) => _table = table;

    public void ConstantColumn(float width) => _table.Columns.Add((true, width));
    public void RelativeColumn(float size) => _table.Columns.Add((false, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<Element> _cells;
    internal TableCellDescriptor(List<Element> cells) => _cells = cells;

    public IContainer Cell()
    {
        var cell = new Container();
        _cells.Add(cell);
        return cell;
    }
}

public sealed class TextDescriptor
{
    internal readonly TextBlock Block = new();
    internal TextDescriptor() { }

    public TextSpanDescriptor Span(string text) => Add(new Span { Text = text });
    public TextSpanDescriptor CurrentPageNumber() => Add(new Span { Dynamic = c => c.Page.ToString() });
    public TextSpanDescriptor TotalPages() => Add(new Span { Dynamic = c => c.Pages.ToString() });

    private TextSpanDescriptor Add(Span span)
    {
        Block.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

public sealed class TextSpanDescriptor
{
    private readonly Span _span;
    internal TextSpanDescriptor(Span span) => _span = span;

    public TextSpanDescriptor FontSize(float value) => Set(_span.Style with { Size = value });
    public TextSpanDescriptor FontColor(string color) => Set(_span.Style with { Color = color });
    public TextSpanDescriptor Bold() => Set(_span.Style with { IsBold = true });
    public TextSpanDescriptor Italic() => Set(_span.Style with { IsItalic = true });
    public TextSpanDescriptor LetterSpacing(float value) => Set(_span.Style with { Spacing = value });

    private TextSpanDescriptor Set(TextStyle style)
    {
        _span.Style = style;
        return this;
    }
}

public sealed class LineDescriptor
{
    private readonly Elements.LineHorizontal _line;
    internal LineDescriptor(Elements.LineHorizontal line) => _line = line;

    public LineDescriptor LineColor(string color)
    {
        _line.Color = SKColor.Parse(color);
        return this;
    }
}

/// <summary>
/// FitArea below has an empty body and changes nothing on the ImageBox. In QuestPDF it switches the
/// image from its default fit-width scaling to fit-area scaling.
/// </summary>
public sealed class ImageDescriptor
{
    internal ImageDescriptor() { }

    /// <summary>Scales the image to fit its area, aspect kept: the only scaling this stand-in has.</summary>
    public void FitArea() { }
}

public static class ContainerExtensions
{
    private static T Set<T>(IContainer container, T element) where T : Element
    {
        ((Container)container).Child = element;
        return element;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        Set(container, descriptor.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor();
        handler(descriptor);
        Set(container, descriptor.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        Set(container, descriptor.Table);
    }

    public static TextSpanDescriptor Text(this IContainer container, string text)
    {
        var descriptor = new TextDescriptor();
        Set(container, descriptor.Block);
        return descriptor.Span(text);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Set(container, descriptor.Block);
    }

    public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
    public static IContainer PaddingTop(this IContainer container, float value) => Pad(container, 0, value, 0, 0);
    public static IContainer PaddingVertical(this IContainer container, float value) => Pad(container, 0, value, 0, value);
    public static IContainer PaddingHorizontal(this IContainer container, float value) => Pad(container, value, 0, value, 0);

    private static IContainer Pad(IContainer container, float left, float top, float right, float bottom) =>
        Set(container, new Padding { Value = new SKRect(left, top, right, bottom) });

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness) =>
        new(Set(container, new Elements.LineHorizontal { Thickness = thickness }));

    public static IContainer Height(this IContainer container, float value) => Set(container, new FixedHeight { Value = value });

    public static ImageDescriptor Image(this IContainer container, string filePath)
    {
        Set(container, new ImageBox { Image = SKImage.FromEncodedData(filePath) ?? throw new ArgumentException("Cannot decode image: " + filePath) });
        return new ImageDescriptor();
    }

    /// <summary>
    /// BorderColor, below, casts its container to Border. In this stub it works only on the
    /// container that Border returns and throws InvalidCastException on any other. QuestPDF adds a
    /// border element to whatever container it is given.
    /// </summary>
    public static IContainer Border(this IContainer container, float thickness) => Set(container, new Border { Thickness = thickness });

    /// <summary>Colours the border this container belongs to.</summary>
    public static IContainer BorderColor(this IContainer container, string color)
    {
        ((Border)container).Color = SKColor.Parse(color);
        return container;
    }

    public static IContainer Background(this IContainer container, string color) => Set(container, new Background { Color = SKColor.Parse(color) });
    public static IContainer AlignRight(this IContainer container) => Set(container, new AlignRight());
}
