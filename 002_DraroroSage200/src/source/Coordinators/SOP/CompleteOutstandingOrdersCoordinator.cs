/*
 * Completes released sales orders whose required date falls on or before a cutoff, as a job that
 * reports progress. Process calls the inherited Run and then returns the Errors list that Execute
 * replaces and fills. Execute fetches the orders through FetchOrders and handles them one at a
 * time. An order numbered "SYSTEM" is cancelled outright. For other orders, lines with nothing
 * despatched are cancelled, other lines are cut back to the despatched quantity, remaining lines
 * are invoiced and posted through Helpers.SOP, and an order left with no lines is cancelled. An
 * ApplicationException on one order is recorded and the loop moves on to the next order.
 */
using Sage.Accounting;
using Sage.Accounting.Common;
using Sage.Accounting.Exceptions;
using Sage.Accounting.Invoicing;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Common.Data;
using Sage.Data;
using Sage.ObjectStore;
using System;
using System.Collections.Generic;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinators.SOP
{
    using static Sage.Accounting.Application;

    /// <summary>
    /// Inherits progress scopes, cancellation checks, allowable warnings and the Errors list from
    /// ProgressCoordinator.
    /// </summary>
    public class CompleteOutstandingOrdersCoordinator : ProgressCoordinator
    {
        #region Variables

        /// <summary>
        /// Upper bound for an order's RequiredDate, set once in the constructor and read by
        /// Execute.
        /// </summary>
        private DateTime cutoffDate;

        #endregion Variables

        #region Constructor

        /// <summary>
        /// Only stores the cutoff; no orders are read until Process runs.
        /// </summary>
        public CompleteOutstandingOrdersCoordinator(DateTime Date)
        {
            cutoffDate = Date;
        }

        #endregion Constructor

        /// <summary>
        /// Title shown by the base coordinator for this job.
        /// </summary>
        protected override string Title
        {
            get { return "SOP Orders to Invoice"; }
        }

        /// <summary>
        /// Returns the same list instance that Execute assigned to Errors, so the caller sees every
        /// order that failed with an ApplicationException.
        /// </summary>
        public List<GenericError> Process()
        {
            base.Run();

            return Errors;
        }

        /// <summary>
        /// Public and static, so callers can preview the same set of orders without running the
        /// job; for a cutoff of 31 March, an order required on 31 March is included but one
        /// required on 1 April is not.
        /// </summary>
        public static SOPOrders FetchOrders(DateTime Date)
        {
            SOPOrders _orders = new SOPOrders();
            _orders.Query.Filters.Add(new Filter("DocumentStatus", DocumentStatusEnum.Released));
            _orders.Query.Filters.Add(new Filter("DocumentType", SOPDocumentTypeEnum.SaleOrder));
            _orders.Query.Filters.Add(new Filter("RequiredDate", FilterOperator.LessThanOrEqualTo, Date));
            // Sorting by the internal SOPOrderReturn key keeps the processing order stable from
            // run to run.
            _orders.Query.Sorts.Add(new Sort("SOPOrderReturn", true));

            // Runs the query against the database; the returned collection is already populated.
            _orders.Find();

            return _orders;
        }

        protected override void Execute()
        {
            // A fresh list on every run, so errors from an earlier run on the same instance are
            // dropped.
            List<GenericError> _errors = new List<GenericError>();
            base.Errors = _errors;
            // Counts orders started, which is what the cancellation check reports as progress.
            Int32 OrderCount = 0;

            SOPOrders _orders = FetchOrders(cutoffDate);

            Log.Info(string.Format("{0} orders found which required date should be before <{1}>", _orders.Count, cutoffDate.ToShortDateString()));

            // Create summary.
            using (ProgressScope scope = base.CreateScope())
            {
                // The progress bar is sized to the number of orders found, one increment per
                // order.
                scope.Show(_orders.Count, "Completing Outstanding Orders...");

                foreach (SOPOrder _order in _orders)
                {
                    // Checked before each order is touched, so a cancellation stops the job
                    // between orders and never part way through one.
                    base.ThrowIfCancelled(OrderCount, _orders.Count);

                    scope.Increment();
                    scope.Pump();

                    OrderCount++;

                    Log.Info("Order: " + _order.DocumentNo + " - Starting Process...");

                    try
                    {
                        // These orders are not trimmed or invoiced; a fresh SOPOrder is read by
                        // its key and cancelled as a whole.
                        if (_order.DocumentNo == "SYSTEM")
                        {
                            SOPOrder OrderToCancel = new SOPOrder();
                            OrderToCancel.Read(_order.SOPOrderReturn);
                            OrderToCancel.Cancel();
                        }
                        else
                        {
                            // Fetch Order Lines which match the channel we are trying to complete.
                            SOPOrderReturnLines SOPOrderLines = new SOPOrderReturnLines();

                            SOPOrderLines.Query.Filters.Add(new Filter("OrderReturn", _order.SOPOrderReturn));
                            // Lines of product class "OSC" are left out here and again in the
                            // invoicing query, so they are never adjusted or cancelled by this
                            // job.
                            SOPOrderLines.Query.Filters.Add(new Filter("ProductClass", FilterOperator.NotEqualTo, "OSC") { BoundParameter = false });
                            SOPOrderLines.Find();

                            Log.Info(string.Format("{0} Order Lines Found! Starting Process on each Order Line", SOPOrderLines.Count));

                            // Lines with no despatch are collected here and only cancelled after
                            // every line has been looked at, so the loop never changes what it is
                            // still iterating.
                            List<SOPOrderReturnLine> _completeLines = new List<SOPOrderReturnLine>();

                            foreach (SOPOrderReturnLine Line in SOPOrderLines)
                            {
                                // A zero despatch means the whole line is cancelled later instead
                                // of being reduced.
                                if (Line.DespatchReceiptQuantity == 0)
                                {
                                    Log.Info(string.Format("No Quantity on the Despatch for Line #{0} | Order #{1} | Cancelling Line...", Line.PrintSequenceNumber, Math.Round(Line.LineQuantity, 0), Line.ItemCode, Math.Round(Line.DespatchReceiptQuantity, 0)));
                                    _completeLines.Add(Line);
                                    continue;
                                }

                                // Lets the post below go through despite Ex20284Exception for this
                                // line; the entry is removed right after posting.
                                AllowableWarnings.Add(Line, typeof(Ex20284Exception));

                                Log.Info(string.Format("Order Quantity Exceeds Despatched for Line #{0} | Order #{1} | Despatch #{2} | Adjusting to match despatch.", Line.PrintSequenceNumber, Math.Round(Line.LineQuantity, 0), Line.ItemCode, Math.Round(Line.DespatchReceiptQuantity, 0)));

                                // Allocation is cleared on a separately read item line before the
                                // quantity is cut, so stock is not left allocated beyond the new
                                // quantity.
                                if (Line.AllocatedQuantity > 0)
                                {
                                    SOPStandardItemLine _line = new SOPStandardItemLine();
                                    _line.Read(Line.SOPOrderReturnLine);

                                    _line.ToAllocateQuantity = 0;

                                    _line.Post();

                                    Log.Info(string.Format("Order Line #{0} | De-allocating...", Line.PrintSequenceNumber));
                                }

                                // Set the Order Quantity to the Despatch Quantity. Post this Item.
                                Line.LineQuantity = Line.DespatchReceiptQuantity;
                                // The value is recalculated from quantity times price; for
                                // example, ordered 10 and despatched 6 at 2.50 gives quantity 6
                                // and total 15.
                                Line.LineTotalValue = Line.LineQuantity * Line.UnitSellingPrice;

                                // Saves the reduced quantity and value before invoicing reads the
                                // lines again.
                                Line.Post();

                                // Clear the Allowable Warnings.
                                AllowableWarnings.Delete(Line, typeof(Ex20284Exception));

                                Log.Info(string.Format("Order Line #{0} | Adjusted to Despatch Quantity of {1}", Line.PrintSequenceNumber, Math.Round(Line.DespatchReceiptQuantity, 0)));
                            }

                            // Now we process any lines we need to cancel.
                            foreach (SOPOrderReturnLine cLine in _completeLines)
                            {
                                // The same warning allowance as the adjustment pass, held for the
                                // whole cancellation of this line.
                                AllowableWarnings.Add(cLine, typeof(Ex20284Exception));

                                // Lets Find Despatch Lines.
                                SOPDespatchReceiptLines _lines = new SOPDespatchReceiptLines();
                                // Finds the despatch records that belong to this order line.
                                _lines.Query.Filters.Add(new Filter("SOPOrderReturnLine", cLine.SOPOrderReturnLine));
                                _lines.Find();

                                // We need to Delete The Profitability Analysis Lines.
                                foreach (SOPDespatchReceiptLine _line in _lines)
                                {
                                    // Profit analysis rows hang off each despatch line and are
                                    // emptied with Clear then Update before the despatch lines
                                    // themselves.
                                    PersistentObjectCollection Collection = new SOPDespatchLineProfitAnalysiss();
                                    Collection.Query.Filters.Add(new Filter("SOPDespatchLine.SOPDespatchReceiptLine", _line.SOPDespatchReceiptLineID));
                                    Collection.Find();

                                    Collection.Clear();
                                    Collection.Update();
                                }

                                // Lets clear any Despatch Lines.
                                _lines.Clear();
                                // Empties the despatch lines for this order line, after their
                                // analysis rows.
                                _lines.Update();

                                // Find any Invoice Credit Lines.
                                SOPInvoiceCreditLines _Ilines = new SOPInvoiceCreditLines();
                                // Invoice and credit lines for the same order line are handled in
                                // the same order: analysis rows first, then the lines.
                                _Ilines.Query.Filters.Add(new Filter("SOPOrderReturnLine", cLine.SOPOrderReturnLine));
                                _Ilines.Find();

                                // We need to Delete The Profitability Analysis Lines.
                                foreach (SOPInvoiceCreditLine _iLine in _Ilines)
                                {
                                    PersistentObjectCollection Collection = new InvoiceLineProfitAnalysiss();
                                    // Matches analysis rows by the invoice line key of each
                                    // invoice or credit line.
                                    Collection.Query.Filters.Add(new Filter("InvoiceLine.InvoiceLineID", _iLine.SOPInvoiceCreditLine));
                                    Collection.Find();

                                    Collection.Clear();
                                    Collection.Update();
                                }

                                // Lets clear any Invoice Credit Lines.
                                _Ilines.Clear();
                                _Ilines.Update();

                                // Cancel Line.
                                cLine.CancelLine();

                                // Logged after CancelLine, so a failure during cancellation leaves
                                // no "cancelling" entry for the line.
                                Log.Info(string.Format("Order Line #{0} | Cancelling despatch quantity of {3}", cLine.PrintSequenceNumber, Math.Round(cLine.LineQuantity, 0), cLine.ItemCode, Math.Round(cLine.DespatchReceiptQuantity, 0)));
                                // Removes the allowance only after a successful cancel; if an
                                // exception is thrown first, the entry stays in place.
                                AllowableWarnings.Delete(cLine, typeof(Ex20284Exception));
                            }

                            // Search for the remaining lines to invoice.
                            SOPOrderReturnLines _ToInvoiceLines = new SOPOrderReturnLines();

                            // The lines are queried again so that lines cancelled above are
                            // reflected before invoicing.
                            _ToInvoiceLines.Query.Filters.Add(new Filter("OrderReturn", _order.SOPOrderReturn));
                            _ToInvoiceLines.Query.Filters.Add(new Filter("ProductClass", FilterOperator.NotEqualTo, "OSC") { BoundParameter = false });
                            _ToInvoiceLines.Find();

                            // Invoicing and posting are skipped when every non-"OSC" line has
                            // gone.
                            if (_ToInvoiceLines.Count > 0)
                            {
                                foreach (SOPOrderReturnLine Line in _ToInvoiceLines)
                                {
                                    Log.Info(string.Format("Invoice Line #{0} | Invoice Quantity of {1} does not match despatch of {2}", Line.PrintSequenceNumber, Math.Round(Line.InvoiceCreditQuantity, 0), Math.Round(Line.DespatchReceiptQuantity, 0)));
                                }

                                Log.Info(string.Format("Order: " + _order.DocumentNo + " - Final Invoice Call..."));

                                // Invoice runs before Post, and both act on the order object
                                // fetched at the start.
                                Helpers.SOP.Invoice(_order);

                                Log.Info(string.Format("Order: " + _order.DocumentNo + " - Invoicing Process Completed"));

                                Log.Info(string.Format("Order: " + _order.DocumentNo + " - Starting Posting Process..."));
                                Helpers.SOP.Post(_order);

                                Log.Info(string.Format("Order: " + _order.DocumentNo + " - Posting Process Completed"));
                            }

                            // No lines exist anymore, delete the existing order, or it will extract as a document with no lines.
                            _order.Lines.Find();

                            // This reads every line, including "OSC" and comment lines, because
                            // the question is whether the order still holds any real line.
                            if (_order.Lines.Count > 0)
                            {
                                // Assumes comment-only until a line of any other type is found.
                                bool DelOrder = true;

                                foreach (var OrderLine in _order.Lines)
                                {
                                    if (((SOPOrderReturnLine)OrderLine).LineType != LineTypeEnum.Comment)
                                    {
                                        DelOrder = false;
                                        break;
                                    }
                                }

                                // An order holding only comment lines has each line read fresh by
                                // key and deleted, then the lines are reloaded so the count below
                                // drops to zero.
                                if (DelOrder)
                                {
                                    foreach (SOPOrderReturnLine Line in _order.Lines)
                                    {
                                        PersistentObject _line = new SOPOrderReturnLine();
                                        _line.Read(Line.SOPOrderReturnLine);
                                        _line.Delete();
                                    }

                                    _order.Lines.Find();
                                }
                            }

                            // Final Process.
                            _order.CalculateValues();
                            // Totals are recalculated from the current lines before the order is
                            // posted.
                            _order.Post();

                            // If the order is cancelled call complete for posting.
                            if (_order.Lines.Count == 0)
                            {
                                // We are here because the entire order was cancelled.
                                SOPOrder OrderToCancel = new SOPOrder();
                                // A separately read copy is cancelled, and the order is then
                                // reread so the status logged below is the cancelled one.
                                OrderToCancel.Read(_order.SOPOrderReturn);
                                OrderToCancel.Cancel();

                                _order.Read();
                            }
                        }

                        Log.Info("Order: " + _order.DocumentNo + " - Processing Completed. Order Status is " + _order.DocumentStatus.GetDescription());
                    }
                    catch (ApplicationException ap)
                    {
                        // Only ApplicationException is caught; any other exception escapes the
                        // loop and ends the run for all remaining orders.
                        _errors.Add(new GenericError(_order.DocumentNo, ap.Message));
                        Log.Error(string.Format("Order: " + _order.DocumentNo + " Processing Failed | Reason: {0}", ap.Message));
                    }
                }

                return;
            }
        }
    }
}
