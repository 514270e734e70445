/*
 * Six licensing capabilities, numbered zero to five by declaration order.
 */
namespace AncientDesk.Core.Licensing;

public enum Feature
{
    FullCatalogue,
    UnlimitedCollection,
    BaseDownload,
    MarketPriceEngine,
    AdvancedAiId,
    AdvancedExport,
}
