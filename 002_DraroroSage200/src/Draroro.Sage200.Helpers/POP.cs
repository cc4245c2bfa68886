/*
 * Wraps Sage 200 purchase order processing into static helpers for printing an order, receiving
 * and returning stock against it, matching a supplier invoice, reversing a received line, and
 * creating or amending orders and their lines. Receipt and return both build a
 * POPReceiptReturnAdjustment and can take a concurrency lock on the order. Each requested quantity
 * is then spread across the matching item rows in list order, the adjustment is posted, and the
 * lock is cleared in a finally block. Invoice matching selects rows on a
 * POPMatchInvCredCoordinator and posts them, then edits the resulting purchase invoice and evens
 * out its tax pennies through ForceInstrumentTaxValue and ResolveRounding. Several steps register
 * a Sage exception type as an allowable warning on an object just before the work and delete it
 * afterwards.
 */
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using Draroro.Sage200.Models;
using Draroro.Sage200.Models.POP;

namespace Draroro.Sage200.Helpers
{
    /// <summary>
    /// Holds no state: every member is static and works only on the Sage objects passed to it.
    /// </summary>
    public class POP
    {
        /// <summary>
        /// Prints an order
        /// </summary>
        /// <param name="Order">The order to print</param>
        public static void PrintOrder(POPOrder Order)
        {
            // The coordinator is narrowed to this one order's document number and the order
            // document type, then populated to get its print items.
            POPPrintOrderCoordinator coordinator = new POPPrintOrderCoordinator();
            coordinator.SingleOrderReturnNo = Order.DocumentNo;
            coordinator.SelectSingleOrderReturn = true;
            coordinator.DocumentType = POPDocumentTypeEnum.EnumPOPDocumentTypeOrder;
            coordinator.ApplyOrdersListFilters();
            coordinator.Populate();

            Sage.Accounting.Reporting.Report report = Sage.Accounting.Application.ReportingService.CreateReport();
            report.FileName = "POP/POP_OrderReturn - Multi-Document";
            Sage.Accounting.Reporting.Criterion criterion = report.Criteria.Add();
            criterion.Name = "DbKeys";
            var keys = new List<Sage.Common.Data.DbKey>();
            // Each print item is marked selected and its key collected, so the report prints
            // exactly the rows the coordinator found.
            foreach (POPPrintOrderItem item in coordinator.PrintOrderReturnItems)
            {
                item.IsSelected = true;
                keys.Add(item.POPOrderReturnID);
            }
            criterion.Values = keys.ToArray();

            // If the coordinator found nothing, neither the report nor the print status update
            // runs, and the method returns quietly.
            if (keys.Count != 0)
            {
                report.Run();

                // Runs only after the report has run, so the order is marked as printed only when
                // a print was attempted.
                coordinator.UpdatePrintStatus();
            }
        }


        /// <summary>
        /// Allows the return of an existing order
        /// </summary>
        /// <param name="Return">The return to return the order stock against</param>
        /// <param name="GRN">The number the customer assigned to the return</param>
        /// <param name="LinesToReturn">Which items to return and how many of each</param>
        public static void ReturnOrder(POPReturn Return, string GRN, List<OrderLineToReturn> LinesToReturn)
        {
            // Defaults to taking a concurrency lock on the order.
            ReturnOrder(Return, GRN, LinesToReturn, true);
        }

        /// <summary>
        /// Allows the return of an existing order
        /// </summary>
        /// <param name="Return">The return to return the order stock against</param>
        /// <param name="GRN">The number the customer assigned to the return</param>
        /// <param name="LinesToReturn">Which items to return and how many of each</param>
        public static void ReturnOrder(POPReturn Return, string GRN, List<OrderLineToReturn> LinesToReturn, bool Lock)
        {
            // DateTime.MinValue tells the full overload to use Sage's current date as the
            // adjustment date.
            ReturnOrder(Return, GRN, LinesToReturn, DateTime.MinValue, Lock);
        }

