namespace DorsaZo.Licensing;

/// <summary>
/// Per-product wiring for the licensing client. Create one per application.
/// </summary>
public sealed class LicenseOptions
{
    /// <summary>
    /// Suite-wide. Must match the server's Licensing:ProductName, otherwise
    /// key verification fails with PRODUCT_MISMATCH. One key covers every
    /// DorsaZo product.
    /// </summary>
    public required string ProductName { get; init; }

    /// <summary>
    /// Identity reported on deactivate, so the server can tell which of the
    /// hardware-hash's devices an operator deactivated. Per machine, not per
    /// product: activation is at machine level. Defaults to
    /// <see cref="MachineIdentity.InstanceName"/>; override only to substitute
    /// an operator-chosen alias.
    /// </summary>
    public string? InstanceName { get; init; }

    /// <summary>How long an unlicensed install may run before it is blocked.</summary>
    public TimeSpan TrialLength { get; init; } = TimeSpan.FromDays(14);

    /// <summary>How long the app keeps working after a hard verification failure.</summary>
    public TimeSpan GracePeriod { get; init; } = TimeSpan.FromDays(14);
}
