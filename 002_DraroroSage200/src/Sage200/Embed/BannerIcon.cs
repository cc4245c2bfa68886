using System;
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.Licensing;

namespace Draroro.Sage200.Assistant
{
    /// <summary>The ElneTia glyph as a small button at the right of a form's heading strip</summary>
    internal static class BannerIcon
    {
        internal static ButtonBase Add(Form Form, string Name, string ToolTip, EventHandler Click)
        {
            Control[] Strip = Form.Controls.Find("DISCOVERY_PANEL", true);
            Control Host = Strip.Length == 0 ? Form : Strip[0];
            if (Host.Controls[Name] is ButtonBase Existing) return Existing;

            var Button = new Button { Name = Name, Size = new Size(24, 24), FlatStyle = FlatStyle.Flat, TabStop = false, AccessibleName = ToolTip, Anchor = AnchorStyles.Top | AnchorStyles.Right, Image = AssistantIcon.Create(AssistantIcon.LightThemeGlyph) };
            Button.FlatAppearance.BorderSize = 0;
            Button.Location = new Point(Host.ClientSize.Width - Button.Width - 6, 6);
            Button.Click += Click;
            new ToolTip().SetToolTip(Button, ToolTip);
            Host.Controls.Add(Button);
            Button.BringToFront();
            return Button;
        }
    }

    /// <summary>The assistant's standing in a company, from its licence: switched off unless the licence holds
    /// the ElneTia module with AI users; the key is the licence, null when the company has none</summary>
    internal sealed class Settings
    {
        internal string LicenseTypeFlag { get; private set; }

        internal string LicenseKey { get; private set; }

        internal static Settings For(Sage.Accounting.Company Company)
        {
            bool On;
            try
            {
                On = QUAVONEXLicense.Licensed(LicenseTypeEnum.ElneTia, true) && QUAVONEXLicense.MaxAIUsers > 0;
            }
            catch (ApplicationException)
            {
                On = false;
            }
            return new Settings { LicenseKey = string.IsNullOrEmpty(QUAVONEXLicense.LicenseString) ? null : QUAVONEXLicense.LicenseString, LicenseTypeFlag = On ? LicenseTypeEnum.ElneTia.ToString() : ElneTia.SwitchedOff };
        }
    }
}
