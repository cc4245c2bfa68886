// Stands in for Sage 200's own desktop screens that the add-on amends (Initiator registers a handler for each with
// FormController): plain Sage forms with the screen's title, opened by MMS.exe by type name. The controls each
// customisation looks up by name are added to its screen here as the customisations come in.

namespace Sage.MMS.SOP
{
    public class ViewOrderDetailsForm : Sage.MMS.AnalysisCodesScreen { public ViewOrderDetailsForm() : base("SOP Document", true) { Text = "View Order Details"; } }
    public class AmendOrderDetailsForm : Sage.MMS.AnalysisCodesScreen { public AmendOrderDetailsForm() : base("SOP Document", true) { Text = "Amend Order Details"; } }
    public class ViewSalesReturnDetailsForm : Sage.MMS.AnalysisCodesScreen { public ViewSalesReturnDetailsForm() : base("SOP Document", true) { Text = "View Sales Return Details"; } }
    public class AmendSalesReturnDetailsForm : Sage.MMS.AnalysisCodesScreen { public AmendSalesReturnDetailsForm() : base("SOP Document", true) { Text = "Amend Sales Return Details"; } }
    /// <summary>Sage's archive of SOP history: orders despatched before the date are archived by the Archive button.</summary>
    public class ArchiveSOPHistoryForm : Sage.MMS.BaseForm
    {
        protected Sage.ObjectStore.Controls.DatePicker Date = new Sage.ObjectStore.Controls.DatePicker { Name = "Date", Location = new System.Drawing.Point(10, 10) };
        protected Sage.Common.Controls.Button BtnArchive = new Sage.Common.Controls.Button { Name = "BtnArchive", Text = "Archive" };

        public ArchiveSOPHistoryForm() { Text = "Archive SOP History"; mainPanel.Controls.Add(Date); buttonPanel.Controls.Add(BtnArchive); }
    }
    /// <summary>Sage's sales order line: the line type choice, the line's panels, a navigator panel at the side.</summary>
    public class SOPOrderLine : Sage.MMS.BaseForm
    {
        protected Sage.Common.Controls.RadioButton standardItemRadioButton = new Sage.Common.Controls.RadioButton { Name = "standardItemRadioButton", Text = "Standard item", Location = new System.Drawing.Point(10, 10), Checked = true };
        protected Sage.Common.Controls.RadioButton freeTextRadioButton = new Sage.Common.Controls.RadioButton { Name = "freeTextRadioButton", Text = "Free text", Location = new System.Drawing.Point(150, 10) };
        protected Sage.Common.Controls.Panel navigatorPanel = new Sage.Common.Controls.Panel { Name = "navigatorPanel", Dock = System.Windows.Forms.DockStyle.Fill };

        public SOPOrderLine()
        {
            Text = "Order Line";
            mainPanel.Controls.AddRange(new System.Windows.Forms.Control[] { standardItemRadioButton, freeTextRadioButton });
            panelContent.Controls.Add(navigatorPanel);
        }
    }
    public class EnterNewOrderFullForm : OrderEntryScreen { public EnterNewOrderFullForm() { Text = "Enter New Order"; } }
    public class EnterNewSalesReturnForm : Sage.MMS.AnalysisCodesScreen { public EnterNewSalesReturnForm() : base("SOP Document", true) { Text = "Enter New Sales Return"; } }
    public class EnterNewQuotationForm : Sage.MMS.AnalysisCodesScreen { public EnterNewQuotationForm() : base("SOP Document", true) { Text = "Enter New Quotation"; } }
    public class AmendQuotationDetailsForm : Sage.MMS.AnalysisCodesScreen { public AmendQuotationDetailsForm() : base("SOP Document", true) { Text = "Amend Quotation Details"; } }
    public class EnterNewProFormaForm : Sage.MMS.AnalysisCodesScreen { public EnterNewProFormaForm() : base("SOP Document", true) { Text = "Enter New Pro Forma"; } }
    public class AmendProFormaDetailsForm : Sage.MMS.AnalysisCodesScreen { public AmendProFormaDetailsForm() : base("SOP Document", true) { Text = "Amend Pro Forma Details"; } }
    public class ItemLineAnalysisCodesForm : Sage.MMS.AnalysisCodesScreen { public ItemLineAnalysisCodesForm() : base("SOP Document", true) { Text = "Item Line Analysis Codes"; } }
}

