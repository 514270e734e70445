/*
 * Ranks catalog coin types by how closely their images resemble one or two query images, comparing
 * 64-bit hashes by the number of differing bits. Match gives each entry its best score across all
 * its images. MatchTwoSided scores obverse and reverse separately and averages whichever sides
 * could be scored. Relative image paths are resolved against the images folder. Both methods
 * return at most topN results, best first, and return an empty list when no query hash can be
 * computed.
 */
using AncientDesk.Core.Recognition;

namespace AncientDesk.Infrastructure;

/// <summary>
/// Bild-Vergleich per 64-Bit-Bild-Hash; die Ähnlichkeit ergibt sich aus dem Hamming-Abstand.
/// </summary>
public partial class CoinRecognitionService : ICoinRecognitionService
{
    private readonly AppPaths _paths;
    public CoinRecognitionService(AppPaths paths) => _paths = paths;

    public IReadOnlyList<CoinMatch> Match(string queryImagePath, IEnumerable<CoinImageEntry> catalogue, int topN = 5)
    {
        var queryHash = ComputeHash(queryImagePath);
        if (queryHash is null) return Array.Empty<CoinMatch>();

        var matches = new List<CoinMatch>();
        foreach (var entry in catalogue)
        {
            double best = 0;
            foreach (var rel in entry.ImagePaths)
            {
                var hash = ComputeHash(Resolve(rel));
                if (hash is null) continue;
                // Similarity is 1 minus the number of differing bits divided by 64; for example,
                // 16 differing bits give 1 - 16/64 = 0.75, and identical hashes give 1.0.
                var similarity = 1.0 - HammingDistance(queryHash.Value, hash.Value) / 64.0;
                if (similarity > best) best = similarity;
            }
            // An entry whose best score stays at 0, because all 64 bits differ or none of its
            // images produced a hash, is left out.
            if (best > 0) matches.Add(new CoinMatch(entry.CoinTypeId, best));
        }
        return matches.OrderByDescending(r => r.Similarity).Take(topN).ToList();
    }

    public IReadOnlyList<CoinMatch> MatchTwoSided(string? obverseImagePath, string? reverseImagePath,
        IEnumerable<CoinSidedEntry> catalogue, int topN = 5)
    {
        var qObv = string.IsNullOrWhiteSpace(obverseImagePath) ? null : ComputeHash(obverseImagePath);
        var qRev = string.IsNullOrWhiteSpace(reverseImagePath) ? null : ComputeHash(reverseImagePath);
        if (qObv is null && qRev is null) return Array.Empty<CoinMatch>();

        var matches = new List<CoinMatch>();
        foreach (var entry in catalogue)
        {
            double sum = 0; int parts = 0;
            if (qObv is { } o)
            {
                // Normalfall: eigene Vorderseite gegen Vorderseite; falls kein Bild vorhanden,
                // fällt die eigene Vorderseite auf die Rückseite des Katalogs zurück.
                var v = BestSimilarity(o, entry.ObversePaths);
                if (v < 0) v = BestSimilarity(o, entry.ReversePaths);
                if (v >= 0) { sum += v; parts++; }
            }
            if (qRev is { } r)
            {
                var v = BestSimilarity(r, entry.ReversePaths);
                if (v < 0) v = BestSimilarity(r, entry.ObversePaths);
                if (v >= 0) { sum += v; parts++; }
            }
            // Only the scored sides are averaged; for example, obverse 0.9 and reverse 0.7 give
            // 0.8. Unlike Match, an entry with a score of 0 is still kept here.
            if (parts > 0) matches.Add(new CoinMatch(entry.CoinTypeId, sum / parts));
        }
        return matches.OrderByDescending(r => r.Similarity).Take(topN).ToList();
    }

    /// <summary>Bestes Hash-Ähnlichkeitsmaß eines Query-Hashs gegen eine Bild-Liste; -1 wenn keines gültig ist.</summary>
    private double BestSimilarity(ulong q, IReadOnlyList<string> paths)
    {
        // Starts at -1 instead of 0 so callers can tell "no usable image" apart from a real
        // similarity of 0.
        double best = -1;
        foreach (var rel in paths)
        {
            var hash = ComputeHash(Resolve(rel));
            if (hash is null) continue;
            var similarity = 1.0 - HammingDistance(q, hash.Value) / 64.0;
            if (similarity > best) best = similarity;
        }
        return best;
    }

    private string Resolve(string path) => Path.IsPathRooted(path) ? path : Path.Combine(_paths.ImagesDir, path);

    /// <summary>
    /// XOR leaves a 1 bit wherever the two hashes differ, and PopCount counts those bits, giving a
    /// value from 0 to 64.
    /// </summary>
    private static int HammingDistance(ulong a, ulong b) => System.Numerics.BitOperations.PopCount(a ^ b);
}
