/*
 * Runs a caller's work on a dedicated STA thread and saves WinForms forms as PNG images without
 * showing them on the visible desktop. Run starts a 100 ms WinForms timer on that thread, and each
 * tick calls AnswerDialogs, which clicks a button on any standard dialog box the thread has opened
 * and records the dialog's text in Dialogs. Screenshot builds on Run: it creates the form, shows
 * it off screen, lets an optional Prepare step change it, then Save renders it. Pump lets queued
 * messages run between steps. The handled set and Dialogs are static and are reset at the start of
 * every Run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// Runs work on a worker STA thread that answers the message boxes it raises,
    /// and renders forms off screen to PNG files.
    /// </summary>
    public static class FormCapture
    {
        /// <summary>
        /// Text of each dialog answered during the current Run, with its static labels joined by
        /// spaces; ShowOffScreen puts it in its error message.
        /// </summary>
        public static List<string> Dialogs { get; } = new List<string>();

        /// <summary>
        /// Chooses the button order AnswerDialogs tries: Yes, OK, Close, Retry when true, and
        /// Close, Retry, OK, No when false.
        /// </summary>
        public static bool PreferYes { get; set; }

        public static void Run(Action Work)
        {
            Exception failure = null;

            Dialogs.Clear();
            // Clearing the set stops a handle recorded in an earlier run, which Windows may hand
            // out again, from hiding a new dialog.
            handled.Clear();

            // The theme is only attempted on the first call, and that call comes before the worker
            // thread creates any form.
            SageDesktopLook.Start();

            Thread thread = new Thread(delegate ()
            {
                // The timer belongs to the worker thread, so it only ticks while that thread
                // dispatches messages, for example inside a modal dialog's loop or in Pump.
                using (System.Windows.Forms.Timer messages = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    messages.Tick += delegate (object s, EventArgs e) { AnswerDialogs(); };
                    messages.Start();
                    try { Work(); }
                    catch (Exception ex) { failure = ex; }
                    finally { messages.Stop(); }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks the caller until Work finishes, so a failure is rethrown on the calling
            // thread wrapped in an ApplicationException that keeps the original as InnerException.
            thread.Join();

            if (failure != null)
                throw new ApplicationException(failure.Message, failure);
        }

        // Opens the form off screen on the worker thread, renders it, and saves the PNG.
        public static void Screenshot(Func<Form> Create, string FileName, Action<Form> Prepare = null)
        {
            Run(delegate ()
            {
                using (Form form = Create())
                {
                    ShowOffScreen(form);
                    if (Prepare != null)
                    {
                        Prepare(form);
                        // Prepare's changes are pumped through before Save reads the form.
                        Pump();
                    }
                    Save(form, FileName);
                    form.Close();
                }
            });
            Log.Info("Screenshot rendered: " + FileName + " (off screen, real Sage form code)");
        }

        // Shows the form far outside the visible desktop, without a taskbar button.
        public static void ShowOffScreen(Form Form)
        {
            Form.StartPosition = FormStartPosition.Manual;
            Form.Location = new Point(-32000, -32000);
            Form.ShowInTaskbar = false;
            Form.Show();
            Pump();
            // A dialog answered while the form was loading can leave it closed or disposed.
            if (Form.IsDisposed || !Form.Visible)
                throw new ApplicationException("Could not show form " + Form.Text + " off screen. Dialogs seen: " + string.Join("; ", Dialogs));
        }

        public static void Save(Form Form, string FileName)
        {
            Point location;
            double opacity;
            int invisible;
            IntPtr hdc;
            bool captured;

            // Layout, data binding and the theme's frame / caption colouring can still be in
            // the pipeline when a bitmap is taken straight after show.
            Form.ActiveControl = null;
            Pump();

            // The bitmap is the full window size, including the invisible resize borders that are
            // trimmed off before saving.
            using (Bitmap image = new Bitmap(Form.Width, Form.Height))
            {
                location = Form.Location;
                opacity = Form.Opacity;
                try
                {
                    // Nearly transparent and click-through while it sits on screen,
                    // with its frame drawn as active.
                    Form.Opacity = 0.01;
                    // WS_EX_TRANSPARENT lets mouse input pass through the window while it briefly
                    // sits at the desktop origin.
                    SetWindowLong(Form.Handle, GWL_EXSTYLE, GetWindowLong(Form.Handle, GWL_EXSTYLE) | WS_EX_TRANSPARENT);
                    Form.Location = new Point(0, 0);
                    // A wParam of 1 makes the window draw its caption and frame as active, even
                    // though it has no focus.
                    SendMessage(Form.Handle, WM_NCACTIVATE, new IntPtr(1), IntPtr.Zero);
                    Pump();
                    using (Graphics graphics = Graphics.FromImage(image))
                    {
                        hdc = graphics.GetHdc();
                        try { captured = PrintWindow(Form.Handle, hdc, PW_RENDERFULLCONTENT); }
                        finally { graphics.ReleaseHdc(hdc); }
                    }
                }
                finally
                {
                    // restore before the final frame read, or that reads the off screen bounds
                    Form.Location = location;
                    SetWindowLong(Form.Handle, GWL_EXSTYLE, GetWindowLong(Form.Handle, GWL_EXSTYLE) & ~WS_EX_TRANSPARENT);
                    Form.Opacity = opacity;
                }

                // If PrintWindow fails or the sampled pixels are all one colour, the form's own
                // DrawToBitmap draws over the same image.
                if (!captured || IsBlank(image))
                {
                    Log.Info("PrintWindow returned blank content for " + Form.Text + ", used Sage renderer");
                    Form.DrawToBitmap(image, new Rectangle(0, 0, Form.Width, Form.Height));
                }

                invisible = InvisibleFrame(Form);
                if (invisible > 0 && image.Width > 2 * invisible && image.Height > invisible)
                {
                    // Example: with a 7 pixel border and an 816 by 639 image, the crop starts at x
                    // 7 and is 802 by 632; the same width comes off the left, right and bottom,
                    // but not the top.
                    using (Bitmap cropped = image.Clone(new Rectangle(invisible, 0, image.Width - 2 * invisible, image.Height - invisible), image.PixelFormat))
                        cropped.Save(FileName, ImageFormat.Png); // trimmed back to the visible frame
                }
                else
                {
                    image.Save(FileName, ImageFormat.Png);
                }
            }
        }

        static bool IsBlank(Bitmap Image)
        {
            // Every sampled pixel is compared with the centre pixel.
            Color first = Image.GetPixel(Image.Width / 2, Image.Height / 2);
            // Rows start at 40 and both loops step by 3, leaving a 10 pixel margin; an image under
            // 51 pixels high has no sampled rows, so it counts as blank.
            for (int y = 40; y < Image.Height - 10; y += 3)
                for (int x = 10; x < Image.Width - 10; x += 3)
                    if (Image.GetPixel(x, y) != first)
                        return false;
            return true;
        }

        // Width of the invisible resize border on each side: the gap between the window
        // rectangle and the frame bounds reported by the desktop window manager.
        static int InvisibleFrame(Form Form)
        {
            try
            {
                RECT window;
                RECT frame;
                bool got = GetWindowRect(Form.Handle, out window);
                // The border width is taken from the left edge only and applied to all three
                // trimmed sides; any failure or exception gives 0, and the image is then saved
                // uncropped.
                if (got && DwmGetWindowAttribute(Form.Handle, 9, out frame, Marshal.SizeOf(typeof(RECT))) == 0)
                    return Math.Max(0, frame.Left - window.Left);
            }
            catch (Exception) { }
            return 0;
        }

        public static void Pump()
        {
            // Twenty rounds of DoEvents with a 25 ms sleep give queued layout, paint and timer
            // messages about half a second to run.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                Thread.Sleep(25);
            }
        }

        // ---- auto answering modal dialogs -------------------------------------

        static readonly HashSet<IntPtr> handled = new HashSet<IntPtr>();

        static string ClassName(IntPtr Window)
        {
            StringBuilder name = new StringBuilder(256);
            // Class names longer than the 256 character buffer are cut short.
            GetClassName(Window, name, name.Capacity);
            return name.ToString();
        }

        static string WindowText(IntPtr Window)
        {
            StringBuilder text = new StringBuilder(2048);
            GetWindowText(Window, text, text.Capacity);
            return text.ToString();
        }

        static void AnswerDialogs()
        {
            // Only the worker thread's own top-level windows are enumerated, because the timer
            // tick runs on that thread.
            EnumThreadWindows(GetCurrentThreadId(), delegate (IntPtr dialog, IntPtr p)
            {
                // only standard dialog boxes, each one handled once
                if (ClassName(dialog) != "#32770" || !handled.Add(dialog))
                    return true;

                List<string> texts = new List<string>();
                Dictionary<string, IntPtr> buttons = new Dictionary<string, IntPtr>(StringComparer.OrdinalIgnoreCase);
                EnumChildWindows(dialog, delegate (IntPtr child, IntPtr q)
                {
                    string kind = ClassName(child);
                    string text = WindowText(child);
                    if (kind == "Static")
                    {
                        if (text.Length > 0) texts.Add(text);
                    }
                    else if (kind == "Button")
                    {
                        // Ampersands are removed and keys are compared ignoring case, so "&Yes"
                        // matches "Yes"; a later button with the same text replaces the earlier
                        // one.
                        buttons[text.Replace("&", "")] = child;
                    }
                    return true;
                }, IntPtr.Zero);

                // Example: a Yes/No box gives "No" when PreferYes is false and "Yes" when it is
                // true; a box with only Cancel matches nothing, and the answer is null.
                string answer = (PreferYes ? new[] { "Yes", "OK", "Close", "Retry" } : new[] { "Close", "Retry", "OK", "No" })
                    .FirstOrDefault(b => buttons.ContainsKey(b));
                string dialogText = string.Join(" ", texts);
                Dialogs.Add(dialogText);
                // "0" is logged when no listed button was found.
                Log.Info("Dialog [" + (answer ?? "0") + "] " + dialogText.Replace("\r", " ").Replace("\n", " "));

                // PostMessage only queues the click or close, so the dialog's modal loop handles
                // it after this enumeration has returned.
                if (answer != null)
                    PostMessage(buttons[answer], BM_CLICK, IntPtr.Zero, IntPtr.Zero);
                else
                    PostMessage(dialog, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                return true;
            }, IntPtr.Zero);
        }

        // ---- Windows message plumbing -----------------------------------------

        const uint PW_RENDERFULLCONTENT = 0x00000002;
        const int GWL_EXSTYLE = -20;
        const int WS_EX_TRANSPARENT = 0x20;
        const uint WM_NCACTIVATE = 0x0086;
        const uint WM_CLOSE = 0x0010;
        const uint BM_CLICK = 0x00F5;

        /// <summary>
        /// Returning true from the callback tells Windows to carry on with the enumeration.
        /// </summary>
        delegate bool EnumWindowsProc(IntPtr window, IntPtr data);

        /// <summary>
        /// Sequential layout keeps the four ints in the same order as the Win32 RECT, so the struct
        /// can be filled by GetWindowRect and DwmGetWindowAttribute.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECT { public int Left, Top, Right, Bottom; }

        [DllImport("user32.dll")]
        static extern bool PrintWindow(IntPtr window, IntPtr device, uint flags);

        [DllImport("user32.dll")]
        static extern bool GetWindowRect(IntPtr window, out RECT rect);

        [DllImport("dwmapi.dll")]
        static extern int DwmGetWindowAttribute(IntPtr window, int attribute, out RECT rect, int size);

        [DllImport("user32.dll")]
        static extern int GetWindowLong(IntPtr window, int index);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr window, int index, int value);
        
        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        static extern bool EnumThreadWindows(int thread, EnumWindowsProc callback, IntPtr data);

        [DllImport("user32.dll")]
        static extern bool EnumChildWindows(IntPtr window, EnumWindowsProc callback, IntPtr data);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetClassName(IntPtr window, StringBuilder name, int size);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr window, StringBuilder text, int size);

        [DllImport("user32.dll")]
        static extern bool PostMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        static extern int GetCurrentThreadId();
    }
}
