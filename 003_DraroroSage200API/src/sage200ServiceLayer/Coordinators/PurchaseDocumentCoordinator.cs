/*
 * Turns API requests into Sage 200 purchase order processing (POP) actions: it creates orders and
 * returns, edits their headers, receives or returns goods, and matches supplier invoices or
 * credits. Creation validates and resolves every supplier, warehouse and item before it opens a
 * transaction, then posts the header, each line and the confirmation inside that one transaction.
 * Receiving and returning first check requested quantities against what is still outstanding. They
 * then call the POP helper and reread the lines from the store to report what actually changed.
 * Invoicing and crediting both end by looking up the posted ledger entry by supplier and
 * reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Draroro.Sage200.API.Models.Ledger;
using Draroro.Sage200.API.Models.POP;
using Draroro.Sage200.API.Models.SOP;
using Sage.Accounting;
using Sage.Accounting.Common;
using Sage.Accounting.Exceptions;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Accounting.Stock;
using Sage.Accounting.TradeLedger;
using Sage.ObjectStore;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Models.POP;

namespace Draroro.Sage200.API.Coordinators
{
    /// <summary>
    /// Creates, receives, returns, invoices and credits purchase orders and
    /// purchase returns.
    /// </summary>
    public static class PurchaseDocumentCoordinator
    {
        /// <summary>
        /// Exception types handed to WithWarnings around each new line's setup in CreateDocument.
        /// </summary>
        private static readonly Type[] ApprovedWarnings = new Type[] { typeof(Ex20378Exception) };

        /// <summary>Posts a purchase order.</summary>
        public static string CreateOrder(PurchaseDocumentRequest request)
        {
            // Shares all of CreateDocument with CreateReturn; the flag alone picks a POPOrder, its
            // confirmation and the order-number series.
            return CreateDocument(request, false);
        }

        /// <summary>Posts a purchase return.</summary>
        public static string CreateReturn(PurchaseDocumentRequest request)
        {
            return CreateDocument(request, true);
        }

        /// <summary>
        /// Builds, confirms and posts one purchase order or return and returns its final document
        /// number. No database write happens until every lookup has succeeded. If a step throws
        /// inside the using block, Commit is never reached.
        /// </summary>
        private static string CreateDocument(PurchaseDocumentRequest request, bool isReturn)
        {
            var supplier = ResolveSupplier(request);
            POPLedger popLedger = POPLedger.CreateNew();

            // With no warehouse named, the first warehouse in the store is used. Stock lines that
            // name no warehouse of their own also fall back to it in ResolveLines.
            Warehouse warehouse = string.IsNullOrWhiteSpace(request.Warehouse) ? new Warehouses().First : Resolve.Warehouse(request.Warehouse);
            if (warehouse == null) throw ApiException.BadRequest("No warehouse available.");

            // Resolves every line before the transaction opens, so an unknown item or a missing
            // warehouse item stops the request before any header is written.
            var resolvedLines = ResolveLines(request.Lines, warehouse);

            using (var tx = new PersistentObjectTransaction())
            {
                POPOrderReturn document = isReturn ? (POPOrderReturn)new POPReturn() : new POPOrder();
                document.Supplier = supplier;
                document.Warehouse = warehouse;
                document.DocumentNo = TemporaryDocumentNumberManager.GetNextTemporaryDocumentNumber();

                SetHeader(document, request.SupplierDocumentNo, request.DocumentDate, request.RequestedDeliveryDate, request.AnalysisCodes);
                // The header is saved before any line is created, because each line points back to
                // this document.
                document.Update();

                // Print sequence starts at 1 for the first line because it is pre-incremented.
                short sequence = 0;
                foreach (var resolved in resolvedLines)
                {
                    var line = new POPStandardItemLine();
                    SalesDocumentCoordinator.WithWarnings(line, ApprovedWarnings, () =>
                    {
                        line.LineType = LineTypeEnum.EnumLineTypeStandard;
                        line.POPOrderReturn = document;
                        line.PrintSequenceNumber = ++sequence;
                        line.Item = resolved.Item;
                        line.ItemCode = resolved.Item.Code;
                        line.ItemDescription = string.IsNullOrWhiteSpace(resolved.Item.Description) ? resolved.Item.Name : resolved.Item.Description;
                        // Only stock items carry a warehouse item; other item types leave the
                        // line's warehouse unset.
                        if (resolved.WarehouseItem != null)
                        {
                            line.WarehouseItem = resolved.WarehouseItem;
                            line.Warehouse = resolved.WarehouseItem.Warehouse;
                        }
                        line.LineQuantity = resolved.Quantity;
                        line.TaxCode = resolved.Item.TaxCode;
                        line.RequestedDeliveryDate = document.RequestedDeliveryDate;
                        // A price on the request wins; when it is null, the supplier's default
                        // buying price for the item is used.
                        line.UnitBuyingPrice = resolved.UnitPrice ?? line.GetDefaultBuyingPrice(supplier, resolved.Item);
                        line.CalculateValues();
                        line.Post();
                    });
                }

                // Queries the document's lines, including those just posted, before the header
                // totals are calculated and the document is confirmed.
                document.Lines.Find();
                document.CalculateValues();
                if (isReturn) ((POPReturn)document).Confirm(); else ((POPOrder)document).Confirm();

                // The real order or return number is drawn only after all lines have posted, so a
                // failure earlier does not reach the ledger's number series.
                if (popLedger.Setting.AutoGenOrderReturnNos)
                    document.DocumentNo = isReturn ? popLedger.GetNextReturnNo() : popLedger.GetNextOrderNo();

                document.Update();
                document.Post();
                string number = document.DocumentNo;

                tx.Commit();
                return number;
            }
        }

        /// <summary>
        /// Checks the request shape before any lookup: a null request, no lines, a blank item code
        /// or a quantity of zero or less each give BadRequest. A supplier on hold gives Conflict.
        /// </summary>
        private static Supplier ResolveSupplier(PurchaseDocumentRequest request)
        {
            // Validate the payload before hitting the database so bad requests fail fast.
            if (request == null) throw ApiException.BadRequest("A purchase document request is required.");
            if (request.Lines == null || request.Lines.Count == 0) throw ApiException.BadRequest("At least one detail line is required.");
            foreach (var line in request.Lines)
            {
                if (string.IsNullOrWhiteSpace(line.ItemCode)) throw ApiException.BadRequest("Every detail line must carry an item code.");
                if (line.Quantity <= 0) throw ApiException.BadRequest("Line quantity for item " + line.ItemCode + " must be positive.");
            }

            var supplier = Resolve.Supplier(request.Supplier);
            if (supplier.OnHold) throw ApiException.Conflict("Supplier " + supplier.Reference + " is on hold.");
            return supplier;
        }

        /// <summary>
        /// Maps each request line to its stock item and, for stock-type items, the warehouse item
        /// in the line's own warehouse or the default one. Lines keep their request order.
        /// </summary>
        private static List<ResolvedPurchaseLine> ResolveLines(List<PurchaseDocumentLine> lines, Warehouse defaultWarehouse)
        {
            var resolved = new List<ResolvedPurchaseLine>();
            foreach (var l in lines)
            {
                StockItem item = Resolve.StockItem(l.ItemCode);
                WarehouseItem whi = null;
                if (item.ItemType == StockItemTypeEnum.EnumStockItemTypeStock)
                {
                    Warehouse wh = !string.IsNullOrWhiteSpace(l.Warehouse) ? Resolve.Warehouse(l.Warehouse) : defaultWarehouse;
                    whi = Resolve.WarehouseItem(wh, item);
                }
                resolved.Add(new ResolvedPurchaseLine { Item = item, WarehouseItem = whi, Quantity = l.Quantity, UnitPrice = l.UnitPrice });
            }
            return resolved;
        }

        /// <summary>
        /// Writes only the header values that are supplied; null arguments leave the current values
        /// as they are. Analysis keys are trimmed and an "Analysis" prefix is dropped in any letter
        /// case. So " analysis7" and "7" both set field Analysis7, while "0", "21" or "Code3" give
        /// BadRequest. A null value is stored as an empty string. A bad key raises its error
        /// partway through the loop, after earlier keys are already set on the document.
        /// </summary>
        private static void SetHeader(POPOrderReturn document, string supplierDocumentNo, DateTime? date, DateTime? requestedDeliveryDate, Dictionary<string, string> analysisCodes)
        {
            if (supplierDocumentNo != null) document.SupplierDocumentNo = supplierDocumentNo;
            if (date.HasValue) document.DocumentDate = date.Value;
            if (requestedDeliveryDate.HasValue) document.RequestedDeliveryDate = requestedDeliveryDate.Value;

            // Purchase ledger: 20 analysis codes.
            if (analysisCodes != null)
            {
                foreach (var kvp in analysisCodes)
                {
                    string key = kvp.Key.Trim();
                    if (key.StartsWith("Analysis", StringComparison.OrdinalIgnoreCase)) key = key.Substring("Analysis".Length);
                    int n;
                    if (!int.TryParse(key, out n) || n < 1 || n > 20)
                        throw ApiException.BadRequest("Analysis code key '" + kvp.Key + "' is invalid. Use 'Analysis1'..'Analysis20' (or 1..20).");
                    document.Fields["Analysis" + n.ToString()].Value = kvp.Value ?? "";
                }
            }
        }

        /// <summary>
        /// Updates the header of a purchase order/return that is not yet complete.
        /// </summary>
        public static void UpdateHeader(POPOrderReturn document, PurchaseDocumentHeaderUpdate update)
        {
            // Refuses a missing body or a document already Complete before the transaction starts.
            if (update == null) throw ApiException.BadRequest("A request body is required.");
            EnsurePending(document);
            using (var tx = new PersistentObjectTransaction())
            {
                SetHeader(document, update.SupplierDocumentNo, update.DocumentDate, update.RequestedDeliveryDate, update.AnalysisCodes);
                document.Update();
                tx.Commit();
            }
        }

        /// <summary>
        /// Receives stock on a purchase order against the supplied GRN reference
        /// and reports the quantities actually received.
        /// </summary>
        public static LineQuantitiesResult Receive(POPOrder order, ReceiveRequest request)
        {
            // Fails fast on a completed order and on one still awaiting authorisation, before any
            // lines are read.
            EnsurePending(order);
            EnsureNotOnPurchaseHold(order);
            // This snapshot of the lines is the "before" state that Progress compares against
            // after receiving.
            List<POPStandardItemLine> orderLines = LoadLines(order);
            // Outstanding to receive is ordered quantity minus quantity already received. For
            // example, ordered 10 with 4 received leaves 6.
            var restricted = ClampToOutstanding(request?.Lines,
                orderLines, l => l.LineQuantity - l.ReceiptReturnQuantity, "receive");
            // This can only be empty when no lines were requested and every line is fully
            // received. Requested lines either pass or throw inside ClampToOutstanding.
            if (restricted.Count == 0) throw ApiException.Conflict("Order " + order.DocumentNo + " has no outstanding quantity to receive.");

            // One receipt entry per distinct item code, carrying the summed quantity for that
            // code.
            var toReceive = restricted.Select(w => new OrderLineToReceive(0, w.ItemCode, w.Quantity)).ToList();

            try
            {
                Helpers.POP.ReceiveOrder(order,
                    request?.GRN ?? "",              // not the order number
                    toReceive,
                    request?.Date ?? DateTime.Today,
                    true, false);
            }
            catch (ApplicationException ex)
            {
                // Failures from the POP helper are reported to the caller as Conflict with the
                // helper's message.
                throw ApiException.Conflict(ex.Message);
            }

            // The order is fetched again by number so its lines are read after the receipt rather
            // than from the earlier snapshot.
            var result = Progress("receive", order.DocumentNo, restricted, orderLines,
                LoadLines(Resolve.PurchaseOrder(order.DocumentNo)), l => l.ReceiptReturnQuantity);
            // Reports Conflict when the reread lines show no change in received quantity, even
            // though the helper raised no error.
            if (result.TotalProcessed == 0) throw ApiException.Conflict("Order " + order.DocumentNo + " has no outstanding quantity to receive.");
            return result;
        }

        /// <summary>
        /// Returns goods against a purchase return and reports the quantities
        /// actually returned.
        /// </summary>
        public static LineQuantitiesResult ReturnGoods(POPReturn popReturn, ReceiveRequest request)
        {
            // Follows the same path as Receive, but with no authorisation check and no error when
            // nothing is processed.
            EnsurePending(popReturn);
            List<POPStandardItemLine> orderLines = LoadLines(popReturn);
            var restricted = ClampToOutstanding(request?.Lines,
                orderLines, l => l.LineQuantity - l.ReceiptReturnQuantity, "return");
            if (restricted.Count == 0) throw ApiException.Conflict("Return " + popReturn.DocumentNo + " has no outstanding quantity to return.");

            var toReturn = restricted.Select(w => new OrderLineToReturn(0, w.ItemCode, w.Quantity)).ToList();

            try
            {
                Helpers.POP.ReturnOrder(popReturn,
                    request?.GRN ?? "",              // not the return number
                    toReturn,
                    request?.Date ?? DateTime.MinValue,
                    true);
            }
            catch (ApplicationException ex)
            {
                throw ApiException.Conflict(ex.Message);
            }

            return Progress("return", popReturn.DocumentNo, restricted, orderLines,
                LoadLines(Resolve.PurchaseReturn(popReturn.DocumentNo)), l => l.ReceiptReturnQuantity);
        }

        /// <summary>
        /// Matches a supplier invoice to the received, uninvoiced quantities of a
        /// purchase order and returns the resulting posted ledger entry.
        /// </summary>
        public static PostedEntry Invoice(POPOrder order, InvoiceRequest request)
        {
            // The reference is required up front because it is also how FindPostedEntry locates
            // the posted entry afterwards.
            if (request == null || string.IsNullOrWhiteSpace(request.Reference)) throw ApiException.BadRequest("An invoice Reference is required.");
            EnsurePending(order);
            List<POPStandardItemLine> orderLines = LoadLines(order);
            var toInvoice = new List<OrderLineToInvoice>();

            // With no lines given, every distinct item code on the order is tried once, ignoring
            // case.
            var linesToInvoice = (request.Lines != null && request.Lines.Count > 0)
                ? request.Lines
                : orderLines.Select(l => l.ItemCode).Distinct(StringComparer.OrdinalIgnoreCase).Select(c => new InvoiceLine { ItemCode = c }); // match everything outstanding

            foreach (var line in linesToInvoice)
            {
                if (string.IsNullOrWhiteSpace(line.ItemCode)) throw ApiException.BadRequest("Every invoice line must carry an item code.");
                // Outstanding to invoice is received minus already invoiced, summed over all lines
                // with that code. For example, received 6 with 2 invoiced gives 4. That full
                // amount is invoiced, whatever the request line holds apart from its price.
                decimal outstanding = orderLines
                    .Where(l => string.Equals(l.ItemCode, line.ItemCode.Trim(), StringComparison.OrdinalIgnoreCase))
                    .Sum(l => l.ReceiptReturnQuantity - l.InvoiceCreditQuantity);
                if (outstanding <= 0)
                {
                    // An explicitly requested line with nothing left to invoice is a
                    // hard error, not a silent all-outstanding fallback.
                    if (request.Lines != null && request.Lines.Count > 0)
                        throw ApiException.Conflict("Order has no outstanding quantity on item " + line.ItemCode + " to invoice.");
                    // In whole-order mode, codes with nothing outstanding are simply skipped.
                    continue;
                }
                toInvoice.Add(new OrderLineToInvoice(0, line.ItemCode.Trim(), outstanding, line.UnitPrice));
            }
            if (toInvoice.Count == 0) throw ApiException.Conflict("Order " + order.DocumentNo + " has nothing outstanding to invoice.");

            try
            {
                Helpers.POP.MatchInvoiceToOrder(order, request.Reference.Trim(),
                    request.Date ?? DateTime.Today, toInvoice);
            }
            catch (ApplicationException ex)
            {
                throw ApiException.Conflict(ex.Message);
            }

            // The trimmed reference passed to the helper is the same value used to find the posted
            // entry.
            return FindPostedEntry(order.Supplier, request.Reference.Trim());
        }

        /// <summary>
        /// Matches a supplier credit note to the returned, uncredited quantities of
        /// a purchase return and returns the resulting posted ledger entry.
        /// </summary>
        public static PostedEntry Credit(POPReturn popReturn, InvoiceRequest request)
        {
            if (request == null || string.IsNullOrWhiteSpace(request.Reference)) throw ApiException.BadRequest("A credit Reference is required.");
            EnsurePending(popReturn);

            // Builds the credit through the matching coordinator rather than the POP helper, so
            // the posted instrument can be adjusted before it is committed.
            using (var coordinator = new POPMatchInvCredCoordinator())
            {
                coordinator.MatchInvoices = false; // issue a credit, not an invoice
                coordinator.Supplier = popReturn.Supplier;
                coordinator.InvoiceCreditDate = request.Date ?? DateTime.Today;
                coordinator.InvoiceCreditNo = request.Reference.Trim();
                coordinator.OrderReturn = popReturn;
                // Loads the return's items that can be credited; the loop below then selects the
                // ones wanted.
                coordinator.PopulateInvCredItems();

                // Invoice/credit line to match, keyed by item code (case-insensitive)
                var restrictedItems = new HashSet<string>(
                    (request.Lines ?? new List<InvoiceLine>())
                        .Where(l => !string.IsNullOrWhiteSpace(l.ItemCode))
                        .Select(l => l.ItemCode.Trim()),
                    StringComparer.OrdinalIgnoreCase);

                bool matched = false;
                foreach (POPInvCredItem item in coordinator.InvCredItems)
                {
                    // An empty set means no item codes were given, so every item with a remaining
                    // quantity is credited.
                    if (restrictedItems.Count > 0 && !restrictedItems.Contains(item.ItemCode)) continue;
                    // Skips items already credited in full: line quantity minus quantity already
                    // credited must be above zero.
                    if (item.LineQuantity - item.ActualInvCredQuantity <= 0) continue;

                    // For example, if both lines are for one code, item C, the first line with C
                    // and a price sets the price for every C item.
                    item.IsSelected = true;

                    // Apply the supplied unit price to this line's items.
                    var incoming = request.Lines?.FirstOrDefault(l => l.UnitPrice != null &&
                        string.Equals(l.ItemCode, item.ItemCode, StringComparison.OrdinalIgnoreCase));
                    if (incoming != null) item.NewDiscountedUnitPrice = incoming.UnitPrice.Value;

                    // Every goods line under a selected item is selected, so the whole remaining
                    // quantity of that item is credited.
                    foreach (POPMatchInvCredGRNLine grn in item.GRNLines)
                        grn.IsSelected = true;

                    matched = true;
                }
                // Nothing was selected, either because every item is fully credited or because no
                // requested code matched.
                if (!matched) throw ApiException.Conflict("Return " + popReturn.DocumentNo + " has nothing outstanding to credit.");

                // Post returns a pending batch; its instrument can still be changed until Commit
                // is called.
                PendingPurchaseBatchEntry confirmation = coordinator.Post();
                // Reads Instrument by reflection from the first batch item. If that property is
                // missing or is not a TradingNotificationInstrument, the adjustments are skipped
                // and the batch commits unchanged.
                object item0 = ((IList)confirmation.BatchItems)[0];
                PropertyInfo instrumentProperty = item0.GetType().GetProperty("Instrument");
                var instrument = instrumentProperty == null ? null : instrumentProperty.GetValue(item0, null) as TradingNotificationInstrument;
                if (instrument != null)
                {
                    // The credit reference becomes the instrument number, which is the field
                    // FindPostedEntry filters on, and the return number becomes the second
                    // reference.
                    instrument.InstrumentNo = request.Reference.Trim();
                    instrument.SecondReferenceNo = popReturn.DocumentNo;
                    // Align the posted tax with the coordinator's confirmed tax, rounded to 2 dp.
                    decimal tax = Math.Round(coordinator.ConfirmedTaxValue, 2, MidpointRounding.AwayFromZero);
                    if (instrument.TaxValue != tax) instrument.TaxValue = tax;
                }
                confirmation.Commit();
            }

            return FindPostedEntry(popReturn.Supplier, request.Reference.Trim());
        }

        /// <summary>
        /// Filters posted purchase entries on supplier and instrument number and sorts on the entry
        /// key before taking the first. If nothing matches, it reports an internal server error
        /// rather than a bad request.
        /// </summary>
        private static PostedEntry FindPostedEntry(Supplier supplier, string reference)
        {
            PostedPurchaseAccountEntries entries = PostedPurchaseAccountEntriesFactory.Factory.CreateNew();
            entries.Query.Filters.Add(new Filter("Supplier", supplier));
            entries.Query.Filters.Add(new Filter("InstrumentNo", reference));
            entries.Query.Sorts.Add(new Sort("PostedPurchaseAccountEntry", false));
            entries.Find();
            PostedPurchaseAccountEntry entry = entries.First;
            if (entry == null)
                throw new ApiException(HttpStatusCode.InternalServerError, "Posted purchase entry " + reference + " could not be found.");
            return new PostedEntry(entry, supplier.Reference);
        }

        /// <summary>
        /// Only the Complete status blocks changes; every other status passes.
        /// </summary>
        private static void EnsurePending(POPOrderReturn document)
        {
            if (document.DocumentStatus == DocumentStatusEnum.EnumDocumentStatusComplete)
                throw ApiException.Conflict("Document " + document.DocumentNo + " is fully invoiced and cannot be changed.");
        }

        /// <summary>
        /// Blocking applies only when orders need authorisation and unauthorised processing is not
        /// allowed. The status name is then checked by substring, ignoring case, for the three
        /// pending forms.
        /// </summary>
        private static void EnsureNotOnPurchaseHold(POPOrder order)
        {
            POPLedger popLedger = POPLedger.CreateNew();
            if (!popLedger.Setting.OrdersNeedAuthorisation) return;
            if (popLedger.Setting.AllowUnauthorisedOrderProcessing) return;

            string auth = order.AuthorisationStatus.ToString();
            if (auth.IndexOf("PendingIndividual", StringComparison.OrdinalIgnoreCase) >= 0 ||
                auth.IndexOf("PendingCustomerService", StringComparison.OrdinalIgnoreCase) >= 0 ||
                auth.IndexOf("PendingAuthorisation", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw ApiException.Conflict("Document " + order.DocumentNo + " requires authorisation before it can be processed (current status: " + auth + ").");
            }
        }

        /// <summary>
        /// Loads only standard item lines of the document, in print sequence order, freshly from
        /// the store.
        /// </summary>
        private static List<POPStandardItemLine> LoadLines(POPOrderReturn order)
        {
            var lines = new POPStandardItemLines();
            lines.Query.Filters.Add(new Filter("POPOrderReturn", order.POPOrderReturn));
            lines.Query.Filters.Add(new Filter("LineType", LineTypeEnum.EnumLineTypeStandard));
            lines.Query.Sorts.Add(new Sort("PrintSequenceNumber", true));
            lines.Find();
            return lines.Cast<POPStandardItemLine>().ToList();
        }

        /// <summary>
        /// Caps each requested line to its remaining outstanding quantity, so a
        /// request can never process more than is left. When no lines are
        /// supplied, every line's outstanding quantity is used (whole-document
        /// process). <paramref name="remaining"/> extracts the outstanding
        /// quantity from a POPStandardItemLine.
        /// </summary>
        private static List<LineQuantity> ClampToOutstanding(List<LineQuantity> requested,
            List<POPStandardItemLine> lines, Func<POPStandardItemLine, decimal> remaining, string action)
        {
            // Totals are kept per item code, ignoring case. Several order lines or request lines
            // for one code therefore merge into a single result entry.
            var work = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            if (requested == null || requested.Count == 0)
            {
                // Whole-document mode sums each code's remaining quantity. Codes whose remaining
                // quantity is zero or less on every line are left out.
                foreach (var l in lines)
                {
                    decimal max = remaining(l);
                    if (max > 0) work[l.ItemCode] = (work.ContainsKey(l.ItemCode) ? work[l.ItemCode] : 0) + max;
                }
            }
            else
            {
                foreach (var line in requested)
                {
                    if (string.IsNullOrWhiteSpace(line.ItemCode)) throw ApiException.BadRequest("Every line must carry an item code.");
                    if (line.Quantity <= 0) throw ApiException.BadRequest("Line quantity for item " + line.ItemCode + " must be positive.");
                    string code = line.ItemCode.Trim();
                    var matches = lines.Where(l => string.Equals(l.ItemCode, code, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (matches.Count == 0) throw ApiException.NotFound("OrderLine", line.ItemCode);
                    // The check runs on the running total for the code, not on each request line
                    // alone. For example, two lines for code A with 5 and 3 remaining allow 8. A
                    // request of A 4 then A 5 passes at 4 and throws at 9.
                    work[code] = (work.ContainsKey(code) ? work[code] : 0) + line.Quantity;
                    decimal max = matches.Sum(remaining);
                    if (work[code] > max)
                        throw ApiException.BadRequest(string.Format(
                            "Requested {0} quantity {1} on item {2} exceeds its remaining outstanding quantity {3}.",
                            action, work[code], code, max));
                }
            }
            // Returns one entry per item code that carries the summed quantity. The requested
            // quantity is not reduced; going over the limit throws instead.
            return work.Select(kvp => new LineQuantity { ItemCode = kvp.Key, Quantity = kvp.Value }).ToList();
        }

        /// <summary>The read-back of each line after processing: its total, and the
        /// difference from before = the quantity actually processed.</summary>
        private static LineQuantitiesResult Progress(string action, string documentNo,
            List<LineQuantity> restricted,
            List<POPStandardItemLine> before, List<POPStandardItemLine> after,
            Func<POPStandardItemLine, decimal> quantityOf)
        {
            var result = new LineQuantitiesResult { DocumentNo = documentNo, Action = action };
            foreach (var line in after)
            {
                // Before and after lines are paired by line identifier. A line with no earlier
                // match counts as starting from zero.
                POPStandardItemLine match = before.FirstOrDefault(p => p.POPOrderReturnLine.ToInt64(null) == line.POPOrderReturnLine.ToInt64(null));
                decimal beforeQty = match == null ? 0 : quantityOf(match);
                decimal afterQty = quantityOf(line);
                // The requested figure is per item code. Every line sharing a code shows the same
                // total.
                var req = restricted.FirstOrDefault(w => string.Equals(w.ItemCode, line.ItemCode, StringComparison.OrdinalIgnoreCase));
                // For example, a line of 10 with 4 processed before and 7 after reports Processed
                // 3 and Total 7.
                result.Lines.Add(new LineQuantityResult
                {
                    ItemCode = line.ItemCode,
                    LineQuantity = line.LineQuantity,
                    Requested = req?.Quantity ?? 0,
                    Processed = afterQty - beforeQty,
                    Total = afterQty
                });
            }
            result.TotalProcessed = result.Lines.Sum(line => line.Processed);
            return result;
        }

        /// <summary>
        /// Carries the resolved values from ResolveLines into the transaction. WarehouseItem is
        /// null for non-stock items, and a null UnitPrice means the default buying price is used.
        /// </summary>
        private class ResolvedPurchaseLine
        {
            public StockItem Item;
            public WarehouseItem WarehouseItem;
            public decimal Quantity;
            public decimal? UnitPrice;
        }
    }
}
