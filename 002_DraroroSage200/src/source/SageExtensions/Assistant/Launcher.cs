using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Sage.Common.Logging;

namespace Draroro.Sage200.Assistant
{
    /// <summary>Holds what the assistant needs in order to open a surface: the site URL, the database
    /// and the registered site, if any</summary>
    internal sealed class LaunchContext
    {
        public LaunchContext(string baseUrl, string database, IAssistantSite site, string siteValue = null)
        {
            this.BaseUrl = baseUrl;
            this.SurfaceUrl = baseUrl + (baseUrl.IndexOf('?') < 0 ? "?" : "&") + "draroro-client=sage200";
            this.Database = database;
            this.ContextSite = site;
            this.SiteValue = siteValue;
        }

        /// <summary>URL of the assistant page</summary>
        public string SurfaceUrl { get; private set; }

        /// <summary>Site URL that hosts the page</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Database name for the business site Sage is signed into</summary>
        public string Database { get; private set; }

        /// <summary>Registered site that supplied the page URL, or null if the default start page is used</summary>
        public IAssistantSite ContextSite { get; private set; }

        /// <summary>Value handed back by the registered site alongside its page URL, if any</summary>
        public string SiteValue { get; private set; }
    }

    internal static partial class Launcher
    {
        static readonly ILogger Logger = LoggingManager.GetLoggerForCurrentType();

        /// <summary>Title of the assistant</summary>
        const string AssistantTitle = "ElneTia";

        /// <summary>Registry key under which Windows records where Microsoft Edge is installed</summary>
        const string EdgeAppPathKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\msedge.exe";

        /// <summary>Widest the assistant window opens, in pixels</summary>
        internal const int DockPanelOpenWidth = 460;

