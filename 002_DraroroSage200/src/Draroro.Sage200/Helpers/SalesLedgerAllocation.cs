/*
 * Allocates a customer's sales ledger debits against credits. Debit entries matching the given
 * UIDs are each set to allocate their full outstanding amount, then credit entries matching the
 * credit UIDs are allocated in turn until their total reaches the debit total. The adjustment is
 * validated and allocated inside a persistent object transaction that is committed, and any
 * exception is logged and rethrown.
 */
namespace Draroro.Sage200.Helpers
{
    using System;
    using System.Collections.Generic;

    using Sage.Accounting.SalesLedger;
    using Sage.Common.Expressions;
    using Sage.ObjectStore;

    /// <summary>
    /// Defines allocation functionality.
    /// </summary>
    public static class SalesLedgerAllocation
    {
       public static void Allocate(
                Customer        Customer,
                List<object>    DebitTransactionIDs,
                List<object>    CreditTransactionIDs
       )
       {
            SalesAllocationAdjustment AllocationAdjustment =
                SalesAllocationAdjustmentFactory.Factory.CreateNew();

            AllocationAdjustment.Customer = Customer;

            AllocationAdjustment.AllocationDate = System.DateTime.Today;

            // Restricts the debit entries to those whose UID is in the supplied list.
            InFilter filter = InFilter.CreateNew(
                "UID",
                InOperator.In,
                DebitTransactionIDs.ToArray()
                );
            AllocationAdjustment.DebitEntries.Query.Filters.Add(filter);
            AllocationAdjustment.DebitEntries.Find();

            SalesAllocationEntryViews DebitEntries = (SalesAllocationEntryViews)AllocationAdjustment.DebitEntries;
            AllocationAdjustment.ResetDebitAllocationHandler(DebitEntries);
                // The absolute value is taken so the amount to allocate is positive whatever sign
                // the outstanding value has.
                foreach (SalesAllocationEntryView sale in DebitEntries)
                    sale.AllocateThisTime = Math.Abs(sale.DocumentOutstandingValue);

            filter = InFilter.CreateNew(
                "UID",
                InOperator.In,
                CreditTransactionIDs.ToArray()
                );
            AllocationAdjustment.CreditEntries.Query.Filters.Add(filter);
            AllocationAdjustment.CreditEntries.Find();

            SalesAllocationEntryViews CreditEntries = (SalesAllocationEntryViews)AllocationAdjustment.CreditEntries;

            AllocationAdjustment.ResetCreditAllocationHandler(CreditEntries);
                foreach (SalesAllocationEntryView sale in CreditEntries)
                {
                    decimal allocateThisTime = Math.Abs(sale.DocumentOutstandingValue);
                    // Caps each credit so the credit total never exceeds the debit total: with
                    // debits of 100 and credits of 60 then 70, the first gets 60 and the second
                    // 40.
                    if (AllocationAdjustment.CreditAllocateThisTimeTotal + allocateThisTime >
                        AllocationAdjustment.DebitAllocateThisTimeTotal)
                    {
                        allocateThisTime = AllocationAdjustment.DebitAllocateThisTimeTotal -
                            AllocationAdjustment.CreditAllocateThisTimeTotal;
                    }

                    sale.AllocateThisTime = allocateThisTime;
                }

                try
                {
                    AllocationAdjustment.Validate();

                    using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
                    {
                        AllocationAdjustment.Allocate();
                        transaction.Commit();

                        return;
                    }
                }
                catch(Exception ex)
                {
                    Log.Info(ex.Message);
                    // A bare throw rethrows the original exception with its stack trace after only
                    // the message is logged.
                    throw;
                }
       }
    }
}
