// Stands in for Sage 200's account lookups (Sage.MMS.Controls) on the Lookup base of Sage.MMS.cs: the customer and
// bank boxes of the ledger screens. Only the lookups and designer properties the add-on's forms use.
using System;
using System.Windows.Forms;
using Sage.Accounting.CashBook;
using Sage.Accounting.SalesLedger;

namespace Sage.ObjectStore
{
    [Flags]
    public enum CopyFlags { None = 0 }
}

namespace Sage.Accounting
{
    public enum TraderFetchLevelEnum { FetchBasic, FetchAll }
}

namespace Sage.MMS.Controls
{
    public class CustomerAccRefLookup : Lookup<Customer>
    {
        public CustomerAccRefLookup() : base("Reference") { }

        public Customer Customer { get { return Selected; } set { Selected = value; } }
        public bool DisplayHiddenCustomers { get; set; }

        public event CustomerAccRefSelectedEventHandler CustomerAccRefSelected;

        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Customers();
        protected override void OnSelected() => CustomerAccRefSelected?.Invoke(this, new CustomerAccRefLookupItemSelectedEventArgs { SelectedCustomer = Customer });
    }

    public class BankLookup : Lookup<Bank>
    {
        public BankLookup() : base("Reference") { }

        public Bank Bank { get { return Selected; } set { Selected = value; } }
        public bool AllowBlank { get; set; }
        public Control CloseControl { get; set; }
        public Sage.ObjectStore.CopyFlags CopyFlags { get; set; }
        public bool DisplayHiddenAccounts { get; set; }
        public Sage.Accounting.TraderFetchLevelEnum FetchLevel { get; set; }

        protected override Sage.ObjectStore.PersistentObjectCollection All() => new Banks();
        protected override void OnSelected() { }
    }
}
