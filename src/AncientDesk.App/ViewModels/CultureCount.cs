namespace AncientDesk.App.ViewModels;

/// <summary>Une culture du catalogue et son effectif.</summary>
public record CultureCount(string Label, int Count);
