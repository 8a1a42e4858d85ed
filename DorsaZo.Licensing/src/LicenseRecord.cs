/*
 * Immutable license record with value equality; LastFailureUtc may be null, LastSuccessUtc may
 * not.
 */
namespace DorsaZo.Licensing;

public sealed record LicenseRecord(
    string Key,
    string InstanceId,
    string ProductName,
    DateTimeOffset LastSuccessUtc,
    DateTimeOffset? LastFailureUtc);
