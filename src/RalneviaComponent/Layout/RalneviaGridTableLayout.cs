/*
 * Lays out this object's child RectTransforms as grid cells by setting their anchors. When the
 * inspector validates the component, it bakes the horizontal and vertical proportion lists, then
 * walks every column and every row. Each cell gets anchor edges taken from the running sums of the
 * normalized proportions. Children are matched to cells in row-major order, and cells past the
 * child count or on children that are not RectTransforms are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.RalneviaComponent.Layout
{
    [Serializable]
    [Obsolete("未完成", false)]
    public partial class RalneviaGridTableLayout : MonoBehaviour
    {
        public MultipleProportion HorizontalLayout = new MultipleProportion();
        public MultipleProportion VerticalLayout = new MultipleProportion();

        /// <summary>
        /// Keeps only the children whose cast to RectTransform succeeds.
        /// </summary>
        public IEnumerable<RectTransform> ChildrenRectTransform => transform.GetChildren().Select(a => a as RectTransform).Where(a => a != null);

        private bool IamRectTransform => transform as RectTransform != null;

        /// <summary>
        /// Pairs the column's normalized width (x) with the row's normalized height (y).
        /// </summary>
        public static Vector2 CrossProportion(SigleProportion horizontal, SigleProportion vertical) => new Vector2(horizontal.NormalProportion, vertical.NormalProportion);

        /// <summary>
        /// Layout is applied only when this object itself is a RectTransform; the proportions are
        /// baked first.
        /// </summary>
        private void OnValidate()
        {
            if (!IamRectTransform) return;
            // Baking must come first because CelebrateTypography reads NormalProportion, which
            // only BakeData refreshes.
            HorizontalLayout.BakeData();
            VerticalLayout.BakeData();
            CelebrateTypography(transform);
        }

        public void CelebrateTypography(Transform transf)
        {
            var total_x = 0f;
            var offset_x = 0f;
            // total_x is the column's left anchor edge and offset_x its right edge, both in 0..1;
            // e.g. normalized widths 0.25 and 0.75 give columns [0, 0.25] and [0.25, 1].
            for (int nx = 0; nx < HorizontalLayout.Count; nx++)
            {
                var horizontal = HorizontalLayout[nx];
                offset_x += horizontal.NormalProportion;

                var total_y = 0f;
                var offset_y = 0f;
                for (int ny = 0; ny < VerticalLayout.Count; ny++)
                {
                    var vertical = VerticalLayout[ny];
                    offset_y += vertical.NormalProportion;
                    SetCellAnchors(nx, ny, total_x, offset_x, total_y, offset_y);
                    // The row's top edge becomes the next row's bottom edge, so rows tile without
                    // gaps or overlap.
                    total_y = offset_y;
                }
                total_x = offset_x;
            }


            void SetCellAnchors(int x, int y, float xmin, float xmax, float ymin, float ymax)
            {
                // Row-major index: with 3 columns, cell x=1, y=2 maps to child 3*2+1 = 7.
                var idx = HorizontalLayout.Count * y + x;
                if (idx >= transf.childCount) return;

                var cell = transf.GetChild(idx) as RectTransform;
                // A child that is not a RectTransform keeps its slot but gets no anchors, so the
                // following children are not shifted.
                if (cell == null) return;

                cell.anchorMin = new Vector2(xmin, ymin);
                cell.anchorMax = new Vector2(xmax, ymax);
            }
        }

        public virtual void OnTypography(Rect itemRect)
        {

        }
    }
}
