/*
 * Records one stored coin image with its source, licence and attribution flags, local and
 * thumbnail paths, hash and UTC retrieval time. It can point at a catalogue type or a collection
 * coin through two nullable keys. The class itself does not require either key to be set.
 */
using System;

namespace AncientDesk.Core.Entities;

public class ImageAsset
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public Guid? CoinTypeId { get; set; }

    public CoinType? CoinType { get; set; }

    public Guid? CollectionCoinId { get; set; }

    public CollectionCoin? CollectionCoin { get; set; }

    public ImageSide Side { get; set; }

    public string LocalPath { get; set; } = string.Empty;

    public string? Source { get; set; }

    public string? SourceUrl { get; set; }

    public string? Creator { get; set; }

    public string? CreditLine { get; set; }

    public string? LicenseName { get; set; }

    public string? LicenseUrl { get; set; }

    public bool CommercialUseAllowed { get; set; }

    public bool RequiresAttribution { get; set; }

    public string? ThumbnailPath { get; set; }

    public string? Sha256 { get; set; }

    public DateTime RetrievedAt { get; set; } = DateTime.UtcNow;

    /// <summary>True for user-imported photos; false for catalogue images.</summary>
    public bool IsUserOwned { get; set; }
}
