/*
 * Declares a spline contract: get and set control points by index, and sample a position at
 * parameter t.
 */
using UnityEngine;

namespace DranoBex.Runtime.RalneviaComponent.Spline
{
    public interface IRalneviaSplie
    {
        Vector3 GetPointPosition(int index);
        void SetPointPosition(int index, Vector3 pos);
        Vector3 EvaluatePosition(float t);     
    }
}
