using System.Windows.Forms;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Forms
{
    /// <summary>
    /// Tells the user, in the head of a licensed screen, which Draroro add-on the screen belongs to
    /// </summary>
    public static class SettingsExplainer
    {
        public static void Explain(Form Form)
        {
            BaseLicensedForm licensed = Form as BaseLicensedForm;
            if (licensed == null || !licensed.ShowSettingsExplanation)
                return;

            Control[] text = Form.Controls.Find("DISCOVERY_PANEL_TASKTEXT", true);
            if (text.Length == 0 || !string.IsNullOrEmpty(text[0].Text))
                return;

            text[0].Text = Form.Text + ": part of the Draroro " + Draroro.Extensions.CamelSplit(QUAVONEXLicense.FeatureName(licensed.RequiredLicenseType)) + " add-on.";
        }
    }
}
