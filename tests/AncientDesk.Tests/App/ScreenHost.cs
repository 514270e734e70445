using System.Text.Json;
using AncientDesk.App.Bootstrap;
using AncientDesk.App.Services;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Core;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Entities;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.App;

/// <summary>Behind the gate: the main window as start-up builds it (its dialog owner set), on the program's own
/// provider over a fresh data folder with the seed catalogue; pages are opened as their callers open them,
/// through NavigationService.</summary>
internal sealed class ScreenHost
{
    public string Root { get; }
    public IServiceProvider Services { get; }
    public MainWindow Window { get; }
    public MainWindowViewModel Main { get; }

    /// <param name="root">A data folder prepared beforehand (the stub server's product.json in it); else a fresh one.</param>
    public ScreenHost(string? root = null)
    {
        Root = root ?? TestSetup.NewDataRoot();
        Services = ServiceConfiguration.Build();
        Main = Services.GetRequiredService<MainWindowViewModel>();
        Window = new MainWindow { DataContext = Main };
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
    public Control Page
    {
        get
        {
            Dispatcher.UIThread.RunJobs();
            return Window.GetVisualDescendants().OfType<ContentPresenter>().First(p => p.Content is ViewModelBase).Child!;
        }
    }

    /// <summary>Clicks a button of the shown page, as the user does (its Click handler and command run).</summary>
    public void Click(Button button)
    {
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        if (button.Command?.CanExecute(button.CommandParameter) == true) button.Command.Execute(button.CommandParameter);
        Pump();
    }

    /// <summary>The button of a view that shows a key's French text.</summary>
    public static Button ButtonOf(Control view, string key) =>
        view.GetLogicalDescendants().OfType<Button>().First(b => Equals(b.Content, L("fr", key)));

    /// <summary>Runs a command that asks for confirmation and presses the dialog's Confirm button.</summary>
    public async Task Confirmed(Func<Task> command)
    {
        var run = command();
        Until(() => Window.OwnedWindows.Count > 0, "the dialog");
        ButtonOf(Window.OwnedWindows[0], "Confirm").RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Until(() => run.IsCompleted, "the command");
        await run;
    }

    /// <summary>Draws a frame with the mouse over a control of the shown page, from one point to another.</summary>
    public void Drag(Control over, Point from, Point to)
    {
        Point At(Point p) => over.TranslatePoint(p, Window)!.Value;
        Window.MouseDown(At(from), MouseButton.Left);
        Window.MouseMove(At(to));
        Window.MouseUp(At(to), MouseButton.Left);
    }

    public IEnumerable<Button> Buttons(string styleClass) =>
        Page.GetVisualDescendants().OfType<Button>().Where(b => b.Classes.Contains(styleClass) && b.IsEffectivelyVisible);

    public async Task<CoinType> Type(string authority, string denomination) =>
        (await Get<AncientDesk.Core.Catalogue.ICatalogueService>().GetPageAsync(0, 100))
            .Single(t => t.Authority == authority && t.Denomination == denomination);

    public Task<Guid> AddCoin(CoinType type, decimal estimate) =>
        Get<ICollectionService>().AddAsync(new CollectionCoin
        {
            CoinTypeId = type.Id, InventoryNumber = "T-" + type.Denomination, Status = CoinStatus.Owned,
            EstimatedValue = estimate, EstimatedCurrency = "EUR", Grade = "TTB",
        });

    /// <summary>The text of a key in a language, as the locale file has it.</summary>
    public static string L(string language, string key) => Locale(language)[key];

    public static Dictionary<string, string> Locale(string language) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(
            typeof(TestSetup).Assembly.GetManifestResourceStream($"Locales/{language}.json")!)!;
}
