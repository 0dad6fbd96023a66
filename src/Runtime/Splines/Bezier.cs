/*
 * Evaluates quadratic and cubic Bezier curves and their first derivatives from explicit control
 * points, in Vector3 and float forms, using the Bernstein weights built from oneMinusT = 1 - t.
 */
using UnityEngine;

namespace Runtime.Splines
{
    // bezier functions for easing along a path
    public static class Bezier
    {
        // quadratic interpolation using three control points
        public static Vector3 QuadraticInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            // Clamping keeps the point on the curve between p0 and p2; at t = 0.5 the weights are
            // 0.25, 0.5 and 0.25.
            t = Mathf.Clamp01(t);

            var oneMinusT = 1f - t;
            return oneMinusT * oneMinusT * p0 + 2f * oneMinusT * t * p1 + t * t * p2;
        }

        // calculate the first derivative of previous function
        public static Vector3 QuadraticFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            // t is used unclamped here; at t = 0 the tangent is 2(p1 - p0) and at t = 1 it is 2(p2
            // - p1).
            return 2f * (1f - t) * (p1 - p0) + 2f * t * (p2 - p1);
        }

        // cubic interpolation using four control points
        public static Vector3 CubicInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            var oneMinusT = 1f - t;
            // At t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125, which sum to 1.
            return oneMinusT * oneMinusT * oneMinusT * p0 +
                   3f * oneMinusT * oneMinusT * t * p1 +
                   3f * oneMinusT * t * t * p2 +
                   t * t * t * p3;
        }

        // cubic derivative using four control points
        public static Vector3 CubicFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);

            var oneMinusT = 1f - t;
            // The tangent at t = 0 is 3(p1 - p0) and at t = 1 is 3(p3 - p2), so the inner points
            // set the end directions.
            return 3f * oneMinusT * oneMinusT * (p1 - p0) +
                   6f * oneMinusT * t * (p2 - p1) +
                   3f * t * t * (p3 - p2);
        }

        public static float CubicInterpolation(float p0, float p1, float p2, float p3, float t)
        {
            t = Mathf.Clamp01(t);
            var oneMinusT = 1f - t;
            // Same weights as the Vector3 version, applied to a single scalar.
            return oneMinusT * oneMinusT * oneMinusT * p0 +
                   3f * oneMinusT * oneMinusT * t * p1 +
                   3f * oneMinusT * t * t * p2 +
                   t * t * t * p3;
        }

        // cubic derivative using four control points
        public static float CubicFirstDerivative(float p0, float p1, float p2, float p3, float t)
        {
            t = Mathf.Clamp01(t);

            var oneMinusT = 1f - t;
            return 3f * oneMinusT * oneMinusT * (p1 - p0) +
                   6f * oneMinusT * t * (p2 - p1) +
                   3f * t * t * (p3 - p2);
        }

    }
}
