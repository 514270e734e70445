/*
 * Tests of the settings page and of the windows reached from it, each on a fresh data root with
 * the stub server started in it. They cover AI settings saved, read back by a new view model and
 * used by Identify, and a licence activation that the server refuses. They also cover an update
 * check that finds 99.0.0 but fails to install a random-byte installer, and a catalogue bundle
 * download. OpenSettings goes through the main window's command, so the real page and view are
 * used. Dispose clears PickedFile.Next.
 */
using System.Security.Cryptography;
using AncientDesk.App.Bootstrap;
using AncientDesk.App.Services;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Update;
using AncientDesk.Tests.Support;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static AncientDesk.Tests.App.ScreenHost;

namespace AncientDesk.Tests.App;

public class SettingsTests : IDisposable
{
    public void Dispose() => PickedFile.Next = null;

    private static SettingsViewModel OpenSettings(ScreenHost host)
    {
        host.Main.OpenSettingsCommand.Execute(null);
        Assert.IsType<SettingsView>(host.Page);
        return Assert.IsType<SettingsViewModel>(host.Main.CurrentPage);
    }

    [AvaloniaFact]
    public async Task AI_settings_saved_on_the_settings_page_are_read_back_and_Identify_refines_through_that_provider()
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        // The host is built on the root where the stub server was started, since ScreenHost takes
        // a prepared folder for it.
        var host = new ScreenHost(root);
        var services = host.Services;
        using var log = new BindingLog();
        var settings = OpenSettings(host);
        Assert.Equal(AncientDesk.Core.AppInfo.Version, settings.AppVersion);

        // No provider yet: Identify says to choose one first.
        var identify = services.GetRequiredService<IdentifyViewModel>();
        // The photo is set directly rather than through the import command, together with
        // HasObverse.
        identify.ObversePhotoPath = IdentifyTests.Photo(services, "cesar-denier-elephant-obv");
        identify.HasObverse = true;
        await identify.RefineWithAiCommand.ExecuteAsync(null);
        // With no provider chosen, Identify must report an error and show no result.
        Assert.Equal((true, L("fr", "IdAiConfigFirst"), false), (identify.HasAiError, identify.AiError, identify.HasAiResult));

        // Index 1 is the provider whose Claude label the saved status shows below.
        settings.AiProviderIndex = 1;
        // The spaces around the key and the model are there to show that the stored values come
        // back trimmed.
        settings.AnthropicApiKey = " test-key ";
        settings.ClaudeModel = " claude-test ";
        settings.SaveAiSettingsCommand.Execute(null);
        Assert.Equal(L("fr", "SettingsAiSaved") + " — " + L("fr", "SettingsAiProviderClaude") + ".", settings.AiStatus);
        // A new instance from the container reads back what was saved; the OpenAI model keeps
        // "gpt-4o", which was never set here.
        var again = services.GetRequiredService<SettingsViewModel>();
        Assert.Equal((1, "test-key", "claude-test", "gpt-4o"), (again.AiProviderIndex, again.AnthropicApiKey, again.ClaudeModel, again.OpenAiModel));

        await identify.RefineWithAiCommand.ExecuteAsync(null);
        Assert.Equal("Claude (claude-test)", identify.AiProviderLabel);
        Assert.True(identify.HasAiResult && !identify.HasAiError);
        // The expected answer names the saved model and one image, the only side given.
        Assert.Contains("model claude-test received 1 image(s)", identify.AiResultText);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(log.Errors);
    }

    [AvaloniaFact]
    public async Task A_licence_activation_from_the_settings_is_refused_with_the_servers_message()
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        var host = new ScreenHost(root);
        var settings = OpenSettings(host);
        Assert.Equal(L("fr", "SettingsLicenseLocked"), settings.LicenseModeText);

        settings.ActivationEmail = "collector@example.org";
        settings.ActivationKey = "ABCD-EFGH-IJKL-MNOP";
        await settings.ActivateCommand.ExecuteAsync(null);
        Assert.Equal(L("fr", "LicErrInvalidLicense"), settings.LicenseStatus);
        // The key stays in the field after the refusal, so the user can correct it.
        Assert.Equal("ABCD-EFGH-IJKL-MNOP", settings.ActivationKey);
        // The refusal leaves the program in demo mode and the licence engine locked.
        Assert.True(settings.IsDemo && !settings.IsFull);
        Assert.False(host.Get<ILicenseEngine>().State.IsUnlocked);
    }

    [AvaloniaFact]
    public async Task An_update_check_finds_the_newer_version_and_its_installer_is_refused_unsigned()
    {
        var root = TestSetup.NewDataRoot();
        // The stub advertises 99.0.0 as the latest version, and the check must report that version
        // as available.
        using var server = StubServerFixture.Start(root, "99.0.0");
        // 50,000 random bytes stand in the installers folder as the download the offer points to.
        File.WriteAllBytes(Path.Combine(server.InstallersDir, "AncientDesk-Setup.exe"), RandomNumberGenerator.GetBytes(50_000));
        var host = new ScreenHost(root);
        var services = host.Services;
        var settings = OpenSettings(host);

        await settings.CheckUpdateCommand.ExecuteAsync(null);
        Assert.True(settings.IsUpdateAvailable);
        Assert.Equal(string.Format(L("fr", "UpdateAvailable"), "99.0.0"), settings.UpdateStatus);

        // The offer as AppUpdatePrompt shows it over the main window (the headless platform has no desktop
        // lifetime, so the prompt is built here the same way).
        var manifest = (await services.GetRequiredService<IUpdateService>().CheckForUpdateAsync()).Manifest!;
        using var vm = new AppUpdateViewModel(manifest, services.GetRequiredService<IUpdateService>(), services.GetRequiredService<AppUpdateInstaller>());
        using var log = new BindingLog();
        var offer = new AppUpdateWindow { DataContext = vm };
        // ShowDialog is awaited only after Later closes the window at the end.
        var shown = offer.ShowDialog(host.Window);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(string.Format(L("fr", "UpdateWindowVersion"), "99.0.0"), vm.VersionMessage);

        await vm.DownloadAndInstallCommand.ExecuteAsync(null);
        Assert.Equal(L("fr", "UpdateDownloadFailure"), vm.StatusMessage);
        // No installer is left in the download folder after the failure.
        Assert.Empty(Directory.GetFiles(AppUpdateInstaller.DownloadDirectory, "*.exe"));
        // After the failure the user can still retry the install or dismiss the offer.
        Assert.True(vm.CanInstall && vm.CanDismiss);
        Dispatcher.UIThread.RunJobs();
        Assert.Empty(log.Errors);

        vm.LaterCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        await shown;
        Assert.False(offer.IsVisible);
    }

    [AvaloniaFact]
    public async Task The_catalogue_download_window_offers_the_bundle_and_downloads_it()
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        // The services are built directly with no main window, since the download window is shown
        // on its own.
        var services = ServiceConfiguration.Build();
        var vm = new BaseDownloadViewModel(services.GetRequiredService<IBaseUpdateService>(),
            server.ServeBundle("images/reference/new-type-obv.jpg", 52_428_800));
        using var log = new BindingLog();
        var window = new BaseDownloadWindow { DataContext = vm };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("≈ 50 Mo", vm.SizeText);

        await vm.DownloadCommand.ExecuteAsync(null);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal((true, false, L("fr", "DlDone")), (vm.IsDone, vm.CanDownload, vm.Status));
        // The image lands under the data root at the path it has in the bundle.
        Assert.True(File.Exists(Path.Combine(root, "images", "reference", "new-type-obv.jpg")));
        Assert.Empty(log.Errors);
    }
}
