/*
 * Holds the input for a ledger instrument: a header with references, optional dates and exchange
 * rate, and a list of lines that each carry nominal analysis and values. A separate shape
 * describes a single-value bank instrument.
 */
using System;
using System.Collections.Generic;

namespace Draroro.Sage200.API.Models.Ledger
{
    public class InstrumentRequest
    {
        public string Reference { get; set; }

        public string SecondReference { get; set; }

        public DateTime? Date { get; set; }

        public DateTime? DueDate { get; set; }

        public decimal? ExchangeRate { get; set; }

        public List<InstrumentLine> Lines { get; set; }

        public InstrumentRequest()
        {
            // Starts Lines as an empty list so lines can be added straight away and the list is
            // not null after construction.
            Lines = new List<InstrumentLine>();
        }
    }

    public class InstrumentLine
    {
        public string Nominal { get; set; }

        public string CostCentre { get; set; }

        public string Department { get; set; }

        public short? TaxCode { get; set; }

        public decimal GoodsValue { get; set; }

        public decimal? TaxValue { get; set; }
    }

    public class BankInstrumentRequest
    {
        public string BankAccount { get; set; }

        public string Reference { get; set; }

        public string SecondReference { get; set; }

        public DateTime? Date { get; set; }

        public decimal Value { get; set; }
    }
}
