using System;
using Sage.Common.Amendability;
using Sage.Accounting.SOP;

namespace Draroro.Sage200.Customisations.SOP
{
    internal class OrderReturnChangeDatesCompanionClass
    {
        private AmendableForm _Form;
        private Sage.ObjectStore.Controls.DatePicker _ControlDatePicker1;
        private Sage.ObjectStore.Controls.DatePicker _ControlDatePicker2;

        internal OrderReturnChangeDatesCompanionClass(AmendableForm Form)
        {
            this._Form = Form;

            this._ControlDatePicker1 = this._Form.FindControlByName("OrderDate").UnderlyingControl as Sage.ObjectStore.Controls.DatePicker;
            this._ControlDatePicker2 = this._Form.FindControlByName("DespatchDate").UnderlyingControl as Sage.ObjectStore.Controls.DatePicker;
            
            this._ControlDatePicker1.DateChanged += ControlDatePicker1_DateChanged;
            this._ControlDatePicker2.DateChanged += ControlDatePicker2_DateChanged;
        }

        private void ControlDatePicker1_DateChanged(object sender, EventArgs e)
        {
            ChangeDateValue("OrderDate", this._ControlDatePicker1.Date);
        }

        private void ControlDatePicker2_DateChanged(object sender, EventArgs e)
        {
            ChangeDateValue("DespatchDate", this._ControlDatePicker2.Date);
        }

        private void ChangeDateValue(string FieldName, DateTime Date)
        {
            try
            {
                var or = (this._Form.BoundObjects as System.Collections.ArrayList)[1] as SOPOrderReturn;

                if (or != null)
                {
                    DateTime requestedDate;
                    if (DateTime.TryParse(or.Fields[FieldName].Value.ToString(), out requestedDate))
                    {
                        if (requestedDate != Date)
                        {
                            var currentOrderLines = or.Lines;

                            if (!currentOrderLines.IsEmpty)
                            {
                                if (System.Windows.Forms.MessageBox.Show("You have changed this field, would you like to copy this change to all Lines?", "Change Date?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    foreach (SOPOrderReturnLine p in currentOrderLines)
                                    {
                                        p.Fields[FieldName].Value = Date;

                                        using (var transaction = new Sage.ObjectStore.PersistentObjectTransaction())
                                        {
                                            p.Update();
                                            transaction.Commit();
                                        }
                                    }
                                }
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
