/*
 * Connects to a named Sage company, sets up per-run logging, runs one ConsoleFunction and emails
 * the log files when needed. The constructor strips its own command-line flags, installs the Sage
 * assembly resolver, connects the application and configures NLog targets, in that order. Start
 * then runs the function, flushes the logs, and decides from the error log file and the function's
 * email properties whether to send results. Dispose disconnects and releases the Sage application,
 * so the handler should be disposed after Start returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Draroro.Sage200
{
	/// <summary>
	/// Command line console handling for the function
	/// Instantiate, set the Function, and then call Start().
	/// </summary>
    public class ConsoleFunctionHandler : IDisposable
    {
        private const String REGISTRY_LOCAL_MACHINE = "Software\\Sage\\MMS";
        private const String REGISTRY_CLIENT_INSTALL_LOCATION = "ClientInstallLocation";
        private const String SAGE_COMMON_DLL = "Sage.Common.dll";
        private const String ASSEMBLY_RESOLVER_TYPE = "Sage.Common.Utilities.AssemblyResolver";
        private const String ASSEMBLY_RESOLVER_METHOD = "GetResolver";
        public const string CONSOLE_LEVEL_VARIABLE = "DRARORO_CONSOLE_LEVEL";

        /// <summary>
        /// Always two entries from GetLogFilenames: index 0 is the full log, index 1 the error-only
        /// log, whose existence Start treats as the sign that errors occurred.
        /// </summary>
        private String[] logFilenames;
        private String[] _arguments;
        private Sage.Accounting.Application _application;

        public ConsoleFunction Function { get; set; }

        public bool AlwaysSendEmail = false;

        public bool StayOpen = false;

        public string ErrorEmailAddresses { get; set; }

        /// <summary>
        /// The error file target only receives Error-level entries, so the file appears once the
        /// first error is written.
        /// </summary>
        public bool ErrorsLogged => File.Exists(logFilenames[1]);

        public ConsoleFunctionHandler(String CompanyName, String Application, String[] Arguments) : this(CompanyName, Application, null, Arguments) { }

        /// <summary>
        /// Arguments must not be null; each element is trimmed and upper-cased only for the flag
        /// test, so "/t" and " /O " match, while other arguments pass on unchanged and in order.
        /// </summary>
        public ConsoleFunctionHandler(String CompanyName, String Application, String Method, String[] Arguments)
        {
            var nArguments = new List<String>();

            foreach (String argument in Arguments)
            {
                if (argument.Trim().ToUpper() == "/T")
                {
                    this.AlwaysSendEmail = true;
                }
                else if (argument.Trim().ToUpper() == "/O")
                {
                    this.StayOpen = true;
                }
                else
                {
                    nArguments.Add(argument);
                }
            }

            _arguments = nArguments.ToArray();

            // Runs before StartEntApp so the resolver from Sage.Common.dll is in place before the
            // Sage.Accounting types are used.
            FindCore200();
            StartEntApp(CompanyName);

            QUAVONEXSetting appSettings = QUAVONEXSettings.Fetch();

            // An empty logging folder is fatal because every later step needs the log file paths;
            // with Method set, the method name adds one more folder level under Company and
            // Application.
            if (String.IsNullOrEmpty(appSettings.LoggingFolder))
            {
                throw new System.ApplicationException("Logging folder not found.");
            }
            else if (String.IsNullOrEmpty(Method))
            {
                logFilenames = GetLogFilenames(Path.Combine(appSettings.LoggingFolder, CompanyName, Application));
            }
            else
            {
                logFilenames = GetLogFilenames(Path.Combine(appSettings.LoggingFolder, CompanyName, Application, Method));
            }
        }

        /// <summary>
        /// Picks the first company whose name matches exactly (case-sensitive) and throws if none
        /// matches.
        /// </summary>
        private void StartEntApp(String companyName)
        {
            _application = new Sage.Accounting.Application();
            _application.Connect();
            foreach (Sage.Accounting.Company target in _application.Companies)
            {
                if (target.Name == companyName)
                {
                    _application.ActiveCompany = target;
                    break;
                }
            }

            if (_application.ActiveCompany == null)
            {
                throw new ApplicationException($"{companyName} company not found");
            }
            else
            {
                Log.Info($"{_application.ActiveCompany.Name} company found");
            }

            // The registration check is a non-public static method, so it is found and invoked
            // through reflection with no target and no arguments.
            MethodInfo method = _application
                .GetType()
                .GetMethod("CheckApplicationRegistration", BindingFlags.Static | BindingFlags.NonPublic);
            method.Invoke(null, null);

            // Binding and context failures are only logged, not thrown, so construction continues
            // even when the data model connection is unavailable.
            var testDMFactory = Sage.Data.DataModelFactory.CreateNew("ActiveContext");

            // Release all connections - that is the active connection states are reset such that a subsequent call to BindConnection will result in a new connection being established.
            testDMFactory.ResetModelContext();

            // Bind the model context connection and open it if the connection is released - the call to ModelContext will bind the connection if is released to the model context.
            if (!testDMFactory.BindConnection())
            {
                Log.Error("Could not Bind Connection");
            }

            // Test the model context connection to see if it is null, because the underlying connection has not been successfully connected (this can only occur if the BindConnection call above has not been executed).
            if (testDMFactory.ModelContext == null)
            {
                Log.Error("No Model Context");
            }

            Sage.Accounting.Reporting.Globals.RegisterReportDesigner();
            Log.Info("Application Found");
        }

        /// <summary>
        /// Starts the function
        /// </summary>
        public void Start()
        {
            Start(null);
        }

        /// <summary>
        /// Address precedence, lowest to highest: the locally saved setting, the argument passed
        /// here, then a non-blank ErrorEmailAddresses from the Function, applied in the finally
        /// block.
        /// </summary>
        public void Start(string ErrorEmailAddresses)
        {
            try
            {
                //Use the argument email address in preference to the one saved locally (this setting is never saved UNLESS it first comes as an argument)
                if (!string.IsNullOrEmpty(ErrorEmailAddresses))
                {
                    this.ErrorEmailAddresses = ErrorEmailAddresses;
                }
                else
                {
                    this.ErrorEmailAddresses = ErrorEmailAddresses = QUAVONEXSettings.Fetch().AutomationErrorEmails;
                }

                if (Function != null)
                {
                    try
                    {
                        Log.Info(String.Format("Function {0} Starting", Function.DisplayName));
                        SubscriptionChecker.CheckSubscriptions();
                        // Any exception from the function is caught below and logged as an error,
                        // which creates the error file and switches the email subject to the
                        // errors form.
                        Function.Start(_arguments);
                        if (StayOpen == true)
                        {
                            // With /O the process waits for Enter before the Ending message is
                            // logged.
                            Console.ReadLine();
                        }
                    }
                    finally
                    {
                        Log.Info(String.Format("Function {0} Ending", Function.DisplayName));
                    }
                }
                else
                {
                    throw new ApplicationException("Function parameter has not been set");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            finally
            {
                // Flushing first makes sure buffered error entries have reached the error file
                // before its existence is tested.
                NLog.LogManager.Flush();
                bool suppressResultsEmail = false;
                if (Function != null)
                {
                    // Function overrides are user code and may throw; on failure
                    // suppressResultsEmail stays false and the addresses chosen earlier are kept.
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(Function.ErrorEmailAddresses))
                        {
                            //We use one multiple email addresses are provided
                            this.ErrorEmailAddresses = ErrorEmailAddresses = Function.ErrorEmailAddresses;
                        }

                        if (Function.AlwaysSendEmail)
                        {
                            AlwaysSendEmail = true;
                        }

                        suppressResultsEmail = Function.SuppressResultsEmail;
                    }
                    catch (Exception ex)
                    {
                        Log.Error($@"Could not determine if {Function.GetType().Name } handles emailing results because: {ex.Message}");
                    }
                }


                string functionName = Function == null ? "[Null Function]" : Function.DisplayName;

                // An email goes out only when errors were logged or AlwaysSendEmail is set by /T
                // or by the Function; suppression only replaces the send with a log line.
                if (suppressResultsEmail)
                {
                    if (File.Exists(logFilenames[1]) || AlwaysSendEmail)
                    {
                        Log.Info("!!Results Email for: " + functionName + " Suppressed");
                    }
                }
                else if (File.Exists(logFilenames[1]) || AlwaysSendEmail)
                {
                    string emailSubject = "New Results for: " + functionName;
                    if (File.Exists(logFilenames[1]))
                    {
                        Log.Info(System.String.Format("Errors encountered"));
                        emailSubject = "Errors encountered on: " + functionName;
                    }

                    //use the custom address if it is supplied
                    if (!string.IsNullOrWhiteSpace(ErrorEmailAddresses))
                    {
                        try
                        {
                            Email email = new Email();
                            email.Attachments = logFilenames;
                            email.Subject = emailSubject;
                            email.Recipients = ErrorEmailAddresses.Split(new char[] { ',', ';' });
                            email.Body = "Results are attached";

                            // Both log files are attached, full log first, then the error log.
                            Utils.SendEmail(email);
                            Log.Info(@"Results sent to " + ErrorEmailAddresses);
                        }
                        catch (Exception excep)
                        {
                            // A send failure is logged as an error after the flush, so it is not
                            // reflected in the error file check already made.
                            Log.Error(@"Could not send results to " + ErrorEmailAddresses + " because: " + excep.Message);
                        }
                    }
                    else
                    {
                        Log.Info(@"No results to send to!");
                    }
                }
            }
        }

        public void Dispose()
        {
            // Null when construction failed before StartEntApp created the application.
            if (_application != null)
            {
                _application.Disconnect();
                Log.Info(@"Application Disconnected!");
                _application.Dispose();
            }
        }

		#region Helper functions

        /// <summary>
        /// Builds LoggingFolder/&lt;reversed date&gt;/&lt;HHmmss&gt; from the current time, so at
        /// 14:05:09 the files are 140509.log and 140509-Errors.log.
        /// </summary>
        private static String[] GetLogFilenames(String LoggingFolder)
        {
            String filename = System.IO.Path.Combine(LoggingFolder, Extensions.Reverse(DateTime.Today), DateTime.Now.ToString("HHmmss"));

            String logfile = new StringBuilder(filename).Append(".log").ToString();
            String errorfile = new StringBuilder(filename).Append("-Errors.log").ToString();

            // Adds to an existing NLog configuration if there is one, then reassigns it so the new
            // targets take effect.
            LoggingConfiguration config = LogManager.Configuration ?? new LoggingConfiguration();

            var console = new NLog.Targets.ConsoleTarget("console");
            console.Layout = @"${longdate:universalTime=true} : ${level:uppercase=true} : ${message}";

            // An exact, case-sensitive "TRUE" reduces console output to the bare message with no
            // timestamp or level.
            if (Environment.GetEnvironmentVariable(CONSOLE_LEVEL_VARIABLE) == "TRUE")
            {
                console.Layout = @"${message}";
            }

            config.AddTarget(console);

            FileTarget target = new FileTarget("MyFile");

            target.FileName = logfile;
            target.Layout = @"${longdate} ${message}";
            // The file is held open for the process and written without cross-process locking,
            // which assumes one process per log file.
            target.KeepFileOpen = true;
            target.ConcurrentWrites = false;
            config.AddTarget(target);

            FileTarget eTarget = new FileTarget("ErrorFile");

            eTarget.FileName = errorfile;
            eTarget.Layout = @"${longdate} ${message}";
            eTarget.KeepFileOpen = true;
            eTarget.ConcurrentWrites = false;
            config.AddTarget(eTarget);

            // Define rules
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, console, "*");
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, target, "*");
            // Only Error goes to the error file; Fatal entries reach the console and the full log
            // but not this file.
            config.AddRule(LogLevel.Error, LogLevel.Error, eTarget, "*");
            LogManager.Configuration = config;

            // Start relies on this order, reading index 1 as the error file.
            return new String[] { logfile, errorfile };
        }

        public static void FindCore200()
        {
            String s = String.Empty;

            // Reads the client install folder from the current user's registry hive; a missing key
            // or value, or a non-string value, leaves s empty and nothing is loaded.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_LOCAL_MACHINE);
            if (key != null)
            {
                object val = key.GetValue(REGISTRY_CLIENT_INSTALL_LOCATION);
                if (val != null)
                    s = val as string;
            }

            if (!String.IsNullOrEmpty(s))
            {
                String path = Path.Combine(s, SAGE_COMMON_DLL);
                if (File.Exists(path))
                {
                    // Loads Sage.Common.dll from the install folder and calls its static
                    // GetResolver with no arguments.
                    Assembly assembly = Assembly.LoadFrom(path);
                    Type t = assembly.GetType(ASSEMBLY_RESOLVER_TYPE);
                    t.GetMethod(ASSEMBLY_RESOLVER_METHOD).Invoke(null, null);
                }
            }
        }
		#endregion
    }
}
