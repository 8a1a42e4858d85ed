namespace DorsaZo.Licensing;

/// <summary>
/// Wall-clock abstraction so the clock-tamper heuristic is testable.
/// Real timestamps everywhere; never boot-relative tick counters.
/// </summary>
public interface IClock
{
    /// <summary>The current UTC time.</summary>
    DateTimeOffset UtcNow { get; }
}
