/*
 * Attaches the traceable inventory update script to the form it is given; a LicenseException stops
 * it silently, and other errors go to Utils.Alert.
 */
using System;
using Sage.Common.Amendability;

using Draroro.Sage200;

namespace Draroro.Sage200.Customisations.Stock
{
    public class ManageStockTake
    {
        public ManageStockTake(AmendableForm Form)
        {
            try
            {
                new Scripts.ManageStockTakeTraceableItems(Form);
            }
            catch (Draroro.Sage200.Licensing.LicenseException) { }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }
    }
}
