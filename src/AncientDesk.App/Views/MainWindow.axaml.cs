/*
 * Code-behind for the main window that turns a picked autocomplete suggestion into a search by
 * copying its text into the view model and running the search command if allowed.
 */
using System.Windows.Input;
using Avalonia.Controls;
using AncientDesk.App.ViewModels;

namespace AncientDesk.App.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void OnSuggestionSelected(object? sender, SelectionChangedEventArgs e)
    {
        if (sender is not AutoCompleteBox box)
            return;
        // Cleared, non-string or blank selections are ignored, so no search runs.
        if (box.SelectedItem is not string text || string.IsNullOrWhiteSpace(text))
            return;
        if (DataContext is not MainWindowViewModel vm)
            return;

        vm.SearchText = text;
        ICommand search = vm.SearchCommand;
        if (search.CanExecute(null))
            search.Execute(null);
    }
}
