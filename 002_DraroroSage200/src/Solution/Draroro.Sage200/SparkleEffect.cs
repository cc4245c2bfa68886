/*
 * Animates a button's image until something stops it. Start builds the effect, hooks the button's
 * Click and Disposed events, attaches the context menu and starts the timer. Each tick adds
 * elapsed time only while the button is on screen and picks a frame from it. Every exit path ends
 * in Stop, which restores the original image and disposes the frames. SwitchOff also records the
 * opt-out in the registry and detaches the menu, and IsSwitchedOff reads that opt-out back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Sage.Common.Logging;
using Draroro.Sage200.Assistant;

/// <summary>
/// Makes the header button sparkle by cycling its image through 30 frames
/// drawn up front, on a 50 ms Windows Forms timer. The effect stops when
/// the button is clicked, disposed, or after a fixed time. A context menu
/// item switches it off for good through a per-user registry value.
/// </summary>
internal sealed class SparkleEffect
{
    internal static int DurationSeconds = 30;
    internal static string SettingsKey = @"Software\Sage MMS\StandardDesktop\Session Settings\";

    private const string SparkleOffValue = "SparkleOff";
    internal const string Tooltip = "Stop annoying sparkle";
    private const int CycleMilliseconds = 1500;
    private const int FrameInterval = 50;
    private const int MaximumElapsed = 250;
    private static readonly ILogger Log = LoggingManager.GetLoggerForCurrentType();
    private readonly ButtonBase button;
    private readonly Image original;
    private readonly Image[] frames;
    private readonly System.Windows.Forms.Timer timer;
    private readonly ContextMenuStrip menu;
    private bool running;
    private int elapsed;
    private int lastTick;

    private SparkleEffect(ButtonBase button, Color glyph)
    {
        this.button = button;
        original = button.Image;
        frames = new Image[30];

        for (var i = 0; i < frames.Length; i++)
        {
            // Frame i gets phase i/30, so the phases run from 0 up to 29/30 and the cycle loops
            // without repeating its start.
            frames[i] = AssistantIcon.Create(glyph, (double)i / frames.Length);
        }

        timer = new System.Windows.Forms.Timer();
        timer.Interval = FrameInterval;
        timer.Tick += OnTick;
        menu = new ContextMenuStrip();
        menu.Items.Add(Tooltip, null, OnSwitchOffClick);
    }

    internal bool IsRunning
    {
        get { return running; }
    }

    internal static bool IsSwitchedOff
    {
        get
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(SettingsKey))
                {
                    var value = key?.GetValue(SparkleOffValue);
                    // The value counts only when stored as a nonzero DWORD; a missing key or value
                    // gives null and reads as not switched off.
                    return value is int && (int)value != 0;
                }
            }
            catch (Exception ex)
            {
                Log.Warn("BNuGoSWs9OJ1JNTVjP" + ex.Message);
                // A failed registry read leaves the sparkle enabled rather than throwing.
                return false;
            }
        }
    }

    internal static SparkleEffect Start(ButtonBase Button, Color Glyph)
    {
        SparkleEffect effect = new SparkleEffect(Button, Glyph);

        Button.Click += effect.OnButtonClick;
        Button.Disposed += effect.OnButtonDisposed;
        Button.ContextMenuStrip = effect.menu;

        effect.running = true;
        effect.lastTick = System.Environment.TickCount;
        effect.timer.Start();
        return effect;
    }

    internal void Stop()
    {
        // Click, dispose, tick and SwitchOff can all reach Stop, and this flag makes every call
        // after the first do nothing.
        if (!running)
        {
            return;
        }

        running = false;
        timer.Stop();
        // The timer is disposed rather than paused, so a stopped effect cannot restart; Start
        // builds a new instance.
        timer.Dispose();
        button.Click -= OnButtonClick;

        try
        {
            // Once the button is disposed, only the frames are released.
            if (!button.IsDisposed)
            {
                button.Image = original;
            }

            foreach (var frame in frames)
            {
                frame.Dispose();
            }
        }
        catch (Exception ex)
        {
            Log.Error("qZKRfcyEMT0o0sFSwP", ex);
        }
    }

    internal void SwitchOff()
    {
        try
        {
            using (var key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue(SparkleOffValue, 1, RegistryValueKind.DWord);
            }

            Log.Info("Sparkle disabled for this product");
        }
        catch (Exception ex)
        {
            Log.Warn("3aYLaF7CEVmwSgl0P0" + ex.Message);
        }

        Stop();

        // The menu is disposed below, so OnButtonDisposed must not dispose it again later.
        button.Disposed -= OnButtonDisposed;

        if (ReferenceEquals(button.ContextMenuStrip, menu))
        {
            button.ContextMenuStrip = null;
        }

        if (button.IsHandleCreated)
        {
            // Disposal is posted to the message loop because this runs from the menu's own item
            // Click handler.
            button.BeginInvoke((MethodInvoker)menu.Dispose);
        }
    }

    private void OnButtonClick(object sender, EventArgs e)
    {
        Stop();
    }

    private void OnSwitchOffClick(object sender, EventArgs e)
    {
        try
        {
            SwitchOff();
        }
        catch (Exception ex)
        {
            Log.Error("tVwCvbU7rAJn99yBMK", ex);
        }
    }

    private void OnButtonDisposed(object sender, EventArgs e)
    {
        Stop();
        menu.Dispose();
    }

    private void OnTick(object sender, EventArgs e)
    {
        try
        {
            var now = System.Environment.TickCount;
            // Capping the step at 250 ms keeps a stalled message loop from skipping most of the
            // run in one tick.
            var step = Math.Min(now - lastTick, MaximumElapsed);
            lastTick = now;

            // lastTick is updated before this check, so time spent hidden or minimized is never
            // counted afterwards.
            if (!IsShowing())
            {
                return;
            }

            elapsed += step;

            // With the default of 30 seconds, the effect ends once 30000 ms of visible time have
            // accumulated.
            if (elapsed >= DurationSeconds * 1000)
            {
                Stop();
                return;
            }

            // With elapsed at 2000, 2000 % 1500 = 500 and 500 * 30 / 1500 = 10, so frame 10 is
            // shown; the index always stays between 0 and 29.
            button.Image = frames[(elapsed % CycleMilliseconds) * frames.Length / CycleMilliseconds];
        }
        catch (Exception ex)
        {
            Log.Error("KIpxusCm5ozCAZD1k3", ex);
            // Any failure during a tick ends the effect instead of repeating the error every 50
            // ms.
            Stop();
        }
    }

    private bool IsShowing()
    {
        if (!button.Visible)
        {
            return false;
        }

        var form = button.FindForm();
        // A button with no parent form counts as not showing, so its animation does not advance.
        return form != null && form.WindowState != FormWindowState.Minimized;
    }
}
