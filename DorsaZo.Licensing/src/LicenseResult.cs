namespace DorsaZo.Licensing;

/// <summary>
/// Outcome of a call to the license server. <paramref name="Error"/> is a readable reason when
/// <paramref name="Success"/> is false; <paramref name="State"/> is the state after the call either way.
/// </summary>
public sealed record LicenseResult(bool Success, string? Error, LicenseState State);
