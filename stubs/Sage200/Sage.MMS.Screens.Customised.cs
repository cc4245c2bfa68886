// Stands in for Sage 200: what the add-on's customisations of Sage's own screens look up on them (Sage.MMS.* screens'
// named controls and bound objects) and the pieces of Sage's controls and business objects they use.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Sage.Common.Collections
{
    /// <summary>The business objects a Sage screen is bound to.</summary>
    public class BoundObjectCollection : System.Collections.ArrayList { }
}

namespace Sage.Common.Controls
{
    public class Splitter : System.Windows.Forms.Splitter { public bool UseThemes { get; set; } }

    /// <summary>Names the row of a list an event is about.</summary>
    public class ItemUpdateEventArgs : EventArgs
    {
        public ItemUpdateEventArgs(ListItem item) { Item = item; }
        public ListItem Item { get; }
    }

    public delegate void ItemUpdateEventHandler(object sender, ItemUpdateEventArgs e);

    /// <summary>The cell of a grid about to be edited and the control that will edit it.</summary>
    public class BeforeShowControlEventArgs : EventArgs
    {
        public ListSubItem SubItem { get; set; }
        public Control Control { get; set; }
    }

    public delegate void BeforeShowControlEventHandler(object sender, BeforeShowControlEventArgs e);

    /// <summary>The cell (row Item, column SubItem) whose value changed; cancelling puts the old value back.</summary>
    public class ListItemCancelEventArgs : CancelEventArgs
    {
        public ListItemCancelEventArgs(int item, int subItem) { Item = item; SubItem = subItem; }
        public int Item { get; }
        public int SubItem { get; }
    }

    public delegate void ValueChangedEventHandler(object sender, ListItemCancelEventArgs e, object originalValue);
}

namespace Sage.ObjectStore.Controls
{
    public class ComboBox : Sage.Common.Controls.ComboBox { }
}

namespace Sage.Common.UI
{
    public static class SageControlColour
    {
        public static readonly System.Drawing.Color ErrorBackColour = System.Drawing.Color.MistyRose;
        public static readonly System.Drawing.Color ErrorForeColour = System.Drawing.Color.DarkRed;
    }
}

namespace Sage.ObjectStore
{
    public enum ValidationSeverity { None, Information, Warning, Error }
}

namespace Sage.Accounting.Common
{
    public enum CanAmendValueEnum { True, False }

    /// <summary>One row of a screen's analysis code entry: a mapped code and the value chosen for it.</summary>
    public class AnalysisCodeEntityInput : Sage.Common.DataAccess.BusinessObject
    {
        public override string GetFieldMessage(string field) => FieldMessages.TryGetValue(field, out string message) ? message : null;

        public AnalysisCodeMapping AnalysisCodeMapping { get; set; }
        public AnalysisCodeValue AnalysisCodeValue { get; set; }
        public CanAmendValueEnum CanAmendValue { get; set; }

        /// <summary>The messages set against the row's fields (none: no message).</summary>
        public System.Collections.Generic.Dictionary<string, string> FieldMessages { get; } = new System.Collections.Generic.Dictionary<string, string>();

        public void SetFieldMessage(string field, string message, Sage.ObjectStore.ValidationSeverity severity)
        {
            if (severity == Sage.ObjectStore.ValidationSeverity.None) FieldMessages.Remove(field);
            else FieldMessages[field] = message;
        }
    }
}

namespace Sage.Accounting.Common.Forms.Controls
{
    /// <summary>Chooses a value of an analysis code (of its DataSource, else all the code's values).</summary>
    public class PopupListTextBox : Sage.ObjectStore.Controls.PopupListTextBox { }

    public class AnalysisCodeValueLookup : PopupListTextBox
    {
        public Sage.Accounting.Common.AnalysisCode AnalysisCode { get; set; }
        public bool ShowNewValueButton { get; set; } = true;
    }
}

