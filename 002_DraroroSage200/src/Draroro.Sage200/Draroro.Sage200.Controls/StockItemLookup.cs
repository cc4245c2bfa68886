/*
 * Provides a text box with a popup list of stock items showing code and description. The list is
 * loaded once, at construction, from a filtered stock item query. Choosing a row in the popup
 * records the item and raises StockItemSelected, and setting StockItem pushes the item into the
 * popup's selection. Text reads back the current item's code rather than the typed text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sage.ObjectStore.Controls;
using Sage.Common.Controls;
using Sage.ObjectStore;
using Sage.Accounting;
using Sage.Accounting.Stock;
using Sage.Accounting.Financials;

namespace Draroro.Sage200.Controls
{
    public class StockItemLookup : PopupListTextBox, System.ComponentModel.ISupportInitialize
    {
        private StockItems mcolStockItems;
        private StockItem miStockItem;
        private StockItemSelectedEventHandler mepInternalEvent;
        private Sage.ObjectStore.Controls.ListColumn listColumnCode;
        private Sage.ObjectStore.Controls.ListColumn listColumnDescription;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Each accessor builds a new delegate and swaps it in with CompareExchange. It retries if
        /// another thread changed the field in between, so concurrent subscriptions are not lost.
        /// </summary>
        public event StockItemSelectedEventHandler StockItemSelected
        {
            add
            {
                StockItemSelectedEventHandler obj1;
                StockItemSelectedEventHandler obj2 = this.mepInternalEvent;
                do
                {
                    obj1 = obj2;
                    StockItemSelectedEventHandler handler = (StockItemSelectedEventHandler)System.Delegate.Combine(obj1, value);
                    obj2 = System.Threading.Interlocked.CompareExchange<StockItemSelectedEventHandler>(ref this.mepInternalEvent, handler, obj1);
                }
                while (obj2 != obj1);
            }
            remove
            {
                StockItemSelectedEventHandler obj1;
                StockItemSelectedEventHandler obj2 = this.mepInternalEvent;
                do
                {
                    obj1 = obj2;
                    StockItemSelectedEventHandler handler = (StockItemSelectedEventHandler)System.Delegate.Remove(obj1, value);
                    obj2 = System.Threading.Interlocked.CompareExchange<StockItemSelectedEventHandler>(ref this.mepInternalEvent, handler, obj1);
                }
                while (obj2 != obj1);
            }
        }

        public Sage.Accounting.Stock.StockItem StockItem
        {
            get
            {
                return this.miStockItem;
            }
            set
            {
                this.miStockItem = value;
                // Keeps the popup's selected row in step with the item, so Text then reports the
                // new code.
                base.SelectedDataSource = this.miStockItem;
            }
        }

        public StockItemLookup() : base()
        {
            this.InitializeComponent();
            // If anything here throws, such as Find, the error goes to Utils.Alert. The Leave and
            // PopupItemSelected handlers below are then never attached, so popup selections raise
            // no StockItemSelected.
            try
            {
                ((System.ComponentModel.ISupportInitialize)this).BeginInit();
                this.listColumnCode = new Sage.ObjectStore.Controls.ListColumn();
                this.listColumnCode.Caption = "Code";
                this.listColumnCode.DisplayMember = "Code";
                this.listColumnCode.AutoSize = true;
                base.Columns.Add(this.listColumnCode);
                this.listColumnDescription = new Sage.ObjectStore.Controls.ListColumn();
                this.listColumnDescription.Caption = "Description";
                this.listColumnDescription.DisplayMember = "Description";
                this.listColumnDescription.AutoSize = true;
                base.Columns.Add(this.listColumnDescription);
                this.mcolStockItems = new StockItems();
                // The StockDescription join and the three filters narrow the query before Find
                // runs. Find is called only here, so the list is not requeried later in this
                // class.
                this.mcolStockItems.Query.Joins.Add(new Join("StockDescription", "ItemCode", "Code", "Code"));
                this.mcolStockItems.Query.Filters.Add(new Filter("Active", true));
                this.mcolStockItems.Query.Filters.Add(new Filter("Status", Sage.Accounting.Stock.StockItemStatusEnum.EnumStockItemStatusTypeActive));
                this.mcolStockItems.Query.Filters.Add(new Filter("Type", Sage.Accounting.Stock.StockItemTypeEnum.EnumStockItemTypeStock));
                this.mcolStockItems.Find();
                this.DataSource = this.mcolStockItems;
                ((System.ComponentModel.ISupportInitialize)this).EndInit();
                this.Leave += new EventHandler(this.StockItemLookup_Leave);
                base.PopupItemSelected += new PopupItemSelectedEventHandler(this.StockItemLookup_PopupItemSelected);
            }
            catch (Exception ex)
            {
                Utils.Alert(ex);
            }
        }

        /// <summary>
        /// If the chosen row is not a StockItem, the previous item is kept and args.StockItem is
        /// left unset, but the event still fires.
        /// </summary>
        private void StockItemLookup_PopupItemSelected(object sender, PopupItemSelectedEventArgs e)
        {
            StockItemLookupSelectedEventArgs args = new StockItemLookupSelectedEventArgs();
            StockItem stockItem = e.DataSource as Sage.Accounting.Stock.StockItem;
            if (stockItem != null)
            {
                this.miStockItem = stockItem;
                args.StockItem = this.miStockItem;
            }
            this.OnStockItemSelected(args);
        }

        private void OnStockItemSelected(StockItemLookupSelectedEventArgs e)
        {
            if (this.mepInternalEvent != null)
            {
                this.mepInternalEvent(this, e);
            }
        }

        /// <summary>
        /// The class lists ISupportInitialize itself, so calls made through that interface on this
        /// control reach these empty bodies rather than any base implementation.
        /// </summary>
        void System.ComponentModel.ISupportInitialize.BeginInit()
        {
            return;
        }

        void System.ComponentModel.ISupportInitialize.EndInit()
        {
            return;
        }

        private void StockItemLookup_Leave(object sender, EventArgs e)
        {
            return;
        }

        /// <summary>
        /// Getting returns the selected item's code, or an empty string when no item is set.
        /// Setting passes the value to the base text box, and the getter never reads that value
        /// back.
        /// </summary>
        public override string Text
        {
            get
            {
                string text = "";
                if (this.StockItem != null)
                {
                    text = this.StockItem.Code;
                }
                return text;
            }
            set
            {
                base.Text = value;
                return;
            }
        }

        /// <summary>
        /// Disposes the components container only on an explicit dispose, then lets the base class
        /// clean up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Child index 0 puts popupButton at the front of the z-order.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            this.popupButton.Location = new System.Drawing.Point(-16, 0);
            this.popupButton.Size = new System.Drawing.Size(16, 20);
            this.Controls.SetChildIndex(this.popupButton, 0);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
