/*
 * Holds one POPOrderReturn as a flat list row, filled entirely by Mapper.Copy in the source
 * constructor. PurchaseOrder and PurchaseReturn derive from it and add only pass-through
 * constructors, so orders and returns share every field yet stay distinct types.
 */
using System;
using Sage.Accounting.DataModel;

namespace Draroro.Sage200.API.Models.POP.Lists
{
    public class PurchaseOrderReturn
    {
        public long POPOrderReturnID { get; set; }
        public long DocumentTypeID { get; set; }
        public string DocumentTypeName { get; set; }
        public string DocumentNo { get; set; }
        /// <summary>
        /// DocumentDate and RequestedDeliveryDate are nullable while DateTimeCreated and
        /// DateTimeUpdated are not, so only the first two can be absent.
        /// </summary>
        public DateTime? DocumentDate { get; set; }
        public long DocumentStatusID { get; set; }
        public string DocumentStatusName { get; set; }
        public string SupplierDocumentNo { get; set; }
        public string SupplierAccountNumber { get; set; }
        public string SupplierAccountName { get; set; }
        public DateTime? RequestedDeliveryDate { get; set; }
        public decimal TotalNetValue { get; set; }
        public decimal TotalTaxValue { get; set; }
        public decimal TotalGrossValue { get; set; }
        public long ReceiptReturnStatusID { get; set; }
        public long InvoiceCreditStatusID { get; set; }
        public long CancelledStatusID { get; set; }
        public DateTime DateTimeCreated { get; set; }
        public DateTime DateTimeUpdated { get; set; }

        /// <summary>
        /// No property is assigned here, so any field that Mapper.Copy does not fill keeps its
        /// default value.
        /// </summary>
        public PurchaseOrderReturn(POPOrderReturn source)
        {
            Mapper.Copy(source, this);
        }

        public PurchaseOrderReturn()
        {

        }
    }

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
}