namespace Sage.Accounting.Common.Forms
{
    /// <summary>
    /// Sage's analysis code entry on a record's screen: a grid (its first control) with a row per code mapped to the
    /// screen's class of record (code name, value); the value cell is edited with an AnalysisCodeValueLookup and the
    /// value typed becomes the row's AnalysisCodeValue.
    /// </summary>
    public class AnalysisCodeEntityInputControl : UserControl
    {
        private readonly Sage.ObjectStore.Controls.Grid _grid = new Sage.ObjectStore.Controls.Grid { Name = "grid", Dock = DockStyle.Fill };

        public AnalysisCodeEntityInputControl()
        {
            _grid.Columns.Add(new Sage.ObjectStore.Controls.GridColumn { Caption = "Analysis code", DisplayMember = "AnalysisCodeMapping.AnalysisCode.Name", Width = 150 });
            _grid.Columns.Add(new Sage.ObjectStore.Controls.GridColumn { Caption = "Value", DisplayMember = "AnalysisCodeValue.Value", ValueMember = "AnalysisCodeValue", Width = 150, Control = new Sage.Accounting.Common.Forms.Controls.AnalysisCodeValueLookup { Visible = false } });
            _grid.ValueChanged += (s, e, old) =>
            {
                var row = (AnalysisCodeEntityInput)_grid.Items[e.Item].DataSource;
                row.AnalysisCodeValue = row.AnalysisCodeMapping.AnalysisCode.Values.Cast<AnalysisCodeValue>().FirstOrDefault(v => v.Value == (string)_grid.Items[e.Item].SubItems[e.SubItem].Value);
            };
            Controls.Add(_grid);
        }

        /// <summary>Shows a row for each code mapped to this class of record (FriendlyClassName, e.g. "SOP Document"); slots with no code show none.</summary>
        public void Show(string friendlyClassName)
        {
            _grid.DataSource = Sage.Accounting.Common.Factories.AnalysisCodeMappingCollectionFactory.Factory.FetchForClass(friendlyClassName)
                .Cast<AnalysisCodeMapping>().Where(m => !m.AnalysisCodeDbKey.IsNull).Select(m => new AnalysisCodeEntityInput { AnalysisCodeMapping = m }).ToList();
        }
    }

    public class SOPAnalysisCodeEntityInputControl : AnalysisCodeEntityInputControl { }
}

namespace Sage.MMS.Controls
{
    using Sage.Accounting.PurchaseLedger;
    using Sage.Accounting.SalesLedger;

    public class CustomerLookup : TextBox { public event EventHandler CustomerSelected; }
    public class SupplierLookup : TextBox { public event EventHandler SupplierSelected; }
    public class StockLookup : TextBox { public event EventHandler StockItemSelected; }

    public class CustomerAccRefLookupItemSelectedEventArgs : EventArgs { public Customer SelectedCustomer { get; set; } }
    public class CustomerShortNameLookupItemSelectedEventArgs : EventArgs { public Customer SelectedCustomer { get; set; } }
    public class CustomerPostCodeLookupItemSelectedEventArgs : EventArgs { public Customer SelectedCustomer { get; set; } }
    public class SupplierAccRefLookupItemSelectedEventArgs : EventArgs { public Supplier SelectedSupplier { get; set; } }
    public class SupplierShortNameLookupItemSelectedEventArgs : EventArgs { public Supplier SelectedSupplier { get; set; } }
    public class SupplierPostCodeLookupItemSelectedEventArgs : EventArgs { public Supplier SelectedSupplier { get; set; } }

    public delegate void CustomerAccRefSelectedEventHandler(object sender, CustomerAccRefLookupItemSelectedEventArgs e);
    public delegate void CustomerShortNameSelectedEventHandler(object sender, CustomerShortNameLookupItemSelectedEventArgs e);
    public delegate void CustomerPostCodeSelectedEventHandler(object sender, CustomerPostCodeLookupItemSelectedEventArgs e);
    public delegate void SupplierAccRefSelectedEventHandler(object sender, SupplierAccRefLookupItemSelectedEventArgs e);
    public delegate void SupplierShortNameSelectedEventHandler(object sender, SupplierShortNameLookupItemSelectedEventArgs e);
    public delegate void SupplierPostCodeSelectedEventHandler(object sender, SupplierPostCodeLookupItemSelectedEventArgs e);

