/*
 * Hosts an AI agent session inside a Sage form, either as a column docked to the right of the
 * object-search pane or in a floating window owned by the form. Attach is the entry point. It
 * finds the pane, builds the column when needed, starts the shared rebind timer and creates the
 * session lazily. It then picks docked or floating from the per-user mode stored in HKCU. Undock
 * and DockAgent save a new mode and replay Attach with the last form and info, so they do nothing
 * visible until an Attach has succeeded. All state is static and shared across forms, and every
 * registry read falls back to a default when the key or value is missing or unreadable.
 */
#nullable disable

using Microsoft.Win32;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Static: its fields hold one column, one floating window, one session and one timer, shared by
/// every form it is attached to.
/// </summary>
internal static class DraroroPanelController
{
    // Sage object-search panel, absent from forms that don't use it.
    private const string SearchSplitContainerName = "splitContainer1";

    // Agent surface chrome.
    private const string HeaderPanelName = "panelHeader";
    private const string HeaderTitleLabelName = "labelHeaderTitle";
    private const string AgentPanelName = "elneTiaPanel";
    private const string AgentSplitterName = "elneTiaSplitter";

    // Docked column: default width, minimum width, minimum width left to the
    // rest of the form, splitter width and header height.
    private const int DefaultPanelWidth = 440;
    /// <summary>
    /// Also used as the splitter's MinSize and as the lower bound in ClampPanelWidth.
    /// </summary>
    private const int MinPanelWidth = 320;
    /// <summary>
    /// Used as the splitter's MinExtra and subtracted from the host width in ClampPanelWidth.
    /// </summary>
    private const int MinRemainingWidth = 360;
    private const int SplitterWidth = 4;
    private const int HeaderHeight = 30;

    // HKCU\Software\ElneTia: shared by the docked column width and the floating
    // AI window.
    internal static string RegistryKeyPath = "Software\\ElneTia";
    private const string PanelWidthValueName = "PanelWidth";
    private const string ModeValueName = "Mode";
    private const string FloatBoundsValueName = "FloatBounds";
    /// <summary>
    /// ReadMode maps any stored text other than "floating" (any case) to this value.
    /// </summary>
    internal const string ModeDocked = "docked";
    internal const string ModeFloating = "floating";

    /// <summary>
    /// Outer right-docked column holding the header and hostPanel; its Parent is the pane it was
    /// built for.
    /// </summary>
    private static Panel agentPanel;
    /// <summary>
    /// The panel handed to session.Attach in docked mode.
    /// </summary>
    private static Panel hostPanel;
    private static Splitter splitter;
    private static Label headerLabel;
    /// <summary>
    /// Created lazily by Attach and cleared by OnFloatingClosed, so it survives switches between
    /// docked and floating.
    /// </summary>
    private static AgentSession session;
    private static string currentFormKey;
    /// <summary>
    /// Last known active database, compared by the rebind timer on each tick.
    /// </summary>
    private static string mainFormKey;
    private static Timer rebindTimer;
    private static FloatingAgentWindow floatingWindow;
    /// <summary>
    /// Last successful Attach arguments, replayed by Undock and DockAgent.
    /// </summary>
    private static Form currentForm;
    private static AttachInfo currentInfo;
    /// <summary>
    /// Captured in CreateSurface from Sage's panels and reused for the floating window; Color.Empty
    /// until a column has been built.
    /// </summary>
    private static Color headerBackColor;
    private static Color headerForeColor;

    // Set once the agent browser has failed; stops the rebind checks.
    internal static bool BrowserFailed;
    private static readonly Sage.Common.Logging.ILogger Logger = Sage.Common.Logging.LoggingManager.GetLoggerForCurrentType();

    /// <summary>
    /// Filters out a disposed window, so callers see null even before OnFloatingClosed clears the
    /// field.
    /// </summary>
    internal static FloatingAgentWindow FloatingWindow
    {
        get
        {
            if (floatingWindow != null && !floatingWindow.IsDisposed)
            {
                return floatingWindow;
            }

            return null;
        }
    }

