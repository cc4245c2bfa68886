// Stands in for Sage 200's Sage.Common.Controls: Sage's WinForms controls, each derived from the WinForms control of
// the same role, with the members the add-on sets.
using System.ComponentModel;
using System.Windows.Forms;

namespace Sage.Common.Controls
{
    public enum ButtonType { Normal, Default, Ok, OK, OKButton, Accept, Cancel, CancelButton, Close, Exit, Add, Delete, Save, Print, Help, Warning }

    public enum ButtonAlignmentInContainer { Left, Right, Far, MiddleRight }

    public enum ControlAlignmentInContainer { Left, Right, Far, MiddleRight, BottomRight }

    public enum ControlPanelOrientation { Horizontal, Vertical }

    public enum ButtonPanelOrientation { Horizontal, Vertical }

    public class Button : System.Windows.Forms.Button
    {
        public ButtonType Type { get; set; }
        public ButtonAlignmentInContainer Alignment { get; set; }
        public ControlAlignmentInContainer ControlAlignment { get; set; }
    }

    public class Label : System.Windows.Forms.Label { }

    public class LinkLabel : System.Windows.Forms.LinkLabel { }

    public class GroupBox : System.Windows.Forms.GroupBox { }

    public class CheckBox : System.Windows.Forms.CheckBox { }

    public class RadioButton : System.Windows.Forms.RadioButton { }

    public class ComboBox : System.Windows.Forms.ComboBox { }

    public class Panel : System.Windows.Forms.Panel { }

    /// <summary>A panel laying out its controls in a row.</summary>
    public class ControlPanel : FlowLayoutPanel
    {
        public ControlPanelOrientation Orientation
        {
            get { return FlowDirection == FlowDirection.TopDown ? ControlPanelOrientation.Vertical : ControlPanelOrientation.Horizontal; }
            set { FlowDirection = value == ControlPanelOrientation.Vertical ? FlowDirection.TopDown : FlowDirection.RightToLeft; }
        }
    }

    /// <summary>The button row at the foot of a Sage form.</summary>
    public class ButtonPanel : FlowLayoutPanel, ISupportInitialize
    {
        public ButtonPanel() { FlowDirection = FlowDirection.RightToLeft; }

        public ButtonPanelOrientation Orientation { get; set; }

        public void BeginInit() => SuspendLayout();

        public void EndInit() => ResumeLayout(false);
    }

    /// <summary>Sage's list: a details list view of <see cref="ListColumn"/>s and <see cref="ListItem"/>s.</summary>
    public class List : ListView
    {
        public List()
        {
            View = View.Details;
            FullRowSelect = true;
        }
    }

    public class ListColumn : ColumnHeader
    {
        public string Caption { get { return Text; } set { Text = value; } }
    }

    public class ListItem : ListViewItem { }

    /// <summary>Lets the owner format the value shown in a cell of item <see cref="Item"/>.</summary>
    public class ListItemFormatEventArgs : CancelEventArgs
    {
        public int Item { get; set; }
        public object Value { get; set; }
    }
}
