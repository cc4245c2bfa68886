namespace Draroro.Sage200.Views;

/// <summary>
/// A collection of StockItemView objects.
/// 
/// Version: 1.0
/// </summary>
public class StockItemViews : Sage.Common.DataAccess.ViewCollection
{
	#region Constructors
	
	/// <summary>
	/// Constructor
	/// </summary>
	public StockItemViews()
	{
	}
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Returns the StockItemView at the specified index.
	/// </summary>
	public virtual StockItemView this[int index]
	{
		get
		{
			return (StockItemView) base[index];
		}
	}
	
	/// <summary>
	/// Returns the first StockItemView in the collection.
	/// </summary>
	public virtual StockItemView First
	{
		get
		{
			return (StockItemView) base.First;
		}
	}
	
	/// <summary>
	/// Template owner object
	/// </summary>
	public override Sage.ObjectStore.PersistentObject Owner
	{
		get
		{
			if (this.Query.Owner == null)
			{
				this.Query.Owner = new StockItemView();
			}
			return this.Query.Owner;
		}
	}
	#endregion
}
