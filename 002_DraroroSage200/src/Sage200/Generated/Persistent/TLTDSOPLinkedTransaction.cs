namespace Draroro.Sage200
{
	/// <summary>
	/// This object is responsible for SOPOrderReturn, LinkedTransaction, Refunded and LinkedTransactionTypeDbKey
	/// </summary>
	[global::Sage.ObjectStore.Builder.PersistentObject(Name="TLTDSOPLinkedTransaction", TableName="TLTDSOPLinkedTransaction")]
	[global::System.Runtime.Serialization.DataContract(IsReference=true, Namespace="http://schemas.sage.com/sage200/2011/")]
	public class PersistentTLTDSOPLinkedTransaction : global::Sage.ObjectStore.PersistentObject
	{
		/// <summary>
		/// Field name for the <see cref="TLTDSOPLinkedTransaction"/> property.
		/// </summary>
		public const string FIELD_TLTDSOPLINKEDTRANSACTION = "TLTDSOPLinkedTransaction";
		/// <summary>
		/// Field for the <see cref="TLTDSOPLinkedTransaction"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _TLTDSOPLinkedTransaction;
		/// <summary>
		/// Field name for the <see cref="SOPOrderReturn"/> property.
		/// </summary>
		public const string FIELD_SOPORDERRETURN = "SOPOrderReturn";
		/// <summary>
		/// Field for the <see cref="SOPOrderReturn"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _SOPOrderReturn;
		/// <summary>
		/// Field name for the <see cref="LinkedTransaction"/> property.
		/// </summary>
		public const string FIELD_LINKEDTRANSACTION = "LinkedTransaction";
		/// <summary>
		/// Field for the <see cref="LinkedTransaction"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _LinkedTransaction;
		/// <summary>
		/// Field name for the <see cref="Refunded"/> property.
		/// </summary>
		public const string FIELD_REFUNDED = "Refunded";
		/// <summary>
		/// Field for the <see cref="Refunded"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _Refunded;
		/// <summary>
		/// Field name for the <see cref="LinkedTransactionTypeDbKey"/> property.
		/// </summary>
		public const string FIELD_LINKEDTRANSACTIONTYPEDBKEY = "LinkedTransactionTypeDbKey";
		/// <summary>
		/// Field for the <see cref="LinkedTransactionTypeDbKey"/> property.
		/// </summary>
		protected global::Sage.ObjectStore.Field _LinkedTransactionTypeDbKey;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistentTLTDSOPLinkedTransaction"/> class.
		/// </summary>
		public PersistentTLTDSOPLinkedTransaction() : 
				base()
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistentTLTDSOPLinkedTransaction"/> class.
		/// </summary>
		/// <param name="connectionData">The connection data.</param>
		/// <param name="metaDataType">Type of the object meta data.</param>
		public PersistentTLTDSOPLinkedTransaction(global::Sage.ObjectStore.ConnectionData connectionData, global::System.Type metaDataType) : 
				base(connectionData, metaDataType)
		{
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(ColumnName="TLTDSOPLinkedTransactionID", IsPrimaryKey=true, IsIndexed=true, IsUnique=true, DbType=global::System.Data.DbType.Int64, IsReadOnly=true, AllowOverwrite=global::Sage.ObjectStore.Builder.AllowOverwriteType.Equals, Precision=11)]
		/// <summary>
		/// Represents the TLTDSOPLinkedTransactionID database column.
		/// </summary>
		public virtual global::Sage.Common.Data.DbKey TLTDSOPLinkedTransaction
		{
			get
			{
				return _TLTDSOPLinkedTransaction.GetDbKey();
			}
		}
		
		/// <summary>
		/// Represents the SOPOrderReturnID database column.
		/// </summary>
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(ColumnName="SOPOrderReturnID", DbType=global::System.Data.DbType.Int64, Precision=11)]
		public virtual global::System.Int64 SOPOrderReturn
		{
			get
			{
				return _SOPOrderReturn.GetInt64();
			}
			set
			{
				_SOPOrderReturn.Value = value;
			}
		}
		
		/// <summary>
		/// Represents the LinkedTransactionID database column.
		/// </summary>
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(ColumnName="LinkedTransactionID", DbType=global::System.Data.DbType.Int64, Precision=11)]
		public virtual global::System.Int64 LinkedTransaction
		{
			get
			{
				return _LinkedTransaction.GetInt64();
			}
			set
			{
				_LinkedTransaction.Value = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(DbType=global::System.Data.DbType.Boolean)]
		public virtual global::System.Boolean Refunded
		{
			get
			{
				return _Refunded.GetBoolean();
			}
			set
			{
				_Refunded.Value = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		[global::Sage.ObjectStore.Builder.MetaDataField(DefaultValue=0, FormatMask="-9999.99", FormatScale=0, DbType=global::System.Data.DbType.Int64, Precision=15, Scale=0, Maximum=100d)]
		public virtual global::System.Int64 LinkedTransactionTypeDbKey
		{
			get
			{
				return _LinkedTransactionTypeDbKey.GetInt64();
			}
			set
			{
				_LinkedTransactionTypeDbKey.Value = value;
			}
		}
	}
	
	/// <summary>
	/// The collection of <see cref="PersistentTLTDSOPLinkedTransaction"/> objects.
	/// </summary>
	[global::System.Runtime.Serialization.DataContract(IsReference=true, Namespace="http://schemas.sage.com/sage200/2011/")]
	public class PersistentTLTDSOPLinkedTransactions : global::Sage.ObjectStore.PersistentObjectCollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PersistentTLTDSOPLinkedTransactions"/> class.
		/// </summary>
		public PersistentTLTDSOPLinkedTransactions() : 
				base()
		{
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		/// <summary>
		/// Gets and sets the <see cref="PersistentTLTDSOPLinkedTransaction"/> object at the specified index.
		/// </summary>
		public virtual PersistentTLTDSOPLinkedTransaction this[int index]
		{
			get
			{
				return (PersistentTLTDSOPLinkedTransaction)base[index];
			}
			set
			{
				base[index] = value;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public override global::Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if((object)Query.Owner == null)
				{
					Query.Owner = new PersistentTLTDSOPLinkedTransaction();
				}
				
				return Query.Owner;
			}
		}
		
		[global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		/// <summary>
		/// Returns the first <see cref="PersistentTLTDSOPLinkedTransaction"/> object in the collection, or null if the collection is empty.
		/// </summary>
		public virtual PersistentTLTDSOPLinkedTransaction First
		{
			get
			{
				return (PersistentTLTDSOPLinkedTransaction)base.First;
			}
		}
	}
}
