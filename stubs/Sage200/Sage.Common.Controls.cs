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
        public string ToolTipText { get; set; }
    }

    public class Label : System.Windows.Forms.Label
    {
        public bool IgnoreTextFormatting { get; set; }
        public string ToolTip { get; set; }
    }

    public class LinkLabel : System.Windows.Forms.LinkLabel, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }

    public class GroupBox : System.Windows.Forms.GroupBox
    {
        public bool IgnoreTextFormatting { get; set; }
    }

    public class CheckBox : System.Windows.Forms.CheckBox { }

    public class RadioButton : System.Windows.Forms.RadioButton
    {
        /// <summary>The value the option stands for.</summary>
        public object Value { get; set; }
    }

    public class ComboBox : System.Windows.Forms.ComboBox { }

    public class Panel : System.Windows.Forms.Panel { }

    /// <summary>A button of the desktop header that never takes the focus, with the colour it shows under the mouse.</summary>
    public class NonSelectableButton : System.Windows.Forms.Button
    {
        public NonSelectableButton() { SetStyle(ControlStyles.Selectable, false); }

        public System.Drawing.Color HoverColor { get { return FlatAppearance.MouseOverBackColor; } set { FlatAppearance.MouseOverBackColor = value; } }
    }

    public enum ActiveTheme { Light, Dark }

    /// <summary>The desktop's colour theme: light unless the desktop has switched it to dark.</summary>
    public static class ThemeSupport
    {
        public static ActiveTheme ActiveTheme { get; set; }
    }

    /// <summary>A panel laying out its controls in a row.</summary>
    public class ControlPanel : FlowLayoutPanel, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout(false);

        public ControlPanelOrientation Orientation
        {
            get { return FlowDirection == FlowDirection.TopDown ? ControlPanelOrientation.Vertical : ControlPanelOrientation.Horizontal; }
            set { FlowDirection = value == ControlPanelOrientation.Vertical ? FlowDirection.TopDown : FlowDirection.RightToLeft; }
        }
    }

    /// <summary>A control that a ControlPanel places and aligns.</summary>
    public interface IControlPanelSiteable
    {
        ControlAlignmentInContainer ControlAlignment { get; set; }
        void SetParentInternal(ControlPanel owner);
    }

    public class PopupItemSelectedEventArgs : System.EventArgs
    {
        public PopupItemSelectedEventArgs(object dataSource) { DataSource = dataSource; }

        /// <summary>The object chosen in the pop-up list.</summary>
        public object DataSource { get; }
    }

    public delegate void PopupItemSelectedEventHandler(object sender, PopupItemSelectedEventArgs e);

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
            Columns.ListChanged += (s, e) =>
            {
                base.Columns.Clear();
                foreach (ColumnHeader column in Columns) base.Columns.Add(column);
            };
        }

        /// <summary>The objects the list shows.</summary>
        public virtual object DataSource { get; set; }

        /// <summary>Raised when an item is ticked or unticked.</summary>
        public event System.EventHandler CheckedIndexChanged;

        /// <summary>An item that does not allow checking keeps its tick as it is.</summary>
        protected override void OnItemCheck(ItemCheckEventArgs e)
        {
            if (Items[e.Index] is ListItem item && !item.AllowCheck) e.NewValue = e.CurrentValue;
            base.OnItemCheck(e);
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
            CheckedIndexChanged?.Invoke(this, System.EventArgs.Empty);
        }

        /// <summary>The list's columns (<see cref="ListColumn"/>s), shown as the list view's columns.</summary>
        public new Sage.Common.Collections.Generic.BindingArrayList<object> Columns { get; } = new Sage.Common.Collections.Generic.BindingArrayList<object>();
    }

    public enum CaptionAlignment { Left, Right, Center }

    public enum ColumnFormatting { Text, Number, Date, YesNo, YesBlank }

    public enum DisplayMemberType { Property, ItemString, EnumDescription }

    public class TabControl : System.Windows.Forms.TabControl { }

    /// <summary>A text box with a drop-down part, holding a <see cref="Value"/>.</summary>
    public class PopupTextBox : TextBox
    {
        public FlatStyle FlatStyle { get; set; }
        public string Tooltip { get; set; }
        public virtual object Value { get { return Text; } set { Text = System.Convert.ToString(value); } }
    }

    /// <summary>Sage's date box: the date typed (or set) as <see cref="Date"/>; blank is DateTime.MinValue.</summary>
    public class DatePicker : PopupTextBox
    {
        public System.DateTime Date
        {
            get { return System.DateTime.TryParse(Text, out System.DateTime date) ? date.Date : System.DateTime.MinValue; }
            set { Text = value == System.DateTime.MinValue ? string.Empty : value.ToShortDateString(); }
        }

        public override object Value { get { return Date; } set { Date = value is System.DateTime date ? date : System.DateTime.MinValue; } }
    }

    public enum AvailabilityState { Available, Disabled, ReadOnly, Unavailable }

    /// <summary>Decides which of a form's controls are available; the add-on re-indicates its state.</summary>
    public class AvailabilityExtender : Component
    {
        private readonly System.Collections.Generic.Dictionary<Control, bool> _determines = new System.Collections.Generic.Dictionary<Control, bool>();

        public AvailabilityState StateOfExtender { get; set; }

        public void SetDetermineAvailability(Control control, bool value) => _determines[control] = value;

        public void IndicateAvailable() => Indicate(true, false);
        public void IndicateDisabled() => Indicate(false, false);
        public void IndicateReadOnly() => Indicate(true, true);
        public void IndicateUnavailable() => Indicate(false, false);

        private void Indicate(bool enabled, bool readOnly)
        {
            foreach (var entry in _determines)
            {
                if (!entry.Value) continue;
                entry.Key.Enabled = enabled;
                if (entry.Key is TextBoxBase box) box.ReadOnly = readOnly;
            }
        }
    }

    public class ListColumn : ColumnHeader
    {
        public string Caption { get { return Text; } set { Text = value; } }
    }

    /// <summary>A row of a list; DataSource is the object it shows.</summary>
    public class ListItem : ListViewItem
    {
        public object DataSource { get { return Tag; } set { Tag = value; } }

        public bool AllowCheck { get; set; } = true;

        /// <summary>Reads the row's object again and redraws the row.</summary>
        public void Refresh()
        {
            (DataSource as Sage.ObjectStore.PersistentObject)?.Read();
            ListView?.Invalidate(Bounds);
        }
    }

    /// <summary>Names the row (index) of a list an event is about.</summary>
    public class ListItemEventArgs : System.EventArgs
    {
        public ListItemEventArgs(int item) { Item = item; }
        public int Item { get; }
    }

    public delegate void ItemActivateEventHandler(object sender, ListItemEventArgs e);

    /// <summary>Lets the owner format the value shown in cell <see cref="SubItem"/> of item <see cref="Item"/>.</summary>
    public class ListItemFormatEventArgs : CancelEventArgs
    {
        public int Item { get; set; }
        public int SubItem { get; set; }
        public object Value { get; set; }
    }
}
