/*
 * Tests the two update paths against a local stub server: the catalogue base update and the
 * application installer. The base update is withheld without a licence token, can be postponed
 * through a version marker file, and installs only a bundle whose checksum matches. The installer
 * is offered only for a newer version and kept only when both its SHA-256 and an Ed25519 signature
 * by the configured key verify; a key pair made in the test shows that key still validates no
 * licence token. Two nested helpers record progress and swap in the test's public key.
 */
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json;
using AncientDesk.App.Bootstrap;
using AncientDesk.Core;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;
using AncientDesk.Core.Update;
using AncientDesk.Infrastructure;
using AncientDesk.Infrastructure.Licensing;
using AncientDesk.Infrastructure.Updater;
using AncientDesk.Tests.Support;
using Microsoft.Extensions.DependencyInjection;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using Xunit;

namespace AncientDesk.Tests.Infrastructure;

public class UpdateTests
{
    [Fact]
    public async Task Base_update_is_not_offered_without_a_licence_token_and_a_download_installs_and_ends_a_postponement()
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        var services = ServiceConfiguration.Build();
        var baseUpdate = services.GetRequiredService<IBaseUpdateService>();
        var paths = services.GetRequiredService<AppPaths>();
        // With no licence token stored, the base update check returns null.
        Assert.Null(await baseUpdate.CheckAsync());

        // The stub serves the catalogue bundle as its one download file.
        var info = server.ServeBundle("images/reference/ric-1.png");
        // Postponing writes catalog.version.later, whose text starts with the offered version
        // followed by a '|' separator.
        baseUpdate.Postpone(info);
        Assert.StartsWith("2025.2|", File.ReadAllText(Path.Combine(paths.DataDir, "catalog.version.later")));

        // A checksum that does not match the bundle makes staging throw and leaves
        // InstalledVersion null.
        await Assert.ThrowsAsync<InvalidOperationException>(() => baseUpdate.DownloadAndStageAsync(info with { Checksum = new string('0', 64) }, null));
        Assert.Null(baseUpdate.InstalledVersion);
        // The genuine download installs the reference image, records the version and deletes the
        // postponement marker.
        await baseUpdate.DownloadAndStageAsync(info, null);
        Assert.Equal("2025.2", baseUpdate.InstalledVersion);
        Assert.True(File.Exists(Path.Combine(paths.ReferenceImagesDir, "ric-1.png")));
        Assert.False(File.Exists(Path.Combine(paths.DataDir, "catalog.version.later")));
    }

    [Fact]
    public async Task A_newer_version_is_offered_the_same_is_not_and_an_unreachable_server_gives_network()
    {
        var root = TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var update = services.GetRequiredService<IUpdateService>();
        // Each pass starts a stub reporting the given version: 99.0.0 is newer and offered, the
        // app's own version is not; both return the manifest version and no error.
        foreach (var (version, offered) in new[] { ("99.0.0", true), (AppInfo.Version, false) })
        {
            using var server = StubServerFixture.Start(root, version);
            File.WriteAllBytes(Path.Combine(server.InstallersDir, "AncientDesk-Setup.exe"), [1, 2, 3]);
            var result = await update.CheckForUpdateAsync();
            Assert.Equal((offered, version, null), (result.IsUpdateAvailable, result.Manifest?.Version, result.Error));
        }

        // Pointing product.json at a closed URL makes the check report the "network" error code
        // instead of throwing.
        StubServerFixture.WriteProductJson(root, StubServerFixture.ClosedUrl());
        Assert.Equal("network", (await update.CheckForUpdateAsync()).Error);
    }

    [Fact]
    public async Task An_installer_is_kept_only_with_its_SHA256_and_a_signature_by_the_product_key_which_unlocks_no_licence()
    {
        var root = TestSetup.NewDataRoot();
        using var server = StubServerFixture.Start(root);
        // Random bytes tie the hash and the signature to this exact content.
        var installerBytes = RandomNumberGenerator.GetBytes(300_000);
        File.WriteAllBytes(Path.Combine(server.InstallersDir, "AncientDesk-Setup.exe"), installerBytes);
        // The test's own key pair, handed in through its own product configuration: an update
        // signature is no licence check, and the shipped key stays empty.
        var generator = new Ed25519KeyPairGenerator();
        generator.Init(new Ed25519KeyGenerationParameters(new SecureRandom()));
        var keys = generator.GenerateKeyPair();
        var signer = new Ed25519Signer();
        signer.Init(true, keys.Private);
        signer.BlockUpdate(installerBytes, 0, installerBytes.Length);
        var signature = Convert.ToBase64String(signer.GenerateSignature());
        var publicKey = Convert.ToBase64String(((Ed25519PublicKeyParameters)keys.Public).GetEncoded());
        // UpdateService is built directly rather than from the container, so the test key stands
        // in for the product public key.
        var update = new UpdateService(new Ed25519SignatureVerifier(), new TestKeyProduct(publicKey));
        var manifest = (await update.CheckForUpdateAsync()).Manifest!;
        var installer = Path.Combine(root, "setup.exe");

        // The stub cannot sign: right SHA-256, no signature.
        Assert.False(await update.DownloadAndVerifyAsync(manifest, installer));
        Assert.False(File.Exists(installer));
        // A valid signature with a wrong SHA-256 is refused too, and a refused download leaves no
        // file at the target.
        Assert.False(await update.DownloadAndVerifyAsync(manifest with { Signature = signature, Sha256 = new string('0', 64) }, installer));
        Assert.False(File.Exists(installer));

        var progress = new Fractions();
        // With both checks passing the file is kept byte for byte, and every reported fraction
        // lies between 0 and 1, the last being exactly 1.0.
        Assert.True(await update.DownloadAndVerifyAsync(manifest with { Signature = signature }, installer, progress));
        Assert.Equal(installerBytes, File.ReadAllBytes(installer));
        Assert.All(progress, f => Assert.InRange(f, 0, 1));
        Assert.Equal(1.0, progress[^1]);

        // That key, in that replacement configuration, still verifies no licence token.
        var claims = JsonSerializer.SerializeToUtf8Bytes(new { license_type = "full", product_code = "AncientDesk" });
        // The same private key signs licence-style claims, joined as Base64Url claims, a dot and
        // the Base64Url signature.
        signer.Init(true, keys.Private);
        signer.BlockUpdate(claims, 0, claims.Length);
        var token = Base64Url.EncodeToString(claims) + "." + Base64Url.EncodeToString(signer.GenerateSignature());
        var licences = new LicenseTokenVerifier(new Ed25519SignatureVerifier(), new TestKeyProduct(publicKey), TimeProvider.System);
        // The verifier rejects the token with code invalid_license even though its signature
        // matches the configured key.
        Assert.Equal("invalid_license", Assert.Throws<LicenseRejectedException>(() => licences.Verify(token)).Code);
    }

    /// <summary>
    /// Records each reported progress value in order, so the test can inspect the range and the
    /// last value.
    /// </summary>
    private sealed class Fractions : List<double>, IProgress<double>
    {
        public void Report(double value) => Add(value);
    }

    /// <summary>
    /// Reads the product configuration from the real files, then overwrites PublicKey with the test
    /// key on each Get.
    /// </summary>
    private sealed class TestKeyProduct(string publicKey) : IProductConfigProvider
    {
        private readonly ProductConfigProvider _files = new(new AppPaths());
        public ProductConfig Get()
        {
            var config = _files.Get();
            config.PublicKey = publicKey;
            return config;
        }
    }
}
