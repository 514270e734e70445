// Stand-in for QuestPDF's page sizes (QuestPDF is not served here): only A4, which CoinPdfGenerator uses.
namespace QuestPDF.Helpers;

/// <summary>A page size in points (1/72 inch).</summary>
public sealed record PageSize(float Width, float Height);

public static class PageSizes
{
    public static PageSize A4 { get; } = new(595.28f, 841.89f);
}
