/*
 * Adds a POP Default check box to the warehouse details panel and keeps it in step with the
 * default purchase warehouse held in the QUAVONEX settings record. Settings are fetched once when
 * the form opens. The box starts checked when the stored key matches the bound warehouse. After a
 * successful save, a checked box makes this warehouse the default.
 */
using System;
using System.Drawing;
using Sage.Common.Amendability;
using Sage.Accounting.Stock;
using Sage.ObjectStore;

using Draroro.Sage200;

namespace Draroro.Sage200.Customisations.Stock
{
    public class WarehouseDetails
    {
        public WarehouseDetails(AmendableForm Form)
        {
            new WarehouseDefaultPurchaseWarehouse(Form);
        }

    }

    class WarehouseDefaultPurchaseWarehouse
    {
        AmendableForm form;
        QUAVONEXSetting settings;
        Sage.ObjectStore.Controls.CheckBox defaultWarehouseCheckBox;
        internal WarehouseDefaultPurchaseWarehouse(AmendableForm Form)
        {
            form = Form;
            // This settings object is kept for the life of the form and is the one updated on
            // save.
            settings = QUAVONEXSettings.Fetch();
            AmendableControl container = form.FindControlByName("DetailsPanel");
            defaultWarehouseCheckBox = container.Controls[container.Controls.Add("ChkPOPDefaultWarehouse", "Sage.ObjectStore.Controls.CheckBox")].UnderlyingControl as Sage.ObjectStore.Controls.CheckBox;
            defaultWarehouseCheckBox.Text = "POP Default";
            defaultWarehouseCheckBox.Location = new Point(255, 82);
            defaultWarehouseCheckBox.Width = 80;
            Warehouse warehouse = form.BoundObjects[0] as Warehouse;
            if (warehouse != null)
            {
                // The box stays unchecked if the first bound object is not a Warehouse.
                defaultWarehouseCheckBox.Checked = settings.POPDefaultWarehouseDbKey == warehouse.Warehouse;
            }
            form.EndSave += OnEndSave;
        }

        void OnEndSave(bool saved)
        {
            try
            {
                // Only runs after a successful save and with the box checked; unchecking it writes
                // nothing, so any stored default is left as it was.
                if (saved)
                {
                    Warehouse warehouse = form.BoundObjects[0] as Warehouse;
                    if (defaultWarehouseCheckBox.Checked)
                    {
                        settings.POPDefaultWarehouse = warehouse;
                        using (PersistentObjectTransaction txn = new PersistentObjectTransaction())
                        {
                            settings.Update();
                            txn.Commit();
                        }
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
