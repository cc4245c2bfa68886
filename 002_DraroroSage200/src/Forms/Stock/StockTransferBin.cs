/*
 * Models moves from one stock item bin to a bin of another name. The constructor takes a snapshot
 * of the source bin's code, quantities and warehouse name. Process reads the bin again, finds or
 * adds the target bin in the same warehouse item, moves the free stock and records the outcome in
 * Message. StockTransferBins is a plain list of these.
 */
using System;
using System.Collections.Generic;
using Sage.Accounting.Stock;
using Draroro.Sage200.Views;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// A stock item bin to be replaced by a new bin of another name in the same warehouse: Process creates the new bin
    /// and moves the old bin's free stock into it.
    /// </summary>
    public class StockTransferBin
    {
        /// <summary>
        /// Only the key is kept, so Process works on the bin's current stock rather than on the
        /// constructor's snapshot.
        /// </summary>
        private readonly Sage.Common.Data.DbKey binItem;

        public StockTransferBin(StockItemBinView Bin, string NewBin)
        {
            binItem = Bin.BinItemID;
            Code = Bin.Code;
            OldBin = Bin.BinName;
            this.NewBin = NewBin;
            // This is total stock in the bin; Process overwrites it with the free stock it moves.
            Quantity = Bin.ConfirmedQtyInStock + Bin.UnconfirmedQtyInStock;
            Allocated = Bin.QuantityAllocatedSOP + Bin.QuantityAllocatedStock + Bin.QuantityAllocatedBOM + Bin.QuantityReserved;
            BinItem Old = new BinItem();
            Old.Read(binItem);
            WarehouseCode = Old.WarehouseItem?.Warehouse?.Name;
        }

        public string Code { get; private set; }
        public string OldBin { get; private set; }
        public string NewBin { get; private set; }
        public string BinName => OldBin;
        public string WarehouseCode { get; private set; }
        public decimal Quantity { get; private set; }
        public decimal Allocated { get; private set; }
        /// <summary>
        /// Empty until Process sets "Done" or an error text; Status and BinName are aliases for
        /// display.
        /// </summary>
        public string Message { get; private set; } = "";
        public string Status => Message;

        public void Process()
        {
            try
            {
                BinItem Old = new BinItem();
                Old.Read(binItem);
                WarehouseItem Holding = Old.WarehouseItem;

                BinItem New = null;
                // If several bins match, the last one wins; if none does, AddLocation creates the
                // bin in the holding's warehouse.
                foreach (BinItem Bin in Holding.Bins)
                {
                    if (Bin.BinName == NewBin)
                    {
                        New = Bin;
                    }
                }

                if (New == null)
                {
                    New = Old.Item.AddLocation(NewBin, Holding.Warehouse);
                }

                Quantity = Old.Holding.FreeStockAvailable;
                // With no free stock, nothing is moved but the bin is still created and the row
                // reports Done.
                if (Quantity > 0)
                {
                    Helpers.Stock.TransferStock(DateTime.Today, "Bin Transfer", NewBin, Old, New, Quantity, null);
                }

                Message = "Done";
            }
            catch (Exception Exception)
            {
                // The error text is kept for display, and the exception is rethrown so the caller
                // still sees the failure.
                Message = Exception.Message;
                throw;
            }
        }
    }

    public class StockTransferBins : List<StockTransferBin>
    {
    }
}