    /// <summary>Chooses a customer by name; the customer typed (or its start) is selected on leaving the box.</summary>
    public class CustomerShortNameLookup : Lookup<Customer>
    {
        public CustomerShortNameLookup() : base("Name") { }
        public event CustomerShortNameSelectedEventHandler CustomerShortNameSelected;
        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Customers();
        protected override void OnSelected() => CustomerShortNameSelected?.Invoke(this, new CustomerShortNameLookupItemSelectedEventArgs { SelectedCustomer = Selected });
    }

    public class CustomerPostCodeLookup : Lookup<Customer>
    {
        public CustomerPostCodeLookup() : base("PostCode") { }
        public event CustomerPostCodeSelectedEventHandler CustomerPostCodeSelected;
        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Customers();
        protected override void OnSelected() => CustomerPostCodeSelected?.Invoke(this, new CustomerPostCodeLookupItemSelectedEventArgs { SelectedCustomer = Selected });
    }

    /// <summary>Chooses a supplier by reference; the supplier typed (or its start) is selected on leaving the box.</summary>
    public class SupplierAccRefLookup : Lookup<Supplier>
    {
        public SupplierAccRefLookup() : base("Reference") { }
        public event SupplierAccRefSelectedEventHandler SupplierAccRefSelected;
        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Suppliers();
        protected override void OnSelected() => SupplierAccRefSelected?.Invoke(this, new SupplierAccRefLookupItemSelectedEventArgs { SelectedSupplier = Selected });
    }

    public class SupplierShortNameLookup : Lookup<Supplier>
    {
        public SupplierShortNameLookup() : base("Name") { }
        public event SupplierShortNameSelectedEventHandler SupplierShortNameSelected;
        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Suppliers();
        protected override void OnSelected() => SupplierShortNameSelected?.Invoke(this, new SupplierShortNameLookupItemSelectedEventArgs { SelectedSupplier = Selected });
    }

    public class SupplierPostCodeLookup : Lookup<Supplier>
    {
        public SupplierPostCodeLookup() : base("PostCode") { }
        public event SupplierPostCodeSelectedEventHandler SupplierPostCodeSelected;
        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Suppliers();
        protected override void OnSelected() => SupplierPostCodeSelected?.Invoke(this, new SupplierPostCodeLookupItemSelectedEventArgs { SelectedSupplier = Selected });
    }
}

namespace Sage.Accounting
{
    using System.Data;
    using Sage.Common.Data;
    using Sage.Common.DataAccess;
    using Sage.ObjectStore;
    using Sage.ObjectStore.Builder;

    /// <summary>The link of a standard (stock item) line of a sales order to its item.</summary>
    [PersistentObject(TableName = "SOPStandardItemLink")]
    public class PersistentSOPStandardItemLink : BusinessObject
    {
        protected Field _SOPStandardItemLink, _SOPOrderReturnLine, _Item;

