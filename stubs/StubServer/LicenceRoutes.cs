// Stand-in for the licence server. It always refuses: a 4xx with the JSON error code that
// HttpLicenseServerClient translates. No key, trial or token is ever issued.
namespace AncientDesk.StubServer;

internal static class LicenceRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapPost("/activate", () => Refuse("invalid_license"));
        app.MapPost("/validate", () => Refuse("invalid_license"));
        app.MapPost("/devices/deactivate", () => Refuse("invalid_license"));
        app.MapPost("/demo", () => Refuse("demo_unavailable"));
        app.MapPost("/base/download", () => Refuse("invalid_license"));
    }

    private static IResult Refuse(string code) => Results.Json(new { error = code }, statusCode: StatusCodes.Status403Forbidden);
}
