/*
 * Keeps the column or row weights for a grid layout. MultipleProportion wraps a list of
 * SigleProportion entries behind the IList interface, and BakeData turns each raw Proportion into
 * a NormalProportion, which is that entry's share of the list total. SigleProportion serializes
 * its name and raw weight, while its normalized weight and unit list live only in memory. EachUnit
 * groups a Rect with a column header, a row header and a target Transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.RalneviaComponent.Layout
{
    public partial class RalneviaGridTableLayout:MonoBehaviour
    {
        /// <summary>
        /// 每列物体允许的比重
        /// </summary>
        [Serializable]
        public class MultipleProportion : IList<SigleProportion>
        {
            /// <summary>
            /// 每列的比重总和
            /// </summary>
            public float TotalProportion;
            /// <summary>
            /// Backing list that every IList member delegates to, so Count, the indexer and
            /// enumeration all follow its order, and that order is the column or row order the
            /// layout walks.
            /// </summary>
            public List<SigleProportion> Header = new List<SigleProportion>();
            public int Count => Header.Count;
            public bool IsReadOnly => false;
            public SigleProportion this[int index] { get => Header[index]; set => Header[index] = value; }

            /// <summary>
            /// Two passes are needed because every entry must be summed before any can be divided;
            /// e.g. proportions 1, 1, 2 give a total of 4 and normal values 0.25, 0.25, 0.5.
            /// </summary>
            public void BakeData()
            {
                // Reset first so repeated bakes start from zero instead of adding to the previous
                // total.
                TotalProportion = 0;
                foreach (var item in Header)
                {
                    TotalProportion += item.Proportion;
                }
                foreach (var item in Header)
                {
                    // NormalProportion values of one list add up to 1, which lets the layout use
                    // their running sums directly as anchor edges.
                    item.NormalProportion = item.Proportion / TotalProportion;
                }
            }

            public void Add(SigleProportion item) => Header.Add(item);

            public void Clear() => Header.Clear();

            public bool Contains(SigleProportion item) => Header.Contains(item);

            public void CopyTo(SigleProportion[] array, int arrayIndex) => Header.CopyTo(array, arrayIndex); 

            public IEnumerator<SigleProportion> GetEnumerator() => Header.GetEnumerator();

            public int IndexOf(SigleProportion item) => Header.IndexOf(item);

            public void Insert(int index, SigleProportion item) => Header.Insert(index, item);

            public bool Remove(SigleProportion item) => Header.Remove(item);

            public void RemoveAt(int index) => Header.RemoveAt(index);

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }

        [Serializable]
        public class SigleProportion
        {
            [SerializeField] private string _headerName;
            [SerializeField] private float _proportion;
            /// <summary>
            /// Private and without SerializeField, so Unity does not store it; it holds a value
            /// only after BakeData has run in the current session.
            /// </summary>
            private float _normalProportion = 0;
            internal List<EachUnit> _eachUnits = new List<EachUnit>();

            public string HeaderName
            {
                get => _headerName;
                set => _headerName = value;
            }
            public float Proportion
            {
                get => _proportion;
                internal set => _proportion = value;
            }

            public float NormalProportion
            {
                get => _normalProportion;
                internal set => _normalProportion = value;
            }
        }

        public class EachUnit
        {
            private Rect _rect;

            public Rect Rect { get => _rect; set => _rect = value; }
            /// <summary>
            /// Links the cell to the column entry and the row entry whose normalized weights set
            /// its width and height.
            /// </summary>
            public SigleProportion ColumnHeader;
            public SigleProportion RowHeader;
            public Transform Target;
        }
    }
}
