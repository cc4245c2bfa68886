using System;
using System.Collections.Generic;
using Sage.Accounting.CashBook;
using Sage.Accounting.Common;
using Sage.Accounting.Exceptions;
using Sage.Accounting.Exceptions.CashBook;
using Sage.Accounting.Exceptions.Commercials;
using Sage.Accounting.Exceptions.GeneralLedger;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Common.Data;
using Sage.ObjectStore;
using Draroro.Sage200.Helpers;

namespace Draroro.Sage200.Harness
{
    /// <summary>
    /// Sage 200 Function to print invoices of a sales order and verify the invoice address.
    /// The invoice address is expected to match the delivery address of the order or,
    /// when there is none, the main address of the customer.
    /// </summary>
    public class InvoiceAddressOverrideTestFunction : ConsoleFunction
    {
        /// <summary>
        /// Count invalid invoice addresses.
        /// </summary>
        private int _countInvalidInvoiceAddresses;

        /// <summary>
        /// Implement console function.
        /// </summary>
        /// <param name="Arguments">
        /// Arg-0: Order Number
        /// Arg-1: "print" to print only, otherwise the order is despatched before printing.
        /// Return: -
        /// </param>
        public override void Start(string[] Arguments)
        {
            // Assert: Missing arguments
            if (Arguments == null || Arguments.Length == 0)
            {
                // Only a missing order number is rejected here; a missing second argument means
                // despatch mode.
                throw new System.Data.DataException("Error processing command: Missing arguments");
            }

            // Get SO number
            string documentNumber = Arguments[0];
            // Get despatch mode
            bool despatchOrder = Arguments.Length < 2 || Arguments[1].ToLower() != "print";

            // Get Sales Order
            SOPOrders orders = new SOPOrders();
            // The filter matches on document number only; if several orders share it, only the
            // first found is checked.
            orders.Query.Filters.Add(new Filter(SOPOrder.FIELD_DOCUMENTNO, documentNumber));
            orders.Find();
            SOPOrder order = orders.First;
            // Assert: Exist?
            if (order == null)
            {
                // Thrown before anything is despatched or printed, so an unknown order number
                // changes no data.
                throw new ApplicationException("Order " + documentNumber + " not found");
            }

            // Log
            Log.Info(string.Format("order found: {0}, dbKey: {1}, account: {2}, type: {3}, stats: {4} {5}",
                order.DocumentNo, order.SOPOrderReturn, order.Customer.Reference, order.CustomerType, order.DocumentStatus, order.DocumentPrintStatus));

            // Get delivery address
            CashAcctInvoiceAddresses deliveryAddresses = new CashAcctInvoiceAddresses();
            // The override address is keyed by the order's SOPOrderReturn key, not by the document
            // number. If several records exist, only the first is compared.
            deliveryAddresses.Query.Filters.Add(new Filter(CashAcctInvoiceAddress.FIELD_SOPORDERRETURNDBKEY, order.SOPOrderReturn));
            deliveryAddresses.Find();
            CashAcctInvoiceAddress deliveryAddress = deliveryAddresses.First;
            // Both branches fill exactly nine lines in the same order: name, four address lines,
            // city, county, post code and country. The line-by-line comparison below relies on
            // that.
            string[] deliveryAddressLines;
            // When available: take delivery address
            if (deliveryAddress != null)
            {
                // ToLines trims values and turns null into empty text. A null field and a blank
                // field therefore compare as equal, and so do values that differ only in leading
                // or trailing spaces.
                deliveryAddressLines = ToLines(
                    deliveryAddress.PostalName, deliveryAddress.AddressLine1, deliveryAddress.AddressLine2, deliveryAddress.AddressLine3,
                    deliveryAddress.AddressLine4, deliveryAddress.City, deliveryAddress.County, deliveryAddress.PostCode, deliveryAddress.Country);
                // Log
                Log.Info("delivery address: " + ToLineString(deliveryAddressLines));
            }
            // Otherwise take address of account main address
            else
            {
                // In the fallback the customer's Name stands in the postal name line, so the
                // invoice's postal name is expected to equal the account name.
                Customer customer = order.Customer;
                deliveryAddressLines = ToLines(customer.Name,
                    customer.MainAddress.AddressLine1,
                    customer.MainAddress.AddressLine2,
                    customer.MainAddress.AddressLine3,
                    customer.MainAddress.AddressLine4,
                    customer.MainAddress.City,
                    customer.MainAddress.County,
                    customer.MainAddress.PostCode,
                    customer.MainAddress.Country);
                // Log
                Log.Info("customer address: " + ToLineString(deliveryAddressLines));
            }

            // Condition: Despatch order?
            if (despatchOrder)
            {
                // Condition: Print status is of status 'Not Printed'.
                if (order.DocumentPrintStatus == DocumentPrintStatusEnum.NotPrinted)
                {
                    // Set print status to status printing.
                    order.DocumentPrintStatusDbKey = (DbKey)1L;
                    // The status change is saved before DespatchAll runs, so despatch works on the
                    // stored order with the new print status.
                    order.Update();
                    // Log
                    Log.Info("set status printing");
                }

                // Despatch sales order
                int despatchCount = SOP.DespatchAll(order);
                // Log
                Log.Info(string.Format("despatched lines: {0}", despatchCount));
            }
            // Print order
            List<DbKey> invoiceCreditsIds = CreateSalesOrderInvoice(order);
            // Assert: no invoice credit created
            Assert(invoiceCreditsIds.Count > 0,
                string.Format("unable to create invoice for order number {1}, invoices: {0}",
                    invoiceCreditsIds.Count, order.DocumentNo));

            // Iterate invoice credit IDs.
            foreach (DbKey dbKey in invoiceCreditsIds)
            {
                // Each invoice is read again by its key, because the coordinator that produced the
                // keys has already been disposed.
                SOPInvoiceCredit invoiceCredit = new SOPInvoiceCredit();
                invoiceCredit.Read(dbKey);
                SOPInvCredAddress invoiceCreditAddress = invoiceCredit.SOPInvCredAddress;
                // Built from the same nine fields in the same order as the expected lines, so the
                // same index means the same field on both sides.
                string[] invoiceAddressLines = ToLines(
                    invoiceCreditAddress.PostalName, invoiceCreditAddress.AddressLine1, invoiceCreditAddress.AddressLine2, invoiceCreditAddress.AddressLine3,
                    invoiceCreditAddress.AddressLine4, invoiceCreditAddress.City, invoiceCreditAddress.County, invoiceCreditAddress.PostCode, invoiceCreditAddress.Country);
                // Log
                Log.Info(string.Format("invoice {0}, dbKey: {1}, "+
                    "sales order dbKey: {2}, customer reference: {3}",
                    invoiceCredit.DocumentNo, invoiceCredit.SOPInvoiceCredit,
                    invoiceCredit.SOPOrderReturnDbKey == null ? "<null>" : invoiceCredit.SOPOrderReturnDbKey.ToString(),
                    invoiceCredit.SecondReference));
                // Log
                Log.Info("invoice address: " + ToLineString(invoiceAddressLines));

                // Check whether delivery address and invoice address match.
                for (int line = 0; line < deliveryAddressLines.Length; line++)
                {
                    // Perform assert.
                    Assert(string.Equals(deliveryAddressLines[line], invoiceAddressLines[line]),
                        string.Format("invalid invoice addresss: line: {0}, actual: {1}, expected: {2}",
                            line, invoiceAddressLines[line], deliveryAddressLines[line]));
                }
            }

            // Condition: Any invalid addresses
            if (_countInvalidInvoiceAddresses > 0)
            {
                // Signal error.
                throw new ApplicationException(string.Format("{0} invalid invoice addresses", _countInvalidInvoiceAddresses));
            }
            // Reached only when an invoice was created and every compared line matched.
            Log.Info("done");
        }

