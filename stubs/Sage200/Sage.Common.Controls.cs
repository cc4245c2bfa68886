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

        /// <summary>Raised before the button's Click; cancelling stops the click.</summary>
        public event CancelEventHandler BeforeClick;

        protected override void OnClick(System.EventArgs e)
        {
            var before = new CancelEventArgs();
            BeforeClick?.Invoke(this, before);
            if (!before.Cancel) base.OnClick(e);
        }

        protected void OnButtonClick(System.EventArgs e) => OnClick(e);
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
        private static string _scheme;

        public static ActiveTheme ActiveTheme { get; set; }

        /// <summary>The loaded colour scheme (non-zero), or zero when none is loaded.</summary>
        public static System.IntPtr SGSGetActiveScheme() => _scheme == null ? System.IntPtr.Zero : new System.IntPtr(1);

        /// <summary>Loads the colour scheme file, when it is there.</summary>
        public static void StartTheming(string schemeFile)
        {
            if (System.IO.File.Exists(schemeFile)) _scheme = System.IO.Path.GetFullPath(schemeFile);
        }

        public static bool IsThemed => _scheme != null;

        public static System.Drawing.Color GetSageUIColour(SageUIColour colour) => System.Drawing.SystemColors.ActiveBorder;
    }

    public enum SageUIColour { Border }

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

        public ControlCollection Buttons => Controls;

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

        /// <summary>The rows, as list items.</summary>
        public new Sage.ObjectStore.Controls.ListItems Items => new Sage.ObjectStore.Controls.ListItems(base.Items);

        /// <summary>The index of the first row shown.</summary>
        public new int TopItem { get { return base.TopItem?.Index ?? -1; } set { base.TopItem = base.Items[value]; } }

        /// <summary>The cell being edited.</summary>
        public ListSubItem FocusedSubItem { get; set; }

        /// <summary>Shows the DataSource's objects again.</summary>
        public virtual void RefreshContents() { }

        /// <summary>Raised when an item is ticked or unticked.</summary>
        public event ItemActivateEventHandler CheckedIndexChanged;

        /// <summary>An item that does not allow checking keeps its tick as it is.</summary>
        protected override void OnItemCheck(ItemCheckEventArgs e)
        {
            if (Items[e.Index] is ListItem item && !item.AllowCheck) e.NewValue = e.CurrentValue;
            base.OnItemCheck(e);
        }

        protected override void OnItemChecked(ItemCheckedEventArgs e)
        {
            base.OnItemChecked(e);
            CheckedIndexChanged?.Invoke(this, new ListItemEventArgs(e.Item.Index));
        }

        /// <summary>The list's columns (<see cref="ListColumn"/>s), shown as the list view's columns.</summary>
        public new Sage.Common.Collections.Generic.BindingArrayList<object> Columns { get; } = new Sage.Common.Collections.Generic.BindingArrayList<object>();
    }

    public enum CaptionAlignment { Left, Right, Center }

    public enum ColumnFormatting { Text, Number, Date, YesNo, YesBlank }

    public enum DisplayMemberType { Property, ItemString, EnumDescription }

    public class TabControl : System.Windows.Forms.TabControl { }
    public class TabPage : System.Windows.Forms.TabPage { }

    public enum InvokeType { Keyboard, Mouse }

    public class PopupOpenedEventArgs : System.EventArgs
    {
        public PopupOpenedEventArgs(Form form, InvokeType invokeType) { Form = form; InvokeType = invokeType; }
        public Form Form { get; }
        public InvokeType InvokeType { get; }
    }

    /// <summary>The drop-down form of a popup list.</summary>
    public class ListForm : Form { }

    /// <summary>A text box with a drop-down part, holding a <see cref="Value"/>.</summary>
    public class PopupTextBox : TextBox
    {
        /// <summary>The drop-down part, once it has been opened.</summary>
        public Form Form { get; protected set; }
        public void HidePopup(bool focus) => Form?.Hide();
        public FlatStyle FlatStyle { get; set; }
        public string Tooltip { get; set; }
        public virtual object Value { get { return Text; } set { Text = System.Convert.ToString(value); } }
    }

    /// <summary>Sage's date box: the date typed (or set) as <see cref="Date"/>; blank is DateTime.MinValue.</summary>
    public class DatePicker : PopupTextBox
    {
        private System.DateTime _date;

        /// <summary>Raised when the date is set, or typed and the box left, and differs from the one before.</summary>
        public event System.EventHandler DateChanged;

        public System.DateTime Date
        {
            get { return System.DateTime.TryParse(Text, out System.DateTime date) ? date.Date : System.DateTime.MinValue; }
            set { Text = value == System.DateTime.MinValue ? string.Empty : value.ToShortDateString(); OnDateChanged(); }
        }

        protected override void OnValidated(System.EventArgs e)
        {
            base.OnValidated(e);
            OnDateChanged();
        }

        private void OnDateChanged()
        {
            if (Date == _date) return;
            _date = Date;
            DateChanged?.Invoke(this, System.EventArgs.Empty);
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

        /// <summary>The controls whose availability the extender decides.</summary>
        public System.Collections.Generic.IEnumerable<Control> Determined => _determines.Keys;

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

    public class HeaderItem : ColumnHeader
    {
        public string Caption { get { return Text; } set { Text = value; } }
        public CaptionAlignment Alignment { get; set; }
    }

    /// <summary>A column of a list: the member of each row's object it shows, as formatted.</summary>
    public class ListColumn : HeaderItem
    {
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool AutoSize { get; set; }
        public bool Sortable { get; set; } = true;
        public System.Drawing.ContentAlignment ContentAlignment { get; set; }
        public ColumnFormatting Formatting { get; set; }
        public string SavedMementoName { get; set; }
        /// <summary>The column's cells are links (shown where the cell's HyperlinkVisible); clicking one raises the grid's HyperlinkClick.</summary>
        public bool Hyperlink { get; set; }
        internal string FormatString { get; private set; }

        /// <summary>Shows the column's values with this .NET format string.</summary>
        public void Format(string format) => FormatString = format;
    }

    /// <summary>A row of a list; DataSource is the object it shows.</summary>
    public class ListItem : ListViewItem
    {
        public object DataSource { get { return Tag; } set { Tag = value; } }

        public bool AllowCheck { get; set; } = true;

        private readonly System.Collections.Generic.List<ListSubItem> _cells = new System.Collections.Generic.List<ListSubItem>();

        /// <summary>The row's cells, as list sub-items.</summary>
        public new ListSubItems SubItems => new ListSubItems(this, _cells);

        /// <summary>Reads the row's object again and redraws the row.</summary>
        public void Refresh()
        {
            (DataSource as Sage.ObjectStore.PersistentObject)?.Read();
            ListView?.Invalidate(Bounds);
        }
    }

    public class ListSubItems
    {
        private readonly ListItem _item;
        private readonly System.Collections.Generic.List<ListSubItem> _cells;
        internal ListSubItems(ListItem item, System.Collections.Generic.List<ListSubItem> cells) { _item = item; _cells = cells; }

        public int Count => ((ListViewItem)_item).SubItems.Count;

        public ListSubItem this[int index]
        {
            get
            {
                while (_cells.Count < Count) _cells.Add(new ListSubItem(_item, _cells.Count));
                return _cells[index];
            }
        }

        public void Add(string text) => ((ListViewItem)_item).SubItems.Add(text);
    }

    /// <summary>A cell of a list row: its value (shown as text), colours, tooltip and link.</summary>
    public class ListSubItem
    {
        internal ListSubItem(ListItem item, int index) { ListItem = item; Index = index; }

        private ListViewItem.ListViewSubItem Cell => ((ListViewItem)ListItem).SubItems[Index];

        public ListItem ListItem { get; }
        public int Index { get; }
        public object Value { get { return Cell.Text; } set { Cell.Text = System.Convert.ToString(value); } }
        public string Text { get { return Cell.Text; } set { Cell.Text = value; } }
        public System.Drawing.Color BackColor { get { return Cell.BackColor; } set { Cell.BackColor = value; ListItem.UseItemStyleForSubItems = false; } }
        public System.Drawing.Color ForeColor { get { return Cell.ForeColor; } set { Cell.ForeColor = value; ListItem.UseItemStyleForSubItems = false; } }
        public bool IsValid { get; set; } = true;
        public System.Drawing.Color TempSelectedBackColor { get; set; }
        public string ToolTip { get; set; }
        public bool Selected => ListItem.Selected;
        public bool HyperlinkVisible { get; set; }
    }

    /// <summary>Names the row (index) of a list an event is about.</summary>
    public class ListItemEventArgs : System.EventArgs
    {
        public ListItemEventArgs(int item, int subItem = 0) { Item = item; SubItem = subItem; }
        public int Item { get; }
        public int SubItem { get; }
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
