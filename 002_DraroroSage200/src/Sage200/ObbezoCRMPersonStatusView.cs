using System;

using Sage.Common.Data;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	public class ObbezoCRMPersonStatusViews : Sage.Common.DataAccess.ViewCollection
	{
		
		public virtual ObbezoCRMPersonStatusView this[int index]
		{
			get
			{
				return (ObbezoCRMPersonStatusView)base[index];
			}
		}
		
		public virtual ObbezoCRMPersonStatusView First
		{
			get
			{
				return (ObbezoCRMPersonStatusView)base.First;
			}
		}
		
		public override Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if (this.Query.Owner == null)
				{
					this.Query.Owner = new ObbezoCRMPersonStatusView();
				}
				return this.Query.Owner;
			}
		}
	}
	
	// The entity is built from the fuller Draroro.Sage200/ObbezoCRMPersonStatusView.cs; this partial copy stays out.
#if OBBEZO_PERSON_STATUS_PARTIAL
	[PersistentObjectAttribute(TableName = @"ObbezoCRMPersonStatus")]
	public partial class ObbezoCRMPersonStatusView : Sage.ObjectStore.PersistentObject
	{
		
		public const string FIELD_SICONCRMPERSONSTATUSID = "ObbezoCRMPersonStatusID";
		
		protected Sage.ObjectStore.Field _ObbezoCRMPersonStatusID;
		
		public const string FIELD_PERSONNUMBER = "PersonNumber";
		
		protected Sage.ObjectStore.Field _PersonNumber;
		
		public const string FIELD_PERSONSTATUSCODEID = "PersonStatusCodeID";
		
		protected Sage.ObjectStore.Field _PersonStatusCodeID;
		
		public const string FIELD_PERSONSTATUSREASONCODEID = "PersonStatusReasonCodeID";
		
		protected Sage.ObjectStore.Field _PersonStatusReasonCodeID;
		
		public const string FIELD_UPDATEDON = "UpdatedOn";
		
		protected Sage.ObjectStore.Field _UpdatedOn;
		
		public const string FIELD_UPDATEDBY = "UpdatedBy";
		
		protected Sage.ObjectStore.Field _UpdatedBy;
		
		public const string FIELD_CPSDYNAMICS365ID = "CPSDynamics365ID";
		
		protected Sage.ObjectStore.Field _CPSDynamics365ID;
		
		public const string FIELD_CPSDYNAMICS365LASTSYNCDATE = "CPSDynamics365LastSyncDate";
		
		protected Sage.ObjectStore.Field _CPSDynamics365LastSyncDate;
		
		public const string FIELD_CPSELASTICID = "CPSElasticID";
		
		protected Sage.ObjectStore.Field _CPSElasticID;
		
		public const string FIELD_CPSELASTICLASTSYNCDATE = "CPSElasticLastSyncDate";
		
		protected Sage.ObjectStore.Field _CPSElasticLastSyncDate;
		
		public const string FIELD_CPSDATAPROTECTIONOPTIN = "CPSDataProtectionOptIn";
		
		protected Sage.ObjectStore.Field _CPSDataProtectionOptIn;
		
		public const string FIELD_CPSDATAPROTECTIONOPTINDATE = "CPSDataProtectionOptInDate";
		
		protected Sage.ObjectStore.Field _CPSDataProtectionOptInDate;
		
		[MetaDataFieldAttribute(TableName = @"ObbezoCRMPersonStatus", ColumnName = @"ObbezoCRMPersonStatusID", FieldPropertyName = @"_ObbezoCRMPersonStatusID", DbType = System.Data.DbType.Int64)]
		public DbKey ObbezoCRMPersonStatusID
		{
			get
			{
				return _ObbezoCRMPersonStatusID.GetDbKey();
			}
		}
	}
#endif
}
