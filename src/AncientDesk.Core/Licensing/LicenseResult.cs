namespace AncientDesk.Core.Licensing;

/// <summary>Outcome of a licence operation; the message is always shown to the user.</summary>
public sealed record LicenseResult(bool Success, string Message)
{
    public static LicenseResult Ok(string message) => new(true, message);
    public static LicenseResult Fail(string message) => new(false, message);
}
