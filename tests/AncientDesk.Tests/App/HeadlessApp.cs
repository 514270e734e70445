using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(AncientDesk.Tests.App.HeadlessApp))]

namespace AncientDesk.Tests.App;

/// <summary>The program's own Application (styles, resources, view locator, translations) on the headless
/// platform, drawn by Skia so that tests can capture frames.</summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<global::AncientDesk.App.App>()
            .UseSkia()
            .WithInterFont()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
