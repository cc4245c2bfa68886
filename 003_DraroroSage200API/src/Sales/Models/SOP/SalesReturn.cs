/*
 * Sales return model that adds nothing to the mapped SalesOrderReturn base in Lists.
 */
namespace Draroro.Sage200.API.Models.SOP
{
    public class SalesReturn : Lists.SalesOrderReturn
    {
        public SalesReturn(Sage.Accounting.DataModel.SOPOrderReturn sOPOrderReturn) : base (sOPOrderReturn)
        {
        }
    }
}
