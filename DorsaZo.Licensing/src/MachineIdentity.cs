using Microsoft.Win32;

namespace DorsaZo.Licensing;

/// <summary>
/// Operator-facing device identity: the machine's name plus its stable
/// Windows GUID, so a seat in the server's management view is recognisable
/// rather than an anonymous hash.
/// </summary>
public static class MachineIdentity
{
    /// <summary>Machine name and Windows machine GUID, capped to the 255 chars the server stores.</summary>
    public static string InstanceName()
    {
        var name = Environment.MachineName;
        var guid = ReadMachineGuid();
        // Without a readable GUID the bare machine name is used, never an empty "()" suffix.
        var identity = string.IsNullOrWhiteSpace(guid) ? name : name + " (" + guid + ")";
        // Server stores at most 255 characters, so longer identities are truncated; the GUID
        // suffix is cut first, e.g. a 250-char machine name keeps only " (" and three GUID
        // characters.
        return identity.Length <= 255 ? identity : identity[..255];
    }

    private static string ReadMachineGuid()
    {
        try
        {
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A missing key, missing value or non-string value all yield an empty string.
            return key?.GetValue("MachineGuid") as string ?? "";
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            return "";
        }
    }
}
