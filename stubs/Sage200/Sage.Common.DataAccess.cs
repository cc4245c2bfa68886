// Stands in for Sage 200's Sage.Common.DataAccess: read-only views over joined tables, and the business-object base.
using Sage.ObjectStore;

namespace Sage.Common.DataAccess
{
    /// <summary>A collection over a view: its Owner's fields may come from the tables its <see cref="Joins"/> bring in.</summary>
    public class ViewCollection : PersistentObjectCollection
    {
        /// <summary>The joins of the view; derived views add theirs on first use.</summary>
        public virtual Joins Joins { get { return Query.Joins; } set { Query.Joins = value; } }

        internal override Joins QueryJoins => Joins;
    }

    /// <summary>Base of Sage's business objects: a persistent object.</summary>
    public class PersistableBusinessObject : PersistentObject
    {
        public PersistableBusinessObject() { }
        public PersistableBusinessObject(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType) { }
    }

    public class BusinessObject : PersistableBusinessObject, System.IDisposable
    {
        public void Dispose() { }

        /// <summary>The optimistic-lock stamp Sage keeps per record; the stand-in keeps none.</summary>
        public string OpLockValue { get; set; }

        /// <summary>The message set against a field (none: null).</summary>
        public virtual string GetFieldMessage(string field) => null;

        public BusinessObject() { }
        public BusinessObject(ConnectionData connectionData, System.Type metaDataType) : base(connectionData, metaDataType) { }
    }
}
