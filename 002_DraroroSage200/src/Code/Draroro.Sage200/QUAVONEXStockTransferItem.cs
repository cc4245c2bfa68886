/*
 * Posts one transfer line as a stock location movement. Before posting, it can create the missing
 * transfer or destination bins when the settings allow it. The parent transfer's status and
 * UseTransferLocation flag decide the bins used. In a two-stage move, the first call, while the
 * parent is Created, goes from the source bin to the transfer bin. The next call, while the parent
 * is in Transit, goes from the transfer bin to the destination bin. In a single-stage move, stock
 * goes straight from the source bin to the destination bin. Stock-level warnings are allowed just
 * for this movement.
 */
using System;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Accounting.Financials;
using Sage.Common.Data;
using Sage.Accounting.Common;
using System.ComponentModel;
using Sage.Accounting.Commercials;
using Sage.Accounting.Stock;
using Sage.Accounting;

namespace Draroro.Sage200
{
    public class QUAVONEXStockTransferItem : PersistentQUAVONEXStockTransferItem
    {
        /// <summary>
        /// Returns 0 when there is no source bin object, so callers can show a value before a bin
        /// is chosen.
        /// </summary>
        public decimal SourceBinFreeStock
        {
            get
            {
                if (this.SourceBinItem != null)
                {
                    return this.SourceBinItem.Holding.FreeStockAvailable;
                }

                return 0;
            }
        }

