/*
 * Adds a "Requested Delivery Date" column to the form's item list and fills it in as each row is
 * added. The public class's constructor builds the coordinator, silently ignoring a
 * LicenseException and passing any other exception to Utils.Alert. The coordinator inserts the
 * column, widens the form and subscribes to ItemAdd. For each new row it follows the item's
 * standard item link to its order/return line and shows that line's first requested delivery date.
 */
using System;
using System.Collections.Generic;
using Sage.Accounting.POP;
using Sage.Common.Amendability;
using Sage.Common.Controls;

namespace Draroro.Sage200.Customisations.POP
{
    public class ViewPurchaseOrdersForStockItem
    {
        public ViewPurchaseOrdersForStockItem(Sage.Common.Amendability.AmendableForm Form)
        {
            try
            {
                new ViewStockItemPurchaseOrdersCoordinator(Form);
            }
            catch (Draroro.Sage200.Licensing.LicenseException)
            {

            }
            catch (Exception ex)
            {
                Utils.Alert(ex); 
            }
        }
    }

    internal class ViewStockItemPurchaseOrdersCoordinator
    {
        private AmendableForm _Form;
        private Sage.ObjectStore.Controls.List lstOrders;

        internal ViewStockItemPurchaseOrdersCoordinator(AmendableForm Form)
        {
            _Form = Form;
            lstOrders = Form.FindControlByName("lstItems").UnderlyingControl as Sage.ObjectStore.Controls.List;
            var column = new Sage.ObjectStore.Controls.ListColumn();
            column.Caption = "Requested Delivery Date";
            column.DisplayMember = "RequestedDeliveryDate";
            // Position 3 must match SubItems[3] in lstOrders_ItemAdd, or the date lands in another
            // column.
            lstOrders.Columns.Insert(3, column);
            // The form grows by 100 to make room for the extra column.
            Form.Width += 100;
            lstOrders.ItemAdd += new ItemUpdateEventHandler(lstOrders_ItemAdd);
        }

        private void lstOrders_ItemAdd(object sender, ItemUpdateEventArgs e)
        {
            try
            {
                var item = e.Item.DataSource as POPOrderReturnItem;
                // Rows whose data source is not a POPOrderReturnItem keep an empty date cell.
                if (item != null)
                {
                    var itemLink = new POPStandardItemLink();
                    itemLink.Read(item.POPStandardItemLink);
                    var line = new POPOrderReturnLine();
                    line.Read(itemLink.POPOrderReturnLineDbKey);
                    // A line with no requested delivery dates leaves the cell blank rather than
                    // throwing.
                    if (line.RequestedDeliveryDates.First != null)
                        lstOrders.Items[e.Item.Index].SubItems[3].Value = line.RequestedDeliveryDates.First.DeliveryDate.ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }
    }
}
