/*
 * Starts the Avalonia desktop app by configuring App with platform detection, the Inter font and
 * trace logging, then running it under the classic desktop lifetime.
 */
using Avalonia;
using System;

namespace AncientDesk.App;

sealed class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
