// Stand-in for TextBox.PlaceholderText, which neither net48 nor Mono's WinForms has: a grey cue
// label inside the box, shown while the box is empty. Compiled into PdfMerger.
namespace PdfMerger;

internal static class TextBoxPlaceholder
{
    extension(TextBox box)
    {
        /// <summary>Grey cue text shown while the box is empty.</summary>
        public string PlaceholderText
        {
            get => box.Controls.OfType<Label>().FirstOrDefault()?.Text ?? "";
            set
            {
                if (box.Controls.OfType<Label>().FirstOrDefault() is not { } cue)
                {
                    cue = new Label { AutoSize = true, Location = new Point(1, 1), ForeColor = SystemColors.GrayText, Cursor = Cursors.IBeam };
                    cue.Click += (_, _) => box.Focus();
                    box.TextChanged += (_, _) => cue.Visible = box.TextLength == 0;
                    box.Controls.Add(cue);
                }
                cue.Text = value;
            }
        }
    }
}
