/*
 * Hooks the analysis code grid of an order/return form once the form is shown, and makes its
 * second column a hyperlink column. Grid_Format checks each row: does a subscription exist for the
 * row's analysis code mapping, and does it apply to the bound order/return? It shows the link only
 * when both hold, and paints the back colour the check returns. Grid_HyperlinkClick repeats the
 * same two checks before invoking the subscription. Both handlers take the order/return from the
 * bound object at index 1, so they depend on the form's binding order. On forms whose name
 * contains "Credit", formatting also makes analysis values unamendable.
 */
using System;
using System.Drawing;
using Sage.Common.Amendability;
using Sage.Common.Controls;
using Sage.MMS.Controls;
using Sage.Common.Collections;
using Sage.Accounting.Common;
using Sage.Accounting.Common.Forms;
using Sage.Accounting.SOP;

namespace Draroro.Sage200.Customisations.SOP
{
    public class OrderReturn
    {
        public OrderReturn(AmendableForm Form)
        {
            this._Form = Form;
            (this._Form.UnderlyingControl as System.Windows.Forms.Form).Shown += OrderReturn_Shown;
        }

        private void OrderReturn_Shown(object sender, EventArgs e)
        {
            try
            {
                // Each lookup returns quietly when a control is missing or of another type, so
                // such forms keep their plain grid.
                if(this._Form.BoundObjects != null)
                {
                    var analysisCodeEntity = this._Form.FindControlByName("AnalysisCodeEntity");

                    if(analysisCodeEntity != null)
                    {
                        var analysisCodeEntityInputControl = analysisCodeEntity.UnderlyingControl as SOPAnalysisCodeEntityInputControl;
                        if(analysisCodeEntityInputControl != null)
                        {
                            // The grid is taken as the first child control of the input control,
                            // and column 1 is the column both handlers test.
                            this._Grid = analysisCodeEntityInputControl.Controls[0] as Sage.ObjectStore.Controls.Grid;
                            (this._Grid.Columns[1] as ListColumn).Hyperlink = true;

                            this._Grid.HyperlinkClick += Grid_HyperlinkClick;
                            this._Grid.Format += Grid_Format;
                        }
                    }
                }
            }
            catch(Exception exception)
            {
                Utils.Alert(exception);
            }
        }

        private void Grid_HyperlinkClick(object sender, ListItemEventArgs e)
        {
            // Negative indexes are not data rows, and clicks outside sub-item 1 are ignored.
            if(e.Item < 0)
                return;

            if (e.SubItem != 1)
                return;

            var aces = this._Grid.Items[e.Item].DataSource as AnalysisCodeEntityInput;
            if(!Draroro.Sage200.Messaging.AnalysisCodeSubscriptionExists(aces.AnalysisCodeMapping.AnalysisCodeMappingDbKey))
                return;

            // If the bound object at index 1 is not an order/return, null is passed on to the
            // subscription checks.
            var or = (this._Form.BoundObjects as BoundObjectCollection)[1] as SOPOrderReturn;
            Color? targetBackColor;
            if (!Draroro.Sage200.Messaging.AnalysisCodeSubscriptionApplies(or, aces.AnalysisCodeMapping.AnalysisCodeMappingDbKey, out targetBackColor))
                return;

            Draroro.Sage200.Messaging.InvokeAnalysisCodeSubscription(or, aces.AnalysisCodeMapping.AnalysisCodeMappingDbKey);
        }

        private void Grid_Format(object sender, ListItemFormatEventArgs e)
        {
            try
            {
                if(e.Item < 0)
                    return;

                var subItem = this._Grid.Items[e.Item].SubItems[1];
                // The link is hidden first, so a row whose lookup throws is left without a link.
                subItem.HyperlinkVisible = false;

                var aces = this._Grid.Items[e.Item].DataSource as AnalysisCodeEntityInput;
                if(_Form.Name.Contains("Credit"))
                    aces.CanAmendValue = CanAmendValueEnum.False;

                // With no subscription, the colour stays null, the link stays hidden and the cell
                // falls back to white.
                Color? targetBackColor = null;
                bool applies = false;

                if (Draroro.Sage200.Messaging.AnalysisCodeSubscriptionExists(aces.AnalysisCodeMapping.AnalysisCodeMappingDbKey))
                    applies = Draroro.Sage200.Messaging.AnalysisCodeSubscriptionApplies((this._Form.BoundObjects as BoundObjectCollection)[1], aces.AnalysisCodeMapping.AnalysisCodeMappingDbKey, out targetBackColor);

                this._Grid.Items[e.Item].SubItems[1].HyperlinkVisible = applies;
                this._Grid.Items[e.Item].SubItems[1].BackColor = targetBackColor ?? Color.White;
            }
            catch (Exception exception)
            {
                Utils.Alert(exception);
            }
        }

        private Sage.ObjectStore.Controls.Grid _Grid;
        private AmendableForm _Form;
    }
}
