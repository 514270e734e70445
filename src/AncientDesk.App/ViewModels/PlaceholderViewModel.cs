/*
 * Holds the title and message for a destination view that has no real content yet; with no message
 * given, the translated coming-soon text is shown.
 */
using AncientDesk.App.Services;

namespace AncientDesk.App.ViewModels;

/// <summary>Vue de destination pas encore construite.</summary>
public class PlaceholderViewModel : ViewModelBase
{
    public string Title { get; }
    public string Message { get; }

    public PlaceholderViewModel(string title, string? message = null)
    {
        Title = title;
        Message = message ?? L.T("PlaceholderComingSoon");
    }
}
