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
