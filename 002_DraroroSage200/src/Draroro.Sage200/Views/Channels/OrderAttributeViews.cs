namespace Draroro.Sage200.Views.Channels;

/// <summary>
/// A collection of OrderAttributeView objects.
/// 
/// Version: 1.0
/// </summary>
public class OrderAttributeViews : Sage.Common.DataAccess.ViewCollection
{
	#region Record Retrievers

	/// <summary>
	/// Fetch Duties, filter by Sales Order
	/// </summary>
	/// <param name="OrderDbKey">Sales Order DbKey</param>
	/// <returns>OrderAttributeViews</returns>
	public static OrderAttributeViews FetchDuties(Sage.Common.Data.DbKey OrderDbKey)
	{
		return FetchAttributes(OrderDbKey, "DUTY");
	}

	/// <summary>
	/// Fetch Gift Messages, filter by Sales Order
	/// </summary>
	/// <param name="OrderDbKey">Sales Order DbKey</param>
	/// <returns>OrderAttributeViews</returns>
	public static OrderAttributeViews FetchGiftMessages(Sage.Common.Data.DbKey OrderDbKey)
	{
		return FetchAttributes(OrderDbKey, "GIFT");
	}


	/// <summary>
	/// Fetch Order Attributes, filter by Sales Order and Attribute Type
	/// </summary>
	/// <param name="OrderDbKey">Sales Order DbKey</param>
	/// <param name="Type">Attribute Type</param>
	/// <returns>OrderAttributeViews</returns>
	static OrderAttributeViews FetchAttributes(Sage.Common.Data.DbKey OrderDbKey, string Type)
	{
		OrderAttributeViews retVal = new OrderAttributeViews();

		// All three filters apply together: rows of the given order, record type "O", and the
		// requested attribute type.
		retVal.Query.Filters.Add(new Sage.ObjectStore.Filter("CHZOrderID.SOPOrderReturnID", OrderDbKey));
		retVal.Query.Filters.Add(new Sage.ObjectStore.Filter("SOPOrderReturnRecordType", "O"));
		retVal.Query.Filters.Add(new Sage.ObjectStore.Filter("OrderReturnType.Type", Type));

		// Find runs the query before returning, so callers get a filled collection, which is empty
		// when nothing matches.
		retVal.Find();
		return retVal;
	}


	#endregion
	
	#region Constructors
	
	/// <summary>
	/// Constructor
	/// </summary>
	public OrderAttributeViews()
	{
	}
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Returns the OrderAttributeView at the specified index.
	/// </summary>
	public virtual OrderAttributeView this[int index]
	{
		get
		{
			return (OrderAttributeView) base[index];
		}
	}
	
	/// <summary>
	/// Returns the first OrderAttributeView in the collection.
	/// </summary>
	public virtual OrderAttributeView First
	{
		get
		{
			return (OrderAttributeView) base.First;
		}
	}
	
	/// <summary>
	/// Template owner object
	/// </summary>
	public override Sage.ObjectStore.PersistentObject Owner
	{
		get
		{
			// Sets an OrderAttributeView as the query's template owner only when none is set yet.
			if (this.Query.Owner == null)
			{
				this.Query.Owner = new OrderAttributeView();
			}
			return this.Query.Owner;
		}
	}
	
	bool __joinsInitialised;
	public override Sage.ObjectStore.Joins Joins
	{
		get
		{
			// The flag makes the join be added once per instance; without it each read would add
			// another copy to base.Joins.
			if (!__joinsInitialised)
			{
				// Links each attribute row to its CHZOrder row on CHZOrderID.
				base.Joins.Add(new Sage.ObjectStore.Join("CHZOrderAttribute", "CHZOrder", "CHZOrderID", "CHZOrderID"));
				__joinsInitialised = true;
			}
			return base.Joins;
		}
	}
	#endregion
}
