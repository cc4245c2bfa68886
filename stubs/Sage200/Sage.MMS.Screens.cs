// Stands in for Sage 200's own desktop screens that the add-on amends (Initiator registers a handler for each with
// FormController): plain Sage forms with the screen's title, opened by MMS.exe by type name. The controls each
// customisation looks up by name are added to its screen here as the customisations come in.

namespace Sage.MMS.SOP
{
    public class ViewOrderDetailsForm : Sage.MMS.BaseForm { public ViewOrderDetailsForm() { Text = "View Order Details"; } }
    public class AmendOrderDetailsForm : Sage.MMS.BaseForm { public AmendOrderDetailsForm() { Text = "Amend Order Details"; } }
    public class ViewSalesReturnDetailsForm : Sage.MMS.BaseForm { public ViewSalesReturnDetailsForm() { Text = "View Sales Return Details"; } }
    public class AmendSalesReturnDetailsForm : Sage.MMS.BaseForm { public AmendSalesReturnDetailsForm() { Text = "Amend Sales Return Details"; } }
    public class ArchiveSOPHistoryForm : Sage.MMS.BaseForm { public ArchiveSOPHistoryForm() { Text = "Archive SOP History"; } }
    public class SOPOrderLine : Sage.MMS.BaseForm { public SOPOrderLine() { Text = "Order Line"; } }
    public class EnterNewOrderFullForm : Sage.MMS.BaseForm { public EnterNewOrderFullForm() { Text = "Enter New Order"; } }
    public class EnterNewSalesReturnForm : Sage.MMS.BaseForm { public EnterNewSalesReturnForm() { Text = "Enter New Sales Return"; } }
    public class EnterNewQuotationForm : Sage.MMS.BaseForm { public EnterNewQuotationForm() { Text = "Enter New Quotation"; } }
    public class AmendQuotationDetailsForm : Sage.MMS.BaseForm { public AmendQuotationDetailsForm() { Text = "Amend Quotation Details"; } }
    public class EnterNewProFormaForm : Sage.MMS.BaseForm { public EnterNewProFormaForm() { Text = "Enter New Pro Forma"; } }
    public class AmendProFormaDetailsForm : Sage.MMS.BaseForm { public AmendProFormaDetailsForm() { Text = "Amend Pro Forma Details"; } }
    public class ItemLineAnalysisCodesForm : Sage.MMS.BaseForm { public ItemLineAnalysisCodesForm() { Text = "Item Line Analysis Codes"; } }
}

namespace Sage.MMS.POP
{
    public class MaintainOrderLineForm : Sage.MMS.BaseForm { public MaintainOrderLineForm() { Text = "Order Line"; } }
    public class EnterNewOrderForm : Sage.MMS.BaseForm { public EnterNewOrderForm() { Text = "Enter New Purchase Order"; } }
    public class AmendPurchaseOrderDetailsForm : Sage.MMS.BaseForm { public AmendPurchaseOrderDetailsForm() { Text = "Amend Purchase Order Details"; } }
    public class EnterNewPurchaseReturnForm : Sage.MMS.BaseForm { public EnterNewPurchaseReturnForm() { Text = "Enter New Purchase Return"; } }
    public class AmendPurchaseReturnDetailsForm : Sage.MMS.BaseForm { public AmendPurchaseReturnDetailsForm() { Text = "Amend Purchase Return Details"; } }
    public class ItemLineAnalysisCodesForm : Sage.MMS.BaseForm { public ItemLineAnalysisCodesForm() { Text = "Item Line Analysis Codes"; } }
}

namespace Sage.MMS.SystemManager
{
    public class MaintainAnalysisCodesForm : Sage.MMS.BaseForm { public MaintainAnalysisCodesForm() { Text = "Maintain Analysis Codes"; } }
}

namespace Sage.MMS.Stock
{
    public class AmendItemDetailsForm : Sage.MMS.BaseForm { public AmendItemDetailsForm() { Text = "Amend Item Details"; } }
    public class EnterNewItemForm : Sage.MMS.BaseForm { public EnterNewItemForm() { Text = "Enter New Item"; } }
}

namespace Sage.MMS.SalesLedger
{
    public class EnterNewCustomerAccountForm : Sage.MMS.BaseForm { public EnterNewCustomerAccountForm() { Text = "Enter New Customer Account"; } }
    public class MaintainCustomerAccountForm : Sage.MMS.BaseForm { public MaintainCustomerAccountForm() { Text = "Maintain Customer Account"; } }
}

namespace Sage.MMS.PurchaseLedger
{
    public class EnterNewSupplierAccountForm : Sage.MMS.BaseForm { public EnterNewSupplierAccountForm() { Text = "Enter New Supplier Account"; } }
    public class MaintainSupplierAccountForm : Sage.MMS.BaseForm { public MaintainSupplierAccountForm() { Text = "Maintain Supplier Account"; } }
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
