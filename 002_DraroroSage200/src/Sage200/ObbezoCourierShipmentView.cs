/*
 * Reads the ObbezoCourierShipment table, where each row carries its own key, an
 * SOPDespatchReceiptID key, a tracking number and a delivery service description. The collection
 * class adds a typed indexer, a typed First and an owner record created on first read. The record
 * class maps each column through a name constant, a protected Field and a read-only getter.
 */
using System;

using Sage.Common.Data;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	public class ObbezoCourierShipmentViews : Sage.Common.DataAccess.ViewCollection
	{
		
		public virtual ObbezoCourierShipmentView this[int index]
		{
			get
			{
				return (ObbezoCourierShipmentView)base[index];
			}
		}
		
		public virtual ObbezoCourierShipmentView First
		{
			get
			{
				return (ObbezoCourierShipmentView)base.First;
			}
		}
		
		public override Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if (this.Query.Owner == null)
				{
					// This object becomes the query's record type and stays on the Query after the
					// first read.
					this.Query.Owner = new ObbezoCourierShipmentView();
				}
				return this.Query.Owner;
			}
		}
	}
	
	[PersistentObjectAttribute(TableName = @"ObbezoCourierShipment")]
	public class ObbezoCourierShipmentView : Sage.ObjectStore.PersistentObject
	{
		
		public const string FIELD_SICONCOURIERSHIPMENTID = "ObbezoCourierShipmentID";
		
		protected Sage.ObjectStore.Field _ObbezoCourierShipmentID;
		
		public const string FIELD_SOPDESPATCHRECEIPTID = "SOPDespatchReceiptID";
		
		protected Sage.ObjectStore.Field _SOPDespatchReceiptID;
		
		public const string FIELD_TRACKINGNUMBER = "TrackingNumber";
		
		protected Sage.ObjectStore.Field _TrackingNumber;
		
		public const string FIELD_DELSERVICEDESCRIPTION = "DelServiceDescription";
		
		protected Sage.ObjectStore.Field _DelServiceDescription;
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCourierShipment", ColumnName = @"ObbezoCourierShipmentID", FieldPropertyName = @"_ObbezoCourierShipmentID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoCourierShipmentID
		{
			get
			{
				return _ObbezoCourierShipmentID.GetDbKey();
			}
		}
		
		/// <summary>
		/// A 64-bit key stored next to the shipment's own key; this class returns only the key and
		/// does not load the row it refers to.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoCourierShipment", ColumnName = @"SOPDespatchReceiptID", FieldPropertyName = @"_SOPDespatchReceiptID", DbType = System.Data.DbType.Int64)]
		public DbKey SOPDespatchReceiptID
		{
			get
			{
				return _SOPDespatchReceiptID.GetDbKey();
			}
		}
		
		/// <summary>
		/// Unlike the string columns in the CRM views, TrackingNumber and DelServiceDescription
		/// declare no Precision in their attribute.
		/// </summary>
		[MetaDataFieldAttribute(TableName = @"ObbezoCourierShipment", ColumnName = @"TrackingNumber", FieldPropertyName = @"_TrackingNumber", DbType = System.Data.DbType.String)]
		public string TrackingNumber
		{
			get
			{
				return _TrackingNumber.GetString();
			}
		}
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCourierShipment", ColumnName = @"DelServiceDescription", FieldPropertyName = @"_DelServiceDescription", DbType = System.Data.DbType.String)]
		public string DelServiceDescription
		{
			get
			{
				return _DelServiceDescription.GetString();
			}
		}
	}
}
