/*
 * Reads the ObbezoCRMContactInfoType table, whose rows hold a key, a type number, a description
 * and a Deleted flag. The collection class casts the base collection's items to
 * ObbezoCRMContactInfoTypeView and creates the query's owning record the first time it is read.
 * The record class exposes each column through a name constant, a protected Field that the object
 * store fills, and a read-only getter.
 */
using System;

using Sage.Common.Data;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	public class ObbezoCRMContactInfoTypeViews : Sage.Common.DataAccess.ViewCollection
	{
		
		public virtual ObbezoCRMContactInfoTypeView this[int index]
		{
			get
			{
				return (ObbezoCRMContactInfoTypeView)base[index];
			}
		}
		
		public virtual ObbezoCRMContactInfoTypeView First
		{
			get
			{
				return (ObbezoCRMContactInfoTypeView)base.First;
			}
		}
		
		public override Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if (this.Query.Owner == null)
				{
					// Created only when the query has no owner yet, so the first read fixes the
					// record type and later reads reuse that object.
					this.Query.Owner = new ObbezoCRMContactInfoTypeView();
				}
				return this.Query.Owner;
			}
		}
	}
	
	[PersistentObjectAttribute(TableName = @"ObbezoCRMContactInfoType")]
	public class ObbezoCRMContactInfoTypeView : Sage.ObjectStore.PersistentObject
	{
		
		public const string FIELD_SICONCRMCONTACTINFOTYPEID = "ObbezoCRMContactInfoTypeID";
		
		protected Sage.ObjectStore.Field _ObbezoCRMContactInfoTypeID;
		
		public const string FIELD_CONTACTINFOTYPENUMBER = "ContactInfoTypeNumber";
		
		protected Sage.ObjectStore.Field _ContactInfoTypeNumber;
		
		public const string FIELD_CONTACTINFOTYPEDESCRIPTION = "ContactInfoTypeDescription";
		
		protected Sage.ObjectStore.Field _ContactInfoTypeDescription;
		
		public const string FIELD_DELETED = "Deleted";
		
		protected Sage.ObjectStore.Field _Deleted;
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMContactInfoType", ColumnName = @"ObbezoCRMContactInfoTypeID", FieldPropertyName = @"_ObbezoCRMContactInfoTypeID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoCRMContactInfoTypeID
		{
			get
			{
				return _ObbezoCRMContactInfoTypeID.GetDbKey();
			}
		}
		
		/// <summary>
		/// An Int32 column read with GetInt32, unlike the ID column above, which is an Int64
		/// returned as a DbKey.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMContactInfoType", ColumnName = @"ContactInfoTypeNumber", FieldPropertyName = @"_ContactInfoTypeNumber", DbType = System.Data.DbType.Int32)]
		public int ContactInfoTypeNumber
		{
			get
			{
				return _ContactInfoTypeNumber.GetInt32();
			}
		}
		
		/// <summary>
		/// Precision 64 is the declared length of this string column.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMContactInfoType", ColumnName = @"ContactInfoTypeDescription", FieldPropertyName = @"_ContactInfoTypeDescription", DbType = System.Data.DbType.String, Precision = 64)]
		public string ContactInfoTypeDescription
		{
			get
			{
				return _ContactInfoTypeDescription.GetString();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMContactInfoType", ColumnName = @"Deleted", FieldPropertyName = @"_Deleted", DbType = System.Data.DbType.Boolean)]
		public bool Deleted
		{
			get
			{
				return _Deleted.GetBoolean();
			}
		}
	}
}
