namespace AncientDesk.Core.Vision;

/// <summary>What a cloud vision model read from the photos; Success is false with Error on a failure.</summary>
public sealed class VisionResult
{
    public bool Success { get; init; }
    public string? Error { get; init; }
    public string? Authority { get; init; }
    public string? Denomination { get; init; }
    public string? Mint { get; init; }
    public string? Material { get; init; }
    public string? DateText { get; init; }
    public string? ObverseLegend { get; init; }
    public string? ReverseLegend { get; init; }
    public string? Confidence { get; init; }
    public string? Description { get; init; }

    public static VisionResult Fail(string error) => new() { Success = false, Error = error };
}
