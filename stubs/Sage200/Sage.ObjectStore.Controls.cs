// Stands in for Sage 200's data-bound controls (Sage.ObjectStore.Controls): lists and grids whose columns show a
// member of each object of their DataSource, and the text, number, date, check and enum boxes of Sage's forms.
// Built on the Sage.Common.Controls stand-ins; the designer-set properties the add-on's forms use are kept.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Sage.Common.Controls;

namespace Sage.ObjectStore.Controls
{
    /// <summary>A list showing one row per object of its DataSource, one cell per column's DisplayMember.</summary>
    public class List : Sage.Common.Controls.List, ISupportInitialize
    {
        private object _dataSource;

        /// <summary>Raised when a row is activated (double-clicked or Enter), naming the row.</summary>
        public new event ItemActivateEventHandler ItemActivate;

        protected override void OnItemActivate(EventArgs e)
        {
            base.OnItemActivate(e);
            ItemActivate?.Invoke(this, new ListItemEventArgs(FocusedItem?.Index ?? -1));
        }

        public List()
        {
            base.Columns.ListChanged += (s, e) => Fill();
        }

        public override object DataSource { get { return _dataSource; } set { _dataSource = value; Fill(); DataSourceChanged?.Invoke(this, EventArgs.Empty); } }

        public event EventHandler DataSourceChanged;

        /// <summary>Raised for each row shown (and shown again).</summary>
        public event ItemUpdateEventHandler ItemAdd;
        public event ItemUpdateEventHandler ItemRefresh;
        public event ItemUpdateEventHandler ItemRemove;

        public override void RefreshContents() => Fill();

        public bool AllowSort { get; set; }
        public int CardWidth { get; set; }
        public string CheckedDisplayMember { get; set; }
        public string ChildMember { get; set; }
        public ContextMenuStrip CustomContextMenu { get; set; }
        public Color FaintHighlightColor { get; set; }
        public string GroupMember { get; set; }
        public object ListPresenter { get; set; }
        public Color SelectedBackColor { get; set; }
        public Color SelectedForeColor { get; set; }
        public bool ShowExtendedScrollBar { get; set; }
        public string TotalText { get; set; }

        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>The row with the focus (or the first selected), as a list item.</summary>
        public new ListItem FocusedItem
        {
            get { return (ListItem)(base.FocusedItem ?? (SelectedItems.Count > 0 ? SelectedItems[0] : null)); }
            set
            {
                base.FocusedItem = value;
                if (value != null) value.Selected = true;
            }
        }

        /// <summary>The columns, as list columns.</summary>
        public new ListColumns Columns => new ListColumns(base.Columns);


        /// <summary>Lets the owner change the value a cell shows.</summary>
        public event EventHandler<ListItemFormatEventArgs> Format;

        public bool AllowTabNavigation { get; set; }
        public bool FixedSize { get; set; }
        public bool IsEmptyOnAnySubItem { get; set; }
        public bool ShowCheckBoxes { get { return CheckBoxes; } set { CheckBoxes = value; } }
        public bool ShowContextMenuAdvancedOptions { get; set; }