        /// <summary>Open the assistant beside the owner form or the Sage desktop, falling back to a
        /// standalone browser window</summary>
        public static void Open(IWin32Window Owner, string RecordJson, string RecordQuery)
        {
            try
            {
                Sage.Accounting.Company ActiveCompany = Sage.Accounting.Application.StaticActiveCompany;
                // Not signed in: only a message is shown and nothing opens.
                if (ActiveCompany == null) 
                {
                    System.Windows.Forms.MessageBox.Show(
                        Owner,
                        "Please attempt to sign in first.",
                        "Please sign in",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }
                
                var Context = Resolve(ActiveCompany);

                // Hand the record over only when there is one and a registered site or local file to take it
                var AllowSite = !string.IsNullOrEmpty(RecordJson) && (Context.ContextSite != null || IsLocalUri(Context.BaseUrl));

                var OwnerForm = Owner as Form;

                // Modal data-entry forms
                if (OwnerForm != null && OwnerForm.Modal)
                {
                    // Tries at the dialog's current place first. If there is no room, it shrinks
                    // the owner and tries once more; if both fail it falls through to the browser
                    // window.
                    if (OpenBesideDialog(OwnerForm, Context) || (SageShell.TryMakeRoom(Owner) && OpenBesideDialog(OwnerForm, Context)))
                    {
                        if (AllowSite)
                        {
                            SendToDialogPanel(OwnerForm, RecordJson);
                        }
                        return;
                    }
                }
                else
                {
                    // Locate the Sage shell window, falling back to the owner form
                    var Desktop = DesktopButtonInjection.FindDesktop() ?? OwnerForm;
                    // With no desktop and no owner form, or when both attempts fail, it falls
                    // through to the browser window.
                    if (Desktop != null && (OpenInDesktop(Desktop, Context) || (SageShell.TryMakeRoom(Owner) && OpenInDesktop(Desktop, Context)))) 
                    {
                        if (AllowSite)
                        {
                            // When the owner is the desktop itself there is no separate source
                            // form to move clear of the column.
                            SendToPanel(RecordJson, OwnerForm == Desktop ? null : OwnerForm);
                        }
                        return;
                    }
                }
                
                // RecordQuery is appended to BaseUrl as it stands, so it must carry its own
                // separator. It is used only when the record may be handed over.
                OpenStandaloneUrl(Owner, AllowSite && !string.IsNullOrEmpty(RecordQuery) ? Context.BaseUrl + RecordQuery : Context.BaseUrl);
            }
            catch (Exception e)
            {
                // Every failure is logged and shown here; none reaches the caller.
                Logger.Error("Could not open assistant", e);
                Utils.Alert(e);
            }
        }

        /// <summary>Resolve the page URL for the site this database belongs to</summary>
        /// <param name="Company">Database the user is signed into</param>
        /// <returns>The context to use for this surface</returns>
        internal static LaunchContext Resolve(Sage.Accounting.Company Company)
        {
            // Null when the company has no connect string.
            var Database = ConnectStringDatabase(Company);
            string Value = null;

            // Attempt to read value from registered site
            var Site = ElneTia.RegisteredSite;

            // If registered site available
            if (Site != null)
            {
                try
                {
                    // Value comes from the site even when the URL is empty, and is then passed on
                    // to the default page URL.
                    var SitePageUrl = Site.PageUrl(Company, Database, out Value);
                    // A null or empty page URL from the site falls back to the default page, with
                    // no site recorded.
                    if (!string.IsNullOrEmpty(SitePageUrl))
                    {
                        return new LaunchContext(SitePageUrl, Database, Site, Value);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Exception reading site base url", e);
                    // After a failure the default page is used without any value the site may have
                    // set.
                    Value = null;
                }
            }

            return new LaunchContext(CustomerPortalApi.Url(Database, Value), Database, null, Value);
        }

        /// <summary>Determine whether the text is a local file URL</summary>
        /// <param name="Text">Text to test</param>
        /// <returns>True if the text starts with the file scheme</returns>
        static bool IsLocalUri(string Text)
        {
            return Text.StartsWith("file:///", StringComparison.Ordinal);
        }

        /// <summary>Open the assistant panel for the supplied form, if signed in</summary>
        /// <param name="SageForm">Form the panel is opened for</param>
        internal static void OpenPanelFor(Form SageForm)
        {
            Sage.Accounting.Company ActiveCompany = Sage.Accounting.Application.StaticActiveCompany;
            // Not signed in: returns without opening anything or telling the user.
            if (ActiveCompany == null) return;
            SidePanelHost.Open(SageForm, Resolve(ActiveCompany));
        }

        /// <summary>Database name for the company Sage is signed into, null if not signed in</summary>
        internal static string ActiveDatabase()
        {
            Sage.Accounting.Company ActiveCompany = Sage.Accounting.Application.StaticActiveCompany;
            if (ActiveCompany != null) return ConnectStringDatabase(ActiveCompany);
            return null;
        }

        /// <summary>
        /// NoInlining keeps each host call in a method of its own. The host types it names are then
        /// loaded only when that method first runs, not when Open is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SendToPanel(string RecordJson, Form SourceForm)
        {
            SidePanelHost.SendRecord(RecordJson);
            SidePanelHost.SetSource(SourceForm);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SetPanelSource(Form SourceForm)
        {
            SidePanelHost.SetSource(SourceForm);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool OpenPanel(Form SageForm, LaunchContext Context)
        {
            return SidePanelHost.Open(SageForm, Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool OpenDialogPanel(Form SageForm, LaunchContext Context)
        {
            return DialogPanelHost.Open(SageForm, Context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SendToDialogPanel(Form SageForm, string RecordJson)
        {
            DialogPanelHost.SendRecord(SageForm, RecordJson);
        }

        /// <summary>Open the URL in an Edge app window docked to the right of the screen, or in the default
        /// browser if Edge can't be found</summary>
        internal static void OpenStandaloneUrl(IWin32Window Owner, string Url)
        {
            var Browser = FindBrowser();
            if (Browser == null)
            {
                Logger.Info("Dynamic Web Page - open new browser window");
                // Without Edge, the shell opens the URL in the default browser and the window's
                // place and size are not set.
                Process.Start(new ProcessStartInfo(Url) { UseShellExecute = true });
                return;
            }

            var Area = ForScreen(Owner).WorkingArea;
            // 460 px on a 1920 px area. On an 800 px area it is capped at half, 400 px.
            var Width = Math.Min(DockPanelOpenWidth, Area.Width / 2);
            // Quotes in the URL become %22 so they cannot end the quoted --app value early. The
            // window sits flush with the right edge of the working area.
            var Argument = string.Format("--app=\"{0}\" --window-position={1},{2} --window-size={3},{4}", Url.Replace("\"", "%22"), Area.Right - Width, Area.Top, Width, Area.Height);
            Process.Start(new ProcessStartInfo(Browser, Argument) { UseShellExecute = false });
        }

        static string ConnectStringDatabase(Sage.Accounting.Company Company)
        {
            if (string.IsNullOrEmpty(Company.ConnectString)) return null;
            // Gives an empty string when the connect string names no catalog.
            return new System.Data.SqlClient.SqlConnectionStringBuilder(Company.ConnectString).InitialCatalog;
        }

        /// <summary>Find the installed Microsoft Edge from the registry, or null if none is registered</summary>
        static string FindBrowser()
        {
            // A per-user registration is tried before the machine-wide one; the first path that
            // exists on disk wins.
            foreach (var Root in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                using (var Key = Root.OpenSubKey(EdgeAppPathKey))
                {
                    // The key's default, unnamed value holds the executable's path. A path to a
                    // missing file is skipped.
                    var Location = Key == null ? null : Key.GetValue(null) as string;
                    if (!string.IsNullOrEmpty(Location) && File.Exists(Location))
                    {
                        return Location;
                    }
                }
            }
            return null;
        }

        /// <summary>Screen the owner window is on, or the primary screen if there is no owner window</summary>
        static Screen ForScreen(IWin32Window Owner)
        {
            // An owner whose window handle is not yet created also falls back to the primary
            // screen.
            if (Owner == null || Owner.Handle == IntPtr.Zero) return Screen.PrimaryScreen;
            return Screen.FromHandle(Owner.Handle);
        }
    }
}