        /// <summary>
        /// Create an Invoice for the Sales Order and return the invoice IDs.
        /// </summary>
        /// <param name="order">order</param>
        /// <returns>sales order invoice IDs</returns>
        private static List<DbKey> CreateSalesOrderInvoice(SOPOrder order)
        {
            // The list lives outside the try so the collected keys survive the finally block. It
            // stays empty when every invoice is rejected.
            List<DbKey> invoiceCreditIDs = new List<DbKey>();
            // This same instance is the key for the allowable warning, so the finally block
            // removes the warning with exactly this object before disposing it.
            SOPPrintInvCredCoordinator invCredPrintCoordinator = new SOPPrintInvCredCoordinator();
            // Set warning to be allowed so that message box would not appear during
            // tests.
            Sage.Accounting.Application.AllowableWarnings.Add(invCredPrintCoordinator, typeof(Ex20394Exception));
            // Set up coordinator for printing documents.
            try
            {
                invCredPrintCoordinator.DoPrintInvoices = true;
                invCredPrintCoordinator.InvoiceCreditDate = Sage.Common.Clock.Today;
                // From and To are both set to this order's number, which limits preparation to
                // this single order.
                invCredPrintCoordinator.OrderNumberFrom = order.DocumentNo;
                invCredPrintCoordinator.OrderNumberTo = order.DocumentNo;

                // Condition: may fail if using UseBuiltInPayControl.. ignore
                try
                {
                    // Only PaymentCloudUnexpectedException is swallowed, so prepared and rejected
                    // items are still read afterwards. Any other exception passes through the
                    // finally block to the caller.
                    invCredPrintCoordinator.PrepareInvoiceCreditsToPrint(false);
                }
                catch (PaymentCloudUnexpectedException)
                {
                }

                // Iterate the prepared items
                foreach (SOPInvCredPreparedItem preparedItem in invCredPrintCoordinator.PreparedItems)
                {
                    // Collect
                    invoiceCreditIDs.Add(preparedItem.InvoiceCreditID);
                }

                // Iterate the rejected items
                foreach (SOPInvCredRejectedItem rejectedItem in invCredPrintCoordinator.RejectedItems)
                {
                    // Log
                    Log.Error(string.Format("error printing invoice: {0}, {1}, {2}",
                        rejectedItem.InvoiceCredit, rejectedItem.TotalsException, rejectedItem.UnpostedPayments));
                }
            }
            // Ensure
            finally
            {
                // Remove warning to be allowed
                Sage.Accounting.Application.AllowableWarnings.Delete(invCredPrintCoordinator,
                    typeof(Ex20394Exception));
                // Dispose
                invCredPrintCoordinator.Dispose();
            }

            // An empty list is not an error here; the caller records it as one failed assert.
            return invoiceCreditIDs;
        }

        /// <summary>
        /// Assert a condition and count the failures.
        /// </summary>
        private void Assert(bool success, string message)
        {
            // Condition: assertion match
            if (success)
            {
                // Log
                Log.Info("assert ok for: " + message);
            }
            // assertion failed
            else
            {
                // Count
                _countInvalidInvoiceAddresses++;

                // Log
                Log.Error("assert failed for: " + message);
            }
        }

        /// <summary>
        /// Assign empty lines
        /// </summary>
        /// <param name="values">lines</param>
        /// <returns>cleansed lines</returns>
        private static string[] ToLines(params string[] values)
        {
            // Iterate lines
            for (int line = 0; line < values.Length; line++)
            {
                // Fix empty lines
                values[line] = (values[line] ?? string.Empty).Trim();
            }

            // Return lines
            return values;
        }

        /// <summary>
        /// Convert lines to html like string.
        /// </summary>
        /// <param name="lines">lines</param>
        /// <returns>lines joined by '<br />'</returns>
        private static string ToLineString(string[] lines)
        {
            // Used for logging only. Empty lines give adjacent separators, e.g. "A<br /><br />B"
            // for lines A, empty, B.
            return string.Join("<br />", lines);
        }
    }
}