namespace Sage.MMS.POP
{
    /// <summary>Sage's purchase order line: with its landed costs (type, value, total), which Sage leaves disabled; a type chosen enables the value.</summary>
    public class MaintainOrderLineForm : Sage.MMS.BaseForm
    {
        protected Sage.ObjectStore.Controls.EnumComboBox ddlLandCostType = new Sage.ObjectStore.Controls.EnumComboBox { Name = "ddlLandCostType", Enabled = false, Location = new System.Drawing.Point(10, 10), DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList };
        protected Sage.ObjectStore.Controls.NumberTextBox txtLandCosts = new Sage.ObjectStore.Controls.NumberTextBox { Name = "txtLandCosts", Enabled = false, Location = new System.Drawing.Point(10, 40) };
        protected Sage.ObjectStore.Controls.NumberTextBox txtTotalLandCost = new Sage.ObjectStore.Controls.NumberTextBox { Name = "txtTotalLandCost", Enabled = false, Location = new System.Drawing.Point(10, 70) };

        public MaintainOrderLineForm()
        {
            Text = "Order Line";
            ddlLandCostType.Items.AddRange(new object[] { "None", "Percentage of value", "Value per unit" });
            ddlLandCostType.SelectedIndex = 0;
            ddlLandCostType.SelectedIndexChanged += (s, e) => txtLandCosts.Enabled = ddlLandCostType.SelectedIndex != 0;
            mainPanel.Controls.AddRange(new System.Windows.Forms.Control[] { ddlLandCostType, txtLandCosts, txtTotalLandCost });
            AddSaveButton();
        }
    }
    public class EnterNewOrderForm : OrderEntryScreen { public EnterNewOrderForm() { Text = "Enter New Purchase Order"; } }
    public class AmendPurchaseOrderDetailsForm : Sage.MMS.AnalysisCodesScreen { public AmendPurchaseOrderDetailsForm() : base("POP Document", false) { Text = "Amend Purchase Order Details"; } }
    public class EnterNewPurchaseReturnForm : Sage.MMS.AnalysisCodesScreen { public EnterNewPurchaseReturnForm() : base("POP Document", false) { Text = "Enter New Purchase Return"; } }
    public class AmendPurchaseReturnDetailsForm : Sage.MMS.AnalysisCodesScreen { public AmendPurchaseReturnDetailsForm() : base("POP Document", false) { Text = "Amend Purchase Return Details"; } }
    public class ItemLineAnalysisCodesForm : Sage.MMS.AnalysisCodesScreen { public ItemLineAnalysisCodesForm() : base("POP Document", false) { Text = "Item Line Analysis Codes"; } }
}

namespace Sage.MMS.SystemManager
{
    public class MaintainAnalysisCodesForm : Sage.MMS.BaseForm
    {
        protected MaintainAnalysisCodesControl maintainAnalysisCodesControl = new MaintainAnalysisCodesControl { Name = "maintainAnalysisCodesControl", Dock = System.Windows.Forms.DockStyle.Fill };
        public MaintainAnalysisCodesForm() { Text = "Maintain Analysis Codes"; mainPanel.Controls.Add(maintainAnalysisCodesControl); }
    }

    /// <summary>Sage's analysis code maintenance: the codes, and the values of the code selected with their buttons.</summary>
    public class MaintainAnalysisCodesControl : System.Windows.Forms.UserControl
    {
        protected Sage.ObjectStore.Controls.Grid codesGrid = new Sage.ObjectStore.Controls.Grid { Name = "codesGrid", Dock = System.Windows.Forms.DockStyle.Left, Width = 250 };
        protected Sage.ObjectStore.Controls.Grid valuesGrid = new Sage.ObjectStore.Controls.Grid { Name = "valuesGrid", Dock = System.Windows.Forms.DockStyle.Fill };
        protected Sage.Common.Controls.ButtonPanel valuesButtonPanel = new Sage.Common.Controls.ButtonPanel { Name = "valuesButtonPanel", Dock = System.Windows.Forms.DockStyle.Bottom, Height = 40 };
        protected Sage.Common.Controls.Button deleteValueButton = new Sage.Common.Controls.Button { Name = "deleteValueButton", Text = "Delete" };
        private Sage.Common.Controls.AvailabilityExtender availabilityExtender = new Sage.Common.Controls.AvailabilityExtender();

        public MaintainAnalysisCodesControl()
        {
            codesGrid.Columns.Add(new Sage.ObjectStore.Controls.GridColumn { Caption = "Name", DisplayMember = "Name", Width = 150 });
            valuesGrid.Columns.Add(new Sage.ObjectStore.Controls.GridColumn { Caption = "Value", DisplayMember = "Value", Width = 150 });
            valuesButtonPanel.Controls.Add(deleteValueButton);
            Controls.AddRange(new System.Windows.Forms.Control[] { valuesGrid, valuesButtonPanel, codesGrid });
            codesGrid.DataSource = new Sage.Accounting.Common.AnalysisCodeCollection();
            codesGrid.SelectedIndexChanged += (s, e) => valuesGrid.DataSource = SelectedAnalysisCode?.Values;
        }

