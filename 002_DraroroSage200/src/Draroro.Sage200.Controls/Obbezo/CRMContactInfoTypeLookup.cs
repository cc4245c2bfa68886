/*
 * Shows a popup list for picking a CRM contact info type and raises CRMContactInfoTypeSelected on
 * each pick. Outside design mode, the constructor adds a Description column and, when the
 * accounting application is connected, binds views whose Disabled flag is false. A pick flows from
 * the base PopupItemSelected event into ItemSelected. That method stores the view through
 * SelectedCRMContactInfoType, which mirrors it into base.SelectedDataSource, and then raises the
 * event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sage.ObjectStore.Controls;
using Sage.ObjectStore;
using Sage.Common.Controls;
using Draroro.Sage200.Views;


namespace Draroro.Sage200.Controls.Obbezo
{
    /// <summary>
    /// The value stays null when the picked item was not a contact info type view.
    /// </summary>
    public class CRMContactInfoTypeSelectedEventArgs : EventArgs
    {
        public ObbezoCRMContactInfoTypeView SelectedCRMContactInfoType { get; set; }
    }
    
    public class CRMContactInfoTypeLookup : PopupListTextBox
    {
        /// <summary>
        /// Backing field for SelectedCRMContactInfoType; its setter keeps this in step with
        /// base.SelectedDataSource.
        /// </summary>
        private ObbezoCRMContactInfoTypeView miSelectedCRMContactInfoType;
        /// <summary>
        /// Delegate list behind CRMContactInfoTypeSelected; it is null while no handler is
        /// attached.
        /// </summary>
        private CRMContactInfoTypeSelectedEventHandler mepCRMContactInfoTypeSelectedEvent;
        private System.ComponentModel.IContainer components;

        public CRMContactInfoTypeLookup()
        {
            this.InitializeComponent();
        }

        public event CRMContactInfoTypeSelectedEventHandler CRMContactInfoTypeSelected
        {
            add
            {
                CRMContactInfoTypeSelectedEventHandler handler1;
                CRMContactInfoTypeSelectedEventHandler handler2 = this.mepCRMContactInfoTypeSelectedEvent;
                // Builds a combined delegate from a snapshot and publishes it only if the field
                // still holds that snapshot. If another thread changed the field, CompareExchange
                // returns the newer value and the loop retries from it.
                do
                {
                    handler1 = handler2;
                    CRMContactInfoTypeSelectedEventHandler handler3 = (CRMContactInfoTypeSelectedEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<CRMContactInfoTypeSelectedEventHandler>(ref this.mepCRMContactInfoTypeSelectedEvent, handler3, handler1);
                }
                while (!ReferenceEquals(handler2, handler1));
            }
            remove
            {
                CRMContactInfoTypeSelectedEventHandler handler1;
                CRMContactInfoTypeSelectedEventHandler handler2 = this.mepCRMContactInfoTypeSelectedEvent;
                // Same retry loop, using Delegate.Remove; removing a handler that is not attached
                // leaves the list as it was.
                do
                {
                    handler1 = handler2;
                    CRMContactInfoTypeSelectedEventHandler handler3 = (CRMContactInfoTypeSelectedEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<CRMContactInfoTypeSelectedEventHandler>(ref this.mepCRMContactInfoTypeSelectedEvent, handler3, handler1);
                }
                while (!ReferenceEquals(handler2, handler1));
            }
        }

        public ObbezoCRMContactInfoTypeView SelectedCRMContactInfoType
        {
            get
            {
                return this.miSelectedCRMContactInfoType;
            }
            set
            {
                this.miSelectedCRMContactInfoType = value;
                // Also pushes the value into the base control, so the shown selection follows
                // assignments made in code.
                base.SelectedDataSource = value;
                return;
            }
        }

        /// <summary>
        /// UseImmediateWriteBack is set even in design mode. The column, the data binding and the
        /// selection hook are skipped there, so the designer never queries data.
        /// </summary>
        private void InitializeComponent()
        {
            this.UseImmediateWriteBack = true;
            if (base.DesignMode)
            {
                return;
            }
            Sage.ObjectStore.Controls.ListColumn column1 = new Sage.ObjectStore.Controls.ListColumn();
            column1.DisplayMember = "Description";
            column1.Caption = "Description";
            base.Columns.Add(column1);
            if (Sage.Accounting.Application.IsConnected)
            {
                ObbezoCRMContactInfoTypeViews views1 = new ObbezoCRMContactInfoTypeViews();
                views1.Query.Filters.Add(new Filter("Disabled", false));
                this.DataSource = views1;
            }
            base.PopupItemSelected += new PopupItemSelectedEventHandler(this.ItemSelected);
        }

        protected void ItemSelected(object sender, PopupItemSelectedEventArgs e)
        {
            CRMContactInfoTypeSelectedEventArgs args1 = new CRMContactInfoTypeSelectedEventArgs();
            // A pick of another type leaves the stored selection unchanged and the args value
            // null, yet the event still fires below.
            ObbezoCRMContactInfoTypeView view1 = e.DataSource as ObbezoCRMContactInfoTypeView;
            if (view1 != null)
            {
                this.SelectedCRMContactInfoType = view1;
                args1.SelectedCRMContactInfoType = this.SelectedCRMContactInfoType;
            }
            // Sender is passed through from the base event rather than being this control.
            if (this.mepCRMContactInfoTypeSelectedEvent != null)
            {
                this.mepCRMContactInfoTypeSelectedEvent(sender, args1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose, not from a finalizer path.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeLayout()
        {
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            // Puts the 16×20 popup button at x = -16; child index 0 brings it to the front of the
            // z-order.
            this.popupButton.Location = new System.Drawing.Point(-16, 0);
            this.popupButton.Size = new System.Drawing.Size(16, 20);
            this.Controls.SetChildIndex(this.popupButton, 0);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            // Resumes without an immediate pass, then PerformLayout runs one pass with the new
            // button bounds.
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
