/*
 * Sets a sales order or return's warehouse to a configured default whenever a customer is picked
 * on the form. The constructor fetches the settings once and hooks the account-reference and
 * short-name customer lookups, plus the post-code lookup if the form has one. All three events go
 * to one handler. It ignores the chosen customer, reads the warehouse whose key the settings hold,
 * and writes it to both the form's warehouse lookup and the bound order object.
 */
using System;
using Sage.Common.Amendability;
using Sage.Accounting.SalesLedger;
using Sage.MMS.Controls;
using Sage.Accounting.SOP;
using Sage.Accounting.Stock;

namespace Draroro.Sage200.Customisations.SOP
{
    internal class OrderReturnCustomerChangeCompanionClass
    {
        private AmendableForm _Form;
        /// <summary>
        /// Fetched once per instance, so a default warehouse changed in settings after the form
        /// opens is not seen by this form.
        /// </summary>
        private QUAVONEXSetting _Settings;

        internal OrderReturnCustomerChangeCompanionClass(AmendableForm Form)
        {
            this._Form = Form;
            this._Settings = QUAVONEXSettings.Fetch();

            (this._Form.FindControlByName("CustomerAccRef").UnderlyingControl as CustomerAccRefLookup).CustomerAccRefSelected += OrderReturnCustomerChangeCompanionClass_CustomerAccRefSelected;
            (this._Form.FindControlByName("CustomerShortNameLookup").UnderlyingControl as CustomerShortNameLookup).CustomerShortNameSelected += OrderReturnCustomerChangeCompanionClass_CustomerShortNameSelected;
            // The post-code lookup may be absent; without this check, reading UnderlyingControl
            // from a null result would throw before the event could be attached.
            if (this._Form.FindControlByName("CustomerPostCodeLookup") != null)
                (this._Form.FindControlByName("CustomerPostCodeLookup").UnderlyingControl as CustomerPostCodeLookup).CustomerPostCodeSelected += OrderReturnCustomerChangeCompanionClass_CustomerPostCodeSelected;
        }

        private void OrderReturnCustomerChangeCompanionClass_CustomerPostCodeSelected(object sender, CustomerPostCodeLookupItemSelectedEventArgs e)
        {
            this.OrderReturnCustomerChange_Handler(e.SelectedCustomer);
        }

        private void OrderReturnCustomerChangeCompanionClass_CustomerShortNameSelected(object sender, CustomerShortNameLookupItemSelectedEventArgs e)
        {
            this.OrderReturnCustomerChange_Handler(e.SelectedCustomer);
        }

        private void OrderReturnCustomerChangeCompanionClass_CustomerAccRefSelected(object sender, CustomerAccRefLookupItemSelectedEventArgs e)
        {
            this.OrderReturnCustomerChange_Handler(e.SelectedCustomer);
        }

        private void OrderReturnCustomerChange_Handler(Customer Cust)
        {
            // A failed warehouse read, or a bound object at position 1 that is not an
            // SOPOrderReturn, raises an exception here. Utils.Alert reports it instead of letting
            // it escape the lookup event.
            try
            {
                var wh = new Warehouse();

                wh.Read(this._Settings.SOPDefaultWarehouseDbKey);

                if (wh != null)
                {
                    (this._Form.FindControlByName("Warehouse").UnderlyingControl as WarehousesLookup).Warehouse = wh;
                }

                ((this._Form.BoundObjects as System.Collections.ArrayList)[1] as SOPOrderReturn).Warehouse = wh;
            }
            catch (Exception exception)
            {
                Utils.Alert(exception);
            }
        }
    }
}
