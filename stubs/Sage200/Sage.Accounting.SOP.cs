// Stands in for Sage 200's sales order processing (Sage.Accounting.SOP): sales orders and returns with their lines,
// stock allocations against the bins, despatch/receipt notes, invoices and credit notes (posted to the sales ledger
// as customer transactions), the coordinators that drive them (allocation, despatch, print/post invoices, order
// acknowledgements, amend despatch) and price band pricing; stored in the company's SOP tables. Only what the add-on calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.Common.Expressions;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting.OrderProcessing
{
    // The one caller that names a line type by number (ResetLineVatCodesToCustomerVatCodesForm: its standard item lines
    // are (LineTypeEnum)3) fixes the standard line's value; Product/Comment are the names other callers use.
    public enum CustomerTypeEnum { Account = 0, Cash = 1 }
    public enum LineTypeEnum { EnumLineTypeComment = 0, Comment = 0, EnumLineTypeFreeText = 1, EnumLineTypeCharge = 2, EnumLineTypeStandard = 3, Product = 3, Item = 3, Text = 0, Misc = 1, Carriage = 2 }

    /// <summary>Live orders carry no hold (ready for input, released to processing); on hold, cancelled and complete ones don't.</summary>
    public enum DocumentStatusEnum { Live = 0, NoHolds = 0, InputReady = 0, Released = 0, OnHold = 1, Cancelled = 2, Complete = 3, EnumDocumentStatusComplete = 3 }

    public enum DocumentPrintStatusEnum { NotYetBeenPrinted = 0, EnumDocumentPrintStatusNotPrinted = 0, NotPrinted = 0, Unprinted = 0, PrintedOncePlusPrintHasChanged = 1, Printed = 2 }
}

namespace Sage.Accounting.Stock
{
    [PersistentObject(TableName = "AllocationBalance")]
    public class PersistentAllocationBalance : BusinessObject
    {
        protected Field _AllocationBalance, _Allocation, _Reference;

