/*
 * Transfer states pinned to 0, 1 and 2, so reordering the members keeps each value.
 */
namespace Draroro.Sage200
{
    public enum StockTransferStatusEnum
    {
        Created = 0,

        Transit = 1,

        Complete = 2
    }
}
