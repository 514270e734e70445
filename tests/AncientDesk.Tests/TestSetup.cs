using System.Runtime.CompilerServices;
using DeskSuite.Localization;

// Tests share process-wide state (ANCIENTDESK_DATA_ROOT, Localizer.Current), so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AncientDesk.Tests;

internal static class TestSetup
{
    [ModuleInitializer]
    internal static void LoadTranslations() => Localizer.Current.LoadEmbedded(typeof(TestSetup).Assembly);

    /// <summary>A fresh data folder for one test, also set as ANCIENTDESK_DATA_ROOT.</summary>
    public static string NewDataRoot()
    {
        var root = Path.Combine(Path.GetTempPath(), "ancientdesk-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        Environment.SetEnvironmentVariable("ANCIENTDESK_DATA_ROOT", root);
        return root;
    }
}
