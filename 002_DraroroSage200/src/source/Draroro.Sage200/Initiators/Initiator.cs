/*
 * Hooks the add-in into the host when an Initiator is constructed. The constructor subscribes a
 * static handler to traceable bin item deletions. Only inside one particular host executable does
 * it also pair form types with handlers through FormController and run AddonInstaller.Install. In
 * every host it then registers the add-in for licensing, loads QUAVONEXSettings, sets up logging
 * in a folder per active company and tries to download a newer license. Each form handler builds a
 * customisation object around the opened form, and the deletion handler only reads and logs the
 * records tied to the deleted bin item.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
using Draroro.Sage200.Helpers;
using Draroro.Sage200.Forms;

namespace Draroro.Sage200.Initiators
{
  public class FormInitiator
  {
  }

  public class CompanyInitiator
  {
  }

  public class Initiator
  {
    /// <summary>
    /// Holds the instance from MessageService.GetInstance; within this class it is used only for
    /// the subscription in the constructor.
    /// </summary>
    private Sage.Common.Messaging.MessageService messageService;

    public Initiator()
    {
      messageService = Sage.Common.Messaging.MessageService.GetInstance();
      // This subscription comes before the host check, so deletion logging runs whichever
      // executable loads the add-in. Because the handler is static, the delegate has no target and
      // does not keep this Initiator alive.
      messageService.Subscribe((Sage.Common.Messaging.IMessageSource) Sage.Accounting.Stock.StockLedgerMessageSource.TraceableBinItemDeletedSource, new Sage.Common.Messaging.MessageHandler(Initiator.TraceableBinItem_Deleted));
      // The form registrations and the installer run only when the entry assembly's main module
      // name equals a looked-up string. In any other host, only the subscription above and the
      // licensing, settings and logging steps below run.
      if (Assembly.GetEntryAssembly().ManifestModule.Name == EncodedStrings.Get(8883))
      {
        // Several form types appear more than once in this list. For example,
        // EnterNewOrderFullForm is paired with OnAnalysisCodesForm, OnEnterSalesOrder,
        // OnSopOrderChangeDates, OnSopOrderCustomerChange and OnSopOrderDespatch, so deleting one
        // line drops only that one pairing.
        FormController.Register(typeof (Sage.MMS.SOP.ViewOrderDetailsForm), new System.EventHandler(OnViewOrderDetails));
        FormController.Register(typeof (Sage.MMS.SOP.AmendOrderDetailsForm), new System.EventHandler(OnAmendOrderDetails));
        FormController.Register(typeof (Sage.MMS.SOP.ViewSalesReturnDetailsForm), new System.EventHandler(OnViewSalesReturnDetails));
        FormController.Register(typeof (Sage.MMS.SOP.AmendSalesReturnDetailsForm), new System.EventHandler(OnAmendSalesReturnDetails));
        FormController.Register(typeof (Sage.MMS.SOP.ArchiveSOPHistoryForm), new System.EventHandler(OnArchiveSopHistory));
        FormController.Register(typeof (Sage.MMS.SOP.SOPOrderLine), new System.EventHandler(OnSopOrderLine));
        FormController.Register(typeof (Sage.MMS.POP.MaintainOrderLineForm), new System.EventHandler(OnPopOrderLine));
        // Unlike the Register calls, this ties a handler to a license type rather than to a form
        // type; the handler opens StockTransferSettingsForm as a modal dialog.
        FormController.SetupSubscribe(LicenseTypeEnum.BatchStockTransfer, new System.EventHandler(OnBatchStockTransferSettings));
        FormController.Register(typeof (Sage.MMS.SystemManager.MaintainAnalysisCodesForm), new System.EventHandler(OnMaintainAnalysisCodes));
        FormController.Register(typeof (Sage.MMS.Stock.AmendItemDetailsForm), new System.EventHandler(OnStockItemForm));
        FormController.Register(typeof (Sage.MMS.Stock.EnterNewItemForm), new System.EventHandler(OnStockItemForm));
        // OnAnalysisCodesForm is attached to customer, supplier, SOP and POP entry and amend forms
        // and to both item line analysis code forms. It passes one fixed looked-up string to
        // HierarchicalAnalysisCodes, while the two stock item forms above go through
        // OnStockItemForm with a different string.
        FormController.Register(typeof (Sage.MMS.SalesLedger.EnterNewCustomerAccountForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SalesLedger.MaintainCustomerAccountForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.PurchaseLedger.EnterNewSupplierAccountForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.PurchaseLedger.MaintainSupplierAccountForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewOrderFullForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.AmendOrderDetailsForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewSalesReturnForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.AmendSalesReturnDetailsForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewQuotationForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.AmendQuotationDetailsForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewProFormaForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.AmendProFormaDetailsForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.ItemLineAnalysisCodesForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.POP.EnterNewOrderForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.POP.AmendPurchaseOrderDetailsForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.POP.EnterNewPurchaseReturnForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.POP.AmendPurchaseReturnDetailsForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.POP.ItemLineAnalysisCodesForm), new System.EventHandler(OnAnalysisCodesForm));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewOrderFullForm), new System.EventHandler(OnEnterSalesOrder));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewSalesReturnForm), new System.EventHandler(OnEnterSalesReturn));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewQuotationForm), new System.EventHandler(OnEnterQuotation));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewProFormaForm), new System.EventHandler(OnEnterProForma));
        FormController.Register(typeof (Sage.MMS.SOP.ViewSalesOrdersForStockItemForm), new System.EventHandler(OnViewSalesOrdersForStockItem));
        FormController.Register(typeof (Sage.MMS.POP.ViewPurchaseOrderDetailsForm), new System.EventHandler(OnViewPurchaseOrder));
        FormController.Register(typeof (Sage.MMS.POP.AmendPurchaseOrderDetailsForm), new System.EventHandler(OnAmendPurchaseOrder));
        FormController.Register(typeof (Sage.MMS.POP.ViewPurchaseReturnDetailsForm), new System.EventHandler(OnViewPurchaseReturn));
        FormController.Register(typeof (Sage.MMS.POP.AmendPurchaseReturnDetailsForm), new System.EventHandler(OnAmendPurchaseReturn));
        FormController.Register(typeof (Sage.MMS.POP.ViewPurchaseOrdersForStockItemForm), new System.EventHandler(OnViewPurchaseOrdersForStockItem));
        FormController.Register(typeof (Sage.MMS.SalesLedger.EnterInvoiceForm), new System.EventHandler(OnSalesInvoice));
        FormController.Register(typeof (Sage.MMS.SalesLedger.EnterCreditNoteForm), new System.EventHandler(OnSalesCreditNote));
        FormController.Register(typeof (Sage.MMS.SalesLedger.EnterReceiptForm), new System.EventHandler(OnSalesReceipt));
        FormController.Register(typeof (Sage.MMS.SalesLedger.EnterPaymentForm), new System.EventHandler(OnSalesPayment));
        FormController.Register(typeof (Sage.MMS.PurchaseLedger.EnterInvoiceForm), new System.EventHandler(OnPurchaseInvoice));
        FormController.Register(typeof (Sage.MMS.PurchaseLedger.EnterCreditNoteForm), new System.EventHandler(OnPurchaseCreditNote));
        FormController.Register(typeof (Sage.MMS.PurchaseLedger.EnterReceiptForm), new System.EventHandler(OnPurchaseReceipt));
        FormController.Register(typeof (Sage.MMS.PurchaseLedger.EnterPaymentForm), new System.EventHandler(OnPurchasePayment));
        FormController.Register(typeof (Sage.MMS.SystemManager.SystemSettingsForm), new System.EventHandler(OnSystemSettings));
        FormController.Register(typeof (Sage.MMS.SystemManager.ViewSystemSettingsForm), new System.EventHandler(OnViewSystemSettings));
        FormController.Register(typeof (Sage.MMS.Stock.ManageStockTakesForm), new System.EventHandler(OnManageStockTake));
        // EnterStockTakeValuesForm gets two handlers, which build EnterStockTakeValues and
        // EnterStockTakeTraceableValues respectively.
        FormController.Register(typeof (Sage.MMS.Stock.EnterStockTakeValuesForm), new System.EventHandler(OnEnterStockTakeValues));
        FormController.Register(typeof (Sage.MMS.Stock.EnterStockTakeValuesForm), new System.EventHandler(OnEnterStockTakeTraceableValues));
        // WarehouseDetailsForm also gets two handlers: the stock WarehouseDetails class and the
        // SOP WarehouseDefaultCompanionClass.
        FormController.Register(typeof (Sage.MMS.Stock.WarehouseDetailsForm), new System.EventHandler(OnWarehouseDetails));
        FormController.Register(typeof (Sage.MMS.Stock.WarehouseDetailsForm), new System.EventHandler(OnSopDefaultWarehouse));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewOrderFullForm), new System.EventHandler(OnSopOrderChangeDates));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewOrderFullForm), new System.EventHandler(OnSopOrderCustomerChange));
        FormController.Register(typeof (Sage.MMS.SOP.EnterNewOrderFullForm), new System.EventHandler(OnSopOrderDespatch));
        // POP EnterNewOrderForm, already paired with OnAnalysisCodesForm above, gets three more
        // handlers that build classes from the Trading namespace.
        FormController.Register(typeof (Sage.MMS.POP.EnterNewOrderForm), new System.EventHandler(OnMaintainOrder));
        FormController.Register(typeof (Sage.MMS.POP.EnterNewOrderForm), new System.EventHandler(OnMaintainPurchaseOrder));
        FormController.Register(typeof (Sage.MMS.POP.EnterNewOrderForm), new System.EventHandler(OnRequestedDates));
        // This runs only inside the host check, after every registration above.
        AddonInstaller.Install();
      }
      // From here on, each step runs in every host; the add-in is registered under the
      // SiteSpecific license type.
      Draroro.Sage200.Helpers.Messaging.RegisterAddon(LicenseTypeEnum.SiteSpecific);
      // The settings object is fetched once and reused for the override, logging and linked-type
      // checks below; only the override branch calls Update to save changes.
      QUAVONEXSetting settings = QUAVONEXSettings.Fetch();
      string machineName = Environment.MachineName.ToUpper();
      // When the license serial number equals one looked-up value, or the upper-cased machine name
      // equals either of two others, both AutomationPath and LoggingFolder are rebuilt and saved.
      // Each path is the same prefix plus the upper-cased machine name plus its own suffix.
      if (QUAVONEXLicense.SerialNumber == EncodedStrings.Get(8786) || machineName == EncodedStrings.Get(10384) || machineName == EncodedStrings.Get(10399))
      {
        settings.AutomationPath = EncodedStrings.Get(10897) + machineName + EncodedStrings.Get(10928);
        settings.LoggingFolder = EncodedStrings.Get(10897) + machineName + EncodedStrings.Get(10823);
        settings.Update();
      }
      // With no logging folder, an error box is shown, Log.Initialise is skipped and the
      // constructor carries on. Otherwise logs go to a subfolder named after the active company:
      // folder F and company C give Path.Combine(F, C), that is F\C, so each company logs
      // separately.
      if (string.IsNullOrEmpty(settings.LoggingFolder))
        MessageBox.Show(EncodedStrings.Get(13760), EncodedStrings.Get(13711), MessageBoxButtons.OK, MessageBoxIcon.Hand);
      else
        Log.Initialise(System.IO.Path.Combine(settings.LoggingFolder, Sage.Accounting.Application.StaticActiveCompanyName), settings.TracingEnabled);
      // CheckTypes runs only while LinkedTransTypesUpdated is false; this constructor never sets
      // that flag itself.
      if (!settings.LinkedTransTypesUpdated)
        TLTDSOPLinkedTransactions.CheckTypes();
      // A failed license download is logged and swallowed, so construction still completes. This
      // is the last step, after logging has been set up.
      try
      {
        QUAVONEXLicense.CheckDownloadNewLicense();
      }
      catch (Exception ex)
      {
        Log.Error(ex.Message);
      }
    }

    /// <summary>
    /// Message handler for traceable bin item deletions, called with the deleted item as sender. It
    /// changes no data and only writes log entries. It logs the deletion itself, then the traceable
    /// items matching the bin item's TraceableItemDbKey. For each trace despatch/receipt line of
    /// the bin item, it logs every SOP despatch/receipt line and document that line points to. Any
    /// exception is logged with a looked-up prefix, and the same empty Response is returned on
    /// every path, so a failure reaches the caller only as a log entry.
    /// </summary>
    public static Sage.Common.Messaging.Response TraceableBinItem_Deleted(
      object sender,
      Sage.Common.Messaging.MessageArgs e)
    {
      try
      {
        // A sender of any other type skips all logging and still gets the empty response.
        if (sender is Sage.Accounting.Stock.TraceableBinItem traceableBinItem)
        {
          Log.Info(string.Format(EncodedStrings.Get(13742), ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).BinName, ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).TraceableBinItem, Sage.Accounting.Application.ActiveUserName));
          // The lookup is by the bin item's TraceableItemDbKey. An empty result gets its own log
          // line rather than an error, and otherwise each match is logged with its identification
          // number.
          Sage.ObjectStore.PersistentObjectCollection traceableItems = (Sage.ObjectStore.PersistentObjectCollection) new Sage.Accounting.Stock.TraceableItems();
          traceableItems.Query.Filters.Add(new Sage.ObjectStore.Filter(EncodedStrings.Get(14951), (object) ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).TraceableItemDbKey));
          traceableItems.Find();
          if (traceableItems.IsEmpty)
            Log.Info(string.Format(EncodedStrings.Get(14961), ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).TraceableBinItem));
          foreach (Sage.Accounting.Stock.TraceableItem traceableItem in (IEnumerable) traceableItems)
            Log.Info(string.Format(EncodedStrings.Get(14868), ((Sage.Accounting.PersistentTraceableItem) traceableItem).IdentificationNo, ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).TraceableBinItem));
          // Trace lines are matched on the bin item value itself rather than on a key, and a
          // separate message is logged when none exist.
          Sage.ObjectStore.PersistentObjectCollection traceLines = (Sage.ObjectStore.PersistentObjectCollection) new Sage.Accounting.Stock.TraceSOPDespRcptLines();
          traceLines.Query.Filters.Add(new Sage.ObjectStore.Filter(EncodedStrings.Get(1534), (object) ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).TraceableBinItem));
          traceLines.Find();
          if (traceLines.IsEmpty)
            Log.Info(string.Format(EncodedStrings.Get(1376), ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).TraceableBinItem));
          foreach (Sage.Accounting.Stock.TraceSOPDespRcptLine traceSopDespRcptLine in (IEnumerable) traceLines)
          {
            // The queries nest three deep: one SOPDespatchReceiptLines query per trace line and
            // one SOPDespatchReceipts query per despatch line. A bin item with 3 trace lines, each
            // pointing at 1 despatch line, runs 1 + 1 + 3 + 3 = 8 Find calls in total.
            Sage.ObjectStore.PersistentObjectCollection despatchLines = (Sage.ObjectStore.PersistentObjectCollection) new Sage.Accounting.SOP.SOPDespatchReceiptLines();
            despatchLines.Query.Filters.Add(new Sage.ObjectStore.Filter(EncodedStrings.Get(1298), (object) ((Sage.Accounting.PersistentTraceSOPDespRcptLine) traceSopDespRcptLine).SOPDespatchReceiptLineDbKey));
            despatchLines.Find();
            foreach (Sage.Accounting.SOP.SOPDespatchReceiptLine despatchLine in (IEnumerable) despatchLines)
            {
              Sage.ObjectStore.PersistentObjectCollection despatches = (Sage.ObjectStore.PersistentObjectCollection) new Sage.Accounting.SOP.SOPDespatchReceipts();
              despatches.Query.Filters.Add(new Sage.ObjectStore.Filter(EncodedStrings.Get(1323), (object) ((Sage.Accounting.PersistentSOPDespatchReceiptLine) despatchLine).SOPDespatchReceiptDbKey));
              despatches.Find();
              foreach (Sage.Accounting.SOP.SOPDespatchReceipt despatch in (IEnumerable) despatches)
              {
                // Each entry joins the document number from the innermost level with the quantity
                // and order/return number from the despatch line, giving one entry per matching
                // document.
                Log.Info(string.Format(EncodedStrings.Get(1336), ((Sage.Accounting.PersistentSOPDespatchReceipt) despatch).DocumentNo, ((Sage.Accounting.PersistentSOPDespatchReceiptLine) despatchLine).DespatchReceiptQuantity, ((Sage.Accounting.PersistentSOPDespatchReceiptLine) despatchLine).OrderReturnNo, ((Sage.Accounting.PersistentTraceableBinItem) traceableBinItem).TraceableBinItem));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Only the exception message is logged after the prefix; the stack trace is not written.
        Log.Error(EncodedStrings.Get(1264) + ex.Message);
      }
      return new Sage.Common.Messaging.Response(Sage.Common.Messaging.ResponseArgs.Empty);
    }

    private void ShowSplash() => Application.Run((Form) new Splash());

    /// <summary>
    /// Each handler below receives the opened form as o. The as cast yields null when o is not an
    /// AmendableForm, and that null is what the customisation constructor receives. The new object
    /// is not stored, so anything it does has to be set up by its constructor.
    /// </summary>
    private void OnSopOrderLine(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderLine(o as Sage.Common.Amendability.AmendableForm);

    private void OnPopOrderLine(object o, EventArgs e) => new Draroro.Sage200.Customisations.POP.MaintainOrderLine(o as Sage.Common.Amendability.AmendableForm);

    private void OnMaintainAnalysisCodes(object o, EventArgs e) => new Draroro.Sage200.Customisations.SystemManager.MaintainAnalysisCodes(o as Sage.Common.Amendability.AmendableForm);

    /// <summary>
    /// This handler and OnAnalysisCodesForm are the only form handlers that catch and log
    /// exceptions. The other handlers let a failing constructor's exception propagate to whoever
    /// raised the event.
    /// </summary>
    private void OnStockItemForm(object o, EventArgs e)
    {
      try
      {
        new Draroro.Sage200.Customisations.Shared.HierarchicalAnalysisCodes(o as Sage.Common.Amendability.AmendableForm, EncodedStrings.Get(1111));
      }
      catch (Exception ex)
      {
        Log.Error(EncodedStrings.Get(1732) + ex.Message);
      }
    }

    /// <summary>
    /// This handler is shared by many customer, supplier, SOP and POP forms. Its looked-up argument
    /// and its log prefix both differ from OnStockItemForm's, so log entries show which of the two
    /// paths failed.
    /// </summary>
    private void OnAnalysisCodesForm(object o, EventArgs e)
    {
      try
      {
        new Draroro.Sage200.Customisations.Shared.HierarchicalAnalysisCodes(o as Sage.Common.Amendability.AmendableForm, EncodedStrings.Get(1774));
      }
      catch (Exception ex)
      {
        Log.Error(EncodedStrings.Get(1679) + ex.Message);
      }
    }

    /// <summary>
    /// The four SOP view and amend handlers, and the enter order, return, quotation and pro forma
    /// handlers further down, all build the same SOP.OrderReturn class, one method per
    /// registration.
    /// </summary>
    private void OnViewOrderDetails(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnAmendOrderDetails(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnViewSalesReturnDetails(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnAmendSalesReturnDetails(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnArchiveSopHistory(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.ArchiveHistory(o as Sage.Common.Amendability.AmendableForm);

    /// <summary>
    /// Opens the settings dialog modally, and using disposes it once ShowDialog returns. The sender
    /// and arguments are ignored.
    /// </summary>
    private void OnBatchStockTransferSettings(object o, EventArgs e)
    {
      using (Draroro.Sage200.Forms.Stock.StockTransferSettingsForm transferSettingsForm = new Draroro.Sage200.Forms.Stock.StockTransferSettingsForm())
        transferSettingsForm.ShowDialog();
    }

    private void OnSystemSettings(object o, EventArgs e) => new Draroro.Sage200.Customisations.SystemManager.SystemSettings(o as Sage.Common.Amendability.AmendableForm);

    private void OnViewSystemSettings(object o, EventArgs e) => new Draroro.Sage200.Customisations.SystemManager.ViewSystemSettings(o as Sage.Common.Amendability.AmendableForm);

    private void OnPurchasePayment(object o, EventArgs e) => new Draroro.Sage200.Customisations.PurchaseLedger.Payment(o as Sage.Common.Amendability.AmendableForm);

    private void OnPurchaseReceipt(object o, EventArgs e) => new Draroro.Sage200.Customisations.PurchaseLedger.Receipt(o as Sage.Common.Amendability.AmendableForm);

    private void OnPurchaseCreditNote(object o, EventArgs e) => new Draroro.Sage200.Customisations.PurchaseLedger.CreditNote(o as Sage.Common.Amendability.AmendableForm);

    private void OnPurchaseInvoice(object o, EventArgs e) => new Draroro.Sage200.Customisations.PurchaseLedger.Invoice(o as Sage.Common.Amendability.AmendableForm);

    private void OnSalesPayment(object o, EventArgs e) => new Draroro.Sage200.Customisations.SalesLedger.Payment(o as Sage.Common.Amendability.AmendableForm);

    private void OnSalesReceipt(object o, EventArgs e) => new Draroro.Sage200.Customisations.SalesLedger.Receipt(o as Sage.Common.Amendability.AmendableForm);

    private void OnSalesCreditNote(object o, EventArgs e) => new Draroro.Sage200.Customisations.SalesLedger.CreditNote(o as Sage.Common.Amendability.AmendableForm);

    private void OnSalesInvoice(object o, EventArgs e) => new Draroro.Sage200.Customisations.SalesLedger.Invoice(o as Sage.Common.Amendability.AmendableForm);

    private void OnManageStockTake(object o, EventArgs e) => new Draroro.Sage200.Customisations.Stock.ManageStockTake(o as Sage.Common.Amendability.AmendableForm);

    /// <summary>
    /// All four POP view and amend handlers build the same POP.OrderReturn class.
    /// </summary>
    private void OnViewPurchaseOrder(object o, EventArgs e) => new Draroro.Sage200.Customisations.POP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnAmendPurchaseOrder(object o, EventArgs e) => new Draroro.Sage200.Customisations.POP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnViewPurchaseReturn(object o, EventArgs e) => new Draroro.Sage200.Customisations.POP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnAmendPurchaseReturn(object o, EventArgs e) => new Draroro.Sage200.Customisations.POP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnViewPurchaseOrdersForStockItem(object o, EventArgs e) => new Draroro.Sage200.Customisations.POP.ViewPurchaseOrdersForStockItem(o as Sage.Common.Amendability.AmendableForm);

    private void OnEnterSalesOrder(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnEnterSalesReturn(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnEnterQuotation(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnViewSalesOrdersForStockItem(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.ViewSalesOrdersForStockItem(o as Sage.Common.Amendability.AmendableForm);

    private void OnEnterProForma(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturn(o as Sage.Common.Amendability.AmendableForm);

    private void OnWarehouseDetails(object o, EventArgs e) => new Draroro.Sage200.Customisations.Stock.WarehouseDetails(o as Sage.Common.Amendability.AmendableForm);

    private void OnEnterStockTakeValues(object o, EventArgs e) => new Draroro.Sage200.Customisations.Stock.EnterStockTakeValues(o as Sage.Common.Amendability.AmendableForm);

    /// <summary>
    /// This is built for the same form type as OnEnterStockTakeValues, with each running from its
    /// own registration.
    /// </summary>
    private void OnEnterStockTakeTraceableValues(object o, EventArgs e) => new Draroro.Sage200.Customisations.Stock.EnterStockTakeTraceableValues(o as Sage.Common.Amendability.AmendableForm);

    /// <summary>
    /// This is the second handler registered for WarehouseDetailsForm.
    /// </summary>
    private void OnSopDefaultWarehouse(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.WarehouseDefaultCompanionClass(o as Sage.Common.Amendability.AmendableForm);

    /// <summary>
    /// This and the next two handlers are three of the five paired with EnterNewOrderFullForm.
    /// </summary>
    private void OnSopOrderChangeDates(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturnChangeDatesCompanionClass(o as Sage.Common.Amendability.AmendableForm);

    private void OnSopOrderCustomerChange(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturnCustomerChangeCompanionClass(o as Sage.Common.Amendability.AmendableForm);

    private void OnSopOrderDespatch(object o, EventArgs e) => new Draroro.Sage200.Customisations.SOP.OrderReturnDespatchCompanionClass(o as Sage.Common.Amendability.AmendableForm);

    /// <summary>
    /// This and the next two handlers are paired with POP EnterNewOrderForm, alongside
    /// OnAnalysisCodesForm.
    /// </summary>
    private void OnMaintainOrder(object o, EventArgs e) => new Draroro.Sage200.Customisations.Trading.MaintainOrder(o as Sage.Common.Amendability.AmendableForm);

    private void OnMaintainPurchaseOrder(object o, EventArgs e) => new Draroro.Sage200.Customisations.Trading.MaintainPurchaseOrder(o as Sage.Common.Amendability.AmendableForm);

    private void OnRequestedDates(object o, EventArgs e) => new Draroro.Sage200.Customisations.Trading.RequestedDates(o as Sage.Common.Amendability.AmendableForm);
  }
}
