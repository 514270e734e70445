// Stand-in for QuestPDF's layout engine (QuestPDF is not served here): the elements CoinPdfGenerator
// builds, each with a measure/draw pair, and a split for those that flow onto the next page.
using System.Text.RegularExpressions;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements;

/// <summary>What a layout pass knows: the page's default text style, the page numbers, the canvas.</summary>
internal sealed class Ctx
{
    public TextStyle Style = TextStyle.Default;
    public int Page, Pages;
    public SKCanvas? Canvas;
}

internal abstract class Element
{
    public const float Eps = 0.01f;

    /// <summary>Height this element needs at the given width.</summary>
    public abstract float Measure(float width, Ctx ctx);

    public abstract void Draw(Ctx ctx, SKRect box);

    /// <summary>Width this element needs when it may take up to <paramref name="max"/>.</summary>
    public virtual float Width(float max, Ctx ctx) => max;

    /// <summary>
    /// Cuts the element into the part that fits in <paramref name="height"/> and the rest (null when
    /// nothing is left). Head is null when nothing fits; elements that cannot be cut return that.
    /// </summary>
    public virtual (Element? Head, Element? Tail) Split(float width, float height, Ctx ctx) => (null, this);
}

/// <summary>A slot holding one child; decorators derive from it and add insets or paint.</summary>
internal class Container : Element, IContainer
{
    public Element? Child;

    /// <summary>Left, top, right and bottom insets around the child.</summary>
    protected virtual SKRect Insets => SKRect.Empty;

    protected virtual void Paint(Ctx ctx, SKRect box) { }

    public override float Measure(float width, Ctx ctx)
    {
        var i = Insets;
        return (Child?.Measure(width - i.Left - i.Right, ctx) ?? 0) + i.Top + i.Bottom;
    }

    public override void Draw(Ctx ctx, SKRect box)
    {
        Paint(ctx, box);
        var i = Insets;
        Child?.Draw(ctx, new SKRect(box.Left + i.Left, box.Top + i.Top, box.Right - i.Right, box.Bottom - i.Bottom));
    }

    /// <summary>Both parts keep this decorator (padding, border, background repeat on each page).</summary>
    public override (Element? Head, Element? Tail) Split(float width, float height, Ctx ctx)
    {
        var i = Insets;
        var (head, tail) = Child!.Split(width - i.Left - i.Right, height - i.Top - i.Bottom, ctx);
        return (head == null ? null : With(head), tail == null ? null : With(tail));
    }

    private Container With(Element child)
    {
        var copy = (Container)MemberwiseClone();
        copy.Child = child;
        return copy;
    }
}

internal sealed class Padding : Container
{
    public SKRect Value;
    protected override SKRect Insets => Value;
}

internal sealed class Background : Container
{
    public SKColor Color;

    protected override void Paint(Ctx ctx, SKRect box)
    {
        using var paint = new SKPaint { Color = Color, Style = SKPaintStyle.Fill };
        ctx.Canvas!.DrawRect(box, paint);
    }
}

internal sealed class Border : Container
{
    public float Thickness;
    public SKColor Color = SKColors.Black;

    protected override void Paint(Ctx ctx, SKRect box)
    {
        using var paint = new SKPaint { Color = Color, Style = SKPaintStyle.Stroke, StrokeWidth = Thickness, IsAntialias = true };
        var h = Thickness / 2;
        ctx.Canvas!.DrawRect(new SKRect(box.Left + h, box.Top + h, box.Right - h, box.Bottom - h), paint);
    }
}

/// <summary>A fixed height, whatever the child needs.</summary>
internal sealed class FixedHeight : Container
{
    public float Value;
    public override float Measure(float width, Ctx ctx) => Value;
}

/// <summary>Draws the child at its own width against the right edge.</summary>
internal sealed class AlignRight : Container
{
    public override void Draw(Ctx ctx, SKRect box)
    {
        var w = Math.Min(box.Width, Child?.Width(box.Width, ctx) ?? 0);
        Child?.Draw(ctx, new SKRect(box.Right - w, box.Top, box.Right, box.Bottom));
    }
}

