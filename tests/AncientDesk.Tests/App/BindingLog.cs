/*
 * Installs itself as Avalonia's global log sink when constructed and puts the previous sink back
 * on Dispose. In between it keeps only warnings and errors from the binding area, as formatted
 * strings that tests expect to find empty.
 */
using Avalonia.Logging;

namespace AncientDesk.Tests.App;

/// <summary>Collects the binding errors Avalonia logs while it is installed as the log sink.</summary>
public sealed class BindingLog : ILogSink, IDisposable
{
    /// <summary>
    /// Initialised before the constructor body replaces Logger.Sink, so it holds the earlier sink
    /// for Dispose to restore.
    /// </summary>
    private readonly ILogSink? _previous = Logger.Sink;
    public List<string> Errors { get; } = new();

    public BindingLog() => Logger.Sink = this;

    public bool IsEnabled(LogEventLevel level, string area) => level >= LogEventLevel.Warning && area == LogArea.Binding;

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate) =>
        Log(level, area, source, messageTemplate, []);

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate, params object?[] propertyValues)
    {
        if (IsEnabled(level, area)) Errors.Add($"{source}: {messageTemplate} [{string.Join(", ", propertyValues)}]");
    }

    public void Dispose() => Logger.Sink = _previous;
}
