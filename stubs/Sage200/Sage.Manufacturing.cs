// Stands in for Sage 200 Manufacturing's bills of materials (Sage.Manufacturing.BusinessObjects): a BOM record
// (BomRecord, Reference = the built item's code, BomStateID 1 = active) with its component lines (BomComponentLine,
// StockCode and Quantity per built item); allocating a build takes the components' free stock in the chosen
// warehouse's bins, and building uses it up and puts the built quantity into the built item's first bin there.
// The build is recorded in the company's BomAllocation table. Only what the add-on calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.Accounting.Stock;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.Manufacturing.BusinessObjects.BillOfMaterials;
using Sage.Manufacturing.BusinessObjects.Stock;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Manufacturing.BusinessObjects.BillOfMaterials
{
    public enum BomAllocationStatus { Allocated, Completed }

    [PersistentObject(TableName = "BomRecord")]
    public class BomRecord : BusinessObject
    {
        protected Field _BomRecord, _Reference, _BomStateID, _DeletedFlag;

        [MetaDataField(FieldPropertyName = "_BomRecord", ColumnName = "BomRecordID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey BomRecordDbKey => _BomRecord.GetDbKey();
        [MetaDataField(DbType = DbType.String)]
        public virtual string Reference { get { return _Reference.GetString(); } set { _Reference.Value = value; } }
        [MetaDataField(DbType = DbType.Int32)]
        public virtual int BomStateID { get { return _BomStateID.GetInt32(); } set { _BomStateID.Value = value; } }
        [MetaDataField(DbType = DbType.Boolean)]
        public virtual bool DeletedFlag { get { return _DeletedFlag.GetBoolean(); } set { _DeletedFlag.Value = value; } }

        public List<BomComponentLine> ComponentLines
        {
            get
            {
                var lines = new BomComponentLines();
                lines.Query.Filters.Add(new Filter("BomRecordDbKey", BomRecordDbKey));
                lines.Query.Sorts.Add(new Sort("SequenceNumber", true));
                lines.Find();
                return lines.Cast<BomComponentLine>().ToList();
            }
        }
    }

    public class BomRecords : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new BomRecord());
    }

    [PersistentObject(TableName = "BomComponentLine")]
    public class BomComponentLine : BusinessObject
    {
        protected Field _BomComponentLine, _BomRecord, _StockCode, _Quantity, _SequenceNumber;

        [MetaDataField(FieldPropertyName = "_BomComponentLine", ColumnName = "BomComponentLineID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey BomComponentLineDbKey => _BomComponentLine.GetDbKey();
        [MetaDataField(FieldPropertyName = "_BomRecord", ColumnName = "BomRecordID", DbType = DbType.Int64)]
        public virtual DbKey BomRecordDbKey { get { return _BomRecord.GetDbKey(); } set { _BomRecord.Value = value; } }
        [MetaDataField(DbType = DbType.String)]
        public virtual string StockCode { get { return _StockCode.GetString(); } set { _StockCode.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal Quantity { get { return _Quantity.GetDecimal(); } set { _Quantity.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal SequenceNumber { get { return _SequenceNumber.GetDecimal(); } set { _SequenceNumber.Value = value; } }
    }

    public class BomComponentLines : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new BomComponentLine());
    }

    /// <summary>A build of a BOM: its number, quantity, warehouse and status.</summary>
    [PersistentObject(TableName = "BomAllocation")]
    public class BomAllocation : BusinessObject
    {
        protected Field _BomAllocation, _AllocationNumber, _BomRecord, _Warehouse, _Quantity, _BomAllocationStatus;

        [MetaDataField(FieldPropertyName = "_BomAllocation", ColumnName = "BomAllocationID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey BomAllocationDbKey => _BomAllocation.GetDbKey();
        [MetaDataField(DbType = DbType.String)]
        public virtual string AllocationNumber { get { return _AllocationNumber.GetString(); } set { _AllocationNumber.Value = value; } }
        [MetaDataField(FieldPropertyName = "_BomRecord", ColumnName = "BomRecordID", DbType = DbType.Int64)]
        public virtual DbKey BomRecordDbKey { get { return _BomRecord.GetDbKey(); } set { _BomRecord.Value = value; } }
        [MetaDataField(FieldPropertyName = "_Warehouse", ColumnName = "WarehouseID", DbType = DbType.Int64)]
        public virtual DbKey WarehouseDbKey { get { return _Warehouse.GetDbKey(); } set { _Warehouse.Value = value; } }
        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal Quantity { get { return _Quantity.GetDecimal(); } set { _Quantity.Value = value; } }
        [MetaDataField(DbType = DbType.Int32)]
        public virtual BomAllocationStatus BomAllocationStatus { get { return (BomAllocationStatus)_BomAllocationStatus.GetInt32(); } set { _BomAllocationStatus.Value = value; } }

        /// <summary>The bins the components were allocated from, and how much from each.</summary>
        internal List<KeyValuePair<BinItem, decimal>> Allocated { get; } = new List<KeyValuePair<BinItem, decimal>>();
    }

    public class BomProcessingTask
    {
        public BomRecord BomRecord { get; set; }
        public decimal Quantity { get; set; }
    }

    public class AllocationOptions
    {
        public List<MseWarehouse> Warehouses { get; } = new List<MseWarehouse>();
    }

    /// <summary>Allocates the components of its tasks from the free stock of the warehouse in its options.</summary>
    public class AllocationCoordinator
    {
        public List<BomProcessingTask> Tasks { get; } = new List<BomProcessingTask>();
        public AllocationOptions Options { get; } = new AllocationOptions();
        public BomAllocation BomAllocation { get; private set; }

        /// <summary>Checks that the warehouse holds enough free stock of every component.</summary>
        public void Reserve()
        {
            if (Tasks.Count != 1 || Tasks[0].BomRecord == null) throw new InvalidOperationException("One bill of materials to build is needed.");
            if (Options.Warehouses.Count == 0) throw new InvalidOperationException("The warehouse to build in is needed.");
            foreach (BomComponentLine line in Tasks[0].BomRecord.ComponentLines)
            {
                decimal free = Bins(line.StockCode).Sum(b => b.FreeStockAvailable);
                if (free < line.Quantity * Tasks[0].Quantity)
                    throw new InvalidOperationException("There is not enough free stock of " + line.StockCode + " to build " + Tasks[0].Quantity + " of " + Tasks[0].BomRecord.Reference + ".");
            }
        }

        public void Allocate()
        {
            Reserve();
            BomProcessingTask task = Tasks[0];
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                CompanyStore.EnsureSchema(new BomAllocation().Map, null);
                long number = Convert.ToInt64(CompanyStore.Rows("SELECT COUNT(*) + 1 FROM [BomAllocation]")[0][0]);
                BomAllocation = new BomAllocation { AllocationNumber = number.ToString("D7"), BomRecordDbKey = task.BomRecord.BomRecordDbKey, WarehouseDbKey = Options.Warehouses[0].WarehouseDbKey, Quantity = task.Quantity, BomAllocationStatus = BomAllocationStatus.Allocated };
                BomAllocation.Update();
                foreach (BomComponentLine line in task.BomRecord.ComponentLines)
                {
                    decimal needed = line.Quantity * task.Quantity;
                    foreach (BinItem bin in Bins(line.StockCode).Where(b => b.FreeStockAvailable > 0))
                    {
                        decimal take = Math.Min(needed, bin.FreeStockAvailable);
                        bin.AdjustLevels(0, 0, take);
                        BomAllocation.Allocated.Add(new KeyValuePair<BinItem, decimal>(bin, take));
                        needed -= take;
                        if (needed == 0) break;
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>The bins of the item of this code in the build's warehouse.</summary>
        private IEnumerable<BinItem> Bins(string code)
        {
            var items = new StockItems();
            items.Query.Filters.Add(new Filter("Code", code));
            items.Find();
            StockItem item = (StockItem)items.First ?? throw new InvalidOperationException("The component " + code + " is not a stock item.");
            return item.Warehouses.Cast<WarehouseItem>().Where(w => w.WarehouseDbKey == Options.Warehouses[0].WarehouseDbKey).SelectMany(w => w.Bins.Cast<BinItem>()).ToList();
        }
    }

    /// <summary>Builds an allocated BOM: the allocated components leave stock and the built quantity arrives.</summary>
    public class BomBuildCoordinator
    {
        public BomAllocation BomAllocation { get; set; }
        public string BuildNumber { get; set; }

        public void Prepare()
        {
            if (BomAllocation == null || BomAllocation.BomAllocationStatus != BomAllocationStatus.Allocated) throw new InvalidOperationException("An allocated build is needed.");
        }

        public void Build()
        {
            Prepare();
            var record = new BomRecord();
            record.Read(BomAllocation.BomRecordDbKey);
            var items = new StockItems();
            items.Query.Filters.Add(new Filter("Code", record.Reference));
            items.Find();
            StockItem built = (StockItem)items.First ?? throw new InvalidOperationException("The built item " + record.Reference + " is not a stock item.");
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                foreach (KeyValuePair<BinItem, decimal> allocated in BomAllocation.Allocated)
                    allocated.Key.AdjustLevels(-allocated.Value, 0, -allocated.Value);
                BinItem bin = built.Warehouses.Cast<WarehouseItem>().Where(w => w.WarehouseDbKey == BomAllocation.WarehouseDbKey).SelectMany(w => w.Bins.Cast<BinItem>()).FirstOrDefault();
                if (bin == null)
                {
                    var warehouse = new Warehouse();
                    warehouse.Read(BomAllocation.WarehouseDbKey);
                    bin = built.AddLocation("Unspecified", warehouse);
                }
                bin.AdjustLevels(BomAllocation.Quantity);
                transaction.Commit();
            }
        }
    }
}

namespace Sage.Manufacturing.BusinessObjects.BillOfMaterials.Factories
{
    public class BomRecordFactory
    {
        public static BomRecordFactory Factory { get; } = new BomRecordFactory();

        /// <summary>The latest active, undeleted BOM of the item of this code, or null.</summary>
        public BomRecord FetchLatestActive(string code)
        {
            var records = new BomRecords();
            records.Query.Filters.Add(new Filter("Reference", code));
            records.Query.Filters.Add(new Filter("BomStateID", 1));
            records.Query.Filters.Add(new Filter("DeletedFlag", false));
            records.Query.Sorts.Add(new Sort("BomRecordDbKey", false));
            records.Find();
            return (BomRecord)records.First;
        }
    }

    public class BomProcessingTaskFactory
    {
        public static BomProcessingTaskFactory Factory { get; } = new BomProcessingTaskFactory();
        public BomProcessingTask CreateNew() => new BomProcessingTask();
    }

    public class AllocationCoordinatorFactory
    {
        public static AllocationCoordinatorFactory Factory { get; } = new AllocationCoordinatorFactory();
        public AllocationCoordinator CreateNew() => new AllocationCoordinator();
    }

    public class BomBuildCoordinatorFactory
    {
        public static BomBuildCoordinatorFactory Factory { get; } = new BomBuildCoordinatorFactory();
        public BomBuildCoordinator CreateNew() => new BomBuildCoordinator();
    }
}

namespace Sage.Manufacturing.BusinessObjects.Stock
{
    /// <summary>A warehouse as Manufacturing lists it.</summary>
    public class MseWarehouse
    {
        public DbKey WarehouseDbKey { get; set; }
    }
}

namespace Sage.Manufacturing.BusinessObjects.Stock.Factories
{
    public class MseWarehouseCollectionFactory
    {
        public static MseWarehouseCollectionFactory Factory { get; } = new MseWarehouseCollectionFactory();

        /// <summary>Every warehouse of the company.</summary>
        public List<MseWarehouse> CreateNew()
        {
            var warehouses = new Warehouses();
            warehouses.Find();
            return warehouses.Cast<Warehouse>().Select(w => new MseWarehouse { WarehouseDbKey = w.Warehouse }).ToList();
        }
    }
}
