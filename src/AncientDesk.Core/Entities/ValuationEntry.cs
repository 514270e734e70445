using System;

namespace AncientDesk.Core.Entities;

/// <summary>
/// One recorded value for a collection coin from a given source.
/// </summary>
public class ValuationEntry
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid CollectionCoinId { get; set; }

    public CollectionCoin CollectionCoin { get; set; } = null!;

    /// <summary>
    /// The amount is always present; only the currency has a default.
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// Defaults to EUR when the source gives no currency.
    /// </summary>
    public string Currency { get; set; } = "EUR";

    /// <summary>Where the figure came from.</summary>
    public string Source { get; set; } = string.Empty;

    public string? SourceUrl { get; set; }

    /// <summary>
    /// Defaults to the UTC time of creation unless the actual valuation date is set.
    /// </summary>
    public DateTime ValuationDate { get; set; } = DateTime.UtcNow;

    /// <summary>Grade at the time of valuation.</summary>
    public string? GradeAtValuation { get; set; }

    public string? Notes { get; set; }
}