    /// <summary>Persisted surface mode, per user, defaulting to docked.</summary>
    internal static string SurfaceMode => ReadMode();

    /// <summary>
    /// True when either surface is shown; the rebind timer does nothing while this is false.
    /// </summary>
    private static bool IsSurfaceVisible
    {
        get
        {
            if (agentPanel != null && !agentPanel.IsDisposed && agentPanel.Visible)
            {
                return true;
            }

            return FloatingWindow != null && FloatingWindow.Visible;
        }
    }

    internal static Panel AgentPanel => agentPanel;

    /// <summary>The current agent session.</summary>
    internal static AgentSession Session => session;

    // Mounts the agent on a form that has Sage's object-search panel; returns
    // false when no surface can be added.
    public static bool Attach(Form form, AttachInfo ctrlInfo)
    {
        var control = FindSearchPanel(form);
        if (control == null)
        {
            Logger.Warn("Sage object-search panel was not found; no docked surface will be added.");
            return false;
        }

        // Checked before any control is created, so an unavailable host leaves the form untouched.
        if (!AgentSession.IsHostAvailable())
        {
            return false;
        }

        // A column built for another pane is not reused; a fresh one is added under this pane.
        if (agentPanel == null || agentPanel.IsDisposed || !ReferenceEquals(agentPanel.Parent, control))
        {
            CreateSurface(form, control);
        }

        headerLabel.Text = "Draroro AI";
        currentForm = form;
        currentInfo = ctrlInfo;
        currentFormKey = ctrlInfo.FormKey;
        // Seeds the timer's comparison with this attach's database, so a rebind happens only when
        // the active one later differs.
        mainFormKey = ctrlInfo.Database;
        // Starts the timer on the first call; later calls return early.
        StartRebindTimer();
        if (session == null)
        {
            session = new AgentSession("ElneTiaChat", new Action(OnSessionClosed));
        }

        // Mode is read here on each call, which is why Undock and DockAgent save it before calling
        // Attach.
        if (ReadMode() == ModeFloating)
        {
            // Floating mode: the agent lives in an owned window.
            agentPanel.Visible = false;
            splitter.Visible = false;
            control.PerformLayout();
            ShowFloating(form);
        }
        else
        {
            // The saved width is clamped to the current host width on each attach, not when it is
            // saved.
            agentPanel.Width = ClampPanelWidth(control, ReadPanelWidth());
            agentPanel.Visible = true;
            splitter.Visible = true;
            // Docking order must be fixed before PerformLayout, because ArrangeChildren resumes
            // layout without performing it.
            ArrangeChildren(control);
            control.PerformLayout();
            session.Attach(hostPanel);
            if (FloatingWindow != null)
            {
                FloatingWindow.Hide();
            }
        }

        // Navigation runs after the session has its host panel, in either mode.
        session.Navigate(ctrlInfo.PageUrl, ctrlInfo.Site, ctrlInfo.Database);
        session.Focus();
        return true;
    }

    // "Undock" on the docked header: move the agent into the floating window,
    // keeping the session.
    public static void Undock()
    {
        // Without an earlier Attach, only the mode is saved and takes effect on the next attach.
        SaveMode(ModeFloating);
        if (currentForm != null && currentInfo != null)
        {
            Attach(currentForm, currentInfo);
        }
    }

    // "Dock" on the floating title bar.
    public static void DockAgent()
    {
        // Bounds are saved before switching, while the window is still visible, because
        // SaveFloatBounds skips hidden windows; Attach then hides it.
        SaveFloatBounds();
        SaveMode(ModeDocked);
        if (currentForm != null && currentInfo != null)
        {
            Attach(currentForm, currentInfo);
        }
    }

