/*
 * Wraps a purchase bank payment instrument from the accounting library behind the
 * TradeBankInstrument base. Both constructors take a new instrument from the purchase bank payment
 * factory. One also passes supplier, bank, reference, date and value; the other supplies only the
 * instrument.
 */
namespace Draroro.Sage200.Helpers
{
    using System;


    public class PurchaseLedgerPayment : TradeBankInstrument
    {
        /// <summary>
        /// A factory result of another type makes the cast to TradingBankInstrument throw before
        /// the base constructor runs.
        /// </summary>
        public PurchaseLedgerPayment(
            Sage.Accounting.PurchaseLedger.Supplier Supplier,
            Sage.Accounting.CashBook.Bank           Bank,
            string                                  PaymentNumber,
            string                                  SecondReference,
            DateTime                                PaymentDate,
            decimal                                 Value
        ) : base(
                 (Sage.Accounting.TradeLedger.TradingBankInstrument)Sage.Accounting.PurchaseLedger.PurchaseBankPaymentInstrumentFactory.Factory.CreateNew(),
                 Supplier,
                 Bank,
                 PaymentNumber,
                 SecondReference,
                 PaymentDate,
                 Value
                )
        { }

        /// <summary>
        /// Only the instrument reaches the base; no supplier, bank or value is given here.
        /// </summary>
        public PurchaseLedgerPayment()
            : base(
                  (Sage.Accounting.TradeLedger.TradingBankInstrument)
                  Sage.Accounting.PurchaseLedger.PurchaseBankPaymentInstrumentFactory.Factory.CreateNew()
                 ) { }
    }
}
