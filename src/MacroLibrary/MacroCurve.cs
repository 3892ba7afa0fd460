/*
 * Evaluates linear, quadratic and cubic Bezier curves, a Bezier curve of any degree, and
 * Catmull-Rom splines at a parameter t, for floats, vectors and colors. Each method is a stateless
 * static call that returns its results through out parameters, except the array overload, which
 * returns the point. The fixed-degree methods expand their polynomials directly. The array
 * overload sums the general Bernstein form using a private binomial helper. Some Vector3 overloads
 * also return a unit tangent taken from the first derivative, and one Catmull-Rom overload returns
 * a full tangent, normal and binormal frame.
 */
using System;
using UnityEngine;

namespace DranoBex.Runtime.MacroLibrary
{

    public static class MacroCurve
    {

        public static void BezierCurve1(float p0, float p1, float t, out float position)
        {
            // Linear interpolation: t=0 gives p0 and t=1 gives p1. With p0=0, p1=10 and t=0.5 the
            // result is 5. The fixed-degree methods do not clamp t, so values outside 0..1
            // extrapolate.
            position = (1f - t) * p0 + t * p1;
        }
        public static void BezierCurve1(Vector2 p0, Vector2 p1, float t, out Vector2 position)
        {
            position = (1f - t) * p0 + t * p1;
        }
        public static void BezierCurve1(Vector3 p0, Vector3 p1, float t, out Vector3 position)
        {
            position = (1f - t) * p0 + t * p1;
        }
        public static void BezierCurve1(Color p0, Color p1, float t, out Color position)
        {
            position = (1f - t) * p0 + t * p1;
        }

        public static void BezierCurve2(float p0, float p1, float p2, float t, out float position)
        {
            // The quadratic weights u², 2ut and t² always sum to 1. At t=0.5 they are 0.25, 0.5
            // and 0.25.
            float u = 1f - t;
            position = u * u * p0;
            position += 2f * u * t * p1;
            position += t * t * p2;
        }
        public static void BezierCurve2(Vector2 p0, Vector2 p1, Vector2 p2, float t, out Vector2 position)
        {
            float u = 1f - t;
            position = u * u * p0;
            position += 2f * u * t * p1;
            position += t * t * p2;
        }
        public static void BezierCurve2(Vector3 p0, Vector3 p1, Vector3 p2, float t, out Vector3 position)
        {
            float u = 1f - t;
            position = u * u * p0;
            position += 2f * u * t * p1;
            position += t * t * p2;
        }
        public static void BezierCurve2(Color p0, Color p1, Color p2, float t, out Color position)
        {
            float u = 1f - t;
            position = u * u * p0;
            position += 2f * u * t * p1;
            position += t * t * p2;
        }