        /// <summary>
        /// Allows the return of an existing order
        /// </summary>
        /// <param name="Return">The return to return the order stock against</param>
        /// <param name="GRN">The number the customer assigned to the return</param>
        /// <param name="LinesToReturn">Which items to return and how many of each</param>
        public static void ReturnOrder(POPReturn Return, string GRN, List<OrderLineToReturn> LinesToReturn, DateTime ReturnDate, bool Lock)
        {
            // DoGoodsReceived is false here, which is what makes this adjustment a return;
            // ReceiveOrder sets it to true.
            using (POPReceiptReturnAdjustment adjustment = new POPReceiptReturnAdjustment()
            {
                OrderReturnDbKey = Return.POPOrderReturn,
                Supplier = Return.Supplier,
                AdjustmentDate = ReturnDate == DateTime.MinValue ? Sage.Common.Clock.Today : ReturnDate,
                DoConfirmOnReceipt = true,
                SupplierGRNNo = GRN,
                DoGoodsReceived = false
            }) {

                // Loads the order's lines as receipt/return items; every later step reads or
                // changes these items.
                adjustment.PopulateReceiptReturns();

                // The empty check throws before any lock is created, so there is nothing to
                // release at that point.
                if (adjustment.ReceiptReturnItems.IsEmpty)
                {
                    adjustment.Dispose();
                    throw new ApplicationException("The order " + Return.DocumentNo + " has no lines to return");
                }

                // The lock key is the order's database key under the "POPOrderReturn" name, with
                // the document number attached as a field value.
                if (Lock)
                {
                    Sage.Accounting.Common.ConcurrencyLockKey key = new Sage.Accounting.Common.ConcurrencyLockKey("POPOrderReturn", Return.POPOrderReturn.ToString());
                    adjustment.LockingCoordinator.CreateConcurrencyLock(key).AddFieldValue(Return.DocumentNo);
                }

                try
                {
                    if (Lock)
                        adjustment.LockingCoordinator.Lock();

                    // When locking was requested but not every entry could be locked, nothing is
                    // changed and the else branch throws.
                    if (!Lock || ( Lock && adjustment.LockingCoordinator.AllEntriesAreLocked ))
                    {
                        decimal QuantityReturned = 0;//don't want to bail out if we return already returned quantities
                        foreach (OrderLineToReturn LineToReturn in LinesToReturn)
                        {
                            //allocate received quantity
                            decimal remainingQuantity = LineToReturn.QuantityToReturn;
                            // Items are visited in list order, so an earlier row with the same
                            // item code is filled before a later one.
                            foreach (POPReceiptReturnItem item in adjustment.ReceiptReturnItems)
                            {
                                // Only rows that can still take quantity are used:
                                // StockUnitQuantity must be below StockUnitOutstandingQuantity.
                                if (item.ItemCode == LineToReturn.ItemCode && item.StockUnitQuantity < item.StockUnitOutstandingQuantity)
                                {
                                    // Takes the smaller of the row's remaining room and the
                                    // quantity still needed; e.g. outstanding 10, already set 4,
                                    // needed 8 gives 6, and the other 2 move on to the next
                                    // matching row.
                                    decimal allocatedQuantity = Math.Min(item.StockUnitOutstandingQuantity - item.StockUnitQuantity, remainingQuantity);

                                    if (allocatedQuantity > 0)
                                    {
                                        //unlock the order line
                                        POPOrderReturnLine orderLine = new POPOrderReturnLine();
                                        // The order line is unlocked and saved before its item's
                                        // quantity is raised.
                                        orderLine.Read(item.POPOrderReturnLineID);
                                        orderLine.IsLocked = false;
                                        orderLine.Update();
                                        item.StockUnitQuantity += allocatedQuantity;
                                        remainingQuantity -= allocatedQuantity;
                                        QuantityReturned += allocatedQuantity;
                                    }

                                    if (remainingQuantity == 0)
                                        break;
                                }
                            }
                        }
                        // Throws only when no line got any quantity at all; a partial match still
                        // posts, and quantity that finds no room is dropped without error.
                        if (QuantityReturned == 0)
                            throw new ApplicationException("The order " + Return.DocumentNo + " has no lines to return");

                        // Posting happens inside the try, so the lock is cleared by the finally
                        // block whether posting succeeds or throws.
                        adjustment.Post();
                    }
                    else throw new ApplicationException("Unable to lock order " + Return.DocumentNo + ".");
                }
                finally
                {
                    //remove the concurrency lock
                    if (adjustment.LockingCoordinator != null)
                        adjustment.LockingCoordinator.Clear();
                }
            }
        }


