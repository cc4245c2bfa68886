/*
 * Sets the warehouse on a purchase order form whenever a supplier is picked through any of three
 * lookups: account reference, short name or post code. Each lookup's event funnels into
 * SetDefaultWarehouse. That method reads the warehouse whose key is held in the settings and
 * writes it to both the warehouse lookup control and the bound order, so the screen and the data
 * agree.
 */
using System;
using System.Collections;
using Sage.Accounting.POP;
using Sage.Accounting.PurchaseLedger;
using Sage.Common.Amendability;
using Sage.MMS.Controls;

namespace Draroro.Sage200.Customisations.Trading
{
    internal class MaintainOrder
    {
        private AmendableForm form;
        private QUAVONEXSetting setting;

        internal MaintainOrder(AmendableForm Form)
        {
            form = Form;
            // Settings are fetched once here, so a change to the default warehouse key affects
            // only forms opened afterwards.
            setting = QUAVONEXSettings.Fetch();
            (form.FindControlByName("ddlCustomer").UnderlyingControl as SupplierAccRefLookup).SupplierAccRefSelected +=
                new SupplierAccRefSelectedEventHandler(SupplierAccRef_SupplierSelected);
            (form.FindControlByName("ddlCustomerShortName").UnderlyingControl as SupplierShortNameLookup).SupplierShortNameSelected +=
                new SupplierShortNameSelectedEventHandler(SupplierShortName_SupplierSelected);
            (form.FindControlByName("ddlCustomerPostCode").UnderlyingControl as SupplierPostCodeLookup).SupplierPostCodeSelected +=
                new SupplierPostCodeSelectedEventHandler(SupplierPostCode_SupplierSelected);
        }

        private void SupplierPostCode_SupplierSelected(object sender, SupplierPostCodeLookupItemSelectedEventArgs e)
        {
            SetDefaultWarehouse(e.SelectedSupplier);
        }

        private void SupplierShortName_SupplierSelected(object sender, SupplierShortNameLookupItemSelectedEventArgs e)
        {
            SetDefaultWarehouse(e.SelectedSupplier);
        }

        private void SupplierAccRef_SupplierSelected(object sender, SupplierAccRefLookupItemSelectedEventArgs e)
        {
            SetDefaultWarehouse(e.SelectedSupplier);
        }

        /// <summary>
        /// The supplier argument isn't consulted, so the warehouse comes from the settings key
        /// whichever supplier is chosen. Any exception is shown through Utils.Alert rather than
        /// passed back to the lookup.
        /// </summary>
        private void SetDefaultWarehouse(Supplier supplier)
        {
            try
            {
                Sage.Accounting.Stock.Warehouse warehouse = new Sage.Accounting.Stock.Warehouse();
                warehouse.Read(setting.POPDefaultWarehouseDbKey);

                if (warehouse != null)
                {
                    (form.FindControlByName("ddlWarehouse").UnderlyingControl as WarehousesLookup).Warehouse =
                        warehouse;
                    ((form.BoundObjects as ArrayList)[1] as POPOrderReturn).Warehouse = warehouse;
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }


        }
    }
}
