namespace AncientDesk.Core.Export;

/// <summary>
/// CSV output of the collection.
/// </summary>
public interface IExportService
{
    /// <summary>
    /// Writes the collection to a CSV file at <paramref name="targetPath"/>.
    /// </summary>
    Task ExportCollectionCsvAsync(string targetPath, CancellationToken ct = default);
}
