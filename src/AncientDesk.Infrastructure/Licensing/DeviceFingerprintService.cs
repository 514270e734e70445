using System.Security.Cryptography;
using System.Text;
using AncientDesk.Core.Licensing;

namespace AncientDesk.Infrastructure.Licensing;

/// <summary>
/// A stable identifier of this machine: a SHA-256 of the operating system's machine id, the machine
/// name and the platform. Nothing personal leaves the device, only the hash.
/// </summary>
public class DeviceFingerprintService : IDeviceFingerprintService
{
    private string? _fingerprint;

    public string Fingerprint() => _fingerprint ??= Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(
        string.Join("|", MachineId(), Environment.MachineName, Environment.OSVersion.Platform)))).ToLowerInvariant();

    private static string MachineId()
    {
        try
        {
            if (OperatingSystem.IsWindows())
                return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string ?? "";
            foreach (var file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                if (File.Exists(file)) return File.ReadAllText(file).Trim();
        }
        catch (Exception)
        {
            // Without a readable id the machine name alone still tells devices apart.
        }
        return "";
    }
}
