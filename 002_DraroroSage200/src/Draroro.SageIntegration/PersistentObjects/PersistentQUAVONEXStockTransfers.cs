using System.ComponentModel;
using System.Linq;
using Sage.ObjectStore;
using Sage.Accounting.PersistentObjects;
using Sage.Accounting.SalesAndPurchases;
using Sage.Accounting.ProjectCosting;
using System.Runtime.Serialization;

namespace Draroro.Sage200
{
	/// <summary>
	/// Represents a collection of <see cref="Draroro.Sage200.PersistentQUAVONEXStockTransfer"/> objects.
	/// </summary>
	[DataContract(IsReference = true, Namespace = "http://schemas.sage.com/sage200/2011/")]
	public class PersistentQUAVONEXStockTransfers : PersistentObjectCollection
	{
		/// <summary>
		/// Overloaded.  Provides a typed indexed getter/setter to <see cref="Draroro.Sage200.PersistentQUAVONEXStockTransfer"/> items in a collection.
		/// Inherits documentation from base.
		/// </summary>
		/// <seealso cref="Sage.ObjectStore.PersistentObjectCollection.this[int index]"/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		virtual public new PersistentQUAVONEXStockTransfer this[int index]
		{
			get { return (PersistentQUAVONEXStockTransfer)base[index]; }
			set { base[index] = value; }
		}
		
		/// <summary>
		/// Overridden.  Ensures that a valid <see cref="PersistentObject"/> is created for this collection.
		/// Inherits documentation from base.
		/// </summary>
		/// <seealso cref="Sage.ObjectStore.PersistentObjectCollection.Owner"/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override PersistentObject Owner
		{
			get
			{
				if (Query.Owner == null) Query.Owner = new PersistentQUAVONEXStockTransfer();
				return Query.Owner;
			}
		}
		
		/// <summary>
		/// Returns the first <see cref="Draroro.Sage200.PersistentQUAVONEXStockTransfer"/> item in the collection.
		/// </summary>
		/// <seealso cref="Sage.ObjectStore.PersistentObjectCollection.First"/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		new virtual public PersistentQUAVONEXStockTransfer First { get { return (PersistentQUAVONEXStockTransfer)base.First; } }
	}
}
