/*
 * A collection of analysis code value link rows. They are loaded all at once through FetchAll, or
 * one at a time by analysis code value key through FetchForValue, which gives null when there is
 * no such row. The indexer, First and Owner are typed wrappers over the base collection.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using Sage.ObjectStore;

namespace Draroro.Sage200
{
    [DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
    public class QUAVONEXAnalysisCodeValueLinks : PersistentQUAVONEXAnalysisCodeValueLinks
    {
        #region Constructors
        public QUAVONEXAnalysisCodeValueLinks()
        {
        }
        #endregion

        #region Methods


        /// <summary>
        /// Fetch all the linked items
        /// </summary>
        /// <returns></returns>
        public static QUAVONEXAnalysisCodeValueLinks FetchAll()
        {
            // Paging is switched off for this query so Find brings back every row, not just one
            // page.
            var Links = new QUAVONEXAnalysisCodeValueLinks() { Query = { AllowPaging = AllowPagingType.NotForQuery } };
            Links.Find();
            return Links;

        }


        /// <summary>
        /// Return the chosen QUAVONEXAnalysisCodeValueLink for a given AnalysisCodeValueKey
        /// </summary>
        /// <param name="AnalysisCodeValueKey"></param>
        /// <returns></returns>
        public static QUAVONEXAnalysisCodeValueLink FetchForValue(long AnalysisCodeValueKey)
        {
            var Links = new QUAVONEXAnalysisCodeValueLinks();
            Links.Query.Filters.Add(new Filter("AnalysisCodeValueKey", AnalysisCodeValueKey));
            // Only one row is requested; with no sort, duplicate rows for the same key have no
            // defined winner.
            Links.Query.Max = 1;
            Links.Find();
            // Null when no row has that key.
            return Links.First;

        }

        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXAnalysisCodeValueLink First
        {
            get
            {
                return (QUAVONEXAnalysisCodeValueLink)base.First;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override PersistentObject Owner
        {
            get
            {
                // The owner row is built on first access and reused after that.
                if (Query.Owner == null)
                {
                    Query.Owner = new QUAVONEXAnalysisCodeValueLink();
                }
                return Query.Owner;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new virtual QUAVONEXAnalysisCodeValueLink this[int index]
        {
            get
            {
                // Casts the base entry to the typed row.
                return (QUAVONEXAnalysisCodeValueLink)base[index];
            }
            set
            {
                base[index] = value;
            }
        }
        #endregion
    }
}
