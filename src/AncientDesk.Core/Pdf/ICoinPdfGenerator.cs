/*
 * Writes PDF documents to a target path, either for a single collection coin, for a catalogue coin
 * type, or as a report over a list of coins.
 */
using AncientDesk.Core.Entities;

namespace AncientDesk.Core.Pdf;

public interface ICoinPdfGenerator
{
    Task GenerateCollectionCoinAsync(CollectionCoin coin, string targetPath, CancellationToken ct = default);
    Task GenerateCoinTypeAsync(CoinType type, string targetPath, CancellationToken ct = default);
    Task GenerateCollectionReportAsync(IReadOnlyList<CollectionCoin> coins, string targetPath, CancellationToken ct = default);
}