    /// <summary>Saves the floating window's bounds and hides it.</summary>
    internal static void HideFloating()
    {
        // Saved before hiding for the same reason: a hidden window's bounds are not recorded.
        SaveFloatBounds();
        if (FloatingWindow != null)
        {
            FloatingWindow.Hide();
        }
    }

    internal static void OnFloatingClosed(FloatingAgentWindow window)
    {
        // Ignores close notices from any window other than the current one.
        if (!ReferenceEquals(floatingWindow, window))
        {
            return;
        }
        floatingWindow = null;

        // Closing the floating window ends its session; the saved mode is left
        // as it is.
        if (session != null)
        {
            session.Close();
        }

        session = null;
    }

    private static void ShowFloating(Form form)
    {
        // A new window is built when none exists or the old one was disposed; it receives
        // DockAgent and SaveFloatBounds as callbacks.
        if (FloatingWindow == null)
        {
            floatingWindow = new FloatingAgentWindow(form, GetFloatingBounds(form), headerBackColor, headerForeColor, new Action(DockAgent), new Action(SaveFloatBounds));
            Logger.Info("Opening floating agent window.");
        }

        if (!floatingWindow.Visible)
        {
            // Show(form) makes the Sage form its owner.
            floatingWindow.Show(form);
        }

        // The session is reattached to the window's host panel even when the window already
        // existed.
        session.Attach(floatingWindow.HostPanel);
        floatingWindow.Activate();
    }

    // Remembered bounds win only while at least 100x60 of the window lies on
    // some monitor (monitors change).
    private static Rectangle GetFloatingBounds(Form form)
    {
        if (TryReadFloatBounds(out var saved))
        {
            if (IsOnScreen(saved))
            {
                return saved;
            }
        }

        // Fallback bounds. When called from Attach the column has already been hidden, so the
        // right-edge strip is used there. With a working area of 1920x1040 at the origin this
        // gives (1460, 0, 460, 1040).
        var workingArea = Screen.FromControl(form).WorkingArea;
        Rectangle bounds;
        if (agentPanel != null && agentPanel.IsHandleCreated && agentPanel.Visible)
        {
            bounds = agentPanel.RectangleToScreen(agentPanel.ClientRectangle);
        }
        else
        {
            bounds = new Rectangle(workingArea.Right - 460, workingArea.Top, 460, workingArea.Height);
        }

        // Applies the same 320x360 minimums that TryReadFloatBounds requires of saved bounds.
        return new Rectangle(bounds.Left, bounds.Top, Math.Max(bounds.Width, 320), Math.Max(bounds.Height, 360));
    }

