// Stands in for Sage 200's purchase order processing (Sage.Accounting.POP): purchase orders and returns with their lines,
// goods received/returned notes (stock in/out of the holding's bins), matching a supplier invoice to received lines
// (posted to the purchase ledger as a supplier transaction), order printing and the temporary document numbers;
// stored in the company's POP tables. Only what the add-on calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.OrderProcessing;
using Sage.Accounting.POP;
using Sage.Accounting.Stock;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "POPOrderReturn")]
    public class PersistentPOPOrderReturn : BusinessObject
    {
        protected Field _POPOrderReturn, _DocumentNo, _DocumentType, _DocumentStatus, _Supplier, _SupplierDocumentNo, _DocumentDate, _RequestedDeliveryDate, _Warehouse;
        protected Field _AuthorisationStatus;
        protected Field _OrderReturnAnaCode6, _OrderReturnAnaCode7, _OrderReturnAnaCode8, _OrderReturnAnaCode9, _OrderReturnAnaCode10, _OrderReturnAnaCode11, _OrderReturnAnaCode12, _OrderReturnAnaCode13, _OrderReturnAnaCode14, _OrderReturnAnaCode15, _OrderReturnAnaCode16, _OrderReturnAnaCode17, _OrderReturnAnaCode18, _OrderReturnAnaCode19, _OrderReturnAnaCode20;
        protected Field _TotalNetValue, _PrintStatus, _OrderReturnAnaCode1, _OrderReturnAnaCode2, _OrderReturnAnaCode3, _OrderReturnAnaCode4, _OrderReturnAnaCode5;

        [MetaDataField(FieldPropertyName = "_POPOrderReturn", ColumnName = "POPOrderReturnID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey POPOrderReturn => _POPOrderReturn.GetDbKey();
        [MetaDataField(DbType = DbType.String)]
        public virtual string DocumentNo { get { return _DocumentNo.GetString(); } set { _DocumentNo.Value = value; } }
        [MetaDataField(FieldPropertyName = "_DocumentType", ColumnName = "DocumentTypeID", DbType = DbType.Int64)]
        public virtual POPDocumentTypeEnum DocumentType { get { return (POPDocumentTypeEnum)_DocumentType.GetInt32(); } set { _DocumentType.Value = value; } }
        [MetaDataField(FieldPropertyName = "_DocumentStatus", ColumnName = "DocumentStatusID", DbType = DbType.Int64)]
        public virtual DocumentStatusEnum DocumentStatus { get { return (DocumentStatusEnum)_DocumentStatus.GetInt32(); } set { _DocumentStatus.Value = value; } }
        [MetaDataField(FieldPropertyName = "_Supplier", ColumnName = "SupplierID", DbType = DbType.Int64)]
        public virtual DbKey SupplierDbKey { get { return _Supplier.GetDbKey(); } set { _Supplier.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string SupplierDocumentNo { get { return _SupplierDocumentNo.GetString(); } set { _SupplierDocumentNo.Value = value; } }
        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DocumentDate { get { return _DocumentDate.GetDateTime(); } set { _DocumentDate.Value = value; } }
        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime RequestedDeliveryDate { get { return _RequestedDeliveryDate.GetDateTime(); } set { _RequestedDeliveryDate.Value = value; } }
        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseDbKey { get { return _Warehouse.GetDbKey(); } set { _Warehouse.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TotalNetValue { get { return _TotalNetValue.GetDecimal(); } set { _TotalNetValue.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool PrintStatus { get { return _PrintStatus.GetBoolean(); } set { _PrintStatus.Value = value; } }
        // The document's twenty analysis codes, Analysis1-20 (the first five also named OrderReturnAnaCode1-5).
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode1", ColumnName = "OrderReturnAnaCode1", DbType = DbType.String)] public virtual string Analysis1 { get { return _OrderReturnAnaCode1.GetString(); } set { _OrderReturnAnaCode1.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode2", ColumnName = "OrderReturnAnaCode2", DbType = DbType.String)] public virtual string Analysis2 { get { return _OrderReturnAnaCode2.GetString(); } set { _OrderReturnAnaCode2.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode3", ColumnName = "OrderReturnAnaCode3", DbType = DbType.String)] public virtual string Analysis3 { get { return _OrderReturnAnaCode3.GetString(); } set { _OrderReturnAnaCode3.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode4", ColumnName = "OrderReturnAnaCode4", DbType = DbType.String)] public virtual string Analysis4 { get { return _OrderReturnAnaCode4.GetString(); } set { _OrderReturnAnaCode4.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode5", ColumnName = "OrderReturnAnaCode5", DbType = DbType.String)] public virtual string Analysis5 { get { return _OrderReturnAnaCode5.GetString(); } set { _OrderReturnAnaCode5.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode6", ColumnName = "OrderReturnAnaCode6", DbType = DbType.String)] public virtual string Analysis6 { get { return _OrderReturnAnaCode6.GetString(); } set { _OrderReturnAnaCode6.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode7", ColumnName = "OrderReturnAnaCode7", DbType = DbType.String)] public virtual string Analysis7 { get { return _OrderReturnAnaCode7.GetString(); } set { _OrderReturnAnaCode7.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode8", ColumnName = "OrderReturnAnaCode8", DbType = DbType.String)] public virtual string Analysis8 { get { return _OrderReturnAnaCode8.GetString(); } set { _OrderReturnAnaCode8.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode9", ColumnName = "OrderReturnAnaCode9", DbType = DbType.String)] public virtual string Analysis9 { get { return _OrderReturnAnaCode9.GetString(); } set { _OrderReturnAnaCode9.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode10", ColumnName = "OrderReturnAnaCode10", DbType = DbType.String)] public virtual string Analysis10 { get { return _OrderReturnAnaCode10.GetString(); } set { _OrderReturnAnaCode10.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode11", ColumnName = "OrderReturnAnaCode11", DbType = DbType.String)] public virtual string Analysis11 { get { return _OrderReturnAnaCode11.GetString(); } set { _OrderReturnAnaCode11.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode12", ColumnName = "OrderReturnAnaCode12", DbType = DbType.String)] public virtual string Analysis12 { get { return _OrderReturnAnaCode12.GetString(); } set { _OrderReturnAnaCode12.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode13", ColumnName = "OrderReturnAnaCode13", DbType = DbType.String)] public virtual string Analysis13 { get { return _OrderReturnAnaCode13.GetString(); } set { _OrderReturnAnaCode13.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode14", ColumnName = "OrderReturnAnaCode14", DbType = DbType.String)] public virtual string Analysis14 { get { return _OrderReturnAnaCode14.GetString(); } set { _OrderReturnAnaCode14.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode15", ColumnName = "OrderReturnAnaCode15", DbType = DbType.String)] public virtual string Analysis15 { get { return _OrderReturnAnaCode15.GetString(); } set { _OrderReturnAnaCode15.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode16", ColumnName = "OrderReturnAnaCode16", DbType = DbType.String)] public virtual string Analysis16 { get { return _OrderReturnAnaCode16.GetString(); } set { _OrderReturnAnaCode16.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode17", ColumnName = "OrderReturnAnaCode17", DbType = DbType.String)] public virtual string Analysis17 { get { return _OrderReturnAnaCode17.GetString(); } set { _OrderReturnAnaCode17.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode18", ColumnName = "OrderReturnAnaCode18", DbType = DbType.String)] public virtual string Analysis18 { get { return _OrderReturnAnaCode18.GetString(); } set { _OrderReturnAnaCode18.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode19", ColumnName = "OrderReturnAnaCode19", DbType = DbType.String)] public virtual string Analysis19 { get { return _OrderReturnAnaCode19.GetString(); } set { _OrderReturnAnaCode19.Value = value; } }
        [MetaDataField(FieldPropertyName = "_OrderReturnAnaCode20", ColumnName = "OrderReturnAnaCode20", DbType = DbType.String)] public virtual string Analysis20 { get { return _OrderReturnAnaCode20.GetString(); } set { _OrderReturnAnaCode20.Value = value; } }
        [MetaDataField(FieldPropertyName = "_AuthorisationStatus", ColumnName = "AuthorisationStatusID", DbType = DbType.Int64)]
        public virtual POPAuthorisationStatusEnum AuthorisationStatus { get { return (POPAuthorisationStatusEnum)_AuthorisationStatus.GetInt32(); } set { _AuthorisationStatus.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnAnaCode1 { get { return _OrderReturnAnaCode1.GetString(); } set { _OrderReturnAnaCode1.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnAnaCode2 { get { return _OrderReturnAnaCode2.GetString(); } set { _OrderReturnAnaCode2.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnAnaCode3 { get { return _OrderReturnAnaCode3.GetString(); } set { _OrderReturnAnaCode3.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnAnaCode4 { get { return _OrderReturnAnaCode4.GetString(); } set { _OrderReturnAnaCode4.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string OrderReturnAnaCode5 { get { return _OrderReturnAnaCode5.GetString(); } set { _OrderReturnAnaCode5.Value = value; } }
    }

    [PersistentObject(TableName = "POPOrderReturnLine")]
    public class PersistentPOPOrderReturnLine : BusinessObject
    {
        protected Field _POPOrderReturnLine, _POPOrderReturn, _LineType, _ItemCode, _Item, _WarehouseItem, _TaxCode, _IsLocked;
        protected Field _LineQuantity, _UnitBuyingPrice, _LineTotalValue, _ReceiptReturnQuantity, _InvoiceCreditQuantity;
        protected Field _PrintSequenceNumber, _ItemDescription, _RequestedDeliveryDate, _Warehouse;
        protected Field _LandedCostsValue;

        [MetaDataField(FieldPropertyName = "_POPOrderReturnLine", ColumnName = "POPOrderReturnLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey POPOrderReturnLine => _POPOrderReturnLine.GetDbKey();
        [MetaDataField(FieldPropertyName = "_POPOrderReturn", ColumnName = "POPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey POPOrderReturnDbKey { get { return _POPOrderReturn.GetDbKey(); } set { _POPOrderReturn.Value = value; } }
        [MetaDataField(FieldPropertyName = "_POPOrderReturn", ColumnName = "POPOrderReturnID", DbType = DbType.Int64)]
        public virtual DbKey OrderReturn => POPOrderReturnDbKey;
        [MetaDataField(FieldPropertyName = "_LineType", ColumnName = "LineTypeID", DbType = DbType.Int64)]
        public virtual LineTypeEnum LineType { get { return (LineTypeEnum)_LineType.GetInt32(); } set { _LineType.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string ItemCode { get { return _ItemCode.GetString(); } set { _ItemCode.Value = value; } }
        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _Item.Value = value; } }
        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseItemDbKey { get { return _WarehouseItem.GetDbKey(); } set { _WarehouseItem.Value = value; } }
        [MetaDataField(FieldPropertyName = "_TaxCode", ColumnName = "SYSTaxRateID", DbType = DbType.Int64)]
        public virtual DbKey TaxCodeDbKey { get { return _TaxCode.GetDbKey(); } set { _TaxCode.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool IsLocked { get { return _IsLocked.GetBoolean(); } set { _IsLocked.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal LineQuantity { get { return _LineQuantity.GetDecimal(); } set { _LineQuantity.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal UnitBuyingPrice { get { return _UnitBuyingPrice.GetDecimal(); } set { _UnitBuyingPrice.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal LineTotalValue { get { return _LineTotalValue.GetDecimal(); } set { _LineTotalValue.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal LandedCostsValue { get { return _LandedCostsValue.GetDecimal(); } set { _LandedCostsValue.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ReceiptReturnQuantity { get { return _ReceiptReturnQuantity.GetDecimal(); } set { _ReceiptReturnQuantity.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal InvoiceCreditQuantity { get { return _InvoiceCreditQuantity.GetDecimal(); } set { _InvoiceCreditQuantity.Value = value; } }
        [MetaDataField(DbType = DbType.Int16)]
        public virtual short PrintSequenceNumber { get { return _PrintSequenceNumber.GetInt16(); } set { _PrintSequenceNumber.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string ItemDescription { get { return _ItemDescription.GetString(); } set { _ItemDescription.Value = value; } }
        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime RequestedDeliveryDate { get { return _RequestedDeliveryDate.GetDateTime(); } set { _RequestedDeliveryDate.Value = value; } }
        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseDbKey { get { return _Warehouse.GetDbKey(); } set { _Warehouse.Value = value; } }
    }

    /// <summary>A goods received (or returned) note line: what one receipt took in for an order line.</summary>
    [PersistentObject(TableName = "POPGoodsReceivedNoteLine")]
    public class PersistentGRNLine : BusinessObject
    {
        protected Field _GRNLine, _GRNNo, _SupplierGRNNo, _POPOrderReturnLine, _Quantity, _Date, _Invoiced;
        [MetaDataField(FieldPropertyName = "_GRNLine", ColumnName = "POPGoodsReceivedNoteLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey GRNLine => _GRNLine.GetDbKey();
        [MetaDataField(DbType = DbType.String)]
        public virtual string GRNNo { get { return _GRNNo.GetString(); } set { _GRNNo.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string SupplierGRNNo { get { return _SupplierGRNNo.GetString(); } set { _SupplierGRNNo.Value = value; } }
        [MetaDataField(FieldPropertyName = "_POPOrderReturnLine", ColumnName = "POPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey POPOrderReturnLineDbKey { get { return _POPOrderReturnLine.GetDbKey(); } set { _POPOrderReturnLine.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal Quantity { get { return _Quantity.GetDecimal(); } set { _Quantity.Value = value; } }
        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime Date { get { return _Date.GetDateTime(); } set { _Date.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool Invoiced { get { return _Invoiced.GetBoolean(); } set { _Invoiced.Value = value; } }
    }

    [PersistentObject(TableName = "POPSetting")]
    public class PersistentPOPSetting : BusinessObject
    {
        protected Field _POPSetting, _AutoGenOrderReturnNos, _RecordCancelledOrdLines, _NextOrderNo;
        protected Field _NextReturnNo, _OrdersNeedAuthorisation, _AllowUnauthorisedOrderProcessing;
        [MetaDataField(FieldPropertyName = "_POPSetting", ColumnName = "POPSettingID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey POPSetting => _POPSetting.GetDbKey();
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool AutoGenOrderReturnNos { get { return _AutoGenOrderReturnNos.GetBoolean(); } set { _AutoGenOrderReturnNos.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool RecordCancelledOrdLines { get { return _RecordCancelledOrdLines.GetBoolean(); } set { _RecordCancelledOrdLines.Value = value; } }
        [MetaDataField(DbType = DbType.Int64)]
        public virtual long NextOrderNo { get { return _NextOrderNo.GetInt64(); } set { _NextOrderNo.Value = value; } }
        [MetaDataField(DbType = DbType.Int64)]
        public virtual long NextReturnNo { get { return _NextReturnNo.GetInt64(); } set { _NextReturnNo.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool OrdersNeedAuthorisation { get { return _OrdersNeedAuthorisation.GetBoolean(); } set { _OrdersNeedAuthorisation.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool AllowUnauthorisedOrderProcessing { get { return _AllowUnauthorisedOrderProcessing.GetBoolean(); } set { _AllowUnauthorisedOrderProcessing.Value = value; } }
    }
}

namespace Sage.Accounting.Common
{
    /// <summary>Numbers a document carries until it is saved and given its real number.</summary>
    public static class TemporaryDocumentNumberManager
    {
        private static long _next;
        public static string GetNextTemporaryDocumentNumber() => "TMP" + System.Threading.Interlocked.Increment(ref _next).ToString("D7");
    }
}

namespace Sage.Accounting.PurchaseLedger
{
    public class PendingPurchaseInvoiceBatchItem
    {
        public PurchaseInvoiceInstrument Instrument { get; set; }
    }

    public class PendingPurchaseCreditNoteBatchItem
    {
        public PurchaseCreditNoteInstrument Instrument { get; set; }
    }

    /// <summary>Invoices matched and waiting to post: Commit posts each to the supplier's account and runs what matching leaves to do.</summary>
    public class PendingPurchaseBatchEntry
    {
        internal Action Committed;
        public List<object> BatchItems { get; } = new List<object>();

        public void Commit()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                foreach (object item in BatchItems)
                {
                    TradeLedger.TradingNotificationInstrument invoice = (item as PendingPurchaseInvoiceBatchItem)?.Instrument ?? (TradeLedger.TradingNotificationInstrument)((PendingPurchaseCreditNoteBatchItem)item).Instrument;
                    var type = invoice is PurchaseCreditNoteInstrument ? TradingAccountEntryTypeEnum.tatCreditNote : TradingAccountEntryTypeEnum.tatInvoice;
                    var entry = new PostedPurchaseAccountEntry();
                    entry.Post(invoice.Trader.TradingAccountID, type, invoice.InstrumentNo, invoice.SecondReferenceNo, invoice.InstrumentDate, invoice.GoodsValue, invoice.TaxValue);
                }
                Committed?.Invoke();
                transaction.Commit();
            }
        }
    }
}

namespace Sage.Accounting.Stock.Views
{
    /// <summary>An item's holding with its warehouse's name.</summary>
    [PersistentObject(TableName = "WarehouseItem")]
    public class WarehouseStockItemView : BusinessObject
    {
        protected Field _WarehouseItem, _Item, _Warehouse;
        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey WarehouseItemDbKey => _WarehouseItem.GetDbKey();
        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey StockItem => _Item.GetDbKey();
        [MetaDataField(FieldPropertyName = "_Warehouse", TableName = "Warehouse", ColumnName = "Name", DbType = DbType.String)]
        public virtual string Warehouse => _Warehouse.GetString();

        public WarehouseItem WarehouseItem => (WarehouseItem)GetForeignObject(new WarehouseItem(), WarehouseItemDbKey);
    }

    public class WarehouseStockItemViews : ViewCollection
    {
        public WarehouseStockItemViews() { Query.Joins.Add(new Join("WarehouseItem", "Warehouse", "WarehouseID", "WarehouseID")); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new WarehouseStockItemView());
        public new WarehouseStockItemView First => (WarehouseStockItemView)base.First;
    }
}

namespace Sage.Accounting.POP
{
    public enum POPDocumentTypeEnum { EnumPOPDocumentTypeOrder = 0, EnumPOPDocumentTypeReturn = 1 }

    public enum POPAuthorisationStatusEnum { EnumPOPAuthorisationStatusNotRequired = 0, EnumPOPAuthorisationStatusPendingAuthorisation = 1, EnumPOPAuthorisationStatusAuthorised = 2 }

    public class POPOrderReturn : PersistentPOPOrderReturn
    {
        private POPOrderReturnLines _lines;

        public PurchaseLedger.Supplier Supplier
        {
            get { return (PurchaseLedger.Supplier)GetForeignObject(new PurchaseLedger.Supplier(), SupplierDbKey); }
            set { SupplierDbKey = value?.TradingAccountID; }
        }

        public Warehouse Warehouse
        {
            get { return (Warehouse)GetForeignObject(new Warehouse(), WarehouseDbKey); }
            set { WarehouseDbKey = value?.Warehouse; }
        }

        /// <summary>The delivery address (the warehouse's; nothing of its own to save here).</summary>
        public POPDeliveryAddress DefaultDeliveryAddress { get; } = new POPDeliveryAddress();

        public POPOrderReturnLines Lines
        {
            get
            {
                if (_lines == null)
                {
                    _lines = new POPOrderReturnLines();
                    _lines.Query.Filters.Add(new Filter("POPOrderReturnDbKey", POPOrderReturn));
                    _lines.Find();
                }
                return _lines;
            }
        }

        public void CalculateValues() => TotalNetValue = POPOrderReturnLines.Of(POPOrderReturn).Sum(l => l.LineTotalValue);

        /// <summary>Confirms the order: its lines count as on order in their holdings (a return's are not on order).</summary>
        public void Confirm()
        {
            foreach (POPOrderReturnLine line in DocumentType == POPDocumentTypeEnum.EnumPOPDocumentTypeOrder ? POPOrderReturnLines.Of(POPOrderReturn) : new List<POPOrderReturnLine>())
            {
                WarehouseItem holding = (WarehouseItem)GetForeignObject(new WarehouseItem(), line.WarehouseItemDbKey);
                if (holding == null) continue;
                holding.QuantityOnPOPOrder += line.LineQuantity - line.ReceiptReturnQuantity;
                holding.Update();
            }
            DocumentStatus = DocumentStatusEnum.Live;
        }

        public void Post() => Update();

        public override void Update()
        {
            if (DocumentDate == DateTime.MinValue) DocumentDate = Sage.Common.Clock.Today;
            base.Update();
        }
    }

    public class POPDeliveryAddress
    {
        /// <summary>
        /// Update saves nothing in this stub, so no delivery address is stored; in Sage 200 it
        /// writes the order's delivery address.
        /// </summary>
        public void Update() { }
    }

    public class POPOrder : POPOrderReturn
    {
        public POPOrder() { DocumentType = POPDocumentTypeEnum.EnumPOPDocumentTypeOrder; }

        [MetaDataField(FieldPropertyName = "_DocumentNo", ColumnName = "DocumentNo", DbType = DbType.String)]
        public virtual string OrderNo => DocumentNo;
    }

    public class POPReturn : POPOrderReturn
    {
        public POPReturn() { DocumentType = POPDocumentTypeEnum.EnumPOPDocumentTypeReturn; }

        [MetaDataField(FieldPropertyName = "_DocumentNo", ColumnName = "DocumentNo", DbType = DbType.String)]
        public virtual string ReturnNo => DocumentNo;
    }

    public class POPOrders : PersistentObjectCollection
    {
        public POPOrders() { Query.Filters.Add(new Filter("DocumentType", POPDocumentTypeEnum.EnumPOPDocumentTypeOrder)); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new POPOrder());
        public new POPOrder First => (POPOrder)base.First;
    }

    public class POPReturns : PersistentObjectCollection
    {
        public POPReturns() { Query.Filters.Add(new Filter("DocumentType", POPDocumentTypeEnum.EnumPOPDocumentTypeReturn)); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new POPReturn());
        public new POPReturn First => (POPReturn)base.First;
    }

    public class POPOrderReturnLine : PersistentPOPOrderReturnLine
    {
        /// <summary>The dates the line is to be delivered on.</summary>
        public RequestedDeliveryDates RequestedDeliveryDates
        {
            get
            {
                var dates = new RequestedDeliveryDates();
                dates.Query.Filters.Add(new Filter("POPOrderReturnLineDbKey", POPOrderReturnLine));
                dates.Find();
                return dates;
            }
        }

        public StockItem Item
        {
            get { return (StockItem)GetForeignObject(new StockItem(), ItemDbKey); }
            set { ItemDbKey = value?.Item; }
        }

        public void CalculateValues() => LineTotalValue = Math.Round(LineQuantity * UnitBuyingPrice, 2);
    }

    public class POPTradeLine : POPOrderReturnLine { }

    public class POPStandardItemLine : POPTradeLine
    {
        public POPStandardItemLine() { LineType = LineTypeEnum.EnumLineTypeStandard; }

        public POPOrderReturn POPOrderReturn
        {
            get { return (POPOrderReturn)GetForeignObject(new POPOrderReturn(), POPOrderReturnDbKey); }
            set { POPOrderReturnDbKey = value?.POPOrderReturn; }
        }

        public WarehouseItem WarehouseItem
        {
            get { return (WarehouseItem)GetForeignObject(new WarehouseItem(), WarehouseItemDbKey); }
            set { WarehouseItemDbKey = value?.WarehouseItem; }
        }

        public StockItemUnit BuyingUnit { get; set; }

        public PersistentWarehouse Warehouse
        {
            get { return (Warehouse)GetForeignObject(new Warehouse(), WarehouseDbKey); }
            set { WarehouseDbKey = value?.Warehouse; }
        }

        /// <summary>The price the item is bought at when the line names none: its standard cost.</summary>
        public decimal GetDefaultBuyingPrice(PurchaseLedger.Supplier supplier, StockItem item) => item.StandardCost;

        public TaxModule.TaxCode TaxCode
        {
            get { return (TaxModule.TaxCode)GetForeignObject(new TaxModule.TaxCode(), TaxCodeDbKey); }
            set { TaxCodeDbKey = value?.SYSTaxRate; }
        }

        /// <summary>Saves the line; a line with no tax code takes the supplier's.</summary>
        public void Post()
        {
            if (TaxCodeDbKey.IsNull) TaxCodeDbKey = POPOrderReturn?.Supplier?.DefaultTaxCodeDbKey;
            CalculateValues();
            Update();
        }

        /// <summary>
        /// In this stub the recordCancelledLines flag is ignored and the line is posted as by
        /// Post(); in Sage 200 the flag decides whether cancelled lines are recorded.
        /// </summary>
        public void Post(bool recordCancelledLines) => Post();
    }

    public class POPFreeTextLine : POPTradeLine
    {
        public POPFreeTextLine() { LineType = LineTypeEnum.EnumLineTypeFreeText; }
    }

    public class POPOrderReturnLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new POPOrderReturnLine());
        public new POPOrderReturnLine First => (POPOrderReturnLine)base.First;

        internal static List<POPOrderReturnLine> Of(DbKey order)
        {
            var lines = new POPOrderReturnLines();
            lines.Query.Filters.Add(new Filter("POPOrderReturnDbKey", order));
            lines.Find();
            return lines.Cast<POPOrderReturnLine>().ToList();
        }
    }

    public class POPStandardItemLines : PersistentObjectCollection
    {
        public POPStandardItemLines() { Query.Filters.Add(new Filter("LineType", LineTypeEnum.EnumLineTypeStandard)); }
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new POPStandardItemLine());
        public new POPStandardItemLine First => (POPStandardItemLine)base.First;
    }

    public class GRNLine : PersistentGRNLine { }
    public class GRNLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new GRNLine());
    }

    public class POPSetting : PersistentPOPSetting { }

    internal class POPSettings : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new POPSetting());
    }

    public class POPLedger
    {
        public POPSetting Setting { get; private set; }

        /// <summary>The company's POP settings (the first row; a new row when there is none).</summary>
        public static POPLedger CreateNew()
        {
            var settings = new POPSettings();
            settings.Find();
            return new POPLedger { Setting = (POPSetting)settings.First ?? new POPSetting() };
        }

        public string GetNextOrderNo()
        {
            Setting.NextOrderNo = Math.Max(Setting.NextOrderNo, 1);
            string number = Setting.NextOrderNo.ToString("D10");
            Setting.NextOrderNo++;
            Setting.Update();
            return number;
        }

        public string GetNextReturnNo()
        {
            Setting.NextReturnNo = Math.Max(Setting.NextReturnNo, 1);
            string number = Setting.NextReturnNo.ToString("D10");
            Setting.NextReturnNo++;
            Setting.Update();
            return number;
        }
    }

    public class POPPrintOrderItem
    {
        public bool IsSelected { get; set; }
        public DbKey POPOrderReturnID { get; set; }
    }

    public class POPPrintOrderCoordinator
    {
        private readonly POPOrderReturns _orders = new POPOrderReturns();

        public string SingleOrderReturnNo { get; set; }
        public bool SelectSingleOrderReturn { get; set; }
        public POPDocumentTypeEnum DocumentType { get; set; }
        public List<POPPrintOrderItem> PrintOrderReturnItems { get; } = new List<POPPrintOrderItem>();

        public void ApplyOrdersListFilters()
        {
            _orders.Query.Filters.Clear();
            _orders.Query.Filters.Add(new Filter("DocumentType", DocumentType));
            if (SelectSingleOrderReturn) _orders.Query.Filters.Add(new Filter("DocumentNo", SingleOrderReturnNo));
        }

        public void Populate()
        {
            _orders.Find();
            PrintOrderReturnItems.Clear();
            foreach (POPOrderReturn order in _orders) PrintOrderReturnItems.Add(new POPPrintOrderItem { POPOrderReturnID = order.POPOrderReturn });
        }

        public void UpdatePrintStatus()
        {
            foreach (POPPrintOrderItem item in PrintOrderReturnItems.Where(i => i.IsSelected))
            {
                var order = new POPOrderReturn();
                if (!order.Read(item.POPOrderReturnID)) continue;
                order.PrintStatus = true;
                order.Update();
            }
        }
    }

    public class POPOrderReturns : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new POPOrderReturn());
        public new POPOrderReturn First => (POPOrderReturn)base.First;
    }

    /// <summary>An order line to receive (or return): StockUnitQuantity is what this receipt takes.</summary>
    public class POPReceiptReturnItem
    {
        internal POPOrderReturnLine Line;
        public string ItemCode => Line.ItemCode;
        public LineTypeEnum LineType => Line.LineType;
        public DbKey POPOrderReturnLineID => Line.POPOrderReturnLine;
        public decimal StockUnitQuantity { get; set; }
        public decimal StockUnitOutstandingQuantity => Line.LineQuantity - Line.ReceiptReturnQuantity;
    }

    public class POPReceiptReturnItems : List<POPReceiptReturnItem>
    {
        public bool IsEmpty => Count == 0;
    }

    /// <summary>Receives goods on an order (or returns them): a GRN line per order line, the line's received quantity, stock into (out of) the holding's first bin.</summary>
    public class POPReceiptReturnAdjustment : IDisposable
    {
        public DbKey OrderReturnDbKey { get; set; }
        public PurchaseLedger.Supplier Supplier { get; set; }
        public DateTime AdjustmentDate { get; set; }
        public bool DoConfirmOnReceipt { get; set; }
        public string SupplierGRNNo { get; set; }
        public bool DoGoodsReceived { get; set; }
        public LockingCoordinator LockingCoordinator { get; } = new LockingCoordinator();
        public POPReceiptReturnItems ReceiptReturnItems { get; } = new POPReceiptReturnItems();

        public void PopulateReceiptReturns()
        {
            ReceiptReturnItems.Clear();
            foreach (POPOrderReturnLine line in POPOrderReturnLines.Of(OrderReturnDbKey).Where(l => l.LineType != LineTypeEnum.EnumLineTypeComment && l.LineQuantity > l.ReceiptReturnQuantity))
                ReceiptReturnItems.Add(new POPReceiptReturnItem { Line = line });
        }

        public void Post()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                string grn = SOP.SOPOrderReturn.NextNumber(new GRNLine(), "GRNNo");
                foreach (POPReceiptReturnItem item in ReceiptReturnItems.Where(i => i.StockUnitQuantity != 0))
                {
                    POPOrderReturnLine line = new POPOrderReturnLine();
                    line.Read(item.POPOrderReturnLineID);
                    if (item.StockUnitQuantity > line.LineQuantity - line.ReceiptReturnQuantity && !Application.AllowableWarnings.Allows(this, typeof(Exceptions.Ex20655Exception)) && !Application.AllowableWarnings.Allows(item, typeof(Exceptions.Ex20655Exception)))
                        throw new Exceptions.Ex20655Exception();
                    new GRNLine { GRNNo = grn, SupplierGRNNo = SupplierGRNNo, POPOrderReturnLineDbKey = line.POPOrderReturnLine, Quantity = item.StockUnitQuantity, Date = AdjustmentDate }.Update();
                    WarehouseItem holding = (WarehouseItem)new WarehouseItem();
                    if (line.LineType == LineTypeEnum.EnumLineTypeStandard && holding.Read(line.WarehouseItemDbKey))
                    {
                        BinItem bin = holding.Bins.First ?? line.Item.AddLocation("Unspecified", holding.Warehouse);
                        bin.AdjustLevels(DoGoodsReceived ? item.StockUnitQuantity : -item.StockUnitQuantity);
                        holding.Read();
                        holding.QuantityOnPOPOrder = Math.Max(0, holding.QuantityOnPOPOrder - item.StockUnitQuantity);
                        holding.Update();
                    }
                    line.ReceiptReturnQuantity += item.StockUnitQuantity;
                    line.Update();
                }
                transaction.Commit();
            }
        }

        public void Dispose() { }
    }

    public class POPMatchInvCredGRNLine
    {
        internal GRNLine Line;
        public bool IsSelected { get; set; }
    }

    /// <summary>A received line to invoice: InvoiceCreditQuantity at NewDiscountedUnitPrice.</summary>
    public class POPInvCredItem
    {
        internal POPOrderReturnLine Line;
        public string ItemCode => Line.ItemCode;
        public decimal LineQuantity => Line.ReceiptReturnQuantity;
        public decimal ActualInvCredQuantity => Line.InvoiceCreditQuantity;
        public decimal DiscountedUnitPrice => Line.UnitBuyingPrice;
        private bool _isSelected;
        /// <summary>Selecting a line with no quantity to invoice takes all that is left to invoice on it.</summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; if (value && InvoiceCreditQuantity == 0) InvoiceCreditQuantity = LineQuantity - ActualInvCredQuantity; }
        }
        public decimal InvoiceCreditQuantity { get; set; }
        public decimal? NewPrice;
        public decimal NewDiscountedUnitPrice { get { return NewPrice ?? DiscountedUnitPrice; } set { NewPrice = value; } }
        public List<POPMatchInvCredGRNLine> GRNLines { get; } = new List<POPMatchInvCredGRNLine>();
    }

    /// <summary>Matches a supplier invoice to the received, uninvoiced quantities of an order.</summary>
    public class POPMatchInvCredCoordinator : IDisposable
    {
        public bool MatchInvoices { get; set; }
        public PurchaseLedger.Supplier Supplier { get; set; }
        public DateTime InvoiceCreditDate { get; set; }
        public string InvoiceCreditNo { get; set; }
        public POPOrderReturn OrderReturn { get; set; }
        public List<POPInvCredItem> InvCredItems { get; } = new List<POPInvCredItem>();

        public decimal ConfirmedTaxValue => Selected.Sum(i => Math.Round(i.InvoiceCreditQuantity * i.NewDiscountedUnitPrice * ((i.Line as POPStandardItemLine ?? Read(i.Line)).TaxCode?.TaxRate ?? 0) / 100, 2));

        private IEnumerable<POPInvCredItem> Selected => InvCredItems.Where(i => i.IsSelected && i.InvoiceCreditQuantity > 0);

        private static POPStandardItemLine Read(POPOrderReturnLine line)
        {
            var standard = new POPStandardItemLine();
            standard.Read(line.POPOrderReturnLine);
            return standard;
        }

        public void PopulateInvCredItems()
        {
            InvCredItems.Clear();
            foreach (POPOrderReturnLine line in POPOrderReturnLines.Of(OrderReturn.POPOrderReturn).Where(l => l.ReceiptReturnQuantity > l.InvoiceCreditQuantity))
            {
                var item = new POPInvCredItem { Line = line };
                var grns = new GRNLines();
                grns.Query.Filters.Add(new Filter("POPOrderReturnLineDbKey", line.POPOrderReturnLine));
                grns.Query.Filters.Add(new Filter("Invoiced", false));
                grns.Find();
                foreach (GRNLine grn in grns) item.GRNLines.Add(new POPMatchInvCredGRNLine { Line = grn });
                InvCredItems.Add(item);
            }
        }

        /// <summary>The invoice to post; committing it posts it and records the lines as invoiced.</summary>
        public PurchaseLedger.PendingPurchaseBatchEntry Post()
        {
            List<POPInvCredItem> selected = Selected.ToList();
            // An invoice when matching invoices, else a credit note.
            TradeLedger.TradingNotificationInstrument invoice = MatchInvoices ? (TradeLedger.TradingNotificationInstrument)new PurchaseLedger.PurchaseInvoiceInstrument() : new PurchaseLedger.PurchaseCreditNoteInstrument();
            invoice.Trader = Supplier;
            invoice.InstrumentNo = InvoiceCreditNo;
            invoice.InstrumentDate = InvoiceCreditDate;
            invoice.GoodsValue = selected.Sum(i => Math.Round(i.InvoiceCreditQuantity * i.NewDiscountedUnitPrice, 2));
            invoice.TaxValue = ConfirmedTaxValue;
            var entry = new PurchaseLedger.PendingPurchaseBatchEntry();
            entry.BatchItems.Add(MatchInvoices ? (object)new PurchaseLedger.PendingPurchaseInvoiceBatchItem { Instrument = (PurchaseLedger.PurchaseInvoiceInstrument)invoice }
                : new PurchaseLedger.PendingPurchaseCreditNoteBatchItem { Instrument = (PurchaseLedger.PurchaseCreditNoteInstrument)invoice });
            entry.Committed = () =>
            {
                foreach (POPInvCredItem item in selected)
                {
                    item.Line.Read();
                    item.Line.InvoiceCreditQuantity += item.InvoiceCreditQuantity;
                    if (item.NewPrice.HasValue) item.Line.UnitBuyingPrice = item.NewPrice.Value;
                    item.Line.CalculateValues();
                    item.Line.Update();
                    foreach (POPMatchInvCredGRNLine grn in item.GRNLines.Where(g => g.IsSelected)) { grn.Line.Invoiced = true; grn.Line.Update(); }
                }
            };
            return entry;
        }

        public void Dispose() { }
    }

    /// <summary>A received line whose received quantity may be taken back down.</summary>
    public class POPAmendReceiptReturnItem
    {
        internal POPOrderReturnLine Line;
        public string ItemCode => Line.ItemCode;
        public decimal LineUnitQuantity { get; set; }

        public void Post()
        {
            decimal undone = Line.ReceiptReturnQuantity - LineUnitQuantity;
            if (undone <= 0) return;
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                WarehouseItem holding = new WarehouseItem();
                if (holding.Read(Line.WarehouseItemDbKey)) holding.Bins.First?.AdjustLevels(-undone);
                Line.ReceiptReturnQuantity = LineUnitQuantity;
                Line.Update();
                transaction.Commit();
            }
        }
    }

    public class POPAmendReceiptReturnItems : List<POPAmendReceiptReturnItem>
    {
        public bool IsEmpty => Count == 0;
    }

    public class POPAmendReceiptReturnAdjustment
    {
        public string SingleOrderReturnNo { get; set; }
        public bool DoConfirmOnReceipt { get; set; }
        public bool DoGoodsReceived { get; set; }
        public POPAmendReceiptReturnItems ReceiptReturnLineItems { get; } = new POPAmendReceiptReturnItems();

        public void PopulateReceiptReturnItems()
        {
            ReceiptReturnLineItems.Clear();
            var orders = new POPOrderReturns();
            orders.Query.Filters.Add(new Filter("DocumentNo", SingleOrderReturnNo));
            orders.Find();
            foreach (POPOrderReturn order in orders)
                foreach (POPOrderReturnLine line in POPOrderReturnLines.Of(order.POPOrderReturn).Where(l => l.ReceiptReturnQuantity > 0))
                    ReceiptReturnLineItems.Add(new POPAmendReceiptReturnItem { Line = line, LineUnitQuantity = line.ReceiptReturnQuantity });
        }
    }
}
