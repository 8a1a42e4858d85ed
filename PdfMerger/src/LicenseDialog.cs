/*
 * Shows the version and license status, and lets the user activate with a key or deactivate
 * through the licensing manager passed in. Both buttons go through RunAsync, which locks the
 * inputs while the call runs. It then feeds the returned state into ApplyState, which updates
 * State, the status text and which button is enabled. State starts as the value given to the
 * constructor and holds the latest applied result, so the caller can read it after the dialog
 * closes.
 */
using DorsaZo.Licensing;

namespace PdfMerger;

/// <summary>
/// License activation dialog. Shows the current license state,
/// offers key entry and device deactivation through the
/// <see cref="LicenseManager"/> instance passed in.
/// </summary>
internal sealed class LicenseDialog : Form
{
    private readonly LicenseManager _licensing;
    private readonly TextBox _keyBox;
    private readonly Label _status;
    private readonly Button _activate;
    private readonly Button _deactivate;

    /// <summary>
    /// Set in the constructor and afterwards only by ApplyState.
    /// </summary>
    public LicenseState State { get; private set; }

    public LicenseDialog(LicenseManager licensing, LicenseState state)
    {
        _licensing = licensing;
        State = state;

        Text = "About PdfMerger";
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        ClientSize = new Size(440, 230);
        Font = new Font("Segoe UI", 9F);

        var title = new Label
        {
            Text = "PdfMerger",
            AutoSize = true,
            Location = new Point(12, 12),
            Font = new Font(Font.FontFamily, 12F, FontStyle.Bold),
        };
        var version = new Label
        {
            Text = $"Version {AppVersion.Current}",
            AutoSize = true,
            Location = new Point(12, 38),
            ForeColor = Color.DimGray,
        };
        var publisher = new Label
        {
            Text = "DorsaZo",
            AutoSize = true,
            Location = new Point(12, 56),
            ForeColor = Color.DimGray,
        };

        // ApplyState overwrites this initial text in the constructor, and for Expired it shows a
        // trial-ended message instead.
        _status = new Label
        {
            AutoSize = false,
            Location = new Point(12, 86),
            Size = new Size(416, 36),
            Text = state.StatusText,
        };

        _keyBox = new TextBox
        {
            Location = new Point(12, 126),
            Width = 416,
            PlaceholderText = "License key",
        };

        _activate = new Button
        {
            Text = "Activate",
            Location = new Point(12, 166),
            Width = 110,
        };
        _deactivate = new Button
        {
            Text = "Deactivate",
            Location = new Point(128, 166),
            Width = 110,
        };
        var close = new Button
        {
            Text = "Close",
            DialogResult = DialogResult.Cancel,
            Location = new Point(318, 166),
            Width = 110,
        };

        // The async lambdas run as async void handlers on the UI thread. Continuations after await
        // resume there, so the control updates in RunAsync stay on that thread.
        _activate.Click += async (_, _) => await ActivateAsync();
        _deactivate.Click += async (_, _) => await DeactivateAsync();

        ApplyState(state);

        Controls.Add(title);
        Controls.Add(version);
        Controls.Add(publisher);
        Controls.Add(_status);
        Controls.Add(_keyBox);
        Controls.Add(_activate);
        Controls.Add(_deactivate);
        Controls.Add(close);
        CancelButton = close;
    }

    private async Task ActivateAsync()
    {
        await RunAsync(() => _licensing.ActivateAsync(_keyBox.Text));
    }

    private async Task DeactivateAsync()
    {
        await RunAsync(() => _licensing.DeactivateAsync());
    }

    /// <summary>
    /// If action throws, ApplyState is skipped, so State and the status text keep their previous
    /// values. The finally block still restores the controls from that State before the exception
    /// leaves the handler.
    /// </summary>
    private async Task RunAsync(Func<Task<LicenseResult>> action)
    {
        _activate.Enabled = false;
        _deactivate.Enabled = false;
        _keyBox.Enabled = false;
        UseWaitCursor = true;
        try
        {
            var result = await action();
            // A failed result still carries a state, which is applied, but its error text replaces
            // the status line. For example, Success false with Kind Licensed shows the error and
            // keeps Deactivate enabled.
            ApplyState(result.State, result.Success ? null : result.Error);
        }
        finally
        {
            UseWaitCursor = false;
            _keyBox.Enabled = true;
            // Enablement is recomputed from State rather than turning both buttons back on,
            // following the same rule as ApplyState.
            var activated = State.Kind is LicenseKind.Licensed or LicenseKind.Grace;
            _activate.Enabled = !activated;
            _deactivate.Enabled = activated;
        }
    }

    private void ApplyState(LicenseState state, string? detail = null)
    {
        State = state;
        _status.Text = detail ?? (state.Kind == LicenseKind.Expired
            ? "Trial ended. Enter a license key to merge."
            : state.StatusText);
        // Licensed and Grace both count as activated: only Deactivate is offered then, otherwise
        // only Activate.
        var activated = state.Kind is LicenseKind.Licensed or LicenseKind.Grace;
        _activate.Enabled = !activated;
        _deactivate.Enabled = activated;
    }
}
