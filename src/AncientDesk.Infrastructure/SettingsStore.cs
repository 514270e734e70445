using System.Text.Json;
using AncientDesk.Core.Settings;

namespace AncientDesk.Infrastructure;

/// <summary>User settings as settings.json in the data folder; a missing or unreadable file gives the defaults.</summary>
public class SettingsStore : ISettingsStore
{
    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
    private readonly AppPaths _paths;
    public SettingsStore(AppPaths paths) => _paths = paths;

    public AppSettings Load()
    {
        try
        {
            if (File.Exists(_paths.SettingsFile))
                return JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(_paths.SettingsFile), Json) ?? new AppSettings();
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // A damaged file must not stop the app; the next Save writes a fresh one.
        }
        return new AppSettings();
    }

    public void Save(AppSettings settings)
    {
        Directory.CreateDirectory(_paths.Root);
        File.WriteAllText(_paths.SettingsFile, JsonSerializer.Serialize(settings, Json));
    }
}