        public static void BezierCurve3(float p0, float p1, float p2, float p3, float t, out float position)
        {
            // The cubic weights are (1-t)³, 3(1-t)²t, 3(1-t)t² and t³. At t=0.5 they are 0.125,
            // 0.375, 0.375 and 0.125.
            float oneMinusT = 1f - t;
            float t_squared = t * t;
            float oneMinusT_squared = oneMinusT * oneMinusT;
            float one_minus_t_cubed = oneMinusT_squared * oneMinusT;
            float t_cubed = t_squared * t;
            position = one_minus_t_cubed * p0;
            position += 3f * oneMinusT_squared * t * p1;
            position += 3f * oneMinusT * t_squared * p2;
            position += t_cubed * p3;
        }
        public static void BezierCurve3(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t, out Vector2 position)
        {
            float oneMinusT = 1f - t;
            float t_squared = t * t;
            float oneMinusT_squared = oneMinusT * oneMinusT;
            float one_minus_t_cubed = oneMinusT_squared * oneMinusT;
            float t_cubed = t_squared * t;
            position = one_minus_t_cubed * p0;
            position += 3f * oneMinusT_squared * t * p1;
            position += 3f * oneMinusT * t_squared * p2;
            position += t_cubed * p3;
        }
        public static void BezierCurve3(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, out Vector3 position)
        {
            float t2 = t * t;
            float t3 = t * t * t;

            // These power-basis coefficients give the same curve as the Bernstein form, written as
            // a t³ + b t² + c t + d. At t=0 the result is d = p0, and at t=1 the sum a+b+c+d
            // reduces to p3.
            Vector3 a = p3 - p2 * 3.0f + p1 * 3.0f - p0;
            Vector3 b = p2 * 3.0f - p1 * 6.0f + p0 * 3.0f;
            Vector3 c = p1 * 3.0f - p0 * 3.0f;
            Vector3 d = p0;

            position = a * t3 + b * t2 + c * t + d;
        }
        public static void BezierCurve3(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t, out Vector3 position, out Vector3 tangent)
        {
            float t2 = t * t;
            float t3 = t * t * t;

            Vector3 a = p3 - p2 * 3.0f + p1 * 3.0f - p0;
            Vector3 b = p2 * 3.0f - p1 * 6.0f + p0 * 3.0f;
            Vector3 c = p1 * 3.0f - p0 * 3.0f;
            Vector3 d = p0;

            position = a * t3 + b * t2 + c * t + d;

            // The derivative is 3a t² + 2b t + c. If it is zero, for example when all control
            // points coincide, Unity's normalized returns the zero vector as the tangent.
            Vector3 vec = 3.0f * a * t2 + 2.0f * b * t + c;
            tangent = vec.normalized;
        }
        public static Vector3 BezierCurve(Vector3[] controlPoints, float t)
        {
            // Unlike the fixed-degree overloads, this one rejects a t outside [0,1] and needs at
            // least two points.
            if (controlPoints == null || controlPoints.Length < 2 || t < 0 || t > 1)
            {
                throw new ArgumentException("Invalid input parameters.");
            }
            int n = controlPoints.Length - 1; // 贝塞尔曲线的阶数 = 控制点数量 - 1
            Vector3 position = Vector3.zero;

            for (int i = 0; i <= n; i++)
            {
                // Each factor is the Bernstein term C(n,i)(1-t)^(n-i) t^i. With three points (n=2)
                // at t=0.5, the factors are 0.25, 0.5 and 0.25. Because Mathf.Pow(0,0) is 1, t=0
                // returns the first point and t=1 returns the last.
                float coefficient = BinomialCoefficient(n, i);
                float factor = coefficient * Mathf.Pow(1 - t, n - i) * Mathf.Pow(t, i);
                position += controlPoints[i] * factor;
            }

            return position;
        }
        private static float BinomialCoefficient(int n, int k)
        {
            // The symmetry C(n,k)=C(n,n-k) shortens the loop. Multiplying before dividing keeps
            // each step a whole number: for C(4,2), 1*4/1=4, then 4*3/2=6.
            if (k > n - k)
                k = n - k;

            float result = 1;
            for (int i = 0; i < k; i++)
            {
                result *= n - i;
                result /= i + 1;
            }

            return result;
        }
        /// <summary>
        /// Catmull-Rom方程比贝塞尔曲线更方便的是它总是会通过四个控制点中的中间两个控制点,减少了后续处理工作量。
        /// </summary>
        public static void CatmullRomCurve(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, float t, out Vector3 position)
        {
            // These are the coefficients of the uniform Catmull-Rom cubic, evaluated by Horner's
            // rule. P0 is only a shared term. At t=0 the result is P1 = v1, and at t=1 P1+P2+P3+P4
            // reduces to v2.
            Vector3 P0 = v0 * -0.5f;
            Vector3 P1 = v1;
            Vector3 P2 = P0 + v2 * 0.5f;
            Vector3 P3 = v0 + v1 * -2.5f + 2.0f * v2 + v3 * -0.5f;
            Vector3 P4 = P0 + v1 * 1.5f + v2 * -1.5f + v3 * 0.5f;
            position = ((P4 * t + P3) * t + P2) * t + P1;
        }
        public static void CatmullRomCurve(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, float t, out Vector3 position, out Vector3 tangent)
        {
            Vector3 P0 = v0 * -0.5f;
            Vector3 P1 = v1;
            Vector3 P2 = P0 + v2 * 0.5f;
            Vector3 P3 = v0 + v1 * -2.5f + 2.0f * v2 + v3 * -0.5f;
            Vector3 P4 = P0 + v1 * 1.5f + v2 * -1.5f + v3 * 0.5f;

            position = ((P4 * t + P3) * t + P2) * t + P1;

            // The velocity is the derivative of the Horner cubic. At t=0 it is P2 = (v2 - v0)/2.
            Vector3 vel = 3 * P4 * t * t + 2 * P3 * t + P2;

            tangent = vel.normalized;
        }
        public static void CatmullRomCurve(Vector3 v0, Vector3 v1, Vector3 v2, Vector3 v3, float t,
            out Vector3 position, out Vector3 tangent, out Vector3 normal, out Vector3 binormal)
        {
            Vector3 P0 = v0 * -0.5f;
            Vector3 P1 = v1;
            Vector3 P2 = P0 + v2 * 0.5f;
            Vector3 P3 = v0 + v1 * -2.5f + 2.0f * v2 + v3 * -0.5f;
            Vector3 P4 = P0 + v1 * 1.5f + v2 * -1.5f + v3 * 0.5f;

            position = ((P4 * t + P3) * t + P2) * t + P1;

            Vector3 vel = 3 * P4 * t * t + 2 * P3 * t + P2;
            Vector3 acc = 6 * P4 * t + 2 * P3;

            tangent = vel.normalized;
            // Removing from the acceleration its component along the velocity leaves the principal
            // normal. For collinear control points that remainder is zero, so the normal is zero.
            // The binormal is perpendicular to both the tangent and the normal.
            normal = (acc - vel * (Vector3.Dot(vel, acc) / Vector3.Dot(vel, vel))).normalized;
            binormal = Vector3.Cross(tangent, normal);
        }
    }
}
