/*
 * Wraps a purchase bank receipt instrument from the accounting library behind the
 * TradeBankInstrument base. Both constructors take a new instrument from the purchase bank receipt
 * factory. One also passes supplier, bank, receipt number, second reference, date and value; the
 * other supplies only the instrument.
 */
namespace Draroro.Sage200.Helpers
{
    using System;


    public class PurchaseLedgerReceipt : TradeBankInstrument
    {
        /// <summary>
        /// A factory result that is not a TradingBankInstrument makes the explicit cast throw
        /// before the base runs.
        /// </summary>
        public PurchaseLedgerReceipt
        (
            Sage.Accounting.PurchaseLedger.Supplier Supplier,
            Sage.Accounting.CashBook.Bank           Bank,
            string                                  ReceiptNumber,
            string                                  SecondReference,
            DateTime                                ReceiptDate,
            decimal                                 Value
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingBankInstrument)Sage.Accounting.PurchaseLedger.PurchaseBankReceiptInstrumentFactory.Factory.CreateNew(),
                 Supplier,
                 Bank,
                 ReceiptNumber,
                 SecondReference,
                 ReceiptDate,
                 Value
                )
        { }

        /// <summary>
        /// Only the new instrument reaches the base; supplier, bank and value are not given.
        /// </summary>
        public PurchaseLedgerReceipt()
            : base(
                  (Sage.Accounting.TradeLedger.TradingBankInstrument)
                  Sage.Accounting.PurchaseLedger.PurchaseBankReceiptInstrumentFactory.Factory.CreateNew()
                 ) { }
    }
}
