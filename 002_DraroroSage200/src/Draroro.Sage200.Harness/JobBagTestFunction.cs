using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Sage.ObjectStore;
using Draroro.Sage200.Forms.Automation;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// Console function to maintain and test Job Bags.
    /// </summary>
    public class JobBagTestFunction : ConsoleFunction
    {
        /// <summary>
        /// Implement console function.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0 = Verb (scan when missing)
        /// Arg-1..n = arguments depending on the verb
        /// </param>
        public override void Start(string[] Arguments)
        {
            // Normalize verb
            string verb = Arguments == null || Arguments.Length == 0 ? "scan" : Arguments[0].ToLowerInvariant();
            // Arguments after verb
            string[] verbArguments = Arguments == null ? new string[0] : Arguments.Skip(1).ToArray();

            // Interpret verb
            switch (verb)
            {
                // "scan" is also the verb used when no arguments are given. Verbs are lower-cased
                // with the invariant culture, so matching ignores case.
                case "scan":
                    // Perform sub function
                    Scan(verbArguments);
                    break;
                // "split" runs CommandLine.Split on the remaining arguments joined by single
                // spaces.
                case "split":
                    // Perform sub function
                    CmdTest(verbArguments);
                    break;
                // Takes no arguments; any given are ignored.
                case "unittest":
                    // Perform sub function
                    CmdUnitTest();
                    break;
                // Only echoes the arguments, which shows how the caller split them.
                case "hello":
                    // Perform sub function
                    Hello(verbArguments);
                    break;
                // Ends the case by throwing, so the caller sees a failed run without any data
                // being touched.
                case "fail":
                    // Signal error
                    throw new ApplicationException("Failure requested");
                // Creates the job bag when it does not exist yet, then appends an item.
                case "create":
                    // Perform sub function
                    Add(verbArguments);
                    break;
                // Both email settings are overwritten on every call, see Edit.
                case "email":
                    // Perform sub function
                    Edit(verbArguments);
                    break;
                // Disable and enable share EditItem and differ only in the flag.
                case "disable":
                    // Perform sub function
                    EditItem(verbArguments, false);
                    break;
                case "enable":
                    // Perform sub function
                    EditItem(verbArguments, true);
                    break;
                // Read-only listing of the bag and its items.
                case "show":
                    // Perform sub function
                    Items(verbArguments);
                    break;
                // Removes the bag together with all its items.
                case "delete":
                    // Perform sub function
                    Delete(verbArguments);
                    break;
                // Takes no arguments and touches no stored data.
                case "forms":
                    // Perform sub function
                    Ui();
                    break;
                // An unknown verb only logs a warning and does not throw, so the run does not
                // fail.
                default:
                    // Log
                    Log.Warn("Unknown command '" + verb + "' (Valid commands: scan, split, unittest, hello, fail, create, email, disable, enable, show, delete, forms)");
                    break;
            }
        }

        /// <summary>
        /// Scan a folder or file for functions.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Optional file or folder name - is not given the the common automation bin folder (from QUAVONEX Settings) is used.
        /// </param>
        private static void Scan(string[] Arguments)
        {
            // Get folder
            string folder = Arguments.Length > 0 ? Arguments[0] : QUAVONEXSettings.Fetch().AutomationBinFolder;

            // Scan file or folder
            ConsoleFunctionScan scan = File.Exists(folder) ?
                ConsoleFunctionScanner.ScanFile(folder) : ConsoleFunctionScanner.ScanFolder(folder);

            // Log results
            Log.Info(string.Format("Found the following {1} console functions in '{0}':", folder, scan.Functions.Count));
            // Iterate console functions scanned.
            foreach (ConsoleFunctionInfo function in scan.Functions)
            {
                // Log
                Log.Info("Assembly: " + function.AssemblyFile + ", Type: " + function.TypeFullName);
            }
            // Iterate diagnostics
            foreach (string diagnostic in scan.Diagnostics)
            {
                // Log
                Log.Info("Diagnostic: " + diagnostic);
            }
        }

        /// <summary>
        /// Test the command line split.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0..n: test command line.
        /// </param>
        private static void CmdTest(string[] Arguments)
        {
            // Arg-0..n: test command line.
            string content = string.Join(" ", Arguments);
            // Separate individual parameters
            string[] actuals = CommandLine.Split(content);

            // Log
            Log.Info(string.Format(
                "Content Parameters Received: '{0}' -> {1} actuals: '{2}'",
                content, actuals.Length, string.Join("", actuals.Select(p => "[" + p + "]"))));
        }

        /// <summary>
        /// Run a unit test.
        /// </summary>
        private static void CmdUnitTest()
        {
            // The lambda captures this local, so increments made inside test() are visible after
            // the calls.
            int failed = 0;
            // Create test function
            Action<string, string[]> test = (input, expected) =>
            {
                // Split by python rules
                string[] actual = CommandLine.Split(input);

                // Interpret comparison
                bool success = actual.SequenceEqual(expected);
                // Condition: failed
                if (!success)
                {
                    // Count
                    failed++;
                }

                // Log
                Log.Info(" | " + (success ? "[success]" : "[failed]") + " | " + input + ", ACTUAL: " + string.Join("", actual.Select(p => "[" + p + "]")) +
                    (success ? "" : " EXPECTED: " + string.Join("", expected.Select(p => "[" + p + "]"))));
            };

            // Run tests
            test("hello world foo", new[] { "hello", "world", "foo" });
            // Double quotes group words into one argument.
            test("\"hello world\" foo", new[] { "hello world", "foo" });
            // Single quotes group words too, and quoted and unquoted tokens can be mixed.
            test("hello 'world foo' \"bar\"", new[] { "hello", "world foo", "bar" });
            // An empty pair of quotes must yield an empty argument, not be dropped.
            test("hello \"\" world", new[] { "hello", "", "world" });
            // The input text is "hello\\ World" including the quotes, and the expected result is
            // two arguments: hello\ and World.
            test("\"hello\\\\ World\"", new[] { "hello\\", "World" });
            // Empty and null input must both give an empty array, not null.
            test("", new string[0]);
            test(null, new string[0]);
            test("a \"b c\"", new[] { "a", "b c" });
            test("'a b' \"c d\"", new[] { "a b", "c d" });

            // Run tests (reverse)
            string join = CommandLine.Join(new[] { "hello", "world", "", "foo \"bar\"" });
            // Round trip: Join must produce hello world "" "foo \"bar\"", and Split of that text
            // must give back the original four values, including the empty one.
            bool success = join == @"hello world """" ""foo \""bar\""""" && CommandLine.Split(join).SequenceEqual(new[] { "hello", "world", "", "foo \"bar\"" });
            if (!success)
            {
                // A join or round-trip failure counts as one failure, just like a split case.
                failed++;
            }

            // Log
            Log.Info("Test: " + (success ? "[success]" : "[failed] JOIN") +
                " CONTENT: " + join);

            // Condition: has any error occurred?
            if (failed > 0)
            {
                // Log error
                Log.Error(String.Format("{0} tests failed", failed));
                // Failures are only logged; no exception is thrown, so the run does not report
                // them as an error.
                return;
            }

            // Log
            Log.Info("all tests passed");
        }

        /// <summary>
        /// Log the arguments received.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0..n: arguments to log.
        /// </param>
        private static void Hello(string[] Arguments)
        {
            // Log
            Log.Info(string.Format(
                "Parameters Received: {0}: '{1}'",
                Arguments.Length, string.Join("", Arguments.Select(p => "[" + p + "]"))));
        }

        /// <summary>
        /// Find a job bag by name, and optionally create it.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Job scane
        /// </param>
        /// <param name="create">True to create when it doesn't exist, otherwise False.</param>
        /// <returns>job bag found or <c>null</c>.</returns>
        private static QUAVONEXJobBag ParseName(string[] Arguments, bool create)
        {
            // Assert number of arguments
            if (Arguments.Length < 1)
            {
                // Signal error
                throw new ApplicationException("Missing job bag name");
            }

            // Find by name
            QUAVONEXJobBag jobBag = QUAVONEXJobBags.FetchByName(Arguments[0]);
            // Condition: Job Bag not found and creation requested?
            if (jobBag == null && create)
            {
                // Create new
                jobBag = new QUAVONEXJobBag { Name = Arguments[0] };
                // Save otherwise almost all set/get of properties raise an exception about missing parent
                jobBag.EmailAddresses = string.Empty;
                // The bag is saved before it is returned, so callers can use its key and fetch its
                // items straight away.
                jobBag.Update();

                // Log
                Log.Info(string.Format("create Job Bag: {0}, dbKey: {1}", jobBag.Name, jobBag.QUAVONEXJobBag));
            }

            // Condition: not found?
            if (jobBag == null)
            {
                // Signal error
                throw new ApplicationException("Unknown job bag: '" + Arguments[0] + "'");
            }

            // Return job bag found or created
            return jobBag;
        }

        /// <summary>
        /// Add an item to a job bag.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Job bag name to find or create
        /// Arg-1: Scan of assembly file and class name, separated by ::
        /// Arg-2...n Parameters - will use space delimited command line notation to span them.
        /// </param>
        private static void Add(string[] Arguments)
        {
            // Assert number of arguments
            if (Arguments.Length < 2)
            {
                // Signal error
                throw new ApplicationException("Missing job scan");
            }

            // Find and create if necessary
            QUAVONEXJobBag jobBag = ParseName(Arguments, true);

            // Parse notation like "foo.dll::name.Space.Foo"
            string[] file = Arguments[1].Split(new string[] { "::" }, StringSplitOptions.None);
            // Condition: Not separated
            if (file.Length != 2)
            {
                // Signal error
                throw new ApplicationException("Job scan isn't separated by \"::\"");
            }

            // Create new job
            QUAVONEXJobBagItems jobs = jobBag.FetchItems();
            // Sequence is the current item count plus one, e.g. 3 existing items give #4.
            // ".tltdfunction" is appended unless already present, ignoring case: "foo.dll" becomes
            // "foo.dll.tltdfunction". Parameters from the third argument on are stored with
            // CommandLine.Join, so values containing spaces survive a later Split.
            QUAVONEXJobBagItem job = new QUAVONEXJobBagItem
            {
                QUAVONEXJobBagDbKey = jobBag.QUAVONEXJobBag,
                Sequence = jobs.Count + 1, // Next ID
                AssemblyFile = file[0].EndsWith(".tltdfunction", StringComparison.OrdinalIgnoreCase) ? file[0] : file[0] + ".tltdfunction",
                ClassName = file[1],
                Parameters = CommandLine.Join(Arguments.Skip(2)),
                Enabled = true
            };
            // The item is saved under the bag key set above; the bag itself is not updated again.
            job.Update();

            // Log
            Log.Info(string.Format("add job: #{0} to Job Bag: {1} '{2}::{3}': {4}", job.Sequence, jobBag.Name, job.AssemblyFile, job.ClassName, job.Parameters));
        }

        /// <summary>
        /// Edit existing Job Bag without altering the jobs.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Job bag name to find
        /// Arg-1: Recipients separated by comma, "-" for none.
        /// Arg-2 Always: If given "always" is to be interpreted as true - all other values as false.
        /// </param>
        private static void Edit(string[] Arguments)
        {
            // Assert number of arguments
            if (Arguments.Length < 2)
            {
                // Signal error
                throw new ApplicationException("Missing email account(s)");
            }

            // Find job bag
            QUAVONEXJobBag jobBag = ParseName(Arguments, false);

            // Update settings
            jobBag.EmailAddresses = Arguments[1] == "-" ? string.Empty : Arguments[1];
            // A missing third argument sets AlwaysSendEmail to false, so each email call resets it
            // unless "always" is given again.
            jobBag.AlwaysSendEmail = Arguments.Length > 2 && Arguments[2].Equals("always", StringComparison.OrdinalIgnoreCase);
            jobBag.Update();

            // Log
            Log.Info(string.Format("update Job Bag: {0}, email addresses: {1} (alwaysSendEmail: {2})", jobBag.Name, jobBag.EmailAddresses, jobBag.AlwaysSendEmail));
        }

        /// <summary>
        /// Enable or disable an item of a job bag.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Job bag name to find
        /// Arg-1: Index (1-based)
        /// </param>
        /// <param name="enable">
        /// True to enable, False to disable.
        /// </param>
        private static void EditItem(string[] Arguments, bool enable)
        {
            // Assert number of arguments
            if (Arguments.Length < 2)
            {
                // Signal error
                throw new ApplicationException("Missing arguments");
            }

            // Find job bag
            QUAVONEXJobBag jobBag = ParseName(Arguments, false);

            // Parse index
            int itemIndex = int.Parse(Arguments[1]);
            // Find items
            QUAVONEXJobBagItems jobs = jobBag.FetchItems();
            // Condition: index out of range?
            if (itemIndex < 1 || itemIndex > jobs.Count)
            {
                // Signal error
                throw new ApplicationException(string.Format("Invalid index in Job Bag \"{0}\", count of items: {1}", jobBag.Name, jobs.Count));
            }

            // Fetch item
            QUAVONEXJobBagItem item = jobs[itemIndex - 1];
            // Apply settings
            item.Enabled = enable;
            // Index 1 maps to jobs[0]. A non-numeric index has already failed in int.Parse with a
            // FormatException, before the range check.
            item.Update();

            // Log
            Log.Info(string.Format("edit job bag {0}, item #{1}, job: {2}, enabled: {3}", jobBag.Name, itemIndex, item.FunctionName, enable));
        }

        /// <summary>
        /// List items of a job bag.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Job bag name to find
        /// </param>
        private static void Items(string[] Arguments)
        {
            // Find job bag
            QUAVONEXJobBag jobBag = ParseName(Arguments, false);
            // Log
            Log.Info(string.Format("List Job Bag, name = {0}, dbKey = {1}, email = {2}, alwaysSend = {3}", jobBag.Name, jobBag.QUAVONEXJobBag, jobBag.EmailAddresses, jobBag.AlwaysSendEmail));

            // Iterate all jobs
            foreach (QUAVONEXJobBagItem item in jobBag.FetchItems())
            {
                // Log
                Log.Info(string.Format("Job Bag item: #{0}, enabled: {1}, assembly: {2}, class name: {3}, parameters: {4}",
                    item.Sequence, item.Enabled ? "yes" : "no", item.AssemblyFile, item.ClassName, item.Parameters));
            }
        }

        /// <summary>
        /// Delete a job bag and its jobs.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Job bag name to find
        /// </param>
        private static void Delete(string[] Arguments)
        {
            // Find job bag
            QUAVONEXJobBag jobBag = ParseName(Arguments, false);
            // The name is copied before DeleteWithChildren so it can still be logged after the
            // record is removed.
            string name = jobBag.Name;
            // Delete including items
            jobBag.DeleteWithChildren();

            // Log
            Log.Info("deleted Job Bag '" + name + "' and it's jobs");
        }

        /// <summary>
        /// Test user interface.
        /// </summary>
        private static void Ui()
        {
            // Run inside STA
            System.Exception failure = null;
            // Windows Forms must be created on an STA thread. An exception on this worker thread
            // would not reach the caller, so it is stored in failure and rethrown after Join.
            Thread thread = new Thread(() =>
            {
                // Catch any error
                try
                {
                    // The mock bag and job are never saved. Each form is only constructed and
                    // disposed, never shown.
                    string folder = QUAVONEXSettings.Fetch().AutomationBinFolder;
                    // Create mock Job Bag
                    QUAVONEXJobBag jobBag = new QUAVONEXJobBag { Name = "start" };
                    // Create mock job
                    QUAVONEXJobBagItem job = new QUAVONEXJobBagItem
                    {
                        AssemblyFile = @"Automation/Foo.tltdfunction",
                        ClassName = typeof(JobBagTestFunction).FullName,
                        Enabled = true
                    };

                    // Prepare Job Bag list form
                    using (JobBagListForm boundForm = new JobBagListForm())
                    {
                        // Log
                        Log.Info("prepared: Job Bag list form");
                    }
                    // Prepare Job Bag form
                    using (JobBagForm boundForm = new JobBagForm(jobBag))
                    {
                        // Log
                        Log.Info("prepared: Job Bag form");
                    }
                    // Prepare Add Job Bag item form
                    using (AddJobForm boundForm = new AddJobForm(folder, new HashSet<string>()))
                    {
                        // Log
                        Log.Info("prepared: Add Job Bag item form");
                    }
                    // Prepare Job Bag item form
                    using (JobBagItemForm boundForm = new JobBagItemForm(job))
                    {
                        // Log
                        Log.Info("prepared: Job Bag item form");
                    }
                    // Prepare Assembly problems form
                    using (AssemblyProblemsForm boundForm = new AssemblyProblemsForm(new[] { "Foo", "Bar" }))
                    {
                        // Log
                        Log.Info("prepared: Assembly problems form");
                    }
                }
                // Log unexpected error
                catch (Exception ex)
                {
                    // Store for throw
                    failure = ex;
                }
            });
            // Client side
            thread.SetApartmentState(ApartmentState.STA);
            // Run thread
            thread.Start();
            // Join blocks until the worker ends, so failure is read only after the thread has
            // finished writing it.
            thread.Join();

            // Condition: error raised
            if (failure != null)
            {
                // Signal error
                throw new ApplicationException("Error forms: " + failure.Message, failure);
            }

            // Log
            Log.Info("all forms opened and closed.");
        }
    }
}
