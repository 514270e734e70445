/*
 * Shared enumerations; where an Unknown member exists it is zero, so an unset value reads as
 * Unknown.
 */
namespace AncientDesk.Core;

public enum CoinCulture
{
    Unknown = 0,
    RomanImperial,
    RomanRepublican,
    Gaulish,
    Greek,
    Byzantine,
    RomanProvincial
}

public enum CoinStatus
{
    /// <summary>
    /// Being zero, Owned is the status an unset field defaults to.
    /// </summary>
    Owned = 0,
    Wanted,
    Unidentified,
    ForSale,
    Sold
}

public enum ImageSide
{
    Unknown = 0,
    Obverse,
    Reverse,
    Edge,
    Other
}

public enum ProvenanceEventType
{
    Unknown = 0,
    PrivateCollection,
    Auction,
    Dealer,
    Gift,
    Inheritance,
    Find,
    Acquisition
}
