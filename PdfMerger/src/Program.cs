using System.Configuration;
using System.Net.Http;
using DorsaZo.Licensing;

namespace PdfMerger;

internal static class Program
{
    /// <summary>Asks for the EULA on first start, decides the license state and opens the main window.</summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        var store = new LicenseStore();
        var http = new HttpClient { BaseAddress = new Uri(ConfigurationManager.AppSettings["LicenseServer"]) };
        var licensing = new LicenseManager(new LicenseOptions { ProductName = "DorsaZo" }, store, new SystemClock(), http);

        if (!store.IsEulaAccepted())
        {
            using var eula = new EulaDialog();
            // Decline, Escape and the close box all end the program.
            if (eula.ShowDialog() != DialogResult.OK) return;
            store.AcceptEula();
        }

        // A stored license is verified first; VerifyAsync's result already carries the evaluated state.
        var state = store.ReadLicense() is null ? licensing.Evaluate() : Task.Run(licensing.VerifyAsync).Result.State;
        Application.Run(new MainForm(licensing, state));
    }
}
