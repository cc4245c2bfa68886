/*
 * Adds a Traceable Items button to a stock take count form and checks entered traceable quantities
 * before that form saves. EnterStockTakeTraceableValues builds the script, which finds the item
 * results grid and the explorer button panel, adds the button and hooks three events. Focusing a
 * grid row turns the button on or off by the item's product group traceability. Clicking the
 * button opens a dialog for the focused count sheet row. BeginSave runs ValidateCountSheet over
 * every row bound to the grid. The form, grid and button are held in fields and shared by all
 * three handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.Common.Expressions;
using Sage.ObjectStore;

using Draroro.Sage200;

using Sage.Accounting.Stock;
using Sage.Accounting.Stock.Views;

namespace Draroro.Sage200.Customisations.Stock
{
    public class EnterStockTakeTraceableValues
    {
        /// <summary>
        /// A LicenseException thrown while building the script is swallowed silently, so the form
        /// opens without the button; any other exception is passed to Utils.Alert.
        /// </summary>
        public EnterStockTakeTraceableValues(AmendableForm Form)
        {
            try
            {
                new Scripts.EnterTraceableStockTakeItems(Form);
            }
            catch (Draroro.Sage200.Licensing.LicenseException) { }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }
    }

    namespace Scripts
    {
        public class EnterTraceableStockTakeItems
        {
            AmendableForm form;
            /// <summary>
            /// The grid's DataSource is read as StocktakeCountSheetViews by the save check, and
            /// each grid item's DataSource as a single StocktakeCountSheetView.
            /// </summary>
            Sage.ObjectStore.Controls.Grid grid;
            Sage.Common.Controls.Button traceableItemsButton;
            internal EnterTraceableStockTakeItems(AmendableForm Form)
            {
                form = Form;
                grid = form.FindControlByName("gridItemResults").UnderlyingControl as Sage.ObjectStore.Controls.Grid;
                AmendableControl explorers = form.FindControlByName("btnEnterValuesExplorers");
                traceableItemsButton = explorers.Controls[explorers.Controls.Add("Button", "buttonTraceableItems")].UnderlyingControl as Sage.Common.Controls.Button;
                traceableItemsButton.AutoSize = true;
                traceableItemsButton.Text = "Traceable Items...";
                // The button starts disabled and is only enabled by OnItemFocused once a row whose
                // product group is traceable gets focus.
                traceableItemsButton.Enabled = false;
                traceableItemsButton.Click += TraceableItemsButton_Click;
                grid.SelectedIndexChanged += OnItemFocused;
                // Validation hangs off BeginSave because its CancelEventArgs lets
                // ValidateCountSheet stop the save.
                form.BeginSave += ValidateCountSheet;
            }

            /// <summary>
            /// For each traceable row, adds up the quantities entered against lots and compares the
            /// result with the row's actual count; a mismatch throws DataException and cancels the
            /// save. Rows whose product group has TraceableTypeNone are skipped and never block
            /// saving.
            /// </summary>
            void ValidateCountSheet(object sender, System.ComponentModel.CancelEventArgs e)
            {
                try
                {
                    foreach (StocktakeCountSheetView countSheetView in grid.DataSource as StocktakeCountSheetViews)
                    {
                        StockItem stockItem = new StockItem();
                        stockItem.Read(countSheetView.StockItemDbKey);
                        Stocktake st = new Stocktake();
                        st.Read(countSheetView.StocktakeDbKey);
                        if (stockItem.ProductGroup.TraceableType == TraceableTypeEnum.TraceableTypeNone)
                            continue;
                        List<string> itemNumbers = new List<string>();
                        BinItemWarehouseViews views = new BinItemWarehouseViews();
                        views.Query.Filters.Add(new Filter("BinItem.Details", countSheetView.BinItem.BinName));
                        views.Query.Filters.Add(new Filter("WarehouseDbKey", st.WarehouseDbKey));
                        views.Query.Filters.Add(new Filter("StockItemDbKey", stockItem.Item));
                        views.Find();
                        // Looks up the bin item for this row's bin name, the stocktake's warehouse
                        // and the stock item, and takes the first match.
                        BinItem bi = views.First.BinItem;
                        TraceableBinItems tbis = bi.TraceableBinItems;
                        decimal nonTraceableQty = 0, traceable = 0, totalEnteredQty = 0;
                        // Count is checked before the lot and warehouse filter is applied. After
                        // Find the collection can hold fewer items, and possibly none. If there
                        // are no traceable bin items at all, both totals stay 0 and the row always
                        // passes.
                        if (tbis.Count > 0)
                        {
                            tbis.Joins.Add(new Join("TraceableItem", typeof(TraceableItem).FullName, "TraceableItemDbKey", "TraceableItemDbKey"));
                            tbis.Query.FilterText = $"(this.[TraceableItem].[QUAVONEX_LotItem] = '{stockItem.Item}') AND (this.[TraceableItem].[QUAVONEX_Warehouse] = '{st.Warehouse.Name?.Replace("'", "''")}')";
                            tbis.Find();
                            QUAVONEXStockTakeTraceItems trForAllTraces = null;
                            foreach (TraceableBinItem i in tbis)
                            {
                                // Each IdentificationNo is handled once, so a lot met again in
                                // this loop adds nothing more.
                                if (!itemNumbers.Contains(i.TraceableItem.IdentificationNo))
                                {
                                    itemNumbers.Add(i.TraceableItem.IdentificationNo);
                                    // The free quantity of each lot is added to a running total.
                                    // Example: GoodsIn 8, GoodsOut 2, Allocated 1, Reserved 0 adds
                                    // 8 - (2 + 1 + 0) = 5.
                                    nonTraceableQty += i.GoodsInQuantity - (i.GoodsOutQuantity + i.AllocatedQuantity + i.QuantityReserved);
                                    trForAllTraces = new QUAVONEXStockTakeTraceItems();
                                    trForAllTraces.Query.Filters.Add(new Filter(nameof(QUAVONEXStockTakeTraceItem.StocktakeCountSheetItem), countSheetView.StocktakeCountSheetItemDbKey));
                                    trForAllTraces.Query.Filters.Add(new Filter(nameof(QUAVONEXStockTakeTraceItem.TraceableItemDbKey), i.TraceableItemDbKey));
                                    trForAllTraces.Find();
                                    // If entered trace rows exist for this count sheet item and
                                    // lot, their Actual values are added, and continue skips
                                    // adding the bin quantity for this lot.
                                    if (trForAllTraces.First != null)
                                    {
                                        foreach (QUAVONEXStockTakeTraceItem trItem in trForAllTraces)
                                        {
                                            totalEnteredQty += trItem.Actual;
                                        }
                                        continue;
                                    }
                                    // When nothing was entered for the lot, the running
                                    // nonTraceableQty so far is added, not only this lot's share.
                                    // Example: two lots with free 5 and 3 and no entries add 5,
                                    // then 8, giving 13.
                                    totalEnteredQty += nonTraceableQty;
                                }
                            }
                            QUAVONEXStockTakeTraceItems traceItems = new QUAVONEXStockTakeTraceItems();
                            traceItems.Query.Filters.Add(new Filter("StocktakeCountSheetItem", countSheetView.StocktakeCountSheetItemDbKey));
                            // Entered rows whose IdentificationNo is not among the bin's lots (new
                            // lot numbers) are also counted. With an empty list no NotIn filter is
                            // added, so every entered row for the count sheet item is counted.
                            if (itemNumbers.Count != 0)
                            {
                                traceItems.Query.Filters.Add(InFilter.CreateNew("IdentificationNo", InOperator.NotIn, itemNumbers.ToArray()));
                            }
                            traceItems.Find();
                            foreach (QUAVONEXStockTakeTraceItem i in traceItems)
                            {
                                totalEnteredQty += i.Actual;
                            }
                        }
                        // For rows skipped at the Count check, both totals are 0, so traceable
                        // equals the whole actual quantity.
                        traceable = countSheetView.ActualQuantityInStock - nonTraceableQty;

                        // Because traceable is ActualQuantityInStock - nonTraceableQty, this test
                        // fails exactly when totalEnteredQty differs from nonTraceableQty.
                        // Example: actual 10, nonTraceableQty 5, entered 3 gives 3 + 5 = 8, which
                        // is not 10, so it throws.
                        if (countSheetView.ActualQuantityInStock != totalEnteredQty + traceable)
                            throw new DataException(String.Format("The total stock count does not match to actual {0} vs {1} for item {2}", countSheetView.ActualQuantityInStock, totalEnteredQty, stockItem.Code));
                    }
                }
                catch (Exception ex)
                {
                    // Only the DataException raised for a mismatch cancels the save; any other
                    // error is alerted and the save goes ahead.
                    e.Cancel = ex is DataException;
                    Utils.Alert(ex);
                }
            }

            void OnItemFocused(object sender, ListItemEventArgs e)
            {
                try
                {
                    int index = e.Item;
                    // A negative index leaves the button in its current state.
                    if (index >= 0)
                    {
                        StocktakeCountSheetView itemView = grid.Items[e.Item].DataSource as StocktakeCountSheetView;
                        if (itemView != null)
                        {
                            if (itemView.BinItem.Item.ProductGroup.TraceableType != TraceableTypeEnum.TraceableTypeNone)
                            {
                                traceableItemsButton.Enabled = true;
                            }
                            else
                            {
                                traceableItemsButton.Enabled = false;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Utils.Alert(ex);
                }
            }

            void TraceableItemsButton_Click(object sender, EventArgs e)
            {
                try
                {
                    // Acts on the grid's focused row. If its DataSource is not a
                    // StocktakeCountSheetView, no dialog opens.
                    StocktakeCountSheetView itemView = grid.FocusedItem.DataSource as StocktakeCountSheetView;
                    if (itemView != null)
                    {
                        using (Forms.StockTakeTracebleItemsForm sttForm = new Forms.StockTakeTracebleItemsForm(itemView))
                        {
                            sttForm.ShowDialog();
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
