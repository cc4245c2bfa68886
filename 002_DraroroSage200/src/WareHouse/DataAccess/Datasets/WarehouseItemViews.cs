using System.Linq;
using Sage.Common.Data;
using Sage.Common.DataAccess;
using Sage.ObjectStore;
using Sage.ObjectStore.Builder;
using Sage.Reporting.Engine.Integration.Chart;
using Sage.Reporting.Engine.Integration.PersistentObjects;

namespace Draroro.Sage200.Views
{
	/// <summary>
	/// A strongly typed collection of WarehouseItemViews.
	/// </summary>
	public class WarehouseItemViews : Sage.Common.DataAccess.ViewCollection
	{
	
		/// <summary>
		/// Initializes a new instance of the WarehouseItemViews class.
		/// </summary>
		public WarehouseItemViews() 
		{			
			base.Joins.Add(new Sage.ObjectStore.Join("StockAddress", "BinItem", "AddressID", "AddressID"));
			base.Joins.Add(new Sage.ObjectStore.Join("BinItem", "StockItem", "BinItemID", "BinItemID"));
		}

		/// <summary>
		/// Gets the WarehouseItemView at the specified index.
		/// </summary>
		public virtual WarehouseItemView this[int index]
		{
			get { return (WarehouseItemView)this.InnerList[index]; }
		}

		/// <summary>
		/// Return the first WarehouseItemView in the list or null.
		/// </summary>
		public virtual WarehouseItemView First
		{
			get { return (WarehouseItemView)base.First; }
		}

		/// <summary>
		/// Gets the table owner.
		/// </summary>
		public override Sage.ObjectStore.PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null) 
				{
					Query.Owner = new global::Draroro.Sage200.Views.WarehouseItemView();
				}

				return Query.Owner;
			}
		}

		public override Sage.ObjectStore.Joins Joins
		{
			get { return base.Joins; }
			set { base.Joins = value; }
		}
	}
}
