/*
 * Builds the application's dependency-injection container in one synchronous call. It first sets
 * up storage paths, initializes the databases and points the static image roots of the image
 * resolver and PDF generator at the images folder. It then registers two SQLite contexts, the
 * domain, licensing and update services, the UI services and the view models. Before returning, it
 * resolves the license engine and waits for its initialization, so callers get a provider whose
 * licensing state is already loaded.
 */
using AncientDesk.App.Services;
using AncientDesk.App.ViewModels;
using AncientDesk.Core.Backup;
using AncientDesk.Core.Catalogue;
using AncientDesk.Core.Collection;
using AncientDesk.Core.Dashboard;
using AncientDesk.Core.Licensing;
using AncientDesk.Core.Export;
using AncientDesk.Core.Images;
using AncientDesk.Core.Product;
using AncientDesk.Core.Recognition;
using AncientDesk.Core.Settings;
using AncientDesk.Core.Vision;
using AncientDesk.Core.Trays;
using AncientDesk.Core.Update;
using AncientDesk.Data;
using AncientDesk.Infrastructure;
using AncientDesk.Infrastructure.Licensing;
using AncientDesk.Services.Catalogue;
using AncientDesk.Services.Collection;
using AncientDesk.Services.Dashboard;
using AncientDesk.Services.Export;
using AncientDesk.Services.Search;
using AncientDesk.Services.Trays;
using AncientDesk.Core.Pdf;
using AncientDesk.Pdf;
using AncientDesk.Core.Search;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace AncientDesk.App.Bootstrap;

public static class ServiceConfiguration
{
    public static IServiceProvider Build()
    {
        // This one AppPaths instance is also registered as a singleton below, so every consumer
        // reads the same directory and database locations.
        var paths = new AppPaths(null);
        // Runs before the container exists, so the initializer works from the paths directly
        // rather than through injected contexts.
        AppDatabaseInitializer.Initialize(paths);
        // These are static settings, not injected values, so they must be assigned before anything
        // resolves paths or generates PDFs.
        ImagePathResolver.ImagesRoot = paths.ImagesDir;
        CoinPdfGenerator.ImagesRoot = paths.ImagesDir;

        var services = new ServiceCollection();
        services.AddSingleton(paths);
        // Each resolution yields a fresh context, while the options, including the connection
        // string built from the catalogue path, are built once and shared.
        services.AddDbContext<CatalogDbContext>(
            o => o.UseSqlite("Data Source=" + paths.CatalogDatabase),
            contextLifetime: ServiceLifetime.Transient,
            optionsLifetime: ServiceLifetime.Singleton);
        // The user database gets the same lifetimes but its own file and context type, separate
        // from the catalogue.
        services.AddDbContext<UserDbContext>(
            o => o.UseSqlite("Data Source=" + paths.UserDatabase),
            contextLifetime: ServiceLifetime.Transient,
            optionsLifetime: ServiceLifetime.Singleton);

        // Transient services are recreated on every resolution, so each one receives its own new
        // context instance.
        services.AddTransient<CoinTypeResolver>();
        services.AddTransient<ISearchService, CoinSearchService>();
        services.AddTransient<IDashboardService, DashboardService>();
        services.AddTransient<ITickerInsightsService, TickerInsightsService>();
        services.AddTransient<ICatalogueService, CatalogueService>();
        services.AddTransient<IWishlistService, WishlistService>();
        services.AddTransient<ICollectionService, CollectionService>();
        services.AddTransient<IExportService, CsvExportService>();
        services.AddSingleton<IImageStorage, ImageStorage>();
        services.AddSingleton<IImageCropper, ImageCropper>();
        services.AddSingleton<IImageBackgroundRemover, ImageBackgroundRemover>();
        services.AddSingleton<ICoinRecognitionService, CoinRecognitionService>();
        services.AddSingleton<ISettingsStore, SettingsStore>();
        services.AddSingleton<IVisionIdentificationService, VisionIdentificationService>();
        // A factory is used here, but it still passes in the same singleton settings store that
        // other services receive.
        services.AddSingleton<LanguageService>(sp => new LanguageService(sp.GetRequiredService<ISettingsStore>()));
        services.AddSingleton<IProductConfigProvider, ProductConfigProvider>();
        // Registering the system clock lets services take TimeProvider as a dependency instead of
        // reading the clock directly.
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<IDeviceFingerprintService, DeviceFingerprintService>();
        services.AddSingleton<ISignatureVerifier, Ed25519SignatureVerifier>();
        services.AddSingleton<ILicenseTokenVerifier, LicenseTokenVerifier>();
        services.AddSingleton<ILicenseStore, LicenseStore>();
        services.AddSingleton<ILicenseServerClient, HttpLicenseServerClient>();
        services.AddSingleton<ILicenseEngine, LicenseEngine>();
        services.AddSingleton<LicenseGate>();
        services.AddSingleton<TickerService>();
        services.AddSingleton<IBaseUpdateService, BaseUpdateService>();
        services.AddSingleton<IUpdateService, AncientDesk.Infrastructure.Updater.UpdateService>();
        services.AddSingleton<AppUpdateInstaller>();
        services.AddSingleton<AppUpdatePrompt>();
        services.AddSingleton<IBackupService, BackupService>();
        services.AddSingleton<ICoinPdfGenerator, CoinPdfGenerator>();
        services.AddTransient<ITrayService, TrayService>();

        services.AddSingleton<NavigationService>();
        services.AddSingleton<DialogService>();
        services.AddSingleton<NotificationService>();

        services.AddTransient<DashboardViewModel>();
        services.AddTransient<CatalogueViewModel>();
        services.AddTransient<IdentifyViewModel>();
        services.AddTransient<CollectionViewModel>();
        services.AddTransient<ImportExportViewModel>();
        services.AddTransient<StatisticsViewModel>();
        services.AddTransient<WishlistViewModel>();
        services.AddTransient<SettingsViewModel>();
        services.AddTransient<TraysViewModel>();
        services.AddTransient<ProvenanceViewModel>();
        services.AddTransient<ExchangesViewModel>();
        // Page view models are transient and are rebuilt on each resolution, while the main window
        // view model stays a single shared instance.
        services.AddSingleton<MainWindowViewModel>();

        var provider = services.BuildServiceProvider();
        // The engine resolved here is the singleton registered above. GetResult rethrows the
        // original exception, so a failed initialization escapes Build and no provider is
        // returned.
        provider.GetRequiredService<ILicenseEngine>().InitializeAsync(default).GetAwaiter().GetResult();
        return provider;
    }
}
