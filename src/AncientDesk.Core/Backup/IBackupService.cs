/*
 * Creates backups, reports the last backup time, and restores from a zip file.
 */
namespace AncientDesk.Core.Backup;

public interface IBackupService
{
    Task<string> CreateBackupAsync(CancellationToken ct = default);
    DateTime? LastBackupAt();
    Task RestoreAsync(string zipPath, CancellationToken ct = default);
}
