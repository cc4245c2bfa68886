/*
 * Adds an Add Item/Bin button to a stock take count form so a stock item and bin can be put into
 * its stocktake. The click handler takes the stocktake from the grid's first count sheet row and
 * asks a dialog for a bin and stock item. In one transaction it then makes sure three records
 * exist: a stocktake item for the bin, a bin location for the item in the stocktake's warehouse,
 * and a live bin item linking them. Count sheet items are then rebuilt and the grid data refreshed
 * so the addition shows.
 */
using System;
using System.Windows.Forms;
using Sage.Accounting;
using Sage.Common.Amendability;
using Sage.ObjectStore;

using Draroro.Sage200;
using Sage.Accounting.Stock;
using Sage.Accounting.Stock.Views;
using Draroro.Sage200.Forms;

namespace Draroro.Sage200.Customisations.Stock
{
    /// <summary>
    /// A LicenseException while adding the button is swallowed, and other errors go to Utils.Alert.
    /// </summary>
    public class EnterStockTakeValues
    {
        public EnterStockTakeValues(AmendableForm Form)
        {
            try
            {
                new AddStockTakeItemBin(Form);
            }
            catch (Draroro.Sage200.Licensing.LicenseException) { }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }

        }
    }

    class AddStockTakeItemBin
    {
        AmendableForm form;
        Sage.ObjectStore.Controls.Grid grid;
        Sage.Common.Controls.Button addItemBinButton;
        internal AddStockTakeItemBin(AmendableForm Form)
        {
            form = Form;
            // Add returns the index of the new control, which is then used to fetch it from the
            // same panel.
            int num = form.FindControlByName("btnEnterValuesExplorers").Controls.Add("Button", "buttonAddItemBin");
            addItemBinButton = form.FindControlByName("btnEnterValuesExplorers").Controls[num].UnderlyingControl as Sage.Common.Controls.Button;
            addItemBinButton.AutoSize = true;
            addItemBinButton.Text = "Add Item/Bin...";
            addItemBinButton.Click += AddItemBinButton_Click;
            grid = form.FindControlByName("gridItemResults").UnderlyingControl as Sage.ObjectStore.Controls.Grid;
        }

        /// <summary>
        /// Nothing happens when the grid has no count sheet rows, because the stocktake is only
        /// known from the first row.
        /// </summary>
        void AddItemBinButton_Click(object sender, EventArgs e)
        {
            try
            {
                StocktakeCountSheetViews csvs = grid.DataSource as StocktakeCountSheetViews;
                if (csvs.First != null)
                {
                    Stocktake st = new Stocktake();
                    st.Read(csvs.First.StocktakeDbKey);
                    using (StockTakeAddItemBinForm form = new StockTakeAddItemBinForm())
                    {
                        if (form.ShowDialog() == DialogResult.OK)
                        {
                            StocktakeItems stockTakeItemsResults = new StocktakeItems();
                            // Looks for an existing stocktake item for the chosen bin name within
                            // this stocktake.
                            stockTakeItemsResults.Query.Filters.Add(new Filter("BinItem.Details", form.Bin));
                            stockTakeItemsResults.Query.Filters.Add(new Filter("StocktakeDbKey", st.Stocktake));
                            stockTakeItemsResults.Find();
                            StocktakeItem item = stockTakeItemsResults.First;
                            // The created stocktake item, any new bin location and the live bin
                            // item are all written inside this transaction. They are committed
                            // together only if no exception is thrown before Commit.
                            using (PersistentObjectTransaction txn = new PersistentObjectTransaction())
                            {
                                // With no stocktake item for the bin yet, one is created and
                                // marked Selected for this stocktake.
                                if (item == null)
                                {
                                    item = new StocktakeItem();
                                    item.Stocktake = st;
                                    item.Details = form.Bin;
                                    item.Selected = true;
                                    item.Update();
                                }
                                BinItem binItem = null;
                                BinItemWarehouseViews warehouseBinItems = new BinItemWarehouseViews();
                                warehouseBinItems.Query.Filters.Add(new Filter("Details", form.Bin));
                                warehouseBinItems.Query.Filters.Add(new Filter("WarehouseDbKey", st.WarehouseDbKey));
                                warehouseBinItems.Query.Filters.Add(new Filter("StockItemDbKey", form.StockItem));
                                warehouseBinItems.Find();
                                BinItemWarehouseView binItemWarehouseView = warehouseBinItems.First;
                                if (binItemWarehouseView != null)
                                {
                                    binItem = binItemWarehouseView.BinItem;
                                }
                                else
                                {
                                    // With no bin item for this item, bin and warehouse,
                                    // AddLocation creates the location in the stocktake's
                                    // warehouse.
                                    binItem = form.StockItem.AddLocation(form.Bin, st.Warehouse);
                                }
                                PersistentStocktakeLiveBinItems stocktakesLive = new PersistentStocktakeLiveBinItems();
                                stocktakesLive.Query.Filters.Add(new Filter("BinItemDbKey", binItem));
                                stocktakesLive.Query.Filters.Add(new Filter("StocktakeDbKey", st.Stocktake));
                                stocktakesLive.Query.Filters.Add(new Filter("StocktakeItemDbKey", item.StocktakeItem));
                                stocktakesLive.Find();

                                // A live bin item already linking this bin item, stocktake and
                                // stocktake item means the pair is in the stocktake. The exception
                                // then skips Commit and is shown by Utils.Alert.
                                if (stocktakesLive.First == null)
                                {

                                    PersistentStocktakeLiveBinItem liveBinItem = new PersistentStocktakeLiveBinItem()
                                    {
                                        StocktakeDbKey = st.Stocktake,
                                        StocktakeItemDbKey = item.StocktakeItem,
                                        BinItem = binItem.BinItem
                                    };
                                    liveBinItem.Update();
                                }
                                else
                                {
                                    throw new ApplicationException(string.Format("This stock item {0} and bin {1} already exists in the stock take.", form.StockItem.Code, form.Bin));
                                }
                                txn.Commit();
                            }
                            // Count sheet items are rebuilt after the commit so the new live bin
                            // item gets a row, and Refresh reloads the grid's collection.
                            st.BuildCountSheetItems();
                            csvs.Refresh();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }
    }
}
