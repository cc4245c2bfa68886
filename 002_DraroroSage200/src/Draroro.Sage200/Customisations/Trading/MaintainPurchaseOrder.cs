/*
 * Replaces the purchase order form's save button with a split button whose menu offers a plain
 * save or a save with a follow-up step. Picking an item records the choice in utility. It then
 * drives the form's own save button through its non-public OnButtonClick method, so the standard
 * save path runs. When the save ends, Form_EndSave reads utility and, for the print choice, prints
 * the saved order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Sage.Accounting.POP;
using Sage.Common.Amendability;
using Draroro.Sage200.Controls;
using Draroro.Sage200.Models;

namespace Draroro.Sage200.Customisations.Trading
{
    internal class MaintainPurchaseOrder
    {
        private AmendableForm form;
        private ContainerSplitButton btnSplitSave;
        /// <summary>
        /// Null means a plain save; any other value is the follow-up chosen from the menu. It keeps
        /// its last value until another menu item is clicked.
        /// </summary>
        private UtilityEnum? utility;
        private Sage.Common.Controls.Button btnSave;
        /// <summary>
        /// Found once by reflection with NonPublic and Instance flags. Invoking it on btnSave runs
        /// the form's normal save handling.
        /// </summary>
        private System.Reflection.MethodInfo onButtonClick;
       

        internal MaintainPurchaseOrder(AmendableForm Form)
        {
            form = Form;
            Sage.Common.Controls.AvailabilityExtender saveAvailabilityExtender = null;
            // Finds the availability extender registered under "btnSave" so the new button can be
            // registered with it.
            foreach (System.Collections.DictionaryEntry kvp in form.GetAvailabilityExtenders())
            {
                if (kvp.Key.ToString() == "btnSave")
                {
                    saveAvailabilityExtender = kvp.Value as Sage.Common.Controls.AvailabilityExtender;
                    break;
                }
            }

            btnSave = form.FindControlByName("btnSave").UnderlyingControl as Sage.Common.Controls.Button;
            onButtonClick = typeof(Sage.Common.Controls.Button).GetMethod("OnButtonClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);



            var btnSaveContainerControl = (Control)(form.FindControlByName("ctlButtons").UnderlyingControl as Sage.Common.Controls.ControlPanel);
            // Removes whatever control sits first in the ctlButtons panel; the split button is
            // added to the panel afterwards at (0, 11).
            btnSaveContainerControl.Controls.RemoveAt(0);
            ContextMenuStrip cmsSave = new ContextMenuStrip();
            cmsSave.Items.Add("Save and Print");
            cmsSave.Items.Add("Save and Receive");
            cmsSave.Items.Add("Save, Receive and Match Invoice");
            cmsSave.Items.Add("Save");
            cmsSave.ItemClicked += CmsSave_ItemClicked;

            btnSplitSave = new ContainerSplitButton();
            btnSplitSave.ContextMenuStrip = cmsSave;
            btnSplitSave.Text = "Save and Print";
            btnSplitSave.TextAlign = ContentAlignment.MiddleLeft;
            btnSplitSave.AutoSize = false;
            btnSplitSave.Height = 26;
            btnSplitSave.Width = 120;
            btnSplitSave.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            btnSplitSave.CalculateSplitRect = true;
            btnSplitSave.AlwaysHoverChange = true;
            btnSplitSave.AlwaysDropDown = true;
            btnSplitSave.Text = "Save and Print";
            btnSaveContainerControl.Controls.Add(btnSplitSave);
            btnSplitSave.Location = new System.Drawing.Point(0, 11);
            // The form must have an extender keyed "btnSave"; otherwise saveAvailabilityExtender
            // is still null here.
            saveAvailabilityExtender.SetDetermineAvailability(btnSplitSave, true);
            Extensions.Reindicate(saveAvailabilityExtender);

            form.EndSave += Form_EndSave;



        }

        /// <summary>
        /// Runs after each save through the form and does nothing when the save failed or utility
        /// is null. Only PopSaveAndPrint leads to further work here: the bound order
        /// (BoundObjects[1]) is printed through Helpers.POP.PrintOrder, and any error goes to
        /// Utils.Alert.
        /// </summary>
        private void Form_EndSave(bool success)
        {
            try
            {
                if (success)
                {
                    if (utility == null)
                        return;
                    POPOrder order = (form.BoundObjects as System.Collections.ArrayList)[1] as POPOrder;
                    if (utility == UtilityEnum.PopSaveAndPrint)
                    {
                        Draroro.Sage200.Helpers.POP.PrintOrder(order);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// The menu text selects the follow-up; for example, "Save and Receive" sets
        /// PopSaveAndReceive before the save is triggered. Text matching no case leaves utility
        /// unchanged but still triggers the save.
        /// </summary>
        private void CmsSave_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Text)
            {
                case "Save":
                    utility = null;
                    break;
                case "Save and Print":
                    utility = UtilityEnum.PopSaveAndPrint;
                    break;
                case "Save and Receive":
                    utility = UtilityEnum.PopSaveAndReceive;
                    break;
                case "Save, Receive and Match Invoice":
                    utility = UtilityEnum.PopSaveReceiveAndMatchInvoice;
                    break;
            }
            onButtonClick.Invoke(this.btnSave, new object[] { EventArgs.Empty });
        }


    }
}
