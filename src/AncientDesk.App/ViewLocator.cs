/*
 * Finds the view for a view model by swapping "ViewModel" for "View" in its full type name and
 * creating that type by reflection, falling back to a "Not Found" text block. Match limits this to
 * ViewModelBase instances.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using AncientDesk.App.ViewModels;
using System;
using System.Diagnostics.CodeAnalysis;

namespace AncientDesk.App;

[RequiresUnreferencedCode("Default implementation of ViewLocator involves reflection which may be trimmed away.", Url = "https://docs.avaloniaui.net/docs/concepts/view-locator")]
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? param)
    {
        if (param is null)
            return null;

        // Every occurrence is replaced, so X.ViewModels.MainViewModel becomes X.Views.MainView.
        var name = param.GetType().FullName!.Replace("ViewModel", "View", StringComparison.Ordinal);
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
