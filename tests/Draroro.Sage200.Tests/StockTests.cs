using System;
using System.Linq;
using Sage.Accounting.Stock;
using Xunit;
using static Draroro.Sage200.Tests.Screens;

namespace Draroro.Sage200.Tests
{
    public class StockTests
    {
        private static Warehouse NewWarehouse(string name)
        {
            var warehouse = new Warehouse { Name = name };
            warehouse.Update();
            return warehouse;
        }

        private static StockItem NewItem(string code, bool negative = false)
        {
            var group = new ProductGroup { Code = "G" + code, CanItemLevelsGoNegative = negative };
            group.Update();
            var item = new StockItem { Code = code, Name = code, ProductGroup = group };
            item.Update();
            return item;
        }

        private static decimal Level(StockItem item, string warehouse) =>
            item.Warehouses.Cast<WarehouseItem>().Where(w => w.Warehouse.Name == warehouse).Sum(w => w.ConfirmedQtyInStock);

        [Fact]
        public void WarehouseItems_AreCreated_FromAProductGroupAndAFile()
        {
            using (var company = new Company())
            {
                var main = NewWarehouse("Main");
                var bolt = NewItem("BOLT");
                var nut = NewItem("NUT");
                nut.ProductGroup = bolt.ProductGroup;
                nut.Update();
                var washer = NewItem("WASHER");

                var coordinator = new Coordinators.Stock.CreateWarehouseItemsCoordinator(main.Warehouse, 5, 2, 20);
                coordinator.LoadProductGroup(bolt.ProductGroup);
                Assert.Empty(coordinator.Process());
                Assert.Equal(2, coordinator.Added);
                var holding = bolt.Warehouses.Cast<WarehouseItem>().Single();
                Assert.Equal(new[] { 5m, 2m, 20m }, new[] { holding.ReorderLevel, holding.MinimumLevel, holding.MaximumLevel });
                Assert.Equal("Default", holding.Bins.First.BinName);

                string file = System.IO.Path.Combine(company.Folder, "items.csv");
                System.IO.File.WriteAllLines(file, new[] { "Item,Reorder", "WASHER,7", "NUT" });
                coordinator.LoadFile(file);
                Assert.Empty(coordinator.Process());
                Assert.Equal(1, coordinator.Added);
                Assert.Equal(1, coordinator.AlreadyInWarehouse);
                Assert.Equal(7, washer.Warehouses.Cast<WarehouseItem>().Single().ReorderLevel);
            }
        }

        [Fact]
        public void StockHelper_GoodsIn_WriteOff_Transfer_And_Levels()
        {
            using (new Company())
            {
                var north = NewWarehouse("North");
                var south = NewWarehouse("South");
                var item = NewItem("BOLT");
                new WriteOffCategory { Name = "Damaged" }.Update();

                Helpers.Stock.AddStock(north, item, "GRN1", "", 10, 2m, default);
                var holding = item.Warehouses.Cast<WarehouseItem>().Single();
                Assert.Equal(10, holding.ConfirmedQtyInStock);

                Assert.Equal(2m, Helpers.Stock.StockWriteOff(holding, 3, "WO1"));
                Assert.Equal(7, Level(item, "North"));
                using (new Sage.ObjectStore.PersistentObjectTransaction())
                    Assert.Throws<ApplicationException>(() => Helpers.Stock.StockWriteOff(holding, 8, "WO2"));

                var to = item.AddLocation("Main", south);
                Helpers.Stock.TransferStock(DateTime.Today, "TR1", "", holding.Bins.First, to, 4, null);
                Assert.Equal(3, Level(item, "North"));
                Assert.Equal(4, Level(item, "South"));

                new InternalArea { Name = "Workshop" }.Update();
                holding = item.Warehouses.Cast<WarehouseItem>().Single(w => w.Warehouse.Name == "North");
                Assert.Throws<ApplicationException>(() => Helpers.Stock.InternalAllocation(holding, "Workshop", 5, "IA1", ""));
                Assert.Equal(0, item.Warehouses.Cast<WarehouseItem>().Sum(w => w.QuantityAllocatedStock));
            }
        }

