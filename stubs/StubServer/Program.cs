// Stand-in for the servers this program talks to and that cannot be had here: the licence server
// (refuses every call), the app-update download server and the cloud vision APIs. One small
// ASP.NET Core program, framework only:
//   dotnet run --project stubs/StubServer -- --urls http://127.0.0.1:5080 --installers <folder> --version <x.y.z>
namespace AncientDesk.StubServer;

public static class StubServerApp
{
    public static void Main(string[] args) => Build(args).Run();

    /// <summary>The configured app, not started; tests start it in-process on a free port.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateSlimBuilder(args);
        // One line per request would bury the test output.
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        LicenceRoutes.Map(app);
        UpdateRoutes.Map(app, app.Configuration["installers"], app.Configuration["version"]);
        VisionRoutes.Map(app);
        return app;
    }
}
