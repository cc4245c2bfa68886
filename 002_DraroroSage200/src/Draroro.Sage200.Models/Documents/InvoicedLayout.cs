/*
 * Groups invoice keys under one layout key, which is fixed at construction. The invoice list
 * starts empty, so callers can add to it without a null check.
 */
using Sage.Common.Data;
using System.Collections.Generic;

namespace Draroro.Sage200.Models
{
    public class InvoicedLayout
    {
        public DbKey LayoutDbKey
        {
            get;
            private set;
        }
        public List<DbKey> InvoiceDbKeys { get; set; }
        public InvoicedLayout(DbKey LayoutDbKey)
        {
            this.LayoutDbKey = LayoutDbKey;
            this.InvoiceDbKeys = new List<DbKey>();
        }
    }
}
