namespace AncientDesk.App.Services;

/// <summary>
/// Turns DB-relative image paths into absolute file-system paths.
/// The DB stores paths relative to the *legacy* app root:
/// <c>AppData\Roaming\AncientDesk (MAUI) Beta\…</c>.
/// Relative paths are combined with <see cref="ImagesRoot"/> when it is set.
/// </summary>
public static class ImagePathResolver
{
    /// <summary>
    /// Global and mutable; set once the app data root is known, while null leaves relative paths
    /// unchanged.
    /// </summary>
    public static string? ImagesRoot { get; set; }

    /// <summary>null = no image (image viewer displays the empty state).</summary>
    public static string? Resolve(string? localPath)
    {
        if (string.IsNullOrWhiteSpace(localPath))
            return null;

        // Absolute paths pass through unchanged, so files outside the root still resolve.
        if (Path.IsPathRooted(localPath))
            return localPath;

        // Example: root C:\Data and "img\a.jpg" give C:\Data\img\a.jpg; without a root,
        // "img\a.jpg" is returned relative to the working directory.
        return ImagesRoot is null
            ? localPath
            : Path.Combine(ImagesRoot, localPath);
    }
}