        /// <summary>
        /// Allows the receiving of an order
        /// </summary>
        /// <param name="Order">The order to receive items against</param>
        /// <param name="GRN">The GRN the customer assigned to the order</param>
        /// <param name="LinesToReceive">Which items to receive and how many of each</param>
        public static void ReceiveOrder(POPOrder Order, string GRN, List<OrderLineToReceive> LinesToReceive)
        {
            // Defaults to today's date, locking on, and no over-receipt.
            ReceiveOrder(Order, GRN, LinesToReceive, Sage.Common.Clock.Today, true);
        }

        public static void ReceiveOrder(POPOrder Order, string GRN, List<OrderLineToReceive> LinesToReceive, DateTime ReceiptDate, bool Lock)
        {
            ReceiveOrder(Order, GRN, LinesToReceive, ReceiptDate, Lock, false);
        }

        /// <summary>
        /// Unlike ReturnOrder, the ReceiptDate given here is used as it is, with no
        /// DateTime.MinValue substitution.
        /// </summary>
        public static void ReceiveOrder(POPOrder Order, string GRN, List<OrderLineToReceive> LinesToReceive, DateTime ReceiptDate, bool Lock, bool AllowOverReceipt)
        {
            using (POPReceiptReturnAdjustment adjustment = new POPReceiptReturnAdjustment()
            {
                OrderReturnDbKey = Order.POPOrderReturn,
                Supplier = Order.Supplier,
                AdjustmentDate = ReceiptDate,
                DoConfirmOnReceipt = true,
                SupplierGRNNo = GRN,
                DoGoodsReceived = true
            })
            {
                adjustment.PopulateReceiptReturns();
                // With over-receipt allowed, the Ex20655Exception warning is registered as
                // allowable on the whole adjustment; the finally block deletes it again.
                if (AllowOverReceipt)
                    Sage.Accounting.Application.AllowableWarnings.Add(adjustment, typeof(Sage.Accounting.Exceptions.Ex20655Exception));

                // With no items, the method does nothing unless AllowOverReceipt is set, in which
                // case the else branch throws.
                if (!adjustment.ReceiptReturnItems.IsEmpty)
                {
                    //if we are locking the order then create a lock for it
                    if (Lock)
                    {
                        //create the lock key
                        Sage.Accounting.Common.ConcurrencyLockKey key = new Sage.Accounting.Common.ConcurrencyLockKey("POPOrderReturn", Order.POPOrderReturn.ToString());
                        //add the PO number to the lock
                        adjustment.LockingCoordinator.CreateConcurrencyLock(key).AddFieldValue(Order.DocumentNo);
                    }

                    try
                    {
                        //if we are getting a lock push a lock onto sage
                        if (Lock)
                            adjustment.LockingCoordinator.Lock();

                        // When locking was requested but not every entry could be locked, the else
                        // branch throws and nothing is posted.
                        if (!Lock || (Lock && adjustment.LockingCoordinator.AllEntriesAreLocked))
                        {
                            foreach (OrderLineToReceive LineToReceive in LinesToReceive)
                            {
                                decimal RemainingQuantity = LineToReceive.QuantityToReceive;
                                // Holds the last row whose item code matched, full or not, so that
                                // any quantity left over can be put on it.
                                POPReceiptReturnItem lastItem = null; //For tracking over / under received items

                                foreach (POPReceiptReturnItem item in adjustment.ReceiptReturnItems)
                                {
                                    //allocate quantity - item may have already been received so this should fail
                                    if (item.ItemCode == LineToReceive.ItemCode)
                                    {
                                        // Set before the room check, so a row that is already
                                        // fully received can still become the over-receipt target.
                                        lastItem = item;

                                        // A row with no room left is skipped for allocation, but
                                        // it can still stop the loop below if nothing remains.
                                        if (item.StockUnitQuantity < item.StockUnitOutstandingQuantity)
                                        {
                                            decimal AllocatedQuantity = Math.Min(item.StockUnitOutstandingQuantity - item.StockUnitQuantity, RemainingQuantity);

                                            if (AllocatedQuantity > 0)
                                            {
                                                UnlockOrderLine(item);
                                                item.StockUnitQuantity += AllocatedQuantity;
                                                RemainingQuantity -= AllocatedQuantity;
                                            }
                                        }

                                        // Stops scanning rows once this line's quantity is used
                                        // up.
                                        if (RemainingQuantity == 0)
                                            break;
                                    }
                                }

                                // With over-receipt allowed and leftover quantity, an item code
                                // that matched no row at all is an error. Without over-receipt,
                                // leftover quantity is dropped without error.
                                if (AllowOverReceipt && RemainingQuantity > 0 && lastItem == null)
                                    throw new ApplicationException(string.Format("Unable to find item {1} on order {0}, {2} qty failed to be received", Order.DocumentNo, LineToReceive.ItemCode, RemainingQuantity));

                                // Example: 12 requested against one row with room for 10 leaves 2,
                                // which go onto that row beyond its outstanding quantity.
                                if (AllowOverReceipt && RemainingQuantity > 0 && lastItem != null)
                                {
                                    //we're over receiving so add the remaining quantity to the last item
                                    UnlockOrderLine(lastItem);
                                    Sage.Accounting.Application.AllowableWarnings.Add(lastItem, typeof(Sage.Accounting.Exceptions.Ex20655Exception));
                                    // The row gets its own allowable warning first, so Sage
                                    // accepts a quantity above what is outstanding.
                                    lastItem.StockUnitQuantity += RemainingQuantity;
                                    RemainingQuantity = 0;
                                }
                            }

                            // A single post covers every line's allocations together.
                            adjustment.Post();
                        }
                        else throw new ApplicationException("Unable to lock order " + Order.DocumentNo + " some items may already be being received");
                    }
                    finally
                    {
                        // The allowable warning is removed even on failure, so it is not left
                        // registered against the adjustment.
                        if (AllowOverReceipt)
                            Sage.Accounting.Application.AllowableWarnings.Delete(adjustment, typeof(Sage.Accounting.Exceptions.Ex20655Exception));

                        //remove the concurrency lock
                        if (adjustment.LockingCoordinator != null)
                            adjustment.LockingCoordinator.Clear();
                    }
                }
                else if(AllowOverReceipt)
                    throw new ApplicationException("The order " + Order.DocumentNo + " has no lines to receive against");
            }
        }

