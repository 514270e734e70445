namespace AncientDesk.Core.Licensing;

/// <summary>
/// Backend for the stored raw license token.
/// </summary>
public interface ILicenseStore
{
    /// <summary>
    /// Load always returns a StoredLicense value rather than null.
    /// </summary>
    StoredLicense Load();
    void Save(StoredLicense license);
    /// <summary>
    /// Removes the stored token.
    /// </summary>
    void Clear();
}
