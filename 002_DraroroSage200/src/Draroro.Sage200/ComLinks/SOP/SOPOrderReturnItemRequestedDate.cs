/*
 * Adds a "Gen Date" column to a form's sales order lines list and fills it as each row is added.
 * For each row, the code reads the order/return item's standard item link, then the order line
 * that link points to. It shows that line's requested delivery date. The form is widened by 100 to
 * make room.
 */
using System;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.Accounting.SOP;

namespace Draroro.Sage200.Customisations.SOP
{
    internal class OrderReturnItemRequestedDateCompanionClass
    {
        private AmendableForm _Form;
        private Sage.ObjectStore.Controls.List _List;

        internal OrderReturnItemRequestedDateCompanionClass(AmendableForm Form)
        {
            this._Form = Form;
            this._List = Form.FindControlByName("SalesOrderLinesGrid").UnderlyingControl as Sage.ObjectStore.Controls.List;
            
            var column = new Sage.ObjectStore.Controls.ListColumn();
            column.Caption = "Gen Date";
            column.DisplayMember = "GENDATE";
            // Index 3 here must match SubItems[3] in _List_ItemAdd; moving the column means
            // changing both.
            this._List.Columns.Insert(3, column);

            ((Sage.Common.Amendability.AmendableControl)Form).Width += 100;
            this._List.ItemAdd += _List_ItemAdd;
        }

        private void _List_ItemAdd(object sender, ItemUpdateEventArgs e)
        {
            try
            {
                // Rows whose data source is not an order/return item are left blank.
                var dataSource = e.Item.DataSource as SOPOrderReturnItem;
                if (dataSource != null)
                {
                    var item = new SOPStandardItemLink();

                    item.Read(dataSource.SOPStandardItemLink);
                    if (item != null)
                    {
                        var correspondingOrderLine = new SOPOrderReturnLine();
                        correspondingOrderLine.Read(item.SOPOrderReturnLineDbKey);

                        // A MinValue date means no date was set, so the cell stays empty.
                        if (correspondingOrderLine.RequestedDeliveryDate != DateTime.MinValue)
                        {
                            this._List.Items[e.Item.Index].SubItems[3].Value = correspondingOrderLine.RequestedDeliveryDate.ToShortDateString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failing row shows an alert but does not stop later rows being added.
                Utils.Alert(ex);
            }
        }
    }
}
