namespace AncientDesk.Core.Dashboard;

/// <summary>
/// One slice of the period donut chart — the catalogue's typology (Augustan / Imperial /
/// Republic / etc.) with its number of types and share of the total.
/// </summary>
public record PeriodSlice(string Label, int Count, double Percent, string ColorHex);
