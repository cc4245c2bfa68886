/*
 * Keeps a cache of Sage 200 SAA sessions for each company identifier and returns an unexpired one,
 * or logs on and connects a new one. GetConnection locks that company's list, ends and drops
 * expired sessions, then reuses the first live session or calls CreateSession. CreateSession logs
 * on unattended, finds the company by number or name, connects, reuses or builds a DataContext for
 * the identifier, loads logging settings and checks the API licence. Each call makes the chosen
 * session the current SAA context and then pushes its company, log root and trace flag into the
 * NLog logical context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Draroro.Sage200.Licensing;

using Sage.Accounting.DataModel;
using Sage.Accounting.Common.Forms;
using NLog;
using Sage.Common.Contexts;
using Sage.MMS.SAA.Client;
using Draroro.Sage200.API.Models;

namespace Draroro.Sage200.API.Common
{
    public static class Connector
    {

		#region Fields

		public const string LogContextCompany = "Company";
		public const string LogContextRoot = "LogRoot";
		public const string LogContextTrace = "Trace";

		/// <summary>
		/// Keyed by the identifier exactly as passed, so the same company asked for by number and
		/// by name gets two separate lists.
		/// </summary>
		static ConcurrentDictionary<string, List<Session>> sessions = new ConcurrentDictionary<string, List<Session>>();
		/// <summary>
		/// Contexts are never removed here, so every session created for one identifier shares the
		/// same DataContext.
		/// </summary>
		static ConcurrentDictionary<string, DataContext> contexts = new ConcurrentDictionary<string, DataContext>();

        #endregion


        #region Methods

        public static Session GetConnection(string CompanyIdentifier)
        {
            Session session = null;

            // The returned list is also the lock object, so calls for different companies don't
            // block each other.
            var sessionsForCo = sessions.GetOrAdd(CompanyIdentifier, new List<Session>());

            lock (sessionsForCo)
            {
                // expire any old sessions
                var expired = sessionsForCo.FindAll(x => x.Expires < DateTime.UtcNow);
                List<Session> expiredKilled = new List<Session>();

				foreach (var old in expired)
                {
                    try
                    {
                        // Added before EndSession so that a session whose teardown throws is still
                        // removed from the cache.
                        expiredKilled.Add(old);
                        EndSession(old);
                    }
                    catch(Exception ex)
                    {
                        Log.Error("Unable to kill session [" + old.SessionID + "] for Company [" + CompanyIdentifier + "]: " + ex.Message);
						//NOP - can't do much here
					}
                }


                foreach(var expKill in expiredKilled)
                {
                    sessions[CompanyIdentifier].Remove(expKill);
                }

                // get active session if available
                session = sessionsForCo.FirstOrDefault(c => c.Expires > DateTime.UtcNow);

                if (session == null)
                {

                    // or establish new session
					try
					{
                        session = CreateSession(CompanyIdentifier);
						sessionsForCo.Add(session);
					}
					catch(Exception ex)
					{
                        // If CreateSession threw, session is still null here. The innermost
                        // exception's text is put into the thrown ApplicationException.
                        Exception inner = ex;
                        while (inner.InnerException != null)
                            inner = inner.InnerException;

                        if (session == null)
                            throw new ApplicationException("Unable to connect to Company [" + CompanyIdentifier + "]: " + inner.ToString());
					}
				}

				// Runs for cached and new sessions alike, so later SAA calls work against the
				// session being returned.
				SAAClientAPI.SetSessionContext(session.SessionID);
			}

            // regardless of cached / new session, use this one
            ApplyLoggingContext(session);
			return session;
		}


        /// <summary>
        /// If a logging setting has been defined for this API instance, this will apply SAA logging context to all
        /// Loggers (TW, SAA, etc), directing output to the specific log and also isolating it down.
        /// This is set at the API level, since it is shared across all companies for all users during the session's life.
        /// </summary>
        /// <param name="session"></param>
        public static void ApplyLoggingContext(Session session)
        {
            // Any failure, including a null session, is swallowed so that logging setup never
            // stops a connection from being returned.
            try
            {
                string companyContext = LogContextCompany;

                string companyName = session.CompanyName;
                if(companyName == null)
                {
                    companyName = "";
                }

                // NLog logical-context values follow async flow, and layouts can read them by
                // these keys. Trace is stored as the text "True" or "False".
                MappedDiagnosticsLogicalContext.Set(companyContext, companyName);
                MappedDiagnosticsLogicalContext.Set(LogContextRoot, session.LogRoot ?? "");
                MappedDiagnosticsLogicalContext.Set(LogContextTrace, session.TracingEnabled ? "True" : "False");
            }
            catch { }
        }

        private static void EndSession(Session session)
        {
            // Switches to the session being ended so that the disconnect and logoff apply to it.
            // The return value is not used.
            var unused = SAAClientAPI.SetSessionContext(session.SessionID); 
            SAAClientAPI.DisconnectCompany();
            SAAClientAPI.Logoff();
        }

		private static Session CreateSession(string CompanyIdentifier)
        {

			#region SAA Logon

			Sage.MMS.SAA.Client.LogonFlags flags = new Sage.MMS.SAA.Client.LogonFlags();
			flags.UnattendedMode = true;

			var source = Sage.MMS.SAA.Client.SessionSourceEnum.SSE_AccountingSystemManager;

			SAAClientAPI.Logon(flags, source);

			Sage.MMS.SAA.Client.Company c = null;

			int companyNumber = 0;
			// "12" matches company number 12, and "Demo" matches a company named exactly Demo. A
			// name made only of digits can therefore only be found by its number.
			if (int.TryParse(CompanyIdentifier, out companyNumber))
				c = Sage.MMS.SAA.Client.SAAClientAPI.CompaniesGetAll().Find(x => x.CompanyNumber == companyNumber);
			else
				c = Sage.MMS.SAA.Client.SAAClientAPI.CompaniesGetAll().Find(x => x.CompanyName == CompanyIdentifier);

			if (c == null)
			{
				// Logs off the logon just made before reporting an unknown company.
				SAAClientAPI.Logoff();
				throw new ApplicationException($"'{CompanyIdentifier}' is not a recognised Company Name or Number");
			}

            SAAClientAPI.ConnectCompany(c.TenantID, c.CompanyNumber, source);

            // create / get data model
            DataContext context;
			// Only reached under the per-company lock in GetConnection, so the check and the add
			// aren't raced by the same identifier.
			if(contexts.TryGetValue(CompanyIdentifier, out context) == false)
            {
                var dm = Sage.Data.DataModelFactory.CreateNew("FinancialSageContext");
                dm.BindConnection();
                context = (DataContext)dm.ModelContext;

                contexts.TryAdd(CompanyIdentifier, context);

				Log.Info(string.Format("Created Context for Company [{0}]", new[] { CompanyIdentifier }));
            }

            #endregion

            // The session ID is read from the ambient SAA context set up by the logon and connect
            // above.
            Session session = new Session(Sage.Common.Contexts.SessionContextValues.SessionID, context){ CompanyName = c.CompanyName };

            LoadLoggingSettings(session);

			// The licence is checked after connecting. On failure the throw reaches GetConnection,
			// which reports it as being unable to connect.
			if (Licensing.Licensing.Licensed(LicenseTypeEnum.API, true) == false)
				throw new ApplicationException("User does not have appropriate licensing for Sage200 API Services");

			return session;
		}

        private static void LoadLoggingSettings(Session session)
        {
            try
            {
                // If the settings are missing, of another type, or have a blank folder, LogRoot
                // and TracingEnabled stay as they were.
                var settings = QUAVONEXSettings.Fetch();
                PersistentQUAVONEXSetting setting = settings as PersistentQUAVONEXSetting;

                if (setting == null)
                    return;

                if (string.IsNullOrWhiteSpace(setting.LoggingFolder))
                    return;

                string subFolder = session.CompanyName;

                try
                {
                    // The active company name from the application is preferred. If reading it
                    // fails or it is blank, the session's company name is used.
                    string actualName = Sage.Accounting.Application.StaticActiveCompanyName;
                    if (string.IsNullOrWhiteSpace(actualName) == false)
                        subFolder = actualName;
                }
                catch 
                { 
                }

                // For example, a folder of " C:\Logs " and company Demo give C:\Logs\Demo.
                session.LogRoot = Path.Combine(setting.LoggingFolder.Trim(), subFolder);
                session.TracingEnabled = setting.TracingEnabled;
            }
            catch(Exception ex)
            {
                // Failures are only logged as a warning, and the session is still returned without
                // these settings.
                Log.Warn(string.Format("Unable to apply tracing settings for context: {0}.  {1}", session.CompanyName, ex.Message));
            }
        }

        #endregion

    }

}
