namespace AncientDesk.Core.Dashboard;

/// <summary>A distinct value of a collection column with the number of coins sharing it.</summary>
public record LabeledCount(string Label, int Count);
