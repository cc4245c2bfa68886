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

        public List()
        {
            Columns.ListChanged += (s, e) => Fill();
        }

        public object DataSource { get { return _dataSource; } set { _dataSource = value; Fill(); } }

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

        /// <summary>The text a column shows for an object: its DisplayMember's value.</summary>
        private static string Cell(object item, ListColumn column)
        {
            if (item == null || string.IsNullOrEmpty(column?.DisplayMember)) return string.Empty;
            object value = (object)item.GetType().GetProperty(column.DisplayMember)?.GetValue(item) ?? item.GetType().GetField(column.DisplayMember)?.GetValue(item);
            if (value is bool b) return column.Formatting == ColumnFormatting.YesNo ? (b ? "Yes" : "No") : column.Formatting == ColumnFormatting.YesBlank ? (b ? "Yes" : "") : b.ToString();
            return value is IFormattable f && column.FormatString != null ? f.ToString(column.FormatString, null) : Convert.ToString(value);
        }

        private void Fill()
        {
            Items.Clear();
            if (!(_dataSource is IEnumerable items)) return;
            var columns = Columns.Cast<object>().Select(c => c as ListColumn).ToList();
            foreach (object item in items)
            {
                ListViewItem row = new ListViewItem(columns.Select(c => Cell(item, c)).DefaultIfEmpty(Convert.ToString(item)).ToArray()) { Tag = item };
                Items.Add(row);
            }
        }
    }

    public class ListColumn : Sage.Common.Controls.ListColumn
    {
        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public bool AutoSize { get; set; }
        public bool Sortable { get; set; } = true;
        public CaptionAlignment Alignment { get; set; }
        public ContentAlignment ContentAlignment { get; set; }
        public ColumnFormatting Formatting { get; set; }
        internal string FormatString { get; private set; }

        /// <summary>Shows the column's values with this .NET format string.</summary>
        public void Format(string format) => FormatString = format;
    }

    /// <summary>An editable list: each column may carry the control that edits its cells.</summary>
    public class Grid : List { }

    public class GridColumn : ListColumn
    {
        public Control Control { get; set; }
        public string ControlMember { get; set; }
    }

    public class MaskedTextBox : TextBox
    {
        public string Mask { get; set; }
    }

    public class NumberTextBox : TextBox
    {
        public decimal Value { get { decimal.TryParse(Text, out decimal value); return value; } set { Text = value.ToString(); } }
    }

    public class CheckBox : Sage.Common.Controls.CheckBox { }

    public class DatePicker : Sage.Common.Controls.DatePicker { }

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
