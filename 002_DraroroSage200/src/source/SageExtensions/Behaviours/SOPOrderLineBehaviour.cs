using Draroro.Sage200.Models;
using Sage.Common.Controls;
using Sage.MMS.SOP;

namespace Draroro.Sage200.Behaviours
{

    /// <summary>Show the side panel on the sales order line form only while a standard item is selected</summary>
    public class SOPOrderLineBehaviour : SidePanelFormBehaviour<SOPOrderLine>
    {

        /// <inheritdoc />
        protected override void Apply(SidePanelContext Context, SOPOrderLine UnderlyingForm)
        {
            var standardItemRadioButton = Context.FindControl<RadioButton>("standardItemRadioButton");
            if (standardItemRadioButton == null) return;

            // Show the panel when standard item is selected, hide otherwise
            Context.BindPanelVisibility(
                h => ((System.Windows.Forms.RadioButton)standardItemRadioButton).CheckedChanged += h,
                () => ((System.Windows.Forms.RadioButton)standardItemRadioButton).Checked);
        }
    }
}
