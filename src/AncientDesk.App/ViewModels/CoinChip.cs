/*
 * Immutable record with value equality, holding a coin id, a label and an image path.
 */
namespace AncientDesk.App.ViewModels;

public record CoinChip(Guid Id, string Label, string ImagePath);
