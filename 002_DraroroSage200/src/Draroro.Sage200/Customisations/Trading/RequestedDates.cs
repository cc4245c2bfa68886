/*
 * Offers to copy a purchase order's new requested delivery date down to its lines whenever the
 * header date picker changes. Forms whose name contains "MaintainRcId" get no handler.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Sage.Accounting.POP;
using Sage.Common.Amendability;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;

namespace Draroro.Sage200.Customisations.Trading
{

    internal class RequestedDates
    {
        AmendableForm _Form;
        DatePicker dtpReqDelDate;
        internal RequestedDates(AmendableForm Form)
        {
            if (!Form.Name.Contains("MaintainRcId"))
            {
                _Form = Form;
                dtpReqDelDate = _Form.FindControlByName("dtpReqDelDate").UnderlyingControl as DatePicker;
                dtpReqDelDate.DateChanged += dtpReqDelDate_DateChanged;
            }

        }

        private void dtpReqDelDate_DateChanged(object sender, EventArgs e)
        {
            try
            {
                // The loop runs at most once. It takes the second bound object, stops if that
                // isn't a POPOrderReturn, and ends by setting order to null.
                for (POPOrderReturn order = (_Form.BoundObjects as ArrayList)[1] as POPOrderReturn; order != null; order = null)
                {
                    // The user is asked only when the picked date differs from the order's and the
                    // order has lines. The dialog defaults to No.
                    if (order.RequestedDeliveryDate != dtpReqDelDate.Date && !order.Lines.IsEmpty && MessageBox.Show("Do you want to change the lines requested delivery date as well?", "Question", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
                    {
                        foreach (POPOrderReturnLine line in order.Lines)
                        {
                            // Each line's first requested-delivery record is reused, or a new one
                            // is created for the line. It is set to the new date for the whole
                            // line quantity, so a 10-unit line gets one date covering all 10.
                            var reqDate = line.RequestedDeliveryDates.First;
                            if (reqDate == null)
                            {
                                reqDate = new RequestedDeliveryDate();
                                reqDate.POPOrderReturnLine = line;
                            }
                            reqDate.DeliveryDate = dtpReqDelDate.Date;
                            reqDate.Quantity = line.LineQuantity;
                            // Each line's record is saved in its own transaction. An exception
                            // partway through leaves earlier lines saved and is shown through
                            // Utils.Alert.
                            using (PersistentObjectTransaction transaction = new PersistentObjectTransaction())
                            {
                                reqDate.Update();
                                transaction.Commit();
                            }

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
