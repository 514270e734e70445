// Stand-in for the T markup extension of the maker's DeskSuite.Localization.Avalonia library, which is
// not available here: {T Key} shows the key's text from Localizer.Current and follows a language switch.
using System.ComponentModel;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace DeskSuite.Localization.Avalonia;

public sealed class TExtension(string key) : MarkupExtension
{
    /// <summary>From XAML, a binding that follows the language; from code (no provider), the text itself.</summary>
    public override object ProvideValue(IServiceProvider serviceProvider) => serviceProvider is null
        ? Localizer.Current[key]
        : new Binding($"[{key}]") { Source = Texts.Instance, Mode = BindingMode.OneWay };

    /// <summary>Indexer source whose every item changes with the language.</summary>
    private sealed class Texts : INotifyPropertyChanged
    {
        public static readonly Texts Instance = new();
        private Texts() => Localizer.Current.LanguageChanged +=
            () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        public string this[string key] => Localizer.Current[key];
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
