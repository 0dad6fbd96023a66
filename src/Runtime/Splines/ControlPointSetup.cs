/*
 * Holds one spline control point: two handle offsets in local space, a world-space copy of them,
 * and the segments before and after the point. Setting a handle through the properties or
 * SetHandle runs OnChangedHandle, which applies the Mode constraint to the other handle and then
 * calls OnTransformChanged. That method refreshes the world handles and re-subdivides both
 * segments. It also asks the parent SplineSetup to recompute lengths and global t, and then
 * updates segment custom data. Update triggers the same rebuild when the transform moved, in edit
 * mode too.
 */
using UnityEngine;

namespace Runtime.Splines
{
    // Stores the endpoints for the bezier curve
    [AddComponentMenu("Bratenor/Splines/ControlPointSetup")]
    [ExecuteInEditMode]
    public class ControlPointSetup : MonoBehaviour
    {
        public const float DEFAULT_HANDLE_LENGTH = 3.0f;
        public const int NUM_HANDLES = 2;
        public const int NUM_SEGMENTS = 2;

        /// <summary>
        /// Handle index i is paired with segment index i in OnDrawGizmos, so HANDLE_A goes with
        /// PRE_SEGMENT and HANDLE_B with POST_SEGMENT.
        /// </summary>
        public const int HANDLE_A = 0;
        public const int HANDLE_B = 1;
        public const int PRE_SEGMENT = 0;
        public const int POST_SEGMENT = 1;
        public const float HANDLE_SIZE = 0.2f;

        // instead of the complete mutability, for easier use throughout the code
        public enum ControlPointMode
        {
            FREE = 0,
            ALIGNED = 1,
            MIRRORED = 2
        }

        public ControlPointMode Mode = ControlPointMode.FREE;

        /// <summary>
        /// Offsets from the control point in local space; by default the handles point 3 units
        /// along negative and positive x.
        /// </summary>
        [SerializeField]
        private Vector3[] mHandles = new[] {new Vector3(-DEFAULT_HANDLE_LENGTH, 0, 0), new Vector3(DEFAULT_HANDLE_LENGTH, 0,0)};
        /// <summary>
        /// Cached results of TransformPoint, current only after UpdateHandleWorldTransforms; the
        /// gizmo lines read this copy.
        /// </summary>
        [SerializeField]
        private Vector3[] mHandlesWorld = new[] {new Vector3(-DEFAULT_HANDLE_LENGTH, 0, 0), new Vector3(DEFAULT_HANDLE_LENGTH, 0,0)};
        [SerializeField]
        private SegmentSetup[] Segments = new SegmentSetup[NUM_SEGMENTS];

        // editor only, but it needs the object requirements
        public static readonly Vector3 HANDLE_SIZE_VEC3 = new Vector3(0.2f, 0.2f, 0.2f);

        public Vector3 HandleA
        {
            get 
            {
                return mHandles[HANDLE_A];
            }
            set 
            {
                mHandles[HANDLE_A] = value;
                OnChangedHandle(HANDLE_A);
            }
        }
        public Vector3 HandleB
        {
            get
            {
                return mHandles[HANDLE_B];
            }
            set
            {
                mHandles[HANDLE_B] = value;
                OnChangedHandle(HANDLE_B);
            }
        }

        public SegmentSetup PreSegment
        {
            get
            {
                return Segments[PRE_SEGMENT];
            }

            set
            {
                SetSegment(PRE_SEGMENT, value);
            }
        }

        public SegmentSetup PostSegment
        {
            get
            {
                return Segments[POST_SEGMENT];
            }

            set
            {
                SetSegment(POST_SEGMENT, value);
            }
        }

        public Vector3 GetHandle(int handleIndex)
        {
            return mHandles[handleIndex];
        }

        public void SetHandle(int handleIndex, Vector3 handlePos)
        {
            mHandles[handleIndex] = handlePos;
            OnChangedHandle(handleIndex);
        }

        public SegmentSetup GetSegment(int segIndex)
        {
            return Segments[segIndex];
        }

        /// <summary>
        /// Assigning a segment rebuilds nothing; subdivision waits for the next OnTransformChanged.
        /// </summary>
        public void SetSegment(int segIndex, SegmentSetup segment)
        {
            Segments[segIndex] = segment;
        }

