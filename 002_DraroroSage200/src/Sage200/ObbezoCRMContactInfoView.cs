/*
 * Reads the ObbezoCRMContactInfo table and exposes each row's key, an email address and a Deleted
 * flag through read-only getters over object store Fields. ObbezoCRMContactInfoViews provides a
 * typed indexer, a typed First and an owner record that is created on first read for its query.
 */
using System;

using Sage.Common.Data;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	public class ObbezoCRMContactInfoViews : Sage.Common.DataAccess.ViewCollection
	{
		
		public virtual ObbezoCRMContactInfoView this[int index]
		{
			get
			{
				return (ObbezoCRMContactInfoView)base[index];
			}
		}
		
		public virtual ObbezoCRMContactInfoView First
		{
			get
			{
				return (ObbezoCRMContactInfoView)base.First;
			}
		}
		
		public override Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if (this.Query.Owner == null)
				{
					// Stored on the Query, so every later read of Owner returns this same object.
					this.Query.Owner = new ObbezoCRMContactInfoView();
				}
				return this.Query.Owner;
			}
		}
	}
	
	[PersistentObjectAttribute(TableName = @"ObbezoCRMContactInfo")]
	public class ObbezoCRMContactInfoView : Sage.ObjectStore.PersistentObject
	{
		
		public const string FIELD_SICONCRMCONTACTINFOID = "ObbezoCRMContactInfoID";
		
		protected Sage.ObjectStore.Field _ObbezoCRMContactInfoID;
		
		public const string FIELD_EMAILADDRESS = "EmailAddress";
		
		protected Sage.ObjectStore.Field _EmailAddress;
		
		public const string FIELD_DELETED = "Deleted";
		
		protected Sage.ObjectStore.Field _Deleted;
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMContactInfo", ColumnName = @"ObbezoCRMContactInfoID", FieldPropertyName = @"_ObbezoCRMContactInfoID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoCRMContactInfoID
		{
			get
			{
				return _ObbezoCRMContactInfoID.GetDbKey();
			}
		}
		
		/// <summary>
		/// Precision 255 is the declared length of the address string; the getter returns the text
		/// as stored, with no format check.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMContactInfo", ColumnName = @"EmailAddress", FieldPropertyName = @"_EmailAddress", DbType = System.Data.DbType.String, Precision = 255)]
		public string EmailAddress
		{
			get
			{
				return _EmailAddress.GetString();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMContactInfo", ColumnName = @"Deleted", FieldPropertyName = @"_Deleted", DbType = System.Data.DbType.Boolean)]
		public bool Deleted
		{
			get
			{
				return _Deleted.GetBoolean();
			}
		}
	}
}
