// Stands in for Sage 200's desktop forms (Sage.MMS): BaseForm, the form every Sage screen and add-on screen is built on,
// with its panels, and the discoverability panel at its head (Sage.Accounting.Common.Forms). Loading a BaseForm offers
// it to the form amendments (Sage.Common.Amendability.AmendableForm.Opened), as the desktop does with its screens;
// and the lookups of Sage.MMS.Controls that choose a warehouse, write-off category, product group, bin or stock item.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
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
        protected Sage.Common.Controls.AvailabilityExtender availabilityExtender = new Sage.Common.Controls.AvailabilityExtender();

        /// <summary>The business objects the screen shows and saves (the first is its main object).</summary>
        public Sage.Common.Collections.BoundObjectCollection BoundObjects { get; } = new Sage.Common.Collections.BoundObjectCollection();

        /// <summary>Raised before the screen saves its bound objects; cancelling stops the save.</summary>
        public event CancelEventHandler BeginSave;

        /// <summary>Raised when the screen has finished saving; true when it saved.</summary>
        public event Sage.Common.Amendability.EndSaveHandler EndSave;

        /// <summary>Raised when the screen shows another business object.</summary>
        public event Sage.Common.Amendability.NewBusinessObjectSelectedHandler NewBusinessObjectSelected;

        protected void OnEndSave(bool saved) => EndSave?.Invoke(saved);

        /// <summary>Closes the screen; what it holds is not saved (the stand-in saves only on Save).</summary>
        public void CloseIgnoringSave() => Close();

        /// <summary>The screen's Save: its bound business objects are written (unless a BeginSave handler cancels).</summary>
        public bool Save()
        {
            var e = new CancelEventArgs();
            BeginSave?.Invoke(this, e);
            if (!e.Cancel)
                foreach (object bound in BoundObjects)
                    bound.GetType().GetMethod("Update", Type.EmptyTypes)?.Invoke(bound, null);
            OnEndSave(!e.Cancel);
            return !e.Cancel;
        }

        /// <summary>Adds the screen's Save button (in its button panel), which saves the screen.</summary>
        protected void AddSaveButton()
        {
            var save = new Sage.Common.Controls.Button { Name = "btnSave", Text = "Save" };
            save.Click += (s, e) => Save();
            buttonPanel.Controls.Add(save);
        }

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

namespace Sage.MMS.Controls
{
    /// <summary>
    /// Sage's lookup: a box naming one object of a list by its DisplayMember. Leaving it after typing selects the first
    /// object whose name starts with the text; it holds an empty object while none is selected (as Sage's lookups do).
    /// </summary>
    public abstract class Lookup<T> : TextBox, ISupportInitialize where T : Sage.ObjectStore.PersistentObject, new()
    {
        private T _selected;

        protected Lookup(string displayMember) { DisplayMember = displayMember; }

        public bool AllowSinglePartialMatch { get; set; }
        public string Tooltip { get; set; }
        public object Value { get; set; }
        public string DisplayMember { get; set; }
        public bool ShowHeader { get; set; }

        /// <summary>The objects to choose from; a lookup given no DataSource chooses from all.</summary>
        public Sage.ObjectStore.PersistentObjectCollection DataSource { get; set; }

        protected abstract Sage.ObjectStore.PersistentObjectCollection All();

        private object Member(object item, string name) => item.GetType().GetProperty(name)?.GetValue(item);

        protected T Selected
        {
            get { return _selected ?? new T(); }
            set
            {
                _selected = value;
                Text = value == null ? "" : System.Convert.ToString(Member(value, DisplayMember));
            }
        }

        protected abstract void OnSelected();

        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            Sage.ObjectStore.PersistentObjectCollection choices = DataSource ?? All();
            if (choices.Count == 0) choices.Find();
            T match = choices.Cast<T>().FirstOrDefault(o => System.Convert.ToString(Member(o, DisplayMember)).StartsWith(Text, StringComparison.OrdinalIgnoreCase));
            if (Text.Length == 0 || match == null || ReferenceEquals(match, _selected)) return;
            Selected = match;
            OnSelected();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class WarehouseLookupItemSelectedEventArgs : EventArgs
    {
        public Sage.Accounting.Stock.Warehouse SelectedWarehouse { get; set; }
    }

