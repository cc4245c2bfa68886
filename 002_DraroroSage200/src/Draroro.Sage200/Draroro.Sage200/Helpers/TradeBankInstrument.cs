/*
 * Wraps a Sage trading bank instrument with plain settable fields, then copies them onto the
 * instrument and saves it inside an object-store transaction. Subclasses supply the concrete
 * instrument through the base constructors and may override Post. Callers set the fields and then
 * call Post, which returns the ledger entry that the save produced.
 */
using System;
using Sage.Accounting.Common;
using Sage.Accounting.TradeLedger;
using Sage.Accounting.CashBook;
using Sage.ObjectStore;

namespace Draroro.Sage200.Helpers
{
    public abstract class TradeBankInstrument
    {
        public TradingBankInstrument Instrument
        {
            get;
            set;
        }
        public Trader Trader
        {
            get;
            set;
        }
        public Bank Bank
        {
            get;
            set;
        }
        public string InstrumentNo
        {
            get;
            set;
        }
        public string SecondReferenceNo
        {
            get;
            set;
        }
        public DateTime InstrumentDate
        {
            get;
            set;
        }
        public decimal Value
        {
            get;
            set;
        }
        /// <summary>
        /// Leaves every other field at its default, and Post copies all of them onto the
        /// instrument, including nulls, so they must be set first.
        /// </summary>
        public TradeBankInstrument(TradingBankInstrument Instrument)
        {
            this.Instrument = Instrument;
        }
        public TradeBankInstrument(TradingBankInstrument Instrument, Trader Trader, Bank Bank, string InstrumentNo, string SecondReferenceNo, DateTime InstrumentDate, decimal Value) : this(Instrument)
        {
            this.Trader = Trader;
            this.Bank = Bank;
            this.InstrumentNo = InstrumentNo;
            this.SecondReferenceNo = SecondReferenceNo;
            this.InstrumentDate = InstrumentDate;
            this.Value = Value;
        }

        public virtual PostedTradingAccountEntry Post()
        {
            Instrument.Trader = Trader;
            Instrument.Bank = Bank;
            Instrument.InstrumentNo = InstrumentNo;
            Instrument.SecondReferenceNo = SecondReferenceNo;
            Instrument.InstrumentDate = InstrumentDate;
            Instrument.NetValue = Value;
            // Validation runs before the transaction opens, so if it throws, no update is
            // attempted.
            Instrument.Validate();
            using (var transaction = new PersistentObjectTransaction())
            {
                Instrument.Update();
                // If Update throws, Commit is skipped and the transaction is disposed uncommitted.
                transaction.Commit();
            }

            return Instrument.ActualPostedAccountEntry;
        }

        public virtual void Dispose()
        {

        }      
    }
}
