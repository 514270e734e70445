using AncientDesk.Core.Backup;
using AncientDesk.Core.Images;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Product;
using AncientDesk.Core.Recognition;
using AncientDesk.Core.Settings;
using AncientDesk.Core.Update;
using AncientDesk.Core.Vision;
using AncientDesk.Infrastructure;
using AncientDesk.Infrastructure.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.Tests.Support;

/// <summary>
/// The Infrastructure part of the service provider, registered as ServiceConfiguration.Build does
/// (the app project is not referenced here). Call after TestSetup.NewDataRoot().
/// </summary>
internal static class InfraServices
{
    public static ServiceProvider Build(Action<IServiceCollection>? replace = null)
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(null));
        services.AddSingleton<IImageStorage, ImageStorage>();
        services.AddSingleton<IImageCropper, ImageCropper>();
        services.AddSingleton<IImageBackgroundRemover, ImageBackgroundRemover>();
        services.AddSingleton<ICoinRecognitionService, CoinRecognitionService>();
        services.AddSingleton<ISettingsStore, SettingsStore>();
        services.AddSingleton<IVisionIdentificationService, VisionIdentificationService>();
        services.AddSingleton<IProductConfigProvider, ProductConfigProvider>();
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<IDeviceFingerprintService, DeviceFingerprintService>();
        services.AddSingleton<ISignatureVerifier, Ed25519SignatureVerifier>();
        services.AddSingleton<ILicenseTokenVerifier, LicenseTokenVerifier>();
        services.AddSingleton<ILicenseStore, LicenseStore>();
        services.AddSingleton<ILicenseServerClient, HttpLicenseServerClient>();
        services.AddSingleton<ILicenseEngine, LicenseEngine>();
        services.AddSingleton<IBaseUpdateService, BaseUpdateService>();
        services.AddSingleton<IUpdateService, AncientDesk.Infrastructure.Updater.UpdateService>();
        services.AddSingleton<IBackupService, BackupService>();
        replace?.Invoke(services);
        var provider = services.BuildServiceProvider();
        provider.GetRequiredService<ILicenseEngine>().InitializeAsync(default).GetAwaiter().GetResult();
        return provider;
    }
}
