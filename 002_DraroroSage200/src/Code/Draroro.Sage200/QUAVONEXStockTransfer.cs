/*
 * Wraps a stock transfer record so that it can be checked and then moved between warehouses in one
 * or two stages. Validate checks the header and every item line, then deletes any lines that have
 * no stock item. Transfer posts each line inside a single transaction and then advances the
 * status. The status is what each line reads to choose its source and target bins, so a transfer
 * that uses an intermediate location needs two Transfer calls: the first goes from Created to
 * Transit and the second from Transit to Complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Accounting.Financials;
using Sage.Common.Data;
using Sage.Accounting.Common;
using System.ComponentModel;
using Sage.Accounting.Commercials;
using Sage.Accounting;

namespace Draroro.Sage200
{
    public class QUAVONEXStockTransfer : PersistentQUAVONEXStockTransfer
    {
        /// <summary>
        /// Turns the stored integer status into its StockTransferStatusEnum member name;
        /// Enum.GetName returns null when the value matches no member.
        /// </summary>
        public string StatusName
        {
            get
            {
                return Enum.GetName(typeof(StockTransferStatusEnum), this.TransferStatus);
            }
        }

        /// <summary>
        /// Throws ApplicationException on the first failed check, and deletes empty lines only
        /// after every line has passed. If any check throws, nothing is removed.
        /// </summary>
        public void Validate()
        {
            // The on-the-fly setting decides whether missing destination and transfer bins are
            // errors here or are created later by each item's Transfer.
            QUAVONEXSetting settings = QUAVONEXSettings.Fetch();

            QUAVONEXStockTransferItems items = new QUAVONEXStockTransferItems();
            items.Query.Filters.Add(new Filter("QUAVONEXStockTransfer", this));
            items.Find();

            // Lines are collected here rather than deleted inside the foreach, so the collection
            // being enumerated is not changed.
            List<QUAVONEXStockTransferItem> TransferItemsToRemove = new List<QUAVONEXStockTransferItem>();

            foreach (QUAVONEXStockTransferItem I in items)
            {
                // A line with no stock item is skipped by every later check and is queued for
                // deletion.
                if (I.StockItemDbKey.IsNull)
                {
                    TransferItemsToRemove.Add(I);
                    continue;
                }
                // These header checks sit inside the loop, so they run only when at least one line
                // has a stock item; a transfer whose lines are all empty passes without them.
                if (Reference2.Trim() == "") throw new ApplicationException("Please enter a transfer reference!");
                if (this.TransferDate == DateTime.MinValue) throw new ApplicationException("Please select a transfer date!");
                if (I.SourceBinItem.BinItem.IsNull) throw new ApplicationException(string.Format("The source bin for item {0} could not be found!", I.StockItem.Code));
                // Compares the quantity against the free stock in the source bin. For example, 5
                // free and 8 requested throws.
                if (I.SourceBinItem.Holding.FreeStockAvailable < I.Quantity) throw new ApplicationException(string.Format ("There is not enough free stock available to pick {0}!", I.StockItem.Code));
                if (I.Quantity <= 0) throw new ApplicationException(string.Format("The quantity to transfer for StockItem {0} must be greater than zero!", I.StockItem.Code));

                // With on-the-fly creation turned off, each line must already name its bins,
                // because Transfer will not create them.
                if (!settings.CreateTransferBinsOnTheFly)
                {
                    if (I.DestinationBinItemDbKey.IsNull) throw new ApplicationException(string.Format("The destination location for '{0}' could not be found!", I.StockItem.Code));
                    if (this.UseTransferLocation && I.TransferBinItemDbKey.IsNull) throw new ApplicationException(string.Format("The transfer location for '{0}' could not be found!", I.StockItem.Code));
                }
            }

            // Deletion runs in its own transaction and commits only after every queued line has
            // been deleted.
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                foreach (QUAVONEXStockTransferItem I in TransferItemsToRemove)
                {
                    // Each queued line is read again into a fresh instance before it is deleted.
                    QUAVONEXStockTransferItem i = new QUAVONEXStockTransferItem();
                    i.Read(I.QUAVONEXStockTransferItem);
                    i.Delete();
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// This reporter is passed into the ProgressScope that Transfer opens around its item loop.
        /// </summary>
        public IProgress<ProgressInfo> AsyncProgress { get; set; }

        /// <summary>
        /// Posts every line and then advances the status, all inside one transaction, so a failure
        /// before Commit leaves the status unchanged.
        /// </summary>
        public void Transfer()
        {
            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
            {
                QUAVONEXStockTransferItems items = new QUAVONEXStockTransferItems();
                items.Query.Filters.Add(new Filter("QUAVONEXStockTransfer", this));

                items.Find();

                using (ProgressScope progress = new ProgressScope(AsyncProgress))
                {
                    // The step count is the number of lines found, and it is incremented before
                    // each line posts.
                    progress.Show(items.Count, "Transferring Stock");
                    foreach (QUAVONEXStockTransferItem I in items)
                    {
                        progress.Increment();
                        I.Transfer();
                    }
                }

                // The status changes only after all lines have posted, because each line's
                // Transfer reads it to choose where stock moves from and to. Created becomes
                // Transit when a transfer location is used and Complete otherwise. Transit becomes
                // Complete. Any other status stays as it is.
                if (this.TransferStatus == (int)StockTransferStatusEnum.Created)
                {
                    if (this.UseTransferLocation)
                    {
                        this.TransferStatus = (int)StockTransferStatusEnum.Transit;
                    }
                    else
                    {
                        this.TransferStatus = (int)StockTransferStatusEnum.Complete;
                    }
                }
                else if (this.TransferStatus == (int)StockTransferStatusEnum.Transit)
                {
                    this.TransferStatus = (int)StockTransferStatusEnum.Complete;
                }

                // The new status is saved before the commit, inside the same transaction as the
                // postings.
                base.Update();

                transaction.Commit();
            }
        }

        #region Constructors

        // This constructor is used by the .NET framework.
        public QUAVONEXStockTransfer() : base() { }

        // This constructor is used by the .NET framework.
        public QUAVONEXStockTransfer(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }

        #endregion

        // Dependencies...

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Sage.Accounting.Stock.Warehouse SourceLocation
		{
            // Loads the source warehouse by its stored key on first access and caches it; the
            // setter writes through to the base property.
            get
            {
                if (this._SourceLocationObject.IsNull)
                {
                    this._SourceLocationObject.ValueRaw = base.GetForeignObject(new Sage.Accounting.Stock.Warehouse(), this._SourceLocation.GetDbKey());
                }

                return (Sage.Accounting.Stock.Warehouse)this._SourceLocationObject.Value;
            }
            set
            {
                base.SourceLocation = value;
            }
        }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Sage.Accounting.Stock.Warehouse TransferLocation
		{
            // Same lazy, cached load as SourceLocation, for the intermediate transfer warehouse.
            get
            {
                if (this._TransferLocationObject.IsNull)
                {
                    this._TransferLocationObject.ValueRaw = base.GetForeignObject(new Sage.Accounting.Stock.Warehouse(), this._TransferLocation.GetDbKey());
                }

                return (Sage.Accounting.Stock.Warehouse)this._TransferLocationObject.Value;
            }
            set
            {
                base.TransferLocation = value;
            }
        }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Sage.Accounting.Stock.Warehouse DestinationLocation
        {
            // Same lazy, cached load, for the destination warehouse.
            get
            {
                if (this._DestinationLocationObject.IsNull)
                {
                    this._DestinationLocationObject.ValueRaw = base.GetForeignObject(new Sage.Accounting.Stock.Warehouse(), this._DestinationLocation.GetDbKey());
                }

                return (Sage.Accounting.Stock.Warehouse)this._DestinationLocationObject.Value;
            }
            set
            {
                base.DestinationLocation = value;
            }
        }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTransferItems QUAVONEXStockTransferItems
        {
            // Loads, on first access, the lines whose QUAVONEXStockTransfer column points at this
            // record, and caches the collection.
            get
            {
                if (this._QUAVONEXStockTransferItem_QUAVONEXStockTransferObject.IsNull)
                {
                    this._QUAVONEXStockTransferItem_QUAVONEXStockTransferObject.ValueRaw = base.GetForeignObjects(new QUAVONEXStockTransferItems(), "QUAVONEXStockTransfer", "QUAVONEXStockTransfer");
                }

                return (QUAVONEXStockTransferItems)this._QUAVONEXStockTransferItem_QUAVONEXStockTransferObject.Value;
            }
        }

    }
}
