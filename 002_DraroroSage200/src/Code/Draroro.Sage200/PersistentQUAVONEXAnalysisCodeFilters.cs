/*
 * Wraps the object-store collection so that its elements are typed as
 * PersistentQUAVONEXAnalysisCodeFilter, casting them in the indexer and in First.
 */
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Common.Data;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Draroro.Sage200
{
	[DataContract(IsReference=true, Namespace="http://schemas.sage.com/sage200/2011/")]
	public class PersistentQUAVONEXAnalysisCodeFilters : PersistentObjectCollection
	{
		#region Constructors

		public PersistentQUAVONEXAnalysisCodeFilters() : base() { }

		#endregion

		#region Indexer

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual PersistentQUAVONEXAnalysisCodeFilter this[int index]
		{
			// Any element of another type would make this cast throw InvalidCastException.
			get { return (PersistentQUAVONEXAnalysisCodeFilter)base[index]; }
			set { base[index] = value; }
		}

		#endregion

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				// If the query has no owner yet, an empty filter object is assigned first, so
				// Owner never returns null.
				if (this.Query.Owner == null) { this.Query.Owner = new PersistentQUAVONEXAnalysisCodeFilter(); }
				return this.Query.Owner;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual PersistentQUAVONEXAnalysisCodeFilter First
		{
			get { return (PersistentQUAVONEXAnalysisCodeFilter)base.First; }
		}
	}
}
