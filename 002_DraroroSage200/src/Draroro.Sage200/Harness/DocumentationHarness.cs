/*
 * Dispatches a command word from the argument list to routines that capture screenshots of Windows
 * Forms, prepare automation folders, run ledger and order coordinators, create, invoice or post
 * sample documents, and exercise form validation. Start lowercases the first argument and hands
 * the rest to the chosen routine as tail. After the routine returns, Start throws if the shared
 * _errors counter is above zero, and Check is the only code that raises that counter. Private
 * fields, buttons and methods of the forms are reached through reflection helpers that walk base
 * types. The form checks run each form inside FormCapture.Run and then read FormCapture.Dialogs to
 * count the messages it showed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Sage.Accounting.CashBook;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.TaxModule;
using Sage.Common.Amendability;
using Sage.MMS.SystemManager;
using Sage.ObjectStore;
using Draroro.Sage200.Coordinators.Addons;
using Draroro.Sage200.Coordinators.SOP;
using Draroro.Sage200.Customisations.SystemManager;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Forms.Addons;
using Draroro.Sage200.Forms.Automation;
using Draroro.Sage200.Forms.SalesLedger;
using Draroro.Sage200.Forms.SOP;
using Draroro.Sage200.Forms.Stock;
using Draroro.Sage200.Forms.SystemManager;
using Draroro.Sage200.Models;
using Draroro.Sage200.Views;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// Harness embodiment of the Commandline draroro.exe
    /// </summary>
    public class DocumentationHarness : ConsoleFunction
    {
        /// <summary>
        /// Overridden to return true for every command this harness runs.
        /// </summary>
        public override bool SuppressResultsEmail
        {
            get { return true; }
        }

        /// <summary>
        /// Process command draroro.exe commands
        /// </summary>
        /// <param name="Arguments">The list of arguments being passed to the application</param>
        public override void Start(string[] Arguments)
        {
            // Null or empty arguments give an empty command, which falls to the default case and
            // throws DataException. Lowercasing makes "Create-Order" and "create-order" select the
            // same case.
            string command = (Arguments != null && Arguments.Length > 0 ? Arguments[0].ToLowerInvariant() : "");
            // tail holds every argument after the command, or an empty array when Arguments is
            // null, so handlers can test its Length. Cases that read tail[0] need at least one
            // argument after the command.
            string[] tail = Arguments == null ? new string[0] : Arguments.Skip(1).ToArray();

            switch (command)
            {
                case "documentation-form":
                    DocumentForm(tail);
                    break;
                case "documentation-automation":
                    SetupAutomationFolders();
                    break;
                case "documentation-existing-order-tools":
                    CheckImportForms();
                    break;
                case "documentation-sales-ledger":
                    // The first argument after the command goes to the coordinator, and the list
                    // returned by Process is only logged. Those errors never add to _errors, so
                    // they cannot make Start throw.
                    LogErrors(new Coordinators.SalesLedger.ReverseTransactionsCoordinator(tail[0]).Process());
                    break;
                case "documentation-purchase-ledger":
                    LogErrors(new Coordinators.PurchaseLedger.ReverseTransactionsCoordinator(tail[0]).Process());
                    break;
                case "import-stock-allocations":
                    LogErrors(new ImportStockAllocationsCoordinator(tail[0]).Process());
                    break;
                case "delete-order-lines":
                    // Only the presence of a second argument matters, not its value. For example
                    // "delete-order-lines lines.csv x" passes true, and "delete-order-lines
                    // lines.csv" passes false.
                    LogErrors(new DeleteLinesCoordinator(tail[0], tail.Length > 1).Process());
                    break;
                case "despatch-orders":
                    LogErrors(new DespatchOrdersCoordinator(tail[0]).Process());
                    break;
                case "transfer-bins":
                    TransferBins(tail[0]);
                    break;
                case "balance-account":
                    BalanceAccount(tail);
                    break;
                case "cancel-order-items":
                    CancelOrderItems(tail);
                    break;
                case "check-checkbox-hit":
                    CheckCheckBoxHit();
                    break;
                case "create-order":
                    CreateOrder(tail);
                    break;
                case "invoice-order":
                    InvoiceOrder(tail);
                    break;
                case "post-invoice":
                    PostInvoice(tail);
                    break;
                default:
                    throw new DataException("Unrecognised documentation command");
            }

            // Only failed Check calls raise _errors. In this document they come from
            // check-checkbox-hit and documentation-existing-order-tools.
            if (_errors > 0)
            {
                throw new ApplicationException($"{_errors} checks did not pass");
            }
        }

        /// <summary>
        /// Counts failed checks for the command run by this instance. It starts at zero and is
        /// never reset.
        /// </summary>
        private int _errors;

        #region Check result helpers

        /// <summary>
        /// A true condition is logged at Info level. A false one increments _errors and is logged
        /// at Error level, so one false result is enough to make Start throw.
        /// </summary>
        private void Check(bool condition, string message)
        {
            if (condition)
            {
                Log.Info("Fail not OK > " + message);
            }
            else
            {
                _errors++;
                Log.Error("Success not OK > " + message);
            }
        }

        /// <summary>
        /// Writes a header with the error count, then one line per error giving its reference and
        /// message. An empty list produces only the header, showing 0.
        /// </summary>
        private static void LogErrors(List<GenericError> errors)
        {
            Log.Info($"{errors.Count} errors fetching marketing postcode data:");

            foreach (var error in errors)
            {
                Log.Info($" > {error.Reference} => {error.Message}");
            }
        }

        #endregion

        #region Reflection helpers

        /// <summary>
        /// Walks from the runtime type up through the base types, because Type.GetField does not
        /// return private fields declared on a base class. The first match wins, so a field in a
        /// derived class hides one with the same name further up. The "as T" cast yields null,
        /// rather than throwing, when the field holds another type. If no class in the chain
        /// declares the name, MissingFieldException is thrown naming the runtime type.
        /// </summary>
        private static T GetPrivateField<T>(object o, string name)
        where T : class
        {
            Type type = o.GetType();

            while (type != null)
            {
                var field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);

                if (field != null)
                {
                    return field.GetValue(o) as T;
                }

                type = type.BaseType;
            }

            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>
        /// The search starts at the given type rather than at o's type, so callers can name a base
        /// class such as BaseMultipleOrdersForm. Static methods are included, which lets o be null,
        /// as in the CheckImportFile call. GetMethod looks up by name alone, so two overloads
        /// declared on the same class raise AmbiguousMatchException. Arguments are passed as an
        /// object array; an int such as 3 is boxed.
        /// </summary>
        private static object InvokeMethod(object o, Type type, string method, params object[] parameters)
        {
            var search = type;

            while (search != null)
            {
                var info = search.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static);

                if (info != null)
                {
                    return info.Invoke(o, parameters);
                }

                search = search.BaseType;
            }

            throw new MissingMethodException(type.Name, method);
        }

        /// <summary>
        /// The named field must hold a Control or a subclass of it. Otherwise GetPrivateField
        /// returns null.
        /// </summary>
        private static void SetText(Form form, string name, string value)
        {
            GetPrivateField<Control>(form, name).Text = value;
        }

        #endregion

        #region Screenshots

        /// <summary>
        /// Expects a form key and an output path, plus an optional third argument. The third
        /// argument is read as a folder by update-addons and add-job, and as a job bag name by
        /// job-bag and job-bag-item. Each case gives FormCapture.Screenshot a factory that builds
        /// the form, the path, and an optional callback that receives the form to fill in sample
        /// values. Every matched case returns, so only an unmatched key reaches the throw at the
        /// end.
        /// </summary>
        private void DocumentForm(string[] args)
        {
            if (args.Length < 2)
            {
                throw new DataException("Expected a form name and an output file");
            }

            string form = args[0].ToLowerInvariant();
            string path = args[1];
            // extra is null when only the form key and path are given.
            string extra = args.Length > 2 ? args[2] : null;

            switch (form)
            {
                case "settings":
                    // The callback gets the created form and fills the log folder box, so the
                    // image shows a value rather than an empty field.
                    FormCapture.Screenshot(() => new SettingsForm(), path, f =>
                    {
                        SetText(f, "_tbLogFolder", @"C:\Logs");
                    });
                    return;
                case "options":
                    FormCapture.Screenshot(() => new Forms.OptionsForm(), path, f =>
                    {
                        SetText(f, "_tbSmtpServer", "mail.example");
                        SetText(f, "_tbSmtpUser", "documentation");
                        SetText(f, "_tbSmtpPassword", "placeholder");
                        SetText(f, "_tbFromName", "documentation");
                        SetText(f, "_tbSmtpPort", "25");
                        // The SSL box is ticked through its private field, because the helper only
                        // sets text.
                        GetPrivateField<CheckBox>(f, "_cbSmtpSsl").Checked = true;
                        SetText(f, "_tbFromAddress", "documentation@mail.example");
                        SetText(f, "_tbResultsAddress", "results@mail.example");
                        SetText(f, "_tbSubject", "Documentation");
                    });
                    return;
                case "purge-logs":
                    FormCapture.Screenshot(() => new PurgeLogsForm(), path, null);
                    return;
                case "update-addons":
                    FormCapture.Screenshot(() =>
                    {
                        // When no third argument is given, a fixed folder is scanned.
                        string folder = extra ?? @"C:\Addons";
                        // The installed add-ons are compared with those found by scanning the
                        // folder. The result of Compare is what the form lists.
                        var coordinator = new AddonUpdateCoordinator(null);
                        var installed = coordinator.GetInstalledAddons();
                        var found = coordinator.Scan(folder, true, CancellationToken.None);
                        return new UpdateAddonsForm(coordinator, coordinator.Compare(installed, found), "Update add-ons");
                    }, path, null);
                    return;
                case "update-databases":
                    FormCapture.Screenshot(() =>
                    {
                        var coordinator = new AddonUpdateCoordinator(null);
                        // Keeps only the company named exactly "Demonstration Company" and names
                        // starting "Test" or "Training". StartsWith here is case-sensitive, so
                        // "Training Ltd" is kept and "training ltd" is dropped.
                        var companies = coordinator.GetCompanies()
                            .Where(c => c.Name == "Demonstration Company" || c.Name.StartsWith("Test") || c.Name.StartsWith("Training"))
                            .ToList();
                        return new UpdateDatabasesForm(coordinator, companies);
                    }, path, null);
                    return;
                case "pop-options":
                    FormCapture.Screenshot(() => new Forms.POP.OptionsForm(), path, null);
                    return;
                case "job-bags":
                    FormCapture.Screenshot(() => new JobBagListForm(), path, null);
                    return;
                case "job-bag":
                    // The job bag name comes from the third argument. FindJobBag throws
                    // ApplicationException when no bag of that name is found.
                    FormCapture.Screenshot(() => new JobBagForm(FindJobBag(extra)), path, null);
                    return;
                case "job-bag-item":
                    // Shows the last item of the named bag. LINQ Last throws
                    // InvalidOperationException when the bag has no items.
                    FormCapture.Screenshot(() => new JobBagItemForm(FindJobBag(extra).FetchItems().Cast<QUAVONEXJobBagItem>().Last()), path, null);
                    return;
                case "add-job":
                    // Uses the folder from the third argument, or falls back to the automation bin
                    // folder in the stored settings. An empty name set is passed in.
                    FormCapture.Screenshot(() => new AddJobForm(extra ?? QUAVONEXSettings.Fetch().AutomationBinFolder, new HashSet<string>()), path, f =>
                    {
                        SetText(f, "_tbJobName", "Nightly import");
                    });
                    return;
                case "cancel-orders":
                    FormCapture.Screenshot(() => new CancelMultipleOrdersForm(), path, null);
                    return;
                case "recalculate-orders":
                    FormCapture.Screenshot(() => new RecalculateMultipleOrdersForm(), path, null);
                    return;
                case "reset-vat-codes":
                    FormCapture.Screenshot(() => new ResetLineVatCodesToCustomerVatCodesForm(), path, null);
                    return;
                case "reprice-lines":
                    FormCapture.Screenshot(() => new ClearAndRecalcuateOrderLinePricesForm(), path, null);
                    return;
                case "import-allocations":
                    FormCapture.Screenshot(() => new ImportStockAllocationsForm(), path, null);
                    return;
                case "complete-orders":
                    FormCapture.Screenshot(() => new CompleteOutsandingSalesOrdersForm(), path, null);
                    return;
                case "delete-lines":
                    FormCapture.Screenshot(() => new ImportSalesOrderLineDeletionsForm(), path, null);
                    return;
                case "create-warehouse-items":
                    FormCapture.Screenshot(() => new CreateStockItemsInWarehouseForm(), path, f =>
                    {
                        // The text file option is selected before its path box is filled.
                        GetPrivateField<RadioButton>(f, "_rbFromTextFile").Checked = true;
                        SetText(f, "_tbFromTextFile", @"C:\Import\StockItems.txt");
                    });
                    return;
                case "write-off-warehouse":
                    FormCapture.Screenshot(() => new WriteOffWarehouseForm(), path, null);
                    return;
                case "import-bins":
                    FormCapture.Screenshot(() => new ImportNewBinsForm(), path, null);
                    return;
                case "import-analysis-codes":
                    FormCapture.Screenshot(() => new ImportAnalysisCodeValuesForm(), path, null);
                    return;
                case "maintain-analysis-codes":
                    FormCapture.Screenshot(() =>
                    {
                        // The MaintainAnalysisCodes object is built around an AmendableForm
                        // wrapper of the new form and is not kept. Only the form is returned for
                        // capture.
                        var maintainForm = new MaintainAnalysisCodesForm();
                        new MaintainAnalysisCodes(new AmendableForm(maintainForm));
                        return maintainForm;
                    }, path, null);
                    return;
                case "balance-ledger":
                    FormCapture.Screenshot(() => new BalanceLedgerForm(), path, null);
                    return;
            }

            // Reached only when no case matched. The message quotes the key with the casing the
            // user typed.
            throw new DataException("Unknown form '" + args[0] + "'");
        }

        /// <summary>
        /// Turns a null result from FetchByName into an ApplicationException that names the bag.
        /// </summary>
        private static QUAVONEXJobBag FindJobBag(string name)
        {
            var bag = QUAVONEXJobBags.FetchByName(name);

            if (bag == null)
            {
                throw new ApplicationException("Job bag '" + name + "' not found");
            }

            return bag;
        }

        #endregion

        #region Sample data helpers

        /// <summary>
        /// Confirms and generates the automation folders before reading them. Directory.GetFiles
        /// and Directory.GetDirectories throw DirectoryNotFoundException if a folder is absent.
        /// </summary>
        private static void SetupAutomationFolders()
        {
            var settings = QUAVONEXSettings.Fetch();

            settings.ConfirmAutomationFolders();
            settings.GenerateAutomation();

            var files = Directory.GetFiles(settings.AutomationBinFolder);
            // The bin folder looks right only if it holds a file ending in ".exe", with any letter
            // case. For example, three files and no .exe logs "contains 3 files , doesn't look
            // right".
            Log.Info($"bin folder {settings.AutomationBinFolder} contains {files.Length} files{(files.Any(f => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) ? "" : " , doesn't look right")}");

            // Logs the file count of each subfolder under the last-known-good folder, by folder
            // name.
            var dirs = Directory.GetDirectories(settings.AutomationLastKnownGoodFolder);
            for (var i = 0; i < dirs.Length; i++)
            {
                var dir = dirs[i];
                Log.Info($"LKG {Path.GetFileName(dir)} now contains {Directory.GetFiles(dir).Length} files");
            }
        }

        #endregion

        /// <summary>
        /// Reads lines of the form "code,bin". One Filter object is added once and its Value is
        /// replaced for each line, and Find re-runs the query with the new code. Every transfer is
        /// collected before any is processed, so processing cannot change later lookups.
        /// </summary>
        private void TransferBins(string path)
        {
            var list = new StockTransferBins();
            var bins = new StockItemBinViews();
            var filter = new Filter(nameof(StockItemBinView.Code), null);
            bins.Query.Filters.Add(filter);

            foreach (var line in File.ReadAllLines(path))
            {
                var parts = line.Split(',');

                // Lines that do not split into exactly two parts are skipped, such as blank lines
                // or lines with three columns. Values are not trimmed, so "ABC, B1" compares the
                // bin name against " B1".
                if (parts.Length == 2)
                {
                    filter.Value = parts[0];
                    bins.Find();

                    foreach (StockItemBinView bin in bins)
                    {
                        // Bins that already carry the target name are left out, so running the
                        // same file twice queues nothing the second time.
                        if (bin.BinName != parts[1])
                        {
                            list.Add(new StockTransferBin(bin, parts[1]));
                        }
                    }
                }
            }

            Log.Info($"{list.Count} bins to change");

            foreach (StockTransferBin subject in list)
            {
                // Each transfer is processed before its line is logged, so the logged values and
                // Message show the outcome.
                subject.Process();
                Log.Info($"Stock item {subject.Code} moved from {subject.OldBin} to {subject.NewBin} in qty {subject.Quantity} with {subject.Allocated} allocated - {subject.Message}");
            }
        }

        /// <summary>
        /// Expects a customer account and a bank reference, plus an optional mode. The default
        /// "invoices" balances invoices only, and "credits" balances credit notes only. Any other
        /// word, such as "both", sets both Invoices and CreditNotes to true.
        /// </summary>
        private void BalanceAccount(string[] args)
        {
            if (args.Length < 2)
            {
                throw new DataException("Expected a customer account and a bank account");
            }

            var customer = CustomerFactory.Factory.Fetch(args[0]);
            var bank = BankFactory.Factory.FetchBankWithReference(args[1]);

            if (customer == null || bank == null)
            {
                throw new ApplicationException("Customer '" + args[0] + "' or bank '" + args[1] + "' not found");
            }

            string mode = args.Length > 2 ? args[2].ToLowerInvariant() : "invoices";

            var options = new BalanceAccountOptions
            {
                Trader = customer,
                Invoices = mode != "credits",
                CreditNotes = mode != "invoices",
                All = true,
                UseCashBook = true,
                Bank = bank,
                UseOriginalTransactionDate = true,
                UseOriginalReference = true,
                UseOriginalSecondReference = true,
            };

            // The options are validated before any coordinator work starts.
            options.Validate();

            LogErrors(new Coordinators.SalesLedger.BalanceAccountCoordinator(options).Process());
        }

        /// <summary>
        /// Returns the first order whose DocumentNo matches the number, and throws
        /// ApplicationException when none does.
        /// </summary>
        private static SOPOrder FindOrder(string number)
        {
            var orders = new SOPOrders();
            orders.Query.Filters.Add(new Filter("DocumentNo", number));
            orders.Find();

            if (orders.First == null)
            {
                throw new ApplicationException("Sales order '" + number + "' not found");
            }

            return orders.First;
        }

        /// <summary>
        /// Expects a customer account, a warehouse name, then one or more item=quantity specs such
        /// as "BOLT01=2.5". Every item code is confirmed before the order exists, so an unknown
        /// code stops the command before anything is written.
        /// </summary>
        private void CreateOrder(string[] args)
        {
            if (args.Length < 3)
            {
                throw new DataException("Expected a customer account, a warehouse and item=quantity lines");
            }

            var customer = CustomerFactory.Factory.Fetch(args[0]);

            var warehouses = new Warehouses();
            warehouses.Query.Filters.Add(new Filter("Name", args[1]));
            warehouses.Find();
            var warehouse = warehouses.First;

            if (customer == null || warehouse == null)
            {
                throw new ApplicationException("Customer '" + args[0] + "' or warehouse '" + args[1] + "' not found");
            }

            foreach (var spec in args.Skip(2))
            {
                var code = spec.Split('=')[0];
                var check = new StockItems();
                check.Query.Filters.Add(new Filter("Code", code));
                check.Find();

                if (check.First == null)
                {
                    throw new ApplicationException("Stock item '" + code + "' not found");
                }
            }

            // The order is saved with its temporary number so lines can attach to it. It receives
            // its real number only after all lines are posted.
            var order = new SOPOrder();
            order.Customer = customer;
            order.Warehouse = warehouse;
            order.DocumentNo = order.TempDocumentNo;
            order.CustomerDocumentNo = "DOCUMENTATION";
            order.Update();

            // Pre-incremented, so the first line gets print sequence 1, the second 2, and so on.
            short sequence = 0;

            foreach (var spec in args.Skip(2))
            {
                var parts = spec.Split('=');

                var items = new StockItems();
                items.Query.Filters.Add(new Filter("Code", parts[0]));
                items.Find();

                var warehouseItems = new WarehouseItems();
                // Finds the warehouse item that links this stock item to the chosen warehouse.
                warehouseItems.Query.Filters.Add(new Filter("WarehouseID", warehouse.Warehouse));
                warehouseItems.Query.Filters.Add(new Filter("ItemID", items.First.Item));
                warehouseItems.Find();

                var line = new SOPStandardItemLine();

                // Registers the two exception types as allowable warnings for this line only, so
                // Post accepts them instead of failing. For example, ordering more than the
                // warehouse holds still posts.
                Sage.Accounting.Application.AllowableWarnings.Add(line, typeof(Sage.Accounting.Exceptions.StockItemHoldingInsufficientException));
                Sage.Accounting.Application.AllowableWarnings.Add(line, typeof(Sage.Accounting.Exceptions.Ex20319Exception));

                try
                {
                    line.SOPOrderReturn = order;
                    line.Item = items.First;
                    line.WarehouseItem = warehouseItems.First;
                    // Parsed with the invariant culture, so "2.5" means two and a half whatever
                    // the machine's regional settings.
                    line.LineQuantity = decimal.Parse(parts[1], CultureInfo.InvariantCulture);
                    line.PrintSequenceNumber = ++sequence;
                    line.Post();
                }
                finally
                {
                    // The registrations are removed in finally, so they do not outlive the line
                    // even when a setter or Post throws.
                    Sage.Accounting.Application.AllowableWarnings.Delete(line, typeof(Sage.Accounting.Exceptions.StockItemHoldingInsufficientException));
                    Sage.Accounting.Application.AllowableWarnings.Delete(line, typeof(Sage.Accounting.Exceptions.Ex20319Exception));
                }
            }

            // Replaces the temporary number with the next order number from the ledger. The lines
            // are re-read before the final Update.
            order.DocumentNo = SOPLedgerFactory.Factory.Fetch().GetNextOrderNumber();
            order.Lines.Find();
            order.Update();

            Log.Info("Created sales order " + order.DocumentNo);

            // Logs each saved line with its sequence, item, quantity and allocated quantity.
            foreach (SOPOrderReturnLine line in order.Lines)
            {
                Log.Info(string.Format("{0}: {1} x {2} ({3} allocated)", line.PrintSequenceNumber, line.ItemCode, line.LineQuantity, line.AllocatedQuantity));
            }
        }

        /// <summary>
        /// Expects an order number as the first argument. Post receives a second lookup of the same
        /// number, not the instance passed to Invoice, so the order is read again after invoicing.
        /// </summary>
        private void InvoiceOrder(string[] args)
        {
            var order = FindOrder(args[0]);

            Helpers.SOP.Invoice(order);
            Helpers.SOP.Post(FindOrder(args[0]), false);

            Log.Info("Sales order " + args[0] + " invoiced and posted");
        }

        /// <summary>
        /// Expects a ledger word, an account, a goods value and a nominal code. Only "sales", in
        /// any letter case, selects the sales ledger; any other word posts a purchase invoice.
        /// </summary>
        private void PostInvoice(string[] args)
        {
            if (args.Length < 4)
            {
                throw new DataException("Expected sales or purchase, an account, a goods value and a nominal code");
            }

            bool sales = args[0].Equals("sales", StringComparison.OrdinalIgnoreCase);

            var item = new Helpers.InstrumentAnalysisItem();
            // Appending "//" guarantees at least three parts. For example, "4000" becomes
            // ["4000","",""], and "4000/CC/DEPT" becomes ["4000","CC","DEPT","",""], where parts
            // after the third are ignored.
            string[] nominal = (args[3] + "//").Split('/');
            item.NominalSpecification = Sage.Accounting.Common.NominalSpecificationFactory.Factory.CreateNew(nominal[0], nominal[1], nominal[2]);
            // Every posting uses the tax code fetched with code 0.
            item.TaxCode = TaxCodeFactory.Factory.FetchTaxCodeWithCode(0);
            // Parsed with the invariant culture, so "120.50" reads the same on every machine.
            item.GoodsValue = decimal.Parse(args[2], CultureInfo.InvariantCulture);

            Helpers.TradeInstrument instrument;

            if (sales)
            {
                instrument = new Helpers.SalesLedgerInvoice { Trader = CustomerFactory.Factory.Fetch(args[1]) };
            }
            else
            {
                instrument = new Helpers.PurchaseLedgerInvoice { Trader = SupplierFactory.Factory.Fetch(args[1]) };
            }

            // Fixed references and today's date are used, so repeated runs post entries with the
            // same references.
            instrument.InstrumentNo = "DOC-INVOICE";
            instrument.SecondReferenceNo = "Documentation";
            instrument.InstrumentDate = Sage.Common.Clock.Today;
            instrument.Analysis.Add(item);

            // Post returns the entry whose URN is logged below.
            var entry = instrument.Post();

            Log.Info(string.Format("Posted entry {0} ({1}) for {2} with goods value {3}", entry.URN, sales ? "sales invoice" : "purchase invoice", args[1], item.GoodsValue));
        }

        /// <summary>
        /// Shows the cancel form off screen and logs the geometry of the check box and each of its
        /// ancestors. It then repeats a mouse hit test by hand to prove that a click on the box
        /// reaches the box.
        /// </summary>
        private void CheckCheckBoxHit()
        {
            FormCapture.Run(() =>
            {
                using (var form = new CancelMultipleOrdersForm())
                {
                    FormCapture.ShowOffScreen(form);

                    var checkBox = GetPrivateField<CheckBox>(form, "_cbCancelUndespatched");

                    // Walks from the check box up through each Parent to the form, logging bounds,
                    // client size and visibility for each control.
                    for (Control control = checkBox; control != null; control = control.Parent)
                    {
                        Log.Info(string.Format("{0} {1} bounds {2} client {3} visible {4}", control.GetType().Name, control.Name, control.Bounds, control.ClientSize, control.Visible));
                    }

                    var box = form.RectangleToClient(checkBox.RectangleToScreen(checkBox.ClientRectangle));
                    var parent = form.RectangleToClient(checkBox.Parent.RectangleToScreen(checkBox.Parent.ClientRectangle));
                    Log.Info(string.Format("Check box at {0} within {1}", box, parent));

                    // The test point is 20 pixels in from the box's left edge and halfway down,
                    // converted to screen coordinates. For a box 17 pixels high, integer division
                    // gives client point (20, 8).
                    var point = checkBox.PointToScreen(new Point(20, checkBox.Height / 2));

                    Control hit = form;
                    // Descends from the form one child at a time. The screen point is converted
                    // into each control's client coordinates, and invisible children are skipped.
                    // The loop stops when no deeper child contains the point, leaving hit as the
                    // deepest control.
                    var child = hit.GetChildAtPoint(hit.PointToClient(point), GetChildAtPointSkip.Invisible);

                    while (child != null)
                    {
                        hit = child;
                        Log.Info(string.Format("Hit {0} {1} at {2}", child.GetType().Name, child.Name, form.RectangleToClient(child.RectangleToScreen(child.ClientRectangle))));
                        child = hit.GetChildAtPoint(hit.PointToClient(point), GetChildAtPointSkip.Invisible);
                    }

                    // Passes only if the deepest control found is the check box itself and not a
                    // panel or label on top of it.
                    Check(hit == checkBox, "Click on the check box reaches " + hit.GetType().Name + " '" + hit.Name + "'");

                    // The form is closed before the using block disposes it.
                    form.Close();
                }
            });
        }

        /// <summary>
        /// Expects a cancel mode and one or more order numbers. Only "undespatched", in any letter
        /// case, ticks the option; any other word clears it. The form is never shown: ProcessItem
        /// is called on it directly for each order.
        /// </summary>
        private void CancelOrderItems(string[] args)
        {
            if (args.Length < 2)
            {
                throw new DataException("Expected a cancel mode and order numbers");
            }

            bool cancelUndespatched = args[0].Equals("undespatched", StringComparison.OrdinalIgnoreCase);

            FormCapture.Run(() =>
            {
                using (var form = new CancelMultipleOrdersForm())
                {
                    GetPrivateField<CheckBox>(form, "_cbCancelUndespatched").Checked = cancelUndespatched;

                    foreach (var number in args.Skip(1))
                    {
                        var items = new SOPOrderItems();
                        items.Query.Filters.Add(new Filter("DocumentNo", number));
                        items.Find();

                        var item = items.First;

                        // A missing order is logged and skipped, and the remaining numbers are
                        // still processed.
                        if (item == null)
                        {
                            Log.Error("Order " + number + " not found");
                        }
                        else
                        {
                            // Reads the full order that the found item belongs to. Dispose below
                            // is reached whether ProcessItem succeeds or throws, because the catch
                            // takes every exception.
                            var order = new SOPOrder();
                            order.Read(item.SOPOrderReturn);

                            try
                            {
                                form.ProcessItem(item, order);
                                Log.Info(string.Format("Order {0} cancelled, undespatched {1}", number, cancelUndespatched));
                            }
                            catch (Exception ex)
                            {
                                Log.Error("Order " + number + " failed: " + ex.Message);
                            }

                            order.Dispose();
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Writes two temporary CSV files, then runs three groups of checks. First, the
        /// multiple-order forms must reject import verification with one message. Second, the
        /// static settings file check must reject the swapped file with a specific message. Third,
        /// Hammer clicks each import form's button and expects exactly one message from each.
        /// </summary>
        private void CheckImportForms()
        {
            // Quoted lines with the order number in the first column and the item in the second.
            string path1 = Path.Combine(Path.GetTempPath(), "StocktakeCSV.txt");

            File.WriteAllLines(path1, new[]
            {
                "\"ORDER-001\",\"ITEM/001\"",
                "\"ORDER-002\",\"ITEM/002\"",
                "\"ORDER-003\",\"ITEM/003\"",
            });

            // The same pairs with the columns swapped, so item codes sit where order numbers are
            // expected.
            string path2 = Path.Combine(Path.GetTempPath(), "StocktakeCSV-WRONG.txt");

            File.WriteAllLines(path2, new[]
            {
                "\"ITEM/001\",\"ORDER-001\"",
                "\"ITEM/002\",\"ORDER-002\"",
                "\"ITEM/003\",\"ORDER-003\"",
            });

            // Each factory builds a new form inside its own Run, so no state carries over between
            // forms.
            Func<Form>[] multipleOrdersForms = new Func<Form>[]
            {
                () => new CancelMultipleOrdersForm(),
                () => new RecalculateMultipleOrdersForm(),
                () => new ResetLineVatCodesToCustomerVatCodesForm(),
                () => new ClearAndRecalcuateOrderLinePricesForm(),
            };

            foreach (var create in multipleOrdersForms)
            {
                // Starts as true, so a run that never reaches the assignment leaves it true and
                // the check fails.
                var answer = true;
                string name = null;

                FormCapture.Run(() =>
                {
                    using (var form = create())
                    {
                        // The form caption is captured inside Run for use in the check message
                        // outside it.
                        name = form.Text;

                        // The method is looked up from BaseMultipleOrdersForm and given the
                        // integer 3. Its result is unboxed to bool, so it must return a bool.
                        answer = (bool)InvokeMethod(form, typeof(BaseMultipleOrdersForm), "VerifyImportFile", 3);
                    }
                });

                // Passes only when verification returned false and exactly one dialog was
                // captured. FirstOrDefault puts the first captured message, if any, into the log
                // text.
                Check(
                    !answer && FormCapture.Dialogs.Count == 1,
                    $"{name} doesn't work with order numbers {FormCapture.Dialogs.FirstOrDefault()}");
            }

            {
                var answer = true;
                FormCapture.Run(() =>
                {
                    using (var form = new CancelMultipleOrdersForm())
                    {
                        // The no-reverse option is ticked before verifying with the argument 1.
                        GetPrivateField<CheckBox>(form, "_cbNoReverse").Checked = true;

                        answer = (bool)InvokeMethod(form, typeof(BaseMultipleOrdersForm), "VerifyImportFile", 1);
                    }
                });

                Check(
                    !answer && FormCapture.Dialogs.Count == 1,
                    $"File containing part numbers instead of order numbers was accepted {FormCapture.Dialogs.FirstOrDefault()}");
            }

            // Each question text is passed with the swapped file to the static CheckImportFile,
            // which is why the target object is null.
            foreach (var question in new[]
            {
                "All files seem to be in CSV format?",
                "All files seem to have file name extension .txt?",
                "All files seem simple, no BOMs or control characters?",
            })
            {
                var answer = true;

                FormCapture.Run(() => answer = (bool)InvokeMethod(null, typeof(SettingsForm), "CheckImportFile", path2, question));

                // Dialogs[0] is read only after Count == 1 has held, because && stops at the first
                // false test. The text must contain "Correct order number(s)".
                Check(
                    !answer && FormCapture.Dialogs.Count == 1 && FormCapture.Dialogs[0].Contains("Correct order number(s)"),
                    $"Bad file format not detected {FormCapture.Dialogs.FirstOrDefault()}");
            }

            // Each Hammer call expects exactly one message after its button is clicked. Here the
            // import filename box is set to the file with order numbers first.
            Hammer(
                () => new ImportSalesOrderLineDeletionsForm(),
                "_button",
                f => SetText(f, "_tbfImportFilename", path1),
                "Import sales order line deletions");
            Hammer(
                () => new ImportStockAllocationsForm(),
                "_button",
                f => SetText(f, "_tbfImportFilename", path1),
                "Import stock allocations");
            // No preparation is done, so the button is clicked with the form in its initial state.
            Hammer(
                () => new CompleteOutsandingSalesOrdersForm(),
                "_button",
                f => { },
                "Complete outstanding sales orders");

            var warehouses = new Warehouses();
            warehouses.Find();

            // Prefers the warehouse named "ENGLISH STORE" and otherwise takes the first warehouse
            // found.
            var warehouse = warehouses
                .Cast<Warehouse>()
                .FirstOrDefault(w => w.Name == "ENGLISH STORE") ?? warehouses.First;

            var items = new StockItems();
            items.Find();

            var itemsPath = Path.Combine(Path.GetTempPath(), "StockCreate.txt");

            // Writes a header line followed by the quoted codes of the first two stock items.
            // Fewer items in stock give fewer lines.
            File.WriteAllLines(itemsPath, new[]
            {
                "\"ItemCode\"",
            }.Concat(items.Cast<StockItem>().Take(2).Select(i => $"\"{i.Code}\"")));

            Hammer(
                () => new CreateStockItemsInWarehouseForm(),
                "_button",
                f =>
                {
                    GetPrivateField<RadioButton>(f, "_rbFolder").Checked = true;
                    // Read as object and changed through its SelectedWarehouse property by
                    // reflection, because its type is not referenced here.
                    var tbw = GetPrivateField<object>(f, "_tbwForFolder");
                    tbw.GetType().GetProperty("SelectedWarehouse").SetValue(tbw, warehouse);
                },
                "Create stock items from folder");

            Hammer(
                () => new CreateStockItemsInWarehouseForm(),
                "_button",
                f =>
                {
                    GetPrivateField<RadioButton>(f, "_rbFromTextFile").Checked = true;
                    SetText(f, "_tbFromTextFile", itemsPath);

                    var tbw = GetPrivateField<object>(f, "_tbwForTextFile");
                    tbw.GetType().GetProperty("SelectedWarehouse").SetValue(tbw, warehouse);
                },
                "Create stock items from text file");

            // The import button is enabled by hand before the click. PerformClick raises Click
            // only when the button can be selected, which needs it both enabled and visible.
            Hammer(
                () => new ImportNewBinsForm(),
                "_btnImport",
                f => GetPrivateField<Control>(f, "_btnImport").Enabled = true,
                "Import new bins");
        }

        /// <summary>
        /// Builds the form, shows it off screen, prepares it, pumps, clicks the named private
        /// button, pumps again, then closes it. The form is shown before the click because
        /// PerformClick does nothing on a button that is not visible.
        /// </summary>
        private void Hammer(Func<Form> create, string button, Action<Form> prepare, string name)
        {
            FormCapture.Run(() =>
            {
                using (var form = create())
                {
                    FormCapture.ShowOffScreen(form);

                    prepare(form);

                    FormCapture.Pump();

                    GetPrivateField<Button>(form, button).PerformClick();

                    FormCapture.Pump();

                    form.Close();
                }
            });

            // Passes only with exactly one message. Every captured message is joined into the log
            // text, so zero messages or extra messages are visible there.
            Check(
                FormCapture.Dialogs.Count == 1,
                $"{name} should show one message, showed: {string.Join(", ", FormCapture.Dialogs)}");
        }
    }
}
