/*
 * Wraps a sales bank payment instrument from the accounting library behind the TradeBankInstrument
 * base. Both constructors take a new instrument from the sales bank payment factory. One also
 * passes customer, bank, reference, date and value; the other supplies only the instrument.
 */
namespace Draroro.Sage200.Helpers
{
    using System;


    public class SalesLedgerPayment : TradeBankInstrument
    {
        /// <summary>
        /// If the factory returns another type, the cast to TradingBankInstrument throws before the
        /// base runs.
        /// </summary>
        public SalesLedgerPayment(
            Sage.Accounting.SalesLedger.Customer Customer,
            Sage.Accounting.CashBook.Bank        Bank,
            string                               PaymentNumber,
            string                               SecondReference,
            DateTime                             PaymentDate,
            decimal                              Value
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingBankInstrument)Sage.Accounting.SalesLedger.SalesBankPaymentInstrumentFactory.Factory.CreateNew(),
                 Customer,
                 Bank,
                 PaymentNumber,
                 SecondReference,
                 PaymentDate,
                 Value
                )
        { }

        /// <summary>
        /// Only the instrument reaches the base; customer, bank and value are not given.
        /// </summary>
        public SalesLedgerPayment()
            : base(
                  (Sage.Accounting.TradeLedger.TradingBankInstrument)
                  Sage.Accounting.SalesLedger.SalesBankPaymentInstrumentFactory.Factory.CreateNew()
                 ) { }
    }
}
