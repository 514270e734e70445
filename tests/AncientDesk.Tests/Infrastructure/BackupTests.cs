/*
 * Checks a backup round trip: after a backup, the user database is changed and a collection image
 * is deleted, and restoring the archive must bring both back as they were and leave a recorded
 * last-backup time.
 */
using AncientDesk.App.Bootstrap;
using AncientDesk.Core.Backup;
using AncientDesk.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace AncientDesk.Tests.Infrastructure;

public class BackupTests
{
    [Fact]
    public async Task Backup_then_restore_brings_back_the_user_database_and_collection_images()
    {
        TestSetup.NewDataRoot();
        var services = ServiceConfiguration.Build();
        var paths = services.GetRequiredService<AppPaths>();
        var backup = services.GetRequiredService<IBackupService>();
        paths.EnsureDirectories();
        var image = Path.Combine(paths.CollectionImagesDir, "coin.jpg");
        File.WriteAllText(paths.UserDatabase, "collection v1");
        File.WriteAllText(image, "photo");

        var zip = await backup.CreateBackupAsync();
        Assert.NotNull(backup.LastBackupAt());
        // Changing the database and removing the image after the backup makes the later asserts
        // prove the restore, not leftover files.
        File.WriteAllText(paths.UserDatabase, "collection v2");
        File.Delete(image);
        await backup.RestoreAsync(zip);

        Assert.Equal("collection v1", File.ReadAllText(paths.UserDatabase));
        Assert.Equal("photo", File.ReadAllText(image));
    }
}
