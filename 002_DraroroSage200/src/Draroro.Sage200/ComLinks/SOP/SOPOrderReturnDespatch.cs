/*
 * Puts a split save button on a sales order form's button panel, after removing the panel's first
 * control. The button's menu chooses what follows the save: nothing, acknowledge, or acknowledge
 * and then despatch, invoice and post in growing steps. A menu click records the choice in
 * _SaveWith and raises the form's save button click through reflection, so the form runs its usual
 * save. When EndSave fires, the choice is read and cleared, and if the save succeeded it is
 * carried out on the bound order through Helpers.SOP.
 */
using Sage.Accounting.SOP;
using Sage.Common.Amendability;
using System;
using Draroro.Sage200.Controls;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Customisations.SOP
{
    internal class OrderReturnDespatchCompanionClass
    {
        private AmendableForm _Form;
        private ContainerSplitButton _BtnSplitSave;
        /// <summary>
        /// Null means a plain save. The menu handler sets it just before triggering the save, and
        /// every EndSave clears it, successful or not, so a choice never carries over to a later
        /// save.
        /// </summary>
        private UtilityEnum? _SaveWith;
        private Sage.Common.Controls.Button _BtnSave;
        private System.Reflection.MethodInfo _OnClick;

        internal OrderReturnDespatchCompanionClass(AmendableForm Form)
        {
            this._Form = Form;

            // The availability extender registered under the LblSaveWith key is reused to give the
            // new split button availability handling.
            Sage.Common.Controls.AvailabilityExtender GenericAvailabilityExtender = null;
            foreach (System.Collections.DictionaryEntry de in this._Form.GetAvailabilityExtenders())
            {
                if (de.Key.ToString() == "LblSaveWith")
                {
                    GenericAvailabilityExtender = de.Value as Sage.Common.Controls.AvailabilityExtender;
                    break;
                }
            }

            this._BtnSave = this._Form.FindControlByName("BtnSave").UnderlyingControl as Sage.Common.Controls.Button;
            // OnClick is non-public on the Sage button, so it is found by reflection and later
            // invoked to raise the save button's click in code.
            this._OnClick = typeof(global::Sage.Common.Controls.Button).GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

            System.Windows.Forms.Control c = this._Form.FindControlByName("ButtonPanel1").UnderlyingControl as global::Sage.Common.Controls.ButtonPanel;
            c.Controls.RemoveAt(0);

            var buttonMenu = new System.Windows.Forms.ContextMenuStrip();
            // These texts are matched exactly in BtnSplitSave_MenuItemClicked, so renaming one
            // here needs the same change there.
            buttonMenu.Items.Add("Save");
            buttonMenu.Items.Add("Save and Acknowledge");
            buttonMenu.Items.Add("Save and Despatch");
            buttonMenu.Items.Add("Save and Despatch and Invoice");
            buttonMenu.Items.Add("Save, Despatch, Invoice and Post");
            buttonMenu.ItemClicked += BtnSplitSave_MenuItemClicked;

            this._BtnSplitSave = new ContainerSplitButton();
            this._BtnSplitSave.ContextMenuStrip = buttonMenu;
            this._BtnSplitSave.Text = "Save";
            this._BtnSplitSave.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this._BtnSplitSave.AutoSize = false;
            this._BtnSplitSave.Height = 26;
            this._BtnSplitSave.Width = 120;
            this._BtnSplitSave.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this._BtnSplitSave.CalculateSplitRect = true;
            this._BtnSplitSave.AlwaysHoverChange = true;
            this._BtnSplitSave.AlwaysDropDown = true;
            this._BtnSplitSave.Text = "Save";

            c.Controls.Add(this._BtnSplitSave);
            this._BtnSplitSave.Location = new System.Drawing.Point(0,  11);

            GenericAvailabilityExtender.SetDetermineAvailability(this._BtnSplitSave, true);
            GenericAvailabilityExtender.Reindicate();

            this._Form.EndSave += this._Form_EndSave;
        }

        private void _Form_EndSave(bool success)
        {
            try
            {
                var saveWith = this._SaveWith;
                this._SaveWith = null;

                if (!success)
                    return;

                if (!saveWith.HasValue)
                    return;

                // Every chosen action starts with Acknowledge. Save and Acknowledge has no case in
                // the switch, so it only acknowledges, while Save and Despatch and Invoice runs
                // Acknowledge, Despatch and Invoice in that order.
                var order = (this._Form.BoundObjects as System.Collections.ArrayList)[1] as SOPOrder;

                Helpers.SOP.Acknowledge(order);

                switch (saveWith)
                {
                    case UtilityEnum.SopSaveAndDespatch:
                        Helpers.SOP.Despatch(order);
                        break;
                    case UtilityEnum.SopSaveDespatchAndInvoice:
                        Helpers.SOP.Despatch(order);
                        Helpers.SOP.Invoice(order);
                        break;
                    case UtilityEnum.SopSaveDespatchInvoiceAndPost:
                        Helpers.SOP.Despatch(order);
                        Helpers.SOP.Invoice(order);
                        Helpers.SOP.Post(order);
                        break;
                }
            }
            catch (Exception exception)
            {
                // An exception in any step skips the later steps, leaving the earlier ones done,
                // and is reported through Utils.Alert.
                Utils.Alert(exception);
            }
        }

        private void BtnSplitSave_MenuItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Text)
            {
                case "Save":
                    this._SaveWith = null;
                    break;
                case "Save and Acknowledge":
                    this._SaveWith = UtilityEnum.SopSaveAndAcknowledge;
                    break;
                case "Save and Despatch":
                    this._SaveWith = UtilityEnum.SopSaveAndDespatch;
                    break;
                case "Save and Despatch and Invoice":
                    this._SaveWith = UtilityEnum.SopSaveDespatchAndInvoice;
                    break;
                case "Save, Despatch, Invoice and Post":
                    this._SaveWith = UtilityEnum.SopSaveDespatchInvoiceAndPost;
                    break;
            }

            // _SaveWith must be set before this call because the save it starts ends in EndSave,
            // which reads the choice.
            this._OnClick.Invoke(this._BtnSave, new object[] { System.EventArgs.Empty });
        }
    }
}
