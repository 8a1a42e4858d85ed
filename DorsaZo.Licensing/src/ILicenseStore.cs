namespace DorsaZo.Licensing;

/// <summary>Read/write access to the persisted trial/license material.</summary>
public interface ILicenseStore
{
    /// <summary>Trial start recorded in the file the app writes, or <see langword="null"/> if it is absent or unreadable.</summary>
    DateTimeOffset? ReadTrialFile();

    /// <summary>Trial start recorded in the registry, or <see langword="null"/> if it is absent or unreadable.</summary>
    DateTimeOffset? ReadTrialRegistry();

    /// <summary>Persists the trial start to both the file and the registry.</summary>
    void WriteTrialStartedAt(DateTimeOffset startedAt);

    /// <summary>The persisted license, or <see langword="null"/> if none is stored.</summary>
    LicenseRecord? ReadLicense();

    /// <summary>Persists the given license.</summary>
    void WriteLicense(LicenseRecord record);

    /// <summary>Removes the persisted license; the trial commitments are left intact.</summary>
    void DeleteLicense();

    /// <summary>Whether the user has accepted the <see cref="Eula"/>.</summary>
    bool IsEulaAccepted();

    /// <summary>Records that the user has accepted the <see cref="Eula"/>.</summary>
    void AcceptEula();
}
