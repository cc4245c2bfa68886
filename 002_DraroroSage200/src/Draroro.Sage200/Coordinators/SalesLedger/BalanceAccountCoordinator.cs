/*
 * Settles a customer's outstanding sales ledger invoices and credit notes by posting an opposite
 * bank instrument for each one and allocating it against the original entry. Options choose the
 * document types, an optional URN range, how the two references are built and which date is used.
 * Execute throws at once when UseCashBook is off. Per-entry ApplicationExceptions are gathered
 * into Errors, which Process returns after Run.
 */
using System;
using System.Collections.Generic;
using Sage.Accounting.SalesLedger;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Coordinators.SalesLedger
{
  public class BalanceAccountCoordinator : ProgressCoordinator
  {
    private BalanceAccountOptions Options;

    public BalanceAccountCoordinator(BalanceAccountOptions Options)
    {
      this.Options = Options;
    }

    protected override string Title => "Balance Account";

    public List<GenericError> Process()
    {
      Run();
      return Errors;
    }

    protected override void Execute()
    {
      // This check comes before any query or posting, so nothing has been changed when it throws.
      if (!Options.UseCashBook)
        throw new ApplicationException("Balancing an account without the Cash Book module is not yet coded");

      List<GenericError> errors = new List<GenericError>();
      Errors = errors;
      PostedSalesAccountEntries postedSalesAccountEntries = PostedSalesAccountEntriesFactory.Factory.FetchOutstandingAllocations(Options.Trader.TradingAccountID);
      Filters filters = new Filters();
      // OR lets an entry of any selected origin match; the group is then added to the query as one
      // filter beside the URN range.
      filters.LogicalOperator = LogicalOperator.Or;
      if( Options.Invoices )
      {
        filters.Add(new Sage.ObjectStore.Filter("TransactionOrigin", TransactionOrigin.ldInvoice));
        filters.Add(new Sage.ObjectStore.Filter("TransactionOrigin", TransactionOrigin.ldFinanceCharge));
      }
      if( Options.CreditNotes )
      {
        filters.Add(new Sage.ObjectStore.Filter("TransactionOrigin", TransactionOrigin.ldCreditNote));
        filters.Add(new Sage.ObjectStore.Filter("TransactionOrigin", TransactionOrigin.ldDebitNote));
      }
      postedSalesAccountEntries.Query.Filters.Add(filters);

      if( !Options.All )
      {
        // The range is inclusive: FromURN 100 and ToURN 200 keep both 100 and 200.
        postedSalesAccountEntries.Query.Filters.Add(new Sage.ObjectStore.Filter("URN", FilterOperator.GreaterThanOrEqualTo, Options.FromURN));
        postedSalesAccountEntries.Query.Filters.Add(new Sage.ObjectStore.Filter("URN", FilterOperator.LessThanOrEqualTo, Options.ToURN));
      }

      postedSalesAccountEntries.Find();

      int count = 0;
      int total = postedSalesAccountEntries.Count;

      using (var scope = CreateScope())
      {
        scope.Show(postedSalesAccountEntries.Count, "Processing Transactions");

        foreach (PostedSalesAccountEntry t in postedSalesAccountEntries)
        {
          // count is the number of entries already handled when this check runs.
          this.ThrowIfCancelled(count, total);
          count++;
          scope.Set(count, $"Processing {count} of {total}");
          scope.Pump();

          try
          {
            string InstrumentNo = null;
            // For example, original "INV001" with "BAL-" gives "BAL-INV001" when PrefixReference
            // is true and "INV001BAL-" when it is false; without UseOriginalReference the
            // reference is just "BAL-".
            if ( Options.UseOriginalReference )
            {
              InstrumentNo = t.InstrumentNo;
              if (!string.IsNullOrEmpty(Options.PrefixSuffixReference))
              {
                if (this.Options.PrefixReference)
                  InstrumentNo = Options.PrefixSuffixReference + InstrumentNo;
                else
                  InstrumentNo = InstrumentNo + Options.PrefixSuffixReference;
              }
            }
            else
            {
              InstrumentNo = Options.PrefixSuffixReference;
            }

            string SecondReferenceNo = null;
            if (this.Options.UseOriginalSecondReference)
            {
              // The second reference follows the same prefix or suffix rules, also starting from
              // the entry's InstrumentNo.
              SecondReferenceNo = t.InstrumentNo;
              if (!string.IsNullOrEmpty(Options.PrefixSuffixSecondReference))
              {
                if (this.Options.PrefixSecondReference)
                  SecondReferenceNo = Options.PrefixSuffixSecondReference + SecondReferenceNo;
                else
                  SecondReferenceNo = SecondReferenceNo + Options.PrefixSuffixSecondReference;
              }
            }
            else
            {
              SecondReferenceNo = Options.PrefixSuffixSecondReference;
            }

            DateTime InstrumentDate = t.PostedDate;

            // TransactionDate replaces the entry's posted date for every instrument in the run.
            if (!Options.UseOriginalTransactionDate)
              InstrumentDate = Options.TransactionDate;

            TradeBankInstrument Instrument = null;

            // An invoice is met with a receipt and a credit note with a payment, so the new
            // instrument runs opposite to the entry it settles.
            switch (t.EntryType)
            {
              case Sage.Accounting.TradingAccountEntryTypeEnum.tatInvoice:
                Instrument = new SalesLedgerReceipt();
                break;
              case Sage.Accounting.TradingAccountEntryTypeEnum.tatCreditNote:
                Instrument = new SalesLedgerPayment();
                break;

            }

            Instrument.Trader = Options.Trader;
            Instrument.Bank = Options.Bank;
            Instrument.InstrumentNo = InstrumentNo;
            Instrument.SecondReferenceNo = SecondReferenceNo;
            Instrument.InstrumentDate = InstrumentDate;
            // The value is the document's outstanding amount, so the instrument matches what is
            // still open on it.
            Instrument.Value = t.DocumentOutstandingValue;

            var entry = Instrument.Post();


            // The original customer transaction and the new entry's account entry are allocated
            // together for the customer.
            SalesLedgerAllocation.Allocate(Options.Trader as Customer, new List<object>() { t.SLPostedCustomerTran }, new List<object>() { entry.AccountEntryID });
          }
          catch (ApplicationException e)
          {
            // The error is keyed by the original entry's instrument number; exceptions other than
            // ApplicationException are not caught here.
            errors.Add(new GenericError(t.InstrumentNo, e.Message));
          }

        }
      }      

    }
  }
}
