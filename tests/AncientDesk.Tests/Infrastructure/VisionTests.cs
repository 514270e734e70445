/*
 * Checks the vision identification service for each provider against the stub server, and again
 * with a blank key. Settings saved through the store choose the provider and keys before the
 * service is resolved; the stub's reply names the model, the image count and the photo's byte
 * size, showing which API received the photo.
 */
using AncientDesk.App.Bootstrap;
using AncientDesk.Core.Settings;
using AncientDesk.Core.Vision;
using AncientDesk.Tests.Support;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.Infrastructure;

public class VisionTests
{
    [Theory]
    [InlineData(VisionProvider.Claude, "Claude (claude-haiku-4-5)")]
    [InlineData(VisionProvider.OpenAI, "OpenAI (gpt-4o)")]
    public async Task Each_provider_is_asked_through_its_own_API(VisionProvider provider, string label)
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        var services = ServiceConfiguration.Build();
        services.GetRequiredService<ISettingsStore>().Save(new AppSettings
        {
            VisionProvider = provider, AnthropicApiKey = "test-key", OpenAiApiKey = "test-key",
        });
        var vision = services.GetRequiredService<IVisionIdentificationService>();
        var photo = ImageTests.Picture(root, 1, 120);

        Assert.True(vision.IsConfigured);
        Assert.Equal(label, vision.ProviderLabel);
        var result = await vision.IdentifyAsync(photo, "");

        Assert.True(result.Success, result.Error);
        // Splitting the label on the parentheses yields the model, e.g. "OpenAI (gpt-4o)" gives
        // "gpt-4o".
        var model = label.Split('(', ')')[1];
        Assert.Contains($"model {model} received 1 image(s) ({new FileInfo(photo).Length} bytes); no identification was made", result.Description);
    }

    [Fact]
    public async Task An_unconfigured_provider_is_not_asked()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        // A key made only of whitespace counts as not configured.
        services.GetRequiredService<ISettingsStore>().Save(new AppSettings { VisionProvider = VisionProvider.Claude, AnthropicApiKey = " " });
        var vision = services.GetRequiredService<IVisionIdentificationService>();
        var photo = ImageTests.Picture(root, 1, 120);

        Assert.False(vision.IsConfigured);
        var result = await vision.IdentifyAsync(photo, photo);
        // An unconfigured service returns the localized configure-first message without asking a
        // provider.
        Assert.Equal((false, Localizer.Current["IdAiConfigFirst"]), (result.Success, result.Error));
    }
}
