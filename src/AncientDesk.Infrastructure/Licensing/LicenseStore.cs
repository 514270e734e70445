using System.Text.Json;
using AncientDesk.Core.Licensing;

namespace AncientDesk.Infrastructure.Licensing;

/// <summary>The raw licence token and the server's last answers, as license.json in the data folder.</summary>
public class LicenseStore : ILicenseStore
{
    private readonly AppPaths _paths;
    public LicenseStore(AppPaths paths) => _paths = paths;

    public StoredLicense Load()
    {
        try
        {
            if (File.Exists(_paths.LicenseFile))
                return JsonSerializer.Deserialize<StoredLicense>(File.ReadAllText(_paths.LicenseFile)) ?? StoredLicense.Empty;
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // An unreadable file counts as no licence.
        }
        return StoredLicense.Empty;
    }

    public void Save(StoredLicense license)
    {
        Directory.CreateDirectory(_paths.Root);
        File.WriteAllText(_paths.LicenseFile, JsonSerializer.Serialize(license));
    }

    public void Clear()
    {
        if (File.Exists(_paths.LicenseFile)) File.Delete(_paths.LicenseFile);
    }
}
