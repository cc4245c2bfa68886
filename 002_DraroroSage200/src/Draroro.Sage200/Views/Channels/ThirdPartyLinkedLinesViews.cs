namespace Draroro.Sage200.Views.Channels;

/// <summary>
/// A collection of ThirdPartyLinkedLinesView objects.
/// 
/// Version: 1.0
/// </summary>
public class ThirdPartyLinkedLinesViews : Sage.Common.DataAccess.ViewCollection
{
	#region Constructors
	
	/// <summary>
	/// Constructor
	/// </summary>
	public ThirdPartyLinkedLinesViews()
	{
	}
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Returns the ThirdPartyLinkedLinesView at the specified index.
	/// </summary>
	public virtual ThirdPartyLinkedLinesView this[int index]
	{
		get
		{
			// Throws InvalidCastException if the stored item is not a ThirdPartyLinkedLinesView.
			return (ThirdPartyLinkedLinesView) base[index];
		}
	}
	
	/// <summary>
	/// Returns the first ThirdPartyLinkedLinesView in the collection.
	/// </summary>
	public virtual ThirdPartyLinkedLinesView First
	{
		get
		{
			return (ThirdPartyLinkedLinesView) base.First;
		}
	}
	
	/// <summary>
	/// Template owner object
	/// </summary>
	public override Sage.ObjectStore.PersistentObject Owner
	{
		get
		{
			// The template owner is created lazily on first read and then reused through the
			// query.
			if (this.Query.Owner == null)
			{
				this.Query.Owner = new ThirdPartyLinkedLinesView();
			}
			return this.Query.Owner;
		}
	}
	
	/// <summary>
	/// Guards the join list, which would otherwise gain a duplicate set of joins on every read of
	/// Joins.
	/// </summary>
	bool __joinsInitialised;
	public override Sage.ObjectStore.Joins Joins
	{
		get
		{
			if (!__joinsInitialised)
			{
				// The chain runs SOPOrderReturnLine → SOPOrderReturn → CHZOrder → CHZOrder3PL →
				// CHZOrderLine3PL, so each join relies on the table added before it.
				base.Joins.Add(new Sage.ObjectStore.Join("SOPOrderReturnLine", "SOPOrderReturn", "SOPOrderReturnID", "SOPOrderReturnID"));
				base.Joins.Add(new Sage.ObjectStore.Join("SOPOrderReturn", "CHZOrder", "SOPOrderReturnID", "SOPOrderReturnID"));
				base.Joins.Add(new Sage.ObjectStore.Join("CHZOrder", "CHZOrder3PL", "CHZOrderID", "CHZOrderID"));
				base.Joins.Add(new Sage.ObjectStore.Join("CHZOrder3PL", "CHZOrderLine3PL", "CHZOrderID", "CHZOrderID"));
				__joinsInitialised = true;
			}
			return base.Joins;
		}
	}
	#endregion
}
