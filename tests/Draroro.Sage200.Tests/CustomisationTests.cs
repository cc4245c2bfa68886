using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Draroro.Sage200.Coordinators.SystemManager;
using Sage.Accounting.Common;
using Xunit;

namespace Draroro.Sage200.Tests
{
    /// <summary>The add-on's changes to Sage's own screens, as the desktop makes them: MMS.exe starts the Initiator in a
    /// domain of its own, where a Sage screen stand-in is then opened and FormController hands it to the handlers.</summary>
    public class CustomisationTests
    {
        /// <summary>Runs MMS.exe (the Initiator) in its own domain, then Screen there; Screen's "result" comes back.</summary>
        private static object Desktop(Company Company, CrossAppDomainDelegate Screen)
        {
            // Set because MMS.exe starts the add-on's log, which writes to this folder.
            QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
            settings.LoggingFolder = Path.Combine(Company.Folder, "Logs");
            settings.Update();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Not unloaded: Mono's WinForms does not survive unloading a domain that has shown forms.
            AppDomain desktop = AppDomain.CreateDomain("MMS", null, new AppDomainSetup { ApplicationBase = folder });
            // The Initiator must exit with 0 before any screen is opened in its domain.
            Assert.Equal(0, desktop.ExecuteAssembly(Path.Combine(folder, "MMS.exe"), new[] { "-db:Test" }));
            // An application domain has its own statics, so the logon made in the test domain does
            // not reach this one; it logs on to Test again here.
            desktop.DoCallBack(() =>
            {
                var application = new Sage.Accounting.Application();
                application.Connect();
                application.ActiveCompany = application.Companies.Single(c => c.Name == "Test");
            });
            // A cross-domain delegate returns nothing, so Screen hands its value back through
            // domain data set by Result.
            desktop.DoCallBack(Screen);
            return desktop.GetData("result");
        }

        private static void Result(object Value) => AppDomain.CurrentDomain.SetData("result", Value);

        private static T Find<T>(Control Screen, string Name) where T : Control => (T)Screen.Controls.Find(Name, true).Single();

        /// <summary>
        /// Invokes the protected OnXxx method by reflection, as the control does when the event
        /// happens for real.
        /// </summary>
        private static void Raise(Control Control, string Method, EventArgs E) => typeof(Control).GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Control, new object[] { E });

