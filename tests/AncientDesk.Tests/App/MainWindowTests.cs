/*
 * Tests of the main window built by ScreenHost. Each nav item shows a new page with its view, a
 * picked search suggestion opens the catalogue, switching to English relabels the window, and the
 * first run takes the system language. A manual backup is written and reported. Tests that change
 * the language restore French in finally, because Localizer.Current is shared across the whole run
 * and other tests compare against French texts.
 */
using System.Globalization;
using AncientDesk.App.ViewModels;
using AncientDesk.App.Views;
using AncientDesk.Infrastructure;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using DeskSuite.Localization;
using Xunit;
using static AncientDesk.Tests.App.ScreenHost;

namespace AncientDesk.Tests.App;

/// <summary>Behind the gate: the main window as the program builds it, with its view model from the
/// program's own service provider on a fresh data folder.</summary>
public class MainWindowTests
{
    [AvaloniaFact]
    public void Each_nav_item_shows_its_page()
    {
        var host = new ScreenHost();
        var vm = host.Main;
        using var log = new BindingLog();
        Assert.Equal("Dashboard", vm.NavItems[0].Key);
        var pages = new List<ViewModelBase>();
        foreach (var item in vm.NavItems)
        {
            vm.SelectedNav = item;
            Dispatcher.UIThread.RunJobs();
            var page = vm.CurrentPage!;
            // Every nav item must give a page instance not seen before in the loop.
            Assert.DoesNotContain(page, pages);
            pages.Add(page);
            // A label equal to its key would mean no translation was found.
            Assert.NotEqual(item.LabelKey, item.Label);
            // The view the locator finds for the page.
            var viewType = typeof(MainWindow).Assembly.GetType(page.GetType().FullName!.Replace("ViewModel", "View"));
            Assert.IsType(viewType!, host.Page);
        }
        Assert.Empty(log.Errors);
    }

    [AvaloniaFact]
    public void A_picked_suggestion_opens_the_catalogue_on_that_query()
    {
        var host = new ScreenHost();
        var vm = host.Main;
        var box = host.Window.FindControl<AutoCompleteBox>("SearchBox")!;
        // Setting SelectedItem stands for the user picking a suggestion from the list.
        box.SelectedItem = "Auguste";
        Dispatcher.UIThread.RunJobs();
        var catalogue = Assert.IsType<CatalogueViewModel>(vm.CurrentPage);
        Assert.Equal("Auguste", catalogue.Query);
        Assert.Equal("Catalogue", vm.SelectedNav?.Key);
    }

    [AvaloniaFact]
    public void Switching_to_English_changes_the_labels()
    {
        var host = new ScreenHost();
        var (vm, window) = (host.Main, host.Window);
        // The ticker block is captured before the switch, so the assertion shows that the same
        // control updates in place.
        var ticker = window.GetLogicalDescendants().OfType<TextBlock>().First(t => t.Text == L("fr", "TickerTitle"));
        try
        {
            vm.CurrentLanguage = vm.Languages.Single(l => l.Code == "en");
            Dispatcher.UIThread.RunJobs();
            Assert.Equal(L("en", "TickerTitle"), ticker.Text);
            Assert.Equal(L("en", "WindowTitle"), window.Title);
            Assert.Equal(L("en", "NavCatalogue"), vm.NavItems[1].Label);
            Assert.Equal("en", vm.CurrentLanguage?.Code);
        }
        finally { Localizer.Current.SetLanguage("fr"); }
    }

    [AvaloniaFact]
    public void The_first_run_takes_the_language_of_the_system()
    {
        // The culture is set before the host is built, so the service reads English as the system
        // language.
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        var host = new ScreenHost();
        try
        {
            var language = host.Get<AncientDesk.App.Services.LanguageService>();
            language.ApplyFirstRunDetection();
            Assert.Equal("en", language.Current);
        }
        finally { Localizer.Current.SetLanguage("fr"); }
    }

    [AvaloniaFact]
    public async Task Backup_now_writes_a_backup_and_shows_its_date()
    {
        var host = new ScreenHost();
        var vm = host.Main;
        // A fresh data folder has no backup, so the text starts empty.
        Assert.Equal("", vm.LastBackupText);
        await vm.BackupNowCommand.ExecuteAsync(null);
        // Exactly one zip must have been written in the backups folder.
        var zip = Assert.Single(Directory.GetFiles(host.Get<AppPaths>().BackupsDir, "*.zip"));
        Assert.True(new FileInfo(zip).Length > 0);
        Assert.StartsWith(Localizer.Current["SettingsLastBackup"], vm.LastBackupText);
        // The date is expected in the short "d" format of the localizer's culture.
        Assert.Contains(DateTime.Now.ToString("d", Localizer.Current.Culture), vm.LastBackupText);
        Assert.True(vm.IsNoticeVisible);
        Assert.EndsWith(Path.GetFileName(zip), vm.Notice);
    }
}