        /// <summary>The text a column shows for an object: the value at its DisplayMember (a property path), as formatted.</summary>
        private string Cell(object item, int row, int index, ListColumn column)
        {
            object value = item;
            foreach (string name in (column?.DisplayMember ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
                value = value == null ? null : (object)Property(value.GetType(), name)?.GetValue(value) ?? value.GetType().GetField(name)?.GetValue(value);
            if (string.IsNullOrEmpty(column?.DisplayMember)) value = null;
            var e = new ListItemFormatEventArgs { Item = row, SubItem = index, Value = value };
            Format?.Invoke(this, e);
            value = e.Value;
            if (value is bool b) return column.Formatting == ColumnFormatting.YesNo ? (b ? "Yes" : "No") : column.Formatting == ColumnFormatting.YesBlank ? (b ? "Yes" : "") : b.ToString();
            return value is IFormattable f && column.FormatString != null ? f.ToString(column.FormatString, null) : Convert.ToString(value);
        }

        /// <summary>The most derived public property of this name (a class may hide its base's with another type).</summary>
        private static System.Reflection.PropertyInfo Property(Type type, string name)
        {
            for (; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                if (property != null) return property;
            }
            return null;
        }

        /// <summary>Shows a row per object of the DataSource (a persistent collection never searched nor filled searches itself).</summary>
        private void Fill()
        {
            ((ListView)this).Items.Clear();
            if (!(_dataSource is IEnumerable items)) return;
            var columns = Columns.Cast<object>().Select(c => c as ListColumn).ToList();
            int row = 0;
            foreach (object item in items)
            {
                ListItem listItem = new ListItem { DataSource = item };
                for (int i = 1; i < columns.Count; i++) listItem.SubItems.Add("");
                ((ListView)this).Items.Add(listItem);
                string[] cells = columns.Select((c, i) => Cell(item, row, i, c)).DefaultIfEmpty(Convert.ToString(item)).ToArray();
                for (int i = 0; i < cells.Length; i++) ((ListViewItem)listItem).SubItems[i].Text = cells[i];
                ItemAdd?.Invoke(this, new ItemUpdateEventArgs(listItem));
                row++;
            }
        }
    }

    public class ListColumns : IEnumerable
    {
        private readonly Sage.Common.Collections.Generic.BindingArrayList<object> _columns;
        internal ListColumns(Sage.Common.Collections.Generic.BindingArrayList<object> columns) { _columns = columns; }

        public int Count => _columns.Count;
        public ListColumn this[int index] => (ListColumn)_columns[index];
        public void Add(ListColumn column) => _columns.Add(column);
        public void Insert(int index, ListColumn column) => _columns.Insert(index, column);
        public IEnumerator GetEnumerator() => _columns.GetEnumerator();
    }

    public class ListItems : IEnumerable
    {
        private readonly ListView.ListViewItemCollection _items;
        internal ListItems(ListView.ListViewItemCollection items) { _items = items; }

        public int Count => _items.Count;
        public ListItem this[int index] => (ListItem)_items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class ListColumn : Sage.Common.Controls.ListColumn { }

    /// <summary>An editable list: each column may carry the control that edits its cells.</summary>
    public class Grid : List
    {
        public new event ItemActivateEventHandler SelectedIndexChanged;
        public event BeforeShowControlEventHandler BeforeShowControl;
        public event ValueChangedEventHandler ValueChanged;
        public event ItemActivateEventHandler HyperlinkClick;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            SelectedIndexChanged?.Invoke(this, new ListItemEventArgs(FocusedItem?.Index ?? -1));
        }

        /// <summary>A click on a shown link of a hyperlink column raises HyperlinkClick; a double click edits the cell.</summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null) return;
            int subItem = hit.Item.SubItems.IndexOf(hit.SubItem);
            if (Columns[subItem].Hyperlink && ((ListItem)hit.Item).SubItems[subItem].HyperlinkVisible)
                HyperlinkClick?.Invoke(this, new ListItemEventArgs(hit.Item.Index, subItem));
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (hit.Item != null && hit.SubItem != null) EditCell(hit.Item.Index, hit.Item.SubItems.IndexOf(hit.SubItem));
        }

        /// <summary>
        /// Edits a cell with its column's control (BeforeShowControl may change or prepare it), shown over the cell;
        /// leaving the control sets the cell's value and raises ValueChanged (cancelled: the old value stays).
        /// </summary>
        public void EditCell(int item, int subItem)
        {
            ListSubItem cell = Items[item].SubItems[subItem];
            var before = new BeforeShowControlEventArgs { SubItem = cell, Control = (Columns[subItem] as GridColumn)?.Control };
            BeforeShowControl?.Invoke(this, before);
            Control editor = before.Control;
            if (editor == null) return;
            if (editor.Parent != this) Controls.Add(editor);
            editor.Bounds = ((ListViewItem)cell.ListItem).SubItems[subItem].Bounds;
            editor.Text = Convert.ToString(cell.Value);
            editor.Visible = true;
            editor.Focus();
            EventHandler leave = null;
            leave = (s, e) =>
            {
                editor.Leave -= leave;
                editor.Visible = false;
                object old = cell.Value;
                cell.Value = editor.Text;
                var changed = new ListItemCancelEventArgs(item, subItem);
                ValueChanged?.Invoke(this, changed, old);
                if (changed.Cancel) cell.Value = old;
            };
            editor.Leave += leave;
        }

    }

