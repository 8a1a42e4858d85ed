using System.Reflection;

namespace PdfMerger;

/// <summary>
/// Surfaces the assembly's informational version for the License dialog.
/// Strips any <c>+&lt;sha&gt;</c> build-metadata suffix so the operator
/// sees a clean version string.
/// </summary>
internal static class AppVersion
{
    /// <summary>
    /// Version shown by the About dialog, never null or blank.
    /// </summary>
    public static string Current
    {
        get
        {
            var info = Assembly.GetExecutingAssembly()
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
            // A missing or blank attribute falls back to "0.0.0".
            if (string.IsNullOrWhiteSpace(info)) return "0.0.0";
            var plus = info.IndexOf('+');
            // Cuts at the first '+', so "1.4.2+abc123" shows as "1.4.2".
            return plus < 0 ? info : info[..plus];
        }
    }
}
