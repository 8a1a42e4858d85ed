/*
 * Keeps the licensing state for the current user in one folder: a trial-start file, a license
 * record as JSON and an EULA marker, with the trial start also mirrored into a registry value
 * under HKCU. Reads turn access, IO and unparseable content into null, so the manager treats a
 * damaged entry the same as a missing one. Writes create the folder first and let their exceptions
 * reach the caller. Timestamps are written in the round-trip "o" format with invariant culture and
 * parsed back the same way, so a written instant reads back equal.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.Win32;

namespace DorsaZo.Licensing;

/// <summary>
/// The one well-known DorsaZo store shared by every product: files in a DorsaZo folder under the
/// user's local application data, and the trial start also under HKCU\Software\DorsaZo. Tests pass
/// a folder and a key of their own.
/// </summary>
public sealed class LicenseStore(string? folder = null, string registryKey = @"Software\DorsaZo") : ILicenseStore
{
    /// <summary>
    /// Name of the registry value that holds the trial start as text.
    /// </summary>
    private const string TrialValue = "TrialStartedAt";

    /// <summary>
    /// With no folder given, the default sits under LocalApplicationData; the tests pass a
    /// temporary folder instead.
    /// </summary>
    private readonly string _folder = folder
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DorsaZo");

    /// <inheritdoc />
    public DateTimeOffset? ReadTrialFile() => Parse(ReadFile("trial"));

    /// <inheritdoc />
    public DateTimeOffset? ReadTrialRegistry()
    {
        try
        {
            // OpenSubKey gives null when the key is absent, and the null-conditional then passes
            // null to Parse, which yields null.
            using var key = Registry.CurrentUser.OpenSubKey(registryKey);
            // A value stored as any type other than string fails the "as string" cast and also
            // reads as no trial start.
            return Parse(key?.GetValue(TrialValue) as string);
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public void WriteTrialStartedAt(DateTimeOffset startedAt)
    {
        // The same text goes to both places, so on the next Evaluate both parse to the same
        // instant and the manager sees no need to write them back.
        var text = startedAt.ToString("o", CultureInfo.InvariantCulture);
        WriteFile("trial", text);
        // CreateSubKey opens the key if it exists and creates it otherwise.
        using var key = Registry.CurrentUser.CreateSubKey(registryKey);
        key.SetValue(TrialValue, text);
    }

    /// <inheritdoc />
    public LicenseRecord? ReadLicense()
    {
        try
        {
            // A missing file gives null, and so does malformed JSON through the catch below, so a
            // corrupt license counts as no license and Evaluate falls back to the trial.
            return ReadFile("license.json") is { } json ? JsonSerializer.Deserialize<LicenseRecord>(json) : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <inheritdoc />
    public void WriteLicense(LicenseRecord record) => WriteFile("license.json", JsonSerializer.Serialize(record));

    /// <inheritdoc />
    public void DeleteLicense() => File.Delete(Path.Combine(_folder, "license.json"));

    /// <inheritdoc />
    public bool IsEulaAccepted() => File.Exists(Path.Combine(_folder, "eula-accepted"));

    /// <inheritdoc />
    public void AcceptEula() => WriteFile("eula-accepted", DateTimeOffset.UtcNow.ToString("o", CultureInfo.InvariantCulture));

    private string? ReadFile(string name)
    {
        try
        {
            // A missing file or folder throws FileNotFoundException or DirectoryNotFoundException,
            // both IOExceptions, and so reads as null.
            return File.ReadAllText(Path.Combine(_folder, name));
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or IOException)
        {
            return null;
        }
    }

    private void WriteFile(string name, string text)
    {
        // CreateDirectory does nothing if the folder exists; it is needed before the first write
        // of any file.
        Directory.CreateDirectory(_folder);
        File.WriteAllText(Path.Combine(_folder, name), text);
    }

    /// <summary>
    /// TryParse returns false for null and for unreadable text, so both give null, which Evaluate
    /// treats as that copy of the trial start being absent.
    /// </summary>
    private static DateTimeOffset? Parse(string? text) =>
        DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value) ? value : null;
}