    public delegate void WarehouseSelectedEventHandler(object sender, WarehouseLookupItemSelectedEventArgs e);

    public class WarehousesLookup : Lookup<Sage.Accounting.Stock.Warehouse>
    {
        public WarehousesLookup() : base("Name") { }

        public event EventHandler WarehouseChanged;
        public event WarehouseSelectedEventHandler WarehouseSelected;

        public Sage.Accounting.Stock.Warehouse Warehouse { get { return Selected; } set { Selected = value; } }

        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Sage.Accounting.Stock.Warehouses();

        protected override void OnSelected()
        {
            WarehouseSelected?.Invoke(this, new WarehouseLookupItemSelectedEventArgs { SelectedWarehouse = Warehouse });
            WarehouseChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class WriteOffCategoriesLookup : Lookup<Sage.Accounting.Stock.WriteOffCategory>
    {
        public WriteOffCategoriesLookup() : base("Name") { }

        public Sage.Accounting.Stock.WriteOffCategory WriteOffCategory { get { return Selected; } set { Selected = value; } }

        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Sage.Accounting.Stock.WriteOffCategories();

        protected override void OnSelected() { }
    }

    public class ProductGroupsLookup : Lookup<Sage.Accounting.Stock.ProductGroup>
    {
        public ProductGroupsLookup() : base("Code") { }

        public Sage.Accounting.Stock.ProductGroup ProductGroup { get { return Selected; } set { Selected = value; } }

        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Sage.Accounting.Stock.ProductGroups();

        protected override void OnSelected() { }
    }

    public class BinItemSelectedEventArgs : EventArgs
    {
        public Sage.Accounting.Stock.BinItem SelectedBinItem { get; set; }
    }

    public delegate void BinItemSelectedEventHandler(object sender, BinItemSelectedEventArgs e);

    /// <summary>Chooses a bin (of its DataSource, usually the bins of one holding).</summary>
    public class BinItemLookup : Lookup<Sage.Accounting.Stock.BinItem>
    {
        public BinItemLookup() : base("BinName") { }

        public event BinItemSelectedEventHandler BinItemSelected;

        public Sage.Accounting.Stock.BinItem BinItem { get { return Selected; } set { Selected = value; } }

        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Sage.Accounting.Stock.BinItems();

        protected override void OnSelected() => BinItemSelected?.Invoke(this, new BinItemSelectedEventArgs { SelectedBinItem = BinItem });
    }

    public class StockItemLookupItemSelectedEventArgs : EventArgs
    {
        public Sage.Accounting.Stock.StockItem SelectedStockItem { get; set; }
    }

    public delegate void StockItemCodeSelectedEventHandler(object sender, StockItemLookupItemSelectedEventArgs e);

    /// <summary>Chooses a stock item by code among those held in its Warehouse (all items when it has none).</summary>
    public class WarehouseStockItemLookup : Lookup<Sage.Accounting.Stock.StockItem>
    {
        public WarehouseStockItemLookup() : base("Code") { }

        public event StockItemCodeSelectedEventHandler StockItemSelected;

        public Sage.Accounting.Stock.Warehouse Warehouse { get; set; }

        public Sage.Accounting.Stock.StockItem StockItem { get { return Selected; } set { Selected = value; } }

        protected override Sage.ObjectStore.PersistentObjectCollection All()
        {
            Sage.Accounting.Stock.StockItems items = new Sage.Accounting.Stock.StockItems();
            if (Warehouse != null && !Warehouse.Warehouse.IsNull)
            {
                Sage.Accounting.Stock.WarehouseItems held = new Sage.Accounting.Stock.WarehouseItems();
                held.Query.Filters.Add(new Sage.ObjectStore.Filter("Warehouse", Warehouse));
                held.Find();
                items.Query.Filters.Add(Sage.ObjectStore.InFilter.CreateNew("Item", Sage.Common.Expressions.InOperator.In, held.Cast<Sage.Accounting.Stock.WarehouseItem>().Select(h => (object)h.ItemDbKey.Value).ToList()));
            }
            return items;
        }

        protected override void OnSelected() => StockItemSelected?.Invoke(this, new StockItemLookupItemSelectedEventArgs { SelectedStockItem = StockItem });
    }
}
