/*
 * A* search node for 3D positions that pairs a Vector3 with a Homologous target describing how
 * costs are measured. GetDistance picks the formula from this node's target DistanceType but takes
 * the per-step prices from the other node. So the same start point gives different costs toward
 * targets with different prices. Nodes built from a bare position get a PositionTarget, which
 * measures straight-line distance and has no neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.Nav.Interface;

namespace DranoBex.Runtime.Nav
{
    /// <summary>
    /// A*寻路的Vector3节点
    /// </summary>
    public class AStartNode3 : AStartNode
    {
        public UnityEngine.Vector3 Position;

        public AStartNode3(UnityEngine.Vector3 pos, AStartNode3 parent = null) : base(parent) { this.Position = pos; Homologous = new PositionTarget(pos); }
        /// <summary>
        /// Chains to the position constructor, which first installs a PositionTarget. The given
        /// target then replaces it, and IsHomoValid is set, which the position-only constructor
        /// does not do.
        /// </summary>
        public AStartNode3(IAstartNavNeighborNode target, AStartNode3 parent = null) : this(target.AstartNavNodePosition3, parent) { Homologous = target; IsHomoValid = true; }

        /// <summary>
        /// Target of a node made from a position alone: a straight-line cost at price 1 and no
        /// neighbours.
        /// </summary>
        class PositionTarget : IAstartNavNeighborNode
        {
            readonly UnityEngine.Vector3 position;
            public PositionTarget(UnityEngine.Vector3 position) { this.position = position; }
            public AStartDistanceType DistanceType => AStartDistanceType.Euclidean;
            public float Price => 1;
            public float Price2 => 1.414213f;
            public float Price3 => 1.732051f;
            public UnityEngine.Vector2 AstartNavNodePosition2 => position;
            public UnityEngine.Vector3 AstartNavNodePosition3 => position;
            public int GetAstartNavNeighborCount() => 0;
            /// <summary>
            /// No index is valid because the neighbour count is 0.
            /// </summary>
            public IAstartNavNeighborNode GetAstartNavNeighbor(int index) => throw new ArgumentOutOfRangeException(nameof(index));
            public float GetDistance(IAstartNavNeighborNode other) => UnityEngine.Vector3.Distance(position, other.AstartNavNodePosition3);
        }

        #region 距离算法

        /// <summary>
        /// For a delta of (3, 2, 1) at price 2, the cost is 2 × 6 = 12.
        /// </summary>
        public float ManhattanDistance(UnityEngine.Vector3 point, float price = 1)
        {
            float distX = System.Math.Abs(Position.x - point.x);
            float distY = System.Math.Abs(Position.y - point.y);
            float distZ = System.Math.Abs(Position.z - point.z);
            return price * (distX + distY + distZ);
        }

        /// <summary>
        /// Charges the smallest axis delta as moves across all three axes at price2 and the rest at
        /// price. For a delta of (3, 2, 1) with prices 1 and 1.732051, the cost is 6 + (1.732051 −
        /// 3) × 1 = 4.732051.
        /// </summary>
        public float OppositeAngleDistance(UnityEngine.Vector3 point, float price = 1, float price2 = 1.732051f)
        {
            float distX = System.Math.Abs(Position.x - point.x);
            float distY = System.Math.Abs(Position.y - point.y);
            float distZ = System.Math.Abs(Position.z - point.z);
            return price * (distX + distY + distZ) + (price2 - 3 * price) * System.Math.Min(System.Math.Min(distX, distY), distZ);
        }

        public float EuclideanDistance(UnityEngine.Vector3 point, float price = 1)
        {
            float distX = System.Math.Abs(Position.x - point.x);
            float distY = System.Math.Abs(Position.y - point.y);
            float distZ = System.Math.Abs(Position.z - point.z);
            return price * (float)System.Math.Sqrt(distX * distX + distY * distY + distZ * distZ);
        }
        #endregion

        public override bool Equals(object obj) => base.Equals(obj);
        public override int GetHashCode() => Position.GetHashCode();
        /// <summary>
        /// Compares positions only, so two separate nodes at the same point are equal under == and
        /// share a hash code.
        /// </summary>
        public static bool operator ==(AStartNode3 lhs, AStartNode3 rhs) => lhs.Position == rhs.Position;
        public static bool operator !=(AStartNode3 lhs, AStartNode3 rhs) => lhs.Position != rhs.Position;

        public static bool operator ==(AStartNode3 lhs, UnityEngine.Vector3 rhs) => lhs.Position == rhs;
        public static bool operator !=(AStartNode3 lhs, UnityEngine.Vector3 rhs) => lhs.Position != rhs;

        /// <summary>
        /// Each linked node is cast to AStartNode3 to read its position.
        /// </summary>
        public IEnumerable<UnityEngine.Vector3> GetReversalLinkNodes3() => GetReversalLinkNodes().Select(a => (a as AStartNode3).Position);
        public IEnumerable<UnityEngine.Vector3> GetLinkNodes3() => GetLinkNodes().Select(a => (a as AStartNode3).Position);

        public override float GetDistance(IAstartNavNeighborNode other)
        {
            switch (Homologous.DistanceType)
            {
                case AStartDistanceType.Custom: return Homologous.GetDistance(other);
                case AStartDistanceType.Manhattan: return ManhattanDistance(other.AstartNavNodePosition3, other.Price);
                case AStartDistanceType.OppositeAngle: return OppositeAngleDistance(other.AstartNavNodePosition3, other.Price, other.Price3);
                case AStartDistanceType.Euclidean: return EuclideanDistance(other.AstartNavNodePosition3, other.Price);
                // An unimplemented distance type logs an error and costs 0.
                default:
                    UnityEngine.Debug.LogError("在通过A*寻路获取代价时，指定的代价类型并未实现，默认为0，这可能导致意外的结果");
                    return 0;
            }
        }
    }
}
