// Stands in for Sage 200's stock business objects (Sage.Accounting persistent bases, Sage.Accounting.Stock objects):
// stock items, warehouses, the item's holding in a warehouse, its bins, and the bin-to-bin transfer, stored in the
// company's StockItem, Warehouse, WarehouseItem and BinItem tables. Only what the add-on calls.
using System;
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "StockItem")]
    public class PersistentStockItem : BusinessObject
    {
        protected Field _Item;
        protected Field _Code;
        protected Field _Name;

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey Item => _Item.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Code { get { return _Code.GetString(); } set { _Code.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    [PersistentObject(TableName = "Warehouse")]
    public class PersistentWarehouse : BusinessObject
    {
        protected Field _Warehouse;
        protected Field _Name;

        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey Warehouse => _Warehouse.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    /// <summary>An item's holding in a warehouse.</summary>
    [PersistentObject(TableName = "WarehouseItem")]
    public class PersistentWarehouseItem : BusinessObject
    {
        protected Field _WarehouseItem;
        protected Field _Warehouse;
        protected Field _WarehouseObject;
        protected Field _Item;
        protected Field _ItemObject;

        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey WarehouseItem => _WarehouseItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64, LinkedFieldName = "Warehouse")]
        public virtual DbKey WarehouseDbKey { get { return _Warehouse.GetDbKey(); } set { _WarehouseObject.Value = null; _Warehouse.Value = value; } }

        [MetaDataField(FieldPropertyName = "_WarehouseObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "WarehouseDbKey")]
        public virtual PersistentWarehouse Warehouse => (PersistentWarehouse)(_WarehouseObject.IsNull ? _WarehouseObject.ValueRaw = GetForeignObject(new Stock.Warehouse(), WarehouseDbKey) : _WarehouseObject.Value);

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64, LinkedFieldName = "Item")]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _ItemObject.Value = null; _Item.Value = value; } }

        [MetaDataField(FieldPropertyName = "_ItemObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "ItemDbKey")]
        public virtual PersistentStockItem Item => (PersistentStockItem)(_ItemObject.IsNull ? _ItemObject.ValueRaw = GetForeignObject(new Stock.StockItem(), ItemDbKey) : _ItemObject.Value);
    }

    /// <summary>A bin of an item's holding in a warehouse, with the quantity in it.</summary>
    [PersistentObject(TableName = "BinItem")]
    public class PersistentBinItem : BusinessObject
    {
        protected Field _BinItem;
        protected Field _WarehouseItem;
        protected Field _BinName;
        protected Field _ConfirmedQtyInStock;
        protected Field _QuantityAllocatedStock;

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey BinItem => _BinItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseItemDbKey { get { return _WarehouseItem.GetDbKey(); } set { _WarehouseItem.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string BinName { get { return _BinName.GetString(); } set { _BinName.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ConfirmedQtyInStock { get { return _ConfirmedQtyInStock.GetDecimal(); } set { _ConfirmedQtyInStock.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityAllocatedStock { get { return _QuantityAllocatedStock.GetDecimal(); } set { _QuantityAllocatedStock.Value = value; } }
    }

    [PersistentObject(TableName = "StocktakeCountSheetItem")]
    public class PersistentStocktakeCountSheetItem : BusinessObject
    {
        protected Field _StocktakeCountSheetItem;

        [MetaDataField(FieldPropertyName = "_StocktakeCountSheetItem", ColumnName = "StocktakeCountSheetItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey StocktakeCountSheetItem => _StocktakeCountSheetItem.GetDbKey();
    }

    [PersistentObject(TableName = "TraceableItem")]
    public class PersistentTraceableItem : BusinessObject
    {
        protected Field _TraceableItem;

        [MetaDataField(FieldPropertyName = "_TraceableItem", ColumnName = "TraceableItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey TraceableItem => _TraceableItem.GetDbKey();
    }
}

namespace Sage.Accounting.Stock
{
    public class StockItem : PersistentStockItem
    {
        /// <summary>Gives the item a bin of this name in the warehouse (making its holding there first when it has none).</summary>
        public BinItem AddLocation(string binName, PersistentWarehouse warehouse)
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                WarehouseItems holdings = new WarehouseItems();
                holdings.Query.Filters.Add(new Filter("Warehouse", warehouse));
                holdings.Query.Filters.Add(new Filter("Item", this));
                holdings.Find();
                WarehouseItem holding = holdings.First;
                if (holding == null)
                {
                    holding = new WarehouseItem { WarehouseDbKey = warehouse.Warehouse, ItemDbKey = Item };
                    holding.Update();
                }
                BinItem bin = new BinItem { WarehouseItemDbKey = holding.WarehouseItem, BinName = binName };
                bin.Update();
                transaction.Commit();
                return bin;
            }
        }
    }

    public class Warehouse : PersistentWarehouse { }

    public class BinItem : PersistentBinItem
    {
        /// <summary>The stock the bin holds.</summary>
        public BinItem Holding => this;

        public decimal FreeStockAvailable => ConfirmedQtyInStock - QuantityAllocatedStock;
    }

    public class BinItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new BinItem());
        public new BinItem First => (BinItem)base.First;
    }

    /// <summary>An item's holding in a warehouse (its parent), with the bins that hold it.</summary>
    public class WarehouseItem : PersistentWarehouseItem
    {
        [MetaDataField(FieldPropertyName = "_WarehouseObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "WarehouseDbKey")]
        public virtual Warehouse Parent => (Warehouse)Warehouse;

        [MetaDataField(FieldPropertyName = "_ItemObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "ItemDbKey")]
        public virtual StockItem StockItem => (StockItem)Item;

        /// <summary>The holding's bins.</summary>
        public BinItems Bins => (BinItems)GetForeignObjects(new BinItems(), "WarehouseItemDbKey", "WarehouseItem");
    }

    public class WarehouseItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new WarehouseItem());
        public new WarehouseItem First => (WarehouseItem)base.First;
    }

    public class StocktakeCountSheetItem : PersistentStocktakeCountSheetItem { }

    public class TraceableItem : PersistentTraceableItem { }

    /// <summary>Moves a quantity of a stock item from one bin to another.</summary>
    public class LocationMovementTransfer
    {
        public DateTime TransferDate { get; set; }
        public string Reference { get; set; }
        public string SecondReference { get; set; }
        public PersistentStockItem StockItem { get; set; }
        public PersistentBinItem LocationFrom { get; set; }
        public PersistentBinItem LocationTo { get; set; }
        public decimal TransferQuantity { get; set; }

        public void Post()
        {
            if (LocationFrom == null || LocationTo == null) throw new InvalidOperationException("Both the bin to transfer from and the bin to transfer to are needed.");
            if (TransferQuantity <= 0) throw new InvalidOperationException("The quantity to transfer must be greater than zero.");
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                LocationFrom.Read();
                LocationTo.Read();
                if (LocationFrom.ConfirmedQtyInStock - LocationFrom.QuantityAllocatedStock < TransferQuantity)
                    throw new InvalidOperationException("There is not enough free stock in bin " + LocationFrom.BinName + " to transfer " + TransferQuantity + ".");
                LocationFrom.ConfirmedQtyInStock -= TransferQuantity;
                LocationFrom.Update();
                LocationTo.ConfirmedQtyInStock += TransferQuantity;
                LocationTo.Update();
                transaction.Commit();
            }
        }
    }
}
