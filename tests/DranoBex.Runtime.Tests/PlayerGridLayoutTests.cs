/*
 * Drives the grid layout component through its editor validation hook. Each test builds a grid
 * from column and row weights, parents cells under it, calls the private OnValidate by reflection
 * and reads back the cell anchors. The grid GameObject is made with or without a RectTransform, so
 * both the laid-out case and the ignored case can be checked.
 */
using System.Reflection;
using DranoBex.Runtime.RalneviaComponent.Layout;
using UnityEngine;
using Xunit;
using Grid = DranoBex.Runtime.RalneviaComponent.Layout.RalneviaGridTableLayout;

namespace DranoBex.Runtime.Tests
{
    public class PlayerGridLayoutTests : PlayerScene
    {
        // The weight as the inspector stores it (its setter is internal).
        static Grid.SigleProportion Weight(float w)
        {
            var p = new Grid.SigleProportion();
            typeof(Grid.SigleProportion).GetProperty("Proportion").SetValue(p, w);
            return p;
        }

        static Grid Layout(bool rect, float[] columns, float[] rows)
        {
            // The rect flag decides whether the grid itself carries a RectTransform; a grid
            // without one leaves its children alone.
            var grid = rect ? new GameObject("Grid", typeof(RectTransform)).AddComponent<Grid>() : new GameObject("Grid").AddComponent<Grid>();
            foreach (var w in columns) grid.HorizontalLayout.Add(Weight(w));
            foreach (var w in rows) grid.VerticalLayout.Add(Weight(w));
            return grid;
        }

        static Transform Child(Grid grid, bool rect)
        {
            var t = (rect ? new GameObject("Cell", typeof(RectTransform)) : new GameObject("Cell")).transform;
            // Passing false keeps the cell's local values instead of holding its world position
            // under the new parent.
            t.SetParent(grid.transform, false);
            return t;
        }

        // What the editor does after an inspector edit.
        static void Validate(Grid grid) => typeof(Grid).GetMethod("OnValidate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, null);

        [Fact]
        public void AnchorsChildrenByTheBakedColumnAndRowShares()
        {
            // Columns weighted 1 and 3 give shares of 1/4 and 3/4; rows of 2 and 2 give halves.
            var grid = Layout(true, new[] { 1f, 3f }, new[] { 2f, 2f });
            var cells = new RectTransform[4];
            for (int i = 0; i < 4; i++) cells[i] = (RectTransform)Child(grid, true);

            Validate(grid);

            // Row by row from the bottom: columns 0..0.25 and 0.25..1, rows 0..0.5 and 0.5..1.
            Assert.Equal((new Vector2(0, 0), new Vector2(0.25f, 0.5f)), (cells[0].anchorMin, cells[0].anchorMax));
            Assert.Equal((new Vector2(0.25f, 0), new Vector2(1, 0.5f)), (cells[1].anchorMin, cells[1].anchorMax));
            Assert.Equal((new Vector2(0, 0.5f), new Vector2(0.25f, 1)), (cells[2].anchorMin, cells[2].anchorMax));
            Assert.Equal((new Vector2(0.25f, 0.5f), new Vector2(1, 1)), (cells[3].anchorMin, cells[3].anchorMax));
            // The column total, 1 + 3, is what validation baked.
            Assert.Equal(4f, grid.HorizontalLayout.TotalProportion);
        }

        [Fact]
        public void SkipsCellsWithoutARectTransformAndGridsThatAreNotOne()
        {
            var grid = Layout(true, new[] { 1f, 1f }, new[] { 1f });
            var first = (RectTransform)Child(grid, true);
            // This plain child gets no anchors. The child after it is the third child of a
            // two-cell grid, so it keeps the default centre anchors (0.5, 0.5).
            Child(grid, false);
            var extra = (RectTransform)Child(grid, true);
            Validate(grid);
            Assert.Equal((new Vector2(0, 0), new Vector2(0.5f, 1)), (first.anchorMin, first.anchorMax));
            Assert.Equal((new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f)), (extra.anchorMin, extra.anchorMax));

            var plain = Layout(false, new[] { 1f }, new[] { 1f });
            var untouched = (RectTransform)Child(plain, true);
            Validate(plain);
            Assert.Equal((new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f)), (untouched.anchorMin, untouched.anchorMax));
            // A total of zero shows that the plain grid's weights were never totalled.
            Assert.Equal(0f, plain.HorizontalLayout.TotalProportion);
        }
    }
}
