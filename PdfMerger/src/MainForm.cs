/*
 * Shows the list of PDFs to merge, merges them through PdfSharp and displays the license state.
 * The state comes in through the constructor and is replaced by LicenseDialog's State after About
 * closes. ApplyState is the one place that sets the status text and whether Merge is enabled.
 * Merge is static and touches no controls, so tests call it directly. List order is merge order.
 */
using DorsaZo.Licensing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace PdfMerger;

/// <summary>
/// Main window: the PDF files to merge, in the order added, and the license state. Merge is
/// unavailable once the trial has expired (EULA §2).
/// </summary>
internal sealed class MainForm : Form
{
    /// <summary>
    /// Shared by the open and the save dialogs.
    /// </summary>
    private const string PdfFilter = "PDF files (*.pdf)|*.pdf";

    private readonly LicenseManager _licensing;
    private readonly ListBox _files = new() { Dock = DockStyle.Fill, HorizontalScrollbar = true };
    private readonly Label _status = new() { Dock = DockStyle.Bottom, Height = 28, TextAlign = ContentAlignment.MiddleLeft };
    private readonly Button _merge = new() { Text = "Merge", Width = 96 };
    /// <summary>
    /// Passed to LicenseDialog so the dialog starts from what the window shows.
    /// </summary>
    private LicenseState _state;

    public MainForm(LicenseManager licensing, LicenseState state)
    {
        _licensing = licensing;
        _state = state;

        Text = "PdfMerger";
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(560, 340);
        Font = new Font("Segoe UI", 9F);
        Padding = new Padding(12, 12, 0, 0);

        var add = new Button { Text = "Add...", Width = 96 };
        var remove = new Button { Text = "Remove", Width = 96 };
        var about = new Button { Text = "About", Width = 96 };
        add.Click += (_, _) => AddFiles();
        remove.Click += (_, _) =>
        {
            // SelectedIndex is −1 when nothing is selected, and RemoveAt would throw for it.
            if (_files.SelectedIndex >= 0) _files.Items.RemoveAt(_files.SelectedIndex);
        };
        _merge.Click += (_, _) => MergeFiles();
        about.Click += (_, _) => ShowAbout();

        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, Dock = DockStyle.Right, Width = 120, Padding = new Padding(12, 0, 0, 0) };
        // The top-down flow stacks the buttons vertically in this order.
        buttons.Controls.AddRange([add, remove, _merge, about]);

        // The list fills what the buttons on the right and the status line at the bottom leave.
        Controls.Add(_files);
        Controls.Add(buttons);
        // Added last, the status label is docked first and spans the full width under the buttons;
        // the list, added first, fills what is left.
        Controls.Add(_status);
        // Sets the status text and Merge's enabled state before the window first shows.
        ApplyState(state);
    }

    /// <summary>Writes every page of <paramref name="files"/>, in order, into one new PDF at <paramref name="target"/>.</summary>
    /// <exception cref="InvalidDataException">A file can't be read as a PDF.</exception>
    internal static void Merge(IEnumerable<string> files, string target)
    {
        using var merged = new PdfDocument();
        foreach (var file in files)
        {
            PdfDocument source;
            try
            {
                // Import mode is the PdfSharp mode whose pages can be added to another document.
                source = PdfReader.Open(file, PdfDocumentOpenMode.Import);
            }
            catch (Exception ex)
            {
                // Any failure while opening is rewrapped with the file's path, so the message box
                // and the tests can name the file.
                throw new InvalidDataException($"{file} can't be read as a PDF: {ex.Message}", ex);
            }
            // Each source is closed after its pages are added and before the next file opens.
            using (source)
            {
                // Pages are appended after those of earlier files: a(100,200) then b(300,400,500)
                // give 100,200,300,400,500.
                foreach (var page in source.Pages) merged.AddPage(page);
            }
        }
        // Save runs only after every file has opened, so a bad file means nothing is written to
        // target.
        merged.Save(target);
    }

    private void AddFiles()
    {
        using var dialog = new OpenFileDialog { Filter = PdfFilter, Multiselect = true };
        // Chosen names are appended after those already listed.
        if (dialog.ShowDialog(this) == DialogResult.OK) _files.Items.AddRange(dialog.FileNames);
    }

    private void MergeFiles()
    {
        // With an empty list, no save dialog is shown.
        if (_files.Items.Count == 0) return;
        using var dialog = new SaveFileDialog { Filter = PdfFilter, DefaultExt = "pdf", FileName = "merged.pdf" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // Items are only the strings added from FileNames, so Cast<string> holds.
            Merge(_files.Items.Cast<string>(), dialog.FileName);
            MessageBox.Show(this, $"Merged {_files.Items.Count} files into {dialog.FileName}.", Text);
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ShowAbout()
    {
        using var dialog = new LicenseDialog(_licensing, _state);
        dialog.ShowDialog(this);
        // The dialog's State is applied however it was closed.
        ApplyState(dialog.State);
    }

    private void ApplyState(LicenseState state)
    {
        _state = state;
        _status.Text = state.StatusText;
        // Only Expired disables Merge; Trial, Grace and Licensed all leave it enabled.
        _merge.Enabled = state.Kind != LicenseKind.Expired;
    }
}
