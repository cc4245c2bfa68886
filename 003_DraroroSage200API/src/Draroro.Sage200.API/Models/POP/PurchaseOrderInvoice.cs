/*
 * Describes an invoice request: a reference, an optional date and lines pairing an item code with
 * an optional unit price. The constructor starts Lines empty, not null.
 */
using System.Collections.Generic;

namespace Draroro.Sage200.API.Models.POP
{
    public class InvoiceRequest
    {
        public string Reference { get; set; }
        public System.DateTime? Date { get; set; }
        public List<InvoiceLine> Lines { get; set; }

        public InvoiceRequest()
        {
            Lines = new List<InvoiceLine>();
        }
    }

    public class InvoiceLine
    {
        public string ItemCode { get; set; }
        public decimal? UnitPrice { get; set; }
    }
}
