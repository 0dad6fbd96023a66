/*
 * Provides a sample custom spline data type: one float per control point, which segments
 * interpolate linearly and which gizmos draw as a vertical cyan line of that height.
 */
using System;
using UnityEngine;

namespace Runtime.Splines.CustomData
{
    // This is a test class for custom spline data
    public class TestData : BaseCustomData
    {
        // interpolatable data need to inherit from InterpolatedData
        [Serializable]
        public class InterpolatedTestData : InterpolatedData
        {
            /// <summary>
            /// Positive values draw upward, negative ones downward.
            /// </summary>
            public float InterpolatedValue = 0;

            public override void DrawGizmo(Vector3 position)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(position, position + Vector3.up * InterpolatedValue);
            }

            public override string GetInfoString()
            {
                return "Value: " + InterpolatedValue;
            }
        }

        // this will be displayed and manipulated in the inspector
        public InterpolatedTestData TestDataValue = new InterpolatedTestData();

        public override InterpolatedData GetValue()
        {
            // Returns the inspector-edited instance itself, which GetInterpolated then reads as an
            // end value.
            return TestDataValue;
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, transform.position + Vector3.up * TestDataValue.InterpolatedValue); 
        }

        public override InterpolatedData GetInterpolated(float t, InterpolatedData value1, InterpolatedData value2, SplineSetup ownerSpline, SegmentSetup ownerSegment)
        {
            var nValues1 = value1 as InterpolatedTestData;
            var nValues2 = value2 as InterpolatedTestData;

            // If either side is not InterpolatedTestData the result is null, and the container's
            // gizmo drawing skips null entries.
            if ((nValues1 == null) || (nValues2 == null))
            {
                return null;
            }

            // Linear blend with t clamped to 0..1: end values 1 and 5 at t = 0.25 give 1 + 4 *
            // 0.25 = 2.
            return new InterpolatedTestData {InterpolatedValue = nValues1.InterpolatedValue + (nValues2.InterpolatedValue - nValues1.InterpolatedValue) * Mathf.Clamp01(t)};
        }
    }
}
