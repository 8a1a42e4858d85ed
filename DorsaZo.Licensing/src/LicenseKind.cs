namespace DorsaZo.Licensing;

/// <summary>How an install may currently use the application, as decided by <see cref="LicenseManager.Evaluate"/>.</summary>
public enum LicenseKind
{
    /// <summary>No valid license and the trial period has not ended.</summary>
    Trial,
    /// <summary>A valid license (online or a cryptographically valid offline lease) is present.</summary>
    Licensed,
    /// <summary>Verification has failed or has been overridden, but still inside the grace window.</summary>
    Grace,
    /// <summary>Trial and grace have both elapsed without a valid license.</summary>
    Expired,
}
