/*
 * Lets a user pick a stock item analysis code system from a popup list, and passes each pick to
 * subscribers in a StockItemAnalysisSetupLookupEventArgs. The control lists setups by description,
 * keeps only those whose SystemInactive flag is false, and binds them only while the accounting
 * application is connected. A popup selection runs ItemSelected, which stores the view through
 * SelectedStockItemAnalysisSetup and then raises StockItemAnalysisSetupSelected with the current
 * selection.
 */
using Sage.Accounting;
using Sage.Common.Controls;
using Sage.ObjectStore;
using Sage.ObjectStore.Controls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Draroro.Sage200.Views;

namespace Draroro.Sage200.Controls.Obbezo
{
    /// <summary>
    /// Carries the setup held by the lookup when its event is raised; the property is null if
    /// nothing has been selected yet.
    /// </summary>
    public class StockItemAnalysisSetupLookupEventArgs : System.EventArgs
    {
        public StockItemAnalysisSetupLookupEventArgs() { }
        public ObbezoStockItemAnalysisCodeNamesView SelectedStockItemAnalysisSetup { get; set; }
    }

    public class StockItemAnalysisSetupLookup : PopupListTextBox
    {
        ObbezoStockItemAnalysisCodeNamesView selectedSetup;
        public event StockItemAnalysisSetupLookupEventHandler StockItemAnalysisSetupSelected;
        private System.ComponentModel.IContainer components;

        public StockItemAnalysisSetupLookup()
        {
            this.UseImmediateWriteBack = true;
            if (!base.DesignMode)
            {
                Sage.ObjectStore.Controls.ListColumn column = new Sage.ObjectStore.Controls.ListColumn();
                column.DisplayMember = "Description";
                column.Caption = "Analysis Code System";
                base.Columns.Add(column);
                // When not connected, the column exists but no data source is set, so the list
                // stays empty.
                if (Sage.Accounting.Application.IsConnected)
                {
                    ObbezoStockItemAnalysisCodeNamesViews setups = new ObbezoStockItemAnalysisCodeNamesViews();
                    // Comparing against false drops systems marked inactive, so only usable code
                    // systems can be chosen.
                    setups.Query.Filters.Add(new Filter("SystemInactive", false));
                    this.DataSource = setups;
                }

                base.PopupItemSelected += new Sage.Common.Controls.PopupItemSelectedEventHandler(this.ItemSelected);
            }
        }

        public ObbezoStockItemAnalysisCodeNamesView SelectedStockItemAnalysisSetup
        {
            get { return selectedSetup; }
            // Setting SelectedDataSource as well makes the control show the same setup that the
            // getter returns.
            set { selectedSetup = value; this.SelectedDataSource = value; }
        }

        protected void ItemSelected(object sender, Sage.Common.Controls.PopupItemSelectedEventArgs e)
        {
            StockItemAnalysisSetupLookupEventArgs eventArgs = new StockItemAnalysisSetupLookupEventArgs();
            ObbezoStockItemAnalysisCodeNamesView setup = e.DataSource as ObbezoStockItemAnalysisCodeNamesView;
            // An item of another type leaves the previous setup in place, and the event still
            // fires with that older value.
            if (setup != null)
            {
                SelectedStockItemAnalysisSetup = (ObbezoStockItemAnalysisCodeNamesView)e.DataSource;
            }
            eventArgs.SelectedStockItemAnalysisSetup = this.SelectedStockItemAnalysisSetup;
            // The sender passed on is the one from the base popup event, not necessarily this
            // control.
            if (this.StockItemAnalysisSetupSelected != null)
                this.StockItemAnalysisSetupSelected(sender, eventArgs);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            this.popupButton.Location = new System.Drawing.Point(-16, 0);
            this.popupButton.Size = new System.Drawing.Size(16, 20);
            this.Controls.SetChildIndex(this.popupButton, 0);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
