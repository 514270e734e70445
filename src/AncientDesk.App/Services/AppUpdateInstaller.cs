using System.Diagnostics;
using Avalonia.Controls.ApplicationLifetimes;

namespace AncientDesk.App.Services;

/// <summary>Launches the downloaded installer in <c>/UPDATE=1</c> (Inno restarts the app)
/// then lets the caller shut down.</summary>
public sealed class AppUpdateInstaller
{
    /// <summary>Inno update mode arguments:
    /// <c>/SILENT /SP- /NORESTART /CLOSEAPPLICATIONS /NOFORCECLOSEAPPLICATIONS /UPDATE=1</c>.</summary>
    public const string Arguments = "/SILENT /SP- /NORESTART /CLOSEAPPLICATIONS /NOFORCECLOSEAPPLICATIONS /UPDATE=1";

    /// <summary>Starts the installer with <see cref="Arguments"/> and shuts the app
    /// down cleanly — no forced process kill.</summary>
    public void InstallAndExit(string installerPath)
    {
        // Fail before starting anything, so a missing download never shuts the app down.
        if (!File.Exists(installerPath))
            throw new FileNotFoundException("Installateur introuvable.", installerPath);

        var psi = new ProcessStartInfo(installerPath)
        {
            Arguments = Arguments,
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(installerPath)
        };
        // The Process handle is only needed to check that the installer started; disposing it does
        // not stop the installer.
        using (Process.Start(psi) ?? throw new InvalidOperationException("L'installateur n'a pas démarré."))
        {
            // Let Inno restart the app; a graceful shutdown then (fall back to Exit).
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                desktop.Shutdown();
            else
                Environment.Exit(0);
        }
    }

    /// <summary>Destination folder of the update download
    /// (user AppData, no elevation).</summary>
    public static string DownloadDirectory => Path.Combine(Environment.GetFolderPath(
        Environment.SpecialFolder.LocalApplicationData), "AncientDesk", "updates");
}