        /// <summary>Runs Action while answering the message boxes it shows; the first box's text.</summary>
        private static string Answer(DialogResult Answer, Action Action)
        {
            string text = null;
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box == null) return;
                // Only the first box's text is kept; later boxes are still answered.
                text = text ?? (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                // Setting DialogResult closes the modal box, which returns control to Action.
                box.DialogResult = Answer;
            };
            timer.Start();
            Action();
            timer.Stop();
            return text;
        }

        private static AnalysisCode Code(string Name, string ClassName, int Slot, params string[] Values)
        {
            var code = new AnalysisCode { Name = Name };
            code.Update();
            foreach (string value in Values) new AnalysisCodeValue { AnalysisCodeDbKey = code.AnalysisCode, Value = value }.Update();
            new AnalysisCodeMapping { FriendlyClassName = ClassName, AnalysisCodeDbKey = code.AnalysisCode, SlotIndex = Slot }.Update();
            return code;
        }

        [Fact]
        public void SalesOrder_AnalysisCodeWithASubscription_IsAHyperlinkThatInvokesIt()
        {
            using (var company = new Company())
            {
                Code("Channel", "SOP Document", 1, "Web");
                Assert.Equal("True True True", Desktop(company, () =>
                {
                    var mappings = new AnalysisCodeMappingCollection();
                    mappings.Find();
                    var clicked = new List<object>();
                    // The subscription is keyed by the mapping's DbKey. A click passes it the
                    // object bound to the screen.
                    Messaging.Subscribe(new Models.AnalysisCodeClickSubscription(((AnalysisCodeMapping)mappings.First).AnalysisCodeMappingDbKey, new Action<object>(clicked.Add)));
                    using (var screen = new Sage.MMS.SOP.AmendOrderDetailsForm())
                    {
                        var order = new Sage.Accounting.SOP.SOPOrder();
                        // The order goes second, after a placeholder object, as on the other order
                        // screens here.
                        screen.BoundObjects.Add(new object());
                        screen.BoundObjects.Add(order);
                        screen.Show();
                        Application.DoEvents();
                        var grid = (Sage.ObjectStore.Controls.Grid)Find<Control>(screen, "AnalysisCodeEntity").Controls[0];
                        var cell = ((ListViewItem)grid.Items[0]).SubItems[1].Bounds;
                        // A left click 2 pixels inside the cell at row 0, column 1.
                        typeof(Sage.ObjectStore.Controls.Grid).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + 2, cell.Y + 2, 0) });
                        // Three Trues: the column is a hyperlink, the cell shows its link, and the
                        // subscriber got this screen's order.
                        Result(grid.Columns[1].Hyperlink + " " + grid.Items[0].SubItems[1].HyperlinkVisible + " " + (clicked.SingleOrDefault() == order));
                    }
                }));
            }
        }

        [Fact]
        public void ArchiveSopHistory_PublishesEachOrderBeforeSageArchives()
        {
            using (var company = new Company())
            {
                // SO1, dated 2020, falls before the 2025 cut-off; SO2, dated 2026, does not. So
                // only SO1 should be published.
                var old = new Sage.Accounting.SOP.SOPOrder { DocumentNo = "SO1", DocumentDate = new DateTime(2020, 1, 1) };
                old.Update();
                new Sage.Accounting.SOP.SOPOrder { DocumentNo = "SO2", DocumentDate = new DateTime(2026, 1, 1) }.Update();
                Assert.Equal(new[] { (long)old.SOPOrderReturn }, (long[])Desktop(company, () =>
                {
                    var archived = new List<long>();
                    Sage.Common.Messaging.MessageService.GetInstance().Subscribe(Models.Messaging.Archiving.MessageSource.SOPOrderReturnArchiving, (s, e) =>
                    {
                        // The sender of the archiving message is the order's DbKey.
                        archived.Add((long)(Sage.Common.Data.DbKey)s);
                        return new Sage.Common.Messaging.Response(Sage.Common.Messaging.ResponseArgs.Empty);
                    });
                    using (var screen = new Sage.MMS.SOP.ArchiveSOPHistoryForm())
                    {
                        bool sageArchived = false;
                        screen.Show();
                        Find<Sage.ObjectStore.Controls.DatePicker>(screen, "Date").Date = new DateTime(2025, 1, 1);
                        var archive = Find<Sage.Common.Controls.Button>(screen, "BtnArchive");
                        // Attached after Show, so it runs after the handlers already on the button
                        // and marks that the click has got through them.
                        archive.Click += (s, e) => sageArchived = true;
                        Answer(DialogResult.Yes, archive.PerformClick);
                        // Waits at most 100 × 20 ms = 2 seconds.
                        for (int i = 0; i < 100 && !sageArchived; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                        // null fails the assertion if the archive click never finished.
                        Result(sageArchived ? archived.ToArray() : null);
                    }
                }));
            }
        }

        [Fact]
        public void SopOrderLine_ShowsTheSidePanelWhileAStandardItemIsChosen()
        {
            using (var company = new Company())
            {
                Assert.Equal("True False", Desktop(company, () =>
                {
                    // Registers a panel named stockLevels for this screen type. The test looks for
                    // it inside draroroSidePanel.
                    SidePanelController.Register(typeof(Sage.MMS.SOP.SOPOrderLine), "stockLevels", () => new Label { Text = "Stock levels", Width = 200 });
                    using (var screen = new Sage.MMS.SOP.SOPOrderLine())
                    {
                        screen.Show();
                        var panel = Find<Panel>(screen, "draroroSidePanel");
                        bool shown = panel.Visible && panel.Controls.Find("stockLevels", true).Length == 1;
                        // Choosing free text in place of a standard item hides the panel again,
                        // giving "True False".
                        Find<RadioButton>(screen, "freeTextRadioButton").Checked = true;
                        Result(shown + " " + panel.Visible);
                    }
                }));
            }
        }

        [Fact]
        public void PopOrderLine_LandedCostPerUnit_IsTotalledAndSavedOnTheLine()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.POPEnableLandedCosts = true;
                settings.Update();
                var line = new Sage.Accounting.POP.POPOrderReturnLine { LineType = Sage.Accounting.OrderProcessing.LineTypeEnum.EnumLineTypeStandard, LineQuantity = 4, ReceiptReturnQuantity = 4, LineTotalValue = 40m };
                line.Update();
                Assert.Equal("6.0 True", Desktop(company, () =>
                {
                    var received = new Sage.Accounting.POP.POPOrderReturnLine();
                    received.Read(new Sage.Common.Data.DbKey((long)new Sage.Accounting.POP.POPOrderReturnLines().Cast<Sage.Accounting.POP.POPOrderReturnLine>().Single().POPOrderReturnLine));
                    using (var screen = new Sage.MMS.POP.MaintainOrderLineForm())
                    {
                        screen.BoundObjects.Add(received);
                        screen.Show();
                        // Index 2 is the per-unit type: 1.5 per unit × 4 received gives a total of
                        // 6.0. The line stores the 1.5.
                        Find<ComboBox>(screen, "ddlLandCostType").SelectedIndex = 2;
                        var cost = Find<TextBox>(screen, "txtLandCosts");
                        cost.Text = "1.5";
                        // The total is recalculated when the box is left.
                        Raise(cost, "OnLeave", EventArgs.Empty);
                        Result(Find<TextBox>(screen, "txtTotalLandCost").Text + " " + screen.Save());
                    }
                }));
                // Read again in the test domain, after the desktop domain saved it.
                line.Read();
                Assert.Equal(1.5m, line.LandedCostsValue);
            }
        }

        [Fact]
        public void CustomerAnalysisCodes_ValuesAreLimitedToTheParentValueChosen()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.EnableAnalysisCodeHierarchy = true;
                settings.Update();
                AnalysisCode region = Code("Region", "Customer", 1, "North", "South");
                AnalysisCode town = Code("Town", "Customer", 2, "Leeds", "Bristol");
                AnalysisCodeValue Value(AnalysisCode code, string text) => code.Values.Cast<AnalysisCodeValue>().Single(v => v.Value == text);
                // Town's parent is Region: Leeds hangs under North and Bristol under South.
                AnalysisCodeHierarchy.Reconcile(null, new Dictionary<AnalysisCode, AnalysisCode> { [town] = region }, new Dictionary<AnalysisCodeValue, AnalysisCodeHierarchy.PendingValue>
                {
                    [Value(town, "Leeds")] = new AnalysisCodeHierarchy.PendingValue { ParentSet = true, Parent = Value(region, "North") },
                    [Value(town, "Bristol")] = new AnalysisCodeHierarchy.PendingValue { ParentSet = true, Parent = Value(region, "South") },
                });
                Assert.Equal("Leeds", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.SalesLedger.MaintainCustomerAccountForm())
                    {
                        screen.Show();
                        Application.DoEvents();
                        var grid = (Sage.ObjectStore.Controls.Grid)Find<Control>(screen, "analysisCodeEntityInputControl").Controls[0];
                        var lookup = (Sage.ObjectStore.Controls.GridColumn)grid.Columns[1];
                        grid.EditCell(0, 1);
                        lookup.Control.Text = "North";
                        Raise(lookup.Control, "OnLeave", EventArgs.Empty);
                        // Row 1 is Town. After North was chosen for Region in row 0, its lookup
                        // lists only Leeds.
                        grid.EditCell(1, 1);
                        Result(string.Join(",", ((System.Collections.IEnumerable)((Sage.ObjectStore.Controls.PopupListTextBox)lookup.Control).DataSource).Cast<AnalysisCodeValue>().Select(v => v.Value)));
                    }
                }));
            }
        }

        [Fact]
        public void MaintainAnalysisCodes_HasLinkedCodeAndValueColumnsAndAnImportButton()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.EnableAnalysisCodeHierarchy = true;
                settings.Update();
                Code("Region", "Customer", 1, "North");
                Assert.Equal("Linked Code|Linked Value|Import|True", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.SystemManager.MaintainAnalysisCodesForm())
                    {
                        screen.Show();
                        Application.DoEvents();
                        // Import opens ImportAnalysisCodeValuesForm, a licensed form: its work is tested behind the licence check elsewhere.
                        var button = Find<Button>(screen, "importButton");
                        // Column 1 of the codes grid and column 2 of the values grid are the
                        // add-on's linked columns.
                        Result(Find<Sage.ObjectStore.Controls.Grid>(screen, "codesGrid").Columns[1].Caption + "|" + Find<Sage.ObjectStore.Controls.Grid>(screen, "valuesGrid").Columns[2].Caption + "|" + button.Text + "|" + button.Visible);
                    }
                }));
            }
        }

        [Fact]
        public void SalesLedgerInvoice_ShowsTheUrnItWasPostedUnder()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.ShowUrnsAfterPostingValue = (int)ShowURNsEnum.SalesLedgerInvoice;
                settings.Update();
                new Sage.Accounting.SalesLedger.Customer { Reference = "ABC001" }.Update();
                string text = (string)Desktop(company, () =>
                {
                    var customer = new Sage.Accounting.SalesLedger.Customers();
                    customer.Find();
                    using (var screen = new Sage.MMS.SalesLedger.EnterInvoiceForm())
                    {
                        screen.BoundObjects.Add(new Sage.Accounting.SalesLedger.SalesInvoiceInstrument { Trader = (Sage.Accounting.SalesLedger.Customer)customer.First, InstrumentNo = "SI-1", InstrumentDate = new DateTime(2026, 11, 2) });
                        screen.Show();
                        // The text of the box shown after posting is returned.
                        Result(Answer(DialogResult.OK, () => screen.Save()));
                    }
                });
                var posted = new Sage.Accounting.SalesLedger.PostedSalesAccountEntries();
                posted.Find();
                // The single posted entry's URN must be the one the box quoted.
                Assert.Equal("Posting successful with URN " + ((Sage.Accounting.SalesLedger.PostedSalesAccountEntry)posted.First).URN, text);
            }
        }
        [Fact]
        public void EnterStockTakeValues_GetsTheAddItemBinButton()
        {
            using (var company = new Company())
            {
                Assert.Equal("Add Item/Bin...", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.Stock.EnterStockTakeValuesForm())
                    {
                        screen.Show();
                        Result(Find<Button>(screen, "buttonAddItemBin").Text);
                    }
                }));
            }
        }

        /// <summary>Chooses the item of this text on a menu, as a click on it does.</summary>
        private static void Choose(ContextMenuStrip Menu, string Text) => typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Menu, new object[] { new ToolStripItemClickedEventArgs(Menu.Items.Cast<ToolStripItem>().Single(i => i.Text == Text)) });

        private static Sage.Accounting.Stock.Warehouse Warehouse(string Name)
        {
            var warehouse = new Sage.Accounting.Stock.Warehouse { Name = Name };
            warehouse.Update();
            return warehouse;
        }

        [Fact]
        public void WarehouseDetails_SopAndPopDefaultsTicked_AreBothSavedAsTheDefaultWarehouses()
        {
            using (var company = new Company())
            {
                Sage.Accounting.Stock.Warehouse warehouse = Warehouse("North");
                Assert.Equal(true, Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.Stock.WarehouseDetailsForm())
                    {
                        screen.BoundObjects.Add(new Sage.Accounting.Stock.Warehouses().Cast<Sage.Accounting.Stock.Warehouse>().Single());
                        screen.Show();
                        Find<Panel>(screen, "DetailsPanel").Controls.OfType<CheckBox>().Single(c => c.Text == "SOP Default").Checked = true;
                        Find<CheckBox>(screen, "ChkPOPDefaultWarehouse").Checked = true;
                        Result(screen.Save());
                    }
                }));
                Assert.Equal((long)warehouse.Warehouse, (long)QUAVONEXSettings.Fetch().SOPDefaultWarehouseDbKey);
                Assert.Equal((long)warehouse.Warehouse, (long)QUAVONEXSettings.Fetch().POPDefaultWarehouseDbKey);
            }
        }

        /// <summary>Stock take ST1 counting bin Default of Main, which holds 5 each of BOLT's batches SN1 and SN2 (the add-on's
        /// columns on Sage's traceable items name their item and warehouse).</summary>
        private static void TraceableStocktake(Company Company)
        {
            var main = Warehouse("Main");
            var group = new Sage.Accounting.Stock.ProductGroup { Code = "BATCH", TraceableType = Sage.Accounting.Stock.TraceableTypeEnum.TraceableTypeBatch };
            group.Update();
            var bolt = new Sage.Accounting.Stock.StockItem { Code = "BOLT", ProductGroup = group };
            bolt.Update();
            var bin = bolt.AddLocation("Default", main);
            Helpers.Stock.CreateTraceableItem(bolt, "GRN", "", "Main", "Default", "SN1", 5);
            Helpers.Stock.CreateTraceableItem(bolt, "GRN", "", "Main", "Default", "SN2", 5);
            // Adds the add-on's two columns to the traceable items and points each at its own item
            // and at Main.
            Company.Sql("ALTER TABLE TraceableItem ADD COLUMN QUAVONEX_LotItem INTEGER; ALTER TABLE TraceableItem ADD COLUMN QUAVONEX_Warehouse TEXT; UPDATE TraceableItem SET QUAVONEX_LotItem = ItemID, QUAVONEX_Warehouse = 'Main'");
            var stocktake = new Sage.Accounting.Stock.Stocktake { StocktakeName = "ST1", WarehouseDbKey = main.Warehouse };
            stocktake.Update();
            var counted = new Sage.Accounting.Stock.StocktakeItem { Stocktake = stocktake, Details = "Default", Selected = true };
            counted.Update();
            // Ties bin Default to the stock take, so the count sheet gets a line for BOLT.
            new Sage.Accounting.PersistentStocktakeLiveBinItem { StocktakeDbKey = stocktake.Stocktake, StocktakeItemDbKey = counted.StocktakeItem, BinItem = bin.BinItem }.Update();
            stocktake.BuildCountSheetItems();
        }

        /// <summary>Sage's Enter Stock Take Values on the company's stock take, shown, its count sheet line focused.</summary>
        private static Sage.MMS.Stock.EnterStockTakeValuesForm CountSheet()
        {
            var screen = new Sage.MMS.Stock.EnterStockTakeValuesForm();
            var grid = Find<Sage.ObjectStore.Controls.Grid>(screen, "gridItemResults");
            grid.DataSource = new Sage.Accounting.Stock.Views.StocktakeCountSheetViews();
            screen.Show();
            grid.Items[0].Selected = true;
            return screen;
        }

        [Fact]
        public void EnterStockTakeValues_TraceableLineFocused_EnablesTraceableItems()
        {
            using (var company = new Company())
            {
                TraceableStocktake(company);
                Assert.Equal(true, Desktop(company, () =>
                {
                    using (var screen = CountSheet())
                        Result(Find<Button>(screen, "buttonTraceableItems").Enabled);
                }));
            }
        }

        [Fact]
        public void EnterStockTakeValues_TraceableItems_OpensTheLinesBatches()
        {
            using (var company = new Company())
            {
                TraceableStocktake(company);
                Assert.Equal("SN1,SN2", Desktop(company, () =>
                {
                    using (var screen = CountSheet())
                    {
                        string numbers = null;
                        var timer = new Timer { Interval = 50 };
                        timer.Tick += (s, e) =>
                        {
                            var dialog = Application.OpenForms.OfType<Forms.StockTakeTracebleItemsForm>().FirstOrDefault();
                            if (dialog == null) return;
                            numbers = string.Join(",", Find<ListView>(dialog, "listItems").Items.Cast<ListViewItem>().Select(i => i.Text));
                            dialog.Close();
                        };
                        timer.Start();
                        Find<Button>(screen, "buttonTraceableItems").PerformClick();
                        timer.Stop();
                        Result(numbers);
                    }
                }));
            }
        }

        [Fact]
        public void EnterStockTakeValues_SaveWithBatchesNotEntered_IsRefusedAndNotSaved()
        {
            using (var company = new Company())
            {
                TraceableStocktake(company);
                // 7 is entered with no batch counts behind it, so the save is refused and the
                // line's actual quantity stays 0.
                Assert.StartsWith("The total stock count does not match to actual 7 vs", (string)Desktop(company, () =>
                {
                    using (var screen = CountSheet())
                    {
                        var grid = Find<Sage.ObjectStore.Controls.Grid>(screen, "gridItemResults");
                        // Column 2 is the actual quantity counted.
                        var actual = ((Sage.ObjectStore.Controls.GridColumn)grid.Columns[2]).Control;
                        grid.EditCell(0, 2);
                        actual.Text = "7";
                        Raise(actual, "OnLeave", EventArgs.Empty);
                        Result(Answer(DialogResult.OK, () => screen.Save()));
                    }
                }));
                var sheet = new Sage.Accounting.Stock.Views.StocktakeCountSheetViews();
                sheet.Find();
                Assert.Equal(0, sheet.First.ActualQuantityInStock);
            }
        }

        [Fact]
        public void ManageStockTakes_UpdateInventory_PostsTheBatchesCounted()
        {
            using (var company = new Company())
            {
                TraceableStocktake(company);
                var sn1 = new Sage.Accounting.Stock.TraceableItems().Cast<Sage.Accounting.Stock.TraceableItem>().First();
                // SN1 is counted at 4 of the 5 expected. Updating inventory brings its free stock
                // to 4.
                new QUAVONEXStockTakeTraceItem { StocktakeCountSheetItemDbKey = new Sage.Accounting.Stock.StocktakeCountSheetItems().Cast<Sage.Accounting.Stock.StocktakeCountSheetItem>().Single().StocktakeCountShtItem, TraceableItemDbKey = sn1.TraceableItem, IdentificationNo = "SN1", Expected = 5, Actual = 4 }.Update();
                Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.Stock.ManageStockTakesForm())
                    {
                        var list = Find<Sage.ObjectStore.Controls.List>(screen, "StocktakesList");
                        list.DataSource = new Sage.ObjectStore.PersistentObjectCollection { Query = { Owner = new Sage.Accounting.Stock.Stocktake() } };
                        screen.Show();
                        list.Items[0].Selected = true;
                        Answer(DialogResult.Yes, Find<Button>(screen, "buttonUpdateInventory").PerformClick);
                    }
                });
                sn1.Read();
                Assert.Equal(4, sn1.FreeStockAvailable);
            }
        }

        [Fact]
        public void SalesOrderEntry_CustomerChosen_TakesTheSopDefaultWarehouse()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.SOPDefaultWarehouse = Warehouse("North");
                settings.Update();
                new Sage.Accounting.SalesLedger.Customer { Reference = "ABC001", Name = "Abc Ltd" }.Update();
                Assert.Equal("North North", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.SOP.EnterNewOrderFullForm())
                    {
                        var order = new Sage.Accounting.SOP.SOPOrder();
                        screen.BoundObjects.Add(new object());
                        screen.BoundObjects.Add(order);
                        screen.Show();
                        var customer = Find<TextBox>(screen, "CustomerAccRef");
                        // A partial reference, resolved to ABC001 on validation. The warehouse box
                        // and the order must both take North.
                        customer.Text = "ABC";
                        Raise(customer, "OnValidated", EventArgs.Empty);
                        Result(Find<TextBox>(screen, "Warehouse").Text + " " + order.Warehouse.Name);
                    }
                }));
            }
        }

        [Fact]
        public void SalesOrderEntry_OrderDateChanged_IsCopiedToTheLinesWhenAsked()
        {
            using (var company = new Company())
            {
                var order = new Sage.Accounting.SOP.SOPOrder { DocumentNo = "SO1", OrderDate = new DateTime(2026, 1, 1) };
                order.Update();
                var line = new Sage.Accounting.SOP.SOPOrderReturnLine { SOPOrderReturnDbKey = order.SOPOrderReturn, OrderDate = new DateTime(2026, 1, 1) };
                line.Update();
                Assert.Equal("You have changed this field, would you like to copy this change to all Lines?", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.SOP.EnterNewOrderFullForm())
                    {
                        var opened = new Sage.Accounting.SOP.SOPOrder();
                        opened.Read(new Sage.Common.Data.DbKey((long)new Sage.Accounting.SOP.SOPOrders().Cast<Sage.Accounting.SOP.SOPOrder>().Single().SOPOrderReturn));
                        screen.BoundObjects.Add(new object());
                        screen.BoundObjects.Add(opened);
                        screen.Show();
                        // Changing the order date raises the copy question. Yes copies the date to
                        // the line.
                        Result(Answer(DialogResult.Yes, () => Find<Sage.ObjectStore.Controls.DatePicker>(screen, "OrderDate").Date = new DateTime(2026, 2, 3)));
                    }
                }));
                line.Read();
                Assert.Equal(new DateTime(2026, 2, 3), line.OrderDate);
            }
        }

        [Fact]
        public void SalesOrderEntry_SplitSaveButton_SavesTheOrder()
        {
            using (var company = new Company())
            {
                Assert.Equal("Save", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.SOP.EnterNewOrderFullForm())
                    {
                        screen.BoundObjects.Add(new object());
                        screen.BoundObjects.Add(new Sage.Accounting.SOP.SOPOrder { DocumentNo = "SO9" });
                        screen.Show();
                        var split = Find<Panel>(screen, "ButtonPanel1").Controls.OfType<Controls.ContainerSplitButton>().Single();
                        // The split button's own caption is read back: Save here, and Save and
                        // Print on the purchase order screen.
                        Choose(split.ContextMenuStrip, "Save");
                        Result(split.Text);
                    }
                }));
                Assert.Equal("SO9", new Sage.Accounting.SOP.SOPOrders().Cast<Sage.Accounting.SOP.SOPOrder>().Single().DocumentNo);
            }
        }

        [Fact]
        public void PurchaseOrderEntry_SupplierChosen_TakesThePopDefaultWarehouse()
        {
            using (var company = new Company())
            {
                QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
                settings.POPDefaultWarehouse = Warehouse("South");
                settings.Update();
                new Sage.Accounting.PurchaseLedger.Supplier { Reference = "SUP001", Name = "Sup Ltd" }.Update();
                Assert.Equal("South South", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.POP.EnterNewOrderForm())
                    {
                        var order = new Sage.Accounting.POP.POPOrder();
                        screen.BoundObjects.Add(new object());
                        screen.BoundObjects.Add(order);
                        screen.Show();
                        var supplier = Find<TextBox>(screen, "ddlCustomerShortName");
                        supplier.Text = "Sup";
                        Raise(supplier, "OnValidated", EventArgs.Empty);
                        Result(Find<TextBox>(screen, "ddlWarehouse").Text + " " + order.Warehouse.Name);
                    }
                }));
            }
        }

        [Fact]
        public void PurchaseOrderEntry_SplitSaveButton_SavesTheOrder()
        {
            using (var company = new Company())
            {
                Assert.Equal("Save and Print", Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.POP.EnterNewOrderForm())
                    {
                        screen.BoundObjects.Add(new object());
                        screen.BoundObjects.Add(new Sage.Accounting.POP.POPOrder { DocumentNo = "PO9" });
                        screen.Show();
                        var split = Find<Panel>(screen, "ctlButtons").Controls.OfType<Controls.ContainerSplitButton>().Single();
                        Choose(split.ContextMenuStrip, "Save");
                        Result(split.Text);
                    }
                }));
                Assert.Equal("PO9", new Sage.Accounting.POP.POPOrders().Cast<Sage.Accounting.POP.POPOrder>().Single().DocumentNo);
            }
        }

        [Fact]
        public void PurchaseOrderEntry_RequestedDateChanged_IsGivenToTheLinesWhenAsked()
        {
            using (var company = new Company())
            {
                var order = new Sage.Accounting.POP.POPOrder { DocumentNo = "PO1", RequestedDeliveryDate = new DateTime(2026, 1, 1) };
                order.Update();
                var line = new Sage.Accounting.POP.POPOrderReturnLine { POPOrderReturnDbKey = order.POPOrderReturn, LineQuantity = 5 };
                line.Update();
                Desktop(company, () =>
                {
                    using (var screen = new Sage.MMS.POP.EnterNewOrderForm())
                    {
                        var opened = new Sage.Accounting.POP.POPOrder();
                        opened.Read(new Sage.Common.Data.DbKey((long)new Sage.Accounting.POP.POPOrders().Cast<Sage.Accounting.POP.POPOrder>().Single().POPOrderReturn));
                        screen.BoundObjects.Add(new object());
                        screen.BoundObjects.Add(opened);
                        screen.Show();
                        Answer(DialogResult.Yes, () => Find<Sage.ObjectStore.Controls.DatePicker>(screen, "dtpReqDelDate").Date = new DateTime(2026, 3, 4));
                    }
                });
                Sage.Accounting.POP.RequestedDeliveryDate date = line.RequestedDeliveryDates.First;
                // The line gets one requested-date row, carrying the new date and the line's full
                // quantity of 5.
                Assert.Equal(new DateTime(2026, 3, 4) + " 5", date.DeliveryDate + " " + date.Quantity.ToString("0"));
            }
        }
    }
}