        [MetaDataField(FieldPropertyName = "_SOPStandardItemLink", ColumnName = "SOPStandardItemLinkID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey SOPStandardItemLink => _SOPStandardItemLink.GetDbKey();

        [MetaDataField(FieldPropertyName = "_SOPOrderReturnLine", ColumnName = "SOPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey SOPOrderReturnLineDbKey { get { return _SOPOrderReturnLine.GetDbKey(); } set { _SOPOrderReturnLine.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _Item.Value = value; } }
    }

    /// <summary>The link of a standard (stock item) line of a purchase order to its item.</summary>
    [PersistentObject(TableName = "POPStandardItemLink")]
    public class PersistentPOPStandardItemLink : BusinessObject
    {
        protected Field _POPStandardItemLink, _POPOrderReturnLine, _Item;

        [MetaDataField(FieldPropertyName = "_POPStandardItemLink", ColumnName = "POPStandardItemLinkID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey POPStandardItemLink => _POPStandardItemLink.GetDbKey();

        [MetaDataField(FieldPropertyName = "_POPOrderReturnLine", ColumnName = "POPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey POPOrderReturnLineDbKey { get { return _POPOrderReturnLine.GetDbKey(); } set { _POPOrderReturnLine.Value = value; } }

        [MetaDataField(FieldPropertyName = "_Item", ColumnName = "ItemID", DbType = DbType.Int64)]
        public virtual DbKey ItemDbKey { get { return _Item.GetDbKey(); } set { _Item.Value = value; } }
    }

    /// <summary>A date (and quantity) on which a purchase order line is to be delivered.</summary>
    [PersistentObject(TableName = "POPRequestedDeliveryDate")]
    public class PersistentRequestedDeliveryDate : BusinessObject
    {
        protected Field _RequestedDeliveryDate, _POPOrderReturnLine, _DeliveryDate, _Quantity;

        [MetaDataField(FieldPropertyName = "_RequestedDeliveryDate", ColumnName = "POPRequestedDeliveryDateID", IsPrimaryKey = true, DbType = DbType.Int64)]
        public virtual DbKey RequestedDeliveryDate => _RequestedDeliveryDate.GetDbKey();

        [MetaDataField(FieldPropertyName = "_POPOrderReturnLine", ColumnName = "POPOrderReturnLineID", DbType = DbType.Int64)]
        public virtual DbKey POPOrderReturnLineDbKey { get { return _POPOrderReturnLine.GetDbKey(); } set { _POPOrderReturnLine.Value = value; } }

        [MetaDataField(DbType = DbType.DateTime)]
        public virtual DateTime DeliveryDate { get { return _DeliveryDate.GetDateTime(); } set { _DeliveryDate.Value = value; } }

        [MetaDataField(DbType = DbType.Decimal)]
        public virtual decimal Quantity { get { return _Quantity.GetDecimal(); } set { _Quantity.Value = value; } }
    }
}

namespace Sage.Accounting.SOP
{
    public class SOPStandardItemLink : PersistentSOPStandardItemLink { }

    /// <summary>A row of Sage's list of the sales orders for a stock item: the order line's item link.</summary>
    public class SOPOrderReturnItem : PersistentSOPStandardItemLink { }
}

namespace Sage.Accounting.POP
{
    public class POPStandardItemLink : PersistentPOPStandardItemLink { }

    /// <summary>A row of Sage's list of the purchase orders for a stock item: the order line's item link.</summary>
    public class POPOrderReturnItem : PersistentPOPStandardItemLink { }

    public class RequestedDeliveryDate : PersistentRequestedDeliveryDate
    {
        public POPOrderReturnLine POPOrderReturnLine { set { POPOrderReturnLineDbKey = value?.POPOrderReturnLine; } }
    }

    public class RequestedDeliveryDates : Sage.ObjectStore.PersistentObjectCollection
    {
        public override Sage.ObjectStore.PersistentObject Owner => Query.Owner ?? (Query.Owner = new RequestedDeliveryDate());
        public new RequestedDeliveryDate First => (RequestedDeliveryDate)base.First;
    }
}

namespace Sage.MMS
{
    /// <summary>A Sage record screen with analysis code entry for its class of record (SOP screens: Sage's SOP entry).</summary>
    public class AnalysisCodesScreen : BaseForm
    {
        private readonly string _friendlyClassName;
        protected Sage.Accounting.Common.Forms.AnalysisCodeEntityInputControl analysisCodeEntityInputControl;

        public AnalysisCodesScreen(string friendlyClassName, bool sop)
        {
            _friendlyClassName = friendlyClassName;
            analysisCodeEntityInputControl = sop ? new Sage.Accounting.Common.Forms.SOPAnalysisCodeEntityInputControl { Name = "AnalysisCodeEntity" } : new Sage.Accounting.Common.Forms.AnalysisCodeEntityInputControl { Name = "analysisCodeEntityInputControl" };
            analysisCodeEntityInputControl.Dock = DockStyle.Fill;
            mainPanel.Controls.Add(analysisCodeEntityInputControl);
        }

        /// <summary>The record's analysis codes are shown once the screen is (and its amendments hooked on).</summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            analysisCodeEntityInputControl.Show(_friendlyClassName);
        }
    }
}

namespace Sage.MMS.SOP
{
    /// <summary>Sage's list of the sales orders for a stock item (a row per order line's item link).</summary>
    public class ViewSalesOrdersForStockItemForm : BaseForm
    {
        protected Sage.ObjectStore.Controls.List SalesOrderLinesGrid = new Sage.ObjectStore.Controls.List { Name = "SalesOrderLinesGrid", Dock = DockStyle.Fill };
        public ViewSalesOrdersForStockItemForm()
        {
            Text = "View Sales Orders for Stock Item";
            for (int i = 0; i < 3; i++) SalesOrderLinesGrid.Columns.Add(new Sage.ObjectStore.Controls.ListColumn { Caption = i == 0 ? "Line" : "", DisplayMember = i == 0 ? "SOPOrderReturnLineDbKey" : null });
            mainPanel.Controls.Add(SalesOrderLinesGrid);
        }
    }
}

namespace Sage.MMS.SOP
{
    /// <summary>Sage's sales order entry: customer (reference, name, post code), warehouse, order and despatch dates;
    /// Save (in ButtonPanel1) saves the bound order; the form's extender decides the availability of its Save with label.</summary>
    public class OrderEntryScreen : Sage.MMS.AnalysisCodesScreen
    {
        protected Sage.MMS.Controls.CustomerAccRefLookup CustomerAccRef = new Sage.MMS.Controls.CustomerAccRefLookup { Name = "CustomerAccRef" };
        protected Sage.MMS.Controls.CustomerShortNameLookup CustomerShortNameLookup = new Sage.MMS.Controls.CustomerShortNameLookup { Name = "CustomerShortNameLookup" };
        protected Sage.MMS.Controls.CustomerPostCodeLookup CustomerPostCodeLookup = new Sage.MMS.Controls.CustomerPostCodeLookup { Name = "CustomerPostCodeLookup" };
        protected Sage.MMS.Controls.WarehousesLookup Warehouse = new Sage.MMS.Controls.WarehousesLookup { Name = "Warehouse" };
        protected Sage.ObjectStore.Controls.DatePicker OrderDate = new Sage.ObjectStore.Controls.DatePicker { Name = "OrderDate" };
        protected Sage.ObjectStore.Controls.DatePicker DespatchDate = new Sage.ObjectStore.Controls.DatePicker { Name = "DespatchDate" };
        protected Sage.Common.Controls.ButtonPanel ButtonPanel1 = new Sage.Common.Controls.ButtonPanel { Name = "ButtonPanel1", Dock = DockStyle.Bottom, Height = 40 };
        protected Sage.Common.Controls.Button BtnSave = new Sage.Common.Controls.Button { Name = "BtnSave", Text = "Save" };
        protected Sage.Common.Controls.Label LblSaveWith = new Sage.Common.Controls.Label { Name = "LblSaveWith", Text = "Save with" };

        public OrderEntryScreen() : base("SOP Document", true)
        {
            var fields = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 60 };
            fields.Controls.AddRange(new Control[] { CustomerAccRef, CustomerShortNameLookup, CustomerPostCodeLookup, Warehouse, OrderDate, DespatchDate });
            BtnSave.Click += (s, e) => Save();
            ButtonPanel1.Controls.AddRange(new Control[] { BtnSave, LblSaveWith });
            availabilityExtender.SetDetermineAvailability(LblSaveWith, true);
            mainPanel.Controls.AddRange(new Control[] { fields, ButtonPanel1 });
        }
    }
}

namespace Sage.MMS.POP
{
    /// <summary>Sage's purchase order entry: supplier (reference, name, post code), warehouse, requested delivery date;
    /// Save (in ctlButtons) saves the bound order; the form's extender decides its availability.</summary>
    public class OrderEntryScreen : Sage.MMS.AnalysisCodesScreen
    {
        protected Sage.MMS.Controls.SupplierAccRefLookup ddlCustomer = new Sage.MMS.Controls.SupplierAccRefLookup { Name = "ddlCustomer" };
        protected Sage.MMS.Controls.SupplierShortNameLookup ddlCustomerShortName = new Sage.MMS.Controls.SupplierShortNameLookup { Name = "ddlCustomerShortName" };
        protected Sage.MMS.Controls.SupplierPostCodeLookup ddlCustomerPostCode = new Sage.MMS.Controls.SupplierPostCodeLookup { Name = "ddlCustomerPostCode" };
        protected Sage.MMS.Controls.WarehousesLookup ddlWarehouse = new Sage.MMS.Controls.WarehousesLookup { Name = "ddlWarehouse" };
        protected Sage.ObjectStore.Controls.DatePicker dtpReqDelDate = new Sage.ObjectStore.Controls.DatePicker { Name = "dtpReqDelDate" };
        protected Sage.Common.Controls.ControlPanel ctlButtons = new Sage.Common.Controls.ControlPanel { Name = "ctlButtons", Dock = DockStyle.Bottom, Height = 40 };
        protected Sage.Common.Controls.Button btnSave = new Sage.Common.Controls.Button { Name = "btnSave", Text = "Save" };

        public OrderEntryScreen() : base("POP Document", false)
        {
            var fields = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 60 };
            fields.Controls.AddRange(new Control[] { ddlCustomer, ddlCustomerShortName, ddlCustomerPostCode, ddlWarehouse, dtpReqDelDate });
            btnSave.Click += (s, e) => Save();
            ctlButtons.Controls.Add(btnSave);
            availabilityExtender.SetDetermineAvailability(btnSave, true);
            mainPanel.Controls.AddRange(new Control[] { fields, ctlButtons });
        }
    }

    public class ViewPurchaseOrderDetailsForm : AnalysisCodesScreen { public ViewPurchaseOrderDetailsForm() : base("POP Document", false) { Text = "View Purchase Order Details"; } }
    public class ViewPurchaseReturnDetailsForm : AnalysisCodesScreen { public ViewPurchaseReturnDetailsForm() : base("POP Document", false) { Text = "View Purchase Return Details"; } }

    /// <summary>Sage's list of the purchase orders for a stock item (a row per order line's item link).</summary>
    public class ViewPurchaseOrdersForStockItemForm : BaseForm
    {
        protected Sage.ObjectStore.Controls.List lstItems = new Sage.ObjectStore.Controls.List { Name = "lstItems", Dock = DockStyle.Fill };
        public ViewPurchaseOrdersForStockItemForm()
        {
            Text = "View Purchase Orders for Stock Item";
            for (int i = 0; i < 3; i++) lstItems.Columns.Add(new Sage.ObjectStore.Controls.ListColumn { Caption = i == 0 ? "Line" : "", DisplayMember = i == 0 ? "POPOrderReturnLineDbKey" : null });
            mainPanel.Controls.Add(lstItems);
        }
    }
}

namespace Sage.MMS.SalesLedger
{
    public class EnterInvoiceForm : BaseForm { public EnterInvoiceForm() { Text = "Enter Invoice"; } }
    public class EnterCreditNoteForm : BaseForm { public EnterCreditNoteForm() { Text = "Enter Credit Note"; } }
    public class EnterReceiptForm : BaseForm { public EnterReceiptForm() { Text = "Enter Receipt"; } }
    public class EnterPaymentForm : BaseForm { public EnterPaymentForm() { Text = "Enter Refund"; } }
}

namespace Sage.MMS.PurchaseLedger
{
    public class EnterInvoiceForm : BaseForm { public EnterInvoiceForm() { Text = "Enter Invoice"; } }
    public class EnterCreditNoteForm : BaseForm { public EnterCreditNoteForm() { Text = "Enter Credit Note"; } }
    public class EnterReceiptForm : BaseForm { public EnterReceiptForm() { Text = "Enter Refund"; } }
    public class EnterPaymentForm : BaseForm { public EnterPaymentForm() { Text = "Enter Payment"; } }
}

namespace Sage.MMS.SystemManager
{
    public class SystemSettingsForm : BaseForm { public SystemSettingsForm() { Text = "System Settings"; } }
    public class ViewSystemSettingsForm : BaseForm { public ViewSystemSettingsForm() { Text = "View System Settings"; } }
}

namespace Sage.MMS.Stock
{
    /// <summary>Sage's list of stock takes.</summary>
    public class ManageStockTakesForm : BaseForm
    {
        protected Sage.ObjectStore.Controls.List StocktakesList = new Sage.ObjectStore.Controls.List { Name = "StocktakesList", Dock = DockStyle.Fill };
        public ManageStockTakesForm()
        {
            Text = "Manage Stock Takes";
            StocktakesList.Columns.Add(new Sage.ObjectStore.Controls.ListColumn { Caption = "Name", DisplayMember = "StocktakeName", Width = 200 });
            mainPanel.Controls.Add(StocktakesList);
        }
    }

    /// <summary>
    /// Sage's entry of counted values: the count sheet of a stock take (item, bin, and the actual quantity, typed in its
    /// cell) with its explorer buttons; Save writes the quantities typed.
    /// </summary>
    public class EnterStockTakeValuesForm : BaseForm
    {
        protected Sage.Common.Controls.ControlPanel btnEnterValuesExplorers = new Sage.Common.Controls.ControlPanel { Name = "btnEnterValuesExplorers", Dock = DockStyle.Top, Height = 34 };
        protected Sage.ObjectStore.Controls.Grid gridItemResults = new Sage.ObjectStore.Controls.Grid { Name = "gridItemResults", Dock = DockStyle.Fill };
        public EnterStockTakeValuesForm()
        {
            Text = "Enter Stock Take Values";
            Width = 460;
            gridItemResults.Columns.Add(new Sage.ObjectStore.Controls.GridColumn { Caption = "Item", DisplayMember = "BinItem.Item.Code", Width = 150 });
            gridItemResults.Columns.Add(new Sage.ObjectStore.Controls.GridColumn { Caption = "Bin", DisplayMember = "BinItem.BinName", Width = 150 });
            gridItemResults.Columns.Add(new Sage.ObjectStore.Controls.GridColumn { Caption = "Actual", DisplayMember = "ActualQuantityInStock", Width = 100, Control = new Sage.ObjectStore.Controls.NumberTextBox { Visible = false } });
            gridItemResults.ValueChanged += (s, e, old) =>
            {
                if (decimal.TryParse((string)gridItemResults.Items[e.Item].SubItems[e.SubItem].Value, out decimal actual))
                    ((Sage.Accounting.Stock.Views.StocktakeCountSheetView)gridItemResults.Items[e.Item].DataSource).ActualQuantityInStock = actual;
                else
                    e.Cancel = true;
            };
            EndSave += saved =>
            {
                if (saved && gridItemResults.DataSource is System.Collections.IEnumerable lines)
                    foreach (Sage.Accounting.Stock.Views.StocktakeCountSheetView line in lines)
                        line.Update();
            };
            mainPanel.Controls.Add(gridItemResults);
            mainPanel.Controls.Add(btnEnterValuesExplorers);
            AddSaveButton();
        }
    }

    /// <summary>Sage's warehouse record (its bound object): the details panel of its fields.</summary>
    public class WarehouseDetailsForm : BaseForm
    {
        protected Sage.Common.Controls.Panel DetailsPanel = new Sage.Common.Controls.Panel { Name = "DetailsPanel", Dock = DockStyle.Fill };
        public WarehouseDetailsForm() { Text = "Warehouse Details"; mainPanel.Controls.Add(DetailsPanel); AddSaveButton(); }
    }
}