internal sealed class Column : Element
{
    public float Spacing;
    public List<Element> Items = new();

    public override float Measure(float width, Ctx ctx) =>
        Items.Sum(i => i.Measure(width, ctx)) + Spacing * Math.Max(0, Items.Count - 1);

    public override void Draw(Ctx ctx, SKRect box)
    {
        var y = box.Top;
        foreach (var item in Items)
        {
            var h = item.Measure(box.Width, ctx);
            item.Draw(ctx, new SKRect(box.Left, y, box.Right, y + h));
            y += h + Spacing;
        }
    }

    /// <summary>Whole items while they fit, then the part of the next one that fits.</summary>
    public override (Element? Head, Element? Tail) Split(float width, float height, Ctx ctx)
    {
        var y = 0f;
        for (var k = 0; k < Items.Count; k++)
        {
            var h = Items[k].Measure(width, ctx);
            if (y + h <= height + Eps) { y += h + Spacing; continue; }
            var (head, tail) = Items[k].Split(width, height - y, ctx);
            var first = Items.Take(k).ToList();
            if (head != null) first.Add(head);
            var rest = Items.Skip(k + 1).ToList();
            if (tail != null) rest.Insert(0, tail);
            return (first.Count == 0 ? null : new Column { Spacing = Spacing, Items = first },
                    rest.Count == 0 ? null : new Column { Spacing = Spacing, Items = rest });
        }
        return (this, null);
    }
}

/// <summary>Items side by side: constant widths first, the rest shared by relative weight. Never cut.</summary>
internal sealed class Row : Element
{
    public readonly List<(float? Constant, Element Item)> Items = new();

    private float[] Widths(float width)
    {
        var fixedSum = Items.Sum(i => i.Constant ?? 0);
        var relative = Items.Count(i => i.Constant == null);
        var share = Math.Max(0, width - fixedSum) / relative;
        return Items.Select(i => i.Constant ?? share).ToArray();
    }

    public override float Measure(float width, Ctx ctx)
    {
        var w = Widths(width);
        return Items.Select((i, k) => i.Item.Measure(w[k], ctx)).Max();
    }

    public override void Draw(Ctx ctx, SKRect box)
    {
        var w = Widths(box.Width);
        var x = box.Left;
        for (var k = 0; k < Items.Count; k++)
        {
            Items[k].Item.Draw(ctx, new SKRect(x, box.Top, x + w[k], box.Bottom));
            x += w[k];
        }
    }
}

/// <summary>Cells fill the rows left to right; the header rows are drawn again on every page.</summary>
internal sealed class Table : Element
{
    public List<(bool Constant, float Value)> Columns = new();
    public List<Element> Header = new(), Cells = new();

    private float[] Widths(float width)
    {
        var fixedSum = Columns.Where(c => c.Constant).Sum(c => c.Value);
        var weights = Columns.Where(c => !c.Constant).Sum(c => c.Value);
        var unit = Math.Max(0, width - fixedSum) / weights;
        return Columns.Select(c => c.Constant ? c.Value : c.Value * unit).ToArray();
    }

    private IEnumerable<List<Element>> Rows(List<Element> cells) => cells.Chunk(Columns.Count).Select(r => r.ToList());

    private static float RowHeight(List<Element> row, float[] w, Ctx ctx) =>
        row.Select((c, k) => c.Measure(w[k], ctx)).Max();

    public override float Measure(float width, Ctx ctx)
    {
        var w = Widths(width);
        return Rows(Header).Concat(Rows(Cells)).Sum(r => RowHeight(r, w, ctx));
    }

