// Stands in for Sage 200's project costing (Sage.Accounting.ProjectCosting): projects and their cost items (rows of
// the company's PCProjectItem table), and the project analysis of a purchase invoice or credit note, whose lines are
// recorded as PCProjectTransaction rows when the instrument posts. Only what the add-on calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Sage.Accounting.Common;
using Sage.Accounting.TaxModule;
using Sage.Accounting.TradeLedger;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;

namespace Sage.Accounting
{
    [PersistentObject(TableName = "PCProjectItem")]
    public class PersistentPCProjectItem : BusinessObject
    {
        protected Field _PCProjectItem;
        protected Field _Code;
        protected Field _Name;

        [MetaDataField(FieldPropertyName = "_PCProjectItem", ColumnName = "PCProjectItemID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey PCProjectItemID => _PCProjectItem.GetDbKey();

        [MetaDataField(DbType = DbType.String)]
        public virtual string Code { get { return _Code.GetString(); } set { _Code.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Name { get { return _Name.GetString(); } set { _Name.Value = value; } }
    }

    [PersistentObject(TableName = "PCProjectTransaction")]
    public class PersistentPCProjectTransaction : BusinessObject
    {
        protected Field _PCProjectTransaction;
        protected Field _Project;
        protected Field _CostItem;
        protected Field _URN;
        protected Field _Narrative;
        protected Field _Quantity;
        protected Field _GoodsValue;
        protected Field _TaxAmount;

        [MetaDataField(FieldPropertyName = "_PCProjectTransaction", ColumnName = "PCProjectTransactionID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey PCProjectTransaction => _PCProjectTransaction.GetDbKey();

        [MetaDataField(FieldPropertyName = "_Project", ColumnName = "ProjectItemID", DbType = DbType.Int64)]
        public virtual DbKey ProjectDbKey { get { return _Project.GetDbKey(); } set { _Project.Value = value; } }

        [MetaDataField(FieldPropertyName = "_CostItem", ColumnName = "CostItemID", DbType = DbType.Int64)]
        public virtual DbKey CostItemDbKey { get { return _CostItem.GetDbKey(); } set { _CostItem.Value = value; } }

        [MetaDataField(DbType = DbType.Int64)]
        public virtual long URN { get { return _URN.GetInt64(); } set { _URN.Value = value; } }

        [MetaDataField(DbType = DbType.String)]
        public virtual string Narrative { get { return _Narrative.GetString(); } set { _Narrative.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal Quantity { get { return _Quantity.GetDecimal(); } set { _Quantity.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal GoodsValue { get { return _GoodsValue.GetDecimal(); } set { _GoodsValue.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal TaxAmount { get { return _TaxAmount.GetDecimal(); } set { _TaxAmount.Value = value; } }
    }
}

namespace Sage.Accounting.ProjectCosting
{
    public class PCProjectItem : PersistentPCProjectItem { }

    public class PCProject : PCProjectItem { }

    public class PCProjectCostItem : PCProjectItem { }

    public class PCProjectTransaction : PersistentPCProjectTransaction { }

    public class PCProjects : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PCProject());
        public new PCProject First => (PCProject)base.First;
    }

    public class PCProjectCostItems : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PCProjectCostItem());
        public new PCProjectCostItem First => (PCProjectCostItem)base.First;
    }

    public class PCProjectTransactions : PersistentObjectCollection
    {
        public override PersistentObject Owner => Query.Owner ?? (Query.Owner = new PCProjectTransaction());
    }

    public class PCProjectsFactory
    {
        public static PCProjectsFactory Factory { get; } = new PCProjectsFactory();
        public PCProjects CreateNew() => new PCProjects();
    }

    public class PCProjectCostItemsFactory
    {
        public static PCProjectCostItemsFactory Factory { get; } = new PCProjectCostItemsFactory();
        public PCProjectCostItems CreateNew() => new PCProjectCostItems();
    }

    /// <summary>A line of a purchase's project analysis: goods charged to a cost item of a project.</summary>
    public class PCProjectCostAnalysisItem
    {
        public PCProject Project { get; set; }
        public PCProjectCostItem ProjectCostItem { get; set; }
        public NominalSpecification NominalSpecification { get; set; }
        public TaxCode TaxCode { get; set; }
        public string Narrative { get; set; }
        public decimal Quantity { get; set; }
        public decimal GoodsValue { get; set; }
        public decimal TaxAmount { get; set; }

        public void Validate()
        {
            if (Project == null || Project.PCProjectItemID.IsNull) throw new InvalidOperationException("The project of the analysis line is needed.");
            if (ProjectCostItem == null || ProjectCostItem.PCProjectItemID.IsNull) throw new InvalidOperationException("The project cost item of the analysis line is needed.");
        }
    }
}

namespace Sage.Accounting.ProjectCosting.Integration
{
    public class ProjectAnalysisItems : List<PCProjectCostAnalysisItem>
    {
        public object AddNew()
        {
            var item = new PCProjectCostAnalysisItem();
            Add(item);
            return item;
        }
    }

    /// <summary>The project analysis of a purchase instrument, recorded when the instrument posts.</summary>
    public class PCProjectPurchaseAnalysisCoordinator
    {
        public PCProjectPurchaseAnalysisCoordinator(TradingNotificationInstrument instrument) { instrument.ProjectCoordinator = this; }

        public bool UseDetails { get; set; }
        public ProjectAnalysisItems ProjectAnalysisItems { get; } = new ProjectAnalysisItems();

        internal decimal GoodsValue => ProjectAnalysisItems.Sum(i => i.GoodsValue);

        internal void Post(PostedTradingAccountEntry entry)
        {
            if (!UseDetails) return;
            foreach (PCProjectCostAnalysisItem item in ProjectAnalysisItems)
            {
                item.Validate();
                new Sage.Accounting.ProjectCosting.PCProjectTransaction
                {
                    ProjectDbKey = item.Project.PCProjectItemID, CostItemDbKey = item.ProjectCostItem.PCProjectItemID, URN = entry.URN,
                    Narrative = item.Narrative, Quantity = item.Quantity, GoodsValue = item.GoodsValue, TaxAmount = item.TaxAmount,
                }.Update();
            }
        }
    }

    public class PCProjectPurchaseInvoiceAnalysisCoordinatorFactory
    {
        public static PCProjectPurchaseInvoiceAnalysisCoordinatorFactory Factory { get; } = new PCProjectPurchaseInvoiceAnalysisCoordinatorFactory();
        public PCProjectPurchaseAnalysisCoordinator CreateNew(TradingNotificationInstrument instrument) => new PCProjectPurchaseAnalysisCoordinator(instrument);
    }

    public class PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory
    {
        public static PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory Factory { get; } = new PCProjectPurchaseCreditNoteAnalysisCoordinatorFactory();
        public PCProjectPurchaseAnalysisCoordinator CreateNew(TradingNotificationInstrument instrument) => new PCProjectPurchaseAnalysisCoordinator(instrument);
    }
}
