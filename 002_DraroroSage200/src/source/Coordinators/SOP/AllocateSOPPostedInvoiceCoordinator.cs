/*
 * Allocates a posted SOP invoice or credit note against the sales ledger transactions linked to
 * the same sales orders or returns. It first collects the order and return keys from the
 * document's lines and loads the linked transactions for them. It then finds the document's own
 * posted entry by customer, entry type and document number. Each entry is sorted into one of two
 * groups, and the smaller of the two outstanding totals is spread over both sides of a new
 * allocation adjustment, which is then validated and allocated.
 */
using NLog;
using Sage.Accounting;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SalesLedger;
using Sage.Accounting.SOP;
using Sage.Common;
using Sage.Common.Data;
using Sage.Common.Expressions;
using Sage.ObjectStore;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Draroro.Sage200.Coordinators.SOP
{
    public static class AllocateSOPPostedInvoiceCoordinator
    {
        /// <summary>
        /// Same as the two-argument overload, but with logging switched off.
        /// </summary>
        public static void Allocate(SOPInvoiceCredit InvoiceCredit)
        {
            Allocate(InvoiceCredit, false);
        }

        /// <summary>
        /// Debug only controls the Log.Info calls; the allocation steps are the same either way.
        /// The method returns without allocating anything if there are no lines, no linked
        /// transactions, or no matching posted entry.
        /// </summary>
        public static void Allocate(SOPInvoiceCredit InvoiceCredit, bool Debug)
        {
            if (Debug)
            {
                Log.Info("--- Start SOP Allocation Process for " + InvoiceCredit.DocumentNo + " ---");
            }

            // Gather Invoice SOP Order/Return Keys
            List<object> SOPOrderReturnKeys = new List<object>();

            // Lines are filtered on the document's own SOPInvoiceCredit key, so a document with no
            // lines leaves the key list empty and nothing further happens.
            PersistentObjectCollection LinesCollection = new SOPInvoiceCreditLines();
            LinesCollection.Query.Filters.Add(new Filter("SOPInvoiceCredit", InvoiceCredit.SOPInvoiceCredit));
            LinesCollection.Find();

            foreach (SOPInvoiceCreditLine Line in LinesCollection)
            {
                // Keys already gathered are skipped, so several lines from one order add that
                // order only once to the In filter below.
                if (SOPOrderReturnKeys.Contains(Line.SOPOrderReturnDbKey)) continue;
                SOPOrderReturnKeys.Add(Line.SOPOrderReturnDbKey);
            }

            if (SOPOrderReturnKeys.Count > 0)
            {
                // Search for Transactions linked to Sage Order.
                TLTDSOPLinkedTransactions _linked = new TLTDSOPLinkedTransactions();
                // A single query fetches the linked transactions for every gathered order or
                // return at once.
                _linked.Query.Filters.Add(InFilter.CreateNew("SOPOrderReturn", InOperator.In, SOPOrderReturnKeys.ToArray()));
                _linked.Find();

                if (_linked.Count > 0)
                {
                    // Add Invoice Line to List
                    List<DbKey> InvoiceTransactionDbKeys = new List<DbKey>();

                    {
                        // Search for related Posted Transactions.
                        PostedSalesAccountEntries _results = PostedSalesAccountEntriesFactory.Factory.CreateNew();
                        // The posted entry is matched on customer, entry type and document number.
                        // A Standard document searches for SalesInvoice entries, and any other
                        // type searches for SalesCredit entries.
                        _results.Query.Filters.Add(new Filter("Customer", InvoiceCredit.CustomerDbKey));

                        if (InvoiceCredit.InvoiceCreditType == SOPInvoiceCreditTypeEnum.Standard)
                            _results.Query.Filters.Add(new Filter("EntryType", TradingAccountEntryTypeEnum.SalesInvoice));
                        else
                            _results.Query.Filters.Add(new Filter("EntryType", TradingAccountEntryTypeEnum.SalesCredit));

                        _results.Query.Filters.Add(new Filter("DocumentNo", InvoiceCredit.DocumentNo));
                        _results.Find();

                        // Add Invoice Lines to List;
                        foreach (PostedSalesAccountEntry _entry in _results)
                        {
                            // More than one entry is kept if several match the filters.
                            InvoiceTransactionDbKeys.Add(_entry.AccountEntryID);
                        }
                    }

                    List<DbKey> TransactionDbKeys = new List<DbKey>();

                    foreach (TLTDSOPLinkedTransaction LinkedTransaction in _linked)
                    {
                        // These values are used as posted sales account entry IDs and are fetched
                        // one by one below with PostedSalesAccountEntryFactory.
                        TransactionDbKeys.Add(LinkedTransaction.LinkedTransaction);
                    }

                    // Only continue when both the invoice and its linked transactions were found.
                    if (InvoiceTransactionDbKeys.Count > 0 && TransactionDbKeys.Count > 0)
                    {
                        // Fetch all Credit / Debit Entries by combining the Invoice and Transaction results.
                        List<DbKey> InvoicesTransactions = new List<DbKey>();
                        InvoicesTransactions.AddRange(InvoiceTransactionDbKeys);
                        InvoicesTransactions.AddRange(TransactionDbKeys);

                        // Setup
                        List<DbKey> DebitKeys = new List<DbKey>();
                        List<DbKey> CreditKeys = new List<DbKey>();

                        decimal DebitValue = 0;
                        decimal CreditValue = 0;

                        // Determine Credits / Debits
                        foreach (DbKey InvoiceTransactionKey in InvoicesTransactions)
                        {
                            // Each entry is fetched one at a time. Entries whose type matches
                            // neither branch below add nothing to either list or total.
                            PostedSalesAccountEntry _entry = PostedSalesAccountEntryFactory.Factory.Fetch(InvoiceTransactionKey);

                            if (_entry.EntryType == TradingAccountEntryTypeEnum.SalesCredit || _entry.EntryType == TradingAccountEntryTypeEnum.CreditDebitAdjustment)
                            {
                                // SalesCredit and CreditDebitAdjustment entries go into DebitKeys,
                                // and those keys later filter Adjustment.DebitEntries. Math.Abs
                                // makes each amount count by its size, whatever its sign.
                                DebitKeys.Add(_entry.SLPostedCustomerTran);

                                DebitValue += Math.Abs(_entry.DocumentOutstandingValue);
                                
                                if (Debug)
                                {
                                    Log.Info(string.Format("Credit Found for Document No. {0}, Entry #{1}", InvoiceCredit.DocumentNo, _entry.SLPostedCustomerTran));
                                }

                            }
                            else if (_entry.EntryType == TradingAccountEntryTypeEnum.SalesInvoice || _entry.EntryType == TradingAccountEntryTypeEnum.DebitCreditAdjustment)
                            {
                                // SalesInvoice and DebitCreditAdjustment entries go into
                                // CreditKeys, and those keys later filter
                                // Adjustment.CreditEntries.
                                CreditKeys.Add(_entry.SLPostedCustomerTran);

                                CreditValue += Math.Abs(_entry.DocumentOutstandingValue);

                                if (Debug)
                                {
                                    Log.Info(string.Format("Debit Found for Document No. {0}, Entry #{1}", InvoiceCredit.DocumentNo, _entry.SLPostedCustomerTran));
                                }
                            }
                        }

                        // How much do we need to allocate.
                        decimal AllocationTotal = Math.Min(DebitValue, CreditValue);

                        if (Debug)
                        {
                            Log.Info(string.Format("Transactions for Document No. {0}, Amount to Allocation {1}", InvoiceCredit.DocumentNo, AllocationTotal));
                        }

                        // Create the Allocation.
                        decimal AllocationTotalRemaining_Debits = AllocationTotal;
                        decimal AllocationTotalRemaining_Credits = AllocationTotal;

                        // The adjustment belongs to the invoice's customer and is dated today
                        // through Clock.Today.
                        SalesAllocationAdjustment Adjustment = SalesAllocationAdjustmentFactory.Factory.CreateNew();
                        Adjustment.Customer = InvoiceCredit.Customer;
                        Adjustment.AllocationDate = Clock.Today;

                        // Search for the debit entries and apply the allocation to them.
                        InFilter _debit = InFilter.CreateNew("SLPostedCustomerTran", InOperator.In, DebitKeys.ToArray());
                        // The In filter limits the adjustment's debit entries to the transactions
                        // gathered above.
                        Adjustment.DebitEntries.Query.Filters.Add(_debit);
                        Adjustment.DebitEntries.Find();

                        // The cast through IPersistentObjectCollection reaches the concrete view
                        // collection, whose lines expose AllocateThisTime.
                        SalesAllocationEntryViews _debitResults = (SalesAllocationEntryViews)(IPersistentObjectCollection)Adjustment.DebitEntries;

                        foreach (SalesAllocationEntryView _line in _debitResults)
                        {
                            // Amounts are taken in the order the query returns the lines. With 100
                            // to allocate and lines of 60 and 70 outstanding, the first gets 60
                            // and the second gets 40, and any later lines get 0.
                            decimal AmountAllocatedToDebit = Math.Min(AllocationTotalRemaining_Debits, Math.Abs(_line.DocumentOutstandingValue));
                            _line.AllocateThisTime = AmountAllocatedToDebit;

                            if (Debug)
                            {
                                Log.Info(string.Format("Apply to Debit for Document No. {0}, Entry #{1}, Value {2}", InvoiceCredit.DocumentNo, _line.SLPostedCustomerTranID, AmountAllocatedToDebit));
                            }

                            AllocationTotalRemaining_Debits -= AmountAllocatedToDebit;
                        }

                        // The edited collection is handed back to the adjustment so that the
                        // AllocateThisTime values set above are part of it before Validate runs.
                        Adjustment.ResetDebitAllocationHandler(_debitResults);

                        // We do the same for the credits.
                        InFilter _credit = InFilter.CreateNew("SLPostedCustomerTran", InOperator.In, CreditKeys.ToArray());
                        Adjustment.CreditEntries.Query.Filters.Add(_credit);
                        Adjustment.CreditEntries.Find();

                        SalesAllocationEntryViews _creditResults = (SalesAllocationEntryViews)(IPersistentObjectCollection)Adjustment.CreditEntries;

                        foreach (SalesAllocationEntryView _line in _creditResults)
                        {
                            // This is the same step as for debits, but it draws on its own
                            // remaining counter, which also starts at AllocationTotal.
                            decimal AmountAllocatedToCredit = Math.Min(AllocationTotalRemaining_Credits, Math.Abs(_line.DocumentOutstandingValue));
                            _line.AllocateThisTime = AmountAllocatedToCredit;

                            if (Debug)
                            {
                                Log.Info(string.Format("Apply to Credit for Document No. {0}, Entry #{1}, Value {2}", InvoiceCredit.DocumentNo, _line.SLPostedCustomerTranID, AmountAllocatedToCredit));
                            }

                            AllocationTotalRemaining_Credits -= AmountAllocatedToCredit;
                        }

                        // Both sides have to be handed back before validation, so that the
                        // adjustment sees the amounts on each side.
                        Adjustment.ResetCreditAllocationHandler(_creditResults);

                        // Validate & Allocate.
                        Adjustment.Validate();

                        if (Debug)
                        {
                            Log.Info("--- Creating Allocation for " + InvoiceCredit.DocumentNo + " ---");
                        }

                        // The allocation is made only after Validate has run on the fully
                        // populated adjustment.
                        Adjustment.Allocate();

                        if (Debug)
                        {
                            Log.Info("--- Allocation Completed for " + InvoiceCredit.DocumentNo + " ---");
                        }
                    }
                }
            }
        }
    }
}
