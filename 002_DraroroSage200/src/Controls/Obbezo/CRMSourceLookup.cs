/*
 * Lets a user pick a CRM source from a popup list of active sources shown by name, and tells
 * subscribers through the CRMSourceSelected event. The constructor adds the one list column, binds
 * the data source only when the accounting application is connected, and routes the base popup
 * selection to ItemSelected. ItemSelected stores the picked view through SelectedCRMSource, then
 * raises the event with the current selection.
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

    public class CRMSourceLookup : PopupListTextBox
    {
        ObbezoCRMSourceView selectedSource;
        public event CRMSourceSelectedEventHandler CRMSourceSelected;
        private System.ComponentModel.IContainer components;

        public CRMSourceLookup()
        {
            this.UseImmediateWriteBack = true;
            if (!base.DesignMode)
            {
                Sage.ObjectStore.Controls.ListColumn column = new Sage.ObjectStore.Controls.ListColumn();
                column.DisplayMember = "Name";
                column.Caption = "Source";
                base.Columns.Add(column);
                // Without a connection no data source is assigned, so the popup list has nothing
                // to show.
                if (Sage.Accounting.Application.IsConnected)
                {
                    ObbezoCRMSourceViews sources = new ObbezoCRMSourceViews();
                    sources.Query.Filters.Add(new Filter("Inactive", false));
                    this.DataSource = sources;
                }

                base.PopupItemSelected += new Sage.Common.Controls.PopupItemSelectedEventHandler(this.ItemSelected);
            }
        }

        public ObbezoCRMSourceView SelectedCRMSource
        {
            get { return selectedSource; }
            // Writing both the field and SelectedDataSource keeps the getter's value and the
            // control's shown item in step.
            set { selectedSource = value; this.SelectedDataSource = value; }
        }

        protected void ItemSelected(object sender, Sage.Common.Controls.PopupItemSelectedEventArgs e)
        {
            CRMSourceSelectedEventArgs eventArgs = new CRMSourceSelectedEventArgs();
            ObbezoCRMSourceView source = e.DataSource as ObbezoCRMSourceView;
            // If the picked item is not a CRM source view, the earlier selection is kept and the
            // event below still reports it, which may be null.
            if (source != null)
            {
                SelectedCRMSource = (ObbezoCRMSourceView)e.DataSource;
            }
            eventArgs.SelectedSource = this.SelectedCRMSource;
            if (this.CRMSourceSelected != null)
                this.CRMSourceSelected(sender, eventArgs);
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
