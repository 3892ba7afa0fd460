/*
 * Gets the value as either NeighborGrid<T> index type; each method reports success as a bool.
 */
namespace DranoBex.Runtime.MacroLibrary
{
    public interface INeighborGridIndex<T>
    {
        bool GetAsMappingIndex(out NeighborGrid<T>.NeighborConcentratorMappingGridIndex index);
        bool GetAsIndex(out NeighborGrid<T>.NeighborGridIndex index);
    }
}
