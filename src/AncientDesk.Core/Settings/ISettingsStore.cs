/*
 * Loads and saves the application settings as one whole object.
 */
namespace AncientDesk.Core.Settings;

public interface ISettingsStore
{
    AppSettings Load();
    void Save(AppSettings settings);
}
