/*
 * Attaches the requested-date column to a form, silently ignoring licence exceptions and alerting
 * any other construction failure.
 */
using Sage.Common.Amendability;
using System;

namespace Draroro.Sage200.Customisations.SOP
{
    public class ViewSalesOrdersForStockItem
    {
        public ViewSalesOrdersForStockItem(AmendableForm Form)
        {
            try
            {
                new OrderReturnItemRequestedDateCompanionClass(Form);
            }
            catch (Licensing.LicenseException)
            {
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }
    }
}
