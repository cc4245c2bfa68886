/*
 * Adds an Update Inventory button that posts counted traceable quantities for the stocktake
 * focused in the StocktakesList list. The handler runs two operations through OperationRunner,
 * with SetWorking disabling the button while one runs. The first gathers every not-yet-posted
 * trace row across the stocktake's count sheet items. After the user confirms, the second posts
 * each row in one transaction. Posting creates a new traceable item, or adds or deducts stock on
 * an existing one so its free stock matches the counted quantity. Each row is then stamped as
 * posted so later runs skip it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sage.Accounting.Stock;
using Sage.Common.Amendability;
using Sage.ObjectStore;
using Draroro.Sage200.Forms;
using Draroro.Sage200.Helpers;

namespace Draroro.Sage200.Customisations.Stock
{
    namespace Scripts
    {
        public class ManageStockTakeTraceableItems
        {
            AmendableForm form;
            Form ownerForm;
            Sage.Common.Controls.Button updateButton;
            public ManageStockTakeTraceableItems(AmendableForm Form)
            {
                form = Form;
                ownerForm = Form.UnderlyingControl;
                AmendableControl buttons = form.FindControlByName("buttonPanel");
                updateButton = buttons.Controls[buttons.Controls.Add("Button", "buttonUpdateInventory")].UnderlyingControl as Sage.Common.Controls.Button;
                updateButton.AutoSize = true;
                updateButton.Text = "Update Inventory...";
                updateButton.Click += UpdateInventoryButton_Click;
            }

            /// <summary>
            /// Passed to OperationRunner, presumably so the button is disabled while work runs and
            /// re-enabled afterwards, blocking a second start.
            /// </summary>
            void SetWorking(bool working)
            {
                updateButton.Enabled = !working;
            }

            async void UpdateInventoryButton_Click(object sender, EventArgs e)
            {
                try
                {
                    QUAVONEXStockTakeTraceItems itemsForUpdate;
                    Sage.ObjectStore.Filter sFilter;
                    List<QUAVONEXStockTakeTraceItem> items = new List<QUAVONEXStockTakeTraceItem>();
                    itemsForUpdate = new QUAVONEXStockTakeTraceItems();
                    // One filter object is reused: its Value is reset for each count sheet item
                    // and the same query is re-run with Find, so the loop needs no new collection.
                    sFilter = new Sage.ObjectStore.Filter("StocktakeCountSheetItem", null);
                    itemsForUpdate.Query.Filters.Add(sFilter);
                    var list = form.FindControlByName("StocktakesList").UnderlyingControl as Sage.ObjectStore.Controls.List;
                    // Nothing happens unless a stocktake is focused in the list.
                    if (list.FocusedItem != null)
                    {
                        Sage.Accounting.Stock.Stocktake st = list.FocusedItem.DataSource as Sage.Accounting.Stock.Stocktake;
                        Sage.Accounting.Stock.StocktakeCountSheetItems csItems;
                        csItems = new Sage.Accounting.Stock.StocktakeCountSheetItems();
                        csItems.Query.Filters.Add(new Sage.ObjectStore.Filter("Stocktake", st));
                        csItems.Find();
                        // Set only at the end of the gathering step, so a run that stops early,
                        // for example on cancellation, shows neither prompt nor message.
                        bool searched = false;
                        await OperationRunner.For(ownerForm, SetWorking).RunAsync("Calculating Items to Update", (progress, ct) =>
                        {
                            using (ProgressScope scope = new ProgressScope(progress))
                            {
                                scope.Show(csItems.Count, "Adding Items");
                                foreach (Sage.Accounting.Stock.StocktakeCountSheetItem csItem in csItems)
                                {
                                    ct.ThrowIfCancellationRequested();
                                    sFilter.Value = csItem.StocktakeCountShtItem;
                                    itemsForUpdate.Find();
                                    foreach (QUAVONEXStockTakeTraceItem item in itemsForUpdate)
                                    {
                                        // A Posted value of DateTime.MinValue marks a row never
                                        // posted; rows already stamped are left out.
                                        if (item.Posted == DateTime.MinValue)
                                        {
                                            items.Add(item);
                                        }
                                    }
                                    scope.Increment();
                                    scope.Pump();
                                }
                            }
                            searched = true;
                            return Task.CompletedTask;
                        });
                        if (searched)
                        {
                            if (items.Count != 0)
                            {
                                if (MessageBox.Show($"There Is {items.Count} Entered Values Traceable Items. Do You Wish To Update?", "Updating Inventory", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                {
                                    await OperationRunner.For(ownerForm, SetWorking).RunAsync("Updating Inventory", (progress, ct) =>
                                    {
                                        // All postings share one transaction, committed only after
                                        // every row is done, so an exception on any row means
                                        // Commit is not reached for any of them.
                                        using (PersistentObjectTransaction txn = new PersistentObjectTransaction())
                                        {
                                            using (ProgressScope scope = new ProgressScope(progress))
                                            {
                                                scope.Show(items.Count, "Updating");
                                                foreach (QUAVONEXStockTakeTraceItem item in items)
                                                {
                                                    // A row without a traceable item key is a lot new to
                                                    // stock, so a traceable item is created in the count
                                                    // sheet's warehouse and bin with the counted
                                                    // quantity.
                                                    if (item.TraceableItemDbKey.IsNull)
                                                    {
                                                        StockItem stockItem = new StockItem();
                                                        stockItem.Read(item.StocktakeCountSheetItem.BinItem.ItemDbKey);
                                                        Warehouse w = new Warehouse();
                                                        w.Read(item.StocktakeCountSheetItem.Stocktake.Warehouse.Warehouse);
                                                        Helpers.Stock.CreateTraceableItem(stockItem, "QUAVONEX - Stocktake", st.StocktakeName, w.Name, item.StocktakeCountSheetItem.BinItem.BinName, item.IdentificationNo, item.Actual);
                                                    }
                                                    else
                                                    {
                                                        var traceableItem = new TraceableItem();
                                                        traceableItem.Read(item.TraceableItemDbKey);

                                                        // Moves stock by the difference between free stock
                                                        // and the counted quantity. Example: free 7, counted
                                                        // 10 adds 3. When the two are equal, no stock moves,
                                                        // but the row is still marked posted.
                                                        if (traceableItem.FreeStockAvailable < item.Actual)
                                                        {
                                                            Helpers.Stock.AddStockToTraceableItem(traceableItem, "QUAVONEX - Stocktake", st.StocktakeName, item.Actual - traceableItem.FreeStockAvailable);
                                                        }
                                                        else if (traceableItem.FreeStockAvailable > item.Actual)
                                                        {
                                                            // Counted below free stock: example free 10, counted
                                                            // 6 deducts |6 - 10| = 4. The deduction goes to the
                                                            // first traceable bin item for this lot in the
                                                            // warehouse item for the stocktake's warehouse.
                                                            Warehouse w = new Warehouse();
                                                            w.Read(item.StocktakeCountSheetItem.Stocktake.Warehouse.Warehouse);

                                                            WarehouseItems wItems;
                                                            wItems = new WarehouseItems();
                                                            wItems.Query.Filters.Add(new Filter("WarehouseDbKey", w.Warehouse));
                                                            wItems.Query.Filters.Add(new Filter("StockItemDbKey", traceableItem.StockItemDbKey));
                                                            wItems.Find();
                                                            var warehouseItem = wItems.First;

                                                            TraceableBinItems tbis = new TraceableBinItems();

                                                            tbis.Query.Filters.Add(new Filter("TraceableItemDbKey", traceableItem.TraceableItem));
                                                            tbis.Query.Filters.Add(new Filter("WarehouseItemDbKey", warehouseItem.WarehouseItem));
                                                            tbis.Find();

                                                            Helpers.Stock.DeductStockFromTraceableItem(tbis.First, "QUAVONEX - Stocktake", st.StocktakeName, Math.Abs(item.Actual - traceableItem.FreeStockAvailable));

                                                        }
                                                    }
                                                    // Stamping Posted keeps this row out of the unposted
                                                    // filter on later runs.
                                                    item.Posted = DateTime.Now;
                                                    item.Update();
                                                    scope.Increment();
                                                }
                                            }
                                            txn.Commit();
                                        }
                                        return Task.CompletedTask;
                                    }, false);
                                    MessageBox.Show("Stock Updated", "Updating Inventory", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }
                            }
                            else
                            {
                                MessageBox.Show("There Are No Traceable Items To Update", "Updating Inventory", MessageBoxButtons.OK, MessageBoxIcon.Information);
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
}