    /// <summary>A column of a grid: it may carry the control that edits its cells.</summary>
    public class GridColumn : ListColumn
    {
        public Control Control { get; set; }
        public string ControlMember { get; set; }
        public string ContainedControlMember { get; set; }
    }

    /// <summary>
    /// A text box with a button that pops up a list of its DataSource's objects (one cell per column); choosing one
    /// selects it (SelectedDataSource, shown by the first column's member) and raises PopupItemSelected.
    /// </summary>
    public class PopupListTextBox : Sage.Common.Controls.PopupTextBox
    {
        protected System.Windows.Forms.Button popupButton;
        private object _selected;

        public PopupListTextBox()
        {
            popupButton = new System.Windows.Forms.Button { Text = "…", Dock = DockStyle.Right, Width = 16, Cursor = Cursors.Default };
            popupButton.Click += (s, e) => ShowPopup();
            Controls.Add(popupButton);
        }

        public Sage.Common.Collections.Generic.BindingArrayList<object> Columns { get; } = new Sage.Common.Collections.Generic.BindingArrayList<object>();
        public object DataSource { get; set; }
        public bool UseImmediateWriteBack { get; set; }

        public event PopupItemSelectedEventHandler PopupItemSelected;

        /// <summary>The chosen object; setting it shows it.</summary>
        public object SelectedDataSource
        {
            get { return _selected; }
            set
            {
                _selected = value;
                string member = (Columns.Count > 0 ? Columns[0] as ListColumn : null)?.DisplayMember;
                base.Text = value == null || member == null ? string.Empty : Convert.ToString(value.GetType().GetProperty(member)?.GetValue(value));
            }
        }

        /// <summary>Chooses an object as the pop-up list does.</summary>
        public void SelectItem(object item)
        {
            SelectedDataSource = item;
            PopupItemSelected?.Invoke(this, new PopupItemSelectedEventArgs(item));
        }

        private void ShowPopup()
        {
            var list = new List { Dock = DockStyle.Fill };
            foreach (object column in Columns) list.Columns.Add(new ListColumn { Caption = ((ListColumn)column).Caption, DisplayMember = ((ListColumn)column).DisplayMember, Width = 150 });
            list.DataSource = DataSource;
            using (var popup = new Form { FormBorderStyle = FormBorderStyle.SizableToolWindow, StartPosition = FormStartPosition.Manual, Location = PointToScreen(new Point(0, Height)), Size = new Size(Math.Max(Width, 320), 240), ShowInTaskbar = false })
            {
                popup.Controls.Add(list);
                list.ItemActivate += (s, e) => popup.DialogResult = DialogResult.OK;
                if (popup.ShowDialog(FindForm()) == DialogResult.OK && list.SelectedItems.Count > 0)
                    SelectItem(list.SelectedItems[0].Tag);
            }
        }
    }

    public class MaskedTextBox : TextBox
    {
        public string Mask { get; set; }
        public string ToolTip { get; set; }
    }

    public class NumberTextBox : TextBox
    {
        public decimal Value { get { decimal.TryParse(Text, out decimal value); return value; } set { Text = value.ToString(); } }
    }

    public class CheckBox : Sage.Common.Controls.CheckBox { }

    /// <summary>Sage's date box; it may be empty (Date and Value DateTime.MinValue).</summary>
    public class DatePicker : Sage.Common.Controls.DatePicker
    {
        public new DateTime Value { get { return Date; } set { Date = value; } }
    }

    /// <summary>A drop-down of the names of the enum named by <see cref="Source"/> (loaded when the box gets its handle).</summary>
    public class EnumComboBox : Sage.Common.Controls.ComboBox
    {
        public string Source { get; set; }
        public DisplayMemberType DisplayMemberType { get; set; }
        public bool QuickSearch { get; set; }
        public bool SortedEnumList { get; set; }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Items.Count > 0 || string.IsNullOrEmpty(Source)) return;
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(Source)).FirstOrDefault(t => t != null && t.IsEnum);
            if (type == null) return;
            var names = Enum.GetNames(type).AsEnumerable();
            Items.AddRange((SortedEnumList ? names.OrderBy(n => n) : names).Cast<object>().ToArray());
        }
    }
}
