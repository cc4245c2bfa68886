// Stands in for Sage 200's lookup boxes (Sage.MMS.Controls): a text box where the user types an account's
// reference; the box finds the account of that reference (and shows it when one is set). Only the lookups and
// designer properties the add-on's forms use.
using System;
using System.ComponentModel;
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
    /// <summary>A reference box that resolves what is typed to the object of that reference.</summary>
    public abstract class Lookup<T> : TextBox, ISupportInitialize where T : class
    {
        private T _value;

        /// <summary>The object whose reference is shown; null when nothing (or nothing known) is typed.</summary>
        protected T Selected
        {
            get { return _value != null && Reference(_value) == Text ? _value : (_value = string.IsNullOrWhiteSpace(Text) ? null : Find(Text.Trim())); }
            set { _value = value; Text = value == null ? string.Empty : Reference(value); }
        }

        protected abstract T Find(string reference);
        protected abstract string Reference(T value);

        public object Value { get { return Selected; } set { Selected = value as T; } }
        public string Tooltip { get; set; }
        public bool AllowSinglePartialMatch { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class CustomerAccRefLookup : Lookup<Customer>
    {
        public Customer Customer { get { return Selected; } set { Selected = value; } }
        public bool DisplayHiddenCustomers { get; set; }

        protected override Customer Find(string reference) => CustomerFactory.Factory.Fetch(reference);
        protected override string Reference(Customer value) => value.Reference;
    }

    public class BankLookup : Lookup<Bank>
    {
        public Bank Bank { get { return Selected; } set { Selected = value; } }
        public bool AllowBlank { get; set; }
        public Control CloseControl { get; set; }
        public Sage.ObjectStore.CopyFlags CopyFlags { get; set; }
        public bool DisplayHiddenAccounts { get; set; }
        public string DisplayMember { get; set; }
        public Sage.Accounting.TraderFetchLevelEnum FetchLevel { get; set; }

        protected override Bank Find(string reference) => BankFactory.Factory.FetchBankWithReference(reference);
        protected override string Reference(Bank value) => value.Reference;
    }
}
