/*
 * Shows the license text read-only in a modal dialog that returns OK only through the Accept
 * button, which stays disabled until the checkbox is ticked; Decline and Esc return Cancel.
 */
using DorsaZo.Licensing;

namespace PdfMerger;

/// <summary>
/// License agreement dialog. Accept is enabled only once the
/// agreement checkbox is ticked.
/// </summary>
internal sealed class EulaDialog : Form
{
    public EulaDialog()
    {
        Text = "License agreement";
        StartPosition = FormStartPosition.CenterScreen;
        MinimizeBox = false;
        MaximizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ClientSize = new Size(560, 460);
        Font = new Font("Segoe UI", 9F);

        // Line endings are normalised to CRLF because a multiline TextBox breaks lines only on
        // CRLF, so text with bare LF would run together.
        var viewer = new TextBox
        {
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            Dock = DockStyle.Fill,
            Text = Eula.Text.ReplaceLineEndings("\r\n"),
            Margin = new Padding(12),
        };

        var acceptBox = new CheckBox
        {
            Text = "I accept the license agreement",
            AutoSize = true,
            Margin = new Padding(0, 8, 0, 8),
            Location = new Point(12, 8),
        };

        // Starts disabled, and the CheckedChanged handler below is what enables it, so OK cannot
        // be clicked while the box is unticked.
        var accept = new Button
        {
            Text = "Accept",
            DialogResult = DialogResult.OK,
            Enabled = false,
            Width = 96,
        };
        var decline = new Button
        {
            Text = "Decline",
            DialogResult = DialogResult.Cancel,
            Width = 96,
        };

        acceptBox.CheckedChanged += (_, _) => accept.Enabled = acceptBox.Checked;

        // Right-to-left flow puts the first added button, Accept, at the right edge, with Decline
        // to its left.
        var buttons = new FlowLayoutPanel
        {
            FlowDirection = FlowDirection.RightToLeft,
            Dock = DockStyle.Bottom,
            AutoSize = true,
            Padding = new Padding(12, 0, 12, 12),
        };
        buttons.Controls.Add(accept);
        buttons.Controls.Add(decline);

        var bottom = new Panel
        {
            Dock = DockStyle.Bottom,
            Height = 72,
            Padding = new Padding(12, 8, 12, 0),
        };
        bottom.Controls.Add(acceptBox);

        var middle = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12, 12, 12, 0) };
        middle.Controls.Add(viewer);

        // Add order matters for docking because the last added control docks first. The button row
        // takes the bottom edge, the checkbox panel sits above it, and the viewer fills what is
        // left.
        Controls.Add(middle);
        Controls.Add(bottom);
        Controls.Add(buttons);

        // Esc maps to Decline and Enter maps to Accept.
        CancelButton = decline;
        AcceptButton = accept;
    }
}
