using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Draroro.Sage200.Assistant
{
    internal static partial class Launcher
    {
        /// <summary>Narrowest the assistant opens beside a dialog, in pixels</summary>
        internal const int DialogPanelMinWidth = 320;

        /// <summary>Open the assistant in the docked column of the Sage desktop (or the owner form), when the
        /// Chromium host is there</summary>
        internal static bool OpenInDesktop(Form Desktop, LaunchContext Context)
        {
            // Without the host this returns false before the form is touched, so the caller can
            // fall back.
            return CefView.IsHostAvailable() && OpenPanel(Desktop, Context);
        }

        /// <summary>Open the assistant in a window beside a modal dialog, when the Chromium host is there</summary>
        internal static bool OpenBesideDialog(Form Dialog, LaunchContext Context)
        {
            return CefView.IsHostAvailable() && OpenDialogPanel(Dialog, Context);
        }

        /// <summary>Shrink the form to the left of its screen, leaving the assistant's width free on the right</summary>
        internal static void MakeRoom(Form SageForm)
        {
            // A minimized form is left as it is. A maximized one is restored first so that setting
            // Bounds takes effect.
            if (SageForm == null || SageForm.WindowState == FormWindowState.Minimized) return;
            SageForm.WindowState = FormWindowState.Normal;
            var Area = ForScreen(SageForm).WorkingArea;
            // On a 1920 px working area the form gets 1460 px, but never less than its MinimumSize
            // width.
            SageForm.Bounds = new Rectangle(Area.Left, Area.Top, Math.Max(Area.Width - DockPanelOpenWidth, SageForm.MinimumSize.Width), Area.Height);
        }
    }

    /// <summary>Makes room beside the Sage window for the assistant</summary>
    internal static class SageShell
    {
        /// <summary>Shrink the owner form when it leaves no room for the assistant on its right; true if it was shrunk</summary>
        internal static bool TryMakeRoom(IWin32Window Owner)
        {
            var Form = Owner as Form;
            // No shrink is needed when the form is Normal and at least 460 px are free right of
            // it. Otherwise this returns true even when MakeRoom leaves a minimized form
            // untouched.
            if (Form == null || (Form.WindowState == FormWindowState.Normal && Screen.FromControl(Form).WorkingArea.Right - Form.Right >= Launcher.DockPanelOpenWidth)) return false;
            Launcher.MakeRoom(Form);
            return true;
        }
    }

    /// <summary>The assistant docked in the Sage desktop (DraroroPanelController)</summary>
    internal static class SidePanelHost
    {
        internal static bool Open(Form SageForm, LaunchContext Context)
        {
            // The form key is the form's type name, so every instance of one form type shares a
            // key.
            return DraroroPanelController.Attach(SageForm, new AttachInfo { PageUrl = Context.SurfaceUrl, FormKey = SageForm.GetType().FullName, Database = Context.Database, Site = Context.ContextSite });
        }

        internal static void SendRecord(string RecordJson) => DraroroPanelController.SendToSession(RecordJson);

        /// <summary>The form whose record is in view: moved clear of the docked column</summary>
        internal static void SetSource(Form SourceForm) => DraroroPanelController.MoveClearOfPanel(SourceForm);
    }

    /// <summary>The assistant in a window of its own beside a modal dialog, one per dialog, closed with it</summary>
    internal static class DialogPanelHost
    {
        /// <summary>
        /// Keyed by dialog. An entry is removed when its window closes.
        /// </summary>
        static readonly Dictionary<Form, AgentSession> Sessions = new Dictionary<Form, AgentSession>();

        internal static bool Open(Form Dialog, LaunchContext Context)
        {
            var Area = Screen.FromControl(Dialog).WorkingArea;
            // With a dialog ending at x 1500 on a 1920 px area, the width is 420. Below 320 no
            // window opens.
            var Width = Math.Min(Launcher.DockPanelOpenWidth, Area.Right - Dialog.Right);
            if (Width < Launcher.DialogPanelMinWidth) return false;

            FloatingAgentWindow Window = null;
            // The lambda captures Window and reads it later, so a view closing after construction
            // closes the window.
            var Session = new AgentSession("ElneTiaDialog", () => Window?.Close());
            // The dock and save-bounds actions do nothing: this window never docks and its bounds
            // are not kept.
            Window = new FloatingAgentWindow(Dialog, new Rectangle(Dialog.Right, Dialog.Top, Width, Dialog.Height), SystemColors.Control, SystemColors.ControlText, () => { }, () => { });
            // Closing the window releases the view and the entry. Closing the dialog closes the
            // window, which runs this.
            Window.FormClosed += (sender, e) => { Session.Close(); Sessions.Remove(Dialog); };
            Dialog.FormClosed += (sender, e) => Window.Close();
            Sessions[Dialog] = Session;
            // Showing the window with the dialog as owner keeps it above the dialog. This happens
            // before the view is attached and navigated.
            Window.Show(Dialog);
            Session.Attach(Window.HostPanel);
            Session.Navigate(Context.SurfaceUrl, Context.ContextSite, Context.Database);
            return true;
        }

        internal static void SendRecord(Form Dialog, string RecordJson)
        {
            AgentSession Session;
            // When the dialog has no session, the record is dropped.
            if (Sessions.TryGetValue(Dialog, out Session)) Session.Deliver(RecordJson);
        }
    }
}
