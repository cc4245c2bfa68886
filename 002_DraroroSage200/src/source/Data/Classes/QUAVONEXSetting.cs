/*
 * Holds the per-company settings and the work built on them. It works out the automation folders
 * under AutomationPath and refreshes the bin folder, keeping a timestamped snapshot first. It
 * builds mailer settings from the email fields and hands out stock transfer numbers from a counter
 * kept in the record. The settings collection fetches the one record and creates it if there is
 * none.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    /// <summary>
    /// The add-on's settings: one record per company.
    /// </summary>
    public class QUAVONEXSetting : PersistentQUAVONEXSetting
    {
        #region Constructors
        public QUAVONEXSetting() : base() { }

        public QUAVONEXSetting(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }
        #endregion

        #region Automation
        /// <summary>
        /// The automation console and the add-on assemblies it runs
        /// </summary>
        public string AutomationBinFolder
        {
            // Path.Combine throws when AutomationPath is null, so callers should go through
            // ConfirmAutomationFolders first.
            get { return Path.Combine(AutomationPath, "bin"); }
        }

        /// <summary>
        /// Snapshots of the bin folder taken each time it is regenerated
        /// </summary>
        public string AutomationLastKnownGoodFolder
        {
            get { return Path.Combine(AutomationPath, "LastKnownGood"); }
        }

        public void ConfirmAutomationFolders()
        {
            // Both an empty path and a null path stop here, before any folder is built from it.
            if (string.IsNullOrEmpty(AutomationPath))
                throw new ApplicationException("Please set the automation path in the settings.");

            // CreateDirectory does nothing when the folder already exists, and it creates any
            // missing parent folders.
            Directory.CreateDirectory(AutomationBinFolder);
            Directory.CreateDirectory(AutomationLastKnownGoodFolder);
        }

        /// <summary>
        /// Keeps the current bin folder as a last known good snapshot, then copies the add-on's assemblies into it
        /// </summary>
        public void GenerateAutomation()
        {
            ConfirmAutomationFolders();

            // Only files at the top level of the bin folder are taken; subfolders are neither
            // snapshotted nor copied.
            string[] current = Directory.GetFiles(AutomationBinFolder);
            if (current.Length > 0)
            {
                // The folder name is taken to the second, so two regenerations within the same
                // second share one snapshot folder, and the later copy overwrites the earlier one.
                string snapshot = Path.Combine(AutomationLastKnownGoodFolder, DateTime.Now.ToString("yyyyMMddHHmmss"));
                Directory.CreateDirectory(snapshot);
                foreach (string file in current)
                    File.Copy(file, Path.Combine(snapshot, Path.GetFileName(file)), true);
            }

            // Every top-level file beside this assembly is copied into bin and overwrites any file
            // of the same name.
            string addonFolder = Path.GetDirectoryName(typeof(QUAVONEXSetting).Assembly.Location);
            foreach (string file in Directory.GetFiles(addonFolder))
                File.Copy(file, Path.Combine(AutomationBinFolder, Path.GetFileName(file)), true);
        }
        #endregion

        #region Email
        public MailerSettings GetMailerSettings()
        {
            // A port of 0 falls back to 25.
            return new MailerSettings
            {
                MailServer = EmailServer,
                MailPort = EmailPort == 0 ? 25 : EmailPort,
                SSL = EmailSSL,
                MailSender = EmailSender,
                MailUsername = EmailUsername,
                MailPassword = EmailPassword,
                MailReceipients = AutomationErrorEmails,
                UseOAuth = EmailOAuth,
                OAuthTenantID = EmailOAuthTenantID,
                OAuthClientID = EmailOAuthClientID,
                OAuthClientSecret = EmailOAuthSecurity
            };
        }
        #endregion

        #region Stock Transfers
        /// <summary>
        /// Takes the next stock transfer number and moves the counter on
        /// </summary>
        public string GetNextTransferNumber()
        {
            using (PersistentObjectTransaction Transaction = new PersistentObjectTransaction())
            {
                // Reading again inside the transaction picks up a counter that another session has
                // moved on. For example, a stored 1041 returns "1041" and saves 1042.
                Read();
                string Number = NextTransferNumber.ToString();
                NextTransferNumber = NextTransferNumber + 1;
                Update();
                Transaction.Commit();
                return Number;
            }
        }
        #endregion
    }

    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXSettings : PersistentObjectCollection
    {
        /// <summary>
        /// The company's settings record, created on first use
        /// </summary>
        public static QUAVONEXSetting Fetch()
        {
            // Only the first row is read; if there is none, an empty settings record is saved and
            // returned.
            QUAVONEXSettings Settings = new QUAVONEXSettings();
            Settings.Query.Max = 1;
            Settings.Find();
            if (Settings.First != null)
                return Settings.First;

            QUAVONEXSetting Setting = new QUAVONEXSetting();
            Setting.Update();
            return Setting;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual QUAVONEXSetting this[int index] { get { return (QUAVONEXSetting)base[index]; } set { base[index] = value; } }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner {
            get {
                if (Query.Owner == null)
                    Query.Owner = new QUAVONEXSetting();
                return Query.Owner; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual QUAVONEXSetting First { get { return (QUAVONEXSetting)base.First; } }
    }
}
