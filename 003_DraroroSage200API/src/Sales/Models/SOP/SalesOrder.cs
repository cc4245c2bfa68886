/*
 * Sales order model that adds nothing to the mapped SalesOrderReturn base in Lists.
 */
namespace Draroro.Sage200.API.Models.SOP
{
    public class SalesOrder : Lists.SalesOrderReturn
    {
        public SalesOrder(Sage.Accounting.DataModel.SOPOrderReturn sOPOrderReturn)
            : base(sOPOrderReturn)
        {
        }
    }
}
