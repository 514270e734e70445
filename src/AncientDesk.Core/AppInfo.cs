namespace AncientDesk.Core;

/// <summary>Single source of truth for product identity strings.</summary>
public static class AppInfo
{
    /// <summary>
    /// Product identity strings live here only, so UI, update checks and licensing agree on the
    /// same values.
    /// </summary>
    public const string ProductName = "AncientDesk";
    public const string Version = "0.2.3";
    public const string UpdateEndpoint = "https://downloads.example/installers/manifests/AncientDesk-latest.json";
}
