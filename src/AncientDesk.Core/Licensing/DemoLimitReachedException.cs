/*
 * Exception for reaching the demo collection limit; Limit keeps the number for callers.
 */
namespace AncientDesk.Core.Licensing;

public class DemoLimitReachedException : Exception
{
    public int Limit { get; }
    public DemoLimitReachedException(int limit)
        : base($"La version démo est limitée à {limit} pièces dans la collection.")
    {
        Limit = limit;
    }
}
