/*
 * Maps rows of the ObbezoWABSOPDespatchReceipt table into read-only objects and offers a typed
 * collection over them. Each property on the row class reads its protected Field, which the
 * MetaDataField attribute links to a column by name. There are no setters, so values come only
 * from loaded data. The collection casts base results to the row type and supplies a default owner
 * instance for its query.
 */
using System;
using System.Data;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore.Builder;
using Sage.ObjectStore;

namespace Draroro.Sage200.Views
{
	public class ObbezoSOPDespatchReceiptViews : ViewCollection
	{
		public override PersistentObject Owner
		{
			get
			{
				// Creates the owner only on first access and reuses it afterward, so repeated
				// reads return the same instance.
				if (Query.Owner == null)
				{
					Query.Owner = new ObbezoSOPDespatchReceiptView();
				}
				return Query.Owner;
			}
		}

	 	public override Joins Joins 
		{ 
			get 
			{ 
				return base.Joins; 
			} 
		} 

		public virtual ObbezoSOPDespatchReceiptView this[int index]
		{
			get
			{
				return (ObbezoSOPDespatchReceiptView)base[index];
			}
		}

		public virtual ObbezoSOPDespatchReceiptView First
		{
			get{ return (ObbezoSOPDespatchReceiptView)base.First; }
		}
		
	}

	[PersistentObject(TableName = "ObbezoWABSOPDespatchReceipt")]
	public class ObbezoSOPDespatchReceiptView : PersistentObject
	{
		public const string FIELD_SICONWABSOPDESPATCHRECEIPTID = "ObbezoWABSOPDespatchReceiptID";
		protected Field _ObbezoWABSOPDespatchReceiptID;

		public const string FIELD_SOPDESPATCHRECEIPTID = "SOPDespatchReceiptID";
		protected Field _SOPDespatchReceiptID;

		public const string FIELD_NuMBEROFBOXES = "NumberOfBoxes";
		protected Field _NumberOfBoxes;

		/// <summary>
		/// FieldPropertyName is a plain string, so it must match the protected field's name
		/// exactly.
		/// </summary>
		[MetaDataField(TableName = "ObbezoWABSOPDespatchReceipt", ColumnName = "ObbezoWABSOPDespatchReceiptID", FieldPropertyName = "_ObbezoWABSOPDespatchReceiptID", DbType = DbType.Int64)]
		public DbKey ObbezoWABSOPDespatchReceiptID
		{
			get { return _ObbezoWABSOPDespatchReceiptID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoWABSOPDespatchReceipt", ColumnName = "SOPDespatchReceiptID", FieldPropertyName = "_SOPDespatchReceiptID", DbType = DbType.Int64)]
		public DbKey SOPDespatchReceiptID
		{
			get { return _SOPDespatchReceiptID.GetDbKey(); }
		}

		[MetaDataField(TableName = "ObbezoWABSOPDespatchReceipt", ColumnName = "NumberOfBoxes", FieldPropertyName = "_NumberOfBoxes", DbType = DbType.Int32)]
		public int NumberOfBoxes
		{
			get { return _NumberOfBoxes.GetInt32(); }
		}

	}
}
