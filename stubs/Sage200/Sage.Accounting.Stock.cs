// Stands in for Sage 200's stock business objects (Sage.Accounting persistent bases, Sage.Accounting.Stock objects):
// stock items, warehouses, the item's holding in a warehouse, its bins, and the bin-to-bin transfer, stored in the
// company's StockItem, Warehouse, WarehouseItem and BinItem tables. Only what the add-on calls.
using System;
using System.Data;
using System.Linq;
using Sage.Accounting.Exceptions;
using Sage.Accounting.NominalLedger;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "StockItem")]
    public class PersistentStockItem : AnalysisCodedBusinessObject
    {
        protected Field _Item;
        protected Field _Code;
        protected Field _Name;
        protected Field _ProductGroup;
        protected Field _ProductGroupObject;
        protected Field _StandardCost;
        protected Field _AverageBuyingPrice;
        protected Field _ItemType, _Description, _TaxCode;

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey Item => _Item.GetDbKey();

        /// <summary>The item's key, by the name the analysis code checks look items up with.</summary>
        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey ItemKey => Item;

        [MetaDataField(FieldPropertyName = "_ProductGroup", ColumnName = "ProductGroupID", DbType = DbType.Int64, LinkedFieldName = "ProductGroup")]
        public virtual DbKey ProductGroupDbKey { get { return _ProductGroup.GetDbKey(); } set { _ProductGroupObject.Value = null; _ProductGroup.Value = value; } }

        [MetaDataField(FieldPropertyName = "_ProductGroupObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "ProductGroupDbKey")]
        public virtual Stock.ProductGroup ProductGroup
        {
            get { return (Stock.ProductGroup)(_ProductGroupObject.IsNull ? _ProductGroupObject.ValueRaw = GetForeignObject(new Stock.ProductGroup(), ProductGroupDbKey) : _ProductGroupObject.Value); }
            set { _ProductGroupObject.ValueRaw = value; _ProductGroup.Value = value; }
        }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal StandardCost { get { return _StandardCost.GetDecimal(); } set { _StandardCost.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal AverageBuyingPrice { get { return _AverageBuyingPrice.GetDecimal(); } set { _AverageBuyingPrice.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Code { get { return _Code.GetString(); } set { _Code.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Description { get { return _Description.GetString(); } set { _Description.Value = value; } }

        [MetaDataField(FieldPropertyName = "_ItemType", ColumnName = "StockItemTypeID", DbType = DbType.Int64)]
        public virtual Stock.StockItemTypeEnum ItemType { get { return (Stock.StockItemTypeEnum)_ItemType.GetInt32(); } set { _ItemType.Value = value; } }

        [MetaDataField(FieldPropertyName = "_TaxCode", ColumnName = "SYSTaxRateID", DbType = DbType.Int64)]
        public virtual DbKey TaxCodeDbKey { get { return _TaxCode.GetDbKey(); } set { _TaxCode.Value = value; } }

        public TaxModule.TaxCode TaxCode
        {
            get { return (TaxModule.TaxCode)GetForeignObject(new TaxModule.TaxCode(), TaxCodeDbKey); }
            set { TaxCodeDbKey = value?.SYSTaxRate; }
        }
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
        protected Field _ReorderLevel, _MinimumLevel, _MaximumLevel, _FreeStockAvailable;
        protected Field _ConfirmedQtyInStock, _UnconfirmedQtyInStock, _QuantityAllocatedSOP, _QuantityAllocatedStock, _QuantityAllocatedBOM, _QuantityReserved, _QuantityOnPOPOrder;

        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey WarehouseItem => _WarehouseItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64, LinkedFieldName = "Warehouse")]
        public virtual DbKey WarehouseDbKey { get { return _Warehouse.GetDbKey(); } set { _WarehouseObject.Value = null; _Warehouse.Value = value; } }

        [MetaDataField(FieldPropertyName = "_WarehouseObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "WarehouseDbKey")]
        public virtual PersistentWarehouse Warehouse
        {
            get { return (PersistentWarehouse)(_WarehouseObject.IsNull ? _WarehouseObject.ValueRaw = GetForeignObject(new Stock.Warehouse(), WarehouseDbKey) : _WarehouseObject.Value); }
            set { _WarehouseObject.ValueRaw = value; _Warehouse.Value = value; }
        }

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64, LinkedFieldName = "Item")]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _ItemObject.Value = null; _Item.Value = value; } }

        [MetaDataField(FieldPropertyName = "_ItemObject", DbType = DbType.Object, IsTransient = true, LinkedFieldName = "ItemDbKey")]
        public virtual PersistentStockItem Item
        {
            get { return (PersistentStockItem)(_ItemObject.IsNull ? _ItemObject.ValueRaw = GetForeignObject(new Stock.StockItem(), ItemDbKey) : _ItemObject.Value); }
            set { _ItemObject.ValueRaw = value; _Item.Value = value; }
        }

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey StockItemDbKey { get { return ItemDbKey; } set { ItemDbKey = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ReorderLevel { get { return _ReorderLevel.GetDecimal(); } set { _ReorderLevel.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal MinimumLevel { get { return _MinimumLevel.GetDecimal(); } set { _MinimumLevel.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal MaximumLevel { get { return _MaximumLevel.GetDecimal(); } set { _MaximumLevel.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ConfirmedQtyInStock { get { return _ConfirmedQtyInStock.GetDecimal(); } set { _ConfirmedQtyInStock.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal UnconfirmedQtyInStock { get { return _UnconfirmedQtyInStock.GetDecimal(); } set { _UnconfirmedQtyInStock.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityAllocatedSOP { get { return _QuantityAllocatedSOP.GetDecimal(); } set { _QuantityAllocatedSOP.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityAllocatedStock { get { return _QuantityAllocatedStock.GetDecimal(); } set { _QuantityAllocatedStock.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityAllocatedBOM { get { return _QuantityAllocatedBOM.GetDecimal(); } set { _QuantityAllocatedBOM.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityReserved { get { return _QuantityReserved.GetDecimal(); } set { _QuantityReserved.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityOnPOPOrder { get { return _QuantityOnPOPOrder.GetDecimal(); } set { _QuantityOnPOPOrder.Value = value; } }

        /// <summary>Stock level less what is allocated or reserved (kept as a column so that lists can filter on it).</summary>
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal FreeStockAvailable { get { return _FreeStockAvailable.GetDecimal(); } set { _FreeStockAvailable.Value = value; } }

        public override void Update()
        {
            _FreeStockAvailable.Value = ConfirmedQtyInStock + UnconfirmedQtyInStock - (QuantityAllocatedSOP + QuantityAllocatedStock + QuantityAllocatedBOM + QuantityReserved);
            base.Update();
        }
    }

    /// <summary>A bin of an item's holding in a warehouse, with the quantity in it.</summary>
    [PersistentObject(TableName = "BinItem")]
    public class PersistentBinItem : BusinessObject
    {
        protected Field _BinItem;
        protected Field _WarehouseItem;
        protected Field _Item;
        protected Field _BinName;
        protected Field _ConfirmedQtyInStock;
        protected Field _QuantityAllocatedStock;
        protected Field _UnconfirmedQtyInStock, _QuantityAllocatedSOP, _QuantityAllocatedBOM, _QuantityReserved;

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey BinItem => _BinItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseItemDbKey { get { return _WarehouseItem.GetDbKey(); } set { _WarehouseItem.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _Item.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string BinName { get { return _BinName.GetString(); } set { _BinName.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal UnconfirmedQtyInStock { get { return _UnconfirmedQtyInStock.GetDecimal(); } set { _UnconfirmedQtyInStock.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityAllocatedSOP { get { return _QuantityAllocatedSOP.GetDecimal(); } set { _QuantityAllocatedSOP.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityAllocatedBOM { get { return _QuantityAllocatedBOM.GetDecimal(); } set { _QuantityAllocatedBOM.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityReserved { get { return _QuantityReserved.GetDecimal(); } set { _QuantityReserved.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ConfirmedQtyInStock { get { return _ConfirmedQtyInStock.GetDecimal(); } set { _ConfirmedQtyInStock.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityAllocatedStock { get { return _QuantityAllocatedStock.GetDecimal(); } set { _QuantityAllocatedStock.Value = value; } }
    }

    [PersistentObject(TableName = "StocktakeCountSheetItem")]
    public class PersistentStocktakeCountSheetItem : BusinessObject
    {
        protected Field _StocktakeCountSheetItem, _Stocktake, _BinItem, _ExpectedQuantity, _ActualQuantityInStock;

        [MetaDataField(FieldPropertyName = "_StocktakeCountSheetItem", ColumnName = "StocktakeCountSheetItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey StocktakeCountSheetItem => _StocktakeCountSheetItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_StocktakeCountSheetItem", ColumnName = "StocktakeCountSheetItemID", DbType = DbType.Int64)]
        public virtual DbKey StocktakeCountShtItem => _StocktakeCountSheetItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Stocktake", ColumnName = "StocktakeID", DbType = DbType.Int64)]
        public virtual DbKey StocktakeDbKey { get { return _Stocktake.GetDbKey(); } set { _Stocktake.Value = value; } }

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", DbType = DbType.Int64)]
        public virtual DbKey BinItemDbKey { get { return _BinItem.GetDbKey(); } set { _BinItem.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ExpectedQuantity { get { return _ExpectedQuantity.GetDecimal(); } set { _ExpectedQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ActualQuantityInStock { get { return _ActualQuantityInStock.GetDecimal(); } set { _ActualQuantityInStock.Value = value; } }

        public Stock.Stocktake Stocktake => (Stock.Stocktake)GetForeignObject(new Stock.Stocktake(), StocktakeDbKey);

        public Stock.BinItem BinItem => (Stock.BinItem)GetForeignObject(new Stock.BinItem(), BinItemDbKey);
    }

    [PersistentObject(TableName = "Stocktake")]
    public class PersistentStocktake : BusinessObject
    {
        protected Field _Stocktake, _StocktakeName, _Warehouse;

        [MetaDataField(FieldPropertyName = "_Stocktake", ColumnName = "StocktakeID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey Stocktake => _Stocktake.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string StocktakeName { get { return _StocktakeName.GetString(); } set { _StocktakeName.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseDbKey { get { return _Warehouse.GetDbKey(); } set { _Warehouse.Value = value; } }

        public Stock.Warehouse Warehouse => (Stock.Warehouse)GetForeignObject(new Stock.Warehouse(), WarehouseDbKey);
    }

    /// <summary>A bin brought into a stocktake by one of its items (Sage's live bin list).</summary>
    [PersistentObject(TableName = "StocktakeLiveBinItem")]
    public class PersistentStocktakeLiveBinItem : BusinessObject
    {
        protected Field _StocktakeLiveBinItem, _Stocktake, _StocktakeItem, _BinItem;

        [MetaDataField(FieldPropertyName = "_StocktakeLiveBinItem", ColumnName = "StocktakeLiveBinItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey StocktakeLiveBinItem => _StocktakeLiveBinItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Stocktake", ColumnName = "StocktakeID", DbType = DbType.Int64)]
        public virtual DbKey StocktakeDbKey { get { return _Stocktake.GetDbKey(); } set { _Stocktake.Value = value; } }

        [MetaDataField(FieldPropertyName = "_StocktakeItem", ColumnName = "StocktakeItemID", DbType = DbType.Int64)]
        public virtual DbKey StocktakeItemDbKey { get { return _StocktakeItem.GetDbKey(); } set { _StocktakeItem.Value = value; } }

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", DbType = DbType.Int64)]
        public virtual DbKey BinItem { get { return _BinItem.GetDbKey(); } set { _BinItem.Value = value; } }

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", DbType = DbType.Int64)]
        public virtual DbKey BinItemDbKey => _BinItem.GetDbKey();
    }

    public class PersistentStocktakeLiveBinItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PersistentStocktakeLiveBinItem());
        public new PersistentStocktakeLiveBinItem First => (PersistentStocktakeLiveBinItem)base.First;
    }

    [PersistentObject(TableName = "TraceableItem")]
    public class PersistentTraceableItem : BusinessObject
    {
        protected Field _TraceableItem;
        protected Field _StockItem;
        protected Field _IdentificationNo;

        [MetaDataField(FieldPropertyName = "_TraceableItem", ColumnName = "TraceableItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey TraceableItem => _TraceableItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_StockItem", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey StockItemDbKey { get { return _StockItem.GetDbKey(); } set { _StockItem.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string IdentificationNo { get { return _IdentificationNo.GetString(); } set { _IdentificationNo.Value = value; } }
    }

    [PersistentObject(TableName = "ProductGroup")]
    public class PersistentProductGroup : BusinessObject
    {
        protected Field _ProductGroup, _Code, _Description, _CanItemLevelsGoNegative, _TraceableType;

        [MetaDataField(FieldPropertyName = "_ProductGroup", ColumnName = "ProductGroupID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey ProductGroup => _ProductGroup.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Code { get { return _Code.GetString(); } set { _Code.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Description { get { return _Description.GetString(); } set { _Description.Value = value; } }

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool CanItemLevelsGoNegative { get { return _CanItemLevelsGoNegative.GetBoolean(); } set { _CanItemLevelsGoNegative.Value = value; } }

        [MetaDataField(DbType = DbType.Int32)]
        public virtual Stock.TraceableTypeEnum TraceableType { get { return (Stock.TraceableTypeEnum)_TraceableType.GetInt32(); } set { _TraceableType.Value = (int)value; } }
    }

    [PersistentObject(TableName = "WriteOffCategory")]
    public class PersistentWriteOffCategory : BusinessObject
    {
        protected Field _WriteOffCategory, _Name;

        [MetaDataField(FieldPropertyName = "_WriteOffCategory", ColumnName = "WriteOffCategoryID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey WriteOffCategory => _WriteOffCategory.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    /// <summary>What a bin holds of one serial/batch number.</summary>
    [PersistentObject(TableName = "TraceableBinItem")]
    public class PersistentTraceableBinItem : BusinessObject
    {
        protected Field _TraceableBinItem, _TraceableItem, _BinItem, _WarehouseItem, _GoodsInQuantity, _GoodsOutQuantity, _AllocatedQuantity, _QuantityReserved;

        [MetaDataField(FieldPropertyName = "_TraceableBinItem", ColumnName = "TraceableBinItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey TraceableBinItemDbKey => _TraceableBinItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_TraceableBinItem", ColumnName = "TraceableBinItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey TraceableBinItem => _TraceableBinItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_TraceableItem", ColumnName = "TraceableItemID", DbType = DbType.Int64)]
        public virtual DbKey TraceableItemDbKey { get { return _TraceableItem.GetDbKey(); } set { _TraceableItem.Value = value; } }

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", DbType = DbType.Int64)]
        public virtual DbKey BinItemDbKey { get { return _BinItem.GetDbKey(); } set { _BinItem.Value = value; } }

        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseItemDbKey { get { return _WarehouseItem.GetDbKey(); } set { _WarehouseItem.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal GoodsInQuantity { get { return _GoodsInQuantity.GetDecimal(); } set { _GoodsInQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal GoodsOutQuantity { get { return _GoodsOutQuantity.GetDecimal(); } set { _GoodsOutQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal AllocatedQuantity { get { return _AllocatedQuantity.GetDecimal(); } set { _AllocatedQuantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal QuantityReserved { get { return _QuantityReserved.GetDecimal(); } set { _QuantityReserved.Value = value; } }

        public decimal FreeStockAvailable => GoodsInQuantity - (GoodsOutQuantity + AllocatedQuantity + QuantityReserved);

        public Stock.TraceableItem TraceableItem => (Stock.TraceableItem)GetForeignObject(new Stock.TraceableItem(), TraceableItemDbKey);

        public Stock.BinItem BinItem => (Stock.BinItem)GetForeignObject(new Stock.BinItem(), BinItemDbKey);

        public string BinName => BinItem.BinName;
    }
}

namespace Sage.Accounting.Stock
{
    public enum TraceableTypeEnum { TraceableTypeNone, TraceableTypeBatch, TraceableTypeSerial, None = TraceableTypeNone, EnumTraceableTypeNone = TraceableTypeNone }

    public class ProductGroup : PersistentProductGroup { }

    public class ProductGroups : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new ProductGroup());
        public new ProductGroup First => (ProductGroup)base.First;
    }

    public class StockItem : PersistentStockItem, Common.IAnalysisCodedEntity
    {
        /// <summary>The item's holdings, one per warehouse.</summary>
        public WarehouseItems Warehouses => (WarehouseItems)GetForeignObjects(new WarehouseItems(), "ItemDbKey", "Item");

        public bool IsItemTraceable => ProductGroup != null && ProductGroup.TraceableType != TraceableTypeEnum.TraceableTypeNone;
        public TraceableTypeEnum TraceableType => ProductGroup?.TraceableType ?? TraceableTypeEnum.TraceableTypeNone;
        public Common.AnalysisCodeMappingCollection AnalysisCodeMappings => Common.AnalysisCodeMappingCollection.For(typeof(StockItem).FullName);

        /// <summary>The name Sage's stock item lists filter the code by.</summary>
        [MetaDataField(FieldPropertyName = "_Code", ColumnName = "Code", DbType = DbType.String)]
        public virtual string ItemCode => Code;

        /// <summary>The unit the item is stocked (and by default sold and bought) in.</summary>
        public StockItemUnitOfMeasure StockUnitOfMeasure => new StockItemUnitOfMeasure { StockItemUnit = new StockItemUnit { Item = this } };
        public StockItemUnits Units => new StockItemUnits { StockUnitOfMeasure.StockItemUnit };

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
                BinItem bin = new BinItem { WarehouseItemDbKey = holding.WarehouseItem, ItemDbKey = Item, BinName = binName };
                bin.Update();
                transaction.Commit();
                return bin;
            }
        }
    }

    public class StockItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new StockItem());
        public new StockItem First => (StockItem)base.First;

        /// <summary>Finds; "[Item!1].X", Sage's name for a field of the item itself, is the field X.</summary>
        public override void Find()
        {
            foreach (InFilter filter in Query.Filters.OfType<InFilter>().Where(f => f.FieldName.StartsWith("[Item!1].")).ToList())
            {
                Query.Filters.Remove(filter);
                Query.Filters.Add(InFilter.CreateNew(filter.FieldName.Substring("[Item!1].".Length), filter.Operator, filter.Values));
            }
            foreach (Filter filter in Query.Filters.OfType<Filter>().Where(f => f.FieldName.StartsWith("[Item!1].")))
                filter.FieldName = filter.FieldName.Substring("[Item!1].".Length);
            base.Find();
        }
    }

    public class Warehouse : PersistentWarehouse { }

    public class Warehouses : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new Warehouse());
        public new Warehouse First { get { if (IsEmpty) Find(); return (Warehouse)base.First; } }
    }

    public class BinItem : PersistentBinItem
    {
        /// <summary>The stock the bin holds.</summary>
        public BinItem Holding => this;

        public decimal FreeStockAvailable => ConfirmedQtyInStock + UnconfirmedQtyInStock - (QuantityAllocatedSOP + QuantityAllocatedStock + QuantityAllocatedBOM + QuantityReserved);

        public StockItem Item => (StockItem)GetForeignObject(new StockItem(), ItemDbKey.IsNull ? WarehouseItem?.ItemDbKey : ItemDbKey);

        public WarehouseItem WarehouseItem => (WarehouseItem)GetForeignObject(new WarehouseItem(), WarehouseItemDbKey);

        public TraceableBinItems TraceableBinItems => (TraceableBinItems)GetForeignObjects(new TraceableBinItems(), "BinItemDbKey", "BinItem");

        internal static BinItem Find(DbKey key)
        {
            BinItem bin = new BinItem();
            return bin.Read(key) ? bin : null;
        }

        /// <summary>Moves the bin's levels and its holding's by these amounts, in one transaction.</summary>
        internal void AdjustLevels(decimal inStock, decimal allocatedSOP = 0, decimal allocatedStock = 0)
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                Read();
                ConfirmedQtyInStock += inStock;
                QuantityAllocatedSOP += allocatedSOP;
                QuantityAllocatedStock += allocatedStock;
                Update();
                WarehouseItem holding = WarehouseItem;
                holding.ConfirmedQtyInStock += inStock;
                holding.QuantityAllocatedSOP += allocatedSOP;
                holding.QuantityAllocatedStock += allocatedStock;
                holding.Update();
                transaction.Commit();
            }
        }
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

        /// <summary>The stock the holding holds.</summary>
        public WarehouseItem Holding => this;

        // The names Sage's stock lists filter and show the holding by.
        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64)]
        public virtual DbKey Holding_WarehouseID => WarehouseDbKey;

        [MetaDataField(FieldPropertyName = "_ConfirmedQtyInStock", ColumnName = "ConfirmedQtyInStock", DbType = DbType.Decimal)]
        public virtual decimal StockLevel => ConfirmedQtyInStock;

        [MetaDataField(FieldPropertyName = "_FreeStockAvailable", ColumnName = "FreeStockAvailable", DbType = DbType.Decimal)]
        public virtual decimal Holder_FreeStockAvailable => FreeStockAvailable;
    }

    public class WarehouseItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new WarehouseItem());
        public new WarehouseItem First => (WarehouseItem)base.First;

        /// <summary>Finds; a "Parent" filter given a stock item (rather than a warehouse) means the holding's item.</summary>
        public override void Find()
        {
            foreach (Filter filter in Query.Filters.OfType<Filter>())
                if (filter.FieldName == "Parent" && filter.Value is PersistentStockItem) filter.FieldName = "Item";
            base.Find();
        }
    }

    public class StocktakeCountSheetItem : PersistentStocktakeCountSheetItem { }

    public class StocktakeCountSheetItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new StocktakeCountSheetItem());
        public new StocktakeCountSheetItem First => (StocktakeCountSheetItem)base.First;
    }

    public class Stocktake : PersistentStocktake
    {
        /// <summary>Gives each bin brought into the stocktake a count sheet line expecting the bin's stock.</summary>
        public void BuildCountSheetItems()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                PersistentStocktakeLiveBinItems bins = new PersistentStocktakeLiveBinItems();
                bins.Query.Filters.Add(new Filter("StocktakeDbKey", Stocktake));
                bins.Find();
                foreach (PersistentStocktakeLiveBinItem bin in bins)
                {
                    StocktakeCountSheetItems lines = new StocktakeCountSheetItems();
                    lines.Query.Filters.Add(new Filter("StocktakeDbKey", Stocktake));
                    lines.Query.Filters.Add(new Filter("BinItemDbKey", bin.BinItem));
                    lines.Find();
                    if (lines.First != null) continue;
                    new StocktakeCountSheetItem { StocktakeDbKey = Stocktake, BinItemDbKey = bin.BinItem, ExpectedQuantity = BinItem.Find(bin.BinItem)?.ConfirmedQtyInStock ?? 0 }.Update();
                }
                transaction.Commit();
            }
        }
    }

    public class StocktakeItem : PersistentStocktakeItem { }

    [PersistentObject(TableName = "StocktakeItem")]
    public class PersistentStocktakeItem : BusinessObject
    {
        protected Field _StocktakeItem, _Stocktake, _Details, _Selected;

        [MetaDataField(FieldPropertyName = "_StocktakeItem", ColumnName = "StocktakeItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey StocktakeItem => _StocktakeItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Stocktake", ColumnName = "StocktakeID", DbType = DbType.Int64)]
        public virtual DbKey StocktakeDbKey { get { return _Stocktake.GetDbKey(); } set { _Stocktake.Value = value; } }

        public Stocktake Stocktake { get { return (Stocktake)GetForeignObject(new Stocktake(), StocktakeDbKey); } set { _Stocktake.Value = value; } }

        /// <summary>What the line counts: here a bin name.</summary>
        [MetaDataField(DbType = DbType.String)]
        public virtual string Details { get { return _Details.GetString(); } set { _Details.Value = value; } }

        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool Selected { get { return _Selected.GetBoolean(); } set { _Selected.Value = value; } }
    }

    public class StocktakeItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new StocktakeItem());
        public new StocktakeItem First => (StocktakeItem)base.First;

        /// <summary>Finds; "BinItem.Details" (the bin the line counts) is the line's Details.</summary>
        public override void Find()
        {
            foreach (Filter filter in Query.Filters.OfType<Filter>())
                if (filter.FieldName == "BinItem.Details") filter.FieldName = "Details";
            base.Find();
        }
    }

    public class TraceableItem : PersistentTraceableItem
    {
        public StockItem StockItem => (StockItem)GetForeignObject(new StockItem(), StockItemDbKey);

        public TraceableBinItems TraceableBinItems => (TraceableBinItems)GetForeignObjects(new TraceableBinItems(), "TraceableItemDbKey", "TraceableItem");

        public decimal FreeStockAvailable => TraceableBinItems.Cast<TraceableBinItem>().Sum(b => b.FreeStockAvailable);
    }

    public class TraceableItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new TraceableItem());
        public new TraceableItem First => (TraceableItem)base.First;
    }

    public class TraceableBinItem : PersistentTraceableBinItem
    {
        /// <summary>Deletes the item and raises the stock ledger's TraceableBinItemDeletedSource with it.</summary>
        public override void Delete()
        {
            base.Delete();
            StockLedgerMessageSource.TraceableBinItemDeletedSource.Raise(this, Sage.Common.Messaging.MessageArgs.Empty);
        }
    }

    public class TraceableBinItems : ViewCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new TraceableBinItem());
        public new TraceableBinItem First => (TraceableBinItem)base.First;
    }

    public class WriteOffCategory : PersistentWriteOffCategory { }

    public class WriteOffCategories : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new WriteOffCategory());

        /// <summary>The first category; a collection not yet searched is filled first (as Sage's lists fill on first use).</summary>
        public new WriteOffCategory First { get { if (IsEmpty) Find(); return (WriteOffCategory)base.First; } }
    }

    [PersistentObject(TableName = "InternalArea")]
    public class InternalArea : BusinessObject
    {
        protected Field _InternalArea, _Name;

        [MetaDataField(FieldPropertyName = "_InternalArea", ColumnName = "InternalAreaID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey InternalAreaDbKey => _InternalArea.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    public class InternalAreas : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new InternalArea());
        public new InternalArea First => (InternalArea)base.First;
    }

    /// <summary>Stock of a bin allocated to an internal area.</summary>
    [PersistentObject(TableName = "StockAllocation")]
    public class StockAllocation : BusinessObject
    {
        protected Field _StockAllocation, _BinItem, _InternalArea, _Quantity;

        [MetaDataField(FieldPropertyName = "_StockAllocation", ColumnName = "StockAllocationID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey StockAllocationDbKey => _StockAllocation.GetDbKey();

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", DbType = DbType.Int64)]
        public virtual DbKey BinItemDbKey { get { return _BinItem.GetDbKey(); } set { _BinItem.Value = value; } }

        [MetaDataField(FieldPropertyName = "_InternalArea", ColumnName = "InternalAreaID", DbType = DbType.Int64)]
        public virtual DbKey InternalAreaDbKey { get { return _InternalArea.GetDbKey(); } set { _InternalArea.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal Quantity { get { return _Quantity.GetDecimal(); } set { _Quantity.Value = value; } }
    }

    public class StockAllocations : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new StockAllocation());
    }

    /// <summary>One serial/batch number of a traceable adjustment.</summary>
    public class TraceableAdjustmentItem
    {
        public string IdentificationNo { get; set; }
        public bool IsSelected { get; set; }
        public decimal Quantity { get; set; }
        public TraceableItem TraceableItemObject { get; set; }
        internal TraceableBinItem BinItem;

        public decimal AvailableQuantity => BinItem?.FreeStockAvailable ?? Quantity;
        public decimal OriginalQuantity => BinItem?.GoodsInQuantity ?? Quantity;
        public bool IsAvailable => AvailableQuantity > 0;
        public bool IsAvailableForAutoSelect => IsAvailable;
        public bool Selectable => IsAvailable;
        public bool IsAllocated => BinItem != null && BinItem.AllocatedQuantity > 0;
        public DbKey BinItemDbKey => BinItem?.BinItemDbKey;

        /// <summary>Marks the number as new stock coming in (the flags are Sage's label/print options, unused here).</summary>
        public void AddGoodsInItem(bool a, bool b, bool c) { IsSelected = true; }
    }

    public class TraceableAdjustmentItems : System.Collections.Generic.List<TraceableAdjustmentItem>
    {
        public TraceableAdjustmentItem AddNew()
        {
            TraceableAdjustmentItem item = new TraceableAdjustmentItem();
            Add(item);
            return item;
        }
    }

    /// <summary>The serial/batch numbers a movement takes (Populate lists those in its bin) or brings in (AddNew).</summary>
    public class TraceableAdjustment
    {
        private readonly StockMovement _movement;
        internal TraceableAdjustment(StockMovement movement) { _movement = movement; }

        public TraceableAdjustmentItems AdjustmentItems { get; } = new TraceableAdjustmentItems();
        public decimal ActivityQuantity { get; set; }
        public decimal TraceableItemsTotalQuantity => AdjustmentItems.Where(i => i.IsSelected).Sum(i => i.Quantity);
        public bool TraceableAllocationsMade => AdjustmentItems.Any(i => i.IsAllocated);
        public bool SaleFromSingleBatch { get; set; }
        public DbKey STKFulfilmentSequenceType { get; set; }
        public DbKey BinItemDbKey => _movement.From?.BinItem;
        public DbKey AllocationBalanceDbKey { get; set; }

        public void Populate()
        {
            AdjustmentItems.Clear();
            foreach (TraceableBinItem held in _movement.From.TraceableBinItems)
                if (held.FreeStockAvailable > 0)
                    AdjustmentItems.Add(new TraceableAdjustmentItem { IdentificationNo = held.TraceableItem.IdentificationNo, Quantity = held.FreeStockAvailable, BinItem = held });
        }

        public void Confirm() { }

        /// <summary>Books the selected numbers out of the bin taken from and into the bin brought to.</summary>
        internal void Post(BinItem from, BinItem to, PersistentStockItem stockItem, decimal quantity)
        {
            foreach (TraceableAdjustmentItem item in AdjustmentItems.Where(i => i.IsSelected))
            {
                decimal moved = item.BinItem == null ? item.Quantity : ActivityQuantity != 0 ? ActivityQuantity : quantity;
                if (item.BinItem != null)
                {
                    item.BinItem.GoodsOutQuantity += moved;
                    item.BinItem.Update();
                }
                if (to == null) continue;
                TraceableItem traceable = item.TraceableItemObject ?? item.BinItem?.TraceableItem;
                if (traceable == null)
                {
                    TraceableItems numbers = new TraceableItems();
                    numbers.Query.Filters.Add(new Filter("StockItemDbKey", stockItem.Item));
                    numbers.Query.Filters.Add(new Filter("IdentificationNo", item.IdentificationNo));
                    numbers.Find();
                    traceable = numbers.First ?? new TraceableItem { StockItemDbKey = stockItem.Item, IdentificationNo = item.IdentificationNo };
                    traceable.Update();
                }
                TraceableBinItems held = new TraceableBinItems();
                held.Query.Filters.Add(new Filter("TraceableItemDbKey", traceable.TraceableItem));
                held.Query.Filters.Add(new Filter("BinItemDbKey", to.BinItem));
                held.Find();
                TraceableBinItem into = held.First ?? new TraceableBinItem { TraceableItemDbKey = traceable.TraceableItem, BinItemDbKey = to.BinItem, WarehouseItemDbKey = to.WarehouseItemDbKey };
                into.GoodsInQuantity += moved;
                into.Update();
            }
        }
    }

    public class TraceableGoodsInAdjustment : TraceableAdjustment
    {
        internal TraceableGoodsInAdjustment(StockMovement movement) : base(movement) { }
    }

    /// <summary>What the stock movements share: the quantity of an item taken from a bin and/or brought to one.</summary>
    public abstract class StockMovement
    {
        private TraceableAdjustment _traceableAdjustment;

        public DateTime ActivityDate { get; set; } = DateTime.Today;
        public string Reference { get; set; }
        public string SecondReference { get; set; }
        public PersistentStockItem StockItem { get; set; }
        public decimal Quantity { get; set; }
        public decimal CostPrice { get; set; }

        internal abstract BinItem From { get; }
        internal abstract BinItem To { get; }

        public TraceableAdjustment TraceableAdjustment => _traceableAdjustment ?? (_traceableAdjustment = From == null ? new TraceableGoodsInAdjustment(this) : new TraceableAdjustment(this));

        /// <summary>Posts the movement: the bins' and holdings' levels move, a goods-in sets the item's average buying price.</summary>
        protected void Post(decimal quantity)
        {
            if (quantity <= 0) throw new InvalidOperationException("The quantity must be greater than zero.");
            if ((From ?? To) == null) throw new InvalidOperationException("A location is needed.");
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                if (From != null)
                {
                    From.Read();
                    if (From.FreeStockAvailable < quantity && !Application.AllowableWarnings.Allows(this, typeof(InsufficientFreeStockException)))
                        throw new InsufficientFreeStockException();
                    if (From.ConfirmedQtyInStock < quantity && !Application.AllowableWarnings.Allows(this, typeof(StockLevelBelowZeroException)))
                        throw new StockLevelBelowZeroException();
                    if (CostPrice == 0) CostPrice = From.Item.AverageBuyingPrice;
                    From.AdjustLevels(-quantity);
                }
                if (To != null)
                {
                    if (From == null)
                    {
                        StockItem item = To.Item;
                        decimal held = item.Warehouses.Cast<WarehouseItem>().Sum(w => w.ConfirmedQtyInStock);
                        if (held + quantity > 0) item.AverageBuyingPrice = held > 0 ? (held * item.AverageBuyingPrice + quantity * CostPrice) / (held + quantity) : CostPrice;
                        item.Update();
                    }
                    To.AdjustLevels(quantity);
                }
                _traceableAdjustment?.Post(From, To, StockItem ?? (From ?? To).Item, quantity);
                transaction.Commit();
            }
        }
    }

    /// <summary>Stock found (goods in) into a bin.</summary>
    public class StockDiscoveryGoodsInMovementActivity : StockMovement
    {
        public BinItem Location { get; set; }
        internal override BinItem From => null;
        internal override BinItem To => Location;
        public void Update() => Post(Quantity);
    }

    /// <summary>Stock taken out of a bin: written off to a category, or issued to an internal area.</summary>
    public class StockWriteOffMovementActivity : StockMovement
    {
        public BinItem Location { get; set; }
        public object Recipient { get; set; }
        public NominalCode StockNominalCode { get; set; }
        public System.Collections.Generic.List<NominalAnalysisItem> NominalAnalysisItems { get; } = new System.Collections.Generic.List<NominalAnalysisItem> { new NominalAnalysisItem(), new NominalAnalysisItem() };
        public decimal CostValue => CostPrice * Quantity;
        internal override BinItem From => Location;
        internal override BinItem To => null;
        public void Update() => Post(Quantity);
    }

    public class StockInternalGoodsOutMovementActivity : StockWriteOffMovementActivity { }

    public class NominalAnalysisItem
    {
        public NominalCode NominalCode { get; set; }
    }

    /// <summary>Allocates stock of a bin to an internal area.</summary>
    public class StockBinAllocationActivity
    {
        public DateTime ActivityDate { get; set; }
        public string Reference { get; set; }
        public string SecondReference { get; set; }
        public PersistentStockItem StockItem { get; set; }
        public BinItem Location { get; set; }
        public InternalArea Recipient { get; set; }
        public decimal Quantity { get; set; }

        public void Update()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                new StockAllocation { BinItemDbKey = Location.BinItem, InternalAreaDbKey = Recipient.InternalAreaDbKey, Quantity = Quantity }.Update();
                Location.AdjustLevels(0, 0, Quantity);
                transaction.Commit();
            }
        }
    }

    public class StockAllocationAdjustmentItem
    {
        internal StockAllocation Allocation;
        public decimal NewQuantity { get; set; }
    }

    /// <summary>Changes the quantities of an item allocated to an internal area.</summary>
    public class StockAllocationAdjustment
    {
        public InternalArea InternalArea { get; set; }
        public DateTime AdjustmentDate { get; set; }
        public string AdjustmentDescription { get; set; }
        public PersistentStockItem StockItem { get; set; }
        public System.Collections.Generic.List<StockAllocationAdjustmentItem> Allocations { get; } = new System.Collections.Generic.List<StockAllocationAdjustmentItem>();

        public void PopulateAllocations()
        {
            Allocations.Clear();
            StockAllocations allocations = new StockAllocations();
            allocations.Query.Filters.Add(new Filter("InternalAreaDbKey", InternalArea.InternalAreaDbKey));
            allocations.Find();
            foreach (StockAllocation allocation in allocations)
                if (BinItem.Find(allocation.BinItemDbKey) is BinItem bin && bin.Item?.Item == StockItem.Item)
                    Allocations.Add(new StockAllocationAdjustmentItem { Allocation = allocation, NewQuantity = allocation.Quantity });
        }

        public void Post()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                foreach (StockAllocationAdjustmentItem item in Allocations.Where(a => a.NewQuantity != a.Allocation.Quantity))
                {
                    BinItem.Find(item.Allocation.BinItemDbKey).AdjustLevels(0, 0, item.NewQuantity - item.Allocation.Quantity);
                    item.Allocation.Quantity = item.NewQuantity;
                    item.Allocation.Update();
                }
                transaction.Commit();
            }
        }
    }

    /// <summary>Moves a quantity of a stock item from one bin to another.</summary>
    public class LocationMovementTransfer : StockMovement
    {
        public DateTime TransferDate { get { return ActivityDate; } set { ActivityDate = value; } }
        public BinItem LocationFrom { get; set; }
        public BinItem LocationTo { get; set; }
        public decimal TransferQuantity { get { return Quantity; } set { Quantity = value; } }
        internal override BinItem From => LocationFrom;
        internal override BinItem To => LocationTo;

        public void Post()
        {
            if (LocationFrom == null || LocationTo == null) throw new InvalidOperationException("Both the bin to transfer from and the bin to transfer to are needed.");
            Post(TransferQuantity);
        }
    }
}

namespace Sage.Accounting.Stock.Views
{
    /// <summary>A stocktake count sheet line with its bin's item.</summary>
    [PersistentObject(TableName = "StocktakeCountSheetItem")]
    public class StocktakeCountSheetView : BusinessObject
    {
        protected Field _StocktakeCountSheetItem, _Stocktake, _BinItem, _Item, _ActualQuantityInStock;

        [MetaDataField(FieldPropertyName = "_StocktakeCountSheetItem", ColumnName = "StocktakeCountSheetItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey StocktakeCountSheetItemDbKey => _StocktakeCountSheetItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Stocktake", ColumnName = "StocktakeID", DbType = DbType.Int64)]
        public virtual DbKey StocktakeDbKey => _Stocktake.GetDbKey();

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", DbType = DbType.Int64)]
        public virtual DbKey BinItemDbKey => _BinItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Item", TableName = "BinItem", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey StockItemDbKey => _Item.GetDbKey();

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal ActualQuantityInStock { get { return _ActualQuantityInStock.GetDecimal(); } set { _ActualQuantityInStock.Value = value; } }

        public BinItem BinItem => (BinItem)GetForeignObject(new BinItem(), BinItemDbKey);
    }

    public class StocktakeCountSheetViews : ViewCollection
    {
        public StocktakeCountSheetViews()
        {
            Joins.Add(new Join("StocktakeCountSheetItem", "BinItem", "BinItemID", "BinItemID"));
        }

        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new StocktakeCountSheetView());
        public new StocktakeCountSheetView First => (StocktakeCountSheetView)base.First;

        public void Refresh() => Find();
    }

    /// <summary>Bins with their holding's warehouse (alias Warehouse1) and item (alias Warehouse2), as Sage's view names them.</summary>
    [PersistentObject(TableName = "BinItem")]
    public class BinItemWarehouseView : BusinessObject
    {
        protected Field _BinItem, _Item, _WarehouseItem;

        [MetaDataField(FieldPropertyName = "_BinItem", ColumnName = "BinItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey BinItemDbKey => _BinItem.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey Item => _Item.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey StockItemDbKey => _Item.GetDbKey();

        [MetaDataField(FieldPropertyName = "_WarehouseItem", ColumnName = "WarehouseItemID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseItemDbKey => _WarehouseItem.GetDbKey();

        public BinItem BinItem => (BinItem)GetForeignObject(new BinItem(), BinItemDbKey);
    }

    public class BinItemWarehouseViews : ViewCollection
    {
        private static readonly System.Collections.Generic.Dictionary<string, Func<PersistentObject>> Aliases = new System.Collections.Generic.Dictionary<string, Func<PersistentObject>>
        {
            ["BinItem"] = () => new BinItem(), ["Warehouse1"] = () => new Warehouse(), ["Warehouse2"] = () => new StockItem(),
        };

        public BinItemWarehouseViews()
        {
            Joins.Add(new Join("BinItem", "WarehouseItem", "WarehouseItemID", "WarehouseItemID"));
            Joins.Add(new Join("WarehouseItem", "Warehouse", "WarehouseID", "WarehouseID") { RightTableAlias = "Warehouse1" });
            Joins.Add(new Join("WarehouseItem", "StockItem", "ItemID", "ItemID") { RightTableAlias = "Warehouse2" });
        }

        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new BinItemWarehouseView());
        public new BinItemWarehouseView First => (BinItemWarehouseView)base.First;

        /// <summary>Finds, with Sage's "Alias.Property" names (DbKey for the key, Details for a bin's name; WarehouseDbKey for the warehouse) as columns.</summary>
        public override void Find()
        {
            foreach (Filter filter in Query.Filters.OfType<Filter>())
            {
                if (filter.FieldName == "WarehouseDbKey") filter.FieldName = "Warehouse1.DbKey";
                if (filter.FieldName == "Details") filter.FieldName = "BinItem.Details";
                int dot = filter.FieldName.IndexOf('.');
                if (dot < 0 || !Aliases.TryGetValue(filter.FieldName.Substring(0, dot), out var prototype)) continue;
                string property = filter.FieldName.Substring(dot + 1);
                PersistentObject row = prototype();
                string name = property == "DbKey" ? row.PrimaryKey.Name : row is BinItem && (property == "Details" || property == "Name") ? "BinName" : property;
                filter.FieldName = filter.FieldName.Substring(0, dot) + "." + (row.Map.Resolve(name, true)?.Column ?? name);
            }
            base.Find();
        }
    }
}

namespace Sage.Accounting.Stock
{
    public enum StockItemStatusEnum { EnumStockItemStatusTypeActive, EnumStockItemStatusTypeInactive }
}
