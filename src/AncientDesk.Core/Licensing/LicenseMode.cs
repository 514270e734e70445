/*
 * Licensing tiers; Locked is zero, so an unset mode defaults to Locked.
 */
namespace AncientDesk.Core.Licensing;

public enum LicenseMode
{
    Locked = 0,
    Trial,
    Full
}
