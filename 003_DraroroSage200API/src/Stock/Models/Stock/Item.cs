/*
 * Builds a minimal stock item view of ID, code and name by copying same-named properties from a
 * Sage stock item.
 */
using Nelibur.ObjectMapper;

using Sage.Accounting.DataModel;

namespace Draroro.Sage200.API.Models.Stock.Lists
{
    public class Item
    {
        #region AutoMapper Properties
        public long? ItemID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        #endregion

        public Item(Sage.Accounting.DataModel.StockItem StockItem)
        {
            // The mapping is bound again each time, before Map fills this instance.
            TinyMapper.Bind<Sage.Accounting.DataModel.StockItem, Item>();
            TinyMapper.Map<Sage.Accounting.DataModel.StockItem, Item>(StockItem, this);
        }
        public Item()
        {
        }
    }
}
