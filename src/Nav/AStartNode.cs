/*
 * Holds the per-node state of an A* search: G, H and F scores, a link to the node it was reached
 * from, and the graph node it wraps. The SetScore overloads set G to the parent's G plus the
 * parent-to-this distance. H is either passed in or measured to the end node. The path is read by
 * following the parent links back from a node. AStartNode2 adds a 2D position, three distance
 * formulas chosen by the wrapped node's DistanceType, and comparison by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using DranoBex.Runtime.Nav.Interface;

namespace DranoBex.Runtime.Nav
{
    public abstract class AStartNode
    {
        /// <summary>
        /// A*算法中。指包含了Cost Node的玩家点
        /// F=G+H 
        /// </summary>
        protected internal float FScore;

        /// <summary>
        /// 迄今为止路线消耗
        /// 途中消耗
        /// G cost move from 
        /// </summary>
        protected internal float GScore;

        /// <summary>
        /// 从端点开始，移动的启发式值
        /// 启发式代价，H(x).
        /// </summary>
        protected internal float HScore;

        /// <summary>
        /// F=G+H
        /// </summary>
        public float F => FScore;

        /// <summary>
        /// 迄今为止路线消耗
        /// </summary>
        public float G => GScore;

        /// <summary>
        /// 从端点开始，移动的启发式值
        /// 启发式代价，H(x).
        /// </summary>
        public float H => HScore;


        protected internal bool IsCameNodeValid;
        protected internal AStartNode CameNode;
        public AStartNode ParentNode => CameNode;

        /// <summary>
        /// Set by the subclass constructor, not the base one; the SetScore overloads and
        /// GetDistance read it.
        /// </summary>
        protected internal IAstartNavNeighborNode Homologous;
        protected internal bool IsHomoValid;


        /// <summary>
        /// parent is null for a start node, and the parent-link walks stop there.
        /// </summary>
        public AStartNode(AStartNode parent)
        {
            HScore = 0;
            GScore = 0;
            FScore = 0;
            IsCameNodeValid = false;
            CameNode = parent;
        }

        public void SetScore(float g, float h)
        {
            GScore = g;
            HScore = h;
            FScore = GScore + HScore;
        }

        public void SetScore(AStartNode comeform, float h)
        {
            // The distance is measured by the parent, using its own distance type; for example,
            // parent G 3 and distance 1 give G 4, and H 5 then gives F 9.
            GScore = comeform.GScore + comeform.GetDistance(Homologous);
            HScore = h;

            FScore = GScore + HScore;
        }

        public void SetScore(AStartNode comeform, AStartNode endNode)
        {
            GScore = comeform.GScore + comeform.GetDistance(Homologous);
            // H is this node's distance to the end node's wrapped point, so the end node must have
            // its graph node set.
            HScore = GetDistance(endNode.Homologous);

            FScore = GScore + HScore;
        }

        /// <summary>
        /// Yields this node first, then each parent in turn, ending with the node whose parent is
        /// null.
        /// </summary>
        public IEnumerable<AStartNode> GetReversalLinkNodes()
        {
            AStartNode node = this;
            //先返回自身
            do
            {
                yield return node;
                node = node.CameNode;
            }
            while (node != null);
        }

        /// <summary>
        /// Reverse buffers the whole chain, so the start node comes first and this node last.
        /// </summary>
        public IEnumerable<AStartNode> GetLinkNodes() => GetReversalLinkNodes().Reverse();

        public abstract float GetDistance(IAstartNavNeighborNode other);
    }
    public class AStartNode2 : AStartNode
    {
        public Vector2 Position;

        public AStartNode2(IAstartNavNeighborNode target, AStartNode2 parent = null) : base(parent)
        {
            // The base constructor has already run when this check happens; a null target throws,
            // so a constructed node always wraps a graph node.
            IsHomoValid = target != null;
            if (!IsHomoValid) throw new ArgumentNullException("A*节点在初始化时指定的代理目标为空");

            Homologous = target;
            Position = target.AstartNavNodePosition2;
        }


        /// <summary>
        /// For example, from (0,0) to (3,1) at price 1 the result is 3 + 1 = 4.
        /// </summary>
        public float ManhattanDistance(Vector2 point, float price = 1)
        {
            float x = Math.Abs(Position.x - point.x);
            float y = Math.Abs(Position.y - point.y);
            return price * (x + y);
        }

        /// <summary>
        /// Each diagonal step stands in for two straight steps; from (0,0) to (3,1) at prices 1 and
        /// 1.414213 the result is 4 + (1.414213 - 2) × 1 ≈ 3.414.
        /// </summary>
        public float OppositeAngleDistance(Vector2 point, float price = 1, float price2 = 1.414213f)
        {
            float x = Math.Abs(Position.x - point.x);
            float y = Math.Abs(Position.y - point.y);
            return price * (x + y) + (price2 - 2 * price) * Math.Min(x, y);
        }

        /// <summary>
        /// For example, from (0,0) to (3,4) at price 1 the result is 5.
        /// </summary>
        public float EuclideanDistance(Vector2 point, float price = 1)
        {
            float x = Math.Abs(Position.x - point.x);
            float y = Math.Abs(Position.y - point.y);
            return price * (float)Math.Sqrt(x * x + y * y);
        }

        /// <summary>
        /// Equals keeps the base behaviour, while == and != below compare positions and the hash
        /// comes from Position.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Position.GetHashCode();
        }

        public static bool operator ==(AStartNode2 lhs, AStartNode2 rhs) => lhs.Position == rhs.Position;
        public static bool operator !=(AStartNode2 lhs, AStartNode2 rhs) => lhs.Position != rhs.Position;

        /// <summary>
        /// Lets a node be compared straight to a position, as the closed-list search in AStart2
        /// does.
        /// </summary>
        public static bool operator ==(AStartNode2 lhs, Vector2 rhs) => lhs.Position == rhs;
        public static bool operator !=(AStartNode2 lhs, Vector2 rhs) => lhs.Position != rhs;

        /// <summary>
        /// Casts every node in the chain to AStartNode2; chains built through this constructor
        /// always hold AStartNode2 parents.
        /// </summary>
        public IEnumerable<Vector2> GetReversalLinkNodes2() => GetReversalLinkNodes().Select(a => ((AStartNode2)a).Position);
        public IEnumerable<Vector2> GetLinkNodes2() => GetLinkNodes().Select(a => ((AStartNode2)a).Position);


        /// <summary>
        /// 获取自身到一个节点的启发式距离
        /// </summary>
        public override float GetDistance(IAstartNavNeighborNode other)
        {
            // The formula is chosen by this node's wrapped graph node, while the prices come from
            // the other node.
            switch (Homologous.DistanceType)
            {
                case AStartDistanceType.Custom: return Homologous.GetDistance(other);
                case AStartDistanceType.Manhattan: return ManhattanDistance(other.AstartNavNodePosition2, other.Price);
                case AStartDistanceType.OppositeAngle: return OppositeAngleDistance(other.AstartNavNodePosition2, other.Price,other.Price2);
                case AStartDistanceType.Euclidean: return EuclideanDistance(other.AstartNavNodePosition2, other.Price);
                // An unhandled distance type logs an error and counts as zero cost.
                default: Debug.LogError("在通过A*寻路获取代价时，指定的代价类型并未实现，默认为0，这可能导致意外的结果"); return 0;
            }
        }
    }
}
