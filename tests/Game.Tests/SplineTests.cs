/*
 * Checks the Bezier helpers, how each control point mode ties a point's two handles together, and
 * how moving points or handles recomputes segment subdivisions, lengths, global t and per-segment
 * custom data. Each test starts from points at x 0, 10 and 20 joined by two segments, with one
 * frame already run so both segments hold their first subdivision. A moved transform is taken up
 * on the next Frames() call, while setting a handle recomputes at once, as the tests without a
 * frame show. Heard counts how often a point's data is collected.
 */
using System.Linq;
using Runtime.Splines;
using Runtime.Splines.CustomData;
using UnityEngine;
using Xunit;
using Mode = Runtime.Splines.ControlPointSetup.ControlPointMode;

namespace Game.Tests
{
    /// <summary>Custom data that only counts how often its segment's data was collected.</summary>
    public class Heard : BaseCustomData
    {
        public int Count;

        /// <summary>
        /// Returns no values, so Heard only records that its data was collected and adds nothing to
        /// interpolate.
        /// </summary>
        public override InterpolatedData GetValue() { return null; }
        public override InterpolatedData GetInterpolated(float t, InterpolatedData a, InterpolatedData b, SplineSetup spline, SegmentSetup segment) { return null; }
        public override void OnUpdateSubdivisions() { Count++; }
    }

    public class SplineTests : World
    {
        private readonly SplineSetup spline;
        private readonly ControlPointSetup[] points;
        private readonly SegmentSetup[] segments;

        // As a scene holds it: the spline object, control points at x 0, 10 and 20 below it and a
        // segment object between each pair; the first frame takes up the new transforms.
        public SplineTests()
        {
            spline = new GameObject("Spline").AddComponent<SplineSetup>();
            points = new[] { 0f, 10f, 20f }.Select(x => Below<ControlPointSetup>(new Vector3(x, 0, 0))).ToArray();
            segments = new[] { Segment(points[0], points[1]), Segment(points[1], points[2]) };
            Frames();
        }

        /// <summary>
        /// Creates a new GameObject carrying T, parents it under the spline, then sets its world
        /// position.
        /// </summary>
        private T Below<T>(Vector3 position) where T : Component
        {
            T component = new GameObject(typeof(T).Name).AddComponent<T>();
            component.transform.SetParent(spline.transform);
            component.transform.position = position;
            return component;
        }

        /// <summary>
        /// Links both ways: the segment knows its two ends, and each end knows this segment as the
        /// one after (a) or before (b) it.
        /// </summary>
        private SegmentSetup Segment(ControlPointSetup a, ControlPointSetup b)
        {
            SegmentSetup segment = Below<SegmentSetup>(Vector3.zero);
            segment.ControlPointA = a;
            segment.ControlPointB = b;
            a.PostSegment = segment;
            b.PreSegment = segment;
            return segment;
        }

        private static void Data(ControlPointSetup point, float value)
        {
            // Puts one end value on the point, which the segment interpolates across its
            // subdivisions.
            point.gameObject.AddComponent<TestData>().TestDataValue.InterpolatedValue = value;
        }

        private void Move(int point, Vector3 position)
        {
            points[point].transform.position = position;
            // Runs a frame so the moved transform is taken up.
            Frames();
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            // Allows a distance of 1e-4 between the vectors, since the curve math is done in
            // float.
            Assert.True((expected - actual).magnitude < 1e-4f, expected + " != " + actual);
        }

