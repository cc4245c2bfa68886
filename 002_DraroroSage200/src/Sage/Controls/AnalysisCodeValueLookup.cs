/*
 * A Windows Forms text box with a popup list for choosing one analysis code value from an
 * AnalysisCodeValueCollection, which is the list's data source and is supplied by the constructor
 * or the AnalysisCodeValues property. The current choice lives in one field that is shared by the
 * property setters, the popup handler and the leave handler. A user can pick from the popup, which
 * always raises AnalysisCodeValueSelected. A user can also type and leave the box: the collection
 * is then filtered on the typed text, and the event is raised only when the first match differs
 * from the current choice. Callers can set the choice directly by object or by DbKey; those
 * setters do not call SendEvent themselves.
 */
namespace Draroro.Sage200.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Sage.Accounting.Common;
    using Sage.Common.Data;
    using Sage.ObjectStore;
    using Sage.ObjectStore.Controls;

    /// <summary>
    /// Extends base component PopupListTextBox to select AnalysisCodeValues
    /// </summary>
    public class AnalysisCodeValueLookup : PopupListTextBox, ISupportInitialize
    {
        /// <summary>
        /// The list being searched. It stays null until set, and while it is null the leave handler
        /// does nothing and the DbKey setter ignores its value.
        /// </summary>
        private AnalysisCodeValueCollection analysisCodeValues;
        /// <summary>
        /// The current selection. The property setter, PopupSelectedItem and OnLeave all write to
        /// it, but only the property setter also updates the base control's SelectedDataSource.
        /// </summary>
        private AnalysisCodeValue selectedAnalysisCodeValue;

        // Raised when an analysis code value is selected
        public event AnalysisCodeValueSelectedEventHandler AnalysisCodeValueSelected;

        /// <summary>
        /// The selected analysiscodevalue
        /// </summary>
        [Description("The Selected AnalysisCodeValue.")]
        [Category("Behavior")]
        public AnalysisCodeValue AnalysisCodeValue
        {
            get
            {
                return this.selectedAnalysisCodeValue;
            }

            set
            {
                this.selectedAnalysisCodeValue = value;
                // Reads back through the getter, so the base control receives the same object that
                // was just stored.
                base.SelectedDataSource = this.AnalysisCodeValue;
            }
        }

        public string SelectedValue
        {
            get
            {
                // With nothing selected, this returns an empty string rather than null.
                string selectedValue = "";
                if (AnalysisCodeValue != null)
                {
                    selectedValue = AnalysisCodeValue.Value;
                }
                return selectedValue;
            }
        }
        /// <summary>
        /// The only column shown in the popup list. It is created once in the parameterless
        /// constructor.
        /// </summary>
        private ListColumn valueColumn;

        public DbKey AnalysisValueDbKey
        {
            get
            {
                if (this.AnalysisCodeValue == null)
                {
                    return null;
                }
                else
                {
                    // A selection whose primary key is null gives null, the same result as having
                    // no selection.
                    if (!this.AnalysisCodeValue.PrimaryKey.IsNull)
                    {
                        return this.AnalysisCodeValue.PrimaryKey.GetDbKey();
                    }
                }
                return null;
            }

            set
            {
                // Does a linear search of the loaded collection for the first item whose key
                // matches under the == operator. If nothing matches, or no collection is set, the
                // current selection is left unchanged.
                if (this.analysisCodeValues != null)
                {
                    foreach (AnalysisCodeValue analysisCodeValue in this.analysisCodeValues)
                    {
                        if (analysisCodeValue.PrimaryKey.GetDbKey() == value)
                        {
                            this.AnalysisCodeValue = analysisCodeValue;

                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The analysiscode value datasource
        /// </summary>
        public AnalysisCodeValueCollection AnalysisCodeValues
        {
            get
            {
                return this.analysisCodeValues;
            }

            set
            {
                this.analysisCodeValues = value;
                // Keeps the field and the list's DataSource in step. It does not clear a selection
                // made from an earlier collection.
                this.DataSource = this.analysisCodeValues;
            }
        }

        public AnalysisCodeValueLookup()
            : base()
        {
            this.InitializeComponent();
            try
            {
                ((ISupportInitialize)this).BeginInit();

                // The column shows each item's "AnalysisCodeValue" member, and its caption uses
                // the same text.
                this.valueColumn = new ListColumn();
                this.valueColumn.Caption = "AnalysisCodeValue";
                this.valueColumn.DisplayMember = "AnalysisCodeValue";
                this.valueColumn.AutoSize = true;
                this.Columns.Add(this.valueColumn);

                ((ISupportInitialize)this).EndInit();

                // Handlers are attached only after the column is set up. Any exception in this
                // block is passed to Utils.Alert instead of being thrown, so the control is still
                // constructed.
                this.Leave += new EventHandler(this.OnLeave);
                this.PopupItemSelected += new Sage.Common.Controls.PopupItemSelectedEventHandler(this.PopupSelectedItem);
            }
            catch (Exception error)
            {
                Utils.Alert(error);
            }
        }

        /// <summary>
        /// Initializes the lookup
        /// </summary>
        /// <param name="AnalysisCodeValues">List of analysis values to search against</param>
        public AnalysisCodeValueLookup(AnalysisCodeValueCollection AnalysisCodeValues)
            : this()
        {
            // The chained parameterless constructor has already built the column and attached the
            // handlers before the data source is set here.
            this.analysisCodeValues = AnalysisCodeValues;
            this.DataSource = AnalysisCodeValues;
        }

        /// <summary>
        /// Handles the Leave event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnLeave(object sender, EventArgs e)
        {
            try
            {
                if (this.analysisCodeValues != null)
                {
                    AnalysisCodeValueLookupItemSelectedEventArgs eventArgs = new AnalysisCodeValueLookupItemSelectedEventArgs();
                    // Builds a filter on the GeneralLedgerAnalysisCodeValue_ALStringValue field
                    // using whatever text the user typed, so typing "A100" narrows the query to
                    // rows matching "A100" for that field.
                    Filter filter = new Filter("GeneralLedgerAnalysisCodeValue_ALStringValue", this.Text);

                    // The filter is added to the collection's own query, which is why it is
                    // removed and Find is run again at the end to reload the full list.
                    this.analysisCodeValues.Query.Filters.Add(filter);

                    this.analysisCodeValues.Find();
                    // Only the first matching item is used. If there is no match, the selection
                    // stays as it was and no event is raised.
                    eventArgs.AnalysisCodeValue = analysisCodeValues.First;
                    if (eventArgs.AnalysisCodeValue != null)
                    {
                        if (this.selectedAnalysisCodeValue == null)
                        {
                            this.selectedAnalysisCodeValue = eventArgs.AnalysisCodeValue;
                            this.SendEvent(eventArgs);
                        }
                        else
                        {
                            // Compares the two keys with the != operator, so leaving the box
                            // without picking a different value does not raise the event again.
                            if (eventArgs.AnalysisCodeValue.PrimaryKey.GetDbKey() != this.selectedAnalysisCodeValue.PrimaryKey.GetDbKey())
                            {
                                this.selectedAnalysisCodeValue = eventArgs.AnalysisCodeValue;
                                this.SendEvent(eventArgs);
                            }
                        }
                    }
                    this.analysisCodeValues.Query.Filters.Remove(filter);
                    this.analysisCodeValues.Find();
                }
            }
            catch (Exception error)
            {
                Utils.Alert(error);
            }
        }

        /// <summary>
        /// Handles the PopupItemSelected event of the AnalysisCodeValueLookup control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Sage.Common.Controls.PopupItemSelectedEventArgs"/> instance containing the event data.</param>
        private void PopupSelectedItem(object sender, Sage.Common.Controls.PopupItemSelectedEventArgs e)
        {
            AnalysisCodeValueLookupItemSelectedEventArgs eventArgs = new AnalysisCodeValueLookupItemSelectedEventArgs();
            // If the popup's data source is not an AnalysisCodeValue, the selection is left
            // unchanged. The event is still raised, but with args whose AnalysisCodeValue was
            // never assigned.
            if (e.DataSource is AnalysisCodeValue)
            {
                this.selectedAnalysisCodeValue = ((AnalysisCodeValue)e.DataSource);
                eventArgs.AnalysisCodeValue = this.selectedAnalysisCodeValue;
            }
            this.SendEvent(eventArgs);
        }

        // Raises the AnalysisCodeValueSelected event.
        private void SendEvent(AnalysisCodeValueLookupItemSelectedEventArgs e)
        {
            // With no subscribers attached, the event is simply not raised.
            if (AnalysisCodeValueSelected != null)
                AnalysisCodeValueSelected(
                    this, e);
        }

        #region ISupportInitialize Members

        /// <summary>
        /// ISupportInitialize interface
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
        }

        /// <summary>
        /// ISupportInitialize interface
        /// </summary>
        void ISupportInitialize.EndInit()
        {
        }

        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Container for designer components. It is disposed only when Dispose is called with
        /// disposing set to true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }

            // Always runs, whether or not managed components were disposed, so the base control
            // releases its own resources.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            this.SuspendLayout();
            // 
            // popupButton
            // 
            this.popupButton.Location = new System.Drawing.Point(130, 0);
            this.popupButton.Size = new System.Drawing.Size(16, 17);
            // 
            // AnalysisCodeValueLookup
            // 
            this.Name = "AnalysisCodeValueLookup";
            this.Size = new System.Drawing.Size(150, 21);
            this.Controls.SetChildIndex(this.popupButton, 0);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
