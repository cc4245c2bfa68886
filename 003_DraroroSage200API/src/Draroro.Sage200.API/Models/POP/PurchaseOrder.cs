/*
 * Defines the inputs for creating a purchase document and for changing its header. It also
 * declares a second PurchaseOrder and PurchaseReturn pair in this namespace that, like the pair
 * under Lists, wraps PurchaseOrderReturn with pass-through constructors. Because the names match,
 * which pair a caller gets depends on its using directives.
 */
using System.Collections.Generic;
using Sage.Accounting.DataModel;
using Draroro.Sage200.API.Models.POP.Lists;

namespace Draroro.Sage200.API.Models.POP
{
    public class PurchaseOrder : PurchaseOrderReturn
    {
        public PurchaseOrder(POPOrderReturn source) : base(source) { }

        public PurchaseOrder() { }
    }

    public class PurchaseReturn : PurchaseOrderReturn
    {
        public PurchaseReturn(POPOrderReturn source) : base(source) { }

        public PurchaseReturn() { }
    }

    public class PurchaseDocumentRequest
    {
        public string Supplier { get; set; }
        public string SupplierDocumentNo { get; set; }
        public System.DateTime? DocumentDate { get; set; }
        public System.DateTime? RequestedDeliveryDate { get; set; }
        public string Warehouse { get; set; }
        public Dictionary<string, string> AnalysisCodes { get; set; }
        public List<PurchaseDocumentLine> Lines { get; set; }

        /// <summary>
        /// Lines starts empty so callers can add to it at once; AnalysisCodes gets no such start
        /// and stays null until set.
        /// </summary>
        public PurchaseDocumentRequest()
        {
            Lines = new List<PurchaseDocumentLine>();
        }
    }

    public class PurchaseDocumentLine
    {
        public string ItemCode { get; set; }
        public decimal Quantity { get; set; }
        public decimal? UnitPrice { get; set; }
        public string Warehouse { get; set; }
    }

    public class PurchaseDocumentHeaderUpdate
    {
        public string SupplierDocumentNo { get; set; }
        public System.DateTime? DocumentDate { get; set; }
        public System.DateTime? RequestedDeliveryDate { get; set; }
        public Dictionary<string, string> AnalysisCodes { get; set; }
    }
}
