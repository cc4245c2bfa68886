/*
 * Exposes Sales Order Processing writes as static calls that either return result objects or throw
 * ApiException with a bad-request, not-found or conflict status. Creation validates the request,
 * builds the header and lines inside one PersistentObjectTransaction, commits, and only then
 * reloads the document to set the delivery address. Allocate, despatch and receive share one
 * pattern: snapshot the standard lines, work out per-item quantities, run the matching Helpers.SOP
 * call, then diff a fresh snapshot against the first one. Invoicing and posting scope a Sage
 * coordinator to a single document number. Warning exceptions are allowed only while a call runs,
 * through WithWarnings or explicit Add/Delete pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Sage.Accounting.Common;
using Sage.Accounting.CashBook;
using Sage.Accounting.Exceptions;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Accounting.SystemManager;
using Sage.Common.Data;
using Sage.ObjectStore;
using Draroro.Sage200.API.Models.SOP;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Models.SOP;

namespace Draroro.Sage200.API.Coordinators
{
    /// <summary>
    /// Coordinator for the Sales Order Processing document write API: create / update / acknowledge,
    /// allocate / despatch / receive, invoice / credit and post.
    /// </summary>
    public static class SalesDocumentCoordinator
    {
        // ----------------------------------------------------------------------------------------------
        //  CREATE
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Create a Sales Order in a single transaction:
        /// header (with TempDocumentNo) -> lines -> Lines.Find() -> CalculateValues() -> Post()
        /// -> next order number -> Update().
        /// </summary>
        public static string CreateOrder(SalesDocumentRequest request)
        {
            // All request checks and the customer lookup happen here, before any ledger or
            // transaction work starts. A bad request therefore fails without any write.
            var customer = ValidateAndResolveInputs(request);

            var sopLedger  = SOPLedgerFactory.Factory.Fetch();
            // A blank or missing warehouse is kept as null. This lets the order use its own
            // default warehouse, which is read again when the lines are resolved.
            var warehouse  = string.IsNullOrWhiteSpace(request.Warehouse)
                              ? null
                              : Resolve.Warehouse(request.Warehouse);

            string documentNo;

            using (var transaction = new PersistentObjectTransaction())
            {
                // Assigning the customer first means the document's defaults, such as its
                // warehouse, come from that customer. The request's warehouse only overrides them
                // when one was supplied.
                var order = new SOPOrder { Customer = customer };
                if (warehouse != null) order.Warehouse = warehouse;

                ApplyHeaderFields(order, request.CustomerDocumentNo, request.DocumentDate,
                                  request.RequestedDeliveryDate, request.PromisedDeliveryDate,
                                  request.AnalysisCodes);

                // The header is saved under its temporary number. The real order number is only
                // taken from the ledger after Post, at the end of the steps inside the
                // transaction.
                order.DocumentNo = order.TempDocumentNo;

                WithWarnings(order, HeaderWarnings, () => order.Update());

                // Lines are resolved inside the transaction. A missing item or warehouse throws
                // before Commit is reached, after the header has already been saved.
                AddLines(order, ResolveLines(request.Lines, warehouse ?? order.Warehouse));

                // Each line is posted as its own object in AddLines. The document's Lines
                // collection is found again so CalculateValues totals the lines just stored.
                order.Lines.Find();
                order.CalculateValues();

                WithWarnings(order, HeaderWarnings, () => order.Post());

                order.DocumentNo = sopLedger.GetNextOrderNumber();
                // This second Update stores the ledger number that replaced the temporary one. The
                // number is copied out below because the order object is not used after the
                // transaction.
                WithWarnings(order, HeaderWarnings, () => order.Update());

                documentNo = order.DocumentNo;

                transaction.Commit();
            }

            // The order is loaded again after the commit so that later work runs against the
            // committed document. The allocation lines are given its final document number.
            var reloadedOrder = Resolve.SalesOrder(documentNo);
            Helpers.SOP.ApplyDocumentNoToAllocationLines(reloadedOrder.SOPOrderReturn);

            // The delivery address is written after the commit, outside the transaction. If the
            // address update fails, the order still exists and its number is not returned.
            if (request.DeliveryAddress != null)
                UpdateDeliveryAddress(reloadedOrder, request.DeliveryAddress);

            return documentNo;
        }

        /// <summary>Create a Sales Return - same single-transaction flow as CreateOrder, confirming the return before posting.</summary>
        public static string CreateReturn(SalesDocumentRequest request)
        {
            // Validation, customer lookup and warehouse handling are the same as in CreateOrder.
            var customer = ValidateAndResolveInputs(request);

            var sopLedger = SOPLedgerFactory.Factory.Fetch();
            var warehouse = string.IsNullOrWhiteSpace(request.Warehouse)
                              ? null
                              : Resolve.Warehouse(request.Warehouse);

            string documentNo;

            using (var transaction = new PersistentObjectTransaction())
            {
                var sopReturn = new SOPReturn { Customer = customer };
                if (warehouse != null) sopReturn.Warehouse = warehouse;

                ApplyHeaderFields(sopReturn, request.CustomerDocumentNo, request.DocumentDate,
                                  request.RequestedDeliveryDate, request.PromisedDeliveryDate,
                                  request.AnalysisCodes);

                // As with orders, the header is first stored under the temporary number so the
                // lines can be posted against it.
                sopReturn.DocumentNo = sopReturn.TempDocumentNo;

                WithWarnings(sopReturn, HeaderWarnings, () => sopReturn.Update());

                AddLines(sopReturn, ResolveLines(request.Lines, warehouse ?? sopReturn.Warehouse));

                sopReturn.Lines.Find();
                sopReturn.CalculateValues();

                // The return is confirmed before it gets its ledger number. Post follows the
                // renumbering here, the reverse of CreateOrder, where Post comes before the number
                // is assigned.
                WithWarnings(sopReturn, HeaderWarnings, () => sopReturn.Confirm(true));

                sopReturn.DocumentNo = sopLedger.GetNextReturnNumber();
                WithWarnings(sopReturn, HeaderWarnings, () => sopReturn.Post());

                documentNo = sopReturn.DocumentNo;

                transaction.Commit();
            }

            // The return is fetched by its new number so the address is attached to the committed
            // document rather than the in-memory one.
            if (request.DeliveryAddress != null)
                UpdateDeliveryAddress(Resolve.SalesReturn(documentNo), request.DeliveryAddress);

            return documentNo;
        }

        // ----------------------------------------------------------------------------------------------
        //  VALIDATION / LINE PROCESSING
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Validates the incoming request and resolves the customer before anything is written.
        /// API semantics: a document with no lines is rejected.
        /// </summary>
        private static Customer ValidateAndResolveInputs(SalesDocumentRequest request)
        {
            // Every line is checked before the customer is looked up, so the first bad line in
            // request order decides the error message.
            if (request == null)                                                      throw ApiException.BadRequest("Request body is required.");
            if (request.Lines == null || request.Lines.Count == 0)                    throw ApiException.BadRequest("At least one line is required.");

            foreach (var line in request.Lines)
            {
                if (string.IsNullOrWhiteSpace(line.ItemCode))                         throw ApiException.BadRequest("ItemCode is required on every line.");
                // Both zero and negative quantities are rejected. For example, a line with
                // quantity 0 for item "A1" gives "Quantity on line A1 must be greater than zero."
                if (line.Quantity <= 0)                                               throw ApiException.BadRequest($"Quantity on line {line.ItemCode} must be greater than zero.");
            }

            var customer = Resolve.Customer(request.Customer);
            // A customer on hold is reported as a conflict rather than a bad request, because the
            // request itself is well formed.
            if (customer.OnHold)                                                            throw ApiException.Conflict($"Customer {customer.Reference} is on hold.");

            return customer;
        }

        /// <summary>
        /// Carries one resolved request line into AddLines. Warehouse holds the warehouse item for
        /// stock items and stays null for every other item type.
        /// </summary>
        private sealed class ResolvedLine
        {
            public StockItem     Item { get; set; }
            public WarehouseItem Warehouse { get; set; }
            public decimal       Quantity { get; set; }
            public decimal?      UnitPrice { get; set; }
        }

        /// <summary>
        /// Resolves every line's item and, for stock items, its warehouse item (the line's own warehouse,
        /// or the document's warehouse when the line has none).
        /// </summary>
        private static List<ResolvedLine> ResolveLines(List<SalesDocumentLine> lines, Warehouse fallbackWarehouse)
        {
            var resolved = new List<ResolvedLine>();
            foreach (var line in lines)
            {
                var item = Resolve.StockItem(line.ItemCode);
                WarehouseItem warehouseItem = null;

                // Only stock-type items get a warehouse item. Other item types are added without
                // one, and neither the line nor the document needs a warehouse for them.
                if (item.ItemType == StockItemTypeEnum.EnumStockItemTypeStock)
                {
                    var warehouse = !string.IsNullOrWhiteSpace(line.Warehouse)
                                      ? Resolve.Warehouse(line.Warehouse)
                                      : fallbackWarehouse;

                    // A line with its own warehouse uses it, otherwise the fallback is used. For
                    // example, with no line warehouse and a document that has none either, the
                    // call fails here.
                    if (warehouse == null)                                            throw ApiException.BadRequest($"No warehouse specified for item {line.ItemCode} and no default warehouse set for the document.");
                    warehouseItem = Resolve.WarehouseItem(warehouse, item);
                }

                resolved.Add(new ResolvedLine { Item = item, Warehouse = warehouseItem, Quantity = line.Quantity, UnitPrice = line.UnitPrice });
            }

            return resolved;
        }

        /// <summary>
        /// These warning types are allowed while each line is posted in AddLines.
        /// </summary>
        private static readonly Type[] StockWarnings = new[]
        {
            typeof(StockItemHoldingInsufficientException),
            typeof(Ex20319Exception),
            typeof(PriceAndDiscountHaveManualValuesException)
        };

        /// <summary>
        /// These warning types are allowed around every header Update, Post and Confirm in this
        /// class, and around the update made by Acknowledge.
        /// </summary>
        private static readonly Type[] HeaderWarnings = new[]
        {
            typeof(Ex20301Exception),
            typeof(Ex20235Exception),
            typeof(DeliveryDateIsEarlierThanOrderDateException),
            typeof(DeliveryDateIsInThePastException)
        };

        private static void AddLines(SOPOrderReturn document, List<ResolvedLine> lines)
        {
            // The counter is pre-incremented, so lines are numbered 1, 2, 3 in request order.
            // GetOrderLines later sorts by this number.
            short printSequence = 0;
            foreach (var resolved in lines)
            {
                var line = new SOPStandardItemLine { SOPOrderReturn = document, Item = resolved.Item };
                // The warehouse item is only assigned for stock items. A null Warehouse from
                // ResolveLines leaves the line's own value in place.
                if (resolved.Warehouse != null) line.WarehouseItem = resolved.Warehouse;

                line.LineQuantity = resolved.Quantity;
                // Without a price in the request the line keeps whatever selling price it has
                // already worked out. Setting one gives the line a manual price, and
                // PriceAndDiscountHaveManualValuesException is among the allowed warnings.
                if (resolved.UnitPrice.HasValue) line.UnitSellingPrice = resolved.UnitPrice.Value;
                line.PrintSequenceNumber = ++printSequence;

                // Posting each line on its own, with stock warnings allowed, lets a line with too
                // little stock still be saved.
                WithWarnings(line, StockWarnings, () => line.Post());
            }
        }

        // ----------------------------------------------------------------------------------------------
        //  HEADER FIELDS / OPTIONAL DETAILS
        // ----------------------------------------------------------------------------------------------

        private static void ApplyHeaderFields(
            SOPOrderReturn document,
            string customerDocumentNo,
            DateTime? documentDate,
            DateTime? requestedDeliveryDate,
            DateTime? promisedDeliveryDate,
            Dictionary<string, string> analysisCodes)
        {
            // In every field below, null means "leave unchanged". An empty string for
            // CustomerDocumentNo still overwrites the existing value.
            if (customerDocumentNo != null) document.CustomerDocumentNo = customerDocumentNo;

            if (documentDate.HasValue)           document.DocumentDate         = documentDate.Value;
            if (requestedDeliveryDate.HasValue)  document.RequestedDeliveryDate = requestedDeliveryDate.Value;
            if (promisedDeliveryDate.HasValue)   document.PromisedDeliveryDate  = promisedDeliveryDate.Value;

            if (analysisCodes != null)
            {
                foreach (var entry in analysisCodes)
                {
                    // Keys may be given with or without the prefix, in any case and with
                    // surrounding spaces. For example, " analysiscode7 " and "7" both write
                    // AnalysisCode7.
                    var name = entry.Key.Trim();
                    if (name.StartsWith("AnalysisCode", StringComparison.OrdinalIgnoreCase))
                        name = name.Substring("AnalysisCode".Length);

                    // Keys that are out of range or not numbers fail the whole call. For example,
                    // "AnalysisCode0", "21" and "Region" are all rejected, but keys handled
                    // earlier in the loop have already been set on the document.
                    if (!int.TryParse(name, out var number) || number < 1 || number > 20)
                        throw ApiException.BadRequest($"AnalysisCodes key '{entry.Key}' must be AnalysisCode1..AnalysisCode20 (or 1..20).");

                    // A null value clears the field by writing an empty string, so a caller can
                    // blank an analysis code.
                    document.Fields["AnalysisCode" + number.ToString()].Value = entry.Value ?? string.Empty;
                }
            }
        }

        // ----------------------------------------------------------------------------------------------
        //  HEADER UPDATE
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Header-only update of an existing Sales Order/Return. Rejected when the document is complete.
        /// </summary>
        public static void UpdateHeader(SOPOrderReturn document, SalesDocumentHeaderUpdate update)
        {
            // The editable check runs before the transaction opens, so a complete document is
            // rejected before anything is written.
            if (update == null) throw ApiException.BadRequest("Request body is required.");
            EnsureDocumentEditable(document);

            using (var transaction = new PersistentObjectTransaction())
            {
                // CreateOrder and CreateReturn use the same field rules, so a header update
                // accepts exactly the same analysis-code keys.
                ApplyHeaderFields(document, update.CustomerDocumentNo, update.DocumentDate,
                                  update.RequestedDeliveryDate, update.PromisedDeliveryDate,
                                  update.AnalysisCodes);

                WithWarnings(document, HeaderWarnings, () => document.Update());
                transaction.Commit();
            }

            // The address is written after the header transaction commits. An address failure
            // leaves the committed header changes in place.
            if (update.DeliveryAddress != null)
                UpdateDeliveryAddress(document, update.DeliveryAddress);
        }

        // ----------------------------------------------------------------------------------------------
        //  DELIVERY ADDRESS
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Insert or update the delivery address on a document. It is created on demand if it does not exist
        /// (the document is then switched off its invoice address); any field supplied replaces the existing
        /// value while omitted fields are left untouched.
        /// </summary>
        public static void UpdateDeliveryAddress(SOPOrderReturn document, DeliveryAddressUpdate address)
        {
            // Passing null directly is a bad request. The callers in this class only call this
            // method when an address was supplied.
            if (address == null) throw ApiException.BadRequest("DeliveryAddress is required.");
            EnsureDocumentEditable(document);

            CountryCode countryCode = null;
            // The country code is looked up before any write. An unknown code fails with both the
            // document and the address untouched.
            if (!string.IsNullOrEmpty(address.CountryCode))
            {
                countryCode = CountryCodeFactory.Factory.Fetch(address.CountryCode);
                if (countryCode == null) throw ApiException.NotFound("Unknown country code for delivery address", address.CountryCode);
            }

            // Filter to this document explicitly.
            var addresses = new SOPDocDelAddresses();
            // Only the first address record found for the document is used and updated.
            addresses.Query.Filters.Add(new Filter("SOPOrderReturn", document.SOPOrderReturn));
            addresses.Find();
            var record = addresses.First;

            if (record == null)
            {
                // Before the first delivery address is created, the document is switched off its
                // invoice address and saved. That happens even if the record update below then
                // fails.
                document.UseInvoiceAddress = false;
                document.Update();

                record = new SOPDocDelAddress();
                record.SOPOrderReturn  = document;
                record.UseInvoiceAddress = false;
            }

            // A null field is left as it is, while an empty string clears it. Country, the
            // free-text name, and CountryCode, the looked-up record, are set separately.
            if (address.Description  != null) record.Description  = address.Description;
            if (address.PostalName   != null) record.PostalName    = address.PostalName;
            if (address.AddressLine1 != null) record.AddressLine1  = address.AddressLine1;
            if (address.AddressLine2 != null) record.AddressLine2  = address.AddressLine2;
            if (address.AddressLine3 != null) record.AddressLine3  = address.AddressLine3;
            if (address.AddressLine4 != null) record.AddressLine4  = address.AddressLine4;
            if (address.City         != null) record.City          = address.City;
            if (address.County       != null) record.County        = address.County;
            if (address.Country      != null) record.Country       = address.Country;

            if (countryCode != null) record.CountryCode = countryCode;

            if (address.PostCode     != null) record.PostCode      = address.PostCode;
            if (address.Contact      != null) record.Contact       = address.Contact;
            if (address.TelephoneNo  != null) record.TelephoneNo   = address.TelephoneNo;
            if (address.FaxNo        != null) record.FaxNo         = address.FaxNo;
            if (address.EmailAddress != null) record.EmailAddress  = address.EmailAddress;
            if (address.TaxNo        != null) record.TaxNo         = address.TaxNo;

            record.Update();
        }

        // ----------------------------------------------------------------------------------------------
        //  ACKNOWLEDGE
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Acknowledges a Sales Order without printing (print status moved off "not printed").
        /// Idempotent: an order that is already acknowledged is left as it is.
        /// </summary>
        public static AcknowledgeResult Acknowledge(SOPOrder order)
        {
            // Acknowledging counts as editing, so an invoiced order gets a conflict here even if
            // it was acknowledged long ago.
            EnsureDocumentEditable(order);

            var result = new AcknowledgeResult { DocumentNo = order.DocumentNo };

            // Only an order in the not-printed state is changed. For any other status Acknowledged
            // is left unset and nothing is saved.
            if (order.DocumentPrintStatus == DocumentPrintStatusEnum.EnumDocumentPrintStatusNotPrinted)
            {
                // The print status is changed through its key rather than through the enum
                // property. The status is checked against the enum above.
                order.DocumentPrintStatusDbKey = new DbKey(1L);

                WithWarnings(order, HeaderWarnings, () => order.Update());
                result.Acknowledged = true;
            }

            // The status is read from a freshly loaded order so the result shows what was stored,
            // not the in-memory value.
            result.PrintStatus = Resolve.SalesOrder(order.DocumentNo).DocumentPrintStatus.ToString();
            return result;
        }

        // ----------------------------------------------------------------------------------------------
        //  ALLOCATE / DESPATCH
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Allocates stock to a Sales Order. Every line with quantity left to allocate is included when
        /// the request has no lines.
        /// </summary>
        public static LineQuantitiesResult Allocate(SOPOrder order, LineQuantitiesRequest request)
        {
            EnsureDocumentEditable(order);

            // This snapshot is the baseline for the result's before/after diff, so it must be
            // taken before the allocation.
            var linesBefore = GetOrderLines(order);
            // The quantity still open per line is ordered minus despatched minus allocated. For
            // example, 10 ordered, 3 despatched and 2 allocated leaves 5 to allocate.
            var requested   = MergeLineQuantities(
                request?.Lines, linesBefore,
                l => l.LineQuantity - l.DespatchReceiptQuantity - l.AllocatedQuantity);

            // This only fires when no body lines are given and no line has an open quantity. A
            // non-empty body always yields at least one entry or throws earlier.
            if (requested.Count == 0)
                throw ApiException.Conflict($"Order {order.DocumentNo} has no lines with quantity left to allocate.");

            // Each merged item code becomes one allocation request with the summed quantity.
            var toAllocate = requested
                .Select(w => new OrderLineToAllocate(0, w.ItemCode, w.Quantity))
                .ToList();

            using (var transaction = new PersistentObjectTransaction())
            {
                // The allocation runs in its own transaction and commits before the order is
                // loaded again for the after snapshot.
                Helpers.SOP.AllocateOrder(order, toAllocate);
                transaction.Commit();
            }

            return BuildLineQuantitiesResult(
                "Allocated", order.DocumentNo, requested,
                linesBefore, GetOrderLines(Resolve.SalesOrder(order.DocumentNo)),
                l => l.AllocatedQuantity);
        }

        /// <summary>
        /// Despatches allocated stock on a Sales Order. The order must have been acknowledged; every line with
        /// allocated quantity left to despatch is included when the request has no lines; traceable items are
        /// rejected; the date defaults to today. A Conflict is raised when nothing at all could be despatched.
        /// </summary>
        public static LineQuantitiesResult Despatch(SOPOrder order, LineQuantitiesRequest request)
        {
            EnsureDocumentEditable(order);

            // Despatch needs an acknowledged order. It checks the same not-printed status that
            // Acknowledge moves the order off.
            if (order.DocumentPrintStatus == DocumentPrintStatusEnum.EnumDocumentPrintStatusNotPrinted)
                throw ApiException.Conflict($"Order {order.DocumentNo} must be acknowledged before it can be despatched.");

            var linesBefore = GetOrderLines(order);

            foreach (var line in linesBefore)
            {
                // A traceable item blocks the call when no body lines are given, because it would
                // be defaulted in. It also blocks when the body names it. A traceable item left
                // out of a non-empty body does not block.
                if (line.Item != null && line.Item.IsItemTraceable &&
                    (request == null || request.Lines == null || request.Lines.Count == 0 ||
                     request.Lines.Any(l => string.Equals(l.ItemCode, line.ItemCode, StringComparison.OrdinalIgnoreCase))))
                    throw ApiException.Conflict($"Line {line.ItemCode} is serialised/batch-traceable and must be specified in the request as a per-serial or per-batch line, not a quantity.");
            }

            // The despatchable quantity per line is capped by what is allocated. For example, 10
            // ordered, 4 despatched and 8 allocated gives min(8, 6) = 6.
            var requested      = MergeLineQuantities(
                                  request?.Lines, linesBefore,
                                  l => Math.Min(l.AllocatedQuantity, l.LineQuantity - l.DespatchReceiptQuantity));

            if (requested.Count == 0)
                throw ApiException.Conflict($"Order {order.DocumentNo} has nothing allocated left to despatch.");

            var toShip = requested
                .Select(w => new OrderLineToShip { ItemCode = w.ItemCode, QuantityToShip = w.Quantity })
                .ToList();

            // An omitted date defaults to today, and the last argument is passed as true.
            Helpers.SOP.DespatchOrder(order, toShip, request?.Date ?? DateTime.Today, true);

            var result = BuildLineQuantitiesResult(
                "Despatched", order.DocumentNo, requested,
                linesBefore, GetOrderLines(Resolve.SalesOrder(order.DocumentNo)),
                l => l.DespatchReceiptQuantity);

            // The check runs on the actual before/after difference, because the helper can return
            // without despatching anything. The conflict is raised after the helper has already
            // run.
            if (result.TotalProcessed == 0)
                throw ApiException.Conflict($"Order {order.DocumentNo}: nothing could be despatched - stock on hand can't cover any of the requested lines. Ensure stock is received before calling despatch, or use a backorder endpoint instead.");

            return result;
        }

        // ----------------------------------------------------------------------------------------------
        //  RECEIVE (Sales Return)
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Receives stock into a Sales Return. Every line with quantity left to receive is included when the
        /// request has no lines. Application errors raised by the receipt are returned as a Conflict.
        /// </summary>
        public static LineQuantitiesResult Receive(SOPReturn sopReturn, LineQuantitiesRequest request)
        {
            EnsureDocumentEditable(sopReturn);

            // For a return the open quantity is ordered minus received. Allocation plays no part,
            // unlike Despatch.
            var linesBefore = GetOrderLines(sopReturn);
            var requested   = MergeLineQuantities(
                                request?.Lines, linesBefore,
                                l => l.LineQuantity - l.DespatchReceiptQuantity);

            if (requested.Count == 0)
                throw ApiException.Conflict($"Sales Return {sopReturn.DocumentNo} has nothing left to receive.");

            var toReceive = requested
                .Select(w => new OrderLineToShip { ItemCode = w.ItemCode, QuantityToShip = w.Quantity })
                .ToList();

            try
            {
                // An omitted date is passed on as DateTime.MinValue, not today as in Despatch.
                Helpers.SOP.ReceiveReturn(sopReturn, toReceive, request?.Date ?? DateTime.MinValue, true);
            }
            catch (ApplicationException ex)
            {
                // Only the message of the ApplicationException is passed on, returned with a
                // conflict status.
                throw ApiException.Conflict(ex.Message);
            }

            return BuildLineQuantitiesResult(
                "Received", sopReturn.DocumentNo, requested,
                linesBefore, GetOrderLines(Resolve.SalesReturn(sopReturn.DocumentNo)),
                l => l.DespatchReceiptQuantity);
        }

        // ----------------------------------------------------------------------------------------------
        //  INVOICE / CREDIT
        // ----------------------------------------------------------------------------------------------

        /// <summary>Invoice a single Sales Order.</summary>
        public static InvoiceResult Invoice(SOPOrder order, DateTime? date)
            => PrintInvCred(order, date, isInvoice: true);

        /// <summary>Credit a single Sales Return - same coordinator, scoped to the return's document no.</summary>
        public static InvoiceResult Credit(SOPReturn sopReturn, DateTime? date)
            => PrintInvCred(sopReturn, date, isInvoice: false);

        private static InvoiceResult PrintInvCred(SOPOrderReturn document, DateTime? date, bool isInvoice)
        {
            var result = new InvoiceResult { DocumentNo = document.DocumentNo };

            // The coordinator is created per call and disposed in the finally block, together with
            // removing the warning registered on it.
            var coordinator = new SOPPrintInvCredCoordinator();

            // The trailing payment warning is allowed for the duration of the run and removed afterwards.
            var allowableWarnings            = Sage.Accounting.Application.AllowableWarnings;
            // Ex20394Exception is allowed only for this coordinator during the run.
            // FormatRejectedItem reports this same warning when a rejected item needs payment
            // advice.
            allowableWarnings.Add(coordinator, typeof(Ex20394Exception));
            try
            {
                // After clearing the criteria, the order range is narrowed to a single document
                // number, so only this order or return is picked up.
                coordinator.ClearCriteria();
                coordinator.DoPrintInvoices   = isInvoice;
                coordinator.InvoiceCreditDate = date ?? DateTime.Today;
                coordinator.OrderNumberFrom   = document.DocumentNo;
                coordinator.OrderNumberTo     = document.DocumentNo;

                try
                {
                    // This exception is swallowed on purpose. Whatever the coordinator prepared or
                    // rejected before it was thrown is still read below, and an empty outcome
                    // becomes the conflict further down.
                    coordinator.PrepareInvoiceCreditsToPrint(false);
                }
                catch (PaymentCloudUnexpectedException)
                {
                    // Ignored: the invoice/credit outcome is read from the coordinator below.
                }

                foreach (SOPInvCredPreparedItem item in coordinator.PreparedItems)
                {
                    var posted = new SOPInvoiceCredit();
                    // Each prepared item is read back by its invoice/credit id so the summary
                    // shows stored values.
                    posted.Read((DbKey)item.InvoiceCreditID);
                    result.InvoiceCredits.Add(FormatInvoiceCredit(posted));
                }

                foreach (var entry in coordinator.RejectedItems)
                    result.Rejected.Add(FormatRejectedItem(entry as SOPInvCredRejectedItem) ?? entry.ToString());
            }
            finally
            {
                allowableWarnings.Delete(coordinator, typeof(Ex20394Exception));
                coordinator.Dispose();
            }

            // This runs after the finally block, so the warning has already been removed and the
            // coordinator disposed when the conflict is thrown.
            if (result.InvoiceCredits.Count == 0)
            {
                // Nothing eligible was produced: the request is valid but the document's state doesn't allow it.
                string reason = result.Rejected.Count > 0
                    ? $"Sage rejected the {(isInvoice ? "invoice" : "credit")} request: " + string.Join("; ", result.Rejected)
                    : $"No electronic {(isInvoice ? "invoice" : "credit")} was produced for order {document.DocumentNo}. " +
                      $"Possible causes: there is nothing despatched/received to {(isInvoice ? "invoice" : "credit")} yet, " +
                      $"or an {(isInvoice ? "invoice" : "credit")} already exists for this order.";

                // With rejections, the reasons are joined with "; ". Without any, a generic
                // message is built from the document number, for example "No electronic invoice
                // was produced for order X."
                throw new ApiException(HttpStatusCode.Conflict, reason);
            }

            return result;
        }

        private static string FormatRejectedItem(SOPInvCredRejectedItem item)
        {
            // Returning null on a null item is what lets the caller fall back to ToString.
            if (item == null) return null;

            var reasons = new List<string>();

            // Document numbers are joined with ", " and then form one reason among the others.
            if (item.DocumentNoList != null && item.DocumentNoList.Count > 0)
                reasons.Add(string.Join(", ", item.DocumentNoList.Cast<object>().Select(o => o.ToString())));

            if (item.UnpostedPayments)
                reasons.Add("trailing payment/loan advice required - set Ex20394Exception to warnSilentLog");

            if (!string.IsNullOrEmpty(item.NegativeSummaryTaxCode))
                reasons.Add($"negative amount received for tax code {item.NegativeSummaryTaxCode}");

            // Reasons are joined with "; ". An item with none of the three flags set still reports
            // "unknown reason" rather than an empty string.
            return reasons.Count > 0 ? string.Join("; ", reasons) : "unknown reason";
        }

        private static InvoiceCreditSummary FormatInvoiceCredit(SOPInvoiceCredit posted)
        {
            return new InvoiceCreditSummary
            {
                SOPInvoiceCreditID = posted.SOPInvoiceCredit == null || posted.SOPInvoiceCredit.IsNull ? 0L
                                      : posted.SOPInvoiceCredit.ToInt64(null),
                DocumentNo = posted.DocumentNo,
                Type       = posted.InvoiceCreditType.ToString(),
                Status     = posted.DocumentStatus.ToString(),
                NetValue   = posted.InvoicedNetValue,
                TaxValue   = posted.InvoicedTaxValue,
                GrossValue = posted.InvoicedGrossValue
            };
        }

        // ----------------------------------------------------------------------------------------------
        //  POST
        // ----------------------------------------------------------------------------------------------

        /// <summary>
        /// Posts the Sales Invoices / Credit Notes raised against a Sales Order/Return that are not yet complete,
        /// using <see cref="SOPPostInvCredCoordinator"/> scoped to the one document. Each posted document reports
        /// its sales ledger URN; any other reports the coordinator's messages as its error.
        /// </summary>
        public static PostResult Post(SOPOrderReturn document)
        {
            // Any document that is not an SOPReturn is treated as an invoice, which picks the
            // selector type below.
            bool isInvoice = !(document is SOPReturn);

            // Complete invoices and credits are left out before posting. The list built here is
            // the set reported back, whatever the coordinator itself selects.
            var invoiceCredits = GetInvoiceCredits(document)
                .Where(ic => ic.DocumentStatus != DocumentStatusEnum.EnumDocumentStatusComplete)
                .ToList();

            // An empty list is a conflict before the coordinator is created. Only invoices and
            // credits that are not yet complete count.
            if (invoiceCredits.Count == 0)
                throw ApiException.Conflict($"Order {document.DocumentNo} has no electronic {(isInvoice ? "invoice" : "credit")} in the confirmed state to post - only those are posted after the originating order is confirmed (see POST .../acknowledge).");

            var result      = new PostResult { DocumentNo = document.DocumentNo };

            using (var coordinator = new SOPPostInvCredCoordinator())
            {
                coordinator.SelectorType     = isInvoice ? SOPPostInvCredSelectorTypeEnum.Invoices
                                                          : SOPPostInvCredSelectorTypeEnum.Credits;
                // SingleDocumentNo scopes the coordinator to this order or return. The three
                // populate and post calls below are made in this order.
                coordinator.SingleDocumentNo = document.DocumentNo;

                coordinator.PopulateOrderList();
                coordinator.PopulateInvoiceCreditItems();
                coordinator.PostInvoiceCredits();

                var containerMessages = new List<string>();
                // Exception messages are gathered across all the coordinator's items, not per
                // document. Every document that did not post gets the same joined text.
                foreach (SOPPostInvoiceCreditItem item in coordinator.InvoiceCreditItems)
                {
                    if (!string.IsNullOrEmpty(item.ExceptionMessage))
                        containerMessages.Add(item.ExceptionMessage);
                }

                foreach (var invoiceCredit in invoiceCredits)
                {
                    var reloaded = new SOPInvoiceCredit();
                    // Each document is read again after posting, because only its stored status
                    // shows whether posting took effect.
                    reloaded.Read(invoiceCredit.SOPInvoiceCredit);

                    var item = new PostedInvoiceCredit
                    {
                        DocumentNo = reloaded.DocumentNo,
                        Type       = reloaded.InvoiceCreditType.ToString(),
                        Status     = reloaded.DocumentStatus.ToString(),
                        GrossValue = reloaded.InvoicedGrossValue
                    };

                    // A posted document gets the URN of its ledger entry, which is 0 if none is
                    // found. Any other document gets the collected messages or the fixed fallback
                    // text.
                    if (reloaded.DocumentStatus == DocumentStatusEnum.EnumDocumentStatusComplete)
                        item.URN = GetPostedSalesAccountEntryUrn(document.Customer, reloaded.DocumentNo);
                    else
                        item.Error = containerMessages.Count > 0 ? string.Join("; ", containerMessages)
                                                                 : "The posting journal entries were cancelled - this usually means the General Ledger period is closed for the document's date.";

                    result.Posted.Add(item);
                }
            }

            return result;
        }

        private static List<SOPInvoiceCredit> GetInvoiceCredits(SOPOrderReturn document)
        {
            var invoiceCredits = new SOPInvoiceCredits();
            // Filtering by the document's key returns every invoice and credit raised against it,
            // including complete ones. Post filters those out.
            invoiceCredits.Query.Filters.Add(new Filter("SOPOrderReturn", document.SOPOrderReturn));
            invoiceCredits.Find();

            return invoiceCredits.Cast<SOPInvoiceCredit>().ToList();
        }

        private static long GetPostedSalesAccountEntryUrn(Customer customer, string invoiceCreditDocumentNo)
        {
            var entries = PostedSalesAccountEntriesFactory.Factory.CreateNew();
            // Entries are matched on customer and on MatchedToRef equal to the invoice/credit
            // number, sorted by AccountingDate with the flag false, and the first is taken.
            entries.Query.Filters.Add(new Filter("Customer",       customer));
            entries.Query.Filters.Add(new Filter("MatchedToRef",   invoiceCreditDocumentNo));
            entries.Query.Sorts.Add(new Sort("AccountingDate", false));
            entries.Find();

            var entry = entries.First;
            if (entry != null)
                return entry.URN;

            // Returning 0 rather than throwing lets Post report the document as posted even when
            // no ledger entry matches.
            return 0;
        }

        // ----------------------------------------------------------------------------------------------
        //  DOCUMENT STATE
        // ----------------------------------------------------------------------------------------------

        /// <summary>Check run before a document is changed: a complete document can no longer be edited (Conflict).</summary>
        private static void EnsureDocumentEditable(SOPOrderReturn document)
        {
            // Allocate, Despatch, Receive, Acknowledge, UpdateHeader and UpdateDeliveryAddress
            // call this check. Invoice, Credit and Post do not.
            if (document.DocumentStatus == DocumentStatusEnum.EnumDocumentStatusComplete)
                throw ApiException.Conflict($"Order/return {document.DocumentNo} is invoiced and can no longer be edited via this API.");
        }

        private static List<SOPStandardItemLine> GetOrderLines(SOPOrderReturn order)
        {
            var lines = new SOPStandardItemLines();
            // Only standard lines are returned, sorted by print sequence. Each call runs a fresh
            // query, so before and after snapshots show stored state.
            lines.Query.Filters.Add(new Filter("SOPOrderReturn", order.SOPOrderReturn));
            lines.Query.Filters.Add(new Filter("LineType", LineTypeEnum.EnumLineTypeStandard));
            lines.Query.Sorts.Add(new Sort("PrintSequenceNumber", true));
            lines.Find();

            return lines.Cast<SOPStandardItemLine>().ToList();
        }

        // ----------------------------------------------------------------------------------------------
        //  LINE QUANTITIES (allocate / despatch / receive - body parsing + result shape)
        // ----------------------------------------------------------------------------------------------

        private static List<LineQuantity> MergeLineQuantities(
            List<LineQuantity> lines,
            List<SOPStandardItemLine> available,
            Func<SOPStandardItemLine, decimal> quantityOf)
        {
            // No usable body lines => default to every line with quantity left to process (the body is optional).
            if (lines == null || lines.Count == 0)
            {
                // On the default path, lines with the same item code, compared without regard to
                // case, are summed. For example, two "WIDGET" lines with 3 and 2 open give one
                // entry of 5, and lines with 0 or less are skipped.
                var defaulted = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
                foreach (var line in available)
                {
                    var qty = quantityOf(line);
                    if (qty <= 0) continue;

                    defaulted[line.ItemCode] = (defaulted.ContainsKey(line.ItemCode) ? defaulted[line.ItemCode] : 0m) + qty;
                }

                return defaulted.Select(w => new LineQuantity { ItemCode = w.Key, Quantity = w.Value }).ToList();
            }

            // Body lines are validated and trimmed, and duplicates are summed. For example, "a1" ×
            // 2 plus "A1 " × 3 give one entry of 5, keyed by the first spelling seen.
            var merged = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line.ItemCode))                       throw ApiException.BadRequest("ItemCode is required on every line.");
                if (line.Quantity <= 0)                                             throw ApiException.BadRequest($"Quantity on line {line.ItemCode} must be greater than zero.");
                // A code that matches no standard line on the document is reported as not found.
                // The whole request fails before any quantity is processed.
                if (!available.Any(l => string.Equals(l.ItemCode, line.ItemCode.Trim(), StringComparison.OrdinalIgnoreCase)))
                                                                                    throw ApiException.NotFound("Item on order/return", line.ItemCode);

                merged[line.ItemCode.Trim()] = (merged.ContainsKey(line.ItemCode.Trim()) ? merged[line.ItemCode.Trim()] : 0m) + line.Quantity;
            }

            return merged.Select(w => new LineQuantity { ItemCode = w.Key, Quantity = w.Value }).ToList();
        }

        private static LineQuantitiesResult BuildLineQuantitiesResult(
            string action,
            string documentNo,
            List<LineQuantity> requested,
            List<SOPStandardItemLine> before,
            List<SOPStandardItemLine> after,
            Func<SOPStandardItemLine, decimal> quantityOf)
        {
            // The result is built from the after snapshot, so lines that appear only in the after
            // snapshot are listed too.
            var result = new LineQuantitiesResult { DocumentNo = documentNo, Action = action };

            foreach (var line in after)
            {
                // Before/after snapshots are matched by line id.
                var previous = before.FirstOrDefault(l => l.SOPOrderReturnLine.ToInt64(null) == line.SOPOrderReturnLine.ToInt64(null));
                // A line with no match in the before snapshot counts as starting from 0, so all of
                // its quantity shows as processed.
                decimal found = previous == null ? 0m : quantityOf(previous);

                // The requested quantity is found by item code. Two lines of one item both show
                // the full merged request, not a share of it.
                var request = requested.FirstOrDefault(w => string.Equals(w.ItemCode, line.ItemCode, StringComparison.OrdinalIgnoreCase));

                result.Lines.Add(new LineQuantityResult
                {
                    ItemCode     = line.ItemCode,
                    LineQuantity = line.LineQuantity,
                    Requested    = request == null ? 0m : request.Quantity,
                    Processed    = quantityOf(line) - found,
                    Total        = quantityOf(line)
                });
            }

            // Despatch uses this sum to decide whether anything happened at all.
            result.TotalProcessed = result.Lines.Sum(nr => nr.Processed);
            return result;
        }

        /// <summary>
        /// Executes <paramref name="action"/> with <paramref name="warnings"/> registered as allowable warnings
        /// on <paramref name="target"/>, removing them again afterwards.
        /// </summary>
        /// <param name="target">The business object on which to register the warnings.</param>
        /// <param name="warnings">The warning exception types to allow.</param>
        /// <param name="action">The work to run while the warnings are allowed.</param>
        public static void WithWarnings(object target, Type[] warnings, Action action)
        {
            // Warnings are registered on the given object, so they only cover operations on that
            // object and not on others created inside the action.
            foreach (var warning in warnings)
                Sage.Accounting.Application.AllowableWarnings.Add(target, warning);

            // The finally block removes every warning even when the action throws, so later calls
            // on the same object raise them normally again.
            try { action(); }
            finally
            {
                foreach (var warning in warnings)
                    Sage.Accounting.Application.AllowableWarnings.Delete(target, warning);
            }
        }
    }
}
