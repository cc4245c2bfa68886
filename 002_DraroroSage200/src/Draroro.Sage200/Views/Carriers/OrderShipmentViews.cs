namespace Draroro.Sage200.Views.Carriers;

/// <summary>
/// A collection of OrderShipmentView objects.
/// 
/// Version: 1.0
/// </summary>
public class OrderShipmentViews : Sage.Common.DataAccess.ViewCollection
{
	#region Constructors
	
	/// <summary>
	/// Constructor
	/// </summary>
	public OrderShipmentViews()
	{
	}
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Returns the OrderShipmentView at the specified index.
	/// </summary>
	public virtual OrderShipmentView this[int index]
	{
		get
		{
			return (OrderShipmentView) base[index];
		}
	}
	
	/// <summary>
	/// Returns the first OrderShipmentView in the collection.
	/// </summary>
	public virtual OrderShipmentView First
	{
		get
		{
			return (OrderShipmentView) base.First;
		}
	}
	
	/// <summary>
	/// Template owner object
	/// </summary>
	public override Sage.ObjectStore.PersistentObject Owner
	{
		get
		{
			// The template owner is created only when the query has none, and is stored there so
			// later reads return the same instance.
			if (this.Query.Owner == null)
			{
				this.Query.Owner = new OrderShipmentView();
			}
			return this.Query.Owner;
		}
	}

	bool __joinsInitialised;
	public override Sage.ObjectStore.Joins Joins
	{
		get
		{
			// base.Joins keeps what was added, so the flag stops every read from adding these
			// joins again.
			if (!__joinsInitialised)
			{
				// Chain: despatch to carton, carton to contents on track ID, contents to stock
				// item on item ID.
				base.Joins.Add(new Sage.ObjectStore.Join("CARSOPDespatch", "CARSOPDespatchCarton", "CARSOPDespatchID", "CARSOPDespatchID"));
				base.Joins.Add(new Sage.ObjectStore.Join("CARSOPDespatchCarton", "CARSOPDespatchCartonContent", "CARSOPDespatchTrackID", "CARSOPDespatchTrackID"));
				base.Joins.Add(new Sage.ObjectStore.Join("CARSOPDespatchCartonContent", "StockItem", "ItemID", "ItemID"));
				__joinsInitialised = true;
			}
			return base.Joins;
		}
	}
	#endregion
}
