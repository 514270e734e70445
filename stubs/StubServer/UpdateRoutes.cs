// Stand-in for the app-update download server: the manifest at the path of AppInfo.UpdateEndpoint
// describes one installer file from the folder given with --installers (the first by name), with
// the version given with --version and the SHA-256 of the file; the file is served at its url. It
// cannot sign (the maker's key is not here), so the signature is empty and the app refuses the file.
using System.Security.Cryptography;
using AncientDesk.Core;

namespace AncientDesk.StubServer;

internal static class UpdateRoutes
{
    public static void Map(WebApplication app, string? folder, string? version)
    {
        app.MapGet(new Uri(AppInfo.UpdateEndpoint).AbsolutePath, async (HttpRequest request) =>
        {
            if (Installer(folder) is not { } file) return Results.NotFound();
            await using var stream = File.OpenRead(file);
            var sha256 = Convert.ToHexString(await SHA256.HashDataAsync(stream)).ToLowerInvariant();
            return Results.Json(new
            {
                version = version ?? AppInfo.Version,
                url = $"{request.Scheme}://{request.Host}/installers/{Uri.EscapeDataString(Path.GetFileName(file))}",
                sha256,
                signature = "",
            });
        });
        app.MapGet("/installers/{name}", (string name) =>
            Installer(folder) is { } file && Path.GetFileName(file) == name
                ? Results.File(file, "application/octet-stream", name)
                : Results.NotFound());
    }

    private static string? Installer(string? folder) =>
        Directory.Exists(folder) ? Directory.GetFiles(folder).Order(StringComparer.Ordinal).FirstOrDefault() : null;
}