    private static bool IsOnScreen(Rectangle bounds)
    {
        var screens = Screen.AllScreens;
        // Each monitor is tested separately: 100x60 must lie on a single working area, not summed
        // across monitors. A window at x=1900 on a 1920-wide screen shows only 20 pixels there and
        // fails.
        for (int i = 0; i < screens.Length; i++)
        {
            var visible = Rectangle.Intersect(screens[i].WorkingArea, bounds);
            if (visible.Width >= 100)
            {
                if (visible.Height >= 60)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static void SendToSession(string text)
    {
        // Text is dropped silently when no session exists.
        if (session != null)
        {
            session.Deliver(text);
        }
    }

    /// <summary>Moves a window that overlaps the docked column to the column's
    /// left, when it still fits on the screen there.</summary>
    public static void MoveClearOfPanel(Form form)
    {
        if (agentPanel == null || agentPanel.IsDisposed || !agentPanel.Visible)
        {
            return;
        }

        // Maximized or minimized windows are left alone.
        if (form == null || form.WindowState != FormWindowState.Normal)
        {
            return;
        }

        var panelBounds = agentPanel.RectangleToScreen(agentPanel.ClientRectangle);
        if (!form.Bounds.IntersectsWith(panelBounds))
        {
            return;
        }

        // Only moves horizontally. With the column's left edge at 1400 and a 600-wide form, left
        // becomes 800. If that would cross the working area's left edge, the form is not moved.
        int left = panelBounds.Left - form.Width;
        var workingArea = Screen.FromControl(form).WorkingArea;
        if (left >= workingArea.Left)
        {
            form.Left = left;
        }
    }

    // Collapses the docked column and hides the floating window.
    public static void Collapse()
    {
        // Returns before hiding the floating window when no column has ever been built. The
        // session is not closed here.
        if (agentPanel == null || agentPanel.IsDisposed)
        {
            return;
        }

        var parent = agentPanel.Parent;
        agentPanel.Visible = false;
        splitter.Visible = false;
        if (parent != null)
        {
            parent.PerformLayout();
        }

        HideFloating();
    }

    private static void OnSessionClosed()
    {
        Collapse();
        // The loop runs at most once. If a live column exists, its form is handed to
        // SagePanelSide; otherwise null is passed.
        var panel = agentPanel;
        while (panel != null)
        {
            if (!agentPanel.IsDisposed)
            {
                var form = agentPanel.FindForm();
                SagePanelSide.FallBackToBrowser(form, currentFormKey);
                return;
            }
            break;
        }

        SagePanelSide.FallBackToBrowser(null, currentFormKey);
    }

    private static void StartRebindTimer()
    {
        if (rebindTimer != null)
        {
            return;
        }

        // A WinForms timer, so Tick runs on the UI thread and may touch controls directly.
        rebindTimer = new Timer();
        rebindTimer.Interval = 2000;
        rebindTimer.Tick += (object sender, EventArgs e) =>
        {
            if (BrowserFailed)
            {
                return;
            }

            if (agentPanel == null || agentPanel.IsDisposed || !IsSurfaceVisible)
            {
                return;
            }

            // Skips the check while the session is navigating, so a rebind does not start
            // mid-load.
            if (session != null && session.IsNavigating)
            {
                return;
            }

            try
            {
                string mainForm = SagePanelSide.ActiveDatabase();
                // A null result means no active database is known. The comparison ignores case.
                if (mainForm == null || string.Equals(mainForm, mainFormKey, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                Logger.Info("Main Sage form changed; rebinding the open Draroro AI conversation.");
                // Updated before Reopen, so a Reopen that throws is not retried on every tick.
                mainFormKey = mainForm;
                SagePanelSide.Reopen(agentPanel.FindForm());
            }
            catch (Exception ex)
            {
                // Any failure collapses the surface. The timer keeps ticking but returns early
                // while nothing is visible.
                Logger.Error("Main Sage form rebind check failed; hiding the Draroro AI surface.", ex);
                Collapse();
            }
        };

        rebindTimer.Start();
    }

    private static Control FindSearchPanel(Form form)
    {
        // Searches all descendants and uses only the first match. A match that is not a
        // SplitContainer yields null, and so does no match. Otherwise the result is the
        // container's second pane.
        var found = form.Controls.Find(SearchSplitContainerName, true);
        while (found.Length != 0)
        {
            var candidate = found[0] as SplitContainer;
            SplitContainer container;
            if (candidate != null)
            {
                container = candidate;
                while (container != null)
                {
                    return container.Panel2;
                }

                return null;
            }

            return null;
        }

        return null;
    }

    private static void CreateSurface(Form form, Control host)
    {
        // Colours come from Sage's own search-tree panel and its groupAction child when present,
        // otherwise from system colours.
        var searchTree = host.Controls["panelSearchTree"];
        var action = searchTree != null ? searchTree.Controls["groupAction"] : null;
        headerBackColor = searchTree != null ? searchTree.BackColor : SystemColors.Control;
        headerForeColor = action != null ? action.ForeColor : SystemColors.ControlText;
        var borderColor = host.Parent != null ? host.Parent.BackColor : SystemColors.ControlDark;

        // Built hidden; Attach decides visibility and width.
        agentPanel = new Panel { Name = AgentPanelName, Dock = DockStyle.Right, BackColor = host.BackColor, Visible = false };

        var header = new Panel { Dock = DockStyle.Top, Height = HeaderHeight, BackColor = headerBackColor, Padding = new Padding(10, 0, 0, 0) };

        headerLabel = new Label
        {
            Dock = DockStyle.Fill,
            TextAlign = ContentAlignment.MiddleLeft,
            AutoEllipsis = true,
            ForeColor = headerForeColor,
            Font = new Font(form.Font.FontFamily, 9f, FontStyle.Bold)
        };

        var close = new Button
        {
            Dock = DockStyle.Right,
            Width = 34,
            Text = "\u25b6",
            TabStop = false,
            Cursor = Cursors.Hand,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            ForeColor = headerForeColor,
            BackColor = headerBackColor,
            AccessibleName = "Collapse Draroro AI"
        };
        // Collapses only; the session stays open and can be shown again.
        close.Click += (object sender, EventArgs e) =>
        {
            Collapse();
            return;
        };
        new ToolTip().SetToolTip(close, "Collapse the Draroro AI panel");

        // Undock: move the conversation into a floating window.
        var dock = new Button
        {
            Dock = DockStyle.Right,
            Width = 64,
            Text = "\u2197 Undock",
            TabStop = false,
            Cursor = Cursors.Hand,
            FlatStyle = FlatStyle.Flat,
            FlatAppearance = { BorderSize = 0 },
            ForeColor = headerForeColor,
            BackColor = headerBackColor,
            AccessibleName = "Undock Draroro AI into a floating window"
        };
        dock.Click += (object sender, EventArgs e) =>
        {
            Undock();
            return;
        };
        new ToolTip().SetToolTip(dock, "Undock into a floating window  (ctrl+shift+f)");

        var headerBorder = new Panel { Dock = DockStyle.Bottom, Height = 1, BackColor = borderColor };

        // Higher-index controls dock first. The border therefore takes the bottom, close takes the
        // far right, Undock sits left of it, and the label fills the rest.
        header.Controls.Add(headerLabel);
        header.Controls.Add(dock);
        header.Controls.Add(close);
        header.Controls.Add(headerBorder);

        agentPanel.Controls.Add(header);

        hostPanel = new Panel { Name = "elneTiaPanel", Dock = DockStyle.Fill, BackColor = host.BackColor };
        agentPanel.Controls.Add(hostPanel);
        // Index 0 docks last, so the host panel fills the space left below the header.
        hostPanel.BringToFront();

        splitter = new Splitter
        {
            Name = AgentSplitterName,
            Dock = DockStyle.Right,
            Width = SplitterWidth,
            MinSize = MinPanelWidth,
            MinExtra = MinRemainingWidth,
            BackColor = borderColor,
            Visible = false
        };
        // Each drag end persists the new width, which the next Attach reads back and clamps.
        splitter.SplitterMoved += (object sender, SplitterEventArgs e) =>
        {
            SavePanelWidth(agentPanel.Width);
            return;
        };

        // The column and splitter are added in either order; ArrangeChildren fixes their indexes
        // before layout.
        host.Controls.Add(agentPanel);

        host.Controls.Add(splitter);
        Logger.Info("Draroro AI surface added under the object-search panel.");
    }

    private static void ArrangeChildren(Control host)
    {
        // Lower indexes dock last: fill controls first, then the splitter and
        // the column, then every other docked control.
        var all = host.Controls.Cast<Control>().ToArray();
        // Resulting order: fill controls, then the splitter, then the column, then the others.
        // Docking runs from the highest index, so the other docked controls claim their edges
        // first. The column then takes the right side, the splitter sits to its left, and fill
        // controls get the remainder.
        var fill = all.Where(c => c.Dock == DockStyle.Fill).ToArray();
        var others = all.Where(c => c.Dock != DockStyle.Fill && !ReferenceEquals(c, agentPanel) && !ReferenceEquals(c, splitter)).ToArray();

        host.SuspendLayout();
        try
        {
            int index = 0;
            for (int i = 0; i < fill.Length; i++)
            {
                host.Controls.SetChildIndex(fill[i], index++);
            }

            host.Controls.SetChildIndex(splitter, index++);
            host.Controls.SetChildIndex(agentPanel, index++);
            for (int i = 0; i < others.Length; i++)
            {
                host.Controls.SetChildIndex(others[i], index++);
            }
        }
        finally
        {
            // Passing false defers layout to the caller's PerformLayout.
            host.ResumeLayout(false);
        }
    }

    private static int ClampPanelWidth(Control host, int width)
    {
        // Never let the column push the remaining controls below their minimum.
        var maxWidth = Math.Max(MinPanelWidth, host.ClientSize.Width - MinRemainingWidth - SplitterWidth);
        return Math.Min(Math.Max(width, MinPanelWidth), maxWidth);
    }

    private static int ReadPanelWidth()
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                object value = key?.GetValue(PanelWidthValueName);
                // Only an integer value is accepted, matching the DWord written by SavePanelWidth;
                // any other type or a missing value gives 440.
                return value as int? ?? DefaultPanelWidth;
            }
        }
        catch (Exception)
        {
            return DefaultPanelWidth;
        }
    }

    private static string ReadMode()
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                // A missing key, a missing value or a non-string value all read as docked.
                return string.Equals(key?.GetValue(ModeValueName) as string, ModeFloating, StringComparison.OrdinalIgnoreCase) ? ModeFloating : ModeDocked;
            }
        }
        catch (Exception)
        {
            return ModeDocked;
        }
    }

    private static void SaveMode(string mode)
    {
        try
        {
            // CreateSubKey opens the key or creates it; failures are logged and the mode is not
            // saved.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
            {
                key.SetValue(ModeValueName, mode, RegistryValueKind.String);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn("Unable to save the Draroro AI surface mode: " + ex.Message);
        }
    }

    // "left,top,width,height" in screen coordinates, x/y included so a floating
    // window opened on a secondary monitor comes back to it; width/height under
    // their minimums count as absent.
    private static bool TryReadFloatBounds(out Rectangle bounds)
    {
        bounds = Rectangle.Empty;
        try
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                var text = key?.GetValue(FloatBoundsValueName) as string;
                var parts = text == null ? new string[0] : text.Split(new char[] { ',' });
                int x, y, width, height;
                // Invariant culture keeps the commas unambiguous. Negative x and y are accepted,
                // for monitors left of or above the primary one. "1930,40,500,700" parses;
                // "1930,40,300,700" is rejected because 300 is under 320.
                if (parts.Length == 4 && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x) && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y) && int.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out width) && int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out height) && width >= 320 && height >= 360)
                {
                    bounds = new Rectangle(x, y, width, height);
                    return true;
                }
                return false;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static void SaveFloatBounds()
    {
        var floating = FloatingWindow;
        // The body runs at most once and only for a visible window in the normal state, so
        // minimized or maximized bounds are never stored.
        while (floating != null && floating.Visible && floating.WindowState == FormWindowState.Normal)
        {
            try
            {
                var bounds = floating.Bounds;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
                {
                    key.SetValue(FloatBoundsValueName, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", new object[]
                    {
                        bounds.X,
                        bounds.Y,
                        bounds.Width,
                        bounds.Height
                    }), RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to save the Draroro AI window bounds: " + ex.Message);
            }
            break;
        }

        return;
    }

    private static void SavePanelWidth(int width)
    {
        try
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKeyPath))
            {
                // Written as DWord so ReadPanelWidth's integer check accepts it back.
                key.SetValue(PanelWidthValueName, width, RegistryValueKind.DWord);
            }
        }
        catch (Exception ex)
        {
            Logger.Warn("Unable to save the Draroro AI panel width: " + ex.Message);
        }
    }
}
