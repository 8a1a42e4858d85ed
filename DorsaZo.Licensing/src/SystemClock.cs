namespace DorsaZo.Licensing;

/// <summary>Real system clock. Replace with a fake in tests.</summary>
public sealed class SystemClock : IClock
{
    /// <inheritdoc />
    public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
}