        [Fact]
        public void BezierGivesPointsAndTangentsWithTClampedButForTheQuadraticTangent()
        {
            Vector3 a = Vector3.zero, b = new Vector3(0, 4, 0), c = new Vector3(4, 4, 0), d = new Vector3(4, 0, 0);
            // At t = 0.5 the cubic is (a + 3b + 3c + d) / 8 = (2, 3); t = 2 is clamped to 1,
            // giving d.
            Near(new Vector3(2, 3, 0), Bezier.CubicInterpolation(a, b, c, d, 0.5f));
            Near(d, Bezier.CubicInterpolation(a, b, c, d, 2f));
            // t = -1 is clamped to 0, so the tangent is 3(b − a) = (0, 12); the float version at t
            // = 5 gives 3(3 − 2) = 3.
            Near(new Vector3(0, 12, 0), Bezier.CubicFirstDerivative(a, b, c, d, -1f));
            Assert.Equal(1.5f, Bezier.CubicInterpolation(0f, 1f, 2f, 3f, 0.5f));
            Assert.Equal(3f, Bezier.CubicFirstDerivative(0f, 1f, 2f, 3f, 5f));
            // At t = 0.5 the quadratic is (a + 2b + c) / 4 = (1, 3); t = 2 is clamped to c.
            Near(new Vector3(1, 3, 0), Bezier.QuadraticInterpolation(a, b, c, 0.5f));
            Near(c, Bezier.QuadraticInterpolation(a, b, c, 2f));
            // The quadratic tangent is not clamped: 2(1 − 2)(b − a) + 2·2(c − b) = (16, −8).
            Near(new Vector3(16, -8, 0), Bezier.QuadraticFirstDerivative(a, b, c, 2f));
        }

        [Theory]
        [InlineData(Mode.MIRRORED, 0, -4)]
        [InlineData(Mode.ALIGNED, 0, -3)]
        [InlineData(Mode.FREE, -3, 0)]
        public void SettingOneHandleMovesTheOtherByTheMode(Mode mode, float x, float y)
        {
            points[1].Mode = mode;
            // HandleA starts at (−3, 0, 0), as the FREE case shows: mirrored gives −B = (0, −4),
            // aligned keeps length 3 opposite B = (0, −3), and free leaves it as it was.
            points[1].HandleB = new Vector3(0, 4, 0);
            Near(new Vector3(x, y, 0), points[1].HandleA);
        }

        [Fact]
        public void AnAlignedZeroHandleCollapsesTheOther()
        {
            points[1].Mode = Mode.ALIGNED;
            points[1].HandleA = Vector3.zero;
            Near(Vector3.zero, points[1].HandleB);
        }

        [Fact]
        public void ChangingTheModeToAlignedRealignsBothHandles()
        {
            // The shared direction is the average (B − A) / 2 = (2, 1); B takes it, and A points
            // the opposite way with its old length 3.
            points[1].SetHandlesAndMode(new Vector3(-3, 0, 0), new Vector3(1, 2, 0), Mode.ALIGNED);
            points[1].OnChangedMode();
            Vector3 direction = new Vector3(-2, -1, 0).normalized;
            Near(direction * 3, points[1].HandleA);
            Near(new Vector3(2, 1, 0), points[1].HandleB);
        }

        [Fact]
        public void ChangingTheModeToMirroredAveragesTheHandlesAsTheCommentSays()
        {
            points[1].SetHandlesAndMode(new Vector3(-3, 0, 0), new Vector3(1, 2, 0), Mode.FREE);
            // Mirrored uses the same average (2, 1) for B and its negative for A.
            points[1].Mode = Mode.MIRRORED;
            points[1].OnChangedMode();
            Near(new Vector3(-2, -1, 0), points[1].HandleA);
            Near(new Vector3(2, 1, 0), points[1].HandleB);
        }

