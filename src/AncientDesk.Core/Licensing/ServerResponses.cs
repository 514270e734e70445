namespace AncientDesk.Core.Licensing;

/// <summary>Answer of the licence server to an activation.</summary>
public sealed record ServerActivation(string Token, int ActiveDevices, int MaxDevices);

/// <summary>Answer of the licence server to a validation.</summary>
public sealed record ServerValidation(bool Valid, int ActiveDevices, int MaxDevices, string? Notice);
