using Sage.Common.Data;

namespace Draroro.Sage200.Models
{
    /// <summary>
    /// the quantity of an item stored in a specific bin (warehouse bin)
    /// </summary>
    public class BinQuantity
    {
        /// <summary>
        /// the dbkey of the bin item (that identifies the item in a specific bin, in a specific warehouse too)
        /// </summary>
        public DbKey BinItemDbKey
        {
            get;
            private set;
        }
        /// <summary>
        /// the quantity of the stock item that sits in the bin
        /// </summary>
        public decimal Quantity
        {
            get;
            private set;
        }
        /// <summary>
        /// Creates a new instance of the BinQuantity class
        /// </summary>
        /// <param name="BinItemDbKey">the dbkey of the BinItem, this must be
        /// bin item that is for both the same warehouse and item code</param>
        /// <param name="Quantity">the quantity to assign to the bin</param>
        public BinQuantity(DbKey BinItemDbKey, decimal Quantity)
        {
            this.BinItemDbKey = BinItemDbKey;
            this.Quantity = Quantity;
        }
    }
}
