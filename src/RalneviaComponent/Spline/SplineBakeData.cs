/*
 * Stores points sampled along a curve and the distances between them, then maps a normalized time
 * onto the point list by arc length. Points are appended with BakeAddPoint between
 * BeginSumDistance and EndSumDistance, which add up the open length, close the loop from the last
 * point back to the first, and compute the average gaps. CalculateData, or its coroutine, then
 * fills in each point's cumulative distance and its share of the length. RemappingTime
 * binary-searches those cumulative distances, so it needs them filled first. The baked values live
 * in serialized fields, and the public distance properties are kept out of JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DranoBex.Runtime.MacroLibrary;

namespace DranoBex.Runtime.RalneviaComponent.Spline
{
    [System.Serializable]
    public class SplineBakeData : IEnumerable
    {
        /// <summary>
        /// 单条曲线总长
        /// </summary>
        [JsonIgnore]
        public double BakeTotalDistance
        {
            get => _bakeTotalDistance;
            private set => _bakeTotalDistance = value;
        }
        [SerializeField]
        private double _bakeTotalDistance;

        /// <summary>
        /// 烘焙的总曲线长(包括路径闭合)
        /// </summary>
        [JsonIgnore]
        public double BakeLoopTotalDistance
        {
            get => _bakeLoopTotalDistance;
            private set => _bakeLoopTotalDistance = value;
        }
        [SerializeField]
        private double _bakeLoopTotalDistance;

        /// <summary>
        /// 烘焙实例节点间距的平均距离
        /// </summary>
        [JsonIgnore]
        public float BakeDistanceAverage
        {
            get => _bakeDistanceAverage;
            private set => _bakeDistanceAverage = value;
        }
        [SerializeField]
        private float _bakeDistanceAverage;

        /// <summary>
        /// 烘焙实例节点间距的平均距离(包括路径闭合)
        /// </summary>
        [JsonIgnore]
        public float BakeLoopDistanceAverage
        {
            get => _bakeLoopDistanceAverage;
            set => _bakeLoopDistanceAverage = value;
        }
        [SerializeField]
        private float _bakeLoopDistanceAverage;

        [JsonIgnore]
        public int Count => bakePoint.Count;
        [JsonIgnore]
        public bool IsReadOnly => true;
        public PointData this[int index] { get => bakePoint[index]; set => bakePoint[index] = value; }

        [SerializeField]
        private List<PointData> bakePoint = new List<PointData>();
        private bool _enableDistanceSum = false;

        /// <summary>
        /// Each new point sets the previous point's nextDistance to the gap between them, so the
        /// newest point's nextDistance stays 0 until EndSumDistance closes the loop; e.g. adding
        /// (0,0,0) and then (3,4,0) gives the first point a nextDistance of 5.
        /// </summary>
        public void BakeAddPoint(Vector3 pos)
        {
            PointData newPoint = new PointData();
            newPoint.position = pos;

            if (bakePoint.Count > 0)
            {
                var lastPoint = bakePoint[bakePoint.Count - 1];
                // PointData is a class, so writing through lastPoint updates the entry stored in
                // the list.
                lastPoint.nextDistance = Vector3.Distance(lastPoint.position, pos);
                // Gaps add to the open length only while BeginSumDistance has summing turned on.
                if (_enableDistanceSum)
                {
                    BakeTotalDistance += lastPoint.nextDistance;
                }
            }
            bakePoint.Add(newPoint);
        }

        /// <summary>
        /// With clean, all four totals and averages are reset; with false, the open length keeps
        /// growing from its current value.
        /// </summary>
        public void BeginSumDistance(bool clean = true)
        {
            _enableDistanceSum = true;
            if (clean)
            {
                this.BakeTotalDistance = 0;
                this.BakeLoopTotalDistance = 0;
                this.BakeDistanceAverage = 0;
                this.BakeLoopDistanceAverage = 0;
            }
        }

        public void EndSumDistance()
        {
            _enableDistanceSum = false;
            if (bakePoint.Count > 0)
            {
                var end = bakePoint[bakePoint.Count - 1];
                var start = bakePoint[0];
                // The closing segment is stored on the last point, so the loop length and the loop
                // average include it.
                end.nextDistance = Vector3.Distance(end.position, start.position);
                this.BakeLoopTotalDistance = this.BakeTotalDistance + end.nextDistance;
            }
            // Averages divide by segment counts, Count-1 for the open path and Count for the
            // closed one; e.g. 5 points with open length 8 and a closing gap of 2 give 8/4 = 2 and
            // 10/5 = 2.
            this.BakeDistanceAverage = (float)(this.BakeTotalDistance / (bakePoint.Count - 1));
            this.BakeLoopDistanceAverage = (float)(this.BakeLoopTotalDistance / bakePoint.Count);

        }

        /// <summary>
        /// Runs the coroutine to the end at once by stepping MoveNext until it stops.
        /// </summary>
        public void CalculateData() {
            var itor = CalculateDataCoroutine();
            while (itor.MoveNext()) ;
        }

        public IEnumerator CalculateDataCoroutine()
        {
            float dist = 0;
            foreach (var point in bakePoint)
            {
                // totalDistance is the distance before the point, so the first point gets 0; with
                // gaps 5 and 3, three points get 0, 5 and 8.
                point.totalDistance = dist;
                dist += point.nextDistance;
                // This is the point's own outgoing segment divided by the open length, not a
                // running share.
                point.totalProportion = (float)(point.nextDistance / BakeTotalDistance);
                // Yields once per point so the work can be spread over frames when Unity runs it
                // as a coroutine.
                yield return null;
            }
        }

        /// <summary>
        /// Turns t in 0..1 into a fractional point index over Count: t times the open or loop
        /// length gives a target distance, the search finds a nearby point, and the leftover
        /// distance divided by that point's segment gives the fraction.
        /// </summary>
        public float RemappingTime(float t, bool isLoop)
        {
            var compDist = t * GetDistance(isLoop);
            // The shared static Temp acts as the search key and carries only the target distance;
            // it is overwritten on every call.
            PointData.Temp.totalDistance = compDist;
            var compIndex = MacroMath.FindClosestIndexByBinarySearch(bakePoint, PointData.Temp, out var find, ComparerTotalDistance.GetValue, ComparerTotalDistance.comparer);
            if (find)
            {
                // An exact hit maps point i to i/Count.
                return compIndex / (float)bakePoint.Count;
            }
            else
            {
                // Clamped so an index past the end still points at the last sample.
                var clampIndex = Mathf.Min(compIndex, bakePoint.Count - 1);
                var offset = compDist - bakePoint[clampIndex].totalDistance;
                // Steps back when the found point lies beyond the target; e.g. cumulative 0, 5, 8
                // with target 6.5 and index 2 gives offset -1.5, then index 1, offset 1.5, p =
                // 1.5/3 = 0.5, result 1.5/3 = 0.5.
                if (offset < 0)
                {
                    clampIndex = Mathf.Max(clampIndex - 1, 0);
                    offset = compDist - bakePoint[clampIndex].totalDistance;
                }
                var p = offset / bakePoint[clampIndex].nextDistance;
                return (float)(clampIndex + p) / bakePoint.Count;
            }
        }

        private double GetDistance(bool isLoop) =>
            isLoop ? BakeLoopTotalDistance : BakeTotalDistance;

        public int IndexOf(PointData item)
        {
            return bakePoint.IndexOf(item);
        }

        public void Insert(int index, PointData item)
        {
            bakePoint.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            bakePoint.RemoveAt(index);
        }

        public void Add(PointData item)
        {
            bakePoint.Add(item);
        }

        /// <summary>
        /// Clears the baked totals along with the points but leaves the summing flag unchanged.
        /// </summary>
        public void Clear()
        {
            bakePoint.Clear();
            this.BakeTotalDistance = 0;
            this.BakeLoopTotalDistance = 0;
            this.BakeDistanceAverage = 0;
            this.BakeLoopDistanceAverage = 0;
        }

        public bool Contains(PointData item)
        {
            return bakePoint.Contains(item);
        }

        public void CopyTo(PointData[] array, int arrayIndex)
        {
            bakePoint.CopyTo(array, arrayIndex);
        }

        public bool Remove(PointData item)
        {
            return bakePoint.Remove(item);
        }

        public IEnumerator<PointData> GetEnumerator()
        {
            return bakePoint.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        [System.Serializable]
        public class PointData
        {
            /// <summary>
            /// One shared instance, used by RemappingTime as the binary-search key.
            /// </summary>
            public readonly static PointData Temp = new PointData();
            public Vector3 position;
            public float nextDistance;
            public double totalDistance;
            public float totalProportion;
        }

        public class ComparerTotalDistance : IComparer<PointData>
        {
            public static double GetValue(PointData a) => a.totalDistance;

            public static ComparerTotalDistance comparer = new ComparerTotalDistance();
            /// <summary>
            /// Orders points by totalDistance and returns only -1, 0 or 1; e.g. 5 against 8 gives
            /// -1.
            /// </summary>
            public int Compare(PointData x, PointData y)
            {
                double difference = GetValue(x) - GetValue(y);
                if (difference == 0d)
                    return 0;
                return Math.Sign(difference);
            }
        }
    }
}