        [Fact]
        public void Transfer_GoesThroughTransit_AndIsFinished()
        {
            using (new Company())
            {
                var from = NewWarehouse("Depot");
                var transit = NewWarehouse("Van");
                var to = NewWarehouse("Shop");
                var item = NewItem("NUT");
                Helpers.Stock.AddStock(from, item, "GRN", "", 5, 1m, default);
                using (var setup = new Forms.Stock.StockTransferSettingsForm())
                {
                    // The transfer settings screen's own handlers, behind its licence check
                    Handle(setup, "StockTransferSettingsForm_Load");
                    ((System.Windows.Forms.CheckBox)setup.Controls.Find("useTransLocCheckBox", true)[0]).Checked = true;
                    ((System.Windows.Forms.CheckBox)setup.Controls.Find("createBinsOnTheFlyCheckBox", true)[0]).Checked = true;
                    ((Sage.MMS.Controls.WarehousesLookup)setup.Controls.Find("transferLocation", true)[0]).Warehouse = transit;
                    Handle(setup, "buttonOK_Click");
                }
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();

                var transfer = new QUAVONEXStockTransfer { TransferNumber = settings.GetNextTransferNumber(), Reference2 = "R", TransferDate = DateTime.Today, UseTransferLocation = true };
                transfer.SourceLocation = from;
                transfer.TransferLocation = transit;
                transfer.DestinationLocation = to;
                transfer.Update();
                var line = new QUAVONEXStockTransferItem { Quantity = 2 };
                line.QUAVONEXStockTransfer = transfer;
                line.StockItem = item;
                line.SourceBinItem = item.Warehouses.Cast<WarehouseItem>().Single().Bins.First;
                line.Update();

                transfer.Validate();
                transfer.Transfer();
                Assert.Equal((int)StockTransferStatusEnum.Transit, transfer.TransferStatus);
                Assert.Equal(3, Level(item, "Depot"));
                Assert.Equal(2, Level(item, "Van"));

                using (var transitList = new Forms.Stock.StockTransferTransitListForm())
                {
                    // Finished from the in-transit list's own handlers
                    Handle(transitList, "StockTransferTransitListForm_Load");
                    var list = (Sage.ObjectStore.Controls.List)transitList.Controls.Find("list1", true)[0];
                    Assert.Equal(1, list.Items.Count);
                    list.Items[0].Focused = true;
                    Answering(() => Handle(transitList, "btn_openPrintDialog_Click"));
                    Assert.Equal(0, list.Items.Count);
                }
                transfer.Read();
                Assert.Equal((int)StockTransferStatusEnum.Complete, transfer.TransferStatus);
                Assert.Equal(0, Level(item, "Van"));
                Assert.Equal(2, Level(item, "Shop"));
            }
        }

        [Fact]
        public void TwoTransfers_EnteredOneAfterTheOther_KeepTheirOwnLines()
        {
            using (new Company())
            {
                var from = NewWarehouse("Depot");
                var to = NewWarehouse("Shop");
                var item = NewItem("NUT");
                Helpers.Stock.AddStock(from, item, "GRN", "", 5, 1m, default);
                var source = item.Warehouses.Cast<WarehouseItem>().Single().Bins.First;
                var destination = item.AddLocation("Main", to);

                foreach (var (reference, quantity) in new[] { ("A", 1m), ("B", 2m) })
                    using (var form = new Forms.Stock.StockTransferForm(new QUAVONEXStockTransfer()))
                    {
                        // The transfer screen's own handlers, behind its licence check; a line added as its grid adds one
                        Handle(form, "StockTransferForm_Load");
                        Field<Sage.MMS.Controls.WarehousesLookup>(form, "srcTransferWarehouse").Warehouse = from;
                        Field<Sage.MMS.Controls.WarehousesLookup>(form, "toTransferWarehouse").Warehouse = to;
                        Field<Sage.ObjectStore.Controls.DatePicker>(form, "TransferDateDatePicker").Date = DateTime.Today;
                        Field<Sage.ObjectStore.Controls.MaskedTextBox>(form, "edtReference").Text = reference;
                        var line = (QUAVONEXStockTransferItem)Field<QUAVONEXStockTransferItems>(form, "m_Lines").AddNew();
                        line.StockItem = item;
                        line.SourceBinItem = source;
                        line.DestinationBinItem = destination;
                        line.Quantity = quantity;
                        Answering(() => Handle(form, "btnPost_Click"));
                    }

                var transfers = new QUAVONEXStockTransfers();
                transfers.Find();
                Assert.Equal(new[] { 1, 1 }, transfers.Cast<QUAVONEXStockTransfer>().Select(t => t.QUAVONEXStockTransferItems.Count));
                Assert.Equal(2, Level(item, "Depot"));
                Assert.Equal(3, Level(item, "Shop"));
            }
        }

