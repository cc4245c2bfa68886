/*
 * Holds event data for a CRM source selection: a settable SelectedSource view that stays null
 * until assigned.
 */
using System;
using System.Windows.Forms;
using Sage.ObjectStore.Controls;
using Sage.Common.Controls;
using Sage.ObjectStore;
using Sage.Accounting;
using Draroro.Sage200.Views;

namespace Draroro.Sage200.Controls.Obbezo
{
    public class CRMSourceSelectedEventArgs : EventArgs
    {
        public ObbezoCRMSourceView SelectedSource { get; set; }
    }
}
