namespace AncientDesk.Core.Recognition;

/// <summary>
/// Ranks catalogue entries by image similarity and returns at most topN matches.
/// </summary>
public interface ICoinRecognitionService
{
    /// <summary>One-sided match of a single query image against the catalogue.</summary>
    IReadOnlyList<CoinMatch> Match(
        string queryImagePath,
        IEnumerable<CoinImageEntry> catalogue,
        int topN = 5);

    /// <summary>
    /// Two-sided match of an obverse and a reverse image against the catalogue.
    /// </summary>
    IReadOnlyList<CoinMatch> MatchTwoSided(
        string? obverseImagePath,
        string? reverseImagePath,
        IEnumerable<CoinSidedEntry> catalogue,
        int topN = 5);
}