        public void Transfer()
        {
            QUAVONEXSetting settings = QUAVONEXSettings.Fetch();

            // The transfer bin is resolved only when bins may be created on the fly, the parent
            // uses a transfer location, and the line has no transfer bin yet.
            if (settings.CreateTransferBinsOnTheFly && this.QUAVONEXStockTransfer.UseTransferLocation && this.TransferBinItemDbKey.IsNull)
            {
                WarehouseItems locItems = new WarehouseItems();
                locItems.Query.Filters.Add(new Filter("Parent", this.QUAVONEXStockTransfer.TransferLocation));
                locItems.Query.Filters.Add(new Filter("StockItem", this.StockItem));
                locItems.Find();

                // If the stock item has no entry at the transfer warehouse, one is added with a
                // bin named DEFAULT. Otherwise the first bin of the first matching entry is used.
                if (locItems.First == null)
                {
                    this.TransferBinItem = this.StockItem.AddLocation("DEFAULT", this.QUAVONEXStockTransfer.TransferLocation);
                }
                else
                {
                    this.TransferBinItem = locItems.First.Bins.First;
                }
            }

            // The destination bin is resolved the same way, whether or not a transfer location is
            // used.
            if (this.DestinationBinItemDbKey.IsNull && settings.CreateTransferBinsOnTheFly)
            {
                WarehouseItems locItems = new WarehouseItems();
                locItems.Query.Filters.Add(new Filter("Parent", this.QUAVONEXStockTransfer.DestinationLocation));
                locItems.Query.Filters.Add(new Filter("StockItem", this.StockItem));
                locItems.Find();

                if (locItems.First == null)
                {
                    this.DestinationBinItem = this.StockItem.AddLocation("DEFAULT", this.QUAVONEXStockTransfer.DestinationLocation);
                }
                else
                {
                    this.DestinationBinItem = locItems.First.Bins.First;
                }
            }

            LocationMovementTransfer locMov = new LocationMovementTransfer();
            locMov.TransferDate = this.QUAVONEXStockTransfer.TransferDate;
            locMov.Reference = this.QUAVONEXStockTransfer.TransferNumber;
            locMov.SecondReference = this.QUAVONEXStockTransfer.Reference2;
            locMov.StockItem = this.StockItem;

            // The source depends on the stage: the source bin when the parent is Created and the
            // transfer bin when it is in Transit. Any other status leaves LocationFrom unset.
            if (this.QUAVONEXStockTransfer.TransferStatus == (int)StockTransferStatusEnum.Created)
            {
                locMov.LocationFrom = this.SourceBinItem;
            }
            else if (this.QUAVONEXStockTransfer.TransferStatus == (int)StockTransferStatusEnum.Transit)
            { 
                locMov.LocationFrom = this.TransferBinItem;
            }

            // The target depends on the stage. With a transfer location, a Created transfer moves
            // to the transfer bin, and any later status moves to the destination bin. Without one,
            // the move always goes to the destination bin.
            if (this.QUAVONEXStockTransfer.UseTransferLocation)
            {
                if (this.QUAVONEXStockTransfer.TransferStatus == (int)StockTransferStatusEnum.Created)
		        {
			        locMov.LocationTo = this.TransferBinItem;
		        }
		        else
		        {
			        locMov.LocationTo = this.DestinationBinItem;
		        }
            }
	        else
	        {
		        locMov.LocationTo = this.DestinationBinItem;
	        }
        
            // These three stock-level warning types are registered as allowable only for this
            // movement object, and are removed again after Post.
            Application.AllowableWarnings.Add(locMov, typeof(Sage.Accounting.Exceptions.StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Add(locMov, typeof(Sage.Accounting.Exceptions.StockItemHoldingBelowReorderLevelException));
            Application.AllowableWarnings.Add(locMov, typeof(Sage.Accounting.Exceptions.StockItemHoldingExceedsMaximumException));
            // Setting the quantity can raise below-reorder or below-minimum exceptions. Both are
            // swallowed, so the movement still posts with the requested quantity.
            try
            {
                locMov.TransferQuantity = this.Quantity;
            }
            catch (Sage.Accounting.Exceptions.StockItemHoldingBelowReorderLevelException)
            {
            }
            catch (Sage.Accounting.Exceptions.StockItemHoldingBelowMinimumLevelException)
            {
            }
            locMov.Post();
            Application.AllowableWarnings.Delete(locMov, typeof(Sage.Accounting.Exceptions.StockItemHoldingBelowMinimumLevelException));
            Application.AllowableWarnings.Delete(locMov, typeof(Sage.Accounting.Exceptions.StockItemHoldingBelowReorderLevelException));
            Application.AllowableWarnings.Delete(locMov, typeof(Sage.Accounting.Exceptions.StockItemHoldingExceedsMaximumException));
        }

        #region Constructors

        // This constructor is used by the .NET framework.
        public QUAVONEXStockTransferItem() : base() { }

        // This constructor is used by the .NET framework.
        public QUAVONEXStockTransferItem(ConnectionData connectionData, Type metaDataType) : base(connectionData, metaDataType) { }

        #endregion

        // Dependencies...

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual QUAVONEXStockTransfer QUAVONEXStockTransfer
        {
            // Loads the parent transfer by its stored key on first access and caches it; Transfer
            // reads its status, dates and references.
            get
            {
                if (this._QUAVONEXStockTransferObject.IsNull)
                {
                    this._QUAVONEXStockTransferObject.ValueRaw = base.GetForeignObject(new QUAVONEXStockTransfer(), this._QUAVONEXStockTransfer.GetDbKey());
                }

                return (QUAVONEXStockTransfer)this._QUAVONEXStockTransferObject.Value;
            }
            set
            {
                base.QUAVONEXStockTransfer = value;
            }
        }
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Sage.Accounting.Stock.StockItem StockItem
        {
            // Lazily loads the stock item by its stored key and caches it.
            get
            {
                if (this._StockItemObject.IsNull)
                {
                    this._StockItemObject.ValueRaw = base.GetForeignObject(new Sage.Accounting.Stock.StockItem(), this._StockItem.GetDbKey());
                }

                return (Sage.Accounting.Stock.StockItem)this._StockItemObject.Value;
            }
            set
            {
                base.StockItem = value;
            }
        }

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual BinItem SourceBinItem
        {
            // Lazily loads the source bin; Validate and SourceBinFreeStock read its holding.
            get
            {
                if (this._SourceBinItemObject.IsNull)
                {
                    this._SourceBinItemObject.ValueRaw = base.GetForeignObject(new BinItem(), this._SourceBinItem.GetDbKey());
                }

                return (BinItem)this._SourceBinItemObject.Value;
            }
            set
            {
                base.SourceBinItem = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual BinItem DestinationBinItem
        {
            // Lazily loads the destination bin; Transfer may replace it with a found or newly
            // created bin.
            get
            {
                if (this._DestinationBinItemObject.IsNull)
                {
                    this._DestinationBinItemObject.ValueRaw = base.GetForeignObject(new BinItem(), this._DestinationBinItem.GetDbKey());
                }

                return (BinItem)this._DestinationBinItemObject.Value;
            }
            set
            {
                base.DestinationBinItem = value;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual BinItem TransferBinItem
        {
            // Lazily loads the intermediate transfer bin, which is used only when the parent uses
            // a transfer location.
            get
            {
                if (this._TransferBinItemObject.IsNull)
                {
                    this._TransferBinItemObject.ValueRaw = base.GetForeignObject(new BinItem(), this._TransferBinItem.GetDbKey());
                }

                return (BinItem)this._TransferBinItemObject.Value;
            }
            set
            {
                base.TransferBinItem = value;
            }
        }
    }
}
