/*
 * Navigation node contract: 2D and 3D positions, three price values, a distance type, indexed
 * neighbours, and the distance to another node.
 */
using UnityEngine;

namespace DranoBex.Runtime.Nav.Interface
{
    public interface IAstartNavNeighborNode
    {
        AStartDistanceType DistanceType { get; }
        float Price { get; }
        float Price2 { get; }
        float Price3 { get; }
        Vector2 AstartNavNodePosition2 { get; }
        Vector3 AstartNavNodePosition3 { get; }
        int GetAstartNavNeighborCount();
        IAstartNavNeighborNode GetAstartNavNeighbor(int index);
        float GetDistance(IAstartNavNeighborNode other);
    }
}
