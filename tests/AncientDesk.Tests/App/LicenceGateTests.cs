/*
 * Runs the licence gate as start-up does, against a stub server started in a fresh data root. A
 * class handler on WindowOpenedEvent captures the window the gate opens. The test checks that
 * every visible text of that window is translated, and that a refused activation leaves the engine
 * locked, writes no license.json and keeps the gate pending. Quit then closes the window and
 * completes the gate with false.
 */
using AncientDesk.App.Bootstrap;
using AncientDesk.App.Services;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core.Licensing;
using AncientDesk.Tests.Support;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.App;

/// <summary>The gate as start-up runs it: no licence, and a licence server (the stub) that refuses.</summary>
public class LicenceGateTests
{
    [AvaloniaFact]
    public async Task The_licence_window_is_translated_and_a_refused_activation_keeps_the_gate_shut()
    {
        var dataRoot = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(dataRoot);
        var services = ServiceConfiguration.Build();
        var engine = services.GetRequiredService<ILicenseEngine>();
        Window? opened = null;
        // Disposing the handler at the end keeps windows opened by later tests from being
        // captured.
        using var watch = Window.WindowOpenedEvent.AddClassHandler(typeof(Window), (s, _) => opened = (Window)s!);

        // The gate is not awaited here: its task completes only when the window closes, and
        // RunJobs lets it open the window first.
        var gate = services.GetRequiredService<LicenseGate>().EnsureUnlockedAsync(null);
        Dispatcher.UIThread.RunJobs();
        var window = Assert.IsType<LicenseWelcomeWindow>(opened);

        // Every text the window shows is a translation, none is a bare key.
        var keys = ScreenHost.Locale("fr").Keys.ToHashSet();
        // This gathers TextBlock texts, string contents of content controls, TextBox watermarks
        // and the window title, and drops null and empty ones.
        var texts = window.GetLogicalDescendants()
            .Select(c => c switch { TextBlock t => t.Text, ContentControl { Content: string s } => s, TextBox b => b.Watermark, _ => null })
            .Append(window.Title).OfType<string>().Where(t => t.Length > 0).ToList();
        // A text equal to a French locale key would mean a binding showed the key instead of its
        // translation.
        Assert.DoesNotContain(texts, keys.Contains);
        Assert.Contains(ScreenHost.L("fr", "LicActivateHeader"), texts);
        Assert.Contains(ScreenHost.L("fr", "LicQuit"), texts);

        var vm = Assert.IsType<LicenseWelcomeViewModel>(window.DataContext);
        vm.Email = "collector@example.org";
        vm.LicenseKey = "ABCD-EFGH-IJKL-MNOP";
        await vm.ActivateCommand.ExecuteAsync(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(ScreenHost.L("fr", "LicErrInvalidLicense"), vm.Status);
        Assert.True(vm.StatusFailed);
        Assert.False(engine.State.IsUnlocked);
        Assert.False(File.Exists(Path.Combine(dataRoot, "license.json")));
        // A refusal leaves the gate pending, so the user can try again in the same window.
        Assert.False(gate.IsCompleted);
        Assert.True(window.IsVisible);

        // Quit closes the window and the gate answers "locked", on which start-up ends the program.
        vm.QuitCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // Quitting completes the gate with false.
        Assert.False(await gate);
        Assert.False(window.IsVisible);
    }
}
