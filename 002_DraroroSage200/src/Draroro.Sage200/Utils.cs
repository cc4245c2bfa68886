/*
 * Gathers static helpers for Sage 200 add-in code: showing exceptions to the user, turning a
 * form's discovery panel into a message banner, looking up sales order analysis codes and list
 * columns, running SqlCommands, locating report files, sending email directly or through a queue,
 * and loading the Sage resolver assembly from the install path held in the registry. Each database
 * helper takes a command built by the caller, attaches a connection from the Sage connection
 * factory and disposes that connection before returning, unless the command already carries a
 * transaction. Error reporting runs through Alert, which either shows the message as-is or passes
 * it to HandleException and AlertUser along with the calling method.
 */
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200
{
    /// <summary>
    /// Static so that Alert and GetDescription can act as extension methods on any exception or
    /// enum value.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// These five constants drive FindCore200: a subkey under the current user hive, the value
        /// holding the install folder, and the assembly, type and static method reached by
        /// reflection.
        /// </summary>
        private const string RegistryPath = @"Software\Sage\MMS";
        private const string RegistryKeyName = "ClientInstallLocation";
        private const string CoreAssemblyFile = "Sage.Common.dll";
        private const string ResolverTypeName = "Sage.Common.Utilities.AssemblyResolver";
        private const string ResolverMethodName = "GetResolver";

        public static IntPtr SageEnviornmentWindowHandle { get; set; }

        /// <summary>
        /// Data and licence exceptions carry messages meant for the user, so they are shown
        /// plainly; any other exception is reported together with the class and method that called
        /// Alert.
        /// </summary>
        public static void Alert(this Exception ex)
        {
            if (ex is DataException || ex is LicenseException)
            {
                MessageBox.Show(ex.Message, "Draroro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                // Frame 0 is Alert itself, so frame 1 is the method that called it, and that
                // method's name and declaring type appear in the dialog.
                HandleException(new StackTrace().GetFrame(1).GetMethod(), ex);
            }
        }

        /// <summary>
        /// Does nothing when the form has no DISCOVERY_PANEL control.
        /// </summary>
        public static void CloseDiscoveryPanel(Sage.Common.Amendability.AmendableForm Form)
        {
            Sage.Common.Amendability.AmendableControl amendableControl = Form.FindControlByName("DISCOVERY_PANEL");
            if (amendableControl != null)
                (amendableControl.UnderlyingControl as Sage.Accounting.Common.Forms.DiscoverabilityPanel).Visible = false;
        }

        public static void SetDiscoveryPanelText(Sage.Common.Amendability.AmendableForm Form, string Text)
        {
            // Uses DarkSeaGreen as the default banner colour.
            SetDiscoveryPanelText(Form, Text, Color.DarkSeaGreen);
        }

        /// <summary>
        /// Shows Text in black 10pt Tahoma, hides the panel's own label, removes the help label,
        /// then colours and shows the panel; the text and label controls are looked up without null
        /// checks, so they must exist whenever DISCOVERY_PANEL does.
        /// </summary>
        public static void SetDiscoveryPanelText(Sage.Common.Amendability.AmendableForm Form, string Text, Color BackColor)
        {
            Sage.Common.Amendability.AmendableControl amendableControl = Form.FindControlByName("DISCOVERY_PANEL");
            if (amendableControl != null)
            {
                Sage.Accounting.Common.Forms.DiscoverabilityPanel discoverabilityPanel = amendableControl.UnderlyingControl as Sage.Accounting.Common.Forms.DiscoverabilityPanel;

                Form.FindControlByName("DISCOVERY_PANEL_TASKTEXT").Text = Text;
                Form.FindControlByName("DISCOVERY_PANEL_TASKTEXT").Font = new Font("Tahoma", 10f, FontStyle.Regular);
                Form.FindControlByName("DISCOVERY_PANEL_TASKTEXT").ForeColor = Color.Black;
                Form.FindControlByName("DISCOVERY_PANEL_LABEL").Visible = false;

                //Remove the attached controls
                var ExtraControl = Form.FindControlByName("DISCOVERY_PANEL_LABELHELP");
                // Taking the help control out of the panel's Controls collection removes it
                // instead of only hiding it; forms without that control skip this step.
                if (ExtraControl != null)
                    discoverabilityPanel.Controls.Remove(ExtraControl.UnderlyingControl);

                discoverabilityPanel.BackColor = BackColor;
                discoverabilityPanel.Visible = true;
            }
        }

        /// <summary>
        /// Builds the text from the exception message plus the message of its immediate inner
        /// exception (one level only), then reports it under mb's declaring type name and method
        /// name.
        /// </summary>
        private static void HandleException(MethodBase mb, Exception ex)
        {
            StringBuilder sbException = new StringBuilder(ex.Message);
            Exception eInner = ex.InnerException;

            if (eInner != null)
            {
                sbException.AppendLine(ex.InnerException.Message);
            }

            AlertUser(mb.DeclaringType.Name, mb.Name, sbException.ToString());
        }

        private static void AlertUser(string strClass, string strMethod, string strMessage)
        {
            // For class Foo, method Bar and message x, the dialog reads "Class: Foo", "Method:
            // Bar", a blank line, then x.
            MessageBox.Show(string.Format("Class: {0}\r\nMethod: {1}\r\n\r\n{2}", strClass, strMethod, strMessage), "Oops! Sorry, something's gone wrong.", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Walks the analysis code mappings of a new SOPReturn and returns the values of the first
        /// code whose name equals AnalysisCode exactly, with case counted; returns null when no
        /// name matches.
        /// </summary>
        public static Sage.Accounting.Common.AnalysisCodeValueCollection FetchSOPAnalysisCodeValues(string AnalysisCode)
        {
            Sage.Accounting.Common.AnalysisCodeValueCollection values = null;

            foreach (Sage.Accounting.Common.AnalysisCodeMapping code in new Sage.Accounting.SOP.SOPReturn().AnalysisCodeMappings)
            {
                if (code.AnalysisCode.Name == AnalysisCode)
                {
                    values = code.AnalysisCode.Values;
                    break;
                }
            }

            return values;
        }

        /// <summary>
        /// Returns the slot index of the mapping whose DbKey equals AnalysisCodeID; an ID of 0
        /// skips the search, and both that case and an ID that matches nothing return 0.
        /// </summary>
        public static int FetchSOPAnalysisCodeSlotIndex(long AnalysisCodeID)
        {
            int Index = 0;

            if (AnalysisCodeID != 0)
            {
                foreach (Sage.Accounting.Common.AnalysisCodeMapping code in new Sage.Accounting.SOP.SOPReturn().AnalysisCodeMappings)
                {
                    if (code.AnalysisCodeMappingDbKey == AnalysisCodeID)
                    {
                        Index = code.SlotIndex;
                        break;
                    }
                }
            }

            return Index;
        }

        /// <summary>
        /// Trims both captions before comparing them, so " Date " matches "Date" but "date" does
        /// not; returns the Index of the first match or -1 when nothing matches.
        /// </summary>
        public static int GetColumnIndex(Sage.Common.Controls.List List, string Caption)
        {
            foreach (Sage.Common.Controls.ListColumn listColumn in List.Columns)
            {
                if (listColumn.Caption.Trim() == Caption.Trim())
                    return listColumn.Index;
            }

            return -1;
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens a closed connection itself and closes it again, so the new
        /// factory connection needs no explicit Open; the finally block disposes the adapter and
        /// the connection even when Fill throws.
        /// </summary>
        public static DataTable GetData(SqlCommand Command)
        {
            SqlConnection conn = null;
            SqlDataAdapter dataAdapter = null;

            try
            {
                conn = Sage.ObjectStore.DbConnectionFactory.CreateNew() as SqlConnection;
                var table = new DataTable();
                Command.Connection = conn;
                dataAdapter = new SqlDataAdapter(Command);
                dataAdapter.Fill(table);
                return table;
            }
            finally
            {
                if (dataAdapter != null)
                {
                    dataAdapter.Dispose();
                    dataAdapter = null;
                }

                if (conn != null)
                {
                    // The connection is closed only if it is still open, and it is disposed in
                    // every case.
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row that Command produces, running on a new
        /// factory connection that is disposed before the method returns.
        /// </summary>
        public static object GetScalar(SqlCommand Command)
        {
            SqlConnection conn = null;

            try
            {
                conn = Sage.ObjectStore.DbConnectionFactory.CreateNew() as SqlConnection;
                Command.Connection = conn;
                return Command.ExecuteScalar();
            }
            finally
            {
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        /// <summary>
        /// A command carrying a transaction must run on that transaction's connection, so that
        /// connection is reused and left open for the caller to commit or roll back; otherwise a
        /// new connection is created and disposed here. Returns ExecuteNonQuery's affected-row
        /// count.
        /// </summary>
        public static int Execute(SqlCommand Command)
        {
            SqlConnection conn = null;

            try
            {
                if (Command.Transaction == null)
                {
                    conn = Sage.ObjectStore.DbConnectionFactory.CreateNew() as SqlConnection;
                    Command.Connection = conn;
                }
                else
                {
                    Command.Connection = Command.Transaction.Connection;
                }

                return Command.ExecuteNonQuery();
            }
            finally
            {
                // conn is set only in the branch without a transaction, so a transaction's
                // connection is never closed here.
                if (conn != null)
                {
                    if (conn.State == ConnectionState.Open) conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }
        }

        /// <summary>
        /// For items with Item &gt;= 0, a value that parses as a date other than DateTime.MinValue
        /// becomes its short date string in the current culture; null, unparsable and MinValue
        /// values become empty.
        /// </summary>
        public static void FormatListItemDate(Sage.Common.Controls.ListItemFormatEventArgs e)
        {
            if (e.Item >= 0)
            {
                if (e.Value != null)
                {
                    if (DateTime.TryParse(e.Value.ToString(), out DateTime dtValue))
                        if (dtValue != DateTime.MinValue)
                            e.Value = dtValue.ToShortDateString();
                        else
                            e.Value = string.Empty;
                    else
                        e.Value = string.Empty;
                }
                else
                {
                    e.Value = string.Empty;
                }
            }

            // Cancel is set on every call, including items with a negative Item, whose Value is
            // left unchanged.
            e.Cancel = true;
        }

        /// <summary>
        /// Looks for Filename in a folder under the Sage application root named after the enum
        /// member, so for a member named X it returns RootPath\X\Filename when that file exists;
        /// otherwise it throws ApplicationException.
        /// </summary>
        public static string GetReport(Sage200ReportTypeEnum ReportType, string Filename)
        {
            string RootPath = Path.Combine(Sage.Accounting.Application.RootPath, $"{Enum.GetName(typeof(Sage200ReportTypeEnum), ReportType)}");
            string RootPathLegacy = Path.Combine(Sage.Accounting.Application.RootPath, $"{Enum.GetName(typeof(Sage200ReportTypeEnum), ReportType)}");

            if (File.Exists(Path.Combine(RootPath, Filename)))
            {
                return Path.Combine(RootPath, Filename);
            }
            else if (File.Exists(Path.Combine(RootPathLegacy, Filename)))
            {
                return Path.Combine(RootPathLegacy, Filename);
            }
            else
            {
                throw new ApplicationException($"Report '{Filename}' has not been located in the RootPath.");
            }
        }

        /// <summary>
        /// Append array of report to an email
        /// 
        /// You should construct reports using Utils.GetReport() method first
        /// </summary>
        public static void SendEmail(string[] EmailAddresses, string Subject, string Body)
        {
            SendEmail(EmailAddresses, Subject, Body, null);
        }

        /// <summary>
        /// Both overloads forward to SendEmail(Email), passing null for any CC addresses or
        /// attachments they omit.
        /// </summary>
        public static void SendEmail(string[] EmailAddresses, string Subject, string Body, string[] Attachments)
        {
            SendEmail(EmailAddresses, null, Subject, Body, Attachments);
        }
        public static void SendEmail(string[] EmailAddresses, string[] CCAddresses, string Subject, string Body, string[] Attachments)
        {
            SendEmail(new Email(EmailAddresses, CCAddresses, Subject, Body, Attachments));
        }
        /// <summary>
        /// With queueing turned on, the email is pushed to the queue and nothing else runs.
        /// Otherwise server details come from the stored settings, unless the email names its own
        /// Server, in which case the sender, credentials, SSL flag and port are all taken from the
        /// email.
        /// </summary>
        public static void SendEmail (Email email)
        {
            QUAVONEXSetting settings = QUAVONEXSettings.Fetch();

            MailerSettings mailerSettings;

            if (settings.EmailQueueing)
            {
                QUAVONEXEmailQueues.Push(email);
                return;
            }
            else if (string.IsNullOrEmpty(settings.EmailServer))
            {
                if(!settings.EmailOAuth)
                    throw new ApplicationException("There was problem sending email. Please ensure legacy email configuration has been turned back on.");
            }

            if (string.IsNullOrEmpty(email.Server))
            {
                mailerSettings = settings.GetMailerSettings();
            }
            else
            {
                mailerSettings = new MailerSettings();
                mailerSettings.MailServer = email.Server;
                mailerSettings.MailSender = email.Sender;
                mailerSettings.MailPassword = email.Password;
                mailerSettings.MailUsername = email.Username;

                mailerSettings.SSL = email.SSL;
                mailerSettings.MailPort = email.Port;
            }

            Mailer.SendMessage(mailerSettings, email);
        }

        /// <summary>
        /// Filters nominal codes on NominalCodeID and returns the NominalSpecification of the first
        /// result, or null when no code has that key.
        /// </summary>
        public static Sage.Accounting.Common.NominalSpecification GetNominalSpecification(long NominalKey)
        {
            var nominalCodes = Sage.Accounting.NominalLedger.NominalCodesFactory.Factory.CreateNew();
            nominalCodes.Query.Filters.Add(new Sage.ObjectStore.Filter("NominalCodeID", NominalKey));
            nominalCodes.Find();

            var item = nominalCodes.First;
            if (item != null)
            {
                return item.NominalSpecification;
            }

            return null;
        }

        /// <summary>
        /// Reads the client install folder from the current user's registry, loads the assembly
        /// file found there and invokes the parameterless static resolver method, discarding its
        /// return value; it does nothing when the key, the value or the file is missing.
        /// </summary>
        public static void FindCore200()
        {
            string coreLocation = string.Empty;
            
            using(var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                if (key != null)
                {
                    // A value that is not a string becomes null through the as cast, and the
                    // IsNullOrEmpty check below then treats it as missing.
                    object installLocation = key.GetValue(RegistryKeyName);
                    if (installLocation != null)
                        coreLocation = installLocation as string;
                }

                if (!string.IsNullOrEmpty(coreLocation))
                {
                    var binFile = Path.Combine(coreLocation, CoreAssemblyFile);
                    if (File.Exists(binFile))
                    {
                        var precompiledType = System.Reflection.Assembly
                            .LoadFrom(binFile)
                            .GetType(ResolverTypeName);

                        // GetType and GetMethod return null when a name is not found, and in that
                        // case the next line throws.
                        var method = precompiledType.GetMethod(ResolverMethodName);
                        method.Invoke(null, null);
                    }
                }
            }
        }

        /// <summary>
        /// For "X.dll" this returns LocalAppData\Sage\Sage 200\AssemblyCache\X.dll; it does not
        /// check whether the file exists.
        /// </summary>
        public static string GetAssemblyCachePath(string dllName)
        {
            var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            return Path.Combine(localAppDataPath, "Sage", "Sage 200", "AssemblyCache", dllName);
        }

        /// <summary>
        /// Returns the member's Description attribute text, or else its name. A value with no
        /// single matching field, such as combined flags ("A, B") or an undefined number ("5"),
        /// makes GetField return null, so the ToString text is returned.
        /// </summary>
        public static string GetDescription(this System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
            return attribute?.Description ?? value.ToString();
        }
    }
}
