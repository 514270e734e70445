namespace AncientDesk.Core.Licensing;

/// <summary>The licence server could not be reached or answered with a server error; the message is translated.</summary>
public class LicenseServerUnavailableException : Exception
{
    public LicenseServerUnavailableException(string message) : base(message) { }
}

/// <summary>The licence server refused the request; Code is the server's error code, the message is translated.</summary>
public class LicenseRejectedException : Exception
{
    public string Code { get; }
    public LicenseRejectedException(string code, string message) : base(message) => Code = code;
}
