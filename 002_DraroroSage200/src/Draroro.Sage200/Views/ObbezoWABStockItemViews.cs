/*
 * Maps rows of the SiStockItem table to a read-only object exposing the item key and two memo
 * columns, and wraps a list of these objects in a typed collection. Each property getter reads
 * from a protected Field, which the MetaDataField attribute names through FieldPropertyName. The
 * collection casts items it gets from the base ViewCollection and gives its query an owner object
 * of the view type.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Windows.Forms;

using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.DataAccess;
using Sage.Common.Syndication;
using Sage.Common.Syndication.Json;
using Sage.Common.Syndication.Xml;
using Sage.Common.Controls;
using Sage.Accounting.Common;
using Sage.Accounting;


namespace Draroro.Sage200.Views
{
    public class ObbezoStockItemViews : Sage.Common.DataAccess.ViewCollection
    {
        public ObbezoStockItemViews() { }
		
        /// <summary>
        /// The cast throws InvalidCastException if the base collection holds an object of another
        /// type.
        /// </summary>
        public virtual Draroro.Sage200.Views.ObbezoStockItemView this[int index]
        {
            get { return (Draroro.Sage200.Views.ObbezoStockItemView)base[index]; }
        }
        public virtual Draroro.Sage200.Views.ObbezoStockItemView First
        {
            get { return (Draroro.Sage200.Views.ObbezoStockItemView)base.First; }
        }

        /// <summary>
        /// The owner is created only on first read and is stored on Query, so every later read
        /// returns that same instance.
        /// </summary>
        override public Sage.ObjectStore.PersistentObject Owner
        {
            get 
            {
                if (Query.Owner == null)
                    Query.Owner = new Draroro.Sage200.Views.ObbezoStockItemView();
                return Query.Owner;
            }
        }
    }

    [PersistentObject(TableName = "SiStockItem")]
    public class ObbezoStockItemView : Sage.ObjectStore.PersistentObject
    {
		// Fields constants
		
		public const string FIELD_ITEMID = "ItemID";
		protected Sage.ObjectStore.Field _ItemID;
		
		public const string FIELD_MEMO1 = "Memo1";
		protected Sage.ObjectStore.Field _Memo1;
		
		public const string FIELD_MEMO2 = "Memo2";
		protected Sage.ObjectStore.Field _Memo2;
		

        #region Public Persistent Metadata Fields

        /// <summary>
        /// No setters are declared, so these columns can be read but not assigned through this
        /// class.
        /// </summary>
        [MetaDataField(TableName = @"SiStockItem", ColumnName = @"ItemID",
			FieldPropertyName = "_ItemID",
			DbType = System.Data.DbType.Int64)]
        public Sage.Common.Data.DbKey ItemID
        { get { return _ItemID.GetDbKey(); } }

        /// <summary>
        /// Precision gives 2000 as the declared size of this string column.
        /// </summary>
        [MetaDataField(TableName = @"SiStockItem", ColumnName = @"Memo1",
			FieldPropertyName = "_Memo1",
			DbType = System.Data.DbType.String, Precision = 2000)]
        public String Memo1
        { get { return _Memo1.GetString(); } }

        [MetaDataField(TableName = @"SiStockItem", ColumnName = @"Memo2",
			FieldPropertyName = "_Memo2",
			DbType = System.Data.DbType.String, Precision = 2000)]
        public String Memo2
        { get { return _Memo2.GetString(); } }


        #endregion
    }
}
