/*
 * Offers to copy a changed order or despatch date from a sales order or return header onto each of
 * its lines. The constructor hooks the DateChanged events of the form's two date pickers. Each
 * handler passes its field name and the picker's new date to ChangeDateValue, which compares that
 * date with the bound header, asks the user, and then updates and commits each line.
 */
using System;
using Sage.Common.Amendability;
using Sage.Accounting.SOP;

namespace Draroro.Sage200.Customisations.SOP
{
    internal class OrderReturnChangeDatesCompanionClass
    {
        private AmendableForm _Form;
        private Sage.ObjectStore.Controls.DatePicker _OrderDatePicker;
        private Sage.ObjectStore.Controls.DatePicker _DespatchDatePicker;

        internal OrderReturnChangeDatesCompanionClass(AmendableForm Form)
        {
            this._Form = Form;

            // The control names are the same strings used as field names in the handlers below, so
            // a picker and the field it writes to share one name.
            this._OrderDatePicker = this._Form.FindControlByName("OrderDate").UnderlyingControl as Sage.ObjectStore.Controls.DatePicker;
            this._DespatchDatePicker = this._Form.FindControlByName("DespatchDate").UnderlyingControl as Sage.ObjectStore.Controls.DatePicker;
            
            this._OrderDatePicker.DateChanged += OrderDatePicker_DateChanged;
            this._DespatchDatePicker.DateChanged += DespatchDatePicker_DateChanged;
        }

        private void OrderDatePicker_DateChanged(object sender, EventArgs e)
        {
            ChangeDateValue("OrderDate", this._OrderDatePicker.Date);
        }

        private void DespatchDatePicker_DateChanged(object sender, EventArgs e)
        {
            ChangeDateValue("DespatchDate", this._DespatchDatePicker.Date);
        }

        private void ChangeDateValue(string FieldName, DateTime Date)
        {
            try
            {
                // The order or return is taken from position 1 of the form's bound objects; if
                // that entry is not an SOPOrderReturn, `as` yields null and nothing happens.
                var or = (this._Form.BoundObjects as System.Collections.ArrayList)[1] as SOPOrderReturn;

                if (or != null)
                {
                    DateTime requestedDate;
                    // The header value is turned to text and parsed back; if it does not parse,
                    // the change is ignored. The comparison is exact, so a different time of day
                    // also counts as a change.
                    if (DateTime.TryParse(or.Fields[FieldName].Value.ToString(), out requestedDate))
                    {
                        if (requestedDate != Date)
                        {
                            var currentOrderLines = or.Lines;

                            if (!currentOrderLines.IsEmpty)
                            {
                                // The prompt is shown only when the order has at least one line,
                                // and it defaults to No.
                                if (System.Windows.Forms.MessageBox.Show("You have changed this field, would you like to copy this change to all Lines?", "Change Date?", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.Yes)
                                {
                                    foreach (SOPOrderReturnLine p in currentOrderLines)
                                    {
                                        p.Fields[FieldName].Value = Date;

                                        // Each line is updated and committed in its own
                                        // transaction, so if an exception stops the loop, the
                                        // lines before it stay saved with the new date.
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
