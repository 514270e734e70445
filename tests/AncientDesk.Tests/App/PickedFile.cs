using System.Reflection;
using Avalonia;
using Avalonia.Controls.Platform;
using Avalonia.Platform.Storage;

namespace AncientDesk.Tests.App;

/// <summary>
/// Stands in for the system file dialogs, through Avalonia's own storage-provider factory: the open and
/// save pickers of a window shown after <see cref="Answer"/> hand back <see cref="Next"/>, as if the user
/// had chosen that file; with no answer set they return nothing, as the headless platform does.
/// </summary>
public class PickedFile : DispatchProxy
{
    public static string? Next { get; set; }
    private string? _path;

    public static void Answer(string? path)
    {
        Next = path;
        // The locator a platform registers its services in is left out of Avalonia's reference assemblies;
        // the factory it reads there is the public seam for a custom storage provider.
        dynamic locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable")!.GetValue(null)!;
        locator.Bind<IStorageProviderFactory>().ToConstant(new Factory());
    }

    private static T Proxy<T>(string? path)
    {
        var proxy = Create<T, PickedFile>();
        ((PickedFile)(object)proxy!)._path = path;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
    {
        "get_Path" => new Uri(_path!),
        "get_Name" => Path.GetFileName(_path),
        "get_CanOpen" or "get_CanSave" => true,
        "OpenFilePickerAsync" => Task.FromResult<IReadOnlyList<IStorageFile>>(Next is null ? [] : [Proxy<IStorageFile>(Next)]),
        "SaveFilePickerAsync" => Task.FromResult(Next is null ? null : Proxy<IStorageFile>(Next)),
        "Dispose" => null,
        _ => throw new NotSupportedException(method.Name),
    };

    private sealed class Factory : IStorageProviderFactory
    {
        public IStorageProvider CreateProvider(Avalonia.Controls.TopLevel topLevel) => Proxy<IStorageProvider>(null);
    }
}
