namespace AncientDesk.App.ViewModels;

/// <summary>A card of the type sheet's strip of related types.</summary>
public record RelatedCoinItem(Guid Id, string? ImagePath, string Title, string Subtitle);
