/*
 * Shows a popup list for picking a CRM person status and raises PersonStatusSelected on each pick.
 * Outside design mode, the constructor shows the PersonStatusDescription member under a
 * Description caption and, when connected, binds views whose Deleted flag is false. A base
 * PopupItemSelected pick runs ItemSelected, which sets SelectedPersonStatus and then raises the
 * event. The setter also updates base.SelectedDataSource.
 */
using System;
using System.Collections.Generic;
using Sage.ObjectStore.Controls;
using Sage.ObjectStore;
using Draroro.Sage200.Views;
using Sage.Common.Controls;

namespace Draroro.Sage200.Controls.Obbezo
{
    /// <summary>
    /// SelectedPersonStatus stays null when the picked item was not a person status view.
    /// </summary>
    public class PersonStatusSelectedEventArgs : EventArgs
    {
        public ObbezoCRMPersonStatusView SelectedPersonStatus { get; set; }
    }
    
    public class CRMPersonStatusLookup : PopupListTextBox
    {
    
        /// <summary>
        /// Backing field for SelectedPersonStatus, kept equal to base.SelectedDataSource by the
        /// setter.
        /// </summary>
        private ObbezoCRMPersonStatusView miSelectedPersonStatus;
        /// <summary>
        /// Handler list for PersonStatusSelected; it is null until the first subscription.
        /// </summary>
        private PersonStatusSelectedEventHandler mepPersonStatusSelectedEvent;
        private System.ComponentModel.IContainer components;
        
        public CRMPersonStatusLookup()
        {
            this.InitializeComponent();
        }
        public event PersonStatusSelectedEventHandler PersonStatusSelected
        {
            add
            {
                PersonStatusSelectedEventHandler handler1;
                PersonStatusSelectedEventHandler handler2 = this.mepPersonStatusSelectedEvent;
                // Compare-and-swap loop: the combined delegate is stored only if no other thread
                // replaced the field since the snapshot. Otherwise the loop retries with the newer
                // list.
                do
                {
                    handler1 = handler2;
                    PersonStatusSelectedEventHandler handler3 = (PersonStatusSelectedEventHandler)Delegate.Combine(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<PersonStatusSelectedEventHandler>(ref this.mepPersonStatusSelectedEvent, handler3, handler1);
                }
                while (!ReferenceEquals(handler2, handler1));
            }
            remove
            {
                PersonStatusSelectedEventHandler handler1;
                PersonStatusSelectedEventHandler handler2 = this.mepPersonStatusSelectedEvent;
                // Same loop with Delegate.Remove; an unknown handler leaves the list unchanged.
                do
                {
                    handler1 = handler2;
                    PersonStatusSelectedEventHandler handler3 = (PersonStatusSelectedEventHandler)Delegate.Remove(handler1, value);
                    handler2 = System.Threading.Interlocked.CompareExchange<PersonStatusSelectedEventHandler>(ref this.mepPersonStatusSelectedEvent, handler3, handler1);
                }
                while (!ReferenceEquals(handler2, handler1));
            }
        }

        public ObbezoCRMPersonStatusView SelectedPersonStatus
        {
            get
            {
                return this.miSelectedPersonStatus;
            }
            set
            {
                this.miSelectedPersonStatus = value;
                // Keeps the base control's displayed selection in step with the stored view.
                base.SelectedDataSource = value;
                return;
            }
        }
        
        /// <summary>
        /// Design mode returns right after UseImmediateWriteBack, so the designer gets no columns,
        /// no data source and no selection hook.
        /// </summary>
        private void InitializeComponent()
        {
            this.UseImmediateWriteBack = true;
            if (base.DesignMode)
            {
                return;
            }
            Sage.ObjectStore.Controls.ListColumn column1 = new Sage.ObjectStore.Controls.ListColumn();
            column1.DisplayMember = "PersonStatusDescription";
            column1.Caption = "Description";
            base.Columns.Add(column1);
            if (Sage.Accounting.Application.IsConnected)
            {
                ObbezoCRMPersonStatusViews views1 = new ObbezoCRMPersonStatusViews();
                views1.Query.Filters.Add(new Filter("Deleted", false));
                this.DataSource = views1;
            }
            base.PopupItemSelected += new PopupItemSelectedEventHandler(this.ItemSelected);
        }

        protected void ItemSelected(object sender, PopupItemSelectedEventArgs e)
        {
            PersonStatusSelectedEventArgs args1 = new PersonStatusSelectedEventArgs();
            // Any other item type skips the assignment, leaving the previous selection and a null
            // args value, but handlers are still called.
            ObbezoCRMPersonStatusView view1 = e.DataSource as ObbezoCRMPersonStatusView;
            if (view1 != null)
            {
                this.SelectedPersonStatus = view1;
                args1.SelectedPersonStatus = this.SelectedPersonStatus;
            }
            // Raised only with a handler attached, using the base event's sender.
            if (this.mepPersonStatusSelectedEvent != null)
            {
                this.mepPersonStatusSelectedEvent(sender, args1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container only when called explicitly, then lets the base release its
            // own resources.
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
            // The popup button is 16×20 at x = -16; index 0 brings it to the front.
            this.popupButton.Location = new System.Drawing.Point(-16, 0);
            this.popupButton.Size = new System.Drawing.Size(16, 20);
            this.Controls.SetChildIndex(this.popupButton, 0);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            // Layout stays deferred until PerformLayout applies the new bounds in one pass.
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