        /// <summary>The code selected in the codes grid (else the first).</summary>
        public Sage.Accounting.Common.AnalysisCode SelectedAnalysisCode => (Sage.Accounting.Common.AnalysisCode)(codesGrid.FocusedItem ?? (codesGrid.Items.Count > 0 ? codesGrid.Items[0] : null))?.DataSource;
    }
}

namespace Sage.MMS.Stock
{
    public class AmendItemDetailsForm : Sage.MMS.AnalysisCodesScreen { public AmendItemDetailsForm() : base("Stock Item", false) { Text = "Amend Item Details"; } }
    public class EnterNewItemForm : Sage.MMS.AnalysisCodesScreen { public EnterNewItemForm() : base("Stock Item", false) { Text = "Enter New Item"; } }
}

namespace Sage.MMS.SalesLedger
{
    public class EnterNewCustomerAccountForm : Sage.MMS.AnalysisCodesScreen { public EnterNewCustomerAccountForm() : base("Customer", false) { Text = "Enter New Customer Account"; } }
    public class MaintainCustomerAccountForm : Sage.MMS.AnalysisCodesScreen { public MaintainCustomerAccountForm() : base("Customer", false) { Text = "Maintain Customer Account"; } }
}

namespace Sage.MMS.PurchaseLedger
{
    public class EnterNewSupplierAccountForm : Sage.MMS.AnalysisCodesScreen { public EnterNewSupplierAccountForm() : base("Supplier", false) { Text = "Enter New Supplier Account"; } }
    public class MaintainSupplierAccountForm : Sage.MMS.AnalysisCodesScreen { public MaintainSupplierAccountForm() : base("Supplier", false) { Text = "Maintain Supplier Account"; } }
}

namespace Sage.MMS.OrderProcessing
{
    public enum MultiSelect { Single, Multiple }
}

namespace Sage.MMS.SOP
{
    /// <summary>A box naming a SOP document by number.</summary>
    public class SOPDocumentLookup : System.Windows.Forms.TextBox, System.ComponentModel.ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    /// <summary>The orders the select screen lists: the live sales orders (and the complete ones when asked).</summary>
    public class SelectOrderCoordinator
    {
        public bool ShowCompleted { get; set; }
        public Sage.Accounting.SOP.SOPOrderItems OrderItems { get; } = new Sage.Accounting.SOP.SOPOrderItems();

        public void Populate(string orderNo)
        {
            OrderItems.Clear();
            OrderItems.Query.Filters.Clear();
            OrderItems.Query.Filters.Add(new Sage.ObjectStore.Filter("DocumentType", Sage.Accounting.SOP.SOPDocumentTypeEnum.SaleOrder));
            if (!ShowCompleted) OrderItems.Query.Filters.Add(new Sage.ObjectStore.Filter("DocumentStatus", Sage.Accounting.OrderProcessing.DocumentStatusEnum.Live));
            if (!string.IsNullOrEmpty(orderNo)) OrderItems.Query.Filters.Add(new Sage.ObjectStore.Filter("DocumentNo", orderNo));
            OrderItems.Find();
        }
    }

    /// <summary>The group box at the top right of the select screen: the controls in it are laid out in a row, wrapping.</summary>
    public class SelectOrderGroupBox : Sage.Common.Controls.GroupBox
    {
        protected override void OnLayout(System.Windows.Forms.LayoutEventArgs levent)
        {
            int x = 8, y = 18;
            foreach (System.Windows.Forms.Control control in Controls)
            {
                if (x + control.Width > ClientSize.Width - 8 && x > 8) { x = 8; y += control.Height + 6; }
                control.Location = new System.Drawing.Point(x, y);
                x += control.Width + 6;
            }
            base.OnLayout(levent);
        }
    }

    public class SelectOrderList : Sage.ObjectStore.Controls.List
    {
        public Sage.MMS.OrderProcessing.MultiSelect AllowMultiSelect { get { return MultiSelect ? Sage.MMS.OrderProcessing.MultiSelect.Multiple : Sage.MMS.OrderProcessing.MultiSelect.Single; } set { MultiSelect = value == Sage.MMS.OrderProcessing.MultiSelect.Multiple; } }
    }

