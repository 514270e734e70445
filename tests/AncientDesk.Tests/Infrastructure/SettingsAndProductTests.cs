/*
 * Checks the settings store and the product configuration provider on a fresh data root: settings
 * round-trip through the store, a corrupt settings file falls back to defaults, and a product.json
 * in the data folder overrides the one shipped beside the executable field by field, leaving unset
 * fields at their shipped values.
 */
using AncientDesk.App.Bootstrap;
using AncientDesk.Core;
using AncientDesk.Core.Product;
using AncientDesk.Core.Settings;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.Infrastructure;

public class SettingsAndProductTests
{
    [Fact]
    public void Settings_are_saved_and_read_back_and_an_unreadable_file_gives_defaults()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var store = services.GetRequiredService<ISettingsStore>();

        store.Save(new AppSettings { VisionProvider = VisionProvider.OpenAI, OpenAiApiKey = "k", Language = "en", ShowTicker = false });
        var back = store.Load();
        Assert.Equal((VisionProvider.OpenAI, "k", "en", false), (back.VisionProvider, back.OpenAiApiKey, back.Language, back.ShowTicker));

        // Invalid JSON in settings.json makes Load return defaults, where ShowTicker is true, the
        // opposite of the saved value.
        File.WriteAllText(Path.Combine(root, "settings.json"), "{ not json");
        Assert.True(store.Load().ShowTicker);
    }

    [Fact]
    public void A_data_folder_product_json_overrides_the_shipped_one_field_by_field()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var product = services.GetRequiredService<IProductConfigProvider>();
        var shipped = product.Get();
        // Blank (not null) proves the shipped file beside the executable was read.
        Assert.Equal((AppInfo.UpdateEndpoint, "", 14), (shipped.UpdateManifestUrl, shipped.LicenseServerUrl, shipped.TrialDays));

        // The override mixes key casings, licenseServerUrl and TrialDays, so matching ignores
        // case; the update URL it omits keeps its shipped value.
        File.WriteAllText(Path.Combine(root, "product.json"),
            """{ "licenseServerUrl": "http://licence.test", "TrialDays": 30, "PublicKey": "AAAA" }""");
        var config = product.Get();
        Assert.Equal(("http://licence.test", 30), (config.LicenseServerUrl, config.TrialDays));
        Assert.Equal(AppInfo.UpdateEndpoint, config.UpdateManifestUrl);
        // The public key is a constant in code, never read from a file.
        Assert.Equal("", config.PublicKey);
    }
}
