/*
 * Wraps a purchase invoice instrument from the accounting library behind the shared
 * TradeInstrument base. Both constructors take a new instrument from the purchase invoice factory;
 * the parameterless one also builds a project costing analysis coordinator for it. Post labels
 * every analysis line "Purchase Invoice" before the base posts. Dispose is emptied out.
 */
namespace Draroro.Sage200.Helpers
{
    using System;

    using Sage.Accounting.ProjectCosting.Integration;


    /// <summary>
    /// Purchase Ledger Invoice with a Project Costing analysis coordinator.
    /// </summary>
    public class PurchaseLedgerInvoice : TradeInstrument
    {
        /// <summary>
        /// Supplier, invoice number, second reference and date go straight to the base together
        /// with the new instrument.
        /// </summary>
        public PurchaseLedgerInvoice(
            Sage.Accounting.PurchaseLedger.Supplier Supplier,
            string                                  InvoiceNumber,
            string                                  SecondReference,
            DateTime                                InvoiceDate
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingInstrument)Sage.Accounting.PurchaseLedger.PurchaseInvoiceInstrumentFactory.Factory.CreateNew(),
                 Supplier,
                 InvoiceNumber,
                 SecondReference,
                 InvoiceDate
                )
        { }

        public PurchaseLedgerInvoice()
            : base(
                       (Sage.Accounting.TradeLedger.TradingInstrument)
                       Sage.Accounting.PurchaseLedger.PurchaseInvoiceInstrumentFactory.Factory.CreateNew()
                  )
        {
            // If the instrument is not a purchase invoice, the as cast yields null and the
            // coordinator factory receives null.
            this.projectCostingCoordinator =
            PCProjectPurchaseInvoiceAnalysisCoordinatorFactory.Factory.CreateNew(
                (Sage.Accounting.TradeLedger.TradingNotificationInstrument)(this.Instrument as Sage.Accounting.PurchaseLedger.PurchaseInvoiceInstrument)
            );
        }

        /// <summary>
        /// Posts Purchase Ledger Invoice Transaction
        /// </summary>
        /// <returns></returns>
        public override Sage.Accounting.TradeLedger.PostedTradingAccountEntry Post()
        {
            // The prefix must be set before base.Post, since the base is what posts the lines.
            foreach (InstrumentAnalysisItem item in this.Analysis)
                item.NominalNarrativePrefix = "Purchase Invoice";
            return base.Post();
        }

        /// <summary>
        /// Empty override: disposing the invoice releases nothing and never reaches the base
        /// Dispose.
        /// </summary>
        public override void Dispose()
        {
        }

    }
}