        [Fact]
        public void NewBins_FromCsv_AreCreated_WithTheStockMoved()
        {
            using (var company = new Company())
            using (var form = new Forms.Stock.ImportNewBinsForm())
            {
                var main = NewWarehouse("Main");
                var item = NewItem("WASHER");
                Helpers.Stock.AddStock(main, item, "GRN", "", 6, 1m, default);
                string file = System.IO.Path.Combine(company.Folder, "bins.csv");
                System.IO.File.WriteAllLines(file, new[] { "WASHER,A-01", "UNKNOWN,B-01" });

                // The screen's own handlers, behind its licence check
                form.Controls.Find("textBoxFileLocation", true)[0].Text = file;
                Handle(form, "Load");
                var list = (Sage.ObjectStore.Controls.List)form.Controls.Find("listItems", true)[0];
                Assert.Equal(1, list.Items.Count);
                var cells = ((System.Windows.Forms.ListViewItem)list.Items[0]).SubItems;
                Assert.Equal(new[] { "WASHER", "A-01" }, new[] { cells[0].Text, cells[4].Text });
                var answered = Answering(() => Handle(form, "Add"));

                Assert.Contains("All the Stock Transfer Bins were added successfully.", answered);
                var holding = item.Warehouses.Cast<WarehouseItem>().Single();
                Assert.Equal(6, holding.Bins.Cast<BinItem>().Single(b => b.BinName == "A-01").ConfirmedQtyInStock);
                Assert.Equal(6, holding.ConfirmedQtyInStock);
            }
        }

        [Fact]
        public void WarehouseFreeStock_IsWrittenOff()
        {
            using (new Company())
            using (var form = new Forms.Stock.WriteOffWarehouseForm())
            {
                var main = NewWarehouse("Main");
                var other = NewWarehouse("Other");
                var bolt = NewItem("BOLT");
                var nut = NewItem("NUT");
                var category = new WriteOffCategory { Name = "Damaged" };
                category.Update();
                Helpers.Stock.AddStock(main, bolt, "GRN", "", 4, 1m, default);
                Helpers.Stock.AddStock(main, nut, "GRN", "", 3, 1m, default);
                Helpers.Stock.AddStock(other, nut, "GRN", "", 9, 1m, default);
                Helpers.Stock.AddStockItemToWarehouse(NewItem("EMPTY").Item, main.Warehouse, 0, 0, 0);

                // The screen's own handlers, behind its licence check
                ((Sage.MMS.Controls.WarehousesLookup)form.Controls.Find("warehouseLookup", true)[0]).Warehouse = main;
                Handle(form, "Form_Warehouse_Changed");
                Assert.Equal(2, ((Sage.ObjectStore.Controls.Grid)form.Controls.Find("grid", true)[0]).Items.Count);
                Handle(form, "CheckAll_Click");
                ((Sage.MMS.Controls.WriteOffCategoriesLookup)form.Controls.Find("writeOffCategoryLookup", true)[0]).WriteOffCategory = category;
                form.Controls.Find("txtReference", true)[0].Text = "CLEAR";
                var answered = Answering(() => Handle(form, "OK_Click"));

                Assert.Contains(answered, t => t?.StartsWith("Successfully wrote-off 2 Stock Item(s)") == true);
                Assert.Equal(0, Level(bolt, "Main"));
                Assert.Equal(0, Level(nut, "Main"));
                Assert.Equal(9, Level(nut, "Other"));
            }
        }

