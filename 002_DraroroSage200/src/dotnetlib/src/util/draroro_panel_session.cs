#nullable disable

using System;
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.Assistant;

/// <summary>The agent session: one Chromium view, shown in the docked column or the floating window.</summary>
internal sealed class AgentSession
{
    private readonly CefView view;

    internal AgentSession(string name, Action onClosed)
    {
        view = new CefView(name, onClosed);
    }

    /// <summary>Whether the Chromium host is there to show the agent.</summary>
    internal static bool IsHostAvailable() => CefView.IsHostAvailable();

    /// <summary>The view is loading a page.</summary>
    internal bool IsNavigating => view.IsNavigating;

    internal void Attach(Control host) => view.Attach(host);

    internal void Navigate(string url, IAssistantSite site, string database) => view.Navigate(url, site, database);

    internal void Focus() => view.Focus();

    internal void Deliver(string json) => view.Deliver(json);

    internal void Close() => view.Close();
}

/// <summary>What the agent is attached for: the page, the form, the database Sage is signed into and the site.</summary>
internal sealed class AttachInfo
{
    internal string PageUrl;
    internal string FormKey;
    internal string Database;
    internal IAssistantSite Site;
}

/// <summary>The Sage side of the panel: the database signed into, rebinding, and the browser fallback.</summary>
internal static class SagePanelSide
{
    private static readonly Sage.Common.Logging.ILogger Logger = Sage.Common.Logging.LoggingManager.GetLoggerForCurrentType();

    /// <summary>Key of the main Sage form: the database it is signed into.</summary>
    internal static string ActiveDatabase() => Launcher.ActiveDatabase();

    /// <summary>Opens the agent again for the form, for the database now signed into.</summary>
    internal static void Reopen(Form form) => Launcher.OpenPanelFor(form);

    /// <summary>The view has gone: stop rebinding and show the page in a browser window instead.</summary>
    internal static void FallBackToBrowser(Form form, string formKey)
    {
        // This is set before anything else so the controller stops rebinding the form to the view
        // that has gone.
        DraroroPanelController.BrowserFailed = true;
        Logger.Warn("The Draroro AI view for " + formKey + " has gone; opening the page in a browser window.");
        var company = Sage.Accounting.Application.StaticActiveCompany;
        // When nobody is signed in, only the warning is logged and no browser opens.
        if (company != null)
        {
            // This opens the resolved BaseUrl, not the SurfaceUrl, so the page gets no
            // draroro-client marker.
            Launcher.OpenStandaloneUrl(form, Launcher.Resolve(company).BaseUrl);
        }
    }
}

/// <summary>The floating Draroro AI window: a title strip with "Dock" over the agent's host panel.</summary>
internal sealed class FloatingAgentWindow : Form
{
    internal readonly Panel HostPanel = new Panel { Dock = DockStyle.Fill };

    internal FloatingAgentWindow(Form owner, Rectangle bounds, Color back, Color fore, Action dock, Action saveBounds)
    {
        Text = "Draroro AI";
        StartPosition = FormStartPosition.Manual;
        Bounds = bounds;
        ShowInTaskbar = false;
        Font = owner.Font;
        var bar = new Panel { Dock = DockStyle.Top, Height = 30, BackColor = back };
        var dockButton = new Button { Dock = DockStyle.Right, Width = 64, Text = "\u2199 Dock", TabStop = false, FlatStyle = FlatStyle.Flat, ForeColor = fore, BackColor = back, AccessibleName = "Dock Draroro AI beside the form" };
        dockButton.FlatAppearance.BorderSize = 0;
        dockButton.Click += (sender, e) => dock();
        bar.Controls.Add(dockButton);
        // Docking lays out the last-added control first. With the bar added after the host panel,
        // the bar takes the top strip and the panel fills the rest.
        Controls.Add(HostPanel);
        Controls.Add(bar);
        // Bounds are saved after each move or resize and again on closing, so the last position is
        // kept even without a resize.
        ResizeEnd += (sender, e) => saveBounds();
        FormClosing += (sender, e) => saveBounds();
        // The controller is told only once the window has closed.
        FormClosed += (sender, e) => DraroroPanelController.OnFloatingClosed(this);
    }
}
