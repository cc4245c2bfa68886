// Stands in for Sage 200's desktop forms (Sage.MMS): BaseForm, the form every Sage screen and add-on screen is built on,
// with its panels, and the discoverability panel at its head (Sage.Accounting.Common.Forms). Loading a BaseForm offers
// it to the form amendments (Sage.Common.Amendability.AmendableForm.Opened), as the desktop does with its screens.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sage.Accounting.Common.Forms
{
    /// <summary>The strip at the head of a Sage form that tells the user what the screen is for.</summary>
    public class DiscoverabilityPanel : System.Windows.Forms.Panel
    {
        public DiscoverabilityPanel()
        {
            Name = "DISCOVERY_PANEL";
            Dock = DockStyle.Top;
            Height = 42;
            Controls.Add(new System.Windows.Forms.Label { Name = "DISCOVERY_PANEL_TASKTEXT", AutoSize = true, Location = new Point(10, 4) });
            Controls.Add(new System.Windows.Forms.Label { Name = "DISCOVERY_PANEL_LABEL", AutoSize = true, Location = new Point(10, 22) });
        }
    }
}

namespace Sage.MMS
{
    public class BaseForm : Form
    {
        protected Sage.Common.Controls.ButtonPanel buttonPanel;
        protected Sage.Common.Controls.Panel mainPanel;
        protected Sage.Common.Controls.Panel panelContent;
        protected Sage.Accounting.Common.Forms.DiscoverabilityPanel discoverabilityPanel;

        public BaseForm()
        {
            discoverabilityPanel = new Sage.Accounting.Common.Forms.DiscoverabilityPanel();
            panelContent = new Sage.Common.Controls.Panel { Name = "panelContent", Dock = DockStyle.Fill };
            mainPanel = new Sage.Common.Controls.Panel { Name = "mainPanel", Dock = DockStyle.Fill };
            buttonPanel = new Sage.Common.Controls.ButtonPanel { Name = "buttonPanel", Dock = DockStyle.Bottom, Height = 48 };
            panelContent.Controls.Add(mainPanel);
            panelContent.Controls.Add(buttonPanel);
            Controls.Add(panelContent);
            Controls.Add(discoverabilityPanel);
            Name = GetType().Name;
            StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void OnLoad(EventArgs e)
        {
            Sage.Common.Amendability.AmendableForm.RaiseOpened(this);
            base.OnLoad(e);
        }
    }
}
