/*
 * Attaches the side panel controller when the order line form is created, showing an alert instead
 * of throwing if attaching fails.
 */
using Sage.Common.Amendability;
using System;
using Draroro.Sage200.Controls;

namespace Draroro.Sage200.Customisations.SOP
{
    public class OrderLine
    {
        private AmendableForm _Form;

        public OrderLine(AmendableForm Form)
        {
            this._Form = Form;

            try
            {
                SidePanelController.Attach(_Form);
            }
            catch (Exception exception)
            {
                Utils.Alert(exception);
            }
        }
    }
}
