/*
 * Collects the counts and anomaly pairs for one import source, then renders them as a plain-text
 * summary or an anomalies CSV. The counters are plain settable properties that the caller fills
 * in.
 */
namespace AncientDesk.Import;

/// <summary>Per-dataset outcome of an import run.</summary>
public class ImportReport
{
    public string Source { get; set; } = "";
    public int RecordsRead { get; set; }
    public int RecordsImported { get; set; }
    public int RecordsRejected { get; set; }
    public int Duplicates { get; set; }
    public int MissingDenomination { get; set; }
    public int MissingMint { get; set; }
    public int MissingDates { get; set; }
    public int MissingAuthority { get; set; }
    /// <summary>
    /// Keeps pairs in the order they were added and accepts repeated ids.
    /// </summary>
    public List<(string id, string reason)> Anomalies { get; } = new();

    public void AddAnomaly(string id, string reason) => Anomalies.Add((id, reason));

    public string ToSummary()
    {
        var sb = new System.Text.StringBuilder();
        // The source goes on its own line as a heading, followed by a blank line.
        sb.AppendLine($"{Source}");
        sb.AppendLine();
        sb.AppendLine($"Records read          {RecordsRead}");
        sb.AppendLine($"Records imported      {RecordsImported}");
        sb.AppendLine($"Records rejected      {RecordsRejected}");
        sb.AppendLine($"Duplicates            {Duplicates}");
        // Authority is printed before denomination, unlike the property order.
        sb.AppendLine($"Missing authority     {MissingAuthority}");
        sb.AppendLine($"Missing denomination  {MissingDenomination}");
        sb.AppendLine($"Missing mint          {MissingMint}");
        sb.AppendLine($"Missing dates         {MissingDates}");
        return sb.ToString();
    }

    public string ToAnomaliesCsv()
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("id,reason");
        foreach (var (id, reason) in Anomalies)
            sb.AppendLine($"\"{id.Replace("\"", "\"\"")}\",\"{reason.Replace("\"", "\"\"")}\"");
        return sb.ToString();
    }
}
