/*
 * Holds one event in a collection coin's ownership history, with optional seller, auction house,
 * collection, lot, date, price and document path.
 */
using System;

namespace AncientDesk.Core.Entities;

public class ProvenanceEvent
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid CollectionCoinId { get; set; }

    public CollectionCoin CollectionCoin { get; set; } = null!;

    public ProvenanceEventType EventType { get; set; }

    public string? Seller { get; set; }

    public string? AuctionHouse { get; set; }

    public string? Collection { get; set; }

    public string? LotNumber { get; set; }

    public DateTime? Date { get; set; }

    public string? Url { get; set; }

    public decimal? Price { get; set; }

    public string? Currency { get; set; }

    public string? DocumentPath { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// Order gives the event's place in the sequence. It is a plain integer, and nothing here keeps
    /// the values unique.
    /// </summary>
    public int Order { get; set; }
}
