/*
 * Two sales line sources with explicit values: ManualEntry 0, Import 1.
 */
namespace Draroro.Sage200.Models.MessageTypes
{
    public enum SalesLineRestrictionSource
    {
        ManualEntry = 0,
        Import = 1
    }
}
