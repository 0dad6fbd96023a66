using UnityEngine;

namespace Runtime.Splines
{
    // The spline root: its control points and the segments between them sit below it
    [ExecuteInEditMode]
    public class SplineSetup : MonoBehaviour
    {
        public float Length;

        public void RecalculateLengthInfo()
        {
            Length = 0;
            foreach (var segment in GetComponentsInChildren<SegmentSetup>())
            {
                segment.Length = 0;
                for (int i = 1; i < segment.SubdivPositions.Count; ++i)
                {
                    segment.Length += Step(segment, i);
                }

                Length += segment.Length;
            }
        }

        // share of the spline's length up to each subdivision, segments taken in hierarchy order
        public void UpdateGlobalT()
        {
            float distance = 0;
            foreach (var segment in GetComponentsInChildren<SegmentSetup>())
            {
                for (int i = 0; i < segment.SubdivPositions.Count; ++i)
                {
                    distance += i > 0 ? Step(segment, i) : 0;
                    segment.SubdivPositions[i].GlobalT = Length > 0 ? distance / Length : 0;
                }
            }
        }

        private static float Step(SegmentSetup segment, int i)
        {
            return (segment.SubdivPositions[i].Point - segment.SubdivPositions[i - 1].Point).magnitude;
        }
    }
}
