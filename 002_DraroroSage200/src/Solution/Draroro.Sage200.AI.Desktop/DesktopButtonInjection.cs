/*
 * Inserts a button into the Sage desktop's header panel once per process, retrying on a
 * thread-pool timer until the desktop window exists and has a handle. Install blocks repeat runs,
 * TryInstall finds the form through Desktop or reflection and queues AddButton on the UI thread
 * with BeginInvoke, and the scheduled flag keeps that to a single queued call. AddButton does
 * nothing while a DockProtectedContent type is loaded; otherwise it copies styling from the
 * leftmost named header button and starts a sparkle effect unless that is switched off. Clicking
 * the button opens ElneTia, owned by the button's form.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sage.Common.Controls;
using Sage.Common.Logging;
using Draroro.Sage200.Assistant;

/// <summary>
/// Adds the Draroro AI button to the header of the Sage desktop. The button
/// is placed just left of the leftmost known header button and copies that
/// button's size, anchoring, cursor and flat styling.
///
/// The desktop window may not exist yet when Install runs, so the lookup is
/// retried on a timer until the window is found or the attempts run out.
/// </summary>
internal static class DesktopButtonInjection
{
    private const string FormName = "StandardDesktop.MainDesktopForm";
    private const string HeaderKey = "panelHeader";

    // Header buttons the new button is aligned to; the leftmost one found wins.
    private static readonly string[] HeaderNames = { "panelLogoAndButtons", "panelHeader", "panelButtons", "panelVerticalCenter", "panelDateTimeArea", "pnlDate" };

    private const string ButtonName = "draroroAssistantButton";
    private const string ToolTipText = "Draroro AI";

    private const string ButtonTypeName = "Draroro.Sage200.AI.Desktop.HeaderButton";

    private const int AttemptLimit = 2;
    private const int AttemptIntervalMs = 250;
    /// <summary>
    /// At 250 ms per tick, 2400 failed attempts is about ten minutes of retrying.
    /// </summary>
    private const int MaxRetryAttempts = 2400;

    private static readonly ILogger Log = LoggingManager.GetLoggerForCurrentType();
    private static readonly object SyncRoot = new object();
    private static bool installed;

    /// <summary>
    /// Swapped from 0 to 1 by Interlocked.Exchange, so only the first successful TryInstall queues
    /// AddButton.
    /// </summary>
    private static int scheduled;
    /// <summary>
    /// Counts failed timer ticks only; OnRetry is its only user.
    /// </summary>
    private static int attempts;
    private static System.Threading.Timer retryTimer;
    private static ToolTip toolTip;
    private static SparkleEffect sparkle;
    private static System.Windows.Forms.Form desktopForm;

    internal static SparkleEffect Sparkle
    {
        get { return sparkle; }
        private set { sparkle = value; }
    }

    internal static System.Windows.Forms.Form Desktop
    {
        get { return desktopForm; }
        set { desktopForm = value; }
    }

    public static void Install()
    {
        try
        {
            // The flag is set before the first attempt, so a second Install returns even while the
            // first is still retrying.
            lock (SyncRoot)
            {
                if (installed)
                {
                    return;
                }

                installed = true;
            }

            if (TryInstall())
            {
                return;
            }

            // First tick after 250 ms, then every 250 ms until OnRetry disposes the timer.
            retryTimer = new System.Threading.Timer(OnRetry, null, AttemptIntervalMs, AttemptIntervalMs);
        }
        catch (Exception ex)
        {
            Log.Error("xPgPQYJDlw9LvTj86h", ex);
        }
    }

    private static void OnRetry(object state)
    {
        try
        {
            bool found = TryInstall();
            // A found window skips the increment; failures keep the timer running until attempts
            // reaches 2400.
            if (!found && ++attempts < MaxRetryAttempts)
            {
                return;
            }

            // On success attempts stays below the limit, so only a timeout logs the warning; the
            // timer is disposed in both cases.
            if (attempts >= MaxRetryAttempts)
            {
                Log.Warn("DWkZg5QjsGrLWj0hXJ");
            }

            // Clearing the field before disposing means a tick that is already queued finds null,
            // and the ?. avoids a second Dispose.
            var timer = retryTimer;
            retryTimer = null;
            timer?.Dispose();
        }
        catch (Exception ex)
        {
            Log.Error("0RUY1S29BofCb2ZpIG", ex);
        }
    }

    private static bool TryInstall()
    {
        var desktop = FindDesktop();
        // BeginInvoke needs a created window handle, so a form without one counts as not found
        // yet.
        if (desktop == null || !desktop.IsHandleCreated)
        {
            return false;
        }

        // Returns true without queuing again, which still lets the timer stop.
        if (Interlocked.Exchange(ref scheduled, 1) != 0)
        {
            return true;
        }

        // Queued on the desktop's UI thread because AddButton changes its controls.
        desktop.BeginInvoke((MethodInvoker)delegate { AddButton(desktop); });
        return true;
    }

    /// <summary>
    /// The main desktop window: the one set on Desktop, otherwise the one
    /// the host exposes, read by reflection from the entry assembly.
    /// </summary>
    internal static System.Windows.Forms.Form FindDesktop()
    {
        // An explicitly set Desktop takes priority over the reflection lookup.
        if (Desktop != null)
        {
            return Desktop;
        }

        var host = Assembly.GetEntryAssembly();
        var program = host?.GetType("StandardDesktop.Program");
        // The property may be public or non-public; a missing assembly, type or property gives
        // null, which keeps the retry going.
        var property = program?.GetProperty("MainDesktopWindow", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
        return property?.GetValue(null, null) as System.Windows.Forms.Form;
    }

    internal static void AddButton(System.Windows.Forms.Form desktop)
    {
        try
        {
            if (HasProtectedDock())
            {
                Log.Info("Assistant header button not added");
                return;
            }

            // Find searches nested controls, and the first match is used.
            var headers = desktop.Controls.Find(HeaderKey, true);
            if (headers.Length == 0)
            {
                Log.Warn("R4bMDKrKtGKkWR2q9d");
                return;
            }

            var header = headers[0];
            // Keeps the button from being added twice if AddButton runs again.
            if (header.Controls.ContainsKey(ButtonName))
            {
                return;
            }

            var aligned = FindAlignmentButton(header);
            if (aligned == null)
            {
                Log.Warn("t8J8J875VwPMhRltJl");
                return;
            }

            var button = new NonSelectableButton();
            button.Name = ButtonName;
            button.AccessibleName = ToolTipText;
            button.TabStop = false;
            button.Anchor = aligned.Anchor;
            button.Size = aligned.Size;
            button.Cursor = aligned.Cursor;
            button.FlatStyle = aligned.FlatStyle;
            button.FlatAppearance.BorderSize = aligned.FlatAppearance.BorderSize;
            button.FlatAppearance.MouseOverBackColor = aligned.FlatAppearance.MouseOverBackColor;
            button.FlatAppearance.MouseDownBackColor = aligned.FlatAppearance.MouseDownBackColor;
            button.UseVisualStyleBackColor = aligned.UseVisualStyleBackColor;

            if (aligned is NonSelectableButton host)
            {
                button.HoverColor = host.HoverColor;
            }

            button.Image = AssistantIcon.Create(GlyphColor());
            // With the same size as the aligned button, a Left of 500 and Width of 32 put this
            // button at 466, leaving a 2-pixel gap.
            button.Location = new Point(aligned.Left - aligned.Width - 2, aligned.Top);
            button.Click += OnClick;

            header.Controls.Add(button);
            // Moves it to the top of the z-order so it draws over any overlapping header control.
            button.BringToFront();

            toolTip = new ToolTip();
            toolTip.SetToolTip (button, ToolTipText);

            // Left null when sparkle is switched off, and the log line below then reports an empty
            // state.
            Sparkle = SparkleEffect.IsSwitchedOff ? null : SparkleEffect.Start(button, GlyphColor());

            Log.Info(string.Format("oylwH3VlvQctoy8mYb", aligned.Name, button.Location, Sparkle == null ? "" : "sparkling"));
        }
        catch (Exception ex)
        {
            Log.Error("QwZTuxvQmhBTFySzdr", ex);
        }
    }

    /// <summary>
    /// True when a loaded host assembly provides DockProtectedContent; the
    /// button is then not added.
    /// </summary>
    private static bool HasProtectedDock()
    {
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();
        for (var i = 0; i < assemblies.Length; i++)
        {
            var assembly = assemblies[i];
            // Both the case-insensitive name match and the type lookup, which returns null rather
            // than throwing, must succeed.
            if (string.Equals(assembly.GetName().Name, Draroro.Sage200.DesktopIntegration.HostAssemblyName, StringComparison.OrdinalIgnoreCase)
                && assembly.GetType("Sage.Accounting.WPF.Integration.DockProtectedContent", false) != null)
            {
                return true;
            }
        }

        return false;
    }

    private static System.Windows.Forms.ButtonBase FindAlignmentButton(System.Windows.Forms.Control parent)
    {
        System.Windows.Forms.ButtonBase candidate = null;
        var names = HeaderNames;
        for (var i = 0; i < names.Length; i++)
        {
            var name = names[i];
            // Controls[name] looks only at direct children; a name that is missing or not a
            // ButtonBase is skipped, and a smaller Left replaces the current candidate.
            if (parent.Controls[name] is System.Windows.Forms.ButtonBase found && (candidate == null || found.Left < candidate.Left))
            {
                candidate = found;
            }
        }

        return candidate;
    }

    // The dark theme gets its own glyph colour.
    private static Color GlyphColor()
    {
        return ThemeSupport.ActiveTheme == ActiveTheme.Dark ? AssistantIcon.DarkThemeGlyph : AssistantIcon.LightThemeGlyph;
    }

    private static void OnClick(object sender, EventArgs e)
    {
        // Owner is null when the sender is not a control or is not on a form.
        var owner = (sender as Control)?.FindForm();
        try
        {
            ElneTia.Open(owner, null, null);
        }
        catch (Exception ex)
        {
            Log.Error("c7G8DM64FlfQLaro80", ex);
        }
    }
}
