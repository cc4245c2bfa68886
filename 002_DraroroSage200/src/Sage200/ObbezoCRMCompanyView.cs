/*
 * Lists ANALYSIS_CODE4 rows whose CompanyTypeNumber matches the number passed to the collection's
 * constructor. The constructor adds a filter on the altANALYSIS_CODE4 name. The Joins getter, on
 * its first read, adds the join that introduces that name, so the filter and the join must keep
 * the same alias.
 */
using Sage.Common.Data;
using Sage.ObjectStore.Builder;

namespace Draroro.Sage200.Views
{
	public class ObbezoCRMCompanyViews : Sage.Common.DataAccess.ViewCollection
	{

        /// <summary>
        /// Set once the extra join has been added, so repeated reads of Joins on one collection add
        /// it only a single time.
        /// </summary>
        private bool _bAdditionalTablesJoined;

        public ObbezoCRMCompanyViews(int CompanyTypeNumber)
        {
            // For example, new ObbezoCRMCompanyViews(3) keeps only rows where
            // altANALYSIS_CODE4.CompanyTypeNumber equals 3.
            this.Query.Filters.Add(new Sage.ObjectStore.Filter("altANALYSIS_CODE4.CompanyTypeNumber", CompanyTypeNumber));
        }

        public virtual ObbezoCRMCompanyView this[int index]
        {
            get
            {
                return (ObbezoCRMCompanyView)base[index];
            }
        }

        public virtual ObbezoCRMCompanyView First
        {
            get
            {
                return (ObbezoCRMCompanyView)base.First;
            }
        }

        public override Sage.ObjectStore.PersistentObject Owner
        {
            get
            {
                if (this.Query.Owner == null)
                {
                    this.Query.Owner = new ObbezoCRMCompanyView();
                }
                return this.Query.Owner;
            }
        }

        public override Sage.ObjectStore.Joins Joins
        {
            get
            {
                if (!_bAdditionalTablesJoined)
                {
                    // Joins ANALYSIS_CODE4 under the alias altANALYSIS_CODE4, matched on
                    // CompanyTypeNumber.
                    base.Query.Joins.Add(new Sage.ObjectStore.Join("altANALYSIS_CODE4", "ANALYSIS_CODE4", "CompanyTypeNumber", "CompanyTypeNumber"));
                    _bAdditionalTablesJoined = true;
                }
                return base.Joins;
            }
        }
    }

	[PersistentObjectAttribute(TableName = @"ANALYSIS_CODE4")]
	public class ObbezoCRMCompanyView : Sage.ObjectStore.PersistentObject
	{
		public const string FIELD_COMPANYTYPENUMBER = "CompanyTypeNumber";
		protected Sage.ObjectStore.Field _CompanyTypeNumber;

		[MetaDataFieldAttribute(TableName = @"ANALYSIS_CODE4", ColumnName = @"CompanyTypeNumber", FieldPropertyName = @"_CompanyTypeNumber", DbType = System.Data.DbType.Int32)]
		public int CompanyTypeNumber
		{
			get
			{
				return _CompanyTypeNumber.GetInt32();
			}
		}
	}
}