        /// <summary>
        /// Both handles are set without applying the mode constraint, and a single rebuild runs,
        /// unlike setting them one by one.
        /// </summary>
        public void SetHandlesAndMode(Vector3 a, Vector3 b, ControlPointMode mode)
        {
            mHandles[HANDLE_A] = a;
            mHandles[HANDLE_B] = b;
            Mode = mode;
            OnTransformChanged();
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawCube(transform.position, HANDLE_SIZE_VEC3);

            for (int i = 0; i < NUM_SEGMENTS; ++i)
            {
                // Unity's bool conversion treats destroyed segments as missing.
                var segment = Segments[i] ? Segments[i].GetComponent<SegmentSetup>() : null;
                if (segment && segment.IsDefined())
                {
                    Gizmos.DrawLine(transform.position, mHandlesWorld[i]);
                }
            }
        }

        public void OnChangedHandle(int handleIndex)
        {
            // With two handles this picks the other one: 0 gives 1 and 1 gives 0.
            int otherHandle = (handleIndex + 1) % NUM_HANDLES;

            Vector3 handle1 = mHandles[handleIndex];
            Vector3 handle2 = mHandles[otherHandle];

            if (Mode == ControlPointMode.MIRRORED)
            {
                // Example: changing A to (0,0,2) makes B (0,0,-2) when mirrored; when aligned, B
                // keeps its old length, so an old B of (3,0,0) becomes (0,0,-3).
                mHandles[otherHandle] = -handle1;
            }
            else if (Mode == ControlPointMode.ALIGNED)
            {
                mHandles[otherHandle] = (-handle1).normalized * handle2.magnitude;
            }

            OnTransformChanged();
        }

        public void UpdateHandleWorldTransforms()
        {
            for (int i = 0; i < NUM_HANDLES; ++i)
            {
                mHandlesWorld[i] = transform.TransformPoint(mHandles[i]);
            }
        }

        public void OnChangedMode()
        {
            if (Mode == ControlPointMode.FREE)
            {
                return;
            }

            // Average of A and the negated B; for A (-3,0,0) and B (3,0,0) it is (-3,0,0), the
            // shared axis both handles are turned onto.
            var direction = (mHandles[HANDLE_A] + (-mHandles[HANDLE_B])) * 0.5f;

            if (Mode == ControlPointMode.ALIGNED)
            {
                float magnitudeA = HandleA.magnitude;
                float magnitudeB = HandleB.magnitude;
                // Each setter runs OnChangedHandle, which already adjusts the other handle and
                // rebuilds, so this block rebuilds twice and the second assignment sets B again
                // explicitly.
                HandleA = direction.normalized * magnitudeA;
                HandleB = -direction.normalized * magnitudeB;
            }
            else if (Mode == ControlPointMode.MIRRORED)
            {
                HandleA = direction;
                HandleB = -direction;
            }
        }

        // gets called either from the inspector by manipulating the values
        // or via the Unity3D transform editor
        public void OnTransformChanged()
        {
            // World handles come first since the gizmos read them, and custom data is refreshed
            // only after the segments are subdivided.
            UpdateHandleWorldTransforms();
            UpdateSegmentSubdivide();
            UpdateCustomData();
        }

        public void UpdateCustomData()
        {
            foreach (var segment in Segments)
            {
                if (segment == null)
                {
                    continue;
                }

                segment.UpdateCustomData();
            }
        }

        public void UpdateSegmentSubdivide()
        {
            foreach (var segment in Segments)
            {
                if (segment == null)
                {
                    continue;
                }

                segment.Subdivide();
            }

            // Notify the connected spline that the lengths have to be reevaluated
            var spline = GetComponentInParent<SplineSetup>();
            if (spline)
            {
                spline.RecalculateLengthInfo();
                spline.UpdateGlobalT();
            }
        }

        public void Update()
        {
            if (transform.hasChanged)
            {
                OnTransformChanged();
                // Unity does not clear hasChanged by itself, so it is reset here to rebuild once
                // per move.
                transform.hasChanged = false;
            }
        }
    }
}
