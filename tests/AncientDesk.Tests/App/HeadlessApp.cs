using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(AncientDesk.Tests.App.HeadlessApp))]
// One application for the whole run: recreating it per test disposes the Inter glyph typefaces that the
// next application still shares through the font collection, and text layout then reads freed memory.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace AncientDesk.Tests.App;

/// <summary>The program's own Application (styles, resources, view locator, translations) on the headless
/// platform, drawn by Skia as the program is (text shaping, bitmaps at their real size).</summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<global::AncientDesk.App.App>()
            .UseSkia()
            .WithInterFont()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
