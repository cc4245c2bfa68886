// The namespace CreateWarehouseItemsCoordinator imports; nothing of it is left in the source.
namespace Draroro.Sage200.Misc
{
    internal static class NamespaceMarker { }
}
