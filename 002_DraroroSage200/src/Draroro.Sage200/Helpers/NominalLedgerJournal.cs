/*
 * Builds and posts a manual nominal ledger journal through the Sage 200 API. Callers set a date,
 * an instrument number and signed analysis lines on NominalLedgerJournal, then call Post. Post
 * turns each line into a journal item, validates and updates the journal, and returns its posting
 * reference URN.
 */
using Sage.Accounting.NominalLedger;
using System;
using System.Collections.Generic;

namespace Draroro.Sage200.Helpers
{
    public class InstrumentAnalysisItem
    {
        public Sage.Accounting.Common.NominalSpecification NominalSpecification { get; set; }
        public Sage.Accounting.TaxModule.TaxCode TaxCode { get; set; }

        public decimal GoodsValue { get; set; }

        public decimal TaxValue { get; set; }

        public virtual string NominalNarrativePrefix { get; set; }
    }

    public class JournalAnalysisItem
    {

        public Sage.Accounting.Common.NominalSpecification NominalSpecification { get; set; }
        public Sage.Accounting.TaxModule.TaxCode TaxCode { get; set; }

        public Sage.Accounting.TaxTypeEnum TaxType { get; set; }

        public decimal Value;
    }

    public class NominalLedgerJournal
    {

        public string InstrumentNo { get; set; }
        public string BatchReference { get; set; }
        public DateTime InstrumentDate { get; set; }
        public List<JournalAnalysisItem> AnalysisItems { get; set; }

        public NominalLedgerJournal()
        {
            // Starts empty so callers can add lines straight away.
            AnalysisItems = new List<JournalAnalysisItem>();
        }

        public long Post()
        {
            var journal = NominalManualJournalInstrumentFactory.Factory.CreateNew();
            journal.InstrumentItemNarrative = InstrumentNo;
            // InstrumentNo supplies the journal narrative, the batch reference and every item's
            // narrative.
            journal.BatchReference = InstrumentNo;
            journal.InstrumentDate = InstrumentDate;

            foreach (var item in AnalysisItems)
            {
                var journalItem = journal.CreateNewInstrumentItem();
                journalItem.NominalSpecification = item.NominalSpecification;

                journalItem.TaxType = item.TaxType;
                journalItem.TaxCode = item.TaxCode;
                journalItem.Narrative = InstrumentNo;

                // Negative values post as credits of their absolute value, and zero or positive
                // values post as debits; for example, -25.00 becomes a 25.00 credit.
                if (item.Value < 0)
                    journalItem.CreditAmount = Math.Abs(item.Value);
                else
                    journalItem.DebitAmount = Math.Abs(item.Value);
            }

            // Validate runs before Update, and the URN is read only after Update.
            journal.Validate();
            journal.Update();

            return journal.PostingReference.URN;
        }
    }

}