    /// <summary>Sage's screen to pick sales orders: selection criteria (order or invoice number, show) and a group box of actions over a list of orders.</summary>
    public class SelectOrderForm : Sage.MMS.BaseForm
    {
        protected Sage.Common.Controls.Panel selectPanel;
        protected Sage.Common.Controls.GroupBox topGroupBox;
        protected Sage.Common.Controls.Panel ordersPanel;
        protected Sage.Common.Controls.GroupBox listGroupBox;
        protected Sage.Common.Controls.Panel listPanel;
        protected SelectOrderList list;
        protected Sage.Common.Controls.Label invoiceNoLabel;
        protected SOPDocumentLookup sopInvoiceLookup;
        protected Sage.Common.Controls.Label orderNoLabel;
        protected SOPDocumentLookup sopOrderLookup;
        protected Sage.Common.Controls.Button showAllOrdersButton;
        protected Sage.Common.Controls.AvailabilityExtender nonCustomerListDrivenAvailabilityExtender = new Sage.Common.Controls.AvailabilityExtender();
        protected Sage.Common.Controls.AvailabilityExtender selectionCriteriaAvailabilityExtender = new Sage.Common.Controls.AvailabilityExtender();
        protected SelectOrderCoordinator coordinator = new SelectOrderCoordinator();

        public SelectOrderForm()
        {
            Text = "Select Order";
            orderNoLabel = new Sage.Common.Controls.Label { Name = "orderNoLabel", Text = "Order no", Location = new System.Drawing.Point(10, 9), AutoSize = true };
            sopOrderLookup = new SOPDocumentLookup { Name = "sopOrderLookup", Location = new System.Drawing.Point(90, 6), Width = 220 };
            invoiceNoLabel = new Sage.Common.Controls.Label { Name = "invoiceNoLabel", Text = "Invoice no", Location = new System.Drawing.Point(10, 33), AutoSize = true };
            sopInvoiceLookup = new SOPDocumentLookup { Name = "sopInvoiceLookup", Location = new System.Drawing.Point(90, 30), Width = 110 };
            showAllOrdersButton = new Sage.Common.Controls.Button { Name = "showAllOrdersButton", Text = "Show", Location = new System.Drawing.Point(210, 29), Size = new System.Drawing.Size(100, 24) };
            showAllOrdersButton.Click += (s, e) => ShowOrders();
            topGroupBox = new SelectOrderGroupBox { Name = "topGroupBox", Location = new System.Drawing.Point(320, 0), Size = new System.Drawing.Size(460, 60) };
            selectPanel = new Sage.Common.Controls.Panel { Name = "selectPanel", Dock = System.Windows.Forms.DockStyle.Top, Height = GetSelectPanelBottom() };
            selectPanel.Controls.AddRange(new System.Windows.Forms.Control[] { topGroupBox, orderNoLabel, sopOrderLookup, invoiceNoLabel, sopInvoiceLookup, showAllOrdersButton });
            list = new SelectOrderList { Name = "list", Dock = System.Windows.Forms.DockStyle.Fill };
            list.Columns.Add(new Sage.ObjectStore.Controls.ListColumn { Caption = "Order no", DisplayMember = "DocumentNo", Width = 120 });
            list.Columns.Add(new Sage.ObjectStore.Controls.ListColumn { Caption = "Customer", DisplayMember = "Customer.Name", Width = 200 });
            list.Columns.Add(new Sage.ObjectStore.Controls.ListColumn { Caption = "Status", DisplayMember = "DocumentStatus", Width = 100 });
            listPanel = new Sage.Common.Controls.Panel { Name = "listPanel", Dock = System.Windows.Forms.DockStyle.Fill };
            listPanel.Controls.Add(list);
            listGroupBox = new Sage.Common.Controls.GroupBox { Name = "listGroupBox", Text = "Orders", Dock = System.Windows.Forms.DockStyle.Fill };
            listGroupBox.Controls.Add(listPanel);
            ordersPanel = new Sage.Common.Controls.Panel { Name = "ordersPanel", Dock = System.Windows.Forms.DockStyle.Fill };
            ordersPanel.Controls.Add(listGroupBox);
            mainPanel.Controls.Add(ordersPanel);
            mainPanel.Controls.Add(selectPanel);
        }

        /// <summary>Lists the orders: the one numbered when an order number is given, else all.</summary>
        protected virtual void ShowOrders()
        {
            coordinator.Populate(sopOrderLookup.Text.Trim());
            list.DataSource = coordinator.OrderItems;
        }

        protected virtual int GetSelectPanelBottom() => 100;
    }
}
