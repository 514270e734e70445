using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using AncientDesk.Core;
using AncientDesk.Core.Update;
using AncientDesk.StubServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.Tests.Support;

/// <summary>
/// The stub server (stubs/StubServer) started in-process on a free 127.0.0.1 port, with a
/// product.json in the data folder that points the licence, update and vision URLs at it.
/// Usage: <c>using var server = StubServerFixture.Start(TestSetup.NewDataRoot());</c>
/// </summary>
public sealed class StubServerFixture : IDisposable
{
    private readonly WebApplication _app;

    /// <summary>Base URL, e.g. http://127.0.0.1:41234 (no trailing slash).</summary>
    public string Url { get; }

    /// <summary>The folder whose first file (by name) the update manifest describes; empty at start.</summary>
    public string InstallersDir { get; }

    private StubServerFixture(WebApplication app, string url, string installersDir)
    {
        _app = app; Url = url; InstallersDir = installersDir;
    }

    /// <param name="dataRoot">The test's data folder (TestSetup.NewDataRoot()).</param>
    /// <param name="version">The version the update manifest announces.</param>
    public static StubServerFixture Start(string dataRoot, string version = "99.0.0")
    {
        var installers = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ancientdesk-tests", "installers-" + Guid.NewGuid().ToString("N"))).FullName;
        var app = StubServerApp.Build(["--urls", "http://127.0.0.1:0", "--installers", installers, "--version", version]);
        app.StartAsync().GetAwaiter().GetResult();
        var url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');
        WriteProductJson(dataRoot, url);
        return new StubServerFixture(app, url, installers);
    }

    /// <summary>Writes the data-folder product.json that points every server URL at <paramref name="url"/>.</summary>
    public static void WriteProductJson(string dataRoot, string url) =>
        File.WriteAllText(Path.Combine(dataRoot, "product.json"), JsonSerializer.Serialize(new
        {
            LicenseServerUrl = url,
            UpdateManifestUrl = url + new Uri(AppInfo.UpdateEndpoint).AbsolutePath,
            AnthropicBaseUrl = url,
            OpenAiBaseUrl = url,
        }));

    /// <summary>Serves a catalogue bundle, a zip holding one file at <paramref name="entry"/>, as the download
    /// file, and returns its offer.</summary>
    public BaseUpdateInfo ServeBundle(string entry, long size = 0)
    {
        var bundle = Path.Combine(InstallersDir, "base.zip");
        using (var zip = ZipFile.Open(bundle, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry(entry).Open())) writer.Write("image");
        var sha = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(bundle)));
        return new BaseUpdateInfo("2025.2", Url + "/installers/base.zip", sha, size);
    }

    /// <summary>A loopback URL where nothing listens, for "server unreachable" cases.</summary>
    public static string ClosedUrl()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return $"http://127.0.0.1:{port}";
    }

    public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
}