    public override void Draw(Ctx ctx, SKRect box)
    {
        var w = Widths(box.Width);
        var y = box.Top;
        foreach (var row in Rows(Header).Concat(Rows(Cells)))
        {
            var h = RowHeight(row, w, ctx);
            var x = box.Left;
            for (var k = 0; k < row.Count; k++)
            {
                row[k].Draw(ctx, new SKRect(x, y, x + w[k], y + h));
                x += w[k];
            }
            y += h;
        }
    }

    /// <summary>Whole body rows while they fit under the header; each part keeps the header.</summary>
    public override (Element? Head, Element? Tail) Split(float width, float height, Ctx ctx)
    {
        var w = Widths(width);
        var y = Rows(Header).Sum(r => RowHeight(r, w, ctx));
        var rows = Rows(Cells).ToList();
        var fit = 0;
        while (fit < rows.Count && y + RowHeight(rows[fit], w, ctx) <= height + Eps) y += RowHeight(rows[fit++], w, ctx);
        if (fit == 0) return (null, this);
        Table Part(IEnumerable<List<Element>> r) => new() { Columns = Columns, Header = Header, Cells = r.SelectMany(c => c).ToList() };
        return (Part(rows.Take(fit)), fit == rows.Count ? null : Part(rows.Skip(fit)));
    }
}

internal sealed class Span
{
    public string Text = "";
    public TextStyle Style = new();
    /// <summary>Set for page numbers, which are only known when the page is drawn.</summary>
    public Func<Ctx, string>? Dynamic;
}

/// <summary>Spans of styled text, word-wrapped to the width; cut between lines.</summary>
internal sealed class TextBlock : Element
{
    public readonly List<Span> Spans = new();

    /// <summary>Set on the parts of a cut block: lines already laid out.</summary>
    private List<List<(string Text, TextStyle Style)>>? _laid;

    private static readonly Dictionary<(bool, bool), SKTypeface> Faces = new();

    /// <summary>DejaVu Sans where the machine has it; else whatever the system gives as default.</summary>
    private static SKTypeface Face(bool bold, bool italic)
    {
        lock (Faces)
        {
            if (!Faces.TryGetValue((bold, italic), out var face))
                Faces[(bold, italic)] = face = SKTypeface.FromFamilyName("DejaVu Sans",
                    bold ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
                    italic ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright) ?? SKTypeface.Default;
            return face;
        }
    }

    private static SKPaint Paint(TextStyle s) => new()
    {
        Typeface = Face(s.IsBold == true, s.IsItalic == true), TextSize = s.Size ?? 12,
        Color = SKColor.Parse(s.Color ?? "#000000"), IsAntialias = true,
    };

    private static float TextWidth(string text, TextStyle s)
    {
        using var p = Paint(s);
        return p.MeasureText(text) + (s.Spacing ?? 0) * p.TextSize * text.Length;
    }

    /// <summary>Lines of runs (text and its full style); a run never mixes styles.</summary>
    private List<List<(string Text, TextStyle Style)>> Lines(float width, Ctx ctx)
    {
        if (_laid != null) return _laid;
        var lines = new List<List<(string Text, TextStyle Style)>> { new() };
        var x = 0f;
        void Add(string t, TextStyle s)
        {
            var line = lines[^1];
            if (line.Count > 0 && ReferenceEquals(line[^1].Style, s)) line[^1] = (line[^1].Text + t, s);
            else line.Add((t, s));
            x += TextWidth(t, s);
        }
        void Break() { lines.Add(new()); x = 0; }

        foreach (var span in Spans)
        {
            var style = span.Style.Over(ctx.Style);
            var paragraphs = (span.Dynamic?.Invoke(ctx) ?? span.Text).Replace("\r\n", "\n").Split('\n');
            for (var p = 0; p < paragraphs.Length; p++)
            {
                if (p > 0) Break();
                foreach (Match m in Regex.Matches(paragraphs[p], @"\S+\s*|\s+"))
                {
                    var word = m.Value;
                    if (x > 0 && x + TextWidth(word.TrimEnd(), style) > width)
                    {
                        Break();
                        if (string.IsNullOrWhiteSpace(word)) continue;
                    }
                    // A word longer than a whole line is cut where the line ends.
                    while (x == 0 && word.Length > 1 && TextWidth(word.TrimEnd(), style) > width)
                    {
                        var n = 1;
                        while (n < word.Length - 1 && TextWidth(word[..(n + 1)], style) <= width) n++;
                        Add(word[..n], style);
                        Break();
                        word = word[n..];
                    }
                    Add(word, style);
                }
            }
        }
        return lines;
    }

