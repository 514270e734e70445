/*
 * Tests the licence engine, store and token verifier, resolved from the container, against a stub
 * licence server or none. A fresh data root starts locked; a server refusing activation or trial,
 * a blank server URL and an unreachable server each map to a distinct localized message. A stored
 * token that fails verification keeps the engine locked while still exposing its email,
 * InitializeAsync must finish without running work on the caller's synchronization context, and
 * deactivation clears the stored token and raises StateChanged once even when the server refuses.
 */
using System.Buffers.Text;
using System.Text.Json;
using AncientDesk.App.Bootstrap;
using AncientDesk.Core.Licensing;
using AncientDesk.Infrastructure;
using AncientDesk.Infrastructure.Licensing;
using AncientDesk.Tests.Support;
using DeskSuite.Localization;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.Licensing;

public class LicenseEngineTests
{
    /// <summary>
    /// Messages are compared through the current localizer, so the asserts hold whatever language
    /// is current.
    /// </summary>
    private static Localizer L => Localizer.Current;

    [Fact]
    public async Task A_fresh_data_folder_is_locked_and_the_server_refuses_activation_and_trial()
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        var services = ServiceConfiguration.Build();
        var engine = services.GetRequiredService<ILicenseEngine>();
        Assert.Equal(LicenseMode.Locked, engine.Mode);

        var activation = await engine.ActivateAsync("collector@example.org", "not-a-key");
        Assert.Equal((false, L["LicErrInvalidLicense"]), (activation.Success, activation.Message));
        Assert.False(engine.State.IsUnlocked);
        // A refused activation stores no token.
        Assert.Null(services.GetRequiredService<ILicenseStore>().Load().RawToken);

        var trial = await engine.RequestTrialAsync("collector@example.org");
        Assert.Equal((false, L["LicErrTrialUnavailable"]), (trial.Success, trial.Message));
        // The two refusals must not share a message.
        Assert.NotEqual(activation.Message, trial.Message);
    }

    [Fact]
    public async Task An_unconfigured_and_an_unreachable_server_each_give_their_own_message()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var engine = services.GetRequiredService<ILicenseEngine>();

        // The shipped product.json leaves the licence server URL blank.
        var unconfigured = await engine.ActivateAsync("collector@example.org", "not-a-key");
        StubServerFixture.WriteProductJson(root, StubServerFixture.ClosedUrl());
        var unreachable = await engine.ActivateAsync("collector@example.org", "not-a-key");

        Assert.Equal(L["LicErrNotConfigured"], unconfigured.Message);
        Assert.Equal(L["LicErrUnreachable"], unreachable.Message);
        // Three distinct strings prove unconfigured, unreachable and invalid licence are told
        // apart.
        Assert.Equal(3, new[] { unconfigured.Message, unreachable.Message, L["LicErrInvalidLicense"] }.Distinct().Count());
        Assert.False(engine.State.IsUnlocked);
    }

    [Fact]
    public async Task A_stored_token_that_does_not_verify_stays_locked_while_Peek_shows_its_email_and_deactivation_clears_it()
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        // Well-formed claims with a signature that is not the product's: the shipped key is empty,
        // so no token verifies.
        var claims = JsonSerializer.SerializeToUtf8Bytes(new { email = "collector@example.org", license_type = "full", product_code = "AncientDesk" });
        // The token is Base64Url claims, a dot, then a Base64Url 64-byte signature part.
        var raw = Base64Url.EncodeToString(claims) + "." + Base64Url.EncodeToString(new byte[64]);
        // The token is saved before the container is built, so the engine created afterwards
        // starts with it.
        new LicenseStore(new AppPaths()).Save(new StoredLicense(raw, 1, 2));

        var services = ServiceConfiguration.Build();
        var engine = services.GetRequiredService<ILicenseEngine>();
        var verifier = services.GetRequiredService<ILicenseTokenVerifier>();
        Assert.Equal((LicenseMode.Locked, "collector@example.org"), (engine.Mode, engine.State.Email));
        // Peek reads the claims without requiring a valid signature, while Verify throws on the
        // same token.
        Assert.Equal("collector@example.org", verifier.Peek(raw).Email);
        Assert.Throws<LicenseRejectedException>(() => verifier.Verify(raw));
        // Start-up waits for InitializeAsync on the UI thread: on a context that never runs posted
        // work, an await that captured it would hang.
        var completed = false;
        var uiThread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new NeverRunsPostedWork());
            // Waiting at most ten seconds turns a hang into completed being false rather than
            // blocking the test run.
            completed = engine.InitializeAsync().Wait(TimeSpan.FromSeconds(10));
        });
        uiThread.Start();
        uiThread.Join();
        Assert.True(completed);

        var changes = 0;
        // Subscribing only now means the count covers deactivation alone.
        engine.StateChanged += (_, _) => changes++;
        var result = await engine.DeactivateDeviceAsync();
        // The stub refuses, yet the licence leaves this device.
        Assert.False(result.Success);
        Assert.Null(services.GetRequiredService<ILicenseStore>().Load().RawToken);
        Assert.Equal((1, null), (changes, engine.State.Email));
    }

    /// <summary>
    /// Drops every posted callback, so a continuation scheduled back onto this context never runs.
    /// </summary>
    private sealed class NeverRunsPostedWork : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) { }
    }
}
