/*
 * A console harness that takes a command word and runs one routine against the analysis-code value
 * import. The routines can run the full coordinator import, parse a file into rows or distinct
 * values, apply values directly to one code, show or delete a code, write a sample CSV, or build
 * the related forms. Start lowercases the command, checks how many arguments it has and calls a
 * static method. Any exception is caught there and printed instead of ending the process.
 * InspectForms does its work on a separate STA thread and rethrows any captured failure on the
 * calling thread, so Start's catch reports it as well.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using NLog;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Factories;
using Sage.MMS.SystemManager;
using Sage.ObjectStore;
using Draroro.Sage200.Coordinators.SystemManager;
using Draroro.Sage200.Forms.SystemManager;
using Draroro.Sage200.Models;
using AnalysisCode = Sage.Accounting.Common.AnalysisCode;
using AnalysisCodeValue = Sage.Accounting.Common.AnalysisCodeValue;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// Dev harness for the Import Data Analysis Codes Values coordinator.
    /// </summary>
    public class ImportAnalysisCodeValuesTestFunction : ConsoleFunction
    {
        /// <summary>
        /// Printed for an unknown command or when a command has too few arguments.
        /// </summary>
        private const string Usage =
            "Usage: import <file> [replace] [create] [validate] | parse <file> | show <code-name> | " +
            "sample <file> [code-name] | delete-code <code-name> | forms | parse-values <file> [code-name] | " +
            "import-values <code-name> <file> [replace] [nosave]";

        public override void Start(string[] Arguments)
        {
            // A null or empty argument array gives an empty command, which reaches the default
            // case and prints usage. Lowercasing makes "IMPORT" match "import".
            var command = (Arguments == null || Arguments.Length == 0 ? "" : Arguments[0]).ToLowerInvariant();

            try
            {
                switch (command)
                {
                    case "import":
                        // The command plus a file is the minimum, so two arguments are required.
                        // The break leaves the switch without doing any work.
                        if (Arguments.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }
                        // The flags after the file are lowercased so that "Replace" or "CREATE"
                        // still match the Contains checks in Import. Flags it does not recognise
                        // are ignored.
                        Import(Arguments[1], Arguments.Skip(2).Select(a => a.ToLowerInvariant()).ToList());
                        break;
                    case "parse":
                        if (Arguments.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }
                        Parse(Arguments[1]);
                        break;
                    case "show":
                        if (Arguments.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }
                        Show(Arguments[1]);
                        break;
                    case "sample":
                        if (Arguments.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }
                        // If no code name is given, the sample rows use "EXAMPLE TYPE".
                        Sample(Arguments[1], Arguments.Length > 2 ? Arguments[2] : "EXAMPLE TYPE");
                        break;
                    case "delete-code":
                        if (Arguments.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }
                        DeleteCode(Arguments[1]);
                        break;
                    case "forms":
                        InspectForms();
                        break;
                    case "parse-values":
                        if (Arguments.Length < 2)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }
                        // An empty string is passed as the code name when none is given.
                        ParseValues(Arguments[1], Arguments.Length > 2 ? Arguments[2] : "");
                        break;
                    case "import-values":
                        // Both a code name and a file are needed, which makes three arguments
                        // counting the command.
                        if (Arguments.Length < 3)
                        {
                            Console.WriteLine(Usage);
                            break;
                        }
                        // The order here is code name then file, the reverse of the import
                        // command.
                        ImportValues(Arguments[1], Arguments[2], Arguments.Skip(3).Select(a => a.ToLowerInvariant()).ToList());
                        break;
                    default:
                        Console.WriteLine(Usage);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Printing the type, message and stack trace lets the harness return normally
                // after any failure in the routines above.
                Console.WriteLine("ERROR: " + ex.GetType().Name + ": " + ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Each flag is true only when its word is present. The three booleans go to the
        /// coordinator's constructor, and its results are printed afterwards.
        /// </summary>
        private static void Import(string file, List<string> flags)
        {
            var replace = flags.Contains("replace");
            var createMissing = flags.Contains("create");
            var validate = flags.Contains("validate");

            Console.WriteLine("Importing [" + file + "] (replace=" + (replace ? "Yes" : "No") +
                              ", create missing codes=" + (createMissing ? "Yes" : "No") +
                              (validate ? ", validate only" : ""));

            var coordinator = new ImportAnalysisCodeValuesCoordinator(file, replace, createMissing, validate);
            var messages = coordinator.Process();

            // Summary and Applied are read only after Process has run.
            Console.WriteLine(coordinator.Summary);
            foreach (var message in messages)
            {
                Console.WriteLine("  Type: " + message.Reference + " - " + message.Message);
            }

            Console.WriteLine("Saved: " + (coordinator.Applied ? "Yes" : "No"));
        }

        private static void Parse(string file)
        {
            // Parse fills this list with errors alongside the rows it returns. A file with some
            // bad lines still lists the rows that did parse.
            var messages = new List<GenericError>();
            var rows = ImportAnalysisCodeValuesCoordinator.Parse(file, messages);
            Console.WriteLine(string.Format("Parsed rows: {0} error(s): {1}", rows.Count, messages.Count));
            foreach (var row in rows)
            {
                Console.WriteLine(string.Format("  Line {0}: {1} = {2}",
                    row.Line, row.CodeName, row.Value));
            }

            foreach (var message in messages)
            {
                Console.WriteLine("  Type: " + message.Reference + " - " + message.Message);
            }
        }


        /// <summary>
        /// Each value is printed inside brackets so that leading or trailing spaces, or an empty
        /// value, can be seen.
        /// </summary>
        private static void ParseValues(string file, string codeName)
        {
            var messages = new List<GenericError>();
            var values = ImportAnalysisCodeValuesCoordinator.ParseValues(file, codeName, messages);
            Console.WriteLine(string.Format("Distinct values: {0} error(s): {1}", values.Count, messages.Count));
            foreach (var value in values)
            {
                Console.WriteLine("  [" + value + "]");
            }

            foreach (var message in messages)
            {
                Console.WriteLine("  Type: " + message.Reference + " - " + message.Message);
            }
        }

        /// <summary>
        /// Skips the coordinator's Process. It loads every code, picks one by name, parses the
        /// file, calls ApplyValues and then saves the whole collection through Update.
        /// </summary>
        private static void ImportValues(string name, string file, List<string> flags)
        {
            var replace = flags.Contains("replace");
            var save = !flags.Contains("nosave");

            var collection = AnalysisCodeCollectionFactory.Factory.CreateNew();
            // The code is taken from this loaded collection, so its changes are persisted when
            // collection.Update runs below.
            collection.Find();

            AnalysisCode code = null;
            foreach (AnalysisCode candidate in collection)
            {
                // The name match ignores case and the first match wins, so "priority" finds a code
                // stored as "PRIORITY".
                if (string.Equals(candidate.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    code = candidate;
                    break;
                }
            }

            if (code == null)
            {
                Console.WriteLine("Analysis Code [" + name + "] not found.");
                return;
            }

            var messages = new List<GenericError>();
            // The stored code.Name is passed instead of the typed name, so parsing sees the code's
            // own casing.
            var values = ImportAnalysisCodeValuesCoordinator.ParseValues(file, code.Name, messages);
            // Any file error rejects the whole file before any value is applied.
            if (messages.Count > 0)
            {
                Console.WriteLine(string.Format("Refused: {0} file error(s):", messages.Count));
                foreach (var message in messages)
                {
                    Console.WriteLine("  " + message.Reference + " - " + message.Message);
                }
                return;
            }

            // The existing Values of the code are handed in to be replaced or merged. IsDirty then
            // shows whether the collection holds unsaved changes.
            var result = ImportAnalysisCodeValuesCoordinator.ApplyValues(code, code.Values, values, replace);
            Console.WriteLine(string.Format("{0}: {1}, {2}, collection dirty: {3}",
                code.Name, replace ? "replaced" : "merged", result, collection.IsDirty ? "Yes" : "No"));

            if (save)
            {
                collection.Update();
            }
            else
            {
                // With nosave, the applied changes stay in memory only and the after listing is
                // skipped.
                Console.WriteLine("NO SAVE was requested - nothing persisted.");
                return;
            }

            Console.WriteLine("--- after ---");
            // Show looks the code up again through FetchCode instead of reusing the object in
            // memory.
            Show(code.Name);
        }

        private static void Show(string name)
        {
            // Prints a header with the code's flags and value count, then one line per value,
            // marking the default value.
            var code = ImportAnalysisCodeValuesCoordinator.FetchCode(name);
            if (code == null)
            {
                Console.WriteLine("Analysis Code [" + name + "] not found.");
                return;
            }

            Console.WriteLine(string.Format("{0} (DbKey {1}) AllowOvertype={2} AllowNewOnEntry={3} Values={4}",
                code.Name, code.AnalysisCodeDbKey,
                code.AllowOvertype ? "Yes" : "No", code.AllowNewOnEntry ? "Yes" : "No",
                code.Values.Count));
            foreach (AnalysisCodeValue value in code.Values)
            {
                Console.WriteLine("  " + value.Value + (value.IsDefault ? "  <DEFAULT>" : ""));
            }
        }

        private static void Sample(string file, string codeName)
        {
            // Writes a header row and three rows for the one code name, replacing any existing
            // file. With Encoding.UTF8, File.WriteAllText also writes a byte order mark.
            var lines = new StringBuilder();
            lines.AppendLine("Code Name,Value");
            lines.AppendLine(codeName + ",LOW");
            lines.AppendLine(codeName + ",NORMAL");
            lines.AppendLine(codeName + ",HIGH");

            File.WriteAllText(file, lines.ToString(), Encoding.UTF8);
            Console.WriteLine("Wrote sample file to [" + file + "] using code [" + codeName + "]");
        }

        private static void DeleteCode(string name)
        {
            var code = ImportAnalysisCodeValuesCoordinator.FetchCode(name);
            if (code == null)
            {
                Console.WriteLine("Analysis Code [" + name + "] not found.");
                return;
            }

            // The count is taken before Delete, because the message reports the values that were
            // removed with the code.
            var valueCount = code.Values.Count;
            code.Delete();
            Console.WriteLine(string.Format("Deleted Analysis Code [{0}] and its {1} value(s)", name, valueCount));
        }

        private static void InspectForms()
        {
            // A smoke test that builds both import form constructors and the maintenance form. It
            // then checks that the controls and non-public members the code depends on can be
            // found.
            Exception failure = null;

            // Windows Forms controls need a single-threaded apartment, and the harness's own
            // thread may not be one, so the forms are built on a new thread.
            var thread = new Thread(() =>
            {
                try
                {
                    using (var form = new ImportAnalysisCodeValuesForm())
                    {
                        Log.Info("ImportAnalysisCodeValuesForm constructed OK");
                    }

                    // The constructor that takes a code is tried only when at least one code
                    // exists. Otherwise that step is skipped silently.
                    var first = ImportAnalysisCodeValuesCoordinator.FetchCodes().Values.FirstOrDefault();
                    if (first != null)
                    {
                        using (var form = new ImportAnalysisCodeValuesForm(first, first.Values))
                        {
                            Log.Info("ImportAnalysisCodeValuesForm(code) constructed OK - [" + first.Name +
                                     "] [" + form.Text + "]");
                        }
                    }

                    using (var maintain = new MaintainAnalysisCodesForm())
                    {
                        // Passing true makes Find search nested child controls at every depth, not
                        // only the direct children.
                        var valuesGrid = maintain.Controls.Find("advValuesGrid", true).FirstOrDefault();
                        if (valuesGrid == null)
                        {
                            throw new System.ApplicationException("advValuesGrid not found");
                        }

                        // Each name is logged before it is checked. The first missing control
                        // stops the inspection with an exception.
                        foreach (var name in new[] {"advAutoSelectWhenSingleCheckBox", "importAnalysisCodeValues",
                                                    "txtCodeName", "txtCodeValuesFile", "txtEditableCodeValues"})
                        {
                            var control = valuesGrid.Controls.Find(name, true).FirstOrDefault();
                            Log.Info("Control [" + name + "]: " + (control == null ? "MISSING" : control.GetType().FullName));
                            if (control == null)
                            {
                                throw new System.ApplicationException("Control [" + name + "] not found");
                            }
                        }

                        // NonPublic is included so the private field and the protected property
                        // can be found by reflection.
                        const System.Reflection.BindingFlags flags =
                            System.Reflection.BindingFlags.Instance |
                            System.Reflection.BindingFlags.Public |
                            System.Reflection.BindingFlags.NonPublic;

                        // These checks fail early if either member looked up by name cannot be
                        // found on the grid's runtime type.
                        if (valuesGrid.GetType().GetField("selectionProviders", flags) == null)
                        {
                            throw new System.ApplicationException("Private field selectionProviders not found on AdvValuesGrid");
                        }

                        if (valuesGrid.GetType().GetProperty("SelectedRows", flags) == null)
                        {
                            throw new System.ApplicationException("Protected property SelectedRows not found on AdvValuesGrid");
                        }

                        // Logs whether the private field currently holds a value or is null.
                        Log.Info("Reflection targets resolved on AdvValuesGrid (selectionProviders field: " +
                                 (valuesGrid.GetType().GetField("selectionProviders", flags).GetValue(valuesGrid) == null ? "null" : "set") + ")");
                    }
                }
                catch (Exception ex)
                {
                    // The exception is kept in a variable because one thrown on the worker thread
                    // would never reach Start's catch.
                    failure = ex;
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Join blocks until the worker finishes, so failure is only read after it can no
            // longer change.
            thread.Join();

            if (failure != null)
            {
                // The worker's exception is wrapped as the inner exception, so its stack trace is
                // kept when Start prints the error.
                throw new System.ApplicationException("Forms inspection failed: " + failure.Message, failure);
            }

            Log.Info("Forms inspection OK");
        }
    }
}
