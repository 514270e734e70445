// Stand-in for QuestPDF's settings and infrastructure types (QuestPDF is not served here): only what
// AncientDesk.Pdf's CoinPdfGenerator calls.
namespace QuestPDF
{
    using QuestPDF.Infrastructure;

    public static class Settings
    {
        /// <summary>Recorded only: this stand-in has no licence terms of its own.</summary>
        public static LicenseType License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Professional }

    /// <summary>A slot in the layout that takes one element.</summary>
    public interface IContainer { }

    /// <summary>Text style; unset values fall back to the page's default style, then to 12 pt black.</summary>
    public sealed record TextStyle
    {
        internal static readonly TextStyle Default = new() { Size = 12, Color = "#000000", IsBold = false, IsItalic = false, Spacing = 0 };

        internal float? Size { get; init; }
        internal string? Color { get; init; }
        internal bool? IsBold { get; init; }
        internal bool? IsItalic { get; init; }
        /// <summary>Extra space after each character, in ems.</summary>
        internal float? Spacing { get; init; }

        public TextStyle FontSize(float value) => this with { Size = value };
        public TextStyle FontColor(string color) => this with { Color = color };

        /// <summary>This style with its unset values taken from <paramref name="parent"/>.</summary>
        internal TextStyle Over(TextStyle parent) => new()
        {
            Size = Size ?? parent.Size, Color = Color ?? parent.Color, IsBold = IsBold ?? parent.IsBold,
            IsItalic = IsItalic ?? parent.IsItalic, Spacing = Spacing ?? parent.Spacing,
        };
    }
}
