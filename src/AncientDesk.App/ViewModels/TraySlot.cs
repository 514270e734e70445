namespace AncientDesk.App.ViewModels;

/// <summary>One cell of the loaded tray board: a coin, an empty pocket, or a
/// placeholder coin without a photo, which shows its name.</summary>
public class TraySlot(int position, Guid? coinId, string? imagePath, string? backImagePath, string label, bool isEmpty)
{
    /// <summary>
    /// Position is the cell index on the board; empty pockets still take one.
    /// </summary>
    public int Position { get; } = position;
    public Guid? CoinId { get; } = coinId;

    public string? ImagePath { get; } = imagePath;
    public string? BackImagePath { get; } = backImagePath;

    public string Label { get; } = label;

    public bool IsEmpty { get; } = isEmpty;
    /// <summary>
    /// Whitespace-only paths count as no image, so a blank DB value never renders as a broken
    /// photo.
    /// </summary>
    public bool HasImage => !string.IsNullOrWhiteSpace(ImagePath);
    public bool HasBack => !string.IsNullOrWhiteSpace(BackImagePath);

    /// <summary>No photo on either side: the slot shows its name instead of the bare pocket.</summary>
    public bool ShowPlaceholder => !IsEmpty && !HasImage && !HasBack;
}