    /// <summary>Line height and baseline offset from the largest font on the line.</summary>
    private static (float Height, float Ascent) Metrics(List<(string Text, TextStyle Style)> line, Ctx ctx)
    {
        var styles = line.Count == 0 ? new List<TextStyle> { ctx.Style } : line.Select(r => r.Style).ToList();
        float height = 0, ascent = 0;
        foreach (var s in styles)
        {
            using var p = Paint(s);
            height = Math.Max(height, p.FontSpacing);
            ascent = Math.Max(ascent, -p.FontMetrics.Ascent);
        }
        return (height, ascent);
    }

    public override float Measure(float width, Ctx ctx) => Lines(width, ctx).Sum(l => Metrics(l, ctx).Height);

    /// <summary>The widest line, trailing spaces left out.</summary>
    public override float Width(float max, Ctx ctx) =>
        Lines(max, ctx).Max(l => l.Select((r, k) => TextWidth(k == l.Count - 1 ? r.Text.TrimEnd() : r.Text, r.Style)).Sum());

    public override (Element? Head, Element? Tail) Split(float width, float height, Ctx ctx)
    {
        var lines = Lines(width, ctx);
        var (fit, y) = (0, 0f);
        while (fit < lines.Count && y + Metrics(lines[fit], ctx).Height <= height + Eps) y += Metrics(lines[fit++], ctx).Height;
        return fit == 0 ? (null, this) : (new TextBlock { _laid = lines[..fit] }, new TextBlock { _laid = lines[fit..] });
    }

    public override void Draw(Ctx ctx, SKRect box)
    {
        var y = box.Top;
        foreach (var line in Lines(box.Width, ctx))
        {
            var (height, ascent) = Metrics(line, ctx);
            var x = box.Left;
            foreach (var (text, style) in line)
            {
                using var p = Paint(style);
                var extra = (style.Spacing ?? 0) * p.TextSize;
                if (extra == 0) ctx.Canvas!.DrawText(text, x, y + ascent, p);
                else
                    foreach (var ch in text)
                    {
                        ctx.Canvas!.DrawText(ch.ToString(), x, y + ascent, p);
                        x += p.MeasureText(ch.ToString()) + extra;
                    }
                if (extra == 0) x += p.MeasureText(text);
            }
            y += height;
        }
    }
}

/// <summary>An image scaled to fit its area, aspect kept, centred; alone it takes the full width.</summary>
internal sealed class ImageBox : Element
{
    public required SKImage Image;

    public override float Measure(float width, Ctx ctx) => width * Image.Height / Image.Width;

    public override void Draw(Ctx ctx, SKRect box)
    {
        var scale = Math.Min(box.Width / Image.Width, box.Height / Image.Height);
        float w = Image.Width * scale, h = Image.Height * scale;
        var dest = SKRect.Create(box.MidX - w / 2, box.MidY - h / 2, w, h);
        using var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };
        ctx.Canvas!.DrawImage(Image, dest, paint);
    }
}

internal sealed class LineHorizontal : Element
{
    public float Thickness;
    public SKColor Color = SKColors.Black;

    public override float Measure(float width, Ctx ctx) => Thickness;

    public override void Draw(Ctx ctx, SKRect box)
    {
        using var paint = new SKPaint { Color = Color, StrokeWidth = Thickness, Style = SKPaintStyle.Stroke };
        ctx.Canvas!.DrawLine(box.Left, box.Top + Thickness / 2, box.Right, box.Top + Thickness / 2, paint);
    }
}
