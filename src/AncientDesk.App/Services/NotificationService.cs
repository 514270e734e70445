using Avalonia.Threading;

namespace AncientDesk.App.Services;

/// <summary>Short messages for the main window's bottom notice. Callable from any thread (the global
/// exception handler notifies from the finalizer thread); listeners are called on the UI thread.</summary>
public sealed class NotificationService
{
    public event Action<string>? Notified;

    public void Notify(string message)
    {
        if (Dispatcher.UIThread.CheckAccess()) Notified?.Invoke(message);
        else Dispatcher.UIThread.Post(() => Notified?.Invoke(message));
    }
}
