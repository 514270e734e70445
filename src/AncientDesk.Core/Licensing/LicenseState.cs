namespace AncientDesk.Core.Licensing;

/// <summary>
/// Snapshot of the licence as the engine last computed it; the default is locked.
/// </summary>
public sealed record LicenseState
{
    public static LicenseState Locked { get; } = new();

    public LicenseMode Mode { get; init; } = LicenseMode.Locked;
    public bool TrialExpired { get; init; }
    /// <summary>UTC end of a trial (or of a time-limited licence); null when it does not expire.</summary>
    public DateTime? ExpiresAt { get; init; }
    public string? Email { get; init; }
    public string? LicenseType { get; init; }
    public string? Notice { get; init; }
    public int ActiveDevices { get; init; }
    public int MaxDevices { get; init; }
    /// <summary>UTC time of the last successful server validation.</summary>
    public DateTime? LastValidationAt { get; init; }

    /// <summary>Full, or a trial that has not expired.</summary>
    public bool IsUnlocked => Mode == LicenseMode.Full || (Mode == LicenseMode.Trial && !TrialExpired);

    /// <summary>Whole days left until <see cref="ExpiresAt"/> (never negative); null without an expiry.</summary>
    public int? TrialDaysLeft(DateTime utcNow) =>
        ExpiresAt is { } end ? Math.Max(0, (int)Math.Ceiling((end - utcNow).TotalDays)) : null;
}
