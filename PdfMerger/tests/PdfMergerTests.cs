/*
 * Tests the static merge on PDFs generated per test, the Merge button's dependence on the license
 * state, and the EULA dialog's Accept button. Each instance works in its own temporary folder and
 * registry key and removes both in Dispose. Controls are found by walking the whole control tree
 * and matching on text or type.
 */
using System.Net.Http;
using DorsaZo.Licensing;
using Microsoft.Win32;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace PdfMerger.Tests;

// WinForms under Mono needs a display: run under xvfb-run.
public sealed class PdfMergerTests : IDisposable
{
    /// <summary>
    /// The folder is created at construction, so Pdf can save at once and Dispose can delete
    /// without checking.
    /// </summary>
    private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "PdfMergerTests", Guid.NewGuid().ToString("N"))).FullName;

    private readonly string _key = @"Software\PdfMergerTests\" + Guid.NewGuid().ToString("N");

    public void Dispose()
    {
        // Passing false lets tests that never touch the registry dispose without error.
        Registry.CurrentUser.DeleteSubKeyTree(_key, false);
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Depth-first and recursive, so buttons nested inside panels are found too.
    /// </summary>
    private static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(child => All(child).Prepend(child));

    /// <summary>A PDF whose pages have the given widths, so their order can be told apart.</summary>
    private string Pdf(string name, params int[] widths)
    {
        using var document = new PdfDocument();
        // Each page gets a distinct width so the merged order can be read back from the widths.
        foreach (var width in widths) document.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(width);
        var path = Path.Combine(_folder, name);
        document.Save(path);
        return path;
    }

    [Fact]
    public void MergeWritesAllPagesInOrder()
    {
        var target = Path.Combine(_folder, "merged.pdf");
        MainForm.Merge([Pdf("a.pdf", 100, 200), Pdf("b.pdf", 300, 400, 500)], target);

        using var merged = PdfReader.Open(target, PdfDocumentOpenMode.Import);
        // The cast to int is exact because every width was given in whole points.
        Assert.Equal([100, 200, 300, 400, 500], merged.Pages.Cast<PdfPage>().Select(page => (int)page.Width.Point));
    }

    [Fact]
    public void MergeReportsAFileThatIsNotAPdf()
    {
        var text = Path.Combine(_folder, "notes.pdf");
        // Plain text with a .pdf name makes PdfReader fail, and Merge must name this file in its
        // exception.
        File.WriteAllText(text, "not a PDF");

        var error = Assert.Throws<InvalidDataException>(() => MainForm.Merge([Pdf("a.pdf", 100), text], Path.Combine(_folder, "merged.pdf")));
        Assert.Contains("notes.pdf", error.Message);
    }

    [Fact]
    public void MergeIsUnavailableWhenTheTrialHasExpired()
    {
        var store = new LicenseStore(_folder, _key);
        // Uses the real clock; a start 15 days back is past the 14-day trial the manager tests
        // rely on.
        store.WriteTrialStartedAt(DateTimeOffset.UtcNow.AddDays(-15));
        // Evaluate never sends a request, so the client needs no base address.
        var licensing = new LicenseManager(new LicenseOptions { ProductName = "DorsaZo" }, store, new SystemClock(), new HttpClient());
        var state = licensing.Evaluate();

        using var form = new MainForm(licensing, state);
        Assert.Equal(LicenseKind.Expired, state.Kind);
        // Single also asserts that exactly one control is labelled Merge.
        Assert.False(All(form).Single(control => control.Text == "Merge").Enabled);
        Assert.Contains(All(form), control => control.Text == state.StatusText);
    }

    [Fact]
    public void EulaAcceptIsEnabledOnlyWhileTheBoxIsTicked()
    {
        using var dialog = new EulaDialog();
        var box = All(dialog).OfType<CheckBox>().Single();
        var accept = All(dialog).Single(control => control.Text == "Accept");

        // Toggling the box on and off again shows that Accept follows the box both ways, not just
        // once.
        Assert.False(accept.Enabled);
        box.Checked = true;
        Assert.True(accept.Enabled);
        box.Checked = false;
        Assert.False(accept.Enabled);
    }
}