        [Fact]
        public void AHandleChangeRedoesBothSegmentsTheLengthsAndTheCustomData()
        {
            // Three points on a line give a straight spline of length 20.
            Assert.Equal(20f, spline.Length, 3);
            Data(points[1], 2);
            Data(points[2], 6);
            points[1].Mode = Mode.MIRRORED;
            // The mirrored HandleA becomes (0, 0, −5), so the middle subdivision bends to negative
            // z before the point and positive z after it.
            points[1].HandleB = new Vector3(0, 0, 5);
            Assert.True(segments[0].SubdivPositions[4].Point.z < 0);
            Assert.True(segments[1].SubdivPositions[4].Point.z > 0);
            Assert.True(spline.Length > 20f);
            Assert.Equal(segments[0].Length + segments[1].Length, spline.Length, 3);
            // Global t runs over the whole spline, so the second segment starts at the first
            // segment's share of the total length and ends at 1.
            Assert.Equal(segments[0].Length / spline.Length, segments[1].SubdivPositions[0].GlobalT, 4);
            Assert.Equal(1f, segments[1].SubdivPositions[8].GlobalT, 4);
            // Both ends of the second segment hold data, giving one category with a value for each
            // of its 9 subdivision points.
            Assert.Equal(9, Assert.Single(segments[1].CustomData.DataCategories).Value.Values.Count);
        }

        [Fact]
        public void AMovedPointIsTakenUpOnceOnTheNextUpdate()
        {
            points[2].transform.position = new Vector3(20, 10, 0);
            // The move is not taken up until the next frame.
            Assert.Equal(20f, spline.Length, 3);
            Frames();
            Near(new Vector3(20, 10, 0), segments[1].SubdivPositions[8].Point);
            Assert.True(spline.Length > 20f);
            // With the list cleared and nothing moved since, the next frame does not subdivide
            // again.
            segments[1].SubdivPositions.Clear();
            Frames();
            Assert.Empty(segments[1].SubdivPositions);
        }

        [Fact]
        public void CustomDataOnBothEndsIsInterpolatedPerSubdivisionAndHeardByBoth()
        {
            Data(points[0], 2);
            Data(points[1], 6);
            Heard first = points[0].gameObject.AddComponent<Heard>();
            Heard middle = points[1].gameObject.AddComponent<Heard>();
            Move(1, new Vector3(10, 1, 0));
            var category = segments[0].CustomData.DataCategories[typeof(TestData)];
            Assert.Equal(9, category.Values.Count);
            // Values run from 2 to 6 over indices 0 to 8: index 2 is 2 + 4 · 2/8 = 3.
            Assert.Equal(3f, ((TestData.InterpolatedTestData)category.Values[2]).InterpolatedValue, 4);
            Assert.Equal(6f, ((TestData.InterpolatedTestData)category.Values[8]).InterpolatedValue, 4);
            // Besides TestData, the Heard components on both ends form a second category.
            Assert.Equal(2, segments[0].CustomData.DataCategories.Count);
            // The last point has no data, so nothing on the middle point forms a category there.
            Assert.Empty(segments[1].CustomData.DataCategories);
            // Each Heard is collected once, even though the middle point touches both segments.
            Assert.Equal(1, first.Count);
            Assert.Equal(1, middle.Count);
        }

        [Fact]
        public void DrawGizmosSkipsAValueListOfAnOlderSubdivision()
        {
            Data(points[0], 2);
            Data(points[1], 6);
            Move(0, new Vector3(0, 1, 0));
            segments[0].Subdivisions = 4;
            // Four subdivisions replace the earlier count, yet the value list still holds the 9
            // entries of the earlier pass; DrawGizmos must handle the mismatch without throwing.
            segments[0].Subdivide();
            Assert.Equal(9, segments[0].CustomData.DataCategories[typeof(TestData)].Values.Count);
            Assert.Null(Record.Exception(() => segments[0].CustomData.DrawGizmos()));
        }

        [Fact]
        public void CustomDataIsLeftEmptyWithoutASplineOrWithAMissingEnd()
        {
            foreach (ControlPointSetup point in points)
            {
                Data(point, 2);
            }
            Move(1, new Vector3(10, 1, 0));
            Assert.All(segments, s => Assert.Single(s.CustomData.DataCategories));
            // Once the first segment is detached from the spline and the second segment's end is
            // removed, the next subdivision leaves both segments with no categories.
            segments[0].transform.SetParent(null);
            segments[1].ControlPointB = null;
            Move(1, new Vector3(10, 2, 0));
            Assert.All(segments, s => Assert.Empty(s.CustomData.DataCategories));
        }
    }
}
