/*
 * Response bodies for the sales document actions: acknowledgement, per-line quantities for
 * allocate, despatch or receive, the invoices and credits produced, and posting results. Each
 * class that holds lists creates them empty in its constructor, so a new result carries empty
 * lists rather than null.
 */
using System.Collections.Generic;

namespace Draroro.Sage200.API.Models.SOP
{
    public class AcknowledgeResult
    {
        public string DocumentNo { get; set; }
        public bool Acknowledged { get; set; }
        public string PrintStatus { get; set; }
    }

    public class LineQuantitiesResult
    {
        public string DocumentNo { get; set; }
        public string Action { get; set; }
        public decimal TotalProcessed { get; set; }
        public List<LineQuantityResult> Lines { get; set; }

        public LineQuantitiesResult()
        {
            Lines = new List<LineQuantityResult>();
        }
    }

    /// <summary>
    /// Holds the line's quantity, the amount requested, the amount processed and a total side by
    /// side, with no check here that they agree.
    /// </summary>
    public class LineQuantityResult
    {
        public string ItemCode { get; set; }
        public decimal LineQuantity { get; set; }
        public decimal Requested { get; set; }
        public decimal Processed { get; set; }
        public decimal Total { get; set; }
    }

    public class InvoiceResult
    {
        public string DocumentNo { get; set; }
        public List<InvoiceCreditSummary> InvoiceCredits { get; set; }
        public List<string> Rejected { get; set; }

        public InvoiceResult()
        {
            InvoiceCredits = new List<InvoiceCreditSummary>();
            Rejected = new List<string>();
        }
    }

    public class InvoiceCreditSummary
    {
        /// <summary>
        /// Carries the numeric database id as well as the document number.
        /// </summary>
        public long SOPInvoiceCreditID { get; set; }
        public string DocumentNo { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public decimal NetValue { get; set; }
        public decimal TaxValue { get; set; }
        public decimal GrossValue { get; set; }
    }

    public class PostResult
    {
        public string DocumentNo { get; set; }
        public List<PostedInvoiceCredit> Posted { get; set; }

        public PostResult()
        {
            Posted = new List<PostedInvoiceCredit>();
        }
    }

    public class PostedInvoiceCredit
    {
        public string DocumentNo { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public decimal GrossValue { get; set; }
        /// <summary>
        /// Each posted entry has its own Error text, so one PostResult can list invoices or credits
        /// with different outcomes.
        /// </summary>
        public long URN { get; set; }
        public string Error { get; set; }
    }
}
