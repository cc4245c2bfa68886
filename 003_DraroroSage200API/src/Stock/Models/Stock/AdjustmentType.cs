/*
 * Names the three kinds of stock adjustment: goods in, write-off and transfer.
 */
namespace Draroro.Sage200.API.Models.Stock
{
    public enum AdjustmentType
    {
        GoodsIn,
        WriteOff,
        Transfer
    }
}
