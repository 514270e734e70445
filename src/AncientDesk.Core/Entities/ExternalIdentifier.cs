/*
 * Links a catalogue coin type to an identifier value under a named scheme; each row belongs to
 * exactly one type.
 */
using System;

namespace AncientDesk.Core.Entities;

public class ExternalIdentifier
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid CoinTypeId { get; set; }

    public CoinType CoinType { get; set; } = null!;

    public string Scheme { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
