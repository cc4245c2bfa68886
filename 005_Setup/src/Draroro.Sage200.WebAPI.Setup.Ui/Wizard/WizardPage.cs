using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.WebAPI.Setup.Core;

namespace Draroro.Sage200.WebAPI.Setup.Ui;

/// <summary>
/// One page of the wizard. Pages fill the content area of the WizardForm; the form owns the
/// title strip and the button bar.
/// </summary>
internal abstract class WizardPage : UserControl
{
    private readonly List<Label> wrapping = new();

    protected WizardPage(SetupSession session)
    {
        Session = session;
        Dock = DockStyle.Fill;
        BackColor = Color.White;
        Font = Theme.Body;
        ForeColor = Theme.Text;
        AutoScroll = true;

        Body = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 1,
            Padding = new Padding(0, 0, 8, 8)
        };
        Body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        Controls.Add(Body);

        Resize += (_, _) => Rewrap();
    }

    protected SetupSession Session { get; }
    protected TableLayoutPanel Body { get; }

    public abstract string StepName { get; }
    public abstract string Heading { get; }
    /// <summary>The line under the heading.</summary>
    public virtual string SubHeading => "";

    public virtual string NextText => "Next";
    public virtual bool CanGoBack => true;
    public virtual bool CanGoNext => true;
    public virtual bool CanCancel => true;
    public virtual string CancelText => "Cancel";

    /// <summary>Raised when anything shown by this page changes (e.g. CanGoNext).</summary>
    public event EventHandler? StateChanged;

    protected void NotifyChanged() => StateChanged?.Invoke(this, EventArgs.Empty);

    /// <summary>Called when the page becomes the current page: start checks, prime the page.</summary>
    public virtual Task OnShownAsync() => Task.CompletedTask;

    /// <summary>
    /// Called when Next is asked for, on the page being left. True to move on.
    /// </summary>
    public virtual Task<bool> OnNextAsync() => Task.FromResult(true);

    /// <summary>Called when the wizard leaves the page (Back, Next or Cancel). Drop subscriptions here.</summary>
    public virtual void OnHidden()
    {
    }

    /// <summary>Adds a wrapping body line to the page, and remembers it for re-wrapping on resize.</summary>
    protected Label AddText(string text, Font? font = null, Color? color = null, int spaceAfter = 10)
    {
        var label = new Label
        {
            Text = text,
            AutoSize = true,
            Font = font ?? Theme.Body,
            ForeColor = color ?? Theme.Text,
            Margin = new Padding(0, 0, 0, spaceAfter),
            UseMnemonic = false
        };
        wrapping.Add(label);
        Body.Controls.Add(label);
        Rewrap();
        return label;
    }

    /// <summary>Adds several short lines, bulleted.</summary>
    protected Label AddBullets(params string[] lines) =>
        AddText(string.Join(Environment.NewLine, lines.Select(l => "•  " + l)));

    /// <summary>Adds a control below what is already on the page.</summary>
    protected T Add<T>(T control, int spaceAfter = 10) where T : Control
    {
        control.Margin = new Padding(0, 0, 0, spaceAfter);
        Body.Controls.Add(control);
        return control;
    }

    /// <summary>Adds a wrapping label that is not a body line (e.g. a status line that changes).</summary>
    protected void Wrap(Label label)
    {
        wrapping.Add(label);
        Rewrap();
    }

    private void Rewrap()
    {
        int width = Math.Max(200, ClientSize.Width - Body.Padding.Horizontal - SystemInformation.VerticalScrollBarWidth - 4);
        foreach (var label in wrapping)
            label.MaximumSize = new Size(width - label.Left, 0);
    }

    /// <summary>A two-column grid: label left, control right.</summary>
    protected static TableLayoutPanel FormGrid(int labelWidth = 150)
    {
        var grid = new TableLayoutPanel
        {
            AutoSize = true,
            ColumnCount = 2,
            Margin = new Padding(0)
        };
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, labelWidth));
        grid.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        return grid;
    }

    /// <summary>One labelled control in a <see cref="FormGrid"/>.</summary>
    protected static void AddRow(TableLayoutPanel grid, string label, Control control)
    {
        grid.Controls.Add(new Label
        {
            Text = label,
            AutoSize = true,
            Margin = new Padding(0, 6, 8, 6),
            UseMnemonic = false
        });
        control.Margin = new Padding(0, 3, 0, 3);
        grid.Controls.Add(control);
    }

    /// <summary>One pass/warning/fail line: a mark and a wrapping message.</summary>
    protected static TableLayoutPanel StatusRow(out Label glyph, out Label text)
    {
        var row = new TableLayoutPanel
        {
            AutoSize = true,
            ColumnCount = 2,
            RowCount = 1,
            Margin = new Padding(0, 0, 0, 4),
            Dock = DockStyle.Top
        };
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 26)); // the glyph
        row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); // the message

        glyph = new Label
        {
            AutoSize = false,
            Size = new Size(24, 22),
            Font = Theme.Glyph,
            TextAlign = ContentAlignment.TopCenter,
            Margin = new Padding(0)
        };
        text = new Label
        {
            AutoSize = true,
            Margin = new Padding(0, 2, 0, 0),
            UseMnemonic = false
        };
        row.Controls.Add(glyph, 0, 0);
        row.Controls.Add(text, 1, 0);
        return row;
    }

    /// <summary>Colours a row's mark.</summary>
    protected static void SetGlyph(Label glyph, CheckOutcome? outcome)
    {
        var (text, colour) = outcome switch
        {
            CheckOutcome.Pass => ("✔", Theme.Pass),
            CheckOutcome.Warning => ("!", Theme.Warn),
            CheckOutcome.Fail => ("✖", Theme.Fail),
            _ => ("●", Theme.Quiet)
        };
        glyph.Text = text;
        glyph.ForeColor = colour;
    }

    /// <summary>Shows one site's checks: a mark and a wrapping message per line.</summary>
    protected void ShowCheck(TableLayoutPanel list, SiteCheck check)
    {
        list.SuspendLayout();
        list.Controls.Clear();
        foreach (var (outcome, message) in check.Lines())
        {
            var row = StatusRow(out var mark, out var text);
            SetGlyph(mark, outcome);
            text.Text = message;
            text.MaximumSize = new Size(Math.Max(300, Width - 80), 0);
            list.Controls.Add(row);
        }
        list.ResumeLayout();
    }

    /// <summary>A wizard button.</summary>
    protected static Button MakeButton(string text, EventHandler onClick, bool primary = false)
    {
        var button = new Button
        {
            Text = text,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            Padding = new Padding(10, 3, 10, 3),
            FlatStyle = FlatStyle.System,
            UseMnemonic = false
        };
        if (primary)
            button.Font = Theme.BodyBold;
        button.Click += onClick;
        return button;
    }

    protected void ShowError(string what, Exception ex) =>
        MessageBox.Show(FindForm(), what + Environment.NewLine + Environment.NewLine + ex.Message,
            "Draroro Sage 200 Web API Setup", MessageBoxButtons.OK, MessageBoxIcon.Warning);
}
