/*
 * Holds the stored license record and reads its encrypted contents. LicenseString caches the
 * license text from the QUAVONEXLicenses record, and GetElements decrypts it and splits it on '|'.
 * GetLicenseContents checks that field 1 equals the Sage customer identifier and that field 2 is
 * an unexpired date, and throws LicenseException otherwise. Licensed then tests field 0 as a
 * feature bit mask, while later fields give the channel, carrier and AI user limits.
 * DownloadNewLicense, called directly or through CheckDownloadNewLicense's six-hour check, fetches
 * a fresh license and service tokens from the license API and records the outcome.
 */
using System;
using Sage.Accounting.SOP;
using Sage.ObjectStore;
using Sage.Reporting.Engine.Integration;
using Sage.Common.Utility;
using System.ComponentModel;
using System.ComponentModel.Design;
using Sage.Accounting.Common;
using Sage.Accounting;
using System.Reflection;
using Draroro.Sage200.Licensing;
using Draroro.Models;
using System.IO;
using System.Net;
using LicenseException = Draroro.Sage200.Licensing.LicenseException;

namespace Draroro.Sage200
{
    /// <summary>
    /// Persistent class that holds Sage 200 license
    /// </summary>
    public class QUAVONEXLicense : PersistentQUAVONEXLicense
    {
        #region Static Fields
        /// <summary>
        /// License Serial
        /// </summary>
        public static string license;

        /// <summary>
        /// Because this is static, the near-expiry warning is offered at most once per process; the
        /// flag is set even when no message box is shown.
        /// </summary>
        public static bool warnedInSession = false;
        #endregion

        #region Constructors
        public QUAVONEXLicense(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType)
        {
        }
        public QUAVONEXLicense()
        {
        }
        #endregion

        #region Properties 
        /// <summary>
        /// Set only as a side effect of GetLicenseContents, and null until then.
        /// </summary>
        static string mySerialNumber = null;
        public static string LicenseSerialNumber
        {
            get
            {
                return mySerialNumber;
            }
        }

        /// <summary>
        /// Stays DateTime.MinValue until GetLicenseContents parses a valid expiry date.
        /// </summary>
        static DateTime myExpiryDate = DateTime.MinValue;
        public static DateTime LicenseExpiryDate
        {
            get
            {
                return myExpiryDate;
            }
        }
        /// <summary>
        /// Forces a re-read of the stored license text, replacing the cached value.
        /// </summary>
        public static void Refresh()
        {
            license = QUAVONEXLicenses.Fetch().License;
        }
        public static string LicenseString
        {
            get
            {
                // Caching is lazy: a null or empty value triggers a fetch on every access until
                // non-empty text is stored.
                if (string.IsNullOrEmpty(license))
                {
                    license = QUAVONEXLicenses.Fetch().License;
                }
                return license;
            }
        }


        /// <summary>
        /// Get the licensed modules from the license
        /// </summary>
        /// <returns></returns>
        public static ulong GetLicensedModules()
        {

            // GetLicenseContents throws when there is no license text, the serial is wrong or the
            // date has passed, so those cases never reach the parse.
            var output = GetLicenseContents();
            ulong r = 0;
            // Field 0 must parse as an unsigned 64-bit number; otherwise an ApplicationException
            // is thrown.
            if (output != null && !ulong.TryParse(output[0], out r))
            {
                throw new ApplicationException("Invalid License.");
            }

            return r;
        }

        public static int MaxChannels
        {
            get
            {
                // Reads the decrypted fields directly, without the serial and expiry checks. Field
                // 3 holds the channel limit, and a missing field or unparsable text gives 0.
                var elements = GetElements();
                if (elements.Length >= 4)
                {
                    int.TryParse(elements[3], out int os);
                    return os;
                }

                return 0;
            }
        }

        public static int MaxCarriers
        {
            get
            {
                var elements = GetElements();
                // Field 4, following the same rules as MaxChannels.
                if (elements.Length >= 5)
                {
                    int.TryParse(elements[4], out int os);
                    return os;
                }

                return 0;
            }
        }

        public static int MaxAIUsers
        {
            get
            {
                var elements = GetElements();
                if (elements.Length >= 6)
                {
                    int.TryParse(elements[5], out int os);
                    // Field 5; a negative number is treated like a missing one and gives 0.
                    if (os >= 0)
                    {
                        return os;
                    }
                }

                return 0;
            }
        }