        /// <summary>
        /// Unlock order
        /// </summary>
        /// <param name="ReceiptReturnItem"></param>
        private static void UnlockOrderLine(POPReceiptReturnItem ReceiptReturnItem)
        {
            // Free-text lines and standard item lines are read through different line classes,
            // chosen by the item's line type.
            POPTradeLine line = null;
            //read the order line
            if (ReceiptReturnItem.LineType == Sage.Accounting.OrderProcessing.LineTypeEnum.EnumLineTypeFreeText)
                line = new POPFreeTextLine();
            else
                line = new POPStandardItemLine();

            // Reads the order line behind the receipt item, clears its lock flag and saves it, so
            // the line can be changed by the adjustment.
            line.Read(ReceiptReturnItem.POPOrderReturnLineID);
            //unlock line
            line.IsLocked = false;
            line.Update();
        }

        public static void MatchInvoiceToOrder(POPOrder Order, string InvoiceReference, DateTime InvoiceDate, List<OrderLineToInvoice> LinesToInvoice)
        {
            // Set when any supplied unit price differs from the item's current discounted unit
            // price; it later marks the invoice as queried.
            bool TaxRateChanged = false;
            using (POPMatchInvCredCoordinator coordinator = new POPMatchInvCredCoordinator() {
                MatchInvoices = true, 
                Supplier =Order.Supplier,
                InvoiceCreditDate = InvoiceDate,
                InvoiceCreditNo = InvoiceReference,
                OrderReturn = Order
            })
            {
                // Loads the order's lines that can be invoiced into InvCredItems for this
                // supplier, invoice number and date.
                coordinator.PopulateInvCredItems();

                bool FoundLines = false;
                foreach (OrderLineToInvoice LineToInvoice in LinesToInvoice)
                {

                    decimal RemainingQuantity = LineToInvoice.QuantityToInvoice;
                    foreach (POPInvCredItem item in coordinator.InvCredItems)
                    {
                        if (item.ItemCode == LineToInvoice.ItemCode)
                        {
                            // Bounded by what is still uninvoiced on the row; e.g. line quantity
                            // 10 with 7 already invoiced lets at most 3 go on this invoice.
                            decimal optionalInvoiceCreditQty = Math.Min(RemainingQuantity, (item.LineQuantity - item.ActualInvCredQuantity));
                            if (optionalInvoiceCreditQty > 0)
                            {
                                item.IsSelected = true;
                                item.InvoiceCreditQuantity = optionalInvoiceCreditQty;
                                // A price is applied only when the caller supplied one; otherwise
                                // the row keeps its existing price.
                                if (LineToInvoice.UnitPrice != null && LineToInvoice.UnitPrice != null)
                                {
                                    if (item.DiscountedUnitPrice != LineToInvoice.UnitPrice.GetValueOrDefault())
                                        TaxRateChanged = true;
                                    item.NewDiscountedUnitPrice = LineToInvoice.UnitPrice.GetValueOrDefault();
                                }

                                RemainingQuantity -= optionalInvoiceCreditQty;
                                // Every GRN line under a matched row is selected, so the whole
                                // received quantity of that row is offered for matching.
                                foreach (POPMatchInvCredGRNLine GRNLine in item.GRNLines)
                                {
                                    GRNLine.IsSelected = true;
                                }
                                FoundLines = true;
                            }
                            if (RemainingQuantity == 0)
                                break;
                        }
                    }
                }

                // Posts only if at least one row got a positive quantity; otherwise it throws, so
                // repeat or unmatched calls create no invoice.
                if (FoundLines)
                {
                    Sage.Accounting.PurchaseLedger.PendingPurchaseBatchEntry PurchaseBatchEntry = coordinator.Post();
                    // Takes the first batch item of the posted entry as the invoice instrument.
                    // Its references are set before Commit, so they are saved with it.
                    Sage.Accounting.PurchaseLedger.PurchaseInvoiceInstrument purchaseInvoice = ((Sage.Accounting.PurchaseLedger.PendingPurchaseInvoiceBatchItem)PurchaseBatchEntry.BatchItems[0]).Instrument;
                    purchaseInvoice.InstrumentNo = InvoiceReference;
                    purchaseInvoice.SecondReferenceNo = Order.DocumentNo;
                    if (TaxRateChanged)
                        purchaseInvoice.Queried = "Tax Rate Changed";

                    // Sets the invoice tax to the coordinator's confirmed tax value, rounded to
                    // pennies, and then balances the per-rate analysis against it.
                    ForceInstrumentTaxValue(purchaseInvoice, coordinator.ConfirmedTaxValue);

                    PurchaseBatchEntry.Commit();
                }
                else throw new ApplicationException("A matching invoice has already been matched or there are no matching items");
            }
        }

