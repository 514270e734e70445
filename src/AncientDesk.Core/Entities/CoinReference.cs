/*
 * Links a catalogue coin type to one reference in a named catalogue, with an optional URL to the
 * entry.
 */
using System;

namespace AncientDesk.Core.Entities;

public class CoinReference
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CoinTypeId { get; set; }
    public CoinType CoinType { get; set; } = null!;
    public string Catalogue { get; set; } = string.Empty;
    public string Reference { get; set; } = string.Empty;
    public string? Url { get; set; }
}