        [MetaDataField(FieldPropertyName = "_AllocationBalance", ColumnName = "AllocationBalanceID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey AllocationBalance => _AllocationBalance.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Allocation", ColumnName = "AllocationID", DbType = DbType.Int64)]
        public virtual DbKey Allocation { get { return _Allocation.GetDbKey(); } set { _Allocation.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Reference { get { return _Reference.GetString(); } set { _Reference.Value = value; } }
    }

    [PersistentObject(TableName = "TransactionHistory")]
    public class PersistentTransactionHistory : BusinessObject
    {
        protected Field _TransactionHistory, _TransactionType, _Reference, _Item;

        [MetaDataField(FieldPropertyName = "_TransactionHistory", ColumnName = "TransactionHistoryID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey TransactionHistory => _TransactionHistory.GetDbKey();

        [MetaDataField(FieldPropertyName = "_TransactionType", ColumnName = "TransactionTypeID", DbType = DbType.Int64)]
        public virtual long TransactionType { get { return _TransactionType.GetInt64(); } set { _TransactionType.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Reference { get { return _Reference.GetString(); } set { _Reference.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey Item { get { return _Item.GetDbKey(); } set { _Item.Value = value; } }
    }

    public enum StockItemTypeEnum { Normal = 0, EnumStockItemTypeStock = 0, NonStock = 1, Service = 2 }

    public class StockSetting
    {
        public bool AllocateIndividualItems { get; set; }
    }

    public class StockLedger
    {
        public StockSetting Setting { get; } = new StockSetting();
    }

    public class StockLedgerFactory
    {
        public static StockLedgerFactory Factory { get; } = new StockLedgerFactory();
        /// <summary>
        /// Each Fetch gives a new ledger whose AllocateIndividualItems is always false in this
        /// stub, whereas Sage reads the company's stock settings.
        /// </summary>
        public StockLedger Fetch() => new StockLedger();
    }

    public static class SOPStockExtensions
    {
        /// <summary>Gives the item its default bin in the warehouse.</summary>
        public static BinItem AddLocation(this StockItem item, DbKey warehouse, Warehouse warehouseObject) => item.AddLocation("Unspecified", warehouseObject);

        /// <summary>Selects the numbers held in the bin, up to the activity quantity.</summary>
        public static void AutoSelect(this TraceableAdjustment adjustment)
        {
            adjustment.Populate();
            decimal left = adjustment.ActivityQuantity;
            foreach (TraceableAdjustmentItem item in adjustment.AdjustmentItems)
            {
                if (left <= 0) break;
                item.Quantity = Math.Min(item.Quantity, left);
                item.IsSelected = true;
                left -= item.Quantity;
            }
        }
    }

    public class Stock
    {
        /// <summary>Moves a quantity from one bin to another.</summary>
        public static void TransferStock(DateTime date, string reference, string secondReference, BinItem from, BinItem to, decimal quantity, object traceable)
        {
            // The traceable argument is ignored in this stub, so only the quantity moves; Sage's
            // transfer also moves the chosen batch or serial numbers of a traceable item.
            new LocationMovementTransfer { TransferDate = date, Reference = reference, SecondReference = secondReference, LocationFrom = from, LocationTo = to, TransferQuantity = quantity }.Post();
        }
    }
}

namespace Sage.Accounting.Exceptions
{
    public class Ex20284Exception : Exception { }
    public class Ex20285Exception : Exception { }
    public class Ex20319Exception : Exception { }
    public class Ex20320Exception : Exception { }
    public class Ex20701Exception : Exception { }
    public class Ex20378Exception : Exception { }
    public class Ex20394Exception : Exception { }
    public class Ex20464Exception : Exception { }
    public class Ex20655Exception : Exception { }
    public class Ex20885Exception : Exception { }
    public class StockItemHoldingInsufficientException : Exception { }
    public class PriceAndDiscountHaveManualValuesException : Exception { }
    public class Ex20301Exception : Exception { }
    public class Ex20235Exception : Exception { }
    public class DeliveryDateIsEarlierThanOrderDateException : Exception { }
    public class DeliveryDateIsInThePastException : Exception { }
}

namespace Sage.ObjectStore
{
    public class FieldIntegrityException : Exception { }
}

namespace Sage.Accounting.CashBook
{
    public class PaymentCloudUnexpectedException : Exception { }
}

namespace Sage.Accounting.Common
{
    public class ConcurrencyLockKey
    {
        public ConcurrencyLockKey(string name, string key) { Name = name; Key = key; }
        public string Name { get; }
        public string Key { get; }
    }

    public class ConcurrencyLock
    {
        public ConcurrencyLockKey Key { get; set; }
        public List<string> FieldValues { get; } = new List<string>();
        public void AddFieldValue(string value) => FieldValues.Add(value);
        internal ActiveLock Held;
    }

    /// <summary>Locks records for a batch: each lock is an active lock row; a lock another user holds fails.</summary>
    public class LockingCoordinator
    {
        public List<ConcurrencyLock> Locks { get; } = new List<ConcurrencyLock>();

        public ConcurrencyLock CreateConcurrencyLock(ConcurrencyLockKey key)
        {
            ConcurrencyLock entry = new ConcurrencyLock { Key = key };
            Locks.Add(entry);
            return entry;
        }

        public void Lock()
        {
            foreach (ConcurrencyLock entry in Locks.Where(l => l.Held == null))
            {
                var held = new ActiveLocks();
                held.Query.Filters.Add(new Filter("TableName", entry.Key.Name));
                held.Query.Filters.Add(new Filter("RecordID", Convert.ToInt64(entry.Key.Key)));
                held.Find();
                if (!held.IsEmpty) continue;
                entry.Held = new ActiveLock { TableName = entry.Key.Name, RecordID = Convert.ToInt64(entry.Key.Key), UserName = Application.ActiveUserName, LockTime = DateTime.Now };
                entry.Held.Update();
            }
        }

        public bool AllEntriesAreLocked => Locks.All(l => l.Held != null);

        public void Clear()
        {
            foreach (ConcurrencyLock entry in Locks.Where(l => l.Held != null)) entry.Held.Delete();
            Locks.Clear();
        }
    }
}

namespace Sage.Accounting.Common.Forms
{
    /// <summary>Lists the locks of a batch that failed; Retry or Cancel.</summary>
    public class FailedBatchLocksForm : System.Windows.Forms.Form
    {
        public FailedBatchLocksForm(LockingCoordinator coordinator)
        {
            var list = new System.Windows.Forms.ListBox { Dock = System.Windows.Forms.DockStyle.Fill };
            foreach (ConcurrencyLock entry in coordinator.Locks.Where(l => l.Held == null)) list.Items.Add(string.Join(" ", entry.FieldValues));
            var retry = new System.Windows.Forms.Button { Text = "Retry", DialogResult = System.Windows.Forms.DialogResult.Retry, Dock = System.Windows.Forms.DockStyle.Bottom };
            var cancel = new System.Windows.Forms.Button { Text = "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel, Dock = System.Windows.Forms.DockStyle.Bottom };
            Controls.Add(list);
            Controls.Add(retry);
            Controls.Add(cancel);
        }

        public string Caption { get { return Text; } set { Text = value; } }
    }
}

namespace Sage.Accounting
{
    [PersistentObject(TableName = "SOPOrderReturn")]
    public class PersistentSOPOrderReturn : AnalysisCodedBusinessObject
    {
        protected Field _SOPOrderReturn, _DocumentNo, _DocumentType, _DocumentStatus, _DocumentPrintStatus, _Customer, _CustomerObject;
        protected Field _CustomerDocumentNo, _DocumentDate, _RequestedDeliveryDate, _TotalNetValue, _TotalTaxValue, _TotalGrossValue, _Warehouse;
        protected Field _PromisedDeliveryDate, _UseInvoiceAddress, _CustomerType, _SubtotalDiscountValue;
        public const string FIELD_DOCUMENTNO = "DocumentNo";

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturn => _SOPOrderReturn.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string DocumentNo { get { return _DocumentNo.GetString(); } set { _DocumentNo.Value = value; } }

        [MetaDataField(FieldPropertyName = "_DocumentNo", ColumnName = "DocumentNo", DbType = DbType.String)]
        public virtual string OrderReturnNo => DocumentNo;

        [MetaDataField(FieldPropertyName = "_DocumentType", ColumnName = "DocumentTypeID", DbType = DbType.Int64)]
        public virtual SOPDocumentTypeEnum DocumentType { get { return (SOPDocumentTypeEnum)_DocumentType.GetInt32(); } set { _DocumentType.Value = value; } }

        [MetaDataField(FieldPropertyName = "_DocumentType", ColumnName = "DocumentTypeID", DbType = DbType.Int64)]
        public virtual DbKey DocumentTypeDbKey => new DbKey((long)DocumentType);

        [MetaDataField(FieldPropertyName = "_DocumentStatus", ColumnName = "DocumentStatusID", DbType = DbType.Int64)]
        public virtual DocumentStatusEnum DocumentStatus { get { return (DocumentStatusEnum)_DocumentStatus.GetInt32(); } set { _DocumentStatus.Value = value; } }

        [MetaDataField(FieldPropertyName = "_DocumentPrintStatus", ColumnName = "DocumentPrintStatusID", DbType = DbType.Int64)]
        public virtual DocumentPrintStatusEnum DocumentPrintStatus => (DocumentPrintStatusEnum)_DocumentPrintStatus.GetInt32();

        [MetaDataField(FieldPropertyName = "_DocumentPrintStatus", ColumnName = "DocumentPrintStatusID", DbType = DbType.Int64)]
        public virtual DbKey DocumentPrintStatusDbKey { get { return new DbKey(_DocumentPrintStatus.GetInt64()); } set { _DocumentPrintStatus.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Customer", ColumnName = "CustomerID", DbType = DbType.Int64, LinkedFieldName = "Customer")]
        public virtual DbKey CustomerDbKey { get { return _Customer.GetDbKey(); } set { _CustomerObject.Value = null; _Customer.Value = value; } }

        [MetaDataField(FieldPropertyName = "_CustomerObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "CustomerDbKey")]
        public virtual SalesLedger.Customer Customer
        {
            get { return (SalesLedger.Customer)(_CustomerObject.IsNull ? _CustomerObject.ValueRaw = GetForeignObject(new SalesLedger.Customer(), CustomerDbKey) : _CustomerObject.Value); }
            set { _CustomerObject.ValueRaw = value; _Customer.Value = value; }
        }

        [MetaDataField(DbType = DbType.String)]
        public virtual string CustomerDocumentNo { get { return _CustomerDocumentNo.GetString(); } set { _CustomerDocumentNo.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DocumentDate { get { return _DocumentDate.GetDateTime(); } set { _DocumentDate.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime RequestedDeliveryDate { get { return _RequestedDeliveryDate.GetDateTime(); } set { _RequestedDeliveryDate.Value = value; } }

        [MetaDataField(FieldPropertyName = "_RequestedDeliveryDate", ColumnName = "RequestedDeliveryDate", DbType = DbType.DateTime)]
        public virtual DateTime RequiredDate => RequestedDeliveryDate;

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime PromisedDeliveryDate { get { return _PromisedDeliveryDate.GetDateTime(); } set { _PromisedDeliveryDate.Value = value; } }

        /// <summary>The order and despatch dates the add-on keeps on orders and their lines (columns of the company's own).</summary>
        protected Field _OrderDate, _DespatchDate;

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime OrderDate { get { return _OrderDate.GetDateTime(); } set { _OrderDate.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DespatchDate { get { return _DespatchDate.GetDateTime(); } set { _DespatchDate.Value = value; } }

        /// <summary>Whether the document delivers to the customer's invoice address (false once it has its own delivery address).</summary>
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool UseInvoiceAddress { get { return _UseInvoiceAddress.IsNull || _UseInvoiceAddress.GetBoolean(); } set { _UseInvoiceAddress.Value = value; } }

        /// <summary>Whether the order is for an account customer or a cash one.</summary>
        [MetaDataField(FieldPropertyName = "_CustomerType", ColumnName = "CustomerTypeID", DbType = DbType.Int64)]
        public virtual CustomerTypeEnum CustomerType { get { return (CustomerTypeEnum)_CustomerType.GetInt32(); } set { _CustomerType.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal SubtotalDiscountValue { get { return _SubtotalDiscountValue.GetDecimal(); } set { _SubtotalDiscountValue.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseDbKey { get { return _Warehouse.GetDbKey(); } set { _Warehouse.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TotalNetValue { get { return _TotalNetValue.GetDecimal(); } set { _TotalNetValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TotalTaxValue { get { return _TotalTaxValue.GetDecimal(); } set { _TotalTaxValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TotalGrossValue { get { return _TotalGrossValue.GetDecimal(); } set { _TotalGrossValue.Value = value; } }
    }

    /// <summary>A document's own delivery address.</summary>
    [PersistentObject(TableName = "SOPDocDelAddress")]
    public class PersistentSOPDocDelAddress : BusinessObject
    {
        protected Field _SOPDocDelAddress, _SOPOrderReturn, _SOPOrderReturnObject, _UseInvoiceAddress, _CountryCode;
        protected Field _Description, _PostalName, _AddressLine1, _AddressLine2, _AddressLine3, _AddressLine4, _City, _County, _Country;
        protected Field _PostCode, _Contact, _TelephoneNo, _FaxNo, _EmailAddress, _TaxNo;

        [MetaDataField(FieldPropertyName = "_SOPDocDelAddress", ColumnName = "SOPDocDelAddressID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPDocDelAddress => _SOPDocDelAddress.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64, LinkedFieldName = "SOPOrderReturn")]
        public virtual DbKey SOPOrderReturnDbKey { get { return _SOPOrderReturn.GetDbKey(); } set { _SOPOrderReturnObject.Value = null; _SOPOrderReturn.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "SOPOrderReturnDbKey")]
        public virtual SOPOrderReturn SOPOrderReturn
        {
            get { return (SOPOrderReturn)(_SOPOrderReturnObject.IsNull ? _SOPOrderReturnObject.ValueRaw = GetForeignObject(new SOPOrderReturn(), SOPOrderReturnDbKey) : _SOPOrderReturnObject.Value); }
            set { _SOPOrderReturnObject.ValueRaw = value; _SOPOrderReturn.Value = value; }
        }

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool UseInvoiceAddress { get { return _UseInvoiceAddress.GetBoolean(); } set { _UseInvoiceAddress.Value = value; } }

        [MetaDataField(FieldPropertyName = "_CountryCode", ColumnName = "SYSCountryCodeID", DbType = DbType.Int64)]
        public virtual DbKey CountryCodeDbKey { get { return _CountryCode.GetDbKey(); } set { _CountryCode.Value = value; } }

        public SystemManager.CountryCode CountryCode
        {
            get { return (SystemManager.CountryCode)GetForeignObject(new SystemManager.CountryCode(), CountryCodeDbKey); }
            set { CountryCodeDbKey = value?.SYSCountryCode; }
        }

        [MetaDataField(DbType = DbType.String)] public virtual string Description { get { return _Description.GetString(); } set { _Description.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string PostalName { get { return _PostalName.GetString(); } set { _PostalName.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine1 { get { return _AddressLine1.GetString(); } set { _AddressLine1.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine2 { get { return _AddressLine2.GetString(); } set { _AddressLine2.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine3 { get { return _AddressLine3.GetString(); } set { _AddressLine3.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine4 { get { return _AddressLine4.GetString(); } set { _AddressLine4.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string City { get { return _City.GetString(); } set { _City.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string County { get { return _County.GetString(); } set { _County.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string Country { get { return _Country.GetString(); } set { _Country.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string PostCode { get { return _PostCode.GetString(); } set { _PostCode.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string Contact { get { return _Contact.GetString(); } set { _Contact.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string TelephoneNo { get { return _TelephoneNo.GetString(); } set { _TelephoneNo.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string FaxNo { get { return _FaxNo.GetString(); } set { _FaxNo.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string EmailAddress { get { return _EmailAddress.GetString(); } set { _EmailAddress.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string TaxNo { get { return _TaxNo.GetString(); } set { _TaxNo.Value = value; } }
    }

    [PersistentObject(TableName = "SOPOrderReturnLine")]
    public class PersistentSOPOrderReturnLine : BusinessObject
    {
        protected Field _SOPOrderReturnLine, _UnitDiscountPercent, _UnitDiscountValue;
        protected Field _SOPOrderReturn, _SOPOrderReturnObject;
        protected Field _PrintSequenceNumber;
        protected Field _ItemCode;
        protected Field _UnitSellingPrice;
        protected Field _LineType, _Item, _WarehouseItem, _ItemDescription, _ProductClass, _StockItemType, _TaxCode;
        protected Field _LineQuantity, _DespatchReceiptQuantity, _InvoiceCreditQuantity, _AllocatedQuantity, _LineTotalValue, _LineTaxValue;
        protected Field _RequestedDeliveryDate;

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnLine => _SOPOrderReturnLine.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64, LinkedFieldName = "SOPOrderReturn")]
        public virtual DbKey SOPOrderReturnDbKey { get { return _SOPOrderReturn.GetDbKey(); } set { _SOPOrderReturnObject.Value = null; _SOPOrderReturn.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey OrderReturn => SOPOrderReturnDbKey;

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "SOPOrderReturnDbKey")]
        public virtual SOPOrderReturn SOPOrderReturn
        {
            get { return (SOPOrderReturn)(_SOPOrderReturnObject.IsNull ? _SOPOrderReturnObject.ValueRaw = GetForeignObject(new SOPOrderReturn(), SOPOrderReturnDbKey) : _SOPOrderReturnObject.Value); }
            set { _SOPOrderReturnObject.ValueRaw = value; _SOPOrderReturn.Value = value; }
        }

        [MetaDataField(DbType = DbType.Int16)]
        public virtual short PrintSequenceNumber { get { return _PrintSequenceNumber.GetInt16(); } set { _PrintSequenceNumber.Value = value; } }

        [MetaDataField(FieldPropertyName = "_LineType", ColumnName = "LineTypeID", DbType = DbType.Int64)]
        public virtual LineTypeEnum LineType { get { return (LineTypeEnum)_LineType.GetInt32(); } set { _LineType.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string ItemCode { get { return _ItemCode.GetString(); } set { _ItemCode.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string ItemDescription { get { return _ItemDescription.GetString(); } set { _ItemDescription.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string ProductClass { get { return _ProductClass.GetString(); } set { _ProductClass.Value = value; } }

        [MetaDataField(FieldPropertyName = "_StockItemType", ColumnName = "StockItemTypeID", DbType = DbType.Int64)]
        public virtual StockItemTypeEnum StockItemType { get { return (StockItemTypeEnum)_StockItemType.GetInt32(); } set { _StockItemType.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _Item.Value = value; } }

        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseItemDbKey { get { return _WarehouseItem.GetDbKey(); } set { _WarehouseItem.Value = value; } }

        [MetaDataField(FieldPropertyName = "_TaxCode", ColumnName = "SYSTaxRateID", DbType = DbType.Int64)]
        public virtual DbKey TaxCodeDbKey { get { return _TaxCode.GetDbKey(); } set { _TaxCode.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal LineQuantity { get { return _LineQuantity.GetDecimal(); } set { _LineQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal DespatchReceiptQuantity { get { return _DespatchReceiptQuantity.GetDecimal(); } set { _DespatchReceiptQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal InvoiceCreditQuantity { get { return _InvoiceCreditQuantity.GetDecimal(); } set { _InvoiceCreditQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal AllocatedQuantity { get { return _AllocatedQuantity.GetDecimal(); } set { _AllocatedQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal UnitSellingPrice { get { return _UnitSellingPrice.GetDecimal(); } set { _UnitSellingPrice.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)] public virtual decimal UnitDiscountPercent { get { return _UnitDiscountPercent.GetDecimal(); } set { _UnitDiscountPercent.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)] public virtual decimal UnitDiscountValue { get { return _UnitDiscountValue.GetDecimal(); } set { _UnitDiscountValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal LineTotalValue { get { return _LineTotalValue.GetDecimal(); } set { _LineTotalValue.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime RequestedDeliveryDate { get { return _RequestedDeliveryDate.GetDateTime(); } set { _RequestedDeliveryDate.Value = value; } }

        /// <summary>The order and despatch dates the add-on keeps on orders and their lines (columns of the company's own).</summary>
        protected Field _OrderDate, _DespatchDate;

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime OrderDate { get { return _OrderDate.GetDateTime(); } set { _OrderDate.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DespatchDate { get { return _DespatchDate.GetDateTime(); } set { _DespatchDate.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal LineTaxValue { get { return _LineTaxValue.GetDecimal(); } set { _LineTaxValue.Value = value; } }
    }

    [PersistentObject(TableName = "SOPDespatchReceipt")]
    public class PersistentSOPDespatchReceipt : BusinessObject
    {
        protected Field _SOPDespatchReceipt, _DocumentNo, _SOPOrderReturn, _DocumentDate, _IsDespatch;

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceipt", ColumnName = "SOPDespatchReceiptID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceipt => _SOPDespatchReceipt.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string DocumentNo { get { return _DocumentNo.GetString(); } set { _DocumentNo.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnDbKey { get { return _SOPOrderReturn.GetDbKey(); } set { _SOPOrderReturn.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DocumentDate { get { return _DocumentDate.GetDateTime(); } set { _DocumentDate.Value = value; } }

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool IsDespatch { get { return _IsDespatch.GetBoolean(); } set { _IsDespatch.Value = value; } }
    }

    [PersistentObject(TableName = "SOPDespatchReceiptLine")]
    public class PersistentSOPDespatchReceiptLine : BusinessObject
    {
        protected Field _SOPDespatchReceiptLine, _SOPDespatchReceipt, _SOPOrderReturnLine, _OrderReturnNo, _ItemCode, _DespatchReceiptQuantity;

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceiptLine", ColumnName = "SOPDespatchReceiptLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceiptLineID => _SOPDespatchReceiptLine.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceiptLine", ColumnName = "SOPDespatchReceiptLineID", DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceiptLine => SOPDespatchReceiptLineID;

        [MetaDataField(FieldPropertyName = "_SOPDespatchReceipt", ColumnName = "SOPDespatchReceiptID", DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceiptDbKey { get { return _SOPDespatchReceipt.GetDbKey(); } set { _SOPDespatchReceipt.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnLine { get { return _SOPOrderReturnLine.GetDbKey(); } set { _SOPOrderReturnLine.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnNo { get { return _OrderReturnNo.GetString(); } set { _OrderReturnNo.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string ItemCode { get { return _ItemCode.GetString(); } set { _ItemCode.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal DespatchReceiptQuantity { get { return _DespatchReceiptQuantity.GetDecimal(); } set { _DespatchReceiptQuantity.Value = value; } }
    }

    [PersistentObject(TableName = "SOPInvoiceCredit")]
    public class PersistentSOPInvoiceCredit : BusinessObject
    {
        protected Field _SOPInvoiceCredit, _DocumentNo, _Customer, _InvoiceCreditType, _DocumentDate, _Posted, _OrderReturnNo;
        protected Field _TotalNetValue, _TotalTaxValue, _SYSDocumentLayoutVersion, _SOPOrderReturn, _SecondReference;

        /// <summary>The order or return invoiced.</summary>
        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnDbKey { get { return _SOPOrderReturn.GetDbKey(); } set { _SOPOrderReturn.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string SecondReference { get { return _SecondReference.GetString(); } set { _SecondReference.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SOPInvoiceCredit", ColumnName = "SOPInvoiceCreditID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPInvoiceCredit => _SOPInvoiceCredit.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string DocumentNo { get { return _DocumentNo.GetString(); } set { _DocumentNo.Value = value; } }

        /// <summary>The number of the order or return invoiced.</summary>
        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnNo { get { return _OrderReturnNo.GetString(); } set { _OrderReturnNo.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Customer", ColumnName = "CustomerID", DbType = DbType.Int64)]
        public virtual DbKey CustomerDbKey { get { return _Customer.GetDbKey(); } set { _Customer.Value = value; } }

        public SalesLedger.Customer Customer => (SalesLedger.Customer)GetForeignObject(new SalesLedger.Customer(), CustomerDbKey);

        [MetaDataField(FieldPropertyName = "_InvoiceCreditType", ColumnName = "InvoiceCreditTypeID", DbType = DbType.Int64)]
        public virtual SOPInvoiceCreditTypeEnum InvoiceCreditType { get { return (SOPInvoiceCreditTypeEnum)_InvoiceCreditType.GetInt32(); } set { _InvoiceCreditType.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DocumentDate { get { return _DocumentDate.GetDateTime(); } set { _DocumentDate.Value = value; } }

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool Posted { get { return _Posted.GetBoolean(); } set { _Posted.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TotalNetValue { get { return _TotalNetValue.GetDecimal(); } set { _TotalNetValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TotalTaxValue { get { return _TotalTaxValue.GetDecimal(); } set { _TotalTaxValue.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SYSDocumentLayoutVersion", ColumnName = "SYSDocumentLayoutVersionID", DbType = DbType.Int64)]
        public virtual DbKey SYSDocumentLayoutVersionID { get { return _SYSDocumentLayoutVersion.GetDbKey(); } set { _SYSDocumentLayoutVersion.Value = value; } }
    }

    [PersistentObject(TableName = "SOPInvoiceCreditLine")]
    public class PersistentSOPInvoiceCreditLine : BusinessObject
    {
        protected Field _SOPInvoiceCreditLine, _SOPInvoiceCredit, _SOPOrderReturn, _SOPOrderReturnLine, _ItemCode, _InvoiceCreditQuantity, _NetValue, _TaxValue;

        [MetaDataField(FieldPropertyName = "_SOPInvoiceCreditLine", ColumnName = "SOPInvoiceCreditLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPInvoiceCreditLine => _SOPInvoiceCreditLine.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPInvoiceCredit", ColumnName = "SOPInvoiceCreditID", DbType = DbType.Int64)]
        public virtual DbKey SOPInvoiceCreditDbKey { get { return _SOPInvoiceCredit.GetDbKey(); } set { _SOPInvoiceCredit.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnDbKey { get { return _SOPOrderReturn.GetDbKey(); } set { _SOPOrderReturn.Value = value; } }

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnLine { get { return _SOPOrderReturnLine.GetDbKey(); } set { _SOPOrderReturnLine.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string ItemCode { get { return _ItemCode.GetString(); } set { _ItemCode.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal InvoiceCreditQuantity { get { return _InvoiceCreditQuantity.GetDecimal(); } set { _InvoiceCreditQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal NetValue { get { return _NetValue.GetDecimal(); } set { _NetValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TaxValue { get { return _TaxValue.GetDecimal(); } set { _TaxValue.Value = value; } }
    }

    /// <summary>
    /// Profit analysis of a despatch or invoice line. The add-on finds them by "&lt;Alias&gt;.&lt;Column&gt;"; the alias joins
    /// this table to itself, whose column holds the line's key.
    /// </summary>
    public abstract class PersistentLineProfitAnalysis : BusinessObject
    {
        protected Field _ProfitAnalysis, _Line, _CostValue, _SellingValue;
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal CostValue { get { return _CostValue.GetDecimal(); } set { _CostValue.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal SellingValue { get { return _SellingValue.GetDecimal(); } set { _SellingValue.Value = value; } }
    }

    [PersistentObject(TableName = "SOPDespatchLineProfitAnalysis")]
    public class PersistentSOPDespatchLineProfitAnalysis : PersistentLineProfitAnalysis
    {
        [MetaDataField(FieldPropertyName = "_ProfitAnalysis", ColumnName = "SOPDespatchLineProfitAnalysisID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchLineProfitAnalysis => _ProfitAnalysis.GetDbKey();
        [MetaDataField(FieldPropertyName = "_Line", ColumnName = "SOPDespatchReceiptLine", DbType = DbType.Int64)]
        public virtual DbKey SOPDespatchReceiptLineDbKey { get { return _Line.GetDbKey(); } set { _Line.Value = value; } }
    }

    [PersistentObject(TableName = "InvoiceLineProfitAnalysis")]
    public class PersistentInvoiceLineProfitAnalysis : PersistentLineProfitAnalysis
    {
        [MetaDataField(FieldPropertyName = "_ProfitAnalysis", ColumnName = "InvoiceLineProfitAnalysisID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey InvoiceLineProfitAnalysis => _ProfitAnalysis.GetDbKey();
        [MetaDataField(FieldPropertyName = "_Line", ColumnName = "InvoiceLineID", DbType = DbType.Int64)]
        public virtual DbKey InvoiceLineDbKey { get { return _Line.GetDbKey(); } set { _Line.Value = value; } }
    }

    [PersistentObject(TableName = "SOPSetting")]
    public class PersistentSOPSetting : BusinessObject
    {
        protected Field _SOPSetting, _PrintOrderAcknowledges, _PrintDespatchNotes;
        [MetaDataField(FieldPropertyName = "_SOPSetting", ColumnName = "SOPSettingID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPSetting => _SOPSetting.GetDbKey();
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool PrintOrderAcknowledges { get { return _PrintOrderAcknowledges.GetBoolean(); } set { _PrintOrderAcknowledges.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool PrintDespatchNotes { get { return _PrintDespatchNotes.GetBoolean(); } set { _PrintDespatchNotes.Value = value; } }
    }

    /// <summary>A price of an item in a price band.</summary>
    [PersistentObject(TableName = "StockItemPrice")]
    public class PersistentStockItemPrice : BusinessObject
    {
        protected Field _StockItemPrice, _Item, _PriceBand, _Price;
        [MetaDataField(FieldPropertyName = "_StockItemPrice", ColumnName = "StockItemPriceID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey StockItemPrice => _StockItemPrice.GetDbKey();
        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _Item.Value = value; } }
        [MetaDataField(FieldPropertyName = "_PriceBand", ColumnName = "PriceBandID", DbType = DbType.Int64)]
        public virtual DbKey PriceBandDbKey { get { return _PriceBand.GetDbKey(); } set { _PriceBand.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal Price { get { return _Price.GetDecimal(); } set { _Price.Value = value; } }
    }

    [PersistentObject(TableName = "PriceBand")]
    public class PersistentPriceBand : BusinessObject
    {
        protected Field _PriceBand, _Name;
        [MetaDataField(FieldPropertyName = "_PriceBand", ColumnName = "PriceBandID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey PriceBand => _PriceBand.GetDbKey();
        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    /// <summary>A customer account's price band (a column of the customer's table).</summary>
    [PersistentObject(TableName = "SLCustomerAccount")]
    public class PersistentCustomerPriceBand : BusinessObject
    {
        protected Field _SLCustomerAccount, _PriceBand;
        [MetaDataField(FieldPropertyName = "_SLCustomerAccount", ColumnName = "SLCustomerAccountID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SLCustomerAccount => _SLCustomerAccount.GetDbKey();
        [MetaDataField(FieldPropertyName = "_PriceBand", ColumnName = "PriceBandID", DbType = DbType.Int64)]
        public virtual DbKey PriceBandDbKey { get { return _PriceBand.GetDbKey(); } set { _PriceBand.Value = value; } }
    }
}

namespace Sage.Accounting.SOP
{
    /// <summary>The part of a line's allocation held in one bin.</summary>
    [PersistentObject(TableName = "SOPAllocationLine")]
    public class PersistentSOPAllocationLine : BusinessObject
    {
        protected Field _SOPAllocationLine, _SOPOrderReturnLine, _BinItem, _AllocatedQuantity, _Reference;

        [MetaDataField(FieldPropertyName = "_SOPAllocationLine", ColumnName = "SOPAllocationLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey Allocation => _SOPAllocationLine.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnLine { get { return _SOPOrderReturnLine.GetDbKey(); } set { _SOPOrderReturnLine.Value = value; } }

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", DbType = DbType.Int64)]
        public virtual DbKey BinItemDbKey { get { return _BinItem.GetDbKey(); } set { _BinItem.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal AllocatedQuantity { get { return _AllocatedQuantity.GetDecimal(); } set { _AllocatedQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Reference { get { return _Reference.GetString(); } set { _Reference.Value = value; } }
    }

    public enum SOPDocumentTypeEnum { SaleOrder = 0, Return = 1 }
    public enum SOPInvoiceCreditTypeEnum { Standard = 0, CreditNote = 1, Credit = 1 }
    public enum SOPConfirmationIntentEnum { Despatch = 0, NoConfirmation = 1 }
    public enum SOPPostInvCredSelectorTypeEnum { ByDespatch, ByInvoiceCredit, Invoices, Credits }

    /// <summary>A sales order or return with its lines.</summary>
    public class SOPOrderReturn : PersistentSOPOrderReturn, Common.IAnalysisCodedEntity
    {
        public Common.AnalysisCodeMappingCollection AnalysisCodeMappings => Common.AnalysisCodeMappingCollection.For("SOP Document");

        private SOPOrderReturnLines _lines;
        private string _tempDocumentNo;

        public Warehouse Warehouse
        {
            get { return (Warehouse)GetForeignObject(new Warehouse(), WarehouseDbKey); }
            set { WarehouseDbKey = value?.Warehouse; }
        }

        /// <summary>The document's own delivery address, or null when it has none.</summary>
        public SOPDocDelAddress SOPDocDelAddress
        {
            get
            {
                var addresses = new SOPDocDelAddresses();
                addresses.Query.Filters.Add(new Filter("SOPOrderReturn", SOPOrderReturn));
                addresses.Find();
                return addresses.First;
            }
        }

        /// <summary>The number the document carries until it is given its real one.</summary>
        public string TempDocumentNo { get { return _tempDocumentNo ?? (_tempDocumentNo = TemporaryDocumentNumberManager.GetNextTemporaryDocumentNumber()); } set { _tempDocumentNo = value; } }

        /// <summary>The lines (found on first use; Find again to refresh).</summary>
        public SOPOrderReturnLines Lines
        {
            get
            {
                if (_lines == null)
                {
                    _lines = new SOPOrderReturnLines();
                    _lines.Query.Filters.Add(new Filter("SOPOrderReturnDbKey", SOPOrderReturn));
                    _lines.Find();
                }
                return _lines;
            }
        }

        /// <summary>Sums the lines' values into the order's totals.</summary>
        public void CalculateValues()
        {
            List<SOPOrderReturnLine> lines = Lines.Cast<SOPOrderReturnLine>().ToList();
            TotalNetValue = lines.Sum(l => l.LineTotalValue);
            TotalTaxValue = lines.Sum(l => l.LineTaxValue);
            TotalGrossValue = TotalNetValue + TotalTaxValue;
        }

        /// <summary>Saves the order; a live order whose lines are all invoiced in full is complete.</summary>
        public void Post()
        {
            List<SOPOrderReturnLine> lines = SOPOrderReturnLines.Of(SOPOrderReturn);
            List<SOPOrderReturnLine> items = lines.Where(l => l.LineType != LineTypeEnum.EnumLineTypeComment).ToList();
            if (DocumentStatus == DocumentStatusEnum.Live && items.Count > 0 && items.All(l => l.InvoiceCreditQuantity >= l.LineQuantity))
                DocumentStatus = DocumentStatusEnum.Complete;
            Update();
        }

        /// <summary>Cancels what is outstanding on every line and the order itself.</summary>
        /// <summary>Cancels every line and the document; returns the cancelled document.</summary>
        public SOPOrderReturn Cancel()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                foreach (SOPOrderReturnLine line in SOPOrderReturnLines.Of(SOPOrderReturn)) line.CancelLine();
                _lines = null;
                CalculateValues();
                DocumentStatus = DocumentStatusEnum.Cancelled;
                Update();
                transaction.Commit();
            }
            _lines = null;
            return this;
        }

        /// <summary>The next number of this kind of document: one more than the highest numeric number held.</summary>
        internal static string NextNumber(PersistentObject kind, string column, string where = "")
        {
            CompanyStore.EnsureSchema(kind.Map, null);
            long max = 0;
            foreach (object[] row in CompanyStore.Rows("SELECT [" + column + "] FROM [" + kind.Map.Table + "]" + where))
                if (long.TryParse(Convert.ToString(row[0]), out long n) && n > max) max = n;
            return (max + 1).ToString("D10");
        }

        public override void Update()
        {
            if (string.IsNullOrEmpty(DocumentNo))
                DocumentNo = NextNumber(this, "DocumentNo", " WHERE [DocumentTypeID] = " + (int)DocumentType);
            if (DocumentDate == DateTime.MinValue) DocumentDate = Sage.Common.Clock.Today;
            if (OrderDate == DateTime.MinValue) OrderDate = DocumentDate;
            base.Update();
        }
    }

    public class SOPOrder : SOPOrderReturn
    {
        public SOPOrder() { DocumentType = SOPDocumentTypeEnum.SaleOrder; }
    }

    public class SOPReturn : SOPOrderReturn
    {
        public SOPReturn() { DocumentType = SOPDocumentTypeEnum.Return; }

        /// <summary>Confirms the return: it is live to receive against.</summary>
        public void Confirm(bool confirm)
        {
            if (confirm) DocumentStatus = DocumentStatusEnum.Live;
        }
    }

    /// <summary>The address printed on an invoice or credit note.</summary>
    [PersistentObject(TableName = "SOPInvCredAddress")]
    public class PersistentSOPInvCredAddress : BusinessObject
    {
        protected Field _SOPInvCredAddress, _SOPInvoiceCredit, _PostalName, _AddressLine1, _AddressLine2, _AddressLine3, _AddressLine4, _City, _County, _PostCode, _Country;

        [MetaDataField(FieldPropertyName = "_SOPInvCredAddress", ColumnName = "SOPInvCredAddressID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPInvCredAddress => _SOPInvCredAddress.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPInvoiceCredit", ColumnName = "SOPInvoiceCreditID", DbType = DbType.Int64)]
        public virtual DbKey SOPInvoiceCreditDbKey { get { return _SOPInvoiceCredit.GetDbKey(); } set { _SOPInvoiceCredit.Value = value; } }

        [MetaDataField(DbType = DbType.String)] public virtual string PostalName { get { return _PostalName.GetString(); } set { _PostalName.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine1 { get { return _AddressLine1.GetString(); } set { _AddressLine1.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine2 { get { return _AddressLine2.GetString(); } set { _AddressLine2.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine3 { get { return _AddressLine3.GetString(); } set { _AddressLine3.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine4 { get { return _AddressLine4.GetString(); } set { _AddressLine4.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string City { get { return _City.GetString(); } set { _City.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string County { get { return _County.GetString(); } set { _County.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string PostCode { get { return _PostCode.GetString(); } set { _PostCode.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string Country { get { return _Country.GetString(); } set { _Country.Value = value; } }
    }

    public class SOPInvCredAddress : PersistentSOPInvCredAddress { }
    public class SOPInvCredAddresses : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPInvCredAddress());
    }

    /// <summary>The invoice address given on an order of a cash account; invoices of the order are addressed to it.</summary>
    [PersistentObject(TableName = "CashAcctInvoiceAddress")]
    public class PersistentCashAcctInvoiceAddress : BusinessObject
    {
        public const string FIELD_SOPORDERRETURNDBKEY = "SOPOrderReturnDbKey";
        protected Field _CashAcctInvoiceAddress, _SOPOrderReturn, _PostalName, _AddressLine1, _AddressLine2, _AddressLine3, _AddressLine4, _City, _County, _PostCode, _Country;

        [MetaDataField(FieldPropertyName = "_CashAcctInvoiceAddress", ColumnName = "CashAcctInvoiceAddressID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey CashAcctInvoiceAddress => _CashAcctInvoiceAddress.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnDbKey { get { return _SOPOrderReturn.GetDbKey(); } set { _SOPOrderReturn.Value = value; } }

        [MetaDataField(DbType = DbType.String)] public virtual string PostalName { get { return _PostalName.GetString(); } set { _PostalName.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine1 { get { return _AddressLine1.GetString(); } set { _AddressLine1.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine2 { get { return _AddressLine2.GetString(); } set { _AddressLine2.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine3 { get { return _AddressLine3.GetString(); } set { _AddressLine3.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string AddressLine4 { get { return _AddressLine4.GetString(); } set { _AddressLine4.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string City { get { return _City.GetString(); } set { _City.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string County { get { return _County.GetString(); } set { _County.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string PostCode { get { return _PostCode.GetString(); } set { _PostCode.Value = value; } }
        [MetaDataField(DbType = DbType.String)] public virtual string Country { get { return _Country.GetString(); } set { _Country.Value = value; } }
    }

    public class CashAcctInvoiceAddress : PersistentCashAcctInvoiceAddress { }
    public class CashAcctInvoiceAddresses : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new CashAcctInvoiceAddress());
        public new CashAcctInvoiceAddress First => (CashAcctInvoiceAddress)base.First;
    }

    public class SOPDocDelAddress : PersistentSOPDocDelAddress { }

    public class SOPDocDelAddresses : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPDocDelAddress());
        public new SOPDocDelAddress First => (SOPDocDelAddress)base.First;
    }

    public class SOPOrderReturns : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPOrderReturn());
        public new SOPOrderReturn First => (SOPOrderReturn)base.First;
    }

    public class SOPOrders : PersistentObjectCollection
    {
        public SOPOrders() { Query.Filters.Add(new Filter("DocumentType", SOPDocumentTypeEnum.SaleOrder)); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPOrder());
        public new SOPOrder First => (SOPOrder)base.First;
    }

    public class SOPReturns : PersistentObjectCollection
    {
        public SOPReturns() { Query.Filters.Add(new Filter("DocumentType", SOPDocumentTypeEnum.Return)); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPReturn());
        public new SOPReturn First => (SOPReturn)base.First;
    }

    /// <summary>A line of an order or return.</summary>
    public class SOPOrderReturnLine : PersistentSOPOrderReturnLine
    {
        public StockItem Item
        {
            get { return (StockItem)GetForeignObject(new StockItem(), ItemDbKey); }
            set { ItemDbKey = value?.Item; if (value != null && string.IsNullOrEmpty(ItemCode)) { ItemCode = value.Code; ItemDescription = value.Name; } }
        }

        public WarehouseItem WarehouseItem
        {
            get { return (WarehouseItem)GetForeignObject(new WarehouseItem(), WarehouseItemDbKey); }
            set { WarehouseItemDbKey = value?.WarehouseItem; }
        }

        public TaxModule.TaxCode TaxCode
        {
            get { return (TaxModule.TaxCode)GetForeignObject(new TaxModule.TaxCode(), TaxCodeDbKey); }
            set { TaxCodeDbKey = value?.SYSTaxRate; }
        }

        /// <summary>The line's value at its quantity and price, with tax at its tax code's rate.</summary>
        public void RecalculateValues()
        {
            LineTotalValue = Math.Round(LineQuantity * UnitSellingPrice, 2);
            LineTaxValue = Math.Round(LineTotalValue * (TaxCode?.TaxRate ?? 0) / 100, 2);
        }

        public void CalculateValues() => RecalculateValues();

        /// <summary>Saves the line.</summary>
        public virtual void Post()
        {
            // The quantities allocated, despatched and invoiced are the allocation's, despatch's and invoice's to keep.
            var held = new PersistentSOPOrderReturnLine();
            if (!SOPOrderReturnLine.IsNull && held.Read(SOPOrderReturnLine))
            {
                _AllocatedQuantity.ValueRaw = held.AllocatedQuantity;
                _DespatchReceiptQuantity.ValueRaw = held.DespatchReceiptQuantity;
                _InvoiceCreditQuantity.ValueRaw = held.InvoiceCreditQuantity;
            }
            Update();
        }

        /// <summary>
        /// Saves the line with its values recalculated (as Sage's line recalculates them when its quantity, price or tax code change);
        /// an allocation above what is outstanding is cut to it.
        /// </summary>
        public override void Update()
        {
            if (LineType != LineTypeEnum.EnumLineTypeComment) RecalculateValues();
            decimal outstanding = Math.Max(0, LineQuantity - DespatchReceiptQuantity);
            if (AllocatedQuantity > outstanding) SOPAllocation.SetAllocated(this, outstanding);
            else base.Update();
        }

        /// <summary>Cancels what is outstanding: the allocation is released; a line with nothing despatched goes, else its quantity is cut to what was despatched.</summary>
        public void CancelLine()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                SOPAllocation.SetAllocated(this, 0);
                if (DespatchReceiptQuantity == 0)
                    Delete();
                else
                {
                    LineQuantity = DespatchReceiptQuantity;
                    Post();
                }
                transaction.Commit();
            }
        }
    }

    public class SOPStandardItemLine : SOPOrderReturnLine
    {
        private decimal? _toAllocate;

        public SOPStandardItemLine() { LineType = LineTypeEnum.EnumLineTypeStandard; }

        /// <summary>The quantity the line is to have allocated when posted.</summary>
        public decimal ToAllocateQuantity { get { return _toAllocate ?? AllocatedQuantity; } set { _toAllocate = value; } }

        /// <summary>Saves the line (taking the order's warehouse holding of its item, and its customer's tax code, when it has none) and allocates what was asked.</summary>
        public override void Post()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                if (TaxCodeDbKey.IsNull) TaxCodeDbKey = SOPOrderReturn?.Customer?.DefaultTaxCodeDbKey;
                if (WarehouseItemDbKey.IsNull && !ItemDbKey.IsNull)
                {
                    var holdings = new WarehouseItems();
                    holdings.Query.Filters.Add(new Filter("ItemDbKey", ItemDbKey));
                    if (!SOPOrderReturn.WarehouseDbKey.IsNull) holdings.Query.Filters.Add(new Filter("WarehouseDbKey", SOPOrderReturn.WarehouseDbKey));
                    holdings.Find();
                    WarehouseItemDbKey = holdings.First?.WarehouseItem;
                }
                base.Post();
                if (_toAllocate.HasValue) SOPAllocation.SetAllocated(this, _toAllocate.Value);
                _toAllocate = null;
                transaction.Commit();
            }
        }
    }

    public class SOPFreeTextLine : SOPOrderReturnLine
    {
        public SOPFreeTextLine() { LineType = LineTypeEnum.EnumLineTypeFreeText; }
    }

    /// <summary>A line as order entry names it.</summary>
    public class SOPOrderLine : SOPOrderReturnLine { }

    public class SOPOrderReturnLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPOrderReturnLine());
        public new SOPOrderReturnLine First => (SOPOrderReturnLine)base.First;

        internal static List<SOPOrderReturnLine> Of(DbKey order)
        {
            var lines = new SOPOrderReturnLines();
            lines.Query.Filters.Add(new Filter("SOPOrderReturnDbKey", order));
            lines.Find();
            return lines.Cast<SOPOrderReturnLine>().ToList();
        }
    }

    public class SOPStandardItemLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPStandardItemLine());
        public new SOPStandardItemLine First => (SOPStandardItemLine)base.First;
    }

    public class SOPAllocationLine : PersistentSOPAllocationLine
    {
        public BinItem Bin => (BinItem)GetForeignObject(new BinItem(), BinItemDbKey);
    }

    public class SOPAllocationLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPAllocationLine());
        public new SOPAllocationLine First => (SOPAllocationLine)base.First;
    }

    public class AllocationBalance : PersistentAllocationBalance { }
    public class AllocationBalances : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new AllocationBalance());
    }

    public class TransactionHistory : PersistentTransactionHistory { }
    public class TransactionHistories : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new TransactionHistory());
    }

    /// <summary>Allocation of a line's stock against the bins of its warehouse holding.</summary>
    internal static class SOPAllocation
    {
        /// <summary>Brings the line's allocation to <paramref name="quantity"/>: more is taken from the bins' free stock, less is given back.</summary>
        public static void SetAllocated(SOPOrderReturnLine line, decimal quantity)
        {
            decimal change = quantity - line.AllocatedQuantity;
            if (change == 0) return;
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                var held = new SOPAllocationLines();
                held.Query.Filters.Add(new Filter("SOPOrderReturnLine", line.SOPOrderReturnLine));
                held.Find();
                List<SOPAllocationLine> allocations = held.Cast<SOPAllocationLine>().ToList();
                if (change > 0)
                {
                    WarehouseItem holding = line.WarehouseItem ?? throw new InvalidOperationException("Line " + line.ItemCode + " has no warehouse to allocate from.");
                    decimal free = holding.Bins.Cast<BinItem>().Sum(b => Math.Max(0, b.FreeStockAvailable));
                    if (free < change) throw new Exceptions.InsufficientFreeStockException();
                    decimal left = change;
                    foreach (BinItem bin in holding.Bins.Cast<BinItem>().Where(b => b.FreeStockAvailable > 0))
                    {
                        decimal take = Math.Min(left, bin.FreeStockAvailable);
                        bin.AdjustLevels(0, take);
                        SOPAllocationLine allocation = allocations.FirstOrDefault(a => a.BinItemDbKey == bin.BinItem)
                            ?? new SOPAllocationLine { SOPOrderReturnLine = line.SOPOrderReturnLine, BinItemDbKey = bin.BinItem, Reference = line.SOPOrderReturn?.DocumentNo };
                        allocation.AllocatedQuantity += take;
                        allocation.Update();
                        left -= take;
                        if (left == 0) break;
                    }
                }
                else
                {
                    decimal left = -change;
                    foreach (SOPAllocationLine allocation in Enumerable.Reverse(allocations))
                    {
                        decimal give = Math.Min(left, allocation.AllocatedQuantity);
                        allocation.Bin?.AdjustLevels(0, -give);
                        allocation.AllocatedQuantity -= give;
                        if (allocation.AllocatedQuantity == 0) allocation.Delete(); else allocation.Update();
                        left -= give;
                        if (left == 0) break;
                    }
                }
                line.AllocatedQuantity = quantity;
                line.Update();
                transaction.Commit();
            }
        }

        /// <summary>Takes a despatched quantity out of stock: first from the line's allocated bins, then from its holding's bins.</summary>
        public static void Issue(SOPOrderReturnLine line, decimal quantity)
        {
            var held = new SOPAllocationLines();
            held.Query.Filters.Add(new Filter("SOPOrderReturnLine", line.SOPOrderReturnLine));
            held.Find();
            decimal left = quantity;
            foreach (SOPAllocationLine allocation in held)
            {
                decimal take = Math.Min(left, allocation.AllocatedQuantity);
                if (take <= 0) continue;
                allocation.Bin.AdjustLevels(-take, -take);
                allocation.AllocatedQuantity -= take;
                if (allocation.AllocatedQuantity == 0) allocation.Delete(); else allocation.Update();
                line.AllocatedQuantity -= take;
                left -= take;
            }
            BinItem first = line.WarehouseItem?.Bins.First;
            if (left > 0 && first != null) first.AdjustLevels(-left);
        }
    }

    /// <summary>Lists the orders in a number range with their lines to allocate; posting a line sets its allocation.</summary>
    public class SOPAllocationAdjustment : IDisposable
    {
        public string OrderNumberFrom { get; set; }
        public string OrderNumberTo { get; set; }
        public LockingCoordinator LockingCoordinator { get; } = new LockingCoordinator();
        public SOPAllocationOrderList OrderList { get; } = new SOPAllocationOrderList();
        public List<AllocationManualLine> ManualLines { get; } = new List<AllocationManualLine>();

        internal static SOPOrders InRange(string from, string to)
        {
            var orders = new SOPOrders();
            if (!string.IsNullOrEmpty(from)) orders.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.GreaterThanOrEqual, from));
            if (!string.IsNullOrEmpty(to)) orders.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.LessThanOrEqual, to));
            orders.Query.Filters.Add(new Filter("DocumentStatus", DocumentStatusEnum.Live));
            orders.Find();
            return orders;
        }

        public void PopulateManualOrders()
        {
            OrderList.Clear();
            foreach (SOPOrder order in InRange(OrderNumberFrom, OrderNumberTo))
                OrderList.Add(new SOPAllocationOrderItem { SOPOrderReturnDbKey = order.SOPOrderReturn, DocumentNo = order.DocumentNo });
        }

        public void PopulateManualAllocations()
        {
            ManualLines.Clear();
            foreach (SOPOrder order in InRange(OrderNumberFrom, OrderNumberTo))
            {
                var lines = new SOPStandardItemLines();
                lines.Query.Filters.Add(new Filter("SOPOrderReturnDbKey", order.SOPOrderReturn));
                lines.Query.Filters.Add(new Filter("LineType", LineTypeEnum.EnumLineTypeStandard));
                lines.Find();
                foreach (SOPStandardItemLine line in lines)
                {
                    var manual = new AllocationManualLine { ItemCode = line.ItemCode };
                    manual.AllocationAdjustmentLines.Add(new SOPAllocationAdjustmentLine(line));
                    ManualLines.Add(manual);
                }
            }
        }

        public void Dispose() { }
    }

    public class SOPAllocationOrderItem
    {
        public DbKey SOPOrderReturnDbKey { get; set; }
        public string DocumentNo { get; set; }
    }

    public class SOPAllocationOrderList : List<SOPAllocationOrderItem>
    {
        public SOPAllocationOrderItem First => Count == 0 ? null : this[0];
        public List<SOPAllocationOrderItem> DiscreteOrders => this;
    }

    public class AllocationManualLine
    {
        public string ItemCode { get; set; }
        public List<AllocationAdjustmentLine> AllocationAdjustmentLines { get; } = new List<AllocationAdjustmentLine>();
    }

    /// <summary>A line's allocation to be: Quantity is the whole quantity the line is to have allocated.</summary>
    public class AllocationAdjustmentLine
    {
        private readonly SOPOrderReturnLine _line;
        internal AllocationAdjustmentLine(SOPOrderReturnLine line) { _line = line; Quantity = line.AllocatedQuantity; }

        public DbKey StandardItemLineID => _line.SOPOrderReturnLine;
        public decimal Quantity { get; set; }
        public decimal OutstandingQuantity => _line.LineQuantity - _line.DespatchReceiptQuantity;

        /// <summary>Brings the line's allocation to Quantity; more than is outstanding is refused.</summary>
        public void Post()
        {
            _line.Read();
            if (Quantity > OutstandingQuantity)
                throw new InvalidOperationException("Cannot allocate " + Quantity + " of " + _line.ItemCode + ": only " + OutstandingQuantity + " is outstanding on the line.");
            SOPAllocation.SetAllocated(_line, Quantity);
        }
    }

    public class SOPAllocationAdjustmentLine : AllocationAdjustmentLine
    {
        internal SOPAllocationAdjustmentLine(SOPOrderReturnLine line) : base(line) { }
    }

    /// <summary>A line of an order or return as despatch/receipt lists it: Quantity is what this despatch takes.</summary>
    [PersistentObject(TableName = "SOPOrderReturnLine")]
    public class SOPDespatchReceiptItem : Views.SOPDespatchReceiptItemView
    {
        public override decimal AvailableForDespatch => QuantityValidToDespatch;

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnLineDbKey => SOPOrderReturnLine;

        public decimal Quantity { get; set; }

        /// <summary>Stock items despatch what is allocated; other lines (and returns) what is outstanding.</summary>
        public decimal QuantityValidToDespatch
        {
            get
            {
                decimal outstanding = LineQuantity - DespatchReceiptQuantity;
                bool stock = LineType == LineTypeEnum.EnumLineTypeStandard && StockItemType == StockItemTypeEnum.Normal && SOPOrderReturn?.DocumentType == SOPDocumentTypeEnum.SaleOrder;
                return stock ? Math.Min(outstanding, AllocatedQuantity) : outstanding;
            }
        }

        public SOPConfirmationIntentEnum ConfirmationIntentType => SOPConfirmationIntentEnum.Despatch;
        public StockItem StockItem => (StockItem)GetForeignObject(new StockItem(), ItemDbKey);
        public TraceableTypeEnum TraceableType => StockItem?.ProductGroup?.TraceableType ?? TraceableTypeEnum.TraceableTypeNone;
        /// <summary>
        /// Sage 200 lets despatch pick the batch or serial numbers of a traceable item through this
        /// adjustment; this stub throws instead, so only items that are not traceable can be
        /// despatched through it.
        /// </summary>
        public TraceableAdjustment TraceableAdjustment => throw new NotSupportedException("Despatching traceable items is not in the Sage 200 stand-in.");
    }

    public class SOPDespatchReceiptItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPDespatchReceiptItem());
        public new SOPDespatchReceiptItem First => (SOPDespatchReceiptItem)base.First;
        public bool DisplayAllOrderLines { get; set; }
        public object Parent { get; set; }
    }

    public class SOPDespatchReceipt : PersistentSOPDespatchReceipt { }
    public class SOPDespatchReceipts : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPDespatchReceipt());
        public new SOPDespatchReceipt First => (SOPDespatchReceipt)base.First;
    }

    public class SOPDespatchReceiptLine : PersistentSOPDespatchReceiptLine { }
    public class SOPDespatchReceiptLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPDespatchReceiptLine());
        public new SOPDespatchReceiptLine First => (SOPDespatchReceiptLine)base.First;
    }

    public class SOPDespatchLineProfitAnalysis : PersistentSOPDespatchLineProfitAnalysis { }
    public class SOPDespatchLineProfitAnalysiss : PersistentObjectCollection
    {
        public SOPDespatchLineProfitAnalysiss() { Query.Joins.Add(new Join("SOPDespatchLineProfitAnalysis", "SOPDespatchLineProfitAnalysis", "SOPDespatchLineProfitAnalysisID", "SOPDespatchLineProfitAnalysisID") { RightTableAlias = "SOPDespatchLine" }); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPDespatchLineProfitAnalysis());
    }

    public class InvoiceLineProfitAnalysis : PersistentInvoiceLineProfitAnalysis { }
    public class InvoiceLineProfitAnalysiss : PersistentObjectCollection
    {
        public InvoiceLineProfitAnalysiss() { Query.Joins.Add(new Join("InvoiceLineProfitAnalysis", "InvoiceLineProfitAnalysis", "InvoiceLineProfitAnalysisID", "InvoiceLineProfitAnalysisID") { RightTableAlias = "InvoiceLine" }); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new InvoiceLineProfitAnalysis());
    }

    public class SOPPrintDespatchItem
    {
        public DbKey DespatchNoteID { get; set; }
    }

    public class SOPPrintDespatchCoordinator
    {
        public List<SOPPrintDespatchItem> PrintDespatchItems { get; } = new List<SOPPrintDespatchItem>();
    }

    public class SOPSetting : PersistentSOPSetting { }

    public class SOPLedger
    {
        public string GetNextOrderNumber() => SOPOrderReturn.NextNumber(new SOPOrder(), "DocumentNo", " WHERE [DocumentTypeID] = " + (int)SOPDocumentTypeEnum.SaleOrder);

        public string GetNextReturnNumber() => SOPOrderReturn.NextNumber(new SOPReturn(), "DocumentNo", " WHERE [DocumentTypeID] = " + (int)SOPDocumentTypeEnum.Return);

        /// <summary>The company's SOP settings (the first row; defaults when there is none).</summary>
        public SOPSetting Setting
        {
            get
            {
                var settings = new SOPSettingCollection();
                settings.Find();
                return (SOPSetting)settings.First ?? new SOPSetting();
            }
        }
    }

    internal class SOPSettingCollection : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPSetting());
    }

    public class SOPLedgerFactory
    {
        public static SOPLedgerFactory Factory { get; } = new SOPLedgerFactory();
        public SOPLedger Fetch() => new SOPLedger();
    }

    /// <summary>Despatches (or receives, for returns) the quantities set on the items: a despatch note per order, the lines' quantities, stock out (or in).</summary>
    public class SOPDespatchReceiptAdjustment : IDisposable
    {
        private readonly Field despatchReceiptItems = new Field(new FieldMap { Name = "DespatchReceiptItems", DbType = DbType.Object });

        public bool DoDespatches { get; set; }
        public bool DoConfirmationOnly { get; set; }
        public string OrderReturnNoFrom { get; set; }
        public string OrderReturnNoTo { get; set; }
        public DateTime DespatchReceiptDate { get; set; } = Sage.Common.Clock.Today;
        public LockingCoordinator LockingCoordinator { get; } = new LockingCoordinator();
        public SOPLedger SOPLedger { get; } = new SOPLedger();
        public SOPPrintDespatchCoordinator PrintCoordinator { get; } = new SOPPrintDespatchCoordinator();

        public SOPDespatchReceiptItems DespatchReceiptItems => (SOPDespatchReceiptItems)despatchReceiptItems.Value ?? new SOPDespatchReceiptItems();
        public Warehouse SingleWarehouse { get; set; }
        public SalesLedger.Customer SingleCustomer { get; set; }

        public void ClearCriteria()
        {
            OrderReturnNoFrom = OrderReturnNoTo = null;
            SingleWarehouse = null;
            SingleCustomer = null;
            despatchReceiptItems.Value = null;
        }

        public void PopulateDespatchReceipts()
        {
            var documents = new SOPOrderReturns();
            documents.Query.Filters.Add(new Filter("DocumentType", DoDespatches ? SOPDocumentTypeEnum.SaleOrder : SOPDocumentTypeEnum.Return));
            documents.Query.Filters.Add(new Filter("DocumentStatus", DocumentStatusEnum.Live));
            if (!string.IsNullOrEmpty(OrderReturnNoFrom)) documents.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.GreaterThanOrEqual, OrderReturnNoFrom));
            if (!string.IsNullOrEmpty(OrderReturnNoTo)) documents.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.LessThanOrEqual, OrderReturnNoTo));
            documents.Find();
            var items = new SOPDespatchReceiptItems();
            items.Query.Filters.Add(InFilter.CreateNew("SOPOrderReturnDbKey", InOperator.In, documents.Cast<SOPOrderReturn>().Select(d => d.SOPOrderReturn).ToArray()));
            items.Query.Filters.Add(new Filter("LineType", FilterOperator.NotEqual, LineTypeEnum.EnumLineTypeComment));
            items.Find();
            foreach (SOPDespatchReceiptItem item in items.Cast<SOPDespatchReceiptItem>().Where(i => i.QuantityValidToDespatch <= 0).ToList()) items.Remove(item);
            despatchReceiptItems.Value = items;
        }

        public void Post()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                var notes = new Dictionary<long, SOPDespatchReceipt>();
                foreach (SOPDespatchReceiptItem item in DespatchReceiptItems.Cast<SOPDespatchReceiptItem>().Where(i => i.Quantity != 0))
                {
                    if (item.Quantity > item.QuantityValidToDespatch) throw new InvalidOperationException("Line " + item.ItemCode + " can take at most " + item.QuantityValidToDespatch + ".");
                    if (!notes.TryGetValue(item.SOPOrderReturnDbKey, out SOPDespatchReceipt note))
                    {
                        note = new SOPDespatchReceipt { SOPOrderReturnDbKey = item.SOPOrderReturnDbKey, DocumentDate = DespatchReceiptDate, IsDespatch = DoDespatches };
                        note.DocumentNo = SOPOrderReturn.NextNumber(new SOPDespatchReceipt(), "DocumentNo");
                        note.Update();
                        notes[item.SOPOrderReturnDbKey] = note;
                        PrintCoordinator.PrintDespatchItems.Add(new SOPPrintDespatchItem { DespatchNoteID = note.SOPDespatchReceipt });
                    }
                    var line = new SOPOrderReturnLine();
                    line.Read(item.SOPOrderReturnLine);
                    new SOPDespatchReceiptLine { SOPDespatchReceiptDbKey = note.SOPDespatchReceipt, SOPOrderReturnLine = line.SOPOrderReturnLine, OrderReturnNo = line.SOPOrderReturn.DocumentNo, ItemCode = line.ItemCode, DespatchReceiptQuantity = item.Quantity }.Update();
                    if (line.LineType == LineTypeEnum.EnumLineTypeStandard && line.StockItemType == StockItemTypeEnum.Normal)
                    {
                        if (DoDespatches) SOPAllocation.Issue(line, item.Quantity);
                        else line.WarehouseItem?.Bins.First?.AdjustLevels(item.Quantity);
                    }
                    line.DespatchReceiptQuantity += item.Quantity;
                    line.Update();
                }
                transaction.Commit();
            }
        }

        public void Dispose() { }
    }

    /// <summary>A despatch line that may be undone: setting Quantity to less and posting gives the rest back to the order and stock.</summary>
    public class SOPAmendDespatchItem
    {
        private readonly SOPDespatchReceiptLine _line;
        internal SOPAmendDespatchItem(SOPDespatchReceiptLine line) { _line = line; Quantity = line.DespatchReceiptQuantity; }

        public bool DoAdjustAllocations { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Always none in this stub, whatever the item is; Sage reports the item's own traceable
        /// type here.
        /// </summary>
        public TraceableTypeEnum TraceableType => TraceableTypeEnum.TraceableTypeNone;
        /// <summary>
        /// Sage hands back the batch or serial numbers to return to stock when a traceable despatch
        /// is amended; this stub throws, so amending works only for items that are not traceable.
        /// </summary>
        public TraceableAdjustment TraceableAdjustment => throw new NotSupportedException("Undespatching traceable items is not in the Sage 200 stand-in.");

        public void Post()
        {
            decimal undone = _line.DespatchReceiptQuantity - Quantity;
            if (undone <= 0) return;
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                var line = new SOPOrderReturnLine();
                line.Read(_line.SOPOrderReturnLine);
                if (line.InvoiceCreditQuantity > line.DespatchReceiptQuantity - undone) throw new InvalidOperationException("Line " + line.ItemCode + " has been invoiced.");
                line.WarehouseItem?.Bins.First?.AdjustLevels(undone);
                line.DespatchReceiptQuantity -= undone;
                line.Update();
                if (DoAdjustAllocations) SOPAllocation.SetAllocated(line, line.AllocatedQuantity + undone);
                _line.DespatchReceiptQuantity = Quantity;
                if (Quantity == 0) _line.Delete(); else _line.Update();
                transaction.Commit();
            }
        }
    }

    public class SOPAmendDespatchOrderLineItem
    {
        public DbKey SOPOrderReturnDbKey { get; set; }
        public string OrderNumber { get; set; }
        public DateTime DocumentDate { get; set; }
        public string CustomerReference { get; set; }
        public string CustomerName { get; set; }
        public decimal DocumentValue { get; set; }
        public SOPAmendDespatchItemList DespatchItems { get; } = new SOPAmendDespatchItemList();
    }

    public class SOPAmendDespatchItemList : List<SOPAmendDespatchItem>
    {
        public SOPAmendDespatchItem First => Count == 0 ? null : this[0];
    }

    public class SOPAmendDespatchOrderLineItems : List<SOPAmendDespatchOrderLineItem>
    {
        public bool IsEmpty => Count == 0;
        public SOPAmendDespatchOrderLineItem First => Count == 0 ? null : this[0];
    }

    public class SOPAmendDespatchAdjustment
    {
        public bool DoConfirmationOnly { get; set; }
        public string SingleDespatchNoteNo { get; set; }
        public LockingCoordinator LockingCoordinator { get; } = new LockingCoordinator();
        public SOPAmendDespatchOrderLineItems DespatchOrderLineItems { get; } = new SOPAmendDespatchOrderLineItems();
        public SOPAmendDespatchOrderLineItems DespatchReceiptItems => DespatchOrderLineItems;

        public void PopulateDespatchItems()
        {
            DespatchOrderLineItems.Clear();
            var notes = new SOPDespatchReceipts();
            notes.Query.Filters.Add(new Filter("DocumentNo", SingleDespatchNoteNo));
            notes.Find();
            foreach (SOPDespatchReceipt note in notes)
            {
                var order = new SOPOrderReturn();
                order.Read(note.SOPOrderReturnDbKey);
                var lines = new SOPDespatchReceiptLines();
                lines.Query.Filters.Add(new Filter("SOPDespatchReceiptDbKey", note.SOPDespatchReceipt));
                lines.Find();
                foreach (SOPDespatchReceiptLine line in lines)
                {
                    // Only despatches not yet invoiced may be amended.
                    var orderLine = new SOPOrderReturnLine();
                    if (!orderLine.Read(line.SOPOrderReturnLine) || orderLine.DespatchReceiptQuantity - orderLine.InvoiceCreditQuantity < line.DespatchReceiptQuantity) continue;
                    var item = new SOPAmendDespatchOrderLineItem
                    {
                        SOPOrderReturnDbKey = order.SOPOrderReturn, OrderNumber = order.DocumentNo, DocumentDate = order.DocumentDate,
                        CustomerReference = order.Customer?.Reference, CustomerName = order.Customer?.Name, DocumentValue = order.TotalGrossValue,
                    };
                    item.DespatchItems.Add(new SOPAmendDespatchItem(line));
                    DespatchOrderLineItems.Add(item);
                }
            }
        }
    }

    /// <summary>An order or return as the invoicing and selection lists show it.</summary>
    [PersistentObject(TableName = "SOPOrderReturn")]
    public class SOPOrderItem : PersistentSOPOrderReturn
    {
        [MetaDataField(FieldPropertyName = "_SOPOrderReturn", ColumnName = "SOPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnDbKey => SOPOrderReturn;
    }

    public static class SOPOrderItemFields
    {
        public const string InvoiceNumber = "InvoiceNumber";
    }

    public class SOPOrderItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPOrderItem());
        public new SOPOrderItem First => (SOPOrderItem)base.First;

        /// <summary>Finds; invoice numbers (SOPOrderItemFields.InvoiceNumber) are those of the SOP invoices raised on the orders.</summary>
        public override void Find()
        {
            foreach (InFilter filter in Query.Filters.OfType<InFilter>().Where(f => f.FieldName == SOPOrderItemFields.InvoiceNumber).ToList())
            {
                var invoices = new SOPInvoiceCredits();
                invoices.Query.Filters.Add(InFilter.CreateNew("DocumentNo", InOperator.In, filter.Values));
                Query.Filters.Remove(filter);
                Query.Filters.Add(InFilter.CreateNew("SOPOrderReturn", filter.Operator, invoices.Cast<SOPInvoiceCredit>().Select(i => (long)i.SOPOrderReturnDbKey).ToList()));
            }
            base.Find();
        }
    }

    public class SOPReturnItem : SOPOrderItem { }
    public class SOPReturnItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPReturnItem());
        public new SOPReturnItem First => (SOPReturnItem)base.First;
    }

    public class SOPInvoiceCredit : PersistentSOPInvoiceCredit
    {
        /// <summary>Complete once posted to the sales ledger.</summary>
        public DocumentStatusEnum DocumentStatus => Posted ? DocumentStatusEnum.Complete : DocumentStatusEnum.Live;
        public decimal InvoicedNetValue => TotalNetValue;
        public decimal InvoicedTaxValue => TotalTaxValue;
        public decimal InvoicedGrossValue => TotalNetValue + TotalTaxValue;
        public SOPInvoiceCreditLines Lines => (SOPInvoiceCreditLines)GetForeignObjects(new SOPInvoiceCreditLines(), "SOPInvoiceCreditDbKey", "SOPInvoiceCredit");
        public SOPInvCredAddress SOPInvCredAddress => ((SOPInvCredAddresses)GetForeignObjects(new SOPInvCredAddresses(), "SOPInvoiceCreditDbKey", "SOPInvoiceCredit")).Cast<SOPInvCredAddress>().FirstOrDefault();
    }

    public class SOPInvoiceCredits : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPInvoiceCredit());
        public new SOPInvoiceCredit First => (SOPInvoiceCredit)base.First;

        /// <summary>Finds; a "SOPOrderReturn" filter given a document number means the order or return invoiced.</summary>
        public override void Find()
        {
            foreach (Filter filter in Query.Filters.OfType<Filter>())
                if (filter.FieldName == "SOPOrderReturn" && filter.Value is string) filter.FieldName = "OrderReturnNo";
            base.Find();
        }
    }

    public class SOPInvoiceCreditLine : PersistentSOPInvoiceCreditLine { }
    public class SOPInvoiceCreditLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPInvoiceCreditLine());
        public new SOPInvoiceCreditLine First => (SOPInvoiceCreditLine)base.First;
    }

    public class SOPInvCredPreparedItem
    {
        public DbKey InvoiceCreditID { get; set; }
        public DbKey SYSDocumentLayoutVersionID { get; set; }
    }

    public class SOPInvCredRejectedItem
    {
        public string DocumentNo { get; set; }
        public string Reason { get; set; }
        public System.Collections.ArrayList DocumentNoList { get; } = new System.Collections.ArrayList();
        public bool UnpostedPayments { get; set; }
        public SOPInvoiceCredit InvoiceCredit { get; set; }
        public Exception TotalsException { get; set; }
        public string NegativeSummaryTaxCode { get; set; }
        public override string ToString() => DocumentNo + ": " + Reason;
    }

    public class SOPInvCredPreparedItems : List<object>
    {
        public bool IsEmpty => Count == 0;
    }

    /// <summary>Raises an invoice (credit note for a return) per order for what is despatched (received) and not yet invoiced.</summary>
    public class SOPPrintInvCredCoordinator : IDisposable
    {
        private readonly Field orderReturnItems = new Field(new FieldMap { Name = "OrderReturnItems", DbType = DbType.Object });

        public bool ConsolidateDifferingAddresses { get; set; }
        public bool DoPrintInvoices { get; set; }
        public DateTime InvoiceCreditDate { get; set; } = Sage.Common.Clock.Today;
        public string OrderNumberFrom { get; set; }
        public string OrderNumberTo { get; set; }
        public SOPInvCredPreparedItems PreparedItems { get; } = new SOPInvCredPreparedItems();
        public List<SOPInvCredRejectedItem> RejectedItems { get; } = new List<SOPInvCredRejectedItem>();

        public void ClearCriteria()
        {
            OrderNumberFrom = OrderNumberTo = null;
            PreparedItems.Clear();
            RejectedItems.Clear();
        }

        /// <summary>
        /// The print argument and ConsolidateDifferingAddresses are ignored in this stub: invoices
        /// are raised and listed in PreparedItems, but nothing is printed, whereas Sage prints them
        /// when asked.
        /// </summary>
        public void PrepareInvoiceCreditsToPrint(bool print)
        {
            var documents = new SOPOrderReturns();
            documents.Query.Filters.Add(new Filter("DocumentType", DoPrintInvoices ? SOPDocumentTypeEnum.SaleOrder : SOPDocumentTypeEnum.Return));
            if (!string.IsNullOrEmpty(OrderNumberFrom)) documents.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.GreaterThanOrEqual, OrderNumberFrom));
            if (!string.IsNullOrEmpty(OrderNumberTo)) documents.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.LessThanOrEqual, OrderNumberTo));
            documents.Find();
            Prepare(documents.Cast<SOPOrderReturn>().Select(d => d.SOPOrderReturn));
        }

        // Prepares the invoices of the orders handed in orderReturnItems.
        private void DoCashbookCloudAuthorisation()
        {
            var items = orderReturnItems.Value as PersistentObjectCollection;
            if (items != null) Prepare(items.Cast<SOPOrderItem>().Select(i => i.SOPOrderReturn));
        }

        private void Prepare(IEnumerable<DbKey> documents)
        {
            foreach (DbKey key in documents.ToList())
            {
                using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
                {
                    var document = new SOPOrderReturn();
                    document.Read(key);
                    List<SOPOrderReturnLine> lines = SOPOrderReturnLines.Of(key).Where(l => l.DespatchReceiptQuantity > l.InvoiceCreditQuantity).ToList();
                    if (lines.Count == 0) continue;
                    var invoice = new SOPInvoiceCredit
                    {
                        CustomerDbKey = document.CustomerDbKey, OrderReturnNo = document.DocumentNo, DocumentDate = InvoiceCreditDate, SOPOrderReturnDbKey = key, SecondReference = document.CustomerDocumentNo,
                        InvoiceCreditType = document.DocumentType == SOPDocumentTypeEnum.Return ? SOPInvoiceCreditTypeEnum.CreditNote : SOPInvoiceCreditTypeEnum.Standard,
                        DocumentNo = SOPOrderReturn.NextNumber(new SOPInvoiceCredit(), "DocumentNo"),
                    };
                    invoice.Update();
                    foreach (SOPOrderReturnLine line in lines)
                    {
                        decimal quantity = line.DespatchReceiptQuantity - line.InvoiceCreditQuantity;
                        decimal share = line.LineQuantity == 0 ? 0 : quantity / line.LineQuantity;
                        var invoiceLine = new SOPInvoiceCreditLine
                        {
                            SOPInvoiceCreditDbKey = invoice.SOPInvoiceCredit, SOPOrderReturnDbKey = key, SOPOrderReturnLine = line.SOPOrderReturnLine, ItemCode = line.ItemCode,
                            InvoiceCreditQuantity = quantity, NetValue = Math.Round(line.LineTotalValue * share, 2), TaxValue = Math.Round(line.LineTaxValue * share, 2),
                        };
                        invoiceLine.Update();
                        invoice.TotalNetValue += invoiceLine.NetValue;
                        invoice.TotalTaxValue += invoiceLine.TaxValue;
                        line.InvoiceCreditQuantity += quantity;
                        line.Update();
                    }
                    invoice.Update();
                    // Addressed to the order's cash account invoice address, else the customer's main address.
                    var given = new CashAcctInvoiceAddresses();
                    given.Query.Filters.Add(new Filter(CashAcctInvoiceAddress.FIELD_SOPORDERRETURNDBKEY, key));
                    given.Find();
                    CashAcctInvoiceAddress cash = given.First;
                    var main = document.Customer.MainAddress;
                    new SOPInvCredAddress
                    {
                        SOPInvoiceCreditDbKey = invoice.SOPInvoiceCredit, PostalName = cash?.PostalName ?? document.Customer.Name,
                        AddressLine1 = cash?.AddressLine1 ?? main.AddressLine1, AddressLine2 = cash?.AddressLine2 ?? main.AddressLine2, AddressLine3 = cash?.AddressLine3 ?? main.AddressLine3,
                        AddressLine4 = cash?.AddressLine4 ?? main.AddressLine4, City = cash?.City ?? main.City, County = cash?.County ?? main.County, PostCode = cash?.PostCode ?? main.PostCode, Country = cash?.Country ?? main.Country,
                    }.Update();
                    transaction.Commit();
                    PreparedItems.Add(new SOPInvCredPreparedItem { InvoiceCreditID = invoice.SOPInvoiceCredit, SYSDocumentLayoutVersionID = invoice.SYSDocumentLayoutVersionID });
                }
            }
        }

        public void Dispose() { }
    }

    public class SOPPostInvoiceCreditItem
    {
        public SOPInvoiceCredit InvoiceCredit { get; set; }
        public DbKey SOPInvoiceCreditID => InvoiceCredit.SOPInvoiceCredit;
        public string DocumentNo => InvoiceCredit.DocumentNo;
        /// <summary>Why posting the invoice failed, if it did.</summary>
        public string ExceptionMessage { get; set; }
    }

    public class SOPPostInvoiceCreditItems : List<SOPPostInvoiceCreditItem> { }

    public class SOPPostProgress { }

    /// <summary>Posts unposted invoices and credit notes to the customers' sales ledger accounts.</summary>
    public class SOPPostInvCredCoordinator : IDisposable
    {
        public SOPPostInvCredSelectorTypeEnum SelectorType { get; set; }
        /// <summary>The order (or return) number whose invoices are posted.</summary>
        public string SingleDocumentNo { get; set; }
        public SOPPostInvoiceCreditItems InvoiceCreditItems { get; } = new SOPPostInvoiceCreditItems();

        public void PopulateOrderList() { }

        public void PopulateInvoiceCreditItems()
        {
            InvoiceCreditItems.Clear();
            var invoices = new SOPInvoiceCredits();
            invoices.Query.Filters.Add(new Filter("Posted", false));
            if (!string.IsNullOrEmpty(SingleDocumentNo)) invoices.Query.Filters.Add(new Filter("OrderReturnNo", SingleDocumentNo));
            if (SelectorType == SOPPostInvCredSelectorTypeEnum.Invoices) invoices.Query.Filters.Add(new Filter("InvoiceCreditType", SOPInvoiceCreditTypeEnum.Standard));
            if (SelectorType == SOPPostInvCredSelectorTypeEnum.Credits) invoices.Query.Filters.Add(new Filter("InvoiceCreditType", SOPInvoiceCreditTypeEnum.CreditNote));
            invoices.Find();
            foreach (SOPInvoiceCredit invoice in invoices) InvoiceCreditItems.Add(new SOPPostInvoiceCreditItem { InvoiceCredit = invoice });
        }

        public void PostInvoiceCredits()
        {
            foreach (SOPPostInvoiceCreditItem item in InvoiceCreditItems)
            {
                try
                {
                    using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
                    {
                        SOPInvoiceCredit invoice = item.InvoiceCredit;
                        var type = invoice.InvoiceCreditType == SOPInvoiceCreditTypeEnum.CreditNote ? TradingAccountEntryTypeEnum.tatCreditNote : TradingAccountEntryTypeEnum.tatInvoice;
                        var entry = new SalesLedger.PostedSalesAccountEntry();
                        CompanyStore.EnsureSchema(entry.Map, null);
                        entry.Post(invoice.CustomerDbKey, type, invoice.DocumentNo, invoice.OrderReturnNo, invoice.DocumentDate, invoice.TotalNetValue, invoice.TotalTaxValue);
                        invoice.Posted = true;
                        invoice.Update();
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    item.ExceptionMessage = ex.Message;
                }
            }
        }

        /// <summary>Posts every unposted invoice and credit note.</summary>
        public SOPPostProgress PopulateAndPostInvoiceCredits()
        {
            SingleDocumentNo = null;
            PopulateInvoiceCreditItems();
            PostInvoiceCredits();
            return new SOPPostProgress();
        }

        public void Dispose() { }
    }

    public class SOPPrintOrderAckItem
    {
        public DbKey OrderID { get; set; }
    }

    /// <summary>Lists the orders (returns) of a number range to print.</summary>
    public class SOPPrintOrderCoordinator : IDisposable
    {
        public bool DoPrintOrders { get; set; }
        public string OrderNumberFrom { get; set; }
        public string OrderNumberTo { get; set; }
        public LockingCoordinator LockingCoordinator { get; } = new LockingCoordinator();
        public Views.SOPOrderItemViews Orders { get; } = new Views.SOPOrderItemViews();

        public void ClearCriteria() { OrderNumberFrom = OrderNumberTo = null; Orders.Clear(); }

        public void PopulateOrders()
        {
            Orders.Query.Filters.Clear();
            Orders.Query.Filters.Add(new Filter("DocumentType", DoPrintOrders ? SOPDocumentTypeEnum.SaleOrder : SOPDocumentTypeEnum.Return));
            if (!string.IsNullOrEmpty(OrderNumberFrom)) Orders.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.GreaterThanOrEqual, OrderNumberFrom));
            if (!string.IsNullOrEmpty(OrderNumberTo)) Orders.Query.Filters.Add(new Filter("DocumentNo", FilterOperator.LessThanOrEqual, OrderNumberTo));
            Orders.Find();
        }

        public void Dispose() { }
    }

    /// <summary>Lists live orders not yet acknowledged; UpdatePrintStatus marks them printed.</summary>
    public class SOPPrintOrderAckCoordinator : IDisposable
    {
        public string SingleOrderNumber { get; set; }
        public List<SOPPrintOrderAckItem> OrderAckItems { get; } = new List<SOPPrintOrderAckItem>();

        public void ClearCriteria() { SingleOrderNumber = null; OrderAckItems.Clear(); }

        public void PopulateOrderAcks()
        {
            var orders = SOPAllocationAdjustment.InRange(SingleOrderNumber, SingleOrderNumber);
            foreach (SOPOrder order in orders)
                if (order.DocumentPrintStatus == DocumentPrintStatusEnum.NotYetBeenPrinted) OrderAckItems.Add(new SOPPrintOrderAckItem { OrderID = order.SOPOrderReturn });
        }

        public void UpdatePrintStatus()
        {
            foreach (SOPPrintOrderAckItem item in OrderAckItems)
            {
                var order = new SOPOrder();
                if (!order.Read(item.OrderID)) continue;
                order.DocumentPrintStatusDbKey = new DbKey((long)DocumentPrintStatusEnum.Printed);
                order.Update();
            }
        }

        public void Dispose() { }
    }

    public class SOPPriceEnquiryLine
    {
        private readonly SOPPricingEnquiry _enquiry;
        internal SOPPriceEnquiryLine(SOPPricingEnquiry enquiry) { _enquiry = enquiry; }

        public StockItem PricingStockItem { get; set; }
        public StockItemUnit SellingUnit { get; set; }
        public StockItemUnit PricingUnit { get; set; }
        public decimal LineQuantity { get; set; }

        /// <summary>The item's price in the customer's price band (the "Standard" band when the customer has none).</summary>
        public decimal UnitSellingPrice
        {
            get
            {
                // Only the band price is looked up: the quantity, the selling and pricing units,
                // and the customer's discounts, which Sage's pricing enquiry also applies, play no
                // part here.
                var customer = new PersistentCustomerPriceBand();
                DbKey band = _enquiry.PricingCustomer != null && customer.Read(_enquiry.PricingCustomer.SLCustomerAccount) ? customer.PriceBandDbKey : null;
                if (band == null || band.IsNull)
                {
                    var bands = new PriceBands();
                    bands.Query.Filters.Add(new Filter("Name", "Standard"));
                    bands.Find();
                    band = ((PersistentPriceBand)bands.First)?.PriceBand;
                }
                var prices = new StockItemPrices();
                prices.Query.Filters.Add(new Filter("ItemDbKey", PricingStockItem?.Item));
                prices.Query.Filters.Add(new Filter("PriceBandDbKey", band));
                prices.Find();
                return ((PersistentStockItemPrice)prices.First)?.Price ?? 0;
            }
        }
    }

    public class SOPPricingEnquiry
    {
        public SOPPricingEnquiry() { PriceEnquiryLine = new SOPPriceEnquiryLine(this); }
        public SalesLedger.Customer PricingCustomer { get; set; }
        public SOPPriceEnquiryLine PriceEnquiryLine { get; }
    }

    public class StockItemPrices : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PersistentStockItemPrice());
    }

    public class PriceBands : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PersistentPriceBand());
    }
}

namespace Sage.Accounting.Stock
{
    public class StockItemUnit
    {
        public StockItem Item { get; set; }
    }

    public class StockItemUnitOfMeasure
    {
        public StockItemUnit StockItemUnit { get; set; }
    }

    public class StockItemUnits : List<StockItemUnit>
    {
        public StockItemUnit First => Count == 0 ? null : this[0];
    }
}

namespace Sage.Accounting.Reporting
{
    public class ReportingService
    {
        public Report CreateReport() => new Report();
    }

    /// <summary>A report to print: running it writes what would print (report, criteria, catalogue rows) to the Printed folder of the data folder.</summary>
    public class Report
    {
        public string FileName { get; set; }
        public Criteria Criteria { get; set; } = new Criteria();
        public string CatalogSourceName { get; set; }
        public System.Collections.IEnumerable CatalogDataSource { get; set; }

        /// <summary>
        /// Sage runs the report through its reporting engine to print or preview it; this stub
        /// never prints and only writes the text summary, one new file per run, named after the
        /// report with the current ticks added.
        /// </summary>
        public void Run()
        {
            var lines = new List<string> { "Report: " + FileName };
            foreach (Criterion criterion in Criteria)
                lines.Add(criterion.Name + ": " + (criterion.Values is System.Collections.IEnumerable values && !(criterion.Values is string) ? string.Join(", ", values.Cast<object>()) : Convert.ToString(criterion.Values)));
            if (CatalogDataSource != null) lines.Add(CatalogSourceName + ": " + CatalogDataSource.Cast<object>().Count() + " rows");
            string folder = System.IO.Path.Combine(Application.DataFolder, "Printed");
            System.IO.Directory.CreateDirectory(folder);
            string name = string.Concat((FileName ?? "Report").Select(c => System.IO.Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            System.IO.File.WriteAllLines(System.IO.Path.Combine(folder, name + "-" + DateTime.Now.Ticks + ".txt"), lines);
        }
    }
}

namespace Sage.Accounting.SOP.Views
{
    /// <summary>An order or return as the print lists show it.</summary>
    [PersistentObject(TableName = "SOPOrderReturn")]
    public class SOPOrderItemView : PersistentSOPOrderReturn { }

    public class SOPOrderItemViews : Sage.Common.DataAccess.ViewCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new SOPOrderItemView());
    }

    /// <summary>A line as the despatch list views it.</summary>
    public abstract class SOPDespatchReceiptItemView : PersistentSOPOrderReturnLine
    {
        public abstract decimal AvailableForDespatch { get; }
    }
}