        /// <summary>Runs <paramref name="act"/>, answering Yes to each message box it shows (or closing it); their messages.</summary>
        private static System.Collections.Generic.List<string> Answering(Action act)
        {
            var messages = new System.Collections.Generic.List<string>();
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (o, e) =>
            {
                foreach (var box in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    var controls = box.Controls.Cast<System.Windows.Forms.Control>().ToList();
                    messages.Add((string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(box));
                    var yes = controls.OfType<System.Windows.Forms.Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                    if (yes != null) yes.PerformClick(); else box.Close();
                }
            };
            timer.Start();
            try { act(); } finally { timer.Stop(); }
            return messages;
        }

        [Fact]
        public void Screens_open_and_licensed_ones_close_with_the_licence_refusal()
        {
            using (new Company())
            {
                var open = new System.Windows.Forms.Form[] { new Forms.SOP.RecalculateMultipleOrdersForm(), new Forms.SOP.ResetLineVatCodesToCustomerVatCodesForm(), new Forms.SOP.CancelMultipleOrdersForm(),
                    new Forms.SOP.ClearAndRecalcuateOrderLinePricesForm(), new Forms.LogViewerForm("Log"), new Forms.GenericErrorListForm(new System.Collections.Generic.List<Models.GenericError>()), new Forms.ProgressForm("Working") };
                Assert.Empty(Show(open));
                Assert.All(open, f => { Assert.True(f.Visible); f.Dispose(); });
                var addons = new Coordinators.Addons.AddonUpdateCoordinator(null);
                foreach (var screen in new Licensing.BaseLicensedForm[] { new Forms.Stock.WriteOffWarehouseForm(), new Forms.Stock.ImportNewBinsForm(), new Forms.Stock.StockTransferForm(new QUAVONEXStockTransfer()),
                    new Forms.Stock.StockTransferTransitListForm(), new Forms.Stock.StockTransferSettingsForm(), new Forms.Stock.CreateStockItemsInWarehouseForm(),
                    new Forms.SOP.CompleteOutsandingSalesOrdersForm(), new Forms.SOP.ImportStockAllocationsForm(), new Forms.SOP.ImportSalesOrderLineDeletionsForm(), new Forms.POP.OptionsForm(),
                    new Forms.PurgeLogsForm(), new Forms.OptionsForm(), new Forms.SystemManager.ImportAnalysisCodeValuesForm(), new Forms.SystemManager.AnalysisCodeOptionsForm(), new Forms.SalesLedger.BalanceLedgerForm(),
                    new Forms.Addons.UpdateAddonsForm(addons, new System.Collections.Generic.List<Models.AddonUpdateCandidate>(), "."), new Forms.Addons.UpdateDatabasesForm(addons, new System.Collections.Generic.List<Models.AdminCompany>()) })
                {
                    using (screen)
                    {
                        var seen = Dismissing(screen.Show);
                        Assert.Contains(seen, t => t.EndsWith(": Draroro License"));
                        Assert.DoesNotContain(seen, t => t.Contains("Oops"));
                        Assert.False(screen.Visible);
                    }
                }
            }
        }

        [Fact]
        public void StockTake_AddsAnItemInANewBin_ToTheCountSheet()
        {
            using (new Company())
            using (var screen = new System.Windows.Forms.Form())
            {
                var main = NewWarehouse("Main");
                var bolt = NewItem("BOLT");
                var nut = NewItem("NUT");
                Helpers.Stock.AddStock(main, bolt, "GRN", "", 4, 1m, default);
                var stocktake = new Stocktake { StocktakeName = "ST1", WarehouseDbKey = main.Warehouse };
                stocktake.Update();
                var counted = new StocktakeItem { Stocktake = stocktake, Details = "Default", Selected = true };
                counted.Update();
                new Sage.Accounting.PersistentStocktakeLiveBinItem { StocktakeDbKey = stocktake.Stocktake, StocktakeItemDbKey = counted.StocktakeItem, BinItem = bolt.Warehouses.Cast<WarehouseItem>().Single().Bins.First.BinItem }.Update();
                stocktake.BuildCountSheetItems();

                // Sage's Enter Stock Take Values screen: its explorer buttons and the count sheet grid
                var sheet = new Sage.Accounting.Stock.Views.StocktakeCountSheetViews();
                sheet.Query.Filters.Add(new Sage.ObjectStore.Filter("StocktakeDbKey", stocktake.Stocktake));
                var grid = new Sage.ObjectStore.Controls.Grid { Name = "gridItemResults", DataSource = sheet };
                screen.Controls.Add(new Sage.Common.Controls.ControlPanel { Name = "btnEnterValuesExplorers" });
                screen.Controls.Add(grid);
                new Customisations.Stock.EnterStockTakeValues(new Sage.Common.Amendability.AmendableForm(screen));
                screen.Show();

                var fill = new System.Windows.Forms.Timer { Interval = 100 };
                fill.Tick += (o, e) =>
                {
                    var dialog = System.Windows.Forms.Application.OpenForms.OfType<Forms.StockTakeAddItemBinForm>().FirstOrDefault();
                    if (dialog == null) return;
                    ((Sage.MMS.Controls.WarehouseStockItemLookup)dialog.Controls.Find("stockItemLookup", true)[0]).StockItem = nut;
                    dialog.Controls.Find("textBin", true)[0].Text = "B-2";
                    ((System.Windows.Forms.Button)dialog.Controls.Find("buttonOK", true)[0]).PerformClick();
                };
                fill.Start();
                ((System.Windows.Forms.Button)screen.Controls.Find("buttonAddItemBin", true)[0]).PerformClick();
                fill.Stop();

                var lines = sheet.Cast<Sage.Accounting.Stock.Views.StocktakeCountSheetView>().ToList();
                Assert.Equal(2, lines.Count);
                Assert.Contains(lines, l => l.BinItem.BinName == "B-2" && l.StockItemDbKey == nut.Item);
                using (var traceable = new Forms.StockTakeTracebleItemsForm(lines[0]))
                {
                    traceable.Show();
                    Assert.True(traceable.Visible);
                }
                var counts = new StocktakeItems();
                counts.Find();
                Assert.Equal(new[] { "Default", "B-2" }, counts.Cast<StocktakeItem>().Select(t => t.Details));
            }
        }
    }
}
