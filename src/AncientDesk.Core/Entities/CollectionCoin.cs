/*
 * Represents one physical coin the user owns, with its own measurements, purchase and estimate
 * data, tray placement and notes. It may link to a catalogue CoinType. Per its own comment, the
 * nullable override fields replace that type's values when they are set. Provenance events,
 * valuations and images hang off it as child lists that start empty.
 */
using System;
using System.Collections.Generic;

namespace AncientDesk.Core.Entities;

public class CollectionCoin
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Nullable, so a coin can be recorded without any catalogue type.
    /// </summary>
    public Guid? CoinTypeId { get; set; }

    public CoinType? CoinType { get; set; }

    public string InventoryNumber { get; set; } = string.Empty;

    public CoinStatus Status { get; set; }

    public decimal? WeightGrams { get; set; }

    public decimal? DiameterMm { get; set; }

    public int? AxisHours { get; set; }

    public string? Grade { get; set; }

    public string? Surface { get; set; }

    public string? Patina { get; set; }

    public decimal? PurchasePrice { get; set; }

    public string? PurchaseCurrency { get; set; }

    public DateTime? PurchaseDate { get; set; }

    public decimal? EstimatedValue { get; set; }

    public string? EstimatedCurrency { get; set; }

    public DateTime? EstimatedAt { get; set; }

    public string? Seller { get; set; }

    public string? AuctionHouse { get; set; }

    public string? AuctionName { get; set; }

    public string? LotNumber { get; set; }

    /// <summary>
    /// Placement is the pair TrayId and TrayPosition. Nothing here checks the position against the
    /// tray's rows and columns.
    /// </summary>
    public Guid? TrayId { get; set; }

    public Tray? Tray { get; set; }

    public int? TrayPosition { get; set; }

    public bool IsFavorite { get; set; }

    public bool IsForSale { get; set; }

    public string? Notes { get; set; }

    /// <summary>Override fields — null means use CoinType value.</summary>
    public string? Authority { get; set; }

    public string? Denomination { get; set; }

    public string? Material { get; set; }

    public string? DateText { get; set; }

    public string? Description { get; set; }

    public string? ObverseLegend { get; set; }
    public string? ReverseLegend { get; set; }
    public string? PresumedMetal { get; set; }
    public string? ReadableLegend { get; set; }

    /// <summary>
    /// Both timestamps are set in UTC at construction, and this class never refreshes UpdatedAt
    /// itself.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

    public List<ImageAsset> Images { get; set; } = new();

    public List<ProvenanceEvent> ProvenanceEvents { get; set; } = new();

    public List<ValuationEntry> Valuations { get; set; } = new();
}
