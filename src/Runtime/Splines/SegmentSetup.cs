using System.Collections.Generic;
using Runtime.Splines.CustomData;
using UnityEngine;

namespace Runtime.Splines
{
    // A point of a segment's subdivision: its position, its t on the segment and its t on the whole spline
    public class SubdivPosition
    {
        public Vector3 Point;
        public float T;
        public float GlobalT;
    }

    // The cubic bezier between two control points, sampled at evenly spaced t
    [ExecuteInEditMode]
    public class SegmentSetup : MonoBehaviour
    {
        public ControlPointSetup ControlPointA;
        public ControlPointSetup ControlPointB;
        public int Subdivisions = 8;

        public List<SubdivPosition> SubdivPositions = new List<SubdivPosition>();
        public SegmentCustomDataContainer CustomData;
        public float Length;

        public bool IsDefined()
        {
            return ControlPointA && ControlPointB;
        }

        public void Subdivide()
        {
            SubdivPositions.Clear();
            if (!IsDefined())
            {
                return;
            }

            // from A through A's outgoing handle and B's incoming handle to B
            var p0 = ControlPointA.transform.position;
            var p1 = ControlPointA.transform.TransformPoint(ControlPointA.HandleB);
            var p2 = ControlPointB.transform.TransformPoint(ControlPointB.HandleA);
            var p3 = ControlPointB.transform.position;
            for (int i = 0; i <= Subdivisions; ++i)
            {
                float t = (float)i / Subdivisions;
                SubdivPositions.Add(new SubdivPosition {Point = Bezier.CubicInterpolation(p0, p1, p2, p3, t), T = t});
            }
        }

        public void UpdateCustomData()
        {
            if (CustomData == null)
            {
                CustomData = new SegmentCustomDataContainer(this);
            }

            CustomData.CollectData();
        }
    }
}
