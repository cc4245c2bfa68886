/*
 * Wraps a sales credit note instrument from the accounting library behind the shared
 * TradeInstrument base. Both constructors take a new instrument from the sales credit note
 * factory, and no project costing coordinator is built. Posting labels each analysis line "Sales
 * Credit Note" before the base posts.
 */
namespace Draroro.Sage200.Helpers
{
    using System;

    
    public class SalesLedgerCreditNote : TradeInstrument
    {
        /// <summary>
        /// Customer, credit number, second reference and date go to the base with the new
        /// instrument.
        /// </summary>
        public SalesLedgerCreditNote(
            Sage.Accounting.SalesLedger.Customer Customer,
            string                               CreditNumber,
            string                               SecondReference,
            DateTime                             CreditDate
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingInstrument)Sage.Accounting.SalesLedger.SalesCreditNoteInstrumentFactory.Factory.CreateNew(),
                 Customer,
                 CreditNumber,
                 SecondReference,
                 CreditDate
                )
        { }

        public SalesLedgerCreditNote()
            : base(
                       (Sage.Accounting.TradeLedger.TradingInstrument)
                       Sage.Accounting.SalesLedger.SalesCreditNoteInstrumentFactory.Factory.CreateNew()
                  ) 
        { }

        /// <summary>
        /// Posts Sales Ledger Credit Note Transaction
        /// </summary>
        /// <returns></returns>
        public override Sage.Accounting.TradeLedger.PostedTradingAccountEntry Post()
        {
            // Each element is cast to InstrumentAnalysisItem by foreach, so an element of another
            // type throws; an empty analysis posts at once.
            foreach (InstrumentAnalysisItem item in this.Analysis)
                item.NominalNarrativePrefix = "Sales Credit Note";
            // The base posting runs after every line carries the prefix.
            return base.Post();
        }
    }
}
