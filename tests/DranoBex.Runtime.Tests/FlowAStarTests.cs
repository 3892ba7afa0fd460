/*
 * Checks the A* search over nodes that expose neighbours, prices and a distance type through
 * IAstartNavNeighborNode. Grid turns rows of characters into linked FlowCell nodes. Walk drains
 * the step-by-step enumerator of AStart2 into a list, and the tests read the search order, the
 * parent chain and the G score from it. Further tests work out each distance type by hand for
 * AStartNode2 and AStartNode3. The last test maps each orientation value to its unit vector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.Nav;
using DranoBex.Runtime.Nav.Interface;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// A search node whose prices and distance type can be set per cell; GetDistance forwards
    /// straight to the Custom delegate, which stays null unless a test sets it.
    /// </summary>
    public class FlowCell : IAstartNavNeighborNode
    {
        public Vector3 At;
        public List<FlowCell> Neighbors = new List<FlowCell>();
        public AStartDistanceType DistanceType { get; set; } = AStartDistanceType.Manhattan;
        public float Price { get; set; } = 1;
        public float Price2 { get; set; } = 1.414213f;
        public float Price3 { get; set; } = 1.732051f;
        public Func<IAstartNavNeighborNode, float> Custom;
        /// <summary>
        /// The 2D position drops z, so 2D distances ignore depth.
        /// </summary>
        public Vector2 AstartNavNodePosition2 => new Vector2(At.x, At.y);
        public Vector3 AstartNavNodePosition3 => At;
        public int GetAstartNavNeighborCount() => Neighbors.Count;
        public IAstartNavNeighborNode GetAstartNavNeighbor(int index) => Neighbors[index];
        public float GetDistance(IAstartNavNeighborNode other) => Custom(other);
    }

    public class FlowAStarTests
    {
        // Rows from the top down to y = 0; '#' is a wall, '6' a cell that costs 6 to enter;
        // neighbours are the four open sides.
        static FlowCell[,] Grid(params string[] rows)
        {
            // cells is indexed [x, y] with y = 0 at the bottom, which is why row h - 1 - y of the
            // text supplies row y.
            int h = rows.Length, w = rows[0].Length;
            var cells = new FlowCell[w, h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (rows[h - 1 - y][x] != '#') cells[x, y] = new FlowCell { At = new Vector3(x, y, 0), Price = rows[h - 1 - y][x] == '6' ? 6 : 1 };
            // Links are made only after every cell exists, so each open neighbour can be found;
            // walls stay null and are never linked.
            foreach (var c in cells)
            {
                if (c == null) continue;
                foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                {
                    int x = (int)c.At.x + dx, y = (int)c.At.y + dy;
                    if (x >= 0 && y >= 0 && x < w && y < h && cells[x, y] != null) c.Neighbors.Add(cells[x, y]);
                }
            }
            return cells;
        }

        static List<AStartNode2> Walk(FlowCell start, FlowCell end)
        {
            var steps = new List<AStartNode2>();
            // The enumerator yields each node as it is searched and ends with a node for the goal,
            // whether or not the search reached it.
            var walk = new AStart2().GetAStartPathByStep(start, end);
            while (walk.MoveNext()) steps.Add(walk.Current);
            return steps;
        }

        [Fact]
        public void TheCheapestPathGoesRoundTheWallStepByStep()
        {
            // Through the dear cell: 6 + 1 + 1 = 8; round the top: 7 steps of 1.
            var g = Grid(
                "....",
                ".#.#",
                ".6..");
            // Start bottom left, end bottom right; the walls in the middle row leave only the dear
            // cell or the long way over the top.
            var steps = Walk(g[0, 0], g[3, 0]);

            Assert.Equal(new Vector2(0, 0), steps[0].Position);
            var end = steps.Last();
            Assert.Equal(new Vector2(3, 0), end.Position);
            // The goal comes once, after the cell that reached it.
            Assert.Equal(new Vector2(2, 0), ((AStartNode2)end.ParentNode).Position);
            Assert.Equal(new[] { (0, 0), (0, 1), (0, 2), (1, 2), (2, 2), (2, 1), (2, 0), (3, 0) },
                end.GetLinkNodes2().Select(p => ((int)p.x, (int)p.y)));
            // G is the cost of the chosen route, 7, which beats the 8 through the cell that costs
            // 6.
            Assert.Equal(7f, end.G);
        }

        [Fact]
        public void AWalledOffEndGivesNoPath()
        {
            var g = Grid(
                "...#.",
                "...#.",
                "...#.");
            // The end lies in the column past the wall, and no neighbour link crosses it.
            var steps = Walk(g[0, 0], g[4, 1]);

            var end = steps.Last();
            Assert.Equal(new Vector2(4, 1), end.Position);
            // No parent means the goal was never reached, yet it is still the last step returned.
            Assert.Null(end.ParentNode);
            // Every open cell on the start's side is searched once, none beyond the wall.
            var searched = steps.Take(steps.Count - 1).Select(s => ((int)s.Position.x, (int)s.Position.y)).OrderBy(p => p);
            Assert.Equal(from x in Enumerable.Range(0, 3) from y in Enumerable.Range(0, 3) select (x, y), searched);
        }

        [Fact]
        public void DistancesFollowTheNodesTypeAndTheOthersPrices()
        {
            // from scores any target at ten times its z through Custom; to carries the prices the
            // other distance types use.
            var from = new FlowCell { At = Vector3.zero, Custom = o => 10 * o.AstartNavNodePosition3.z };
            var to = new FlowCell { At = new Vector3(3, 1, 2), Price = 2, Price2 = 3, Price3 = 5 };
            var n2 = new AStartNode2(from);
            var n3 = new AStartNode3(from);

            float D2(AStartDistanceType t) { from.DistanceType = t; return n2.GetDistance(to); }
            float D3(AStartDistanceType t) { from.DistanceType = t; return n3.GetDistance(to); }

            // Manhattan in 2D is to's Price times |dx| + |dy|: 2 * (3 + 1) = 8.
            Assert.Equal(8f, D2(AStartDistanceType.Manhattan));
            // 2 * (3 + 1) + (3 - 2 * 2) * 1
            Assert.Equal(7f, D2(AStartDistanceType.OppositeAngle));
            // Euclidean is Price times the straight-line length in the plane, 2 * sqrt(9 + 1).
            Assert.Equal(2f * MathF.Sqrt(10), D2(AStartDistanceType.Euclidean), 4);
            // Custom hands the target to from's delegate: 10 * 2 = 20, in 2D and 3D alike.
            Assert.Equal(20f, D2(AStartDistanceType.Custom));

            // In 3D z counts as well: 2 * (3 + 1 + 2) = 12.
            Assert.Equal(12f, D3(AStartDistanceType.Manhattan));
            // 2 * (3 + 1 + 2) + (5 - 3 * 2) * 1
            Assert.Equal(11f, D3(AStartDistanceType.OppositeAngle));
            Assert.Equal(2f * MathF.Sqrt(14), D3(AStartDistanceType.Euclidean), 4);
            Assert.Equal(20f, D3(AStartDistanceType.Custom));

            // A node made from a position alone measures a straight line and is reached at price 1.
            var spot = new AStartNode3(new Vector3(3, 4, 2));
            // The straight line from (3, 4, 2) to (3, 1, 2) is 3, and to's Price of 2 makes it 6.
            Assert.Equal(6f, spot.GetDistance(to));
            from.DistanceType = AStartDistanceType.Manhattan;
            // With from back on Manhattan, scoring spot against n3 and against itself gives F = 9,
            // which is 3 + 4 + 2 at price 1.
            spot.SetScore(n3, spot);
            Assert.Equal(9f, spot.F);

            // An unknown distance type returns 0 in both dimensions and logs one error line for
            // each call.
            var log = TestLog.Capture(() =>
            {
                Assert.Equal(0f, D2((AStartDistanceType)99));
                Assert.Equal(0f, D3((AStartDistanceType)99));
            });
            Assert.Equal(2, log.Split('\n').Count(l => l.StartsWith("[Error] ")));
        }

        [Fact]
        public void EachOrientationGivesItsUnitVector()
        {
            // Each value maps to its axis; a value outside the enum gives the zero vector.
            Assert.Equal(new[] { new Vector3(0, 0, 1), new Vector3(0, 0, -1), new Vector3(0, 1, 0), new Vector3(0, -1, 0), new Vector3(-1, 0, 0), new Vector3(1, 0, 0), Vector3.zero },
                new[] { Vector3Orientation.Front, Vector3Orientation.Back, Vector3Orientation.Up, Vector3Orientation.Down, Vector3Orientation.Left, Vector3Orientation.Right, (Vector3Orientation)6 }.Select(o => o.GetVector()));
            Assert.Equal(new[] { new Vector2(0, 1), new Vector2(0, -1), new Vector2(-1, 0), new Vector2(1, 0), Vector2.zero },
                new[] { Vector2Orientation.UpFront, Vector2Orientation.DownBack, Vector2Orientation.Left, Vector2Orientation.Right, (Vector2Orientation)4 }.Select(o => o.GetVector()));
        }
    }
}
