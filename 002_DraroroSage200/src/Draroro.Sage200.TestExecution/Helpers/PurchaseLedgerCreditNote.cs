/*
 * Wraps a purchase credit note instrument from the accounting library so it can be built and
 * posted through the shared TradeInstrument base. Each constructor takes a new instrument from the
 * purchase credit note factory. The parameterless one also attaches a project costing coordinator.
 * Posting stamps every analysis line with a fixed narrative prefix, then defers to the base.
 */
namespace Draroro.Sage200.Helpers
{
    using System;

    using Sage.Accounting.ProjectCosting.Integration;

    /// <summary>
    /// Purchase Ledger Credit Note with a Project Costing analysis coordinator.
    /// </summary>
    public class PurchaseLedgerCreditNote : TradeInstrument
    {
        public PurchaseLedgerCreditNote(
            Sage.Accounting.PurchaseLedger.Supplier Supplier,
            string                                  CreditNumber,
            string                                  SecondReference,
            DateTime                                CreditDate
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingInstrument)Sage.Accounting.PurchaseLedger.PurchaseCreditNoteInstrumentFactory.Factory.CreateNew(),
                 Supplier,
                 CreditNumber,
                 SecondReference,
                 CreditDate
                )
        { }

        public PurchaseLedgerCreditNote()
            : base(
                       (Sage.Accounting.TradeLedger.TradingInstrument)
                       Sage.Accounting.PurchaseLedger.PurchaseCreditNoteInstrumentFactory.Factory.CreateNew()
                  )
        {
            // The as cast gives null if the instrument is not a purchase credit note, and that
            // null then goes to the coordinator factory.
            this.projectCostingCoordinator =
            PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory.Factory.CreateNew(
                (Sage.Accounting.TradeLedger.TradingNotificationInstrument)(this.Instrument as Sage.Accounting.PurchaseLedger.PurchaseCreditNoteInstrument)
            );
        }

        /// <summary>
        /// Posts Purchase Ledger Credit Note Transaction
        /// </summary>
        /// <returns></returns>
        public override Sage.Accounting.TradeLedger.PostedTradingAccountEntry Post()
        {
            // foreach casts each analysis element to InstrumentAnalysisItem, so an element of
            // another type throws here; an empty analysis goes straight to posting.
            foreach (InstrumentAnalysisItem item in this.Analysis)
                item.NominalNarrativePrefix = "Purchase Credit Note";
            // The prefix is already on every line when base posting runs, and the posted entry it
            // returns is passed back unchanged.
            return base.Post();
        }
    }
}
