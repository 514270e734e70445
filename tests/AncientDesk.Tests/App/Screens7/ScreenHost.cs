using AncientDesk.App.Bootstrap;
using AncientDesk.App.Services;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.App.Screens7;

/// <summary>Behind the gate: the main window on the program's own provider over a fresh data folder with the
/// seed catalogue; pages are opened as their callers open them, through NavigationService.</summary>
internal sealed class ScreenHost
{
    public IServiceProvider Services { get; }
    public MainWindow Window { get; }
    public MainWindowViewModel Main { get; }

    public ScreenHost(int height = 800)
    {
        TestSetup.NewDataRoot();
        Services = ServiceConfiguration.Build();
        Main = Services.GetRequiredService<MainWindowViewModel>();
        Window = new MainWindow { DataContext = Main, Height = height };
        Services.GetRequiredService<DialogService>().SetOwner(Window);
        Window.Show();
        Pump();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public T Open<T>(T page) where T : ViewModelBase
    {
        Get<NavigationService>().Navigate(page);
        Pump();
        return page;
    }

    /// <summary>Runs the UI jobs (the view models load in the background) until the condition holds.</summary>
    public static void Until(Func<bool> done, string what = "")
    {
        for (var end = DateTime.UtcNow.AddSeconds(10); !done(); Thread.Sleep(5))
        {
            Dispatcher.UIThread.RunJobs();
            if (DateTime.UtcNow > end) Assert.Fail("Timed out waiting for " + what);
        }
        Pump();
    }

    public static void Pump()
    {
        for (var i = 0; i < 5; i++) { Dispatcher.UIThread.RunJobs(); Thread.Sleep(5); }
    }

    /// <summary>The view shown for the current page.</summary>
    public Control Page =>
        Window.GetVisualDescendants().OfType<ContentPresenter>().First(p => p.Content is ViewModelBase).Child!;

    /// <summary>Clicks a button of the shown page, as the user does (its Click handler and command run).</summary>
    public void Click(Button button)
    {
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        if (button.Command?.CanExecute(button.CommandParameter) == true) button.Command.Execute(button.CommandParameter);
        Pump();
    }

    public IEnumerable<Button> Buttons(string styleClass) =>
        Page.GetVisualDescendants().OfType<Button>().Where(b => b.Classes.Contains(styleClass) && b.IsEffectivelyVisible);

    /// <summary>Saves the window's frame when ANCIENTDESK_FRAMES names a folder (to look at the screens).</summary>
    public void Snap(string name)
    {
        if (Environment.GetEnvironmentVariable("ANCIENTDESK_FRAMES") is { Length: > 0 } dir)
            Window.CaptureRenderedFrame()?.Save(Path.Combine(dir, name + ".png"));
    }

    public async Task<CoinType> Type(string authority, string denomination) =>
        (await Get<AncientDesk.Core.Catalogue.ICatalogueService>().GetPageAsync(0, 100))
            .Single(t => t.Authority == authority && t.Denomination == denomination);

    public Task<Guid> AddCoin(CoinType type, decimal estimate) =>
        Get<ICollectionService>().AddAsync(new CollectionCoin
        {
            CoinTypeId = type.Id, InventoryNumber = "T-" + type.Denomination, Status = CoinStatus.Owned,
            EstimatedValue = estimate, EstimatedCurrency = "EUR", Grade = "TTB",
        });
}
