namespace AncientDesk.Core.Recognition;

/// <summary>A catalogue type and its similarity to the query photo (0..1).</summary>
public sealed record CoinMatch(Guid CoinTypeId, double Similarity);

/// <summary>A catalogue type with all its image paths, for one-sided matching.</summary>
public sealed record CoinImageEntry(Guid CoinTypeId, IReadOnlyList<string> ImagePaths);

/// <summary>A catalogue type with its obverse and reverse image paths, for two-sided matching.</summary>
public sealed record CoinSidedEntry(Guid CoinTypeId, IReadOnlyList<string> ObversePaths, IReadOnlyList<string> ReversePaths);