        public static string[] GetElements()
        {
            return GetElements(LicenseString);
        }
        public static string[] GetElements(string ElementString)
        {
            try
            {
                // RemoveEmptyEntries drops empty segments, so field indexes count only non-empty
                // text between separators. Any decrypt or split failure is rethrown as a
                // LicenseException carrying the original message.
                return Draroro.Licensing.Decrypt(ElementString).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception e)
            {
                throw new LicenseException("License error:" + e.Message);

            }
        }
        /// <summary>
        /// BypassExpiryCheck only suppresses the near-expiry warning; an expired license still
        /// throws.
        /// </summary>
        private static string[] GetLicenseContents(bool BypassExpiryCheck = false)
        {
            var EntryAssembly = Assembly.GetEntryAssembly();
            string[] WorkerInfo = null;
            if (!string.IsNullOrEmpty(LicenseString))
            {
                WorkerInfo = GetElements();
                var SerialNumberString = WorkerInfo[1];
                // Field 1 must equal the Sage customer identifier from SerialNumber, which ties
                // the license to one customer.
                if (SerialNumberString != SerialNumber)
                {
                    throw new LicenseException("Your license is not for this serial number.");
                }
                mySerialNumber = SerialNumberString;
                if(!DateTime.TryParse(WorkerInfo[2], out DateTime ExpiryDate))
                {
                    throw new LicenseException("Your license expiry is not the correct format.");
                }
                myExpiryDate = ExpiryDate;
                // The expiry date is compared with the local clock, and a license past its date
                // throws before any warning logic runs.
                if (DateTime.Now > ExpiryDate)
                {
                    throw new LicenseException("Your license has expired, please contact Draroro.");
                }

                TimeSpan ExpiryPeriod = ExpiryDate.Subtract(DateTime.Now);
                // Days is truncated, so 30 days and 20 hours remaining counts as 30 and warns. The
                // warning also needs an entry assembly, which can be null, for example when called
                // from unmanaged code.
                if (ExpiryPeriod.Days <= 30 && EntryAssembly != null && !BypassExpiryCheck)
                {
                    if (warnedInSession == false)
                    {

                        // The message box appears only when the entry module has this exact name;
                        // other processes just mark the session as warned.
                        if(EntryAssembly.ManifestModule.Name == "MMS.exe")
                        {
                            System.Windows.Forms.MessageBox.Show(string.Format("Your license is due to expire in {0} days. Please contact Draroro to renew your license.", ExpiryPeriod.Days),
                                "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }
                        warnedInSession = true;
                    }
                }
            }
            else
            {
                // Having no stored license text at all is reported as an unlicensed module.
                throw new LicenseException("You have not licensed this module. Please contact Draroro to renew your license.");

            }

            return WorkerInfo;
        }

        public static bool Licensed(LicenseTypeEnum LicenseType)
        {

            return Licensed(LicenseType, false);
        }


        /// <summary>
        /// Silent both skips the expiry warning and turns a missing feature into a false result
        /// instead of an exception; an invalid or expired license still throws.
        /// </summary>
        public static bool Licensed(LicenseTypeEnum LicenseType, bool Silent)
        {
            string[] License = GetLicenseContents(Silent);
            if (License == null)
            {
                throw new LicenseException("Invalid License.");
            }
            ulong Feature = 0;
            if (!ulong.TryParse(License[0], out Feature))
            {
                throw new LicenseException("Invalid License.");
            }
            // Every bit of LicenseType must be set. For example, Feature 6 (binary 110) with
            // LicenseType 2 gives 6 & 2 = 2, so it is licensed; with LicenseType 1 it gives 0, so
            // it is not.
            var Found = (Feature & (ulong)LicenseType) == (ulong)LicenseType;
            if (!Found && !Silent)
            {
                throw new LicenseException("You are not licensed to access the " + FeatureName(LicenseType) + " feature.");
            }

            return Found;
        }

        public static string FeatureName(LicenseTypeEnum LicenseType)
        {
            // One enum member is shown by its description text, and every other value by its enum
            // name.
            if(LicenseType == LicenseTypeEnum.ElneTia)
            {
                return Draroro.Sage200.Utils.GetDescription(LicenseType);
            }
            return Enum.GetName(typeof(LicenseTypeEnum), LicenseType);
        }

        public static string SerialNumber
        {
            get
            {
                return Sage.Accounting.Application.Licence.CustomerEntitlement.CustomerIdentifier;
            }
        }

        /// <summary>
        /// Check whether it is time to get a new license file from the license server
        /// </summary>
        public static void CheckDownloadNewLicense()
        {
            var LicenseRecord = QUAVONEXLicenses.Fetch();
            // Downloads only when more than six hours have passed since the last attempt, whether
            // that attempt succeeded or not; 5 hours gives no call, for example.
            if ((Sage.Common.Clock.Now - LicenseRecord.LastRefreshAttempt).TotalHours > 6.0)
            {
                DownloadNewLicense();
            }

        }


        public static void DownloadNewLicense()
        {

            var LicenseRecord = QUAVONEXLicenses.Fetch();
            try
            {
                // The attempt time is set before the API call so that failures also delay the next
                // automatic try; the finally block saves it.
                LicenseRecord.LastRefreshAttempt = Sage.Common.Clock.Now;
                LicenseApiResponse Response = LicenseApi.Get(SerialNumber);
                if (Response.IsSuccessful)
                {
                    Sage200License Sage200License = Response.License;
                    // The new text is assigned to the record, which is written in the finally
                    // block.
                    if (LicenseRecord.License != Sage200License.License)
                    {
                        LicenseRecord.License = Sage200License.License;
                    }
                    QUAVONEXSetting S = QUAVONEXSettings.Fetch();
                    // Each token name maps to one settings field. A field is saved only when its
                    // value has changed, and unknown names are ignored.
                    foreach (var Token in Sage200License.Tokens)
                    {
                        switch (Token.Name)
                        {
                            case "ebayToken":
                                if (S.EbaySecurity != Token.Value)
                                {
                                    S.EbaySecurity = Token.Value;
                                    S.Update();
                                }
                                break;
                            case "amazonSPAPIToken":
                                if (S.AmazonSPAPISecurity != Token.Value)
                                {
                                    S.AmazonSPAPISecurity = Token.Value;
                                    S.Update();
                                }
                                break;
                            case "upsToken":
                                if (S.UPSSecurity != Token.Value)
                                {
                                    S.UPSSecurity = Token.Value;
                                    S.Update();
                                }
                                break;
                            case "temuToken":
                                if (S.TemuSecurity != Token.Value)
                                {
                                    S.TemuSecurity = Token.Value;
                                    S.Update();
                                }
                                break;
                            case "wixToken":
                                if (S.WixSecurity != Token.Value)
                                {
                                    S.WixSecurity = Token.Value;
                                    S.Update();
                                }
                                break;
                            case "emailOAuthToken":
                                if (S.EmailOAuthSecurity != Token.Value)
                                {
                                    S.EmailOAuthSecurity = Token.Value;
                                    S.Update();
                                }
                                break;
                        }
                    }
                    // After the tokens are applied, the local license file is deleted and the
                    // cached LicenseString is re-read.
                    RemoveOldLicense();
                    Refresh();
                    LicenseRecord.LastRefreshSuccess = Sage.Common.Clock.Now;
                    LicenseRecord.LastRefreshResponse = "Refreshed license.";
                    Draroro.Log.Info("Refreshed license");
                    
                }
                else
                {
                    // A Bad Request clears and saves the stored license, removes the local file
                    // and refreshes the cache before throwing with the server's message, so later
                    // checks find no license text.
                    if (Response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        LicenseRecord.License = "";
                        LicenseRecord.Update();
                        RemoveOldLicense();
                        Refresh();
                        // A fixed server suffix is stripped from the server's text before it is
                        // shown.
                        throw new System.Data.DataException(Response.Content.Replace(", Server: 'AX2012-eSC-iS.LicenseManager.CustomLicenseRefreshExtension'", ""));
                    }
                    if (Response.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new System.Data.DataException("Unable to contact license server (no response).");
                    }
                    // A status of 0 means no HTTP response was received at all.
                    if (Response.StatusCode == 0)
                    {
                        throw new System.Data.DataException("Unable to contact license server, please check your Firewall settings.");
                    }
                    Log.Error("Unable to contact license server. Error:" + Response.StatusCode + $". ({Response.Content})");
                    throw new System.Data.DataException($"Unable to contact license server. Error ({Response.StatusCode}).");
                }
            }
            catch (System.Data.DataException e)
            {

                // Only DataException messages are recorded, limited by RestrictTo(255), and then
                // rethrown; other exceptions pass through with just the attempt time saved.
                LicenseRecord.LastRefreshResponse = e.Message.RestrictTo(255);
                throw e;
            }
            finally
            {
                // Runs on every path, persisting the attempt time and any change to the license or
                // the response text.
                LicenseRecord.Update();
            }
        }


        static void RemoveOldLicense()
        {
            // The file is .license under the Data folder of the Sage root path, and nothing
            // happens if it is absent.
            var LicenseFile = Path.Combine(Sage.Accounting.Application.RootPath, "Data", ".license");
            if (File.Exists(LicenseFile))
            {
                File.Delete(LicenseFile);
            }
        }

        #endregion
    }
}
