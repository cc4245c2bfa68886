/*
 * Adds landed-cost entry to a purchase order line form, but only when the landed-costs setting is
 * on and the line is a standard line that has been received and not yet invoiced. The constructor
 * finds three controls by name, enables them and wires the handlers. Leaving the cost box
 * recomputes the displayed total. The EnabledChanged handlers turn the type list and cost box back
 * on whenever the form disables them. BeginSave copies the entered cost onto the bound line.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Sage.ObjectStore;
using Sage.Accounting.POP;

namespace Draroro.Sage200.Customisations.POP
{
    public class MaintainOrderLine
    {
        private Sage.Common.Amendability.AmendableForm _Form;
        private Sage.ObjectStore.Controls.EnumComboBox ddlLandCostType;
        private Sage.ObjectStore.Controls.NumberTextBox txtLandCosts;
        private Sage.ObjectStore.Controls.NumberTextBox txtTotalLandCost;

        public MaintainOrderLine(Sage.Common.Amendability.AmendableForm Form)
        {
            _Form = Form;
            // The line being edited is the first bound object; each handler reads it again rather
            // than keeping a reference.
            var line = (_Form.BoundObjects as ArrayList)[0] as Sage.Accounting.POP.POPOrderReturnLine;
            if (QUAVONEXSettings.Fetch().POPEnableLandedCosts)
            {
                if (line.LineType == Sage.Accounting.OrderProcessing.LineTypeEnum.EnumLineTypeStandard && line.ReceiptReturnQuantity != 0 && line.InvoiceCreditQuantity == 0)
                {
                    ddlLandCostType = (_Form.FindControlByName("ddlLandCostType").UnderlyingControl as Sage.ObjectStore.Controls.EnumComboBox);
                    txtLandCosts = (_Form.FindControlByName("txtLandCosts").UnderlyingControl as Sage.ObjectStore.Controls.NumberTextBox);
                    txtTotalLandCost = (_Form.FindControlByName("txtTotalLandCost").UnderlyingControl as Sage.ObjectStore.Controls.NumberTextBox);
                    ddlLandCostType.Enabled = true;
                    // At construction the cost box is enabled only when a type other than the
                    // first entry is selected.
                    if (ddlLandCostType.SelectedIndex != 0)
                    {
                        txtLandCosts.Enabled = true;
                    }
                    txtLandCosts.CausesValidation = false;
                    ddlLandCostType.EnabledChanged += DdlLandCostType_EnabledChanged;
                    txtLandCosts.EnabledChanged += TxtLandCosts_EnabledChanged;
                    txtLandCosts.Leave += TxtLandCosts_Leave; ;
                    _Form.BeginSave += _Form_BeginSave; ;

                }
            }
        }

        /// <summary>
        /// The total depends on the type index. Index 1 treats the entry as a percentage of the
        /// line total: 5 on a 200.00 line gives 200 × 0.05 = 10.00. Index 2 treats it as a per-unit
        /// amount: 3 × 4 units = 12. Index 0, any other index or a zero entry leaves the total at
        /// 0.
        /// </summary>
        private void TxtLandCosts_Leave(object sender, EventArgs e)
        {
            var line = (_Form.BoundObjects as ArrayList)[0] as POPOrderReturnLine;
            decimal total = 0;
            if (txtLandCosts.AsDecimal() != 0)
            {
                switch (ddlLandCostType.SelectedIndex)
                {
                    case 1:
                        total = line.LineTotalValue * (txtLandCosts.AsDecimal() / 100.0M);
                        break;
                    case 2:
                        total = txtLandCosts.AsDecimal() * line.LineQuantity;
                        break;

                }
            }
            txtTotalLandCost.Text = total.ToString();
        }

        /// <summary>
        /// Writes the entered figure, not the computed total, to LandedCostsValue. It does so only
        /// when the save hasn't already been cancelled and the value differs.
        /// </summary>
        private void _Form_BeginSave(object sender, CancelEventArgs e)
        {
            if (!e.Cancel)
            {
                var line = (_Form.BoundObjects as ArrayList)[0] as POPOrderReturnLine;
                if (line.LandedCostsValue != txtLandCosts.AsDecimal())
                    line.LandedCostsValue = txtLandCosts.AsDecimal();
            }
        }

        /// <summary>
        /// Keeps the type list enabled. If something disables it, the handler is detached before
        /// re-enabling so that setting Enabled doesn't re-enter this method. The finally block
        /// removes and then re-adds the handler, so one subscription remains whether or not it was
        /// detached.
        /// </summary>
        private void DdlLandCostType_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                if (!ddlLandCostType.Enabled)
                {
                    ddlLandCostType.EnabledChanged -= DdlLandCostType_EnabledChanged;
                    ddlLandCostType.Enabled = true;
                }
            }
            finally
            {
                ddlLandCostType.EnabledChanged -= DdlLandCostType_EnabledChanged;
                ddlLandCostType.EnabledChanged += DdlLandCostType_EnabledChanged;
            }

        }

        /// <summary>
        /// Applies the same re-enable pattern as the type list to the cost box.
        /// </summary>
        private void TxtLandCosts_EnabledChanged(object sender, EventArgs e)
        {
            try
            {
                if (!txtLandCosts.Enabled)
                {
                    txtLandCosts.EnabledChanged -= TxtLandCosts_EnabledChanged;
                    txtLandCosts.Enabled = true;
                }
            }
            finally
            {
                txtLandCosts.EnabledChanged -= TxtLandCosts_EnabledChanged;
                txtLandCosts.EnabledChanged += TxtLandCosts_EnabledChanged;
            }


        }

    }
}
