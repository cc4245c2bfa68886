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
            AnalysisItems = new List<JournalAnalysisItem>();
        }

        public long Post()
        {
            var njdtl = NominalManualJournalInstrumentFactory.Factory.CreateNew();
            njdtl.InstrumentItemNarrative = InstrumentNo;
            njdtl.BatchReference = InstrumentNo;
            njdtl.InstrumentDate = InstrumentDate;

            foreach (var item in AnalysisItems)
            {
                var nje = njdtl.CreateNewInstrumentItem();
                nje.NominalSpecification = item.NominalSpecification;

                nje.TaxType = item.TaxType;
                nje.TaxCode = item.TaxCode;
                nje.Narrative = InstrumentNo;

                if (item.Value < 0)
                    nje.CreditAmount = Math.Abs(item.Value);
                else
                    nje.DebitAmount = Math.Abs(item.Value);
            }

            njdtl.Validate();
            njdtl.Update();

            return njdtl.PostingReference.URN;
        }
    }

}
