/*
 * Logs exceptions raised on the UI dispatcher or by unobserved tasks to the crash log and shows a
 * notification, so they do not end the process; AppDomain-level exceptions are only logged.
 * Install must run first, because Log writes nothing while the paths are unset.
 */
using System;
using Avalonia.Threading;
using System.IO;
using System.Threading.Tasks;
using AncientDesk.Infrastructure;
using AncientDesk.App.Services;

namespace AncientDesk.App.Bootstrap;

// Last line of defense: without this, an UnhandledException anywhere (typically from an Avalonia render pass)
// tears the whole process down and the user just sees the window disappear.
public static class GlobalExceptionHandler
{
    private static AppPaths? _paths;
    private static NotificationService? _notifications;

    public static void Install(AppPaths paths, NotificationService notifications)
    {
        _paths = paths;
        _notifications = notifications;

        Dispatcher.UIThread.UnhandledException += (_, e) =>
        {
            Handle(e.Exception, "UI");
            // Marking it handled stops the dispatcher from rethrowing it.
            e.Handled = true;
        };
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            Handle(e.Exception, "Task");
            e.SetObserved();
        };
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception ex) Log(ex, "AppDomain");
        };
    }

    private static void Handle(Exception ex, string origin)
    {
        Log(ex, origin);
        // Task exceptions arrive wrapped in an AggregateException, so the message comes from its
        // inner exception.
        var msg = L.T("CrashAvoided") + " " + Flatten(ex).Message;
        // A failing notification is swallowed so the handler itself cannot throw.
        try { _notifications?.Notify(msg); } catch { }
    }

    public static string? LogFatal(Exception ex, string origin)
    {
        Log(ex, origin);
        // Null when Install has not run.
        return _paths?.CrashLogFile;
    }

    private static void Log(Exception ex, string origin)
    {
        if (_paths == null) return;
        try
        {
            var line = $"[{DateTime.Now:O}] ({origin}) {ex}\n\n";
            File.AppendAllText(_paths.CrashLogFile, line);
        }
        catch { }
    }

    private static Exception Flatten(Exception ex)
    {
        if (ex is AggregateException agg && agg.InnerException != null) return agg.InnerException;
        return ex;
    }
}
