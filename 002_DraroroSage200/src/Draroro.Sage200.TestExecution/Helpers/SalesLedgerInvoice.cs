/*
 * Wraps a sales invoice instrument from the accounting library behind the shared TradeInstrument
 * base. Both constructors take a new instrument from the sales invoice factory. Post labels each
 * analysis line "Sales Invoice" before the base posts, and Dispose is emptied out.
 */
namespace Draroro.Sage200.Helpers
{
    using System;

    
    
    public class SalesLedgerInvoice : TradeInstrument
    {
        /// <summary>
        /// Customer, invoice number, second reference and date go straight to the base with the new
        /// instrument.
        /// </summary>
        public SalesLedgerInvoice(
            Sage.Accounting.SalesLedger.Customer Customer,
            string                               InvoiceNumber,
            string                               SecondReference,
            DateTime                             InvoiceDate
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingInstrument)Sage.Accounting.SalesLedger.SalesInvoiceInstrumentFactory.Factory.CreateNew(),
                 Customer,
                 InvoiceNumber,
                 SecondReference,
                 InvoiceDate
                )
        { }

        public SalesLedgerInvoice()
            : base(
                       (Sage.Accounting.TradeLedger.TradingInstrument)
                       Sage.Accounting.SalesLedger.SalesInvoiceInstrumentFactory.Factory.CreateNew()
                  ) { }

        /// <summary>
        /// Posts Sales Ledger Invoice Transaction
        /// </summary>
        /// <returns></returns>
        public override Sage.Accounting.TradeLedger.PostedTradingAccountEntry Post()
        {
            // The prefix is set on every line before base.Post, which does the posting and returns
            // the entry.
            foreach (InstrumentAnalysisItem item in this.Analysis)
                item.NominalNarrativePrefix = "Sales Invoice";
            return base.Post();
        }

        /// <summary>
        /// Empty override: disposing releases nothing and never reaches the base Dispose.
        /// </summary>
        public override void Dispose() { }
    }
}
