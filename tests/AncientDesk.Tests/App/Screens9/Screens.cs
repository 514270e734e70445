using AncientDesk.App.Bootstrap;
using AncientDesk.App.Services;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using Avalonia.Controls;
using Avalonia.Threading;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.App.Screens9;

/// <summary>The main window as start-up builds it, behind the gate, owning the dialogs.</summary>
internal static class Screens
{
    public static (IServiceProvider Services, MainWindowViewModel Vm, MainWindow Window) Open()
    {
        TestSetup.NewDataRoot();
        return Open(ServiceConfiguration.Build());
    }

    public static (IServiceProvider Services, MainWindowViewModel Vm, MainWindow Window) Open(IServiceProvider services)
    {
        var vm = services.GetRequiredService<MainWindowViewModel>();
        var window = new MainWindow { DataContext = vm };
        services.GetRequiredService<DialogService>().SetOwner(window);
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return (services, vm, window);
    }

    /// <summary>Runs the UI jobs until <paramref name="done"/> holds (loads that finish off the UI thread).</summary>
    public static async Task Until(Func<bool> done)
    {
        for (var i = 0; i < 200 && !done(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(done());
    }
}
