/*
 * Reads rows of the ObbezoCRMCompanyLink table, each holding its own key, two company keys, a link
 * type key and a Deleted flag. A query fills the ObbezoCRMCompanyLinkViews collection. Its typed
 * indexer and First cast the base collection's items to ObbezoCRMCompanyLinkView, and its Owner
 * supplies the record type the query works with. The record class follows the same pattern for
 * each column: a name constant, a protected Field and a read-only getter.
 */
using System;

using Sage.Common.Data;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	public class ObbezoCRMCompanyLinkViews : Sage.Common.DataAccess.ViewCollection
	{
		
		/// <summary>
		/// The cast throws InvalidCastException if the base collection holds an object of any other
		/// type; checking the index range is left to the base indexer.
		/// </summary>
		public virtual ObbezoCRMCompanyLinkView this[int index]
		{
			get
			{
				return (ObbezoCRMCompanyLinkView)base[index];
			}
		}
		
		public virtual ObbezoCRMCompanyLinkView First
		{
			get
			{
				// Casting a null reference gives null, so whatever the base First returns for an
				// empty result passes straight through.
				return (ObbezoCRMCompanyLinkView)base.First;
			}
		}
		
		/// <summary>
		/// The owner is created on the first read and stored on the Query, so later reads return
		/// that same instance instead of building a new one.
		/// </summary>
		public override Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if (this.Query.Owner == null)
				{
					this.Query.Owner = new ObbezoCRMCompanyLinkView();
				}
				return this.Query.Owner;
			}
		}
	}
	
	[PersistentObjectAttribute(TableName = @"ObbezoCRMCompanyLink")]
	public class ObbezoCRMCompanyLinkView : Sage.ObjectStore.PersistentObject
	{
		
		public const string FIELD_SICONCRMCOMPANYLINKID = "ObbezoCRMCompanyLinkID";
		
		protected Sage.ObjectStore.Field _ObbezoCRMCompanyLinkID;
		
		public const string FIELD_SICONCRMCOMPANYLINKTYPEID = "ObbezoCRMCompanyLinkTypeID";
		
		protected Sage.ObjectStore.Field _ObbezoCRMCompanyLinkTypeID;
		
		public const string FIELD_SICONCRMCOMPANYID = "ObbezoCRMCompanyID";
		
		protected Sage.ObjectStore.Field _ObbezoCRMCompanyID;
		
		public const string FIELD_LINKEDSICONCRMCOMPANYID = "LinkedObbezoCRMCompanyID";
		
		protected Sage.ObjectStore.Field _LinkedObbezoCRMCompanyID;
		
		public const string FIELD_DELETED = "Deleted";
		
		protected Sage.ObjectStore.Field _Deleted;
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMCompanyLink", ColumnName = @"ObbezoCRMCompanyLinkID", FieldPropertyName = @"_ObbezoCRMCompanyLinkID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoCRMCompanyLinkID
		{
			get
			{
				return _ObbezoCRMCompanyLinkID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMCompanyLink", ColumnName = @"ObbezoCRMCompanyLinkTypeID", FieldPropertyName = @"_ObbezoCRMCompanyLinkTypeID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoCRMCompanyLinkTypeID
		{
			get
			{
				return _ObbezoCRMCompanyLinkTypeID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMCompanyLink", ColumnName = @"ObbezoCRMCompanyID", FieldPropertyName = @"_ObbezoCRMCompanyID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoCRMCompanyID
		{
			get
			{
				return _ObbezoCRMCompanyID.GetDbKey();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMCompanyLink", ColumnName = @"LinkedObbezoCRMCompanyID", FieldPropertyName = @"_LinkedObbezoCRMCompanyID", DbType = System.Data.DbType.Int64)]
		public DbKey LinkedObbezoCRMCompanyID
		{
			get
			{
				return _LinkedObbezoCRMCompanyID.GetDbKey();
			}
		}
		
		/// <summary>
		/// Deleted is a Boolean column read through GetBoolean; this class applies no filter on it,
		/// so rows marked deleted are returned like any other.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMCompanyLink", ColumnName = @"Deleted", FieldPropertyName = @"_Deleted", DbType = System.Data.DbType.Boolean)]
		public bool Deleted
		{
			get
			{
				return _Deleted.GetBoolean();
			}
		}
	}
}
