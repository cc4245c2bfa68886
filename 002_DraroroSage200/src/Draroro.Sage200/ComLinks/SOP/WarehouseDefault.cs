/*
 * Adds an "SOP Default" check box to a warehouse form's details panel. It is ticked when the bound
 * warehouse matches the default warehouse key in the settings fetched at construction. After a
 * successful save, a ticked box stores the warehouse as the SOP default and updates those settings
 * inside a persistent object transaction.
 */
using System;
using Sage.Common.Amendability;
using Sage.Accounting.Stock;

namespace Draroro.Sage200.Customisations.SOP
{
    internal class WarehouseDefaultCompanionClass
    {
        private AmendableForm _Form;
        private QUAVONEXSetting _Settings;
        private Sage.ObjectStore.Controls.CheckBox _ChkSOPDefault;

        internal WarehouseDefaultCompanionClass(AmendableForm Form)
        {
            this._Form = Form;
            this._Settings = QUAVONEXSettings.Fetch();

            AmendableControl container = this._Form.FindControlByName("DetailsPanel");
            this._ChkSOPDefault = container.Controls[container.Controls.Add("ChkSOPDefaultWarehouse", "Sage.ObjectStore.Controls.CheckBox")].UnderlyingControl as Sage.ObjectStore.Controls.CheckBox;
            this._ChkSOPDefault.Text = "SOP Default";
            // Fixed position within the details panel, given in panel coordinates.
            this._ChkSOPDefault.Location = new System.Drawing.Point(175, 82);
            this._ChkSOPDefault.Width = 80;

            var warehouse = (this._Form.BoundObjects as System.Collections.ArrayList)[0] as Warehouse;
            if (warehouse != null)
            {
                // Ticked only when the stored key equals this warehouse's key; if no warehouse is
                // bound, the box stays unticked.
                this._ChkSOPDefault.Checked = this._Settings.SOPDefaultWarehouseDbKey == warehouse.Warehouse;
            }

            this._Form.EndSave += this._Form_EndSave;
        }

        private void _Form_EndSave(bool success)
        {
            try
            {
                if (!success)
                    return;

                // Read again after the save, so a warehouse created by this save is the one
                // stored.
                var warehouse = (this._Form.BoundObjects as System.Collections.ArrayList)[0] as Warehouse;

                // Unticking does nothing here: only a ticked box writes, and an existing default
                // is left as it is.
                if (!this._ChkSOPDefault.Checked)
                    return;

                this._Settings.SOPDefaultWarehouse = warehouse;

                using (var transaction = new Sage.ObjectStore.PersistentObjectTransaction())
                {
                    this._Settings.Update();
                    // If Update throws, Commit is skipped and the error is shown by the alert
                    // below.
                    transaction.Commit();
                }
            }
            catch (Exception exception)
            {
                Utils.Alert(exception);
            }
        }
    }
}
