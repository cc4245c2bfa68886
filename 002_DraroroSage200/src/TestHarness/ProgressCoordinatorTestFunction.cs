/*
 * Runs a console test harness over Sage 200 sales order coordinators. Start picks one test from
 * the first argument and runs it, then fails the whole call if any Assert recorded a failure. Some
 * tests exercise a ProgressCoordinator subclass defined here. Others run a file-driven coordinator
 * and check its error list. The rest create real sales orders, allocate and despatch them, compare
 * traceable stock-bin quantities and clean up. Order tests share CreateOrder or CreateTestOrder to
 * build an order, AllocateTestOrder and DespatchOrder to move it on, and DeleteOrder to
 * undespatch, unallocate and cancel it inside finally blocks. The ErrorCount field is the one
 * piece of state every test in a run shares.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using Sage.Accounting;
using Sage.Accounting.Common;
using Sage.Accounting.Exceptions;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.ObjectStore;
using Draroro.Sage200.Coordinators;
using Draroro.Sage200.Coordinators.SOP;
using Draroro.Sage200.Models;
using Draroro.Sage200.Models.SOP;
using SopHelper = Draroro.Sage200.Helpers.SOP;

namespace Draroro.Sage200.Harness
{
    public class ProgressCoordinatorTestFunction : ConsoleFunction
    {
        /// <summary>
        /// CreateTestOrder treats a document number equal to this value, or starting with the
        /// prefix below, as not yet real and replaces it with the ledger's next order number.
        /// </summary>
        private const string PendingDocumentNo = "PENDING";
        private const string PendingDocumentNoPrefix = "PENDING-";

        #region Public methods

        /// <summary>
        /// Arguments[0] selects the test and is matched case-insensitively after ToLower. The whole
        /// array is passed on, so each test reads its own parameters from index 1. A null array
        /// runs no test, but the error check below still runs. Example: "Allocate c w i 2" lowers
        /// to "allocate" and runs AllocateOrdersTest with all five elements.
        /// </summary>
        public override void Start(string[] Arguments)
        {
            if (Arguments != null)
            {
                // An empty array is replaced by one empty string, so indexing [0] is safe and the
                // empty name falls through to the progress test.
                if (Arguments.Length == 0)
                    Arguments = new[] { string.Empty };

                var function = Arguments[0].ToLower();
                switch (function)
                {
                    case "":
                    case "test": ProgressTest(); break;
                    case "batchwork": BatchWorkTest(); break;
                    case "deletelines": LinesDeleteTest(Arguments); break;
                    // Both spellings route to the same test with the same arguments.
                    case "importstockallocation": ImportStockAllocationTest(Arguments); break;
                    case "importstockallocations": ImportStockAllocationTest(Arguments); break;
                    case "completeoutstanding": CompleteOutstandingOrdersTest(); break;
                    case "despatchorders": DespatchOrdersTest(Arguments); break;

                    case "allocate": AllocateOrdersTest(Arguments); break;
                    case "traceallocate": TraceAllocateOrderTest(Arguments); break;
                    case "despatch": DespatchTest(Arguments); break;

                    case "createorder": CreateOrderTest(Arguments); break;

                    // An unknown name throws before any test work is done, so nothing needs
                    // cleaning up.
                    default: throw new DataException("Invalid function [" + function + "]");
                }
            }

            // Only Assert raises ErrorCount, so this throws when any check in the chosen test
            // failed, even though the test itself ran to the end. Exceptions thrown by a test
            // leave Start before reaching here.
            if (ErrorCount > 0)
                throw new ApplicationException(string.Format("Function call failed... {0} error(s)", ErrorCount));

            Log.Info("Function call complete...");
        }

        #endregion

        #region Private methods
        #region Helpers

        /// <summary>
        /// Running total of failed Assert calls on this instance. It is never reset, so it covers
        /// the whole Start call.
        /// </summary>
        private int ErrorCount;

        /// <summary>
        /// Assert logs whether the condition passed and counts the failures.
        /// Arguments:
        ///     condition   : The condition to be tested.
        ///     message     : Message to log with the result.
        /// </summary>
        private void Assert(bool condition, string message)
        {
            if (condition)
                Log.Info("\tPASSED : " + message);
            else
            {
                // A failure only counts and logs; it does not throw. A test therefore keeps going
                // after a failed check, and its later checks and cleanup still run.
                ErrorCount++;
                Log.Error("\tFAILED : " + message);
            }
        }

        #endregion
        #region ProgressTest

        /// <summary>
        /// Simple little test to show the progress coordinator is working.
        /// - Just loops doing nothing to check it's working.
        /// - Checks the progress reported and that cancellation stops the work.
        /// </summary>
        private void ProgressTest()
        {
            Log.Info("*** PROGRESS trivial");

            // With no AsyncProgress set, the test expects a full count to 250, the reporter left
            // null and no recorded errors.
            var trivialCoordinator = new TestProgressCoordinator(250);

            trivialCoordinator.Run();

            Assert(trivialCoordinator.iCount == 250, $"Counted to {trivialCoordinator.iCount} correctly");
            Assert(trivialCoordinator.AsyncProgress == null, "progress reporter was null");
            Assert(trivialCoordinator.Errors.Count == 0, $"errors {trivialCoordinator.Errors.Count}");

            Log.Info("*** PROGRESS in background");

            TestProgressReporter progress = new TestProgressReporter();
            // The brace block only limits scope. The one reporter collects every ProgressInfo, so
            // the first message and the final percentage can both be checked.
            TestProgressCoordinator coordinator2 = new TestProgressCoordinator(250);
            {
                coordinator2.AsyncProgress = progress;

                coordinator2.Run();

                Assert(coordinator2.iCount == 250, $"count ({coordinator2.iCount})");
                Assert(progress.Reports.Count > 0,
                    $"progress had been reported ({progress.Reports.Count})");
                // The first report is expected to carry the message that Execute passes to
                // scope.Show.
                Assert(progress.Reports[0].Message == "Background working...",
                    $"message is not what we expected ({progress.Reports[0].Message})");
                ProgressInfo progressInfo = progress.Reports[progress.Reports.Count - 1];
                // Percent is nullable. GetValueOrDefault turns a missing value into 0, so a null
                // final report fails the check instead of throwing.
                Assert(progressInfo.Percent.GetValueOrDefault() == 100,
                    $" but start to finish was ({progressInfo.Percent})");
            }

            Log.Info("*** PROGRESS less than min steps");

            TestProgressReporter progress2 = new TestProgressReporter();

            {
                // Eight steps with a 60 ms pause each, fewer steps than percentage points, so each
                // step should show as its own report.
                TestProgressCoordinator coordinator = new TestProgressCoordinator(8) { PauseMilliSec = 60, AsyncProgress = progress2 };

                coordinator.Run();

                List<string> notes = new List<string>();
                foreach (ProgressInfo info in progress2.Reports)
                {
                    notes.Add(info.Percent.HasValue ? info.Percent.Value.ToString() : "(null)");
                }

                // The logged percentages let a failure of the count or start checks below be read
                // straight from the log.
                Log.Info("\tIndividual progress : " + string.Join(", ", notes.ToArray()));

                // The test expects one report from Show plus one per Increment: 1 + 8 = 9. The
                // second report is the first increment, 1 of 8 = 12.5 percent, expected as the
                // whole number 12.
                Assert(progress2.Reports.Count == 9, $"count ({progress2.Reports.Count})");
                Assert(progress2.Reports[1].Percent.GetValueOrDefault() == 12,
                    $" but start was ({progress2.Reports[1].Percent})");
                Assert(progress2.Reports[progress2.Reports.Count - 1].Percent.GetValueOrDefault() == 100,
                    "finished at 100 percent");
            }

            Log.Info("*** PROGRESS massive number of steps");

            TestProgressReporter progress3 = new TestProgressReporter();

            {
                TestProgressCoordinator coordinator = new TestProgressCoordinator(100000) { AsyncProgress = progress3 };

                coordinator.Run();

                // With 100000 increments, the test expects reporting to be thinned to fewer than
                // 100 reports while the last one still reaches 100.
                Assert(progress3.Reports.Count < 100, $"count ({progress3.Reports.Count})");
                Assert(progress3.Reports[progress3.Reports.Count - 1].Percent.GetValueOrDefault() == 100,
                  "potentially a percentage calc issue");
            }

            Log.Info("*** PROGRESS cancellation");

            var uncancelledCoordinator = new TestProgressCoordinator(5);
            // CancellationToken.None can never be cancelled, so this run is expected to count all
            // 5 steps.
            uncancelledCoordinator.CancelToken = CancellationToken.None;
            uncancelledCoordinator.Run();
            Assert(uncancelledCoordinator.iCount == 5, "Counted to 5 without cancellation");

            using (var cancelSource = new CancellationTokenSource())
            {
                // The source is cancelled before Run. Execute's first ThrowIfCancelled is
                // therefore expected to throw OperationCanceledException before any step, which
                // leaves iCount at 0.
                cancelSource.Cancel();
                var coordinator = new TestProgressCoordinator(5);
                coordinator.CancelToken = cancelSource.Token;
                var isCancelled = false;
                try
                {
                    coordinator.Run();
                }
                catch (OperationCanceledException)
                {
                    isCancelled = true;
                }

                Assert(isCancelled, "Progress was cancelled");
                Assert(coordinator.iCount == 0, $"Counted to {coordinator.iCount} before cancelling");
            }
        }

        /// <summary>
        /// The coordinator cancels its own token source part way through. Trace: at i = 39, iCount
        /// is 39 and 39 + 1 equals cancelAfter 40, so Cancel runs inside the try. iCount then
        /// becomes 40, and the next loop's ThrowIfCancelled is expected to throw. The test also
        /// expects exactly one GenericError, with reference "39" and message "Operation cancelled
        /// by user", which can only come from that Cancel call being caught in Execute.
        /// </summary>
        private void BatchWorkTest()
        {
            Log.Info("*** PROGRESS batch work test\r\n");

            using (var cancelSource = new CancellationTokenSource())
            {
                // Passing the source in lets Execute call Cancel on it. Its Token is handed to
                // CancelToken, so the coordinator observes its own cancellation.
                var coordinator = new TestProgressCoordinator(100, cancelAfter: 40, cancelTokenSource: cancelSource);
                coordinator.CancelToken = cancelSource.Token;

                var isCancelled = false;
                try
                {
                    coordinator.Run();
                }
                catch (OperationCanceledException)
                {
                    isCancelled = true;
                }

                Assert(isCancelled, "Work was cancelled");
                Assert(coordinator.iCount == 40, $"Counted to {coordinator.iCount} correctly");
                Assert(coordinator.Errors.Count == 1, $"Had {coordinator.Errors.Count} error str(s)");
                if (coordinator.Errors.Count > 0)
                {
                    GenericError lastError = coordinator.Errors[coordinator.Errors.Count - 1];
                    Log.Info($"error reference: {lastError.Reference} errors message {lastError.Message}");
                    Assert(lastError.Reference == "39", $"attempting to increment iCount over the cancel value should have caused error reported argument ({lastError.Reference})");
                    Assert(lastError.Message == "Operation cancelled by user", $"attempting to increment iCount over the cancel value should have caused error reported is not what we expected ({lastError.Message})");
                }
            }
        }
        #endregion

        #region LinesDeleteTest

        /// <summary>
        /// The file named in arguments[1] must exist. The test expects Process to return the
        /// coordinator's own Errors list and at least one error, so a run with no errors counts as
        /// a failure.
        /// </summary>
        private void LinesDeleteTest(string[] arguments)
        {
            var orderFilePath = GetFilePathArg(arguments,
                "'deletelines' requires a file path containing a list of order numbers, one per line.");
            Log.Info($"Delete lines on orders in '{orderFilePath}'");

            var coordinator = new DeleteLinesCoordinator(orderFilePath, false);
            var results = coordinator.Process();
            LogErrors(results);

            // == on two List instances compares references, so this checks that Process returns
            // the coordinator's list rather than a copy.
            Assert(results == coordinator.Errors, "DeleteLinesCoordinator sets Errors correctly");
            Assert(results.Count > 0, $"Found {results.Count} error(s)");
        }

        #endregion

        #region ImportStockAllocationTest

        /// <summary>
        /// Serves both the singular and plural function names. arguments[1] must name an existing
        /// CSV. As with the delete test, at least one error from the coordinator is expected.
        /// </summary>
        private void ImportStockAllocationTest(string[] arguments)
        {
            var orderFilePath = GetFilePathArg(arguments,
                "'importstockallocation' requires a file path to a CSV containing the allocations to import.");
            Log.Info($"Import stock allocations detailed in '{orderFilePath}'");

            var coordinator = new ImportStockAllocationsCoordinator(orderFilePath);
            var results = coordinator.Process();
            LogErrors(results);

            Assert(results == coordinator.Errors, "ImportStockAllocationsCoordinator sets Errors correctly");
            Assert(results.Count > 0, $"Found {results.Count} error(s)");
        }

        #endregion

        #region CompleteOutstandingOrdersTest

        /// <summary>
        /// Takes no arguments because the cutoff is fixed in code. Unlike the file-driven tests,
        /// success here means an empty error list, and that list must still be the coordinator's
        /// own Errors instance.
        /// </summary>
        private void CompleteOutstandingOrdersTest()
        {
            var cutoffDate = new DateTime(1990, 1, 1);

            Log.Info($"Completing outstanding orders to cutoff {cutoffDate.ToShortDateString()}");

            var coordinator = new CompleteOutstandingOrdersCoordinator(cutoffDate);
            var results = coordinator.Process();
            LogErrors(results);

            Assert(results.Count == 0, $"No error expected...{results.Count} found");
            Assert(results == coordinator.Errors, "CompleteOutstandingOrdersCoordinator sets Errors correctly");
        }

        #endregion

        #region DespatchOrdersTest

        /// <summary>
        /// The test expects the coordinator to report one GenericError for each order it
        /// despatched, so OrderCount and the error count must match and be at least 1. Example: a
        /// file whose three orders all despatch should give OrderCount 3 and three errors.
        /// </summary>
        private void DespatchOrdersTest(string[] arguments)
        {
            var orderFilePath = GetFilePathArg(arguments,
                "'despatchorders' requires a file path to the list of orders to generate despatch notes for.");

            Log.Info($"Generating despatch notes detailed in '{orderFilePath}'");

            var coordinator = new DespatchOrdersCoordinator(orderFilePath);
            var results = coordinator.Process();
            LogErrors(results);

            Assert(coordinator.OrderCount > 0, $"{coordinator.OrderCount} orders had despatch notes generated...expected at least 1");
            Assert(results.Count == coordinator.OrderCount, $"{results.Count} errors were found...expected {coordinator.OrderCount} (one per order despatched)");
            Assert(results == coordinator.Errors, "DespatchOrdersCoordinator sets Errors correctly");
        }

        #endregion

        #region AllocateOrdersTest

        /// <summary>
        /// Needs customer, warehouse, item code and quantity at indexes 1 to 4. The first phase
        /// creates an order, allocates, despatches, and checks that goods-out across the item's
        /// traceable bins rose by exactly the quantity. The second phase runs only with
        /// "leaveallocated": it reserves all bin stock and checks that a fresh order cannot be
        /// despatched. decimal.Parse throws on a non-numeric quantity before anything is created.
        /// </summary>
        private void AllocateOrdersTest(string[] arguments)
        {
            if (arguments == null || arguments.Length < 5)
                throw new DataException("'allocate' requires a customer code, warehouse code, item code, quantity, whether to undespatch and unallocate...0/1 and leave091/noclear to set behaviour");

            var customerRef = arguments[1];
            var warehouseCode = arguments[2];
            var itemCode = arguments[3];
            var quantity = decimal.Parse(arguments[4]);
            var doUndespatch = false;
            var doLeaveAllocated = false;
            // Flags may come in any order or case and may repeat. Any other extra word is ignored.
            for (int arg = 5; arg < arguments.Length; arg++)
            {
                if (arguments[arg].ToLower() == "undespatch")
                    doUndespatch = true;
                if (arguments[arg].ToLower() == "leaveallocated")
                    doLeaveAllocated = true;
            }

            var stockSetting = StockLedgerFactory.Factory.Fetch().Setting;
            Log.Info($"Batch Job Stock [AllocateIndividualItems] = {stockSetting.AllocateIndividualItems}");
            // A wrong setting is logged and counted as a failure, but the test carries on.
            Assert(!stockSetting.AllocateIndividualItems,
                "Batch Job Stock [AllocateIndividualItems] is switching on, this causes a goods out for the due quantity that can't be unpicked");

            // Each lookup throws a DataException naming the missing code, so no order is created
            // unless all four records exist.
            var customer = CustomerFactory.Factory.Fetch(customerRef);
            if (customer == null)
                throw new DataException($"Unable to find customer '{customerRef}'");

            var warehouses = new Warehouses();
            warehouses.Query.Filters.Add(new Filter("Code", warehouseCode));
            warehouses.Find();
            var warehouse = warehouses.First;
            if (warehouse == null)
                throw new DataException($"Unable to find warehouse '{warehouseCode}'");

            var stockitems = new StockItems();
            stockitems.Query.Filters.Add(new Filter("Code", itemCode));
            stockitems.Find();
            var stockitem = stockitems.First;
            if (stockitem == null)
                throw new DataException($"Unable to find item '{itemCode}'");

            Log.Info($"Traceable type of {itemCode} is {stockitem.TraceableType}");
            // A non-traceable item is counted as a failure but not stopped; the bin checks below
            // then compare whatever bins exist.
            Assert(stockitem.TraceableType != TraceableTypeEnum.None, "Item is not traceable, this test needs a traceable stock item");

            var warehouseitems = new WarehouseItems();
            warehouseitems.Query.Filters.Add(new Filter("Warehouse", warehouse.Warehouse));
            warehouseitems.Query.Filters.Add(new Filter("Item", stockitem.Item));
            warehouseitems.Find();
            var warehouseitem = warehouseitems.First;
            if (warehouseitem == null)
                throw new DataException($"Unable to find warehouse item for '{itemCode}' in '{warehouseCode}'");

            Log.Info("Stock by bin quantities before test");
            // The snapshot maps each traceable bin's key to its goods-out quantity before any
            // order exists. The movement check after despatch compares against it.
            var beforeQuantities = LogBinQuantities(warehouseitem, true);

            // CreateOrder gives the order a permanent number and one standard item line. That line
            // is the one AllocateTestOrder returns.
            var order = CreateOrder(customer, stockitem, warehouseitem, quantity);
            Log.Info($"Created Sales Order {order.DocumentNo}:{order.SOPOrderReturn} for {quantity} of {itemCode} from {warehouseCode}");

            // isPicked tells cleanup whether despatch notes must be undone before cancelling. It
            // stays false if anything throws before the despatch.
            var isPicked = false;
            try
            {
                // Allocate stock to the order
                var stockLine = AllocateTestOrder(order, itemCode, quantity);
                Assert(stockLine.AllocatedQuantity == quantity, $"{quantity} should have been allocated (got {stockLine.AllocatedQuantity})");

                order.Read();
                // The print status is read before and after DespatchOrder because the test expects
                // despatch to move the order from Unprinted to Printed.
                Assert(order.DocumentPrintStatus == DocumentPrintStatusEnum.Unprinted, "Document has already been printed!");
                var errors = DespatchOrder(order.DocumentNo);
                LogErrors(errors);

                Assert(errors.Count == 0, $"Queued to print failed with {errors.Count} errors");
                order.Read();
                Assert(order.DocumentPrintStatus == DocumentPrintStatusEnum.Printed, $"Document print status to indicate we are in line to print ({order.DocumentPrintStatus})");
                stockLine.Read();
                // Set before the equality check, so even a partial despatch is undone in cleanup.
                isPicked = (stockLine.DespatchReceiptQuantity > decimal.Zero);
                Assert(stockLine.DespatchReceiptQuantity == quantity, $"Goods Out value should match {quantity} (got {stockLine.DespatchReceiptQuantity})");

                // Despatch notes are found by the order's SOPOrderReturn key. Exactly one is
                // expected from a single despatch.
                var despatches = GetDespatchesForOrder(order);
                Assert(despatches.Count == 1, $"Expected to create one Despatch Note ({despatches.Count} found)");
                foreach (SOPDespatchReceipt despatch in despatches)
                    Log.Info($"Despatch created, document number {despatch.DocumentNo}");

                Log.Info("Stock by bin quantities after despatch");
                var afterQuantities = LogBinQuantities(warehouseitem, true);

                // Sums the change in goods-out per bin. Example: quantity 3, bin A goes from 2 to
                // 4, and a bin absent from the before snapshot now shows 1 (counted as 0 before):
                // 2 + 1 = 3, a pass. Bins present only in the before snapshot are not counted.
                var quantityMoved = 0.0m;
                foreach (var afterQuantityRow in afterQuantities)
                {
                    var beforeQuantity = beforeQuantities.ContainsKey(afterQuantityRow.Key)
                                            ? beforeQuantities[afterQuantityRow.Key]
                                            : decimal.Zero;
                    if (afterQuantityRow.Value != beforeQuantity)
                    {
                        Log.Info($"{afterQuantityRow.Key}: was {beforeQuantity} before and is {afterQuantityRow.Value} now");
                        quantityMoved += (afterQuantityRow.Value - beforeQuantity);
                    }
                }
                Assert(quantityMoved == quantity, $"{quantityMoved} difference seen in stock bins, expected {quantity}");
            }
            finally
            {
                // Runs even when an SDK call throws mid-test. With "undespatch" the order is only
                // logged and left. Otherwise DeleteOrder undespatches if picked, unallocates and
                // cancels it.
                if (doUndespatch)
                    Log.Info($"Undespatching order {order.DocumentNo}");
                else
                    DeleteOrder(order, isPicked);
            }

            // Without "leaveallocated" the test ends after the first phase.
            if (!doLeaveAllocated)
                return;

            Log.Info("Checking the despatch of a fresh order is blocked");

            // Each bin's reservation is raised to its whole on-hand amount, goods-in minus
            // goods-out, so no stock stays free for a new despatch. Example: 10 received and 4
            // despatched reserves 6. The old value is kept under the bin key for restoring.
            var originalQuantities = new Dictionary<string, decimal>();
            foreach (TraceableBinItem traceableBin in GetTraceableBinItemByWarehouseItem(warehouseitem))
            {
                originalQuantities[traceableBin.TraceableBinItem.ToString()] = traceableBin.QuantityReserved;
                traceableBin.QuantityReserved = traceableBin.GoodsInQuantity - traceableBin.GoodsOutQuantity;
                traceableBin.Update();
            }

            // Reset to null so finally can tell whether a second order was created before deciding
            // to delete it.
            order = null;
            var pickedAgain = false;
            try
            {
                order = CreateOrder(customer, stockitem, warehouseitem, quantity);
                Log.Info($"Created Sales Order {order.DocumentNo}:{order.SOPOrderReturn}");

                // Allocate stock to the order
                var stockLine = AllocateTestOrder(order, itemCode, quantity);
                Assert(stockLine.AllocatedQuantity == quantity,
                    $"{quantity} should have been allocated (got {stockLine.AllocatedQuantity})");

                List<GenericError> errors = null;
                var badError = false;
                // The test expects a blocked despatch to come back as an error, not an exception.
                // A throw is logged and counted, and errors stays null, so the two checks below
                // are skipped.
                try
                {
                    errors = DespatchOrder(order.DocumentNo);
                }
                catch (Exception ex)
                {
                    badError = true;
                    Log.Error($"Error calling despatch:{ex.Message}");
                }
                Assert(!badError, "Despatch should not throw");
                if (null != errors)
                {
                    LogErrors(errors);
                    // Exactly one error is expected, and its reference must be this order's
                    // number. The count check is repeated in the second condition so errors[0] is
                    // only read when it exists.
                    Assert(errors.Count == 1, $"Queued to print test had {errors.Count} errors and we expected 1");
                    Assert(errors.Count == 1 && errors[0].Reference == order.DocumentNo, "The error in the order despatch preventing allocation is not for the correct order");
                }
                stockLine.Read();
                pickedAgain = (stockLine.DespatchReceiptQuantity > decimal.Zero);

                // No goods-out should have been posted, because every bin's stock is reserved.
                Assert(!pickedAgain, $"Goods Out/In value should make nothing has been allocated ({stockLine.DespatchReceiptQuantity})");
            }
            finally
            {
                // Bins are re-read and matched by key. Only bins recorded before are restored, so
                // a bin that appeared during the test keeps its value. The restore happens before
                // the order is deleted.
                foreach (TraceableBinItem traceableBin in GetTraceableBinItemByWarehouseItem(warehouseitem))
                {
                    var key = traceableBin.TraceableBinItem.ToString();
                    if (originalQuantities.ContainsKey(key))
                    {
                        traceableBin.QuantityReserved = originalQuantities[key];
                        traceableBin.Update();
                    }
                }

                Log.Info("Reserved bin quantities restored");

                if (null != order)
                {
                    if (doUndespatch)
                        Log.Info($"Undespatching order {order.DocumentNo}");
                    else
                        DeleteOrder(order, pickedAgain);
                }
            }
        }

        #endregion

        /// <summary>
        /// Diagnostic run with two modes. With "ordernumber" and a number, it logs an existing
        /// order and its item lines and can apply the document number to allocation lines
        /// ("genid"). It then lists what a despatch adjustment picks up for that order, without
        /// confirming anything. Otherwise it needs customer, warehouse, item and quantity. It
        /// creates and allocates a new order, then walks each despatch item through quantity,
        /// auto-select and confirm, logging after each step.
        /// </summary>
        private void TraceAllocateOrderTest(string[] arguments)
        {
            if (arguments == null || arguments.Length < 3)
                throw new DataException("'traceallocate' requires 'ordernumber' and an order number, or a customer code, warehouse code, item code, quantity");

            if (arguments[1].ToLower() == "ordernumber")
            {
                // Looked up by the OrderNumber filter. A missing order throws before anything is
                // logged.
                SOPOrders orders = new SOPOrders();
                orders.Query.Filters.Add(new Filter("OrderNumber", arguments[2]));
                orders.Find();
                SOPOrder existingOrder = orders.First;
                if (existingOrder == null)
                    throw new DataException("Unable to find order '" + arguments[2] + "'");
                TraceAllocateLogOrder("BEFORE", existingOrder);
                if (arguments.Length > 3 && arguments[3].ToLower() == "genid")
                {
                    SopHelper.ApplyDocumentNoToAllocationLines(existingOrder.SOPOrderReturn);
                    Log.Info("Applied document number as allocation id");
                }
                existingOrder.Lines.Find();
                // Lines holds mixed line types; only standard item lines are logged.
                foreach (object lineObject in existingOrder.Lines)
                {
                    SOPStandardItemLine itemLine = lineObject as SOPStandardItemLine;
                    if (itemLine != null)
                    {
                        TraceAllocateLogOrderLine("BEFORE", itemLine);
                    }
                }
                // The adjustment is limited to this order by giving the same number as both range
                // ends. The using block disposes it even if populating throws.
                using (SOPDespatchReceiptAdjustment despatcher = new SOPDespatchReceiptAdjustment())
                {
                    despatcher.DoDespatches = true;
                    despatcher.DoConfirmationOnly = false;
                    despatcher.OrderReturnNoFrom = existingOrder.DocumentNo;
                    despatcher.OrderReturnNoTo = existingOrder.DocumentNo;
                    TraceAllocateLogTrAdj("BEFORE", despatcher);
                    despatcher.PopulateDespatchReceipts();
                    TraceAllocateLogTrAdj("AFTER", despatcher);
                    Log.Info($"Order allocated despatch receipts found {despatcher.DespatchReceiptItems.Count}");
                    // When the first populate finds no items, the criteria are cleared and set
                    // again for the same order, and it populates once more. The loop below then
                    // traces whatever items the adjustment holds.
                    if (despatcher.DespatchReceiptItems.Count == 0)
                    {
                        despatcher.ClearCriteria();
                        despatcher.DoDespatches = true;
                        despatcher.DoConfirmationOnly = false;
                        despatcher.OrderReturnNoFrom = existingOrder.DocumentNo;
                        despatcher.OrderReturnNoTo = existingOrder.DocumentNo;
                        TraceAllocateLogTrAdj("RETRY", despatcher);
                        despatcher.PopulateDespatchReceipts();
                        Log.Info($"Order not allocated despatch receipts found {despatcher.DespatchReceiptItems.Count}");
                    }
                    foreach (SOPDespatchReceiptItem despatchItem in despatcher.DespatchReceiptItems)
                    {
                        TraceAllocateLogOrderDspRct("BEFORE", despatchItem);
                        TraceAllocateLogTraceAdjm("BEFORE", despatchItem.TraceableAdjustment);
                    }
                }
                return;
            }
            // The second mode reads customer, warehouse, item code and quantity from indexes 1 to
            // 4.
            if (arguments.Length < 5)
                throw new DataException("'allocate' requires a customer code, warehouse code, item code, quantity");
            Customer customer = CustomerFactory.Factory.Fetch(arguments[1]);
            Warehouses warehouses = new Warehouses();
            warehouses.Query.Filters.Add(new Filter("Code", arguments[2]));
            warehouses.Find();
            StockItems stockitems = new StockItems();
            stockitems.Query.Filters.Add(new Filter("Code", arguments[3]));
            stockitems.Find();
            WarehouseItems warehouseitems = new WarehouseItems();
            warehouseitems.Query.Filters.Add(new Filter("Warehouse", warehouses.First.Warehouse));
            warehouseitems.Query.Filters.Add(new Filter("Item", stockitems.First.Item));
            warehouseitems.Find();
            decimal quantity = decimal.Parse(arguments[4]);
            SOPOrder order = CreateOrder(customer, stockitems.First, warehouseitems.First, quantity);
            Log.Info($"Created Sales Order {order.DocumentNo}:{order.SOPOrderReturn}");
            // An optional fifth word "undespatch" leaves the order in place for manual work
            // instead of deleting it.
            bool doLeaveDespatched = arguments.Length > 5 && arguments[5].ToLower() == "undespatch";
            try
            {
                TraceAllocateLogOrder("BEFORE", order);
                // State is logged before allocation, after it, and after the print status change,
                // so each log line can be compared with the one before.
                SOPStandardItemLine stockLine = AllocateTestOrder(order, arguments[3], quantity);
                TraceAllocateLogOrder("ALLOCATED", order);
                TraceAllocateLogOrderLine("ALLOCATED", stockLine);
                // The print status key is changed and saved before despatch items are populated.
                // The AFTER trace re-reads the order to show the stored result.
                order.DocumentPrintStatusDbKey = 1L;
                order.Update();
                TraceAllocateLogOrder("AFTER", order);
                stockLine.Read();
                TraceAllocateLogOrderLine("AFTER", stockLine);
                using (SOPDespatchReceiptAdjustment despatcher = new SOPDespatchReceiptAdjustment())
                {
                    despatcher.DoDespatches = true;
                    despatcher.DoConfirmationOnly = false;
                    despatcher.OrderReturnNoFrom = order.DocumentNo;
                    despatcher.OrderReturnNoTo = order.DocumentNo;
                    despatcher.PopulateDespatchReceipts();
                    Log.Info($"Order allocated despatch receipts found {despatcher.DespatchReceiptItems.Count}");
                    // Each of the three steps has its own catch. A failure is logged with its
                    // exception type, and the next step still runs on the same item.
                    foreach (SOPDespatchReceiptItem despatchItem in despatcher.DespatchReceiptItems)
                    {
                        TraceAllocateLogOrderDspRct("BEFORE", despatchItem);
                        try
                        {
                            // The item is cast to its view type to read AvailableForDespatch. A
                            // failed cast lands in the catch like any other error.
                            despatchItem.Quantity = ((Sage.Accounting.SOP.Views.SOPDespatchReceiptItemView)despatchItem).AvailableForDespatch;
                            TraceAllocateLogOrderDspRct("QUANTITY SET", despatchItem);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception of " + ex.GetType().Name + ":\n\t" + ex.Message);
                        }
                        // The adjustment is taken from the item once and reused, so auto-select
                        // and confirm act on the same object that is logged.
                        TraceableAdjustment adjustment = despatchItem.TraceableAdjustment;
                        TraceAllocateLogTraceAdjm("BEFORE", adjustment);
                        try
                        {
                            adjustment.AutoSelect();
                            TraceAllocateLogTraceAdjm("AUTO-SELECTED", adjustment);
                            TraceAllocateLogOrderDspRct("AUTO-SELECTED", despatchItem);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception of " + ex.GetType().Name + ":\n\t" + ex.Message);
                        }
                        try
                        {
                            adjustment.Confirm();
                            TraceAllocateLogTraceAdjm("CONFIRMED", adjustment);
                            TraceAllocateLogOrderDspRct("CONFIRMED", despatchItem);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Exception of " + ex.GetType().Name + ":\n\t" + ex.Message);
                        }
                    }
                }
            }
            finally
            {
                if (doLeaveDespatched)
                {
                    Log.Info("Leaving order " + order.DocumentNo + " in place, undespatch order " + order.DocumentNo + " manually");
                }
                else
                {
                    // Passes false because this path never checks for despatch notes. DeleteOrder
                    // therefore skips undespatching and goes straight to unallocation and cancel.
                    DeleteOrder(order, false);
                }
            }
        }

        /// <summary>
        /// Looks up the order by number and hands it to DeleteOrder, asking for undespatch first
        /// when the order has any despatch note. An unknown number throws DataException.
        /// </summary>
        private void DespatchTest(string[] arguments)
        {
            if (arguments == null || arguments.Length < 2)
                throw new DataException("'despatch' requires an ordernumber");
            SOPOrders orders = new SOPOrders();
            orders.Query.Filters.Add(new Filter("OrderNumber", arguments[1]));
            orders.Find();
            SOPOrder order = orders.First;
            if (order != null)
            {
                DeleteOrder(order, GetDespatchesForOrder(order).Count > 0);
                return;
            }
            throw new DataException("Unable to find order '" + arguments[1] + "'");
        }
        #region Orders

        /// <summary>
        /// Just a little wrapper around creating an sales order with a line.
        /// </summary>
        private static SOPOrder CreateOrder(Customer customer, StockItem stockitem, WarehouseItem warehouseitem, decimal quantity)
        {
            var sopledger = SOPLedgerFactory.Factory.Fetch();
            var order = new SOPOrder();
            order.Customer = customer;
            // The order is first saved under its temporary number. The permanent number is only
            // requested after the order and its line are posted, so a failure before then takes no
            // ledger order number.
            order.DocumentNo = order.TempDocumentNo;
            order.Update();

            // add lines to the order
            var stockLine = new SOPStandardItemLine();
            // The insufficient-holding exception is registered as an allowable warning for this
            // line only while it is posted. finally removes the registration whether or not Post
            // succeeds, so it does not carry over to other objects.
            Application.AllowableWarnings.Add(stockLine, typeof(StockItemHoldingInsufficientException));
            try
            {
                stockLine.SOPOrderReturn = order;
                stockLine.Item = stockitem;
                stockLine.WarehouseItem = warehouseitem;
                stockLine.LineQuantity = quantity;
                stockLine.PrintSequenceNumber = 1;
                stockLine.Post();
            }
            finally
            {
                Application.AllowableWarnings.Delete(stockLine, typeof(StockItemHoldingInsufficientException));
            }

            // Lines are re-found so CalculateValues sees the newly posted line before the order
            // itself is posted.
            order.Lines.Find();
            order.CalculateValues();
            order.Post();

            // assign permanent number to order
            order.DocumentNo = sopledger.GetNextOrderNumber();
            order.Update();

            return order;
        }

        /// <summary>
        /// Lists up to 10 items in the warehouse whose computed available quantity covers dueQty.
        /// The query keeps at most 250 rows with goods-in stock of at least dueQty. Each row is
        /// then rechecked with GetItemAvailableQuantity, because allocations and reservations can
        /// make availability lower than goods-in. Example: dueQty 6, an item with 8 in and 3
        /// reserved has 5 available and is skipped.
        /// </summary>
        private static void TraceAllocateLogItemStock(Warehouse warehouse, string warehouseCode, decimal dueQty)
        {
            WarehouseItems matches = new WarehouseItems();
            matches.Query.Filters.Add(new Filter("Warehouse", warehouse.Warehouse));
            matches.Query.Filters.Add(new Filter("QuantityInStockGoodsIn", Sage.Common.Data.FilterOperator.GreaterThanOrEqual, dueQty));
            matches.Query.Sorts.Add(new Sort("QuantityInStockGoodsIn", false));
            matches.Query.Max = 250;
            matches.Find();
            Log.Info($"Stock items in {warehouseCode} covering {dueQty} is {matches.Count}");
            var shown = 0;
            foreach (WarehouseItem item in matches)
            {
                var quantity = GetItemAvailableQuantity(item);
                if (quantity >= dueQty)
                {
                    Log.Info($"\t{item.Item.Code}: {GetStringField(item, "QuantityInStockGoodsIn")} in stock, {quantity} available");
                    shown++;
                    if (shown >= 10)
                        break;
                }
            }
            // When nothing qualifies, an error line is logged, but nothing is thrown or counted.
            if (0 == shown)
                Log.Error($"UNABLE TO FIND ITEMS IN {warehouseCode} covering {dueQty}");
        }

        /// <summary>
        /// Available is goods-in stock minus goods-out stock, allocated goods-in, allocated
        /// goods-out and reserved. Example: 100, 20, 5, 10 and 15 give 50. Each missing or
        /// unparsable field counts as 0 in this sum.
        /// </summary>
        private static decimal GetItemAvailableQuantity(WarehouseItem warehouseitem)
        {
            return GetDecimalField(warehouseitem, "QuantityInStockGoodsIn") -
                   GetDecimalField(warehouseitem, "QuantityInStockGoodsOut") -
                   GetDecimalField(warehouseitem, "QuantityAllocatedGoodsIn") -
                   GetDecimalField(warehouseitem, "QuantityAllocatedGoodsOut") -
                   GetDecimalField(warehouseitem, "QuantityReserved");
        }
        /// <summary>
        /// Returns 0 for a missing field, a null value or text that decimal.TryParse rejects, so
        /// callers can do arithmetic without checks. The value goes through ToString, so parsing
        /// follows the current culture.
        /// </summary>
        private static decimal GetDecimalField(PersistentObject objectInstance, string fieldName)
        {
            Field field = objectInstance.Fields[fieldName];
            if (field == null)
                return 0;
            return field.Value == null || !decimal.TryParse(field.Value.ToString(), out decimal result) ? 0 : result;
        }

        /// <summary>
        /// Logs up to ten transaction history rows for the item, sorted on TransactionDate, with
        /// date, batch, warehouse, quantity and type read by field name.
        /// </summary>
        private static void TraceAllocateLogItemBatches(StockItem stockitem)
        {
            TransactionHistories currentHistory = new TransactionHistories();
            currentHistory.Query.Filters.Add(new Filter("Item", stockitem.Item));
            currentHistory.Query.Sorts.Add(new Sort("TransactionDate", false));
            currentHistory.Query.Max = 10;
            currentHistory.Find();
            Log.Info($"Last {currentHistory.Count} transactions for {stockitem.Code}:");
            foreach (TransactionHistory history in currentHistory)
            {
                Log.Info("\t" + GetStringField(history, "TransactionDate") + "...h" + GetStringField(history, "Batch") + "@" + GetStringField(history, "Warehouse") + " for " + GetStringField(history, "ActualQuantity") + " type " + GetStringField(history, "TransactionType"));
            }
        }

        /// <summary>
        /// Logs the line's quantities in one line. The columns read by name show "(no field)" or
        /// "(null)" when absent.
        /// </summary>
        private static void TraceAllocateLogOrderLine(string tag, SOPStandardItemLine orderLine)
        {
            Log.Info($"{tag} s.order line {orderLine.ItemCode}: quantity {orderLine.LineQuantity} allocated {orderLine.AllocatedQuantity} despatched {orderLine.DespatchReceiptQuantity} available {GetStringField(orderLine, "Available")} onhand {GetStringField(orderLine, "OnHandQuantity")} reserved {GetStringField(orderLine, "Reserved")} back {GetStringField(orderLine, "BackOrderedQuantity")} free {GetStringField(orderLine, "FreeStockQuantity")} onorder {GetStringField(orderLine, "OnOrderQuantity")}");
        }

        private static void TraceAllocateLogTrAdj(string tag, SOPDespatchReceiptAdjustment despatcher)
        {
            try
            {
                if (null != despatcher.SingleWarehouse)
                {
                    var warehouseCode = despatcher.SingleWarehouse.Name;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (null != despatcher.SingleCustomer)
                {
                    var customerRef = despatcher.SingleCustomer.Reference;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Re-reads the order before logging, so each tagged line shows a fresh read of the order.
        /// </summary>
        private static void TraceAllocateLogOrder(string tag, SOPOrder order)
        {
            order.Read();
            Log.Info($"{tag}...s.order No {order.DocumentNo} #{order.DocumentStatus} '{GetStringField(order, "OrderAllocationPacks")}'/'{GetStringField(order, "TotalInvoice")}'/'{GetStringField(order, "CreditHoldStatus")}'/'{GetStringField(order, "DocumentTag")}'/{order.DocumentPrintStatus}/'{GetStringField(order, "TempDocumentNo")}'");
        }

        /// <summary>
        /// Reading by field name lets the trace show columns without typed properties. The two
        /// marker strings keep a missing field and a null value apart in the log.
        /// </summary>
        private static string GetStringField(PersistentObject objectInstance, string fieldName)
        {
            Field field = objectInstance.Fields[fieldName];
            if (field == null)
                return "(no field)";
            if (field.Value != null)
                return field.Value.ToString();
            return "(null)";
        }

        private static void TraceAllocateLogOrderDspRct(string tag, SOPDespatchReceiptItem despatchLine)
        {
        }

        /// <summary>
        /// Logs a summary of the adjustment, then one line per adjustment item. The #, $ and ~
        /// prefixes only separate values.
        /// </summary>
        private static void TraceAllocateLogTraceAdjm(string tag, TraceableAdjustment adjustment)
        {
            Log.Info($"{tag} #{adjustment.ActivityQuantity} to {adjustment.TraceableItemsTotalQuantity} #{adjustment.TraceableAllocationsMade} #{adjustment.STKFulfilmentSequenceType} {adjustment.SaleFromSingleBatch} #{adjustment.BinItemDbKey} ${adjustment.AllocationBalanceDbKey}");
            foreach (TraceableAdjustmentItem item in adjustment.AdjustmentItems)
            {
                Log.Info($"\t#{item.IdentificationNo} ${item.Selectable} ~{item.IsSelected} ~{item.IsAvailable} ~{item.IsAvailableForAutoSelect} ~{item.IsAllocated} {item.AvailableQuantity} {item.Quantity} {item.OriginalQuantity} #{item.BinItemDbKey}");
            }
        }
        #endregion
        #region OrdersAllocateTest

        /// <summary>
        /// Builds a one-line order for the allocation-id tests. The number is either taken from
        /// TemporaryDocumentNumberManager and copied into TempDocumentNo, or the order's own
        /// TempDocumentNo is used. After the first save, a number that is "PENDING" or starts
        /// "PENDING-" is replaced by the next ledger order number; any other number stays. Unlike
        /// CreateOrder, the line is posted with ToAllocateQuantity equal to its quantity, inside a
        /// committed transaction.
        /// </summary>
        private static SOPOrder CreateTestOrder(Customer customer, StockItem stockitem, WarehouseItem warehouseitem, decimal quantity, bool useTemporaryNumber)
        {
            var sopledger = SOPLedgerFactory.Factory.Fetch();
            var order = new SOPOrder();
            order.Customer = customer;
            // Logs both numbers before either is set, so the log shows what a new SOPOrder starts
            // with.
            Log.Info("New order " + order.DocumentNo + " : " + order.TempDocumentNo);

            if (useTemporaryNumber)
            {
                order.DocumentNo = TemporaryDocumentNumberManager.GetNextTemporaryDocumentNumber();
                order.TempDocumentNo = order.DocumentNo;
            }
            else
                order.DocumentNo = order.TempDocumentNo;    // held in the 'temporary' document no.

            order.Update();

            Log.Info("Initial Doc No:" + order.DocumentNo + " : " + order.TempDocumentNo);

            // check number
            if (order.DocumentNo == PendingDocumentNo || order.DocumentNo.StartsWith(PendingDocumentNoPrefix))
            {
                // Post rather than Update saves the order under its new number.
                order.DocumentNo = sopledger.GetNextOrderNumber();
                order.Post();
            }

            Log.Info("Final Doc No:" + order.DocumentNo + " : " + order.TempDocumentNo);

            // add lines to the order
            var stockLine = new SOPStandardItemLine();
            Application.AllowableWarnings.Add(stockLine, typeof(StockItemHoldingInsufficientException));
            // Three more exception types are registered beside the holding one. finally removes
            // each again.
            Application.AllowableWarnings.Add(stockLine, typeof(Ex20319Exception));
            Application.AllowableWarnings.Add(stockLine, typeof(Ex20701Exception));
            Application.AllowableWarnings.Add(stockLine, typeof(Ex20320Exception));
            try
            {
                stockLine.SOPOrderReturn = order;
                stockLine.Item = stockitem;
                stockLine.WarehouseItem = warehouseitem;
                stockLine.ItemCode = stockitem.Code;
                stockLine.LineQuantity = quantity;
                stockLine.PrintSequenceNumber = 1;
                stockLine.CalculateValues();
                // If Post throws, the using block disposes the transaction without Commit being
                // reached.
                using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
                {
                    stockLine.ToAllocateQuantity = quantity;
                    stockLine.Post();
                    transaction.Commit();
                }
            }
            finally
            {
                Application.AllowableWarnings.Delete(stockLine, typeof(StockItemHoldingInsufficientException));
                Application.AllowableWarnings.Delete(stockLine, typeof(Ex20319Exception));
                Application.AllowableWarnings.Delete(stockLine, typeof(Ex20701Exception));
                Application.AllowableWarnings.Delete(stockLine, typeof(Ex20320Exception));
            }

            // Lines are re-found and values recalculated so the order total includes the posted
            // line.
            order.Lines.Find();
            order.CalculateValues();
            order.Post();

            return order;
        }

        #endregion
        #region CreateOrderTest

        /// <summary>
        /// Needs customer, warehouse and item codes; the quantity defaults to 1. Item code "find"
        /// only lists candidate items covering twice the quantity and stops. Otherwise the item
        /// needs at least twice the quantity available, because the two scenarios each create and
        /// allocate an order for the full quantity. Example: quantity 3 needs 6 available; with 5
        /// it throws before any order is created.
        /// </summary>
        private void CreateOrderTest(string[] arguments)
        {
            if (arguments == null || arguments.Length < 4)
                throw new DataException("createorder requires a customer code, warehouse code, item code and optionally a quantity");
            var customerRef = arguments[1];
            var warehouseCode = arguments[2];
            var itemCode = arguments[3];
            var quantity = arguments.Length > 4 ? decimal.Parse(arguments[4]) : decimal.One;

            var customer = CustomerFactory.Factory.Fetch(customerRef);
            if (customer == null)
                throw new DataException($"Unable to find customer '{customerRef}'");

            var warehouses = new Warehouses();
            warehouses.Query.Filters.Add(new Filter("Code", warehouseCode));
            warehouses.Find();
            var warehouse = warehouses.First;
            if (warehouse == null)
                throw new DataException($"Unable to find warehouse '{warehouseCode}'");

            if (itemCode.ToLower() == "find")
            {
                TraceAllocateLogItemStock(warehouse, warehouseCode, quantity * 2);
                return;
            }

            var stockitems = new StockItems();
            stockitems.Query.Filters.Add(new Filter("Code", itemCode));
            stockitems.Find();
            var stockitem = stockitems.First;
            if (stockitem == null)
                throw new DataException($"Unable to find item '{itemCode}'");

            var warehouseitems = new WarehouseItems();
            warehouseitems.Query.Filters.Add(new Filter("Warehouse", warehouse.Warehouse));
            warehouseitems.Query.Filters.Add(new Filter("Item", stockitem.Item));
            warehouseitems.Find();
            var warehouseItem = warehouseitems.First;
            if (warehouseItem == null)
                throw new DataException($"Unable to find warehouse item for '{itemCode}' in '{warehouseCode}'");

            var available = GetItemAvailableQuantity(warehouseItem);
            // Logs each term of the availability sum with its result, so a shortfall can be traced
            // to the term that caused it.
            Log.Info($"{itemCode} in {warehouseCode}: {GetStringField(warehouseItem, "QuantityInStockGoodsIn")}-{GetStringField(warehouseItem, "QuantityInStockGoodsOut")}-{GetStringField(warehouseItem, "QuantityAllocatedGoodsIn")}-{GetStringField(warehouseItem, "QuantityAllocatedGoodsOut")}-{GetStringField(warehouseItem, "QuantityReserved")}={available}, {quantity * 2} required");

            if (available < quantity * 2)
                throw new DataException($"Item {itemCode} has {available} available in {warehouseCode}, {quantity * 2} required");

            // The order-number scenario runs first. Each scenario deletes its own order in finally
            // before the next one begins.
            RunAllocationIdTest("order number", false, customer, stockitem, warehouseItem, quantity);
            RunAllocationIdTest("temporary number", true, customer, stockitem, warehouseItem, quantity);
        }

        /// <summary>
        /// Creates an order, logs allocation ids before and after
        /// SopHelper.ApplyDocumentNoToAllocationLines, and checks the id from the first allocation
        /// balance. With a permanent number the id must equal DocumentNo; with a temporary number
        /// it only has to differ from TempDocumentNo. The return inside try still runs finally, so
        /// the order is deleted in both scenarios.
        /// </summary>
        private void RunAllocationIdTest(string scenario, bool useTemporaryNumber, Customer customer, StockItem stockitem, WarehouseItem warehouseitem, decimal quantity)
        {
            Log.Info($"*** ALLOCATION ID with {scenario}");

            var order = CreateTestOrder(customer, stockitem, warehouseitem, quantity, useTemporaryNumber);
            Log.Info($"Created Sales Order {order.DocumentNo}:{order.SOPOrderReturn} temporary number {order.TempDocumentNo}");

            try
            {
                // The before value is only logged for comparison; the checks use the after value.
                var allocationIdBefore = LogAllocationIds("BEFORE", order);
                SopHelper.ApplyDocumentNoToAllocationLines(order.SOPOrderReturn);
                var allocationIdAfter = LogAllocationIds("AFTER", order);
                TraceAllocateLogItemBatches(stockitem);

                Log.Info($"Allocation id '{allocationIdBefore}' became '{allocationIdAfter}' for order {order.DocumentNo}");

                if (useTemporaryNumber)
                {
                    Assert(allocationIdAfter != order.TempDocumentNo, $"Allocation id '{allocationIdAfter}' should not be the temporary document number");
                    return;
                }

                Assert(allocationIdAfter == order.DocumentNo, $"Allocation id should be '{order.DocumentNo}' (got '{allocationIdAfter}')");
            }
            finally
            {
                DeleteOrder(order, false);
            }
        }

        /// <summary>
        /// For every standard item line, finds its allocation lines and their allocation balances
        /// and logs both. Returns the AllocationID of the first balance met, or null when the order
        /// has none; later balances are logged but don't change it. A missing field comes back as
        /// "(no field)" and still counts as found.
        /// </summary>
        private static string LogAllocationIds(string tag, SOPOrder order)
        {
            string allocationId = null;

            order.Lines.Find();
            foreach (object lineObject in order.Lines)
            {
                var stockLine = lineObject as SOPStandardItemLine;
                if (stockLine == null)
                    continue;

                var allocationLines = new SOPAllocationLines();
                allocationLines.Query.Filters.Add(new Filter("SOPOrderReturnLine", stockLine.SOPOrderReturnLine));
                allocationLines.Find();
                foreach (SOPAllocationLine allocationLine in allocationLines)
                {
                    Log.Info($"{tag} allocation line {stockLine.ItemCode}: id '{GetStringField(allocationLine, "AllocationID")}' allocation #{allocationLine.Allocation} quantity {allocationLine.AllocatedQuantity}");

                    var balances = new AllocationBalances();
                    // Balances are matched on the allocation line's Allocation value against the
                    // AllocationBalance key. A line with none gets a note instead.
                    balances.Query.Filters.Add(new Filter("AllocationBalance", allocationLine.Allocation));
                    balances.Find();
                    if (balances.First == null)
                        Log.Info("\t" + tag + " no allocation balance found");

                    foreach (AllocationBalance balance in balances)
                    {
                        Log.Info("\t" + tag + " balance id '" + GetStringField(balance, "AllocationID") + "' date " + GetStringField(balance, "AllocationDate") + " allocated " + GetStringField(balance, "QuantityAllocated") + " despatched " + GetStringField(balance, "QuantityDespatched") + " warehouse item #" + GetStringField(balance, "WarehouseItem"));
                        if (allocationId == null)
                            allocationId = GetStringField(balance, "AllocationID");
                    }
                }
            }

            return allocationId;
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Asks SopHelper.AllocateOrder for the quantity of the item code and applies the document
        /// number to the allocation lines. It then re-finds the lines and re-reads the first one,
        /// so AllocatedQuantity reflects the stored result. For orders built here, the first line
        /// is the only line.
        /// </summary>
        private static SOPStandardItemLine AllocateTestOrder(SOPOrder order, string itemCode, decimal quantity)
        {
            var linesToAllocate = new List<OrderLineToAllocate>();
            linesToAllocate.Add(new OrderLineToAllocate(1, itemCode, quantity));

            SopHelper.AllocateOrder(order, linesToAllocate, false);
            SopHelper.ApplyDocumentNoToAllocationLines(order.SOPOrderReturn);
            order.Lines.Find();

            var stockLine = order.Lines.First as SOPStandardItemLine;
            stockLine.Read();
            return stockLine;
        }

        private static List<GenericError> DespatchOrder(string orderNumber)
        {
            // DespatchOrdersCoordinator reads order numbers from a file, so a one-line file named
            // after the order is written to the temp folder. An existing file with that name is
            // overwritten.
            var despatchOrdersFile = Path.Combine(Path.GetTempPath(), $"DspOrd{orderNumber}.txt");

            File.WriteAllLines(despatchOrdersFile, new[] { orderNumber });

            var despatch = new DespatchOrdersCoordinator(despatchOrdersFile);
            // Printing is off, so despatch notes are generated without being printed. The
            // coordinator's error list is returned as it stands.
            despatch.PrintDespatchNotes = false;
            return despatch.Process();
        }

        private static SOPDespatchReceipts GetDespatchesForOrder(SOPOrder order)
        {
            var despatches = new SOPDespatchReceipts();
            despatches.Query.Filters.Add(new Filter("SOPOrderReturn", order.SOPOrderReturn));
            despatches.Find();
            return despatches;
        }

        /// <summary>
        /// Returns all traceable bin rows for the warehouse item. Both the snapshot and the
        /// reservation steps read through it.
        /// </summary>
        private static TraceableBinItems GetTraceableBinItemByWarehouseItem(WarehouseItem warehouseItem)
        {
            var reservedBins = new TraceableBinItems();
            reservedBins.Query.Filters.Add(new Filter("WarehouseItem", warehouseItem.WarehouseItem));
            reservedBins.Find();
            return reservedBins;
        }

        /// <summary>
        /// Returns the goods out quantity of each traceable bin of the item and,
        /// when asked, logs the bins that still hold stock.
        /// </summary>
        private static Dictionary<string, decimal> LogBinQuantities(WarehouseItem warehouseitem, bool doLog)
        {
            var quantityFound = new Dictionary<string, decimal>();
            foreach (TraceableBinItem traceableBin in GetTraceableBinItemByWarehouseItem(warehouseitem))
            {
                // Every bin is recorded, even those skipped for logging. Only bins with stock left
                // (goods-in minus goods-out not zero) are logged. The key is the bin item key's
                // text, which is how before and after snapshots are matched.
                quantityFound[traceableBin.TraceableBinItem.ToString()] = traceableBin.GoodsOutQuantity;
                if (!doLog)
                    continue;
                if ((traceableBin.GoodsInQuantity - traceableBin.GoodsOutQuantity) == decimal.Zero)
                    continue;
                Log.Info($"{traceableBin.TraceableBinItem}: {traceableBin.TraceableItem.IdentificationNo} from {traceableBin.BinItem.BinName}: received {traceableBin.GoodsInQuantity}, despatched {traceableBin.GoodsOutQuantity}, allocated {traceableBin.AllocatedQuantity}, reserved {traceableBin.QuantityReserved}");
            }

            return quantityFound;
        }

        /// <summary>
        /// Cleans up in three stages, each in its own try. First, when isDespatched, it
        /// undespatches every despatch note. Then UnAllocateOrder clears allocation selections.
        /// Finally it re-reads and cancels the order. A failure in either of the first two stages
        /// is logged and ends cleanup, so the order is not cancelled while still despatched or
        /// allocated. A cancel failure is only logged. No stage rethrows or touches ErrorCount.
        /// </summary>
        private void DeleteOrder(SOPOrder order, bool isDespatched)
        {
            Log.Info($"Cleaning up order {order.DocumentNo}");

            if (isDespatched)
            {
                try
                {
                    // Despatch notes are queried fresh rather than passed in, so every note on the
                    // order is undone, not just one.
                    foreach (SOPDespatchReceipt despatch in GetDespatchesForOrder(order))
                    {
                        SopHelper.Undespatch(despatch, true);
                        Log.Info($"{despatch.DocumentNo} undespatched");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to undespatch : {ex.Message}");
                    return;
                }
            }
            try
            {
                // undo any allocation line selections
                UnAllocateOrder(order);
                Log.Info("Unselected any allocations");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to unselect allocations : {ex.Message}");
                return;
            }
            try
            {
                // deallocate the order and delete
                order.Read();
                order.Cancel();
                Log.Info("Order deallocated");
            }
            catch (Exception ex)
            {
                Log.Error($"Failed to delete order : {ex.Message}");
            }
        }

        /// <summary>
        /// Narrows the allocation adjustment to this one order number and loads its manual orders
        /// and allocations. It then posts zero for every adjustment line with a non-zero quantity;
        /// lines already at zero are not posted.
        /// </summary>
        private static void UnAllocateOrder(SOPOrder order)
        {
            var allocationAdjustment = new SOPAllocationAdjustment();
            try
            {
                allocationAdjustment.OrderNumberFrom = order.DocumentNo;
                allocationAdjustment.OrderNumberTo = order.DocumentNo;

                allocationAdjustment.PopulateManualOrders();
                allocationAdjustment.PopulateManualAllocations();

                foreach (AllocationManualLine manualLine in allocationAdjustment.ManualLines)
                {
                    foreach (SOPAllocationAdjustmentLine adjustmentLine in manualLine.AllocationAdjustmentLines)
                    {
                        if (adjustmentLine.Quantity != decimal.Zero)
                        {
                            adjustmentLine.Quantity = decimal.Zero;
                            adjustmentLine.Post();
                        }
                    }
                }
            }
            finally
            {
                // Runs even when a Post fails: any locks held through the adjustment's locking
                // coordinator are cleared, then the adjustment is disposed.
                if (allocationAdjustment.LockingCoordinator != null)
                    allocationAdjustment.LockingCoordinator.Clear();
                allocationAdjustment.Dispose();
            }
        }

        #endregion

        #endregion
        #region Helper/Wrapper Methods

        /// <summary>
        /// args[1] must be present and name an existing file. A missing argument throws with the
        /// caller's message; a missing file throws with a fixed message naming the path.
        /// </summary>
        private static string GetFilePathArg(string[] args, string errorMessage)
        {
            if (null == args || args.Length < 2)
                throw new DataException($"{errorMessage}");
            if (!File.Exists(args[1]))
                throw new DataException($"Cannot find import file '{args[1]}' for allocations.");
            return args[1];
        }

        /// <summary>
        /// Logs at most the first five errors, then one line giving the rest. Example: 8 errors log
        /// five lines, then "+3 not displayed". An empty list logs nothing; a null list throws.
        /// </summary>
        private static void LogErrors(List<GenericError> errors)
        {
            var logged = 0;
            foreach (var error in errors)
            {
                if (logged >= 5)
                    break;

                Log.Info($"\terror through coordinator: {error.Reference} - {error.Message}");
                logged++;
            }

            // show remaining count
            if (errors.Count > logged)
                Log.Info($"\t+{errors.Count - logged} not displayed");
        }

        #endregion

        #region Helper Classes

        /// <summary>
        /// A ProgressCoordinator whose work is counting to a step total through a progress scope,
        /// so tests can check counting, reporting and cancellation. A cancelAfter of -1 with no
        /// source turns off self-cancelling.
        /// </summary>
        private class TestProgressCoordinator : ProgressCoordinator
        {
            private readonly int _totalSteps;
            private readonly int _cancelAfter;
            private readonly CancellationTokenSource _cancelTokenSource;
            private int _count;
            private int _pauseMilliSec;

            public TestProgressCoordinator(int totalSteps)
                : this(totalSteps, cancelAfter: -1, cancelTokenSource: null)
            {
            }

            public TestProgressCoordinator(int totalSteps, int cancelAfter, CancellationTokenSource cancelTokenSource)
            {
                _totalSteps = totalSteps;
                _cancelAfter = cancelAfter;
                _cancelTokenSource = cancelTokenSource;
            }

            /// <summary>
            /// Tests can read it, but only this class sets it. It counts completed steps, so after
            /// a cancellation it shows how far the loop got.
            /// </summary>
            public int iCount
            {
                get
                {
                    return _count;
                }
                private set
                {
                    _count = value;
                }
            }

            public int PauseMilliSec
            {
                get
                {
                    return _pauseMilliSec;
                }
                set
                {
                    _pauseMilliSec = value;
                }
            }

            protected override string Title
            {
                // Title returns a fixed name for this coordinator; it plays no part in the checks.
                get { return "TestProgressCoordinator"; }
            }

            protected override void Execute()
            {
                // Errors and iCount are reset at the start of each Execute, so a rerun starts from
                // zero.
                Errors = new List<GenericError>();
                iCount = 0;

                using (ProgressScope scope = CreateScope())
                {
                    // The step total and message given to Show are what the progress test checks
                    // in the first report.
                    scope.Show(_totalSteps, "Background working...");

                    // Simulate some work...
                    for (int i = 0; i < _totalSteps; i++)
                    {
                        // Cancellation is checked before each step's work. A pre-cancelled token
                        // stops with iCount 0, and a cancel during step n stops before step n+1
                        // counts.
                        ThrowIfCancelled(iCount, _totalSteps);
                        scope.Increment();
                        scope.Pump();

                        try
                        {
                            if (PauseMilliSec > 0)
                                Thread.Sleep(PauseMilliSec);

                            // Cancel fires on the step where the count is about to reach
                            // _cancelAfter; for 40 that is i = 39, leaving iCount at 40 when the
                            // next check throws. With -1, iCount + 1 is at least 1 and never
                            // matches, so it never fires.
                            if (_cancelTokenSource != null && (iCount + 1 == _cancelAfter))
                                _cancelTokenSource.Cancel();
                        }
                        catch (Exception ex)
                        {
                            // An exception from the pause or the Cancel call is recorded with the
                            // step index as its reference, and the loop goes on, so iCount still
                            // counts that step.
                            Errors.Add(new GenericError(i.ToString(), ex.Message));
                        }

                        iCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Collects every ProgressInfo in the order Report is called. Tests read Reports after Run
        /// returns.
        /// </summary>
        private class TestProgressReporter : IProgress<ProgressInfo>
        {
            public List<ProgressInfo> Reports = new List<ProgressInfo>();
            public void Report(ProgressInfo value)
            {
                Reports.Add(value);
            }
        }

        #endregion
    }
}