        /// <summary>
        /// Rounds to two places with midpoint away from zero, so 12.345 becomes 12.35 and -12.345
        /// becomes -12.35, then passes the instrument on to ResolveRounding.
        /// </summary>
        private static void ForceInstrumentTaxValue(Sage.Accounting.TradeLedger.TradingNotificationInstrument Instrument, decimal TaxValue)
        {
            //force the whole number of pennies to split out proportionately across the tax components.
            decimal roundedTaxValue = Math.Round(TaxValue, 2, MidpointRounding.AwayFromZero);
            // The tax value is only assigned when it differs, so an unchanged value is not written
            // again.
            if (Instrument.TaxValue != roundedTaxValue)
            {
                Instrument.TaxValue = roundedTaxValue;
            }
            //adjust the pennies if required.
            ResolveRounding(Instrument);
        }

        /// <summary>
        /// Moves any small gap between the instrument's tax total and the sum of its tax analysis
        /// lines onto the line with the largest absolute tax amount.
        /// </summary>
        private static void ResolveRounding(Sage.Accounting.TradeLedger.TradingNotificationInstrument Instrument)
        {
            Sage.Accounting.TradeLedger.TaxAnalysisItems items = Instrument.TaxAnalysisItems;
            // A null or empty analysis collection leaves the instrument untouched.
            if (items == null)
            {
                return;
            }
            if (items.Count == 0)
            {
                return;
            }
            decimal remainderAmount = 0M;
            Sage.Accounting.TradeLedger.TaxAnalysisItem preferredItem = null;
            // Sums every line's tax and keeps the first line with the largest absolute amount; a
            // later line of equal size does not replace it.
            foreach (Sage.Accounting.TradeLedger.TaxAnalysisItem item in items)
            {
                remainderAmount += item.TaxAmount;
                if ((preferredItem == null) || (Math.Abs(item.TaxAmount) > Math.Abs(preferredItem.TaxAmount)))
                {
                    preferredItem = item;
                }
            }
            // Example: lines of 10.00 and 5.01 against a total of 15.00 give a diff of -0.01, so
            // the 10.00 line becomes 9.99.
            decimal diff = Instrument.TaxValue - remainderAmount;
            if (diff == 0M)
            {
                return;
            }
            // Gaps above 0.05 per analysis line are left alone, e.g. more than 0.10 with two
            // lines.
            if (Math.Abs(diff) > ((0.05M * items.Count)))
            {
                return;
            }
            // CalculationFlag is raised around the change and always lowered in finally, even if
            // the assignment throws.
            preferredItem.CalculationFlag = true;
            try
            {
                preferredItem.TaxAmount += diff;
            }
            finally
            {
                preferredItem.CalculationFlag = false;
            }
        }

