/*
 * Wraps a sales bank receipt instrument from the accounting library behind the TradeBankInstrument
 * base. Both constructors take a new instrument from the sales bank receipt factory. One also
 * passes customer, bank, receipt number, second reference, date and value; the other supplies only
 * the instrument.
 */
namespace Draroro.Sage200.Helpers
{
    using System;

    
    public class SalesLedgerReceipt : TradeBankInstrument
    {
        /// <summary>
        /// A factory result that is not a TradingBankInstrument makes the explicit cast throw
        /// before the base constructor runs.
        /// </summary>
        public SalesLedgerReceipt
        (
            Sage.Accounting.SalesLedger.Customer Customer,
            Sage.Accounting.CashBook.Bank        Bank,
            string                               ReceiptNumber,
            string                               SecondReference,
            DateTime                             ReceiptDate,
            decimal                              Value
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingBankInstrument)Sage.Accounting.SalesLedger.SalesBankReceiptInstrumentFactory.Factory.CreateNew(),
                 Customer,
                 Bank,
                 ReceiptNumber,
                 SecondReference,
                 ReceiptDate,
                 Value
                )
        { }

        /// <summary>
        /// Only the new instrument reaches the base; customer, bank and value are not given.
        /// </summary>
        public SalesLedgerReceipt()
            : base(
                  (Sage.Accounting.TradeLedger.TradingBankInstrument)
                  Sage.Accounting.SalesLedger.SalesBankReceiptInstrumentFactory.Factory.CreateNew()
                 ) { }
    }
}
