/*
 * Maps rows of the SOPOrderReturn table to read-only objects exposing the record ID and document
 * date, and provides a typed collection that fetches them through the object store. The collection
 * adds no filters or joins of its own, so callers add filters to Query before finding.
 */
using System;
using System.Data;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;
using Sage.Common.Data;
using Sage.Common.DataAccess;

namespace Draroro.Sage200.Views
{
	public class ArchiveSOPOrderReturnViews : ViewCollection
	{
		public ArchiveSOPOrderReturnViews()
		{
		}

		public virtual ArchiveSOPOrderReturnView this[int index]
		{
			get
			{
				return (ArchiveSOPOrderReturnView)base[index];
			}
		}

		public virtual ArchiveSOPOrderReturnView First
		{
			get
			{
				return (ArchiveSOPOrderReturnView)base.First;
			}
		}

		public override PersistentObject Owner
		{
			get
			{
				// The owner view is created on first read and kept on the query, so later reads
				// return the same instance.
				if (this.Query.Owner == null)
				{
					this.Query.Owner = new ArchiveSOPOrderReturnView();
				}
				return this.Query.Owner;
			}
		}
	}


	[PersistentObjectAttribute(TableName = "SOPOrderReturn")]
	public class ArchiveSOPOrderReturnView : PersistentObject
	{
		public const string FIELD_SOPORDERRETURNID = "SOPOrderReturnID";
		protected Field _SOPOrderReturnID;
		public const string FIELD_DOCUMENTDATE = "DocumentDate";
		protected Field _DocumentDate;

		/// <summary>
		/// Each property reads from the protected Field named by FieldPropertyName in its
		/// attribute; the ID is returned as a DbKey.
		/// </summary>
		[MetaDataFieldAttribute(TableName = "SOPOrderReturn", ColumnName = "SOPOrderReturnID", FieldPropertyName = "_SOPOrderReturnID", DbType = DbType.Int64)]
		public DbKey SOPOrderReturnID { get { return _SOPOrderReturnID.GetDbKey(); } }

		[MetaDataFieldAttribute(TableName = "SOPOrderReturn", ColumnName = "DocumentDate", FieldPropertyName = "_DocumentDate", DbType = DbType.DateTime)]
		public DateTime DocumentDate { get { return _DocumentDate.GetDateTime(); } }
	}
}
