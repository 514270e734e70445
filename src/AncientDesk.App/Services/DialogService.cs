/*
 * Wraps Avalonia's storage provider and a hand-built modal window to pick an image or a file,
 * choose a save path, and ask for a yes/no confirmation. Every method needs an owner window set
 * through SetOwner first. Until then, the pickers return null and ConfirmAsync returns false
 * without showing anything. Pickers allow a single file and return its local path, or null on
 * cancel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace AncientDesk.App.Services;

/// <summary>Native dialogs wrapper: file pickers and a confirm modal helper.</summary>
public class DialogService
{
    /// <summary>
    /// Parent of every dialog. While it is null, each public method returns its empty result at
    /// once.
    /// </summary>
    private Window? _owner;

    /// <summary>
    /// Only one owner is kept, and a later call replaces the earlier one.
    /// </summary>
    public void SetOwner(Window owner) => _owner = owner;

    public async Task<string?> PickImageAsync()
    {
        if (_owner is null)
            return null;
        var picked = await _owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = L.T("IdentifyChoosePhoto"),
            AllowMultiple = false,
            FileTypeFilter =
            [
                new FilePickerFileType(L.T("DialogImagesFilter")) { Patterns = ["*.jpg", "*.jpeg", "*.png", "*.webp"] }
            ]
        });
        // TryGetLocalPath gives null for items with no file-system path, so callers see null both
        // for a cancel and for such a pick.
        return picked.Count > 0 ? picked[0].TryGetLocalPath() : null;
    }

    /// <summary>Open a single local file.</summary>
    public async Task<string?> PickFileAsync(string title, string filterName, params string[] patterns)
    {
        if (_owner is null)
            return null;
        var files = await _owner.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(filterName) { Patterns = patterns }]
        });
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    /// <summary>Destination path from a save picker; null if cancelled.</summary>
    public async Task<string?> SaveFileAsync(string suggestedName, string extension, string filterName)
    {
        if (_owner is null)
            return null;
        // The filter pattern is built from the extension, so "png" gives "*.png". The extension is
        // therefore expected without a leading dot.
        var file = await _owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = L.T("Save"),
            SuggestedFileName = suggestedName,
            DefaultExtension = extension,
            FileTypeChoices = [new FilePickerFileType(filterName) { Patterns = [$"*.{extension}"] }]
        });
        return file?.TryGetLocalPath();
    }

    public async Task<bool> ConfirmAsync(string title, string message)
    {
        if (_owner is null)
            return false;
        // Set by the button handlers. It stays false if the window is closed some other way, such
        // as from its title bar.
        var result = false;
        var dialog = new Window
        {
            Title = title,
            Width = 420,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            CanResize = false,
            Background = new SolidColorBrush(Color.Parse("#F6F7F9"))
        };
        var ok = new Button { Content = L.T("Confirm"), Classes = { "accent" } };
        var no = new Button { Content = L.T("Cancel"), Classes = { "ghost" } };
        // Each handler records its answer before closing, so the value is final by the time
        // ShowDialog returns.
        ok.Click += (_, _) => { result = true; dialog.Close(); };
        no.Click += (_, _) => { result = false; dialog.Close(); };
        dialog.Content = new StackPanel
        {
            Margin = new Thickness(24),
            Spacing = 18,
            Children =
            {
                new TextBlock
                {
                    Text = title,
                    FontSize = 17,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = new SolidColorBrush(Color.Parse("#1B2A4A"))
                },
                new TextBlock
                {
                    Text = message,
                    TextWrapping = TextWrapping.Wrap,
                    Foreground = new SolidColorBrush(Color.Parse("#6B7688"))
                },
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Spacing = 10,
                    Children = { no, ok }
                }
            }
        };
        // The await ends only when the window closes, and then the captured answer is returned.
        await dialog.ShowDialog(_owner);
        return result;
    }
}