        /// <summary>
        /// Reduces the received quantity on the first amend item whose item code matches the line,
        /// and posts that single item.
        /// </summary>
        public static void UnreceiveOrderLine(POPOrderReturnLine Line)
        {
            POPAmendReceiptReturnAdjustment adjustment = new POPAmendReceiptReturnAdjustment();
            POPOrder order = new POPOrder();
            // The parent order is read only to get its document number, which selects the amend
            // adjustment.
            order.Read(Line.POPOrderReturnDbKey);
            adjustment.SingleOrderReturnNo = order.DocumentNo;
            adjustment.DoConfirmOnReceipt = true;
            adjustment.DoGoodsReceived = true;

            adjustment.PopulateReceiptReturnItems();

            if (!adjustment.ReceiptReturnLineItems.IsEmpty)
            {
                foreach (POPAmendReceiptReturnItem item in adjustment.ReceiptReturnLineItems)
                {
                    // Only the first matching item is changed because of the break; later rows
                    // with the same item code are not touched.
                    if (item.ItemCode == Line.ItemCode)
                    {
                        //Quantity = Received(base unit) - Adjusted (purchase Unit)
                        decimal quantity = Line.ReceiptReturnQuantity - Line.InvoiceCreditQuantity;
                        // The Ex20464Exception warning is allowed only on this item and only
                        // around its post.
                        Sage.Accounting.Application.AllowableWarnings.Add(item, typeof(Sage.Accounting.Exceptions.Ex20464Exception));

                        item.LineUnitQuantity -= quantity;

                        item.Post();

                        Sage.Accounting.Application.AllowableWarnings.Delete(item, typeof(Sage.Accounting.Exceptions.Ex20464Exception));

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates, confirms and posts a purchase order for the supplier, adds every given line,
        /// and returns the new order's database key.
        /// </summary>
        public static Sage.Common.Data.DbKey CreateOrder(Supplier Supplier, string DocumentNo, string SupplierDocumentNo, DateTime DocumentDate, DateTime ExpectedDeliveryDate, List<PurchaseOrderLine> Lines, List<string> AnalysisCodeValues)
        {
            var settings = Sage.Accounting.POP.POPLedger.CreateNew();
            var order = new POPOrderReturn()
            {
                Supplier = Supplier
            };

            // With automatic numbering on, a temporary number is used here and the real order
            // number is set only after Confirm, so the DocumentNo argument is ignored.
            if (settings.Setting.AutoGenOrderReturnNos)
                order.DocumentNo = Sage.Accounting.Common.TemporaryDocumentNumberManager.GetNextTemporaryDocumentNumber();
            else
                order.DocumentNo = DocumentNo;

            order.SupplierDocumentNo = SupplierDocumentNo;
            // DateTime.MinValue means no expected delivery date, so the order keeps its default.
            if (ExpectedDeliveryDate != DateTime.MinValue)
                order.RequestedDeliveryDate = ExpectedDeliveryDate;
            order.DocumentDate = DocumentDate;
            // Always uses the first warehouse in the list; AddOrderLine later looks for stock
            // records in this warehouse.
            order.Warehouse = new Sage.Accounting.Stock.Warehouses().First;
            order.DefaultDeliveryAddress.Update();
            // Saved before lines are added, so the order exists when each line refers to it.
            order.Update();

            foreach (PurchaseOrderLine orderLine in Lines)
            {
                AddOrderLine(order, orderLine.Item, orderLine.Quantity, orderLine.UnitPrice);
            }

            // Totals are recalculated after every line is added and before Confirm.
            order.CalculateValues();

            //auto confirm
            order.Confirm();

            if (settings.Setting.AutoGenOrderReturnNos)
                order.DocumentNo = settings.GetNextOrderNo();
            order.Update();

            // Positions start at 1 and move on even for an empty value, so ["A", "", "C"] fills
            // analysis codes 1 and 3 and leaves 2 unchanged.
            int analysisCodeIndex = 1;
            foreach(string analysisCodeValue in AnalysisCodeValues)
            {
                if (!string.IsNullOrEmpty(analysisCodeValue))
                {
                    // The field name is built from the position, so the list must not be longer
                    // than the number of analysis code fields on the order.
                    order.Fields[string.Format("OrderReturnAnaCode{0}", analysisCodeIndex)].Value = analysisCodeValue;
                }
                analysisCodeIndex++;
            }
            order.Update();

            //post order
            order.Post();

            return order.POPOrderReturn;
        }

        /// <summary>
        /// Sets the quantity and price on the order's existing standard line for this stock item,
        /// or adds a new line if there isn't one.
        /// </summary>
        public static void AmendOrderLine(POPOrderReturn Order, StockItem StockItem, decimal NewQuantity, decimal UnitPrice)
        {
            //get existing line for purchase order
            var lines = new POPStandardItemLines();
            // Filters standard item lines by this order and this item code, and takes the first
            // match.
            lines.Query.Filters.Add(new Sage.ObjectStore.Filter("OrderReturn", Order));
            lines.Query.Filters.Add(new Sage.ObjectStore.Filter("ItemCode", StockItem.Code));
            lines.Find();

            var line = lines.First;
            if (line != null)
            {
                //we are adding existing stock, so adjust the qty
                using (Sage.Accounting.Common.ActiveLock activeLock = Sage.Accounting.Application.Lock(Order))
                {
                    // Inside a lock on the order, the Ex20378Exception warning is allowed on the
                    // line only for the amend and post.
                    Sage.Accounting.Application.AllowableWarnings.Add(line, typeof(Sage.Accounting.Exceptions.Ex20378Exception));
                    //change qty
                    line.LineQuantity = NewQuantity;
                    line.UnitBuyingPrice = UnitPrice;
                    line.CalculateValues();
                    // The new quantity replaces the old one; it is not added to it.
                    line.Post();
                    Sage.Accounting.Application.AllowableWarnings.Delete(line, typeof(Sage.Accounting.Exceptions.Ex20378Exception));
                }
            }
            else
            {
                //if stock item isn't already in order then add it
                AddOrderLine(Order, StockItem, NewQuantity, UnitPrice);
            }
        }

        /// <summary>
        /// Adds the line with no explicit tax code.
        /// </summary>
        public static void AddOrderLine(POPOrderReturn Order, StockItem StockItem, decimal Quantity, decimal UnitPrice)
        {
            AddOrderLine(Order, StockItem,  Quantity,  UnitPrice, null);
        }

        /// <summary>
        /// Adds a standard line only when the stock item has a stock record in the order's
        /// warehouse; otherwise it returns without adding anything and without raising an error.
        /// </summary>
        public static void AddOrderLine(POPOrderReturn Order, StockItem StockItem, decimal Quantity, decimal UnitPrice, Sage.Accounting.TaxModule.TaxCode TaxCode)
        {
            var settings = Sage.Accounting.POP.POPLedger.CreateNew();
            //check if the item exists insert the stock
            var warehouseStockItems = new Sage.Accounting.Stock.Views.WarehouseStockItemViews();
            warehouseStockItems.Query.Filters.Add(new Sage.ObjectStore.Filter("StockItem", StockItem));
            warehouseStockItems.Query.Filters.Add(new Sage.ObjectStore.Filter("Warehouse", Order.Warehouse.Name));
            warehouseStockItems.Find();

            // Only the first warehouse stock record found is used, for its warehouse item.
            var warehouseStock = warehouseStockItems.First;

            if (warehouseStock != null)
            {
                //create a new purchase order line
                var line = new POPStandardItemLine();

                Sage.Accounting.Common.AllowableWarnings allowableWarnings = Sage.Accounting.Application.AllowableWarnings;
                // The warning is added on the new line before its properties are set and deleted
                // after it is posted.
                allowableWarnings.Add(line, typeof(Sage.Accounting.Exceptions.Ex20378Exception));
                //set line properties
                line.POPOrderReturn = Order;
                line.ItemCode = StockItem.Code;
                line.Item = StockItem;
                line.WarehouseItem = warehouseStock.WarehouseItem;
                line.LineQuantity = Quantity;
                line.UnitBuyingPrice = UnitPrice;
                // Always buys in the item's first unit, so Quantity and UnitPrice are taken in
                // that unit.
                line.BuyingUnit = StockItem.Units.First;
                if (TaxCode != null)
                    line.TaxCode = TaxCode;

                line.CalculateValues();
                // Posts with the ledger's setting on recording cancelled order lines, then adds
                // the line to the order's line collection.
                line.Post(settings.Setting.RecordCancelledOrdLines);
                Order.Lines.Add(line);
                Sage.Accounting.Application.AllowableWarnings.Delete(line, typeof(Sage.Accounting.Exceptions.Ex20378Exception));
            }
        }
    }
}
