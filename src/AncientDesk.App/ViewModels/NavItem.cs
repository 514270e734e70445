using System.ComponentModel;
using AncientDesk.App.Services;

namespace AncientDesk.App.ViewModels;

/// <summary>Une entrée de navigation : son libellé traduit suit la langue active en direct.</summary>
public class NavItem : INotifyPropertyChanged
{
    public string Key { get; }
    public string LabelKey { get; }
    public string IconKey { get; }

    public event PropertyChangedEventHandler? PropertyChanged;

    public NavItem(string key, string labelKey, string iconKey)
    {
        Key = key;
        LabelKey = labelKey;
        IconKey = iconKey;
    }

    /// <summary>
    /// Read on every access, so after a language switch the new text appears once RaiseLabelChanged
    /// has notified bindings.
    /// </summary>
    public string Label => L.T(LabelKey);

    /// <summary>Redessine les entrées au changement de langue.</summary>
    public void RaiseLabelChanged()
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Label)));

    /// <summary>
    /// Controls that display items as text show the translated label rather than the type name.
    /// </summary>
    public override string ToString() => Label;
}
