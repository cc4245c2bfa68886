// Stands in for the Sage 200 desktop's main window (StandardDesktop.MainDesktopForm): the header strip with its buttons,
// and the workspace split into the menu (Panel1) and Sage's object-search panel (Panel2), whose search tree heads it.
// MMS.exe opens it by name (mono MMS.exe StandardDesktop.MainDesktopForm); add-ons find it as the desktop's main window.
using System.Drawing;
using System.Windows.Forms;

namespace StandardDesktop
{
    public class MainDesktopForm : Form
    {
        public MainDesktopForm()
        {
            Name = "MainDesktopForm";
            Text = "Sage 200 - " + Sage.Accounting.Application.StaticActiveCompanyName;
            ClientSize = new Size(1100, 700);
            var header = new Panel { Name = "panelHeader", Dock = DockStyle.Top, Size = new Size(ClientSize.Width, 40), BackColor = Color.FromArgb(0, 130, 0) };
            header.Controls.Add(new Sage.Common.Controls.NonSelectableButton { Name = "panelButtons", Text = "?", Size = new Size(32, 32), Location = new Point(ClientSize.Width - 40, 4), Anchor = AnchorStyles.Top | AnchorStyles.Right, FlatStyle = FlatStyle.Flat, ForeColor = Color.White, HoverColor = Color.FromArgb(0, 100, 0) });
            var split = new SplitContainer { Name = "splitContainer1", Dock = DockStyle.Fill, Size = ClientSize, SplitterDistance = 220 };
            split.Panel1.Controls.Add(new TreeView { Name = "menuTree", Dock = DockStyle.Fill });
            var searchTree = new Panel { Name = "panelSearchTree", Dock = DockStyle.Fill, BackColor = Color.WhiteSmoke };
            searchTree.Controls.Add(new GroupBox { Name = "groupAction", Text = "Actions", Dock = DockStyle.Top, Height = 60 });
            split.Panel2.Controls.Add(searchTree);
            Controls.Add(split);
            Controls.Add(header);
        }
    }
}
