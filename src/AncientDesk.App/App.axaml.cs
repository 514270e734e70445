using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core.Update;
using AncientDesk.App.Bootstrap;
using AncientDesk.App.Services;
using System;
using System.Threading.Tasks;
using DeskSuite.Localization;

namespace AncientDesk.App;

public class App : Application
{
    public static IServiceProvider? Services { get; private set; }

    public override void Initialize()
    {
        Localizer.Current.LoadEmbedded(typeof(App).Assembly);
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Built only under the desktop lifetime, and the later Services! uses rely on that.
            Services = ServiceConfiguration.Build();
            var appPaths = Services.GetRequiredService<Infrastructure.AppPaths>();
            GlobalExceptionHandler.Install(appPaths, Services.GetRequiredService<NotificationService>());

            var language = Services.GetRequiredService<LanguageService>();
            language.ApplyFirstRunDetection();
            // The lambda reads IsEnglish on every call, so a later language switch is picked up
            // without resetting this.
            Core.Entities.CoinType.IsEnglishProvider = () => language.IsEnglish;

            // No window yet — startup errors must not trigger shutdown before one exists.
            desktop.ShutdownMode = Avalonia.Controls.ShutdownMode.OnExplicitShutdown;

            var licenseGate = Services.GetRequiredService<LicenseGate>();

            // Defer startup past this callback so failures can be caught and reported.
            Dispatcher.UIThread.Post(async () =>
            {
                try
                {
                    await StartAsync(desktop, licenseGate);
                }
                catch (Exception ex)
                {
                    // Startup failures must be recorded and surfaced rather than crashing with no trace.
                    var logPath = GlobalExceptionHandler.LogFatal(ex, "Startup");
                    // A failure after the main window is shown, such as in the base download, is
                    // only logged and the app keeps running.
                    if (desktop.MainWindow is { IsVisible: true })
                    {
                        return; // window already shown
                    }

                    // The error window is awaited until it closes, and explicit shutdown mode
                    // keeps the app alive until then.
                    await ShowStartupErrorAsync(ex, logPath);
                    desktop.Shutdown(1);
                }
            });
        }

        base.OnFrameworkInitializationCompleted();
    }

    private static async Task StartAsync(IClassicDesktopStyleApplicationLifetime desktop, LicenseGate licenseGate)
    {
        // License check gates the whole app.
        if (!await licenseGate.EnsureUnlockedAsync(null))
        {
            // Shutdown mode is still explicit at this point, so a refused licence has to end the
            // app itself.
            desktop.Shutdown(0);
            return;
        }

        var main = new MainWindow { DataContext = Services!.GetRequiredService<MainWindowViewModel>() };
        Services.GetRequiredService<DialogService>().SetOwner(main);
        desktop.MainWindow = main;
        // This is switched only after MainWindow is assigned, so closing that window now ends the
        // app.
        desktop.ShutdownMode = Avalonia.Controls.ShutdownMode.OnMainWindowClose;
        main.Show();
        licenseGate.StartMonitoring(main, () => desktop.Shutdown(0));

        var upd = Services.GetRequiredService<IBaseUpdateService>();
        var info = await upd.CheckAsync();
        // As for the app update below, no window is shown once the user has closed the main one.
        if (info is not null && main.IsVisible)
        {
            var downloadWnd = new BaseDownloadWindow { DataContext = new BaseDownloadViewModel(upd, info) };
            await downloadWnd.ShowDialog(main);
        }

        // App self-update runs after the base download window has closed, so it never
        // stacks on top of it. Runs regardless of whether the base was already on disk.
        await CheckForAppUpdateAsync(main);
    }

    private static async Task CheckForAppUpdateAsync(Window owner)
    {
        try
        {
            var updateService = Services!.GetRequiredService<IUpdateService>();
            var result = await updateService.CheckForUpdateAsync();
            // The user may have closed the main window while the check ran, and then no prompt is
            // shown.
            if (owner.IsVisible && result is not null && result.IsUpdateAvailable)
            {
                var manifest = result.Manifest;
                if (manifest is not null)
                {
                    await Services.GetRequiredService<AppUpdatePrompt>().ShowAsync(manifest);
                }
            }
        }
        catch
        {
            // Silent skip on any failure — never block app launch over an update check.
        }
    }

    private static async Task ShowStartupErrorAsync(Exception ex, string? logPath)
    {
        var tcs = new TaskCompletionSource();
        // Example: the StartupFailed text, a blank line and the innermost exception message,
        // followed by the log line only when a log path exists.
        var message = L.T("StartupFailed") + "\n\n" + ex.GetBaseException().Message +
                      (logPath is null ? "" : "\n\n" + L.F("StartupFailedLog", logPath));
        var w = new Window
        {
            Title = L.T("WindowTitle"),
            Width = 520,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Content = new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap, Margin = new Avalonia.Thickness(24) }
        };
        // The task completes only when the user closes this window.
        w.Closed += (_, _) => tcs.TrySetResult();
        w.Show();
        await tcs.Task;
    }
}
