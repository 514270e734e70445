namespace AncientDesk.Core.Licensing;

/// <summary>
/// The fingerprint is what license activation binds a device slot to.
/// </summary>
public interface IDeviceFingerprintService
{
    /// <summary>
    /// Stable identifier of the current device.
    /// </summary>
    string Fingerprint();
}
