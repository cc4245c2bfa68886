/*
 * Console test harness that opens Sage 200 sales invoice and credit forms off screen and checks
 * that the addresses and document labels they show match the stored data, using reflection to
 * reach private members. Start picks the view, list or search command, loads the library assembly
 * holding the type named by InMemoryDataProxyTypeName, and runs the chosen test inside Run, which
 * records thread exceptions and captured dialogs as failures. The view test compares each
 * document's address fields on the view form. The list test compares ID column text with invoice
 * postal names, and the search test compares search results before and after the content cache is
 * attached and against a direct database query. Every check goes through TestAssert or TestFail,
 * which share the counters that Start reports at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sage.Accounting.Common;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Common.Amendability;
using Sage.Common.Contexts;
using Sage.Common.Data;
using Sage.Common.UI;
using Sage.ObjectStore;
using Sage.Accounting.TradeLedger;
using Draroro.Sage200.Forms;
using Filter = Sage.ObjectStore.Filter;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// Entry point is Start; the instance fields carry state from Start and Run into the test
    /// methods, so one instance runs one command.
    /// </summary>
    public class InvoiceAddressDisplayTestFunction : ConsoleFunction
    {
        /// <summary>
        /// Logged whenever no arguments are given or the first argument is not a known command.
        /// </summary>
        private const string KUsageText = "Usage: view <doc-no>[,<doc-no>...] [credit] | list [rows] | search <text>[|<text>...]";
        /// <summary>
        /// Full name of the type looked up in the loaded library assembly; its static methods
        /// GetCreditDbKeys, findThemeInCache and SetCacheEnabled are called by reflection, always
        /// with a null target.
        /// </summary>
        private const string InMemoryDataProxyTypeName = "TALDEBEX.Sage200.RopeServices";
        /// <summary>
        /// Both counters rise on every TestFail call; testCounter also rises on every TestAssert
        /// call, passed or failed.
        /// </summary>
        private int numberOfFailures = 0;
        private int testCounter = 0;
        /// <summary>
        /// Set by Start before any test runs; every reflective lookup of the proxy type or the
        /// amendable view type goes through this assembly.
        /// </summary>
        private Assembly assembly;
        /// <summary>
        /// Set by the Run thread-exception handler when Is204Exception matches; RunListForm then
        /// sets the list form's _DialogsShowingOnActivate field.
        /// </summary>
        private bool dialogCaptureUnavailable = false;
        /// <summary>
        /// Set from the "credit" flag in Start and read by TestInvoiceView when choosing between
        /// invoices and credit notes with the same number.
        /// </summary>
        private bool viewCreditNotes = false;

        /// <summary>
        /// Control names of the address fields in display order; the order must match both
        /// ExtractAddressLines overloads, because fields are compared by index, and each name also
        /// yields its label name, e.g. "city" gives "lblCity".
        /// </summary>
        private static readonly string[] s_AddressBoxNames = new string[]
        {
            "postalName",
            "addressLine1",
            "addressLine2",
            "addressLine3",
            "addressLine4",
            "city",
            "county",
            "postCode",
            "country",
        };

        /// <summary>
        /// Arguments[0] is the command; positional values are read from index 1 and flags such as
        /// credit, net and in_memory_proxy may appear anywhere, matched as whole arguments.
        /// </summary>
        public override void Start(string[] Arguments)
        {
            try
            {
                if (Arguments == null || Arguments.Length == 0)
                {
                    Log.Warn(KUsageText);
                    return;
                }
                // Loaded even for an unknown command, so a bad /library: path is reported as an
                // exception before the usage text.
                assembly = LoadLibrary(GetArgument(Arguments, "/library:"));
                switch (Arguments[0].ToLower())
                {
                    case "view":
                        viewCreditNotes = GetBoolArgument(Arguments, "credit");
                        // The "net" flag reaches the useInMemoryProxy parameter, which selects the
                        // proxy harness form, and "in_memory_proxy" reaches createFormOnly, which
                        // skips the amendable wrapper.
                        Run(() => TestInvoiceView(GetArgument(Arguments, 1), GetBoolArgument(Arguments, "net"), GetBoolArgument(Arguments, "in_memory_proxy")));
                        break;
                    case "list":
                        // A missing or non-positive row count becomes 200 through ParseBoundedInt.
                        Run(() => TestInvoiceListView(ParseBoundedInt(GetArgument(Arguments, 1))));
                        break;
                    case "search":
                        Run(() => TestInvoiceSearchView(GetArgument(Arguments, 1)));
                        break;
                    default:
                        Log.Warn(KUsageText);
                        return;
                }
                // Not reached when an exception escapes the switch, so then only the exception is
                // logged.
                if (numberOfFailures > 0)
                    Log.Warn($"All {testCounter} tests completed with {numberOfFailures} failures");
                else
                {
                    Log.Info($"All {testCounter} tests completed successfully");
                }
            }
            catch (Exception e)
            {
                Log.Warn($"Exception in InvoiceAddressDisplayTest.Start():" + e);
            }
        }

        /// <summary>
        /// Loads every listed document first and stops at the first unknown one, then shows a
        /// single view form and steps it through the documents in the order given, checking nine
        /// address fields per document.
        /// </summary>
        private void TestInvoiceView(string documentCsv, bool useInMemoryProxy, bool createFormOnly)
        {
            if (string.IsNullOrEmpty(documentCsv))
            {
                Log.Warn("No CSV");
                return;
            }

            var documents = new List<SOPInvoiceCredit>();
            // Each number is trimmed, so "SI1, SI2" finds both documents.
            var texts = documentCsv.Split(new[] { ',' });
            foreach (var text in texts)
            {
                var document = LoadInvoiceCredit(text.Trim(), viewCreditNotes);
                if (document == null)
                {
                    TestFail((useInMemoryProxy ? "InMemory fake" : "Invoice/Credit") + " not found in Sage: " + text.Trim());
                    return;
                }
                documents.Add(document);
            }

            // The second argument true makes GetType throw when the type is absent rather than
            // return null.
            var proxyType = assembly.GetType(InMemoryDataProxyTypeName, true);
            var fromInMemorySet = (HashSet<long>)proxyType.GetMethod("GetCreditDbKeys")
                .Invoke(null, null);

            // Built in the same order as documents, so the form's document order matches the loop
            // below.
            var proxies = new List<object>();
            foreach (var document in documents)
                proxies.Add(((Sage.Accounting.PersistentSOPInvoiceCredit)document).SOPInvoiceCredit);

            Type formType = LoadAssembly("Draroro.Sage200").GetType(useInMemoryProxy ? "Draroro.Sage200.Forms.Harness.SOPInvoiceCreditProxyHarness" : "Sage.Accounting.SOP.SOPInvoiceCreditViewForm", true);
            FormArguments args = new FormArguments(proxies.ToArray(), typeof(SOPInvoiceCredit));
            Log.Info($"View of {formType.FullName} for " + proxies.Count + " proxies loaded for invoices");

            // The form type needs a constructor taking FormArguments; the using block disposes the
            // form even if a step throws.
            using (Form form = (Form)Activator.CreateInstance(formType, new object[] { args }))
            {
                if (!createFormOnly)
                {
                    Activator.CreateInstance(assembly.GetType("Sage.Accounting.SOP.AmendableSOPInvoiceCreditView", true), new AmendableForm(form));
                    Log.Info("Amendable wrapper added to the invoice form");
                }

                // The form's controls are only searched after this call.
                ShowFormOffScreen(form); // force construction

                Log.Info("Test form shown and hidden to force construction");

                Control invoiceNo = FindControl(form, "tbInvoiceNo");

                // Returns silently if the tab is missing, so the address lookup may then find
                // hidden controls and read them as empty.
                SelectTab(form, "tpCustomerDelivery");
                for (int invoiceIndex = 0; invoiceIndex < documents.Count; invoiceIndex++)
                {
                    var document = documents[invoiceIndex];

                    // The first document is already shown when the form opens; later ones need
                    // this private parameterless method called before waiting for the number to
                    // change.
                    if (invoiceIndex > 0)
                    {
                        InvokeInstanceMethod(form, "displayCancelledOrInvoiceCredit");
                    }
                    // A timeout records one failure and moves on to the next document without
                    // checking its address.
                    if (!SpinUntil(() => invoiceNo != null && invoiceNo.Text == document.DocumentNo, seconds: 30))
                    {
                        TestFail($"Timeout: document number not as expected: {document.DocumentNo} {invoiceNo?.Text}");
                    }
                    else
                    {
                        // Documents whose customer key is in the in-memory set are expected to
                        // show the document's own address; other documents are expected to show
                        // the customer's name and main address.
                        bool hasProxy = fromInMemorySet.Contains((long)document.CustomerDbKey);
                        string[] loadedAddress = hasProxy ? ExtractAddressLines(document.SOPInvCredAddress) : ExtractAddressLines(document.Customer);
                        string[] displayedAddress = GetFormAddressEntries(form);

                        Log.Info($"Testing address for document {document.DocumentNo}, customer {document.Customer.Reference}, in-memory theme {hasProxy}");
                        Log.Info($"Address from financial system: {JoinAddress(loadedAddress)}");
                        Log.Info($"Displayed address: {JoinAddress(displayedAddress)}");

                        object themeCache = proxyType.GetMethod("findThemeInCache").Invoke(null, new object[] { document });

                        // The cache lookup must agree with the key set, e.g. a key in the set with
                        // a null cache result fails here.
                        TestAssert(hasProxy == (themeCache != null), $"Using in memory theme: {(hasProxy ? "true" : "false")}, but cache lookup disagrees");

                        for (int fieldNumber = 0; fieldNumber < loadedAddress.Length; fieldNumber++)
                        {
                            // Null and empty compare equal; passes are quiet, so only differing
                            // fields are logged, each counted as one test.
                            TestAssert(string.Equals(loadedAddress[fieldNumber] ?? string.Empty, displayedAddress[fieldNumber] ?? string.Empty), $"Expected field {s_AddressBoxNames[fieldNumber]} should contain: {displayedAddress[fieldNumber]} but instead found: {loadedAddress[fieldNumber]}", true);
                        }
                    }
                }
                form.Close();
            }
        }

        /// <summary>
        /// Reads the shown text for each name in s_AddressBoxNames, preferring a visible label over
        /// a visible box and using "" when neither is visible; the result is aligned by index with
        /// ExtractAddressLines.
        /// </summary>
        private string[] GetFormAddressEntries(Form form)
        {
            var values = new string[s_AddressBoxNames.Length];
            for (int addressLineNumber = 0; addressLineNumber < s_AddressBoxNames.Length; addressLineNumber++)
            {
                Control box = FindControl(form, s_AddressBoxNames[addressLineNumber]);
                // Builds the label name by upper-casing the first letter, e.g. "postCode" gives
                // "lblPostCode".
                Control label = FindControl(form, "lbl" + char.ToUpperInvariant(s_AddressBoxNames[addressLineNumber][0]) + s_AddressBoxNames[addressLineNumber].Substring(1));
                if (label != null && label.Visible)
                {
                    values[addressLineNumber] = label.Text;
                }
                else if (box != null && box.Visible)
                {
                    values[addressLineNumber] = box.Text;
                }
                else
                {
                    values[addressLineNumber] = "";
                }
            }

            return values;
        }

        /// <summary>
        /// Checks the list twice: once after the content handler is attached, then again after a
        /// refresh and a wait of up to 60 seconds for rows.
        /// </summary>
        private void TestInvoiceListView(int rows)
        {
            HashSet<long> fromInMemorySet = GetCreditDbKeys();
            RunListForm((form, list) =>
            {
                // ShowContent has already recorded the failure when it returns false.
                if (!ShowContent(form, list))
                    return;
                TestInvoiceListView(list, fromInMemorySet, rows, "Initial row set");
                form.Refresh();
                SpinUntil(() => list.Items.Count > 0, seconds: 60);
                TestInvoiceListView(list, fromInMemorySet, rows, "Row set supplied via constructor");
            });
        }

        /// <summary>
        /// Reads the key set from the proxy type's static GetCreditDbKeys method, which must return
        /// a HashSet&lt;long&gt; or the cast throws.
        /// </summary>
        private HashSet<long> GetCreditDbKeys()
        {
            var keys = (HashSet<long>)assembly.GetType(InMemoryDataProxyTypeName, true).GetMethod("GetCreditDbKeys").Invoke(null, null);
            Log.Info($"In-memory theme fake info :: keys: {keys.Count}");
            return keys;
        }

        /// <summary>
        /// Creates the list harness form with its parameterless constructor, waits for the first
        /// rows, and only then calls body; any early failure returns without running body, and the
        /// using block disposes the form either way.
        /// </summary>
        private void RunListForm(Action<Form, Sage.ObjectStore.Controls.List> body)
        {
            Type formType = LoadAssembly("Draroro.Sage200").GetType("Draroro.Sage200.Forms.Harness.SOPInvoiceCreditProxyListHarness", true);
            using (Form form = (Form)Activator.CreateInstance(formType))
            {
                var watch = Stopwatch.StartNew();
                ShowFormOffScreen(form);
                Sage.ObjectStore.Controls.List list = FindControl(form, "listProxies") as Sage.ObjectStore.Controls.List;
                if (list == null)
                {
                    TestFail($"Cannot find list on form ");
                    return;
                }

                // Seeds the session value with 0 only when it is absent, leaving an existing count
                // unchanged.
                if (Sage.Common.Contexts.SessionContext.Context.GetData("Sage200ConsoleContext.InitialiseDataAccessCount") == null)
                {
                    Sage.Common.Contexts.SessionContext.Context.SetData("Sage200ConsoleContext.InitialiseDataAccessCount", 0);
                }

                if (dialogCaptureUnavailable)
                {
                    SetFieldValue(form, "_DialogsShowingOnActivate", true);
                    form.Refresh();
                }

                // A list still empty after 60 seconds is one failure and body is skipped.
                if (!SpinUntil(() => list.Items.Count > 0, seconds: 60))
                {
                    TestFail($"Invoice count: {0} -- after 1 minute wait");
                    return;
                }
                Log.Info($"Initial items loaded: {list.Items.Count} after {watch.ElapsedMilliseconds} mSec");

                int columnIndex = GetIndexOfIdColumn(list);
                // Reads and discards the ID column text of at most the first 10 rows; without an
                // ID column (index -1) the loop does not run.
                for (int i = 0; columnIndex >= 0 && i < Math.Min(10, list.Items.Count); i++)
                {
                    _ = list.Items[i].SubItems[columnIndex].Text;
                }
                body(form, list);
                form.Close();
            }
        }

        /// <summary>
        /// Turns off the proxy cache, then briefly puts the form at the screen origin almost fully
        /// transparent and repaints it while waiting up to 15 seconds for IsContentLoaded. Location
        /// and opacity are restored whether or not loading succeeded.
        /// </summary>
        private bool ShowContent(Form form, Sage.ObjectStore.Controls.List list)
        {
            assembly.GetType(InMemoryDataProxyTypeName, true).GetMethod("SetCacheEnabled").Invoke(null, new object[] { false });
            Point originalLocation = form.Location;
            form.Opacity = 0.01;
            form.Location = new Point(0, 0);
            form.Invalidate(true);
            bool loaded = SpinUntil(() => IsContentLoaded(list), 15);
            form.Location = originalLocation;
            form.Opacity = 1;
            if (!loaded)
            {
                TestFail("Content not loaded");
                return false;
            }
            Log.Info("Content caching event handler found");
            return true;
        }

        /// <summary>
        /// Returns the index of the first column bound to DocumentNoLabel, or -1; callers treat -1
        /// as no ID column.
        /// </summary>
        private static int GetIndexOfIdColumn(Sage.ObjectStore.Controls.List list)
        {
            for (int i = 0; i < list.Columns.Count; i++)
            {
                if (((Sage.Common.Controls.ListColumn)list.Columns[i]).DisplayMember == "DocumentNoLabel")
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Search texts are separated by '|'. Each is searched once without the content cache to
        /// get a baseline, the search is cleared, the cache is attached, and each is searched again
        /// and compared with the baseline and with FindInvoicesByPostalName.
        /// </summary>
        private void TestInvoiceSearchView(string searchText)
        {
            if (string.IsNullOrEmpty(searchText))
            {
                Log.Warn("No search text");
                return;
            }
            string[] texts = searchText.Split(new[] { '|' });
            HashSet<long> fromInMemorySet = GetCreditDbKeys();
            RunListForm((form, list) =>
            {
                // Taken before any search, so it is the unfiltered row count used to judge whether
                // a later result is complete.
                int initialCount = list.Items.Count;
                var resultsBeforeCaching = new Dictionary<string, Dictionary<long, string>>();
                foreach (string text in texts)
                {
                    // A repeated search text overwrites its earlier entry, so only the last
                    // baseline is kept for it.
                    resultsBeforeCaching[text] = SearchList(form, list, text, "before caching");
                }
                SearchList(form, list, string.Empty, "reset before caching");
                if (!ShowContent(form, list))
                    return;

                object cache = GetFieldValue(form, "_ContentCache");
                TestAssert(cache != null && cache.GetType().Name == "ContentCache", "Content cache on form: " + cache?.GetType().FullName);

                foreach (string text in texts)
                {
                    Dictionary<long, string> found = SearchList(form, list, text, "with caching");
                    // A search returning fewer rows than the unfiltered list is treated as
                    // complete; with 200 initial rows, 150 found is complete and 200 found is
                    // partial.
                    CheckSearchResults(list, text, resultsBeforeCaching[text], found, FindInvoicesByPostalName(text, fromInMemorySet), found.Count < initialCount);
                }
                SearchList(form, list, string.Empty, "reset");
                TestAssert(list.Items.Count > 0, $"List has {list.Items.Count} rows after clearing the search");
            });
        }

        /// <summary>
        /// Types text into tbSearch, calls the box's parameterless PerformSearch by reflection, and
        /// returns the visible rows as SIDbKey to DocumentNo. A missing search box throws, which
        /// Run records as a failure.
        /// </summary>
        private Dictionary<long, string> SearchList(Form form, Sage.ObjectStore.Controls.List list, string text, string stage)
        {
            Control searchBox = FindControl(form, "tbSearch");
            if (searchBox == null)
                throw new MissingFieldException(form.GetType().FullName, "tbSearch");

            searchBox.Text = text;
            var watch = Stopwatch.StartNew();
            InvokeInstanceMethod(searchBox, "PerformSearch");
            // Times only the PerformSearch call, not the message pumping that follows.
            long searchMilliseconds = watch.ElapsedMilliseconds;
            // The condition is never true, so this always pumps messages for the full second to
            // let the list update.
            SpinUntil(() => false, 1);

            var results = new Dictionary<long, string>();
            for (int row = 0; row < list.Items.Count; row++)
            {
                object rowData = list.Items[row].DataSource;
                // Keys from DbKey via an explicit long conversion; rows with the same key collapse
                // into one entry.
                results[(long)(DbKey)GetPropertyValue(rowData, "SIDbKey")] = (string)GetPropertyValue(rowData, "DocumentNo");
            }
            Log.Info($"Search '{text}' ({stage}): {results.Count} rows, search took {searchMilliseconds} mSec");
            return results;
        }

        /// <summary>
        /// Queries the database directly for addresses whose postal name contains text, then the
        /// invoices behind them, and keeps only invoices whose customer key is in the in-memory
        /// set, keyed the same way as SearchList results.
        /// </summary>
        private static Dictionary<long, string> FindInvoicesByPostalName(string text, HashSet<long> fromInMemorySet)
        {
            var addresses = new SOPInvCredAddresses();
            addresses.Query.Filters.Add(new Filter("PostalName", FilterOperator.Like, "%" + text + "%"));
            addresses.Find();

            var invoiceKeys = new List<object>();
            foreach (SOPInvCredAddress address in addresses)
            {
                invoiceKeys.Add(address.SOPInvoiceCreditDbKey);
            }

            var results = new Dictionary<long, string>();
            // Fetches invoices in batches of at most 500 keys per In filter; 1234 keys give
            // batches of 500, 500 and 234.
            for (int start = 0; start < invoiceKeys.Count; start += 500)
            {
                var invoices = new SOPInvoiceCredits();
                invoices.Query.Filters.Add((Sage.Common.Expressions.IExpression)InFilter.CreateNew("SOPInvoiceCredit", Sage.Common.Expressions.InOperator.In, invoiceKeys.GetRange(start, Math.Min(500, invoiceKeys.Count - start)).ToArray()));
                invoices.Find();
                foreach (SOPInvoiceCredit invoice in invoices)
                {
                    if (fromInMemorySet.Contains((long)invoice.CustomerDbKey))
                    {
                        results[(long)((Sage.Accounting.PersistentSOPInvoiceCredit)invoice).SOPInvoiceCredit] = invoice.DocumentNo;
                    }
                }
            }
            Log.Info($"Address search: {invoiceKeys.Count} addresses match '{text}', {results.Count} of them with in-memory theme");
            return results;
        }

        /// <summary>
        /// Runs four checks: no unexpected rows, no missing expected rows, no rows lost since the
        /// baseline, and the ID column showing the search text. For partial lists only document
        /// numbers ordinally above the smallest one found are checked for missing and lost rows.
        /// </summary>
        private void CheckSearchResults(Sage.ObjectStore.Controls.List list, string text, Dictionary<long, string> resultsBeforeCaching, Dictionary<long, string> found, Dictionary<long, string> expected, bool complete)
        {
            // Stays null for complete lists or when nothing was found, so every expected and
            // baseline entry is then checked.
            string cutOff = null;
            foreach (string documentNo in found.Values)
            {
                if (complete)
                    continue;
                // Ordinal comparison, so "SI0105" sorts before "SI0110" but "SI99" sorts after
                // "SI100".
                if (cutOff == null || string.CompareOrdinal(documentNo, cutOff) < 0)
                    cutOff = documentNo;
            }

            int unexpected = 0;
            foreach (KeyValuePair<long, string> pair in found)
            {
                // A row counts as unexpected only when it is in neither the baseline nor the
                // database result.
                if (!resultsBeforeCaching.ContainsKey(pair.Key) && !expected.ContainsKey(pair.Key))
                {
                    unexpected++;
                    Log.Warn("Document " + pair.Value + " found but not expected");
                }
            }
            TestAssert(unexpected == 0, $"Search '{text}': {unexpected} unexpected documents");

            int missing = 0;
            int considered = 0;
            foreach (KeyValuePair<long, string> pair in expected)
            {
                // Strictly greater, e.g. with cutOff "SI0105", expected "SI0100" is skipped while
                // "SI0120" must have been found.
                if (cutOff == null || string.CompareOrdinal(pair.Value, cutOff) > 0)
                {
                    considered++;
                    if (!found.ContainsKey(pair.Key))
                    {
                        missing++;
                        Log.Warn("Document " + pair.Value + " not found by search '" + text + "'");
                    }
                }
            }
            TestAssert(missing == 0, $"Search '{text}': {considered - missing} of {considered} in-memory documents found ({(complete ? "complete" : "partial")} list, {expected.Count} expected)");

            int lost = 0;
            foreach (KeyValuePair<long, string> pair in resultsBeforeCaching)
            {
                if (cutOff == null || string.CompareOrdinal(pair.Value, cutOff) > 0)
                {
                    if (!found.ContainsKey(pair.Key))
                    {
                        lost++;
                        Log.Warn("Document " + pair.Value + " no longer found");
                    }
                }
            }
            TestAssert(lost == 0, $"Search '{text}': {lost} documents lost");

            int columnIndex = GetIndexOfIdColumn(list);
            int matched = 0;
            int mismatched = 0;
            // Only rows added by the cache (expected but absent from the baseline) are checked;
            // the match is case-insensitive and by substring.
            for (int row = 0; columnIndex >= 0 && row < list.Items.Count; row++)
            {
                long key = (long)(DbKey)GetPropertyValue(list.Items[row].DataSource, "SIDbKey");
                if (expected.ContainsKey(key) && !resultsBeforeCaching.ContainsKey(key))
                {
                    string shown = list.Items[row].SubItems[columnIndex].Text ?? string.Empty;
                    if (shown.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        matched++;
                    }
                    else
                    {
                        mismatched++;
                        Log.Warn($"List row #{row} for {expected[key]} shows '{shown}'");
                    }
                }
            }
            TestAssert(mismatched == 0, $"Search '{text}': {matched} rows show the search text");
        }

        /// <summary>
        /// For up to rows rows, compares the ID column text with the invoice's postal name when the
        /// invoice key is in the in-memory set and the name is not blank, otherwise with the row's
        /// DocumentNoLabel. Each row is one test, logged only on failure.
        /// </summary>
        private void TestInvoiceListView(Sage.ObjectStore.Controls.List list, HashSet<long> fromInMemorySet, int rows, string testHeading)
        {
            int idColumnIndex = GetIndexOfIdColumn(list);
            if (idColumnIndex < 0)
            {
                TestFail("Could not get ID column index");
                return;
            }

            int loadedIrrelevantRows = 0;
            long elapsedMilliseconds = 0;
            // With 200 requested and 75 rows present, 75 rows are checked.
            int target = Math.Min(rows, list.Items.Count);
            for (int row = 0; row < target; row++)
            {
                var rowItem = list.Items[row];
                var rowData = rowItem.DataSource;
                string displayed = (string)GetPropertyValue(rowData, "DocumentNoLabel");
                DbKey inMemoryDbKey = (DbKey)GetPropertyValue(rowData, "CUDbKey");
                DbKey invoiceDbKey = (DbKey)GetPropertyValue(rowData, "SIDbKey");
                string proxyName = (string)GetPropertyValue(rowData, "DocumentNoLabel");
                string expected = proxyName;
                // Reads the invoice from the database for every in-set row, which can make long
                // lists slow.
                if (fromInMemorySet.Contains((long)invoiceDbKey))
                {
                    var invoice = new Sage.Accounting.SOP.SOPInvoiceCredit();
                    invoice.Read(invoiceDbKey);
                    var newExpected = invoice.SOPInvCredAddress?.PostalName;
                    if (!string.IsNullOrWhiteSpace(newExpected))
                    {
                        expected = newExpected;
                    }
                }
                // Measures only the cell text read, summed over all rows for the final log line.
                var sw = Stopwatch.StartNew();
                string actual = list.Items[row].SubItems[idColumnIndex].Text;
                elapsedMilliseconds += sw.ElapsedMilliseconds;
                // Counts rows whose cell differs from DocumentNoLabel, i.e. rows showing a
                // substituted name.
                if (actual != proxyName)
                    loadedIrrelevantRows++;
                bool match = string.Equals(expected, actual);
                // Logs every mismatch, the first row, and the first few rows with a substituted
                // expected name, to keep the log short on large lists.
                if (!match || row == 0 || (expected != proxyName && loadedIrrelevantRows <= 5))
                    Log.Info($"List row #{row} should be {displayed}, doc#: '{proxyName}', pulled back from cache: '{actual}', should be '{expected}'");
                TestAssert(match, $"List row #{row} ID mismatch for ({displayed})", true);
            }
            Log.Info($"{testHeading}: rows: {target}, Count: {list.Items.Count}, cached# {loadedIrrelevantRows}, TickCount {elapsedMilliseconds}");
        }

        /// <summary>
        /// Walks up the list's type hierarchy to the first type declaring a private EVENT_LOAD
        /// field; true only if one of its handlers belongs to an object from
        /// Sage.Accounting.PersistentObjects. A null delegate, static-only handlers, or no such
        /// field all give false.
        /// </summary>
        private static bool IsContentLoaded(Sage.ObjectStore.Controls.List list)
        {
            var type = list.GetType();
            while (type != null)
            {
                var onLoadHandlers = type.GetField("EVENT_LOAD", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (onLoadHandlers != null)
                {
                    Delegate value = onLoadHandlers.GetValue(list) as Delegate;

                    if (value == null)
                        return false;

                    foreach (Delegate loadEvent in value.GetInvocationList())
                    {
                        if (loadEvent.Target != null)
                        {
                            if (loadEvent.Target.GetType().Assembly.GetName().Name == "Sage.Accounting.PersistentObjects")
                                return true;
                        }
                    }

                    return false;
                }

                type = type.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Matches only an ArgumentOutOfRangeException whose stack trace passes through both
        /// GetAttributeAsBool and XmlStreamPersistentObjectPersister.SafeRead.
        /// </summary>
        private static bool Is204Exception(Exception x)
        {
            var argumentOutOfRangeException = x as ArgumentOutOfRangeException;
            if (argumentOutOfRangeException != null && x.StackTrace != null)
            {
                if (x.StackTrace.Contains("GetAttributeAsBool"))
                {
                    return x.StackTrace.Contains("XmlStreamPersistentObjectPersister.SafeRead");
                }
            }

            return false;
        }

        /// <summary>
        /// DeclaredOnly is used because private fields of base types are not returned through a
        /// derived type, so each base type is tried in turn; the nearest declaration wins and
        /// absence throws.
        /// </summary>
        private static void SetFieldValue(object context, string fieldName, object fieldValue)
        {
            var type = context.GetType();
            while (type != null)
            {
                FieldInfo fieldInfo = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (fieldInfo != null)
                {
                    fieldInfo.SetValue(context, fieldValue);
                    return;
                }

                type = type.BaseType;
            }

            throw new MissingFieldException(context.GetType().FullName, fieldName);
        }

        /// <summary>
        /// Same lookup as SetFieldValue, reading instead of writing; absence throws
        /// MissingFieldException.
        /// </summary>
        private static object GetFieldValue(object context, string fieldName)
        {
            var type = context.GetType();
            while (type != null)
            {
                FieldInfo fieldInfo = type.GetField(fieldName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (fieldInfo != null)
                {
                    return fieldInfo.GetValue(context);
                }

                type = type.BaseType;
            }

            throw new MissingFieldException(context.GetType().FullName, fieldName);
        }

        /// <summary>
        /// Runs Body inside FormCapture.Run with a thread-exception handler attached. An exception
        /// is unwrapped once from its InnerException and once more from a
        /// TargetInvocationException, so a reflective call's real error is logged. Every message in
        /// FormCapture.Dialogs then counts as a separate failure, whether or not Body threw.
        /// </summary>
        private void Run(Action Body)
        {
            try
            {
                FormCapture.Run(() =>
                {
                    ThreadExceptionEventHandler captureHandler = (sender, e) =>
                    {
                        // This exception is not counted as a failure; it only switches list tests
                        // to the dialog workaround in RunListForm.
                        if (Is204Exception(e.Exception))
                        {
                            dialogCaptureUnavailable = true;
                            Log.Info("Handler will have to work without GetIdsToCache because a System.ArgumentOutOfRangeException was detected (Windows 11)");
                            return;
                        }
                        TestFail("Thread exception: " + e.Exception);
                    };
                    Application.ThreadException += captureHandler;
                    Body();
                });
            }
            catch (Exception e)
            {
                var x = e.InnerException ?? e;
                if (x is TargetInvocationException && x.InnerException != null)
                    x = x.InnerException;
                TestFail("Exception: " + x);
            }


            foreach (string message in FormCapture.Dialogs)
                TestFail("Dialog:" + message);
        }

        private static void ShowFormOffScreen(Form form)
        {
            Log.Info($"Form: {form.GetType().FullName} being loaded off screen");
            FormCapture.ShowOffScreen(form);
        }

        /// <summary>
        /// Pumps Windows messages so the form can update on this thread, re-checking about every 25
        /// ms; the final check lets a condition met right at the deadline still count.
        /// </summary>
        private static bool SpinUntil(Func<bool> Criteria, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                Application.DoEvents();
                if (Criteria())
                    return true;
                Thread.Sleep(25);
            }
            return Criteria(); // One more time at the max time
        }

        /// <summary>
        /// Searches all descendants, not only direct children, and returns the first match or null.
        /// </summary>
        private static Control FindControl(Control control, string id)
        {
            Control[] match = control.Controls.Find(id, true);
            if (match.Length == 0)
                return null;
            return match[0];
        }

        /// <summary>
        /// Does nothing if the control is not a TabPage or its parent is not a TabControl.
        /// </summary>
        private static void SelectTab(Form form, string id)
        {
            if (!(FindControl(form, id) is TabPage toSelect))
                return;
            if (!(toSelect.Parent is TabControl tabControl))
                return;
            tabControl.SelectedTab = toSelect;
            Application.DoEvents();
        }

        /// <summary>
        /// Only parameterless methods match; public and non-public members are tried, from the
        /// runtime type up through its bases.
        /// </summary>
        private static void InvokeInstanceMethod(object context, string methodName)
        {
            var type = context.GetType();
            while (type != null)
            {
                MethodInfo methodInfo = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (methodInfo != null)
                {
                    methodInfo.Invoke(context, null);
                    return;
                }

                type = type.BaseType;
            }

            throw new MissingMethodException(context.GetType().FullName, methodName); // Don't want the error to go unnoticed.
        }

        /// <summary>
        /// Without DeclaredOnly, GetProperty already finds inherited public properties, so no
        /// base-type walk is needed here.
        /// </summary>
        private static object GetPropertyValue(object target, string propertyName)
        {
            return target.GetType().GetProperty(propertyName).GetValue(target, null);
        }

        /// <summary>
        /// Returns the first document with that number whose type matches the credit flag, treating
        /// both Credit and CreditNote as credits, or null if none matches.
        /// </summary>
        private static SOPInvoiceCredit LoadInvoiceCredit(string text, bool isCreditNote)
        {
            var documents = new SOPInvoiceCredits();
            documents.Query.Filters.Add(new Sage.ObjectStore.Filter("DocumentNo", text));
            documents.Find();
            foreach (SOPInvoiceCredit document in documents)
            {
                if ((document.InvoiceCreditType == SOPInvoiceCreditTypeEnum.Credit || document.InvoiceCreditType == SOPInvoiceCreditTypeEnum.CreditNote) != isCreditNote)
                    continue;
                return document;
            }
            return null;
        }

        private static string[] ExtractAddressLines(SOPInvCredAddress address)
        {
            // A missing address gives nine nulls, which the field comparison treats as empty
            // strings.
            if (address == null)
                return new string[s_AddressBoxNames.Length];
            return new string[]
            {
                address.PostalName,
                address.AddressLine1,
                address.AddressLine2,
                address.AddressLine3,
                address.AddressLine4,
                address.City,
                address.County,
                address.PostCode,
                address.Country,
            };
        }

        /// <summary>
        /// Uses the customer name in place of a postal name; the other eight entries come from the
        /// main address in the same order as s_AddressBoxNames.
        /// </summary>
        private static string[] ExtractAddressLines(Customer customer)
        {
            var address = customer.MainAddress;
            return new string[]
            {
                customer.Name,
                address.AddressLine1,
                address.AddressLine2,
                address.AddressLine3,
                address.AddressLine4,
                address.City,
                address.County,
                address.PostCode,
                address.Country,
            };
        }

        /// <summary>
        /// With no name, uses Sage.Accounting.PersistentObjects; otherwise treats name as a file
        /// path for Assembly.LoadFrom.
        /// </summary>
        private static Assembly LoadLibrary(string name)
        {
            Assembly candidate;
            if (string.IsNullOrEmpty(name))
            {
                candidate = LoadAssembly("Sage.Accounting.PersistentObjects");
            }
            else
            {
                candidate = Assembly.LoadFrom(name);
            }
            Log.Info($"Loaded assembly {candidate.GetName().Name} version {candidate.GetName().Version} from {candidate.Location}");
            return candidate;
        }

        /// <summary>
        /// Prefers an assembly already loaded under that simple name, then a DLL of that name in
        /// the application base directory, then a normal load by name.
        /// </summary>
        private static Assembly LoadAssembly(string name)
        {
            foreach (Assembly candidate in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (candidate.GetName().Name == name)
                    return candidate;
            }

            var fullPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll");
            if (File.Exists(fullPath))
                return Assembly.LoadFrom(fullPath);

            return Assembly.Load(name);
        }

        /// <summary>
        /// Every call counts as one test; quietOnPass suppresses the pass message so per-field or
        /// per-row checks only log failures.
        /// </summary>
        private void TestAssert(bool isTrue, string failMessage, bool quietOnPass = false)
        {
            ++testCounter;
            if (isTrue)
            {
                if (!quietOnPass)
                    Log.Info("Passed: " + failMessage);
            }
            else
            {
                numberOfFailures++;
                Log.Warn("Test failed: " + failMessage);
            }
        }
        private void TestFail(string failMessage)
        {
            ++testCounter;
            numberOfFailures++;
            Log.Warn("Test failed: " + failMessage);
        }


        /// <summary>
        /// Non-numeric, zero or negative input gives 200, e.g. "abc" or "-5" gives 200 and "50"
        /// gives 50.
        /// </summary>
        private static int ParseBoundedInt(string text)
        {
            if (!int.TryParse(text, out int value) || value <= 0)
                return 200;
            return value;
        }

        /// <summary>
        /// Returns null when the position is absent, e.g. "view" alone gives null at index 1.
        /// </summary>
        private static string GetArgument(string[] arguments, int index)
        {
            if (arguments.Length <= index)
                return null;
            return arguments[index];
        }

        /// <summary>
        /// Case-insensitive prefix match; the first match wins and its surrounding quotes are
        /// removed, e.g. /library:"Lib.dll" gives Lib.dll.
        /// </summary>
        private static string GetArgument(string[] arguments, string prefix)
        {
            foreach (var argument in arguments)
            {
                if (argument.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return argument.Substring(prefix.Length).Trim('"');
            }

            return null;
        }
        /// <summary>
        /// Matches whole arguments only, ignoring case, so "CREDIT" matches credit but "credit=1"
        /// does not.
        /// </summary>
        private static bool GetBoolArgument(string[] arguments, string argument)
        {
            foreach (var found in arguments)
            {
                if (string.Equals(found, argument, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Null entries are joined as empty strings, so nine null lines log as eight commas.
        /// </summary>
        private static string JoinAddress(string[] value)
        {
            return string.Join(",", value);
        }
    }
}
