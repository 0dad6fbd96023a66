using System;
using System.Collections.Generic;
using UnityEngine;

namespace Runtime.Splines.CustomData
{
    /// <summary>
    /// Holds, per custom data type, one interpolated value for each subdivision of the owning
    /// segment.
    /// </summary>
    public class SegmentCustomDataContainer
    {
        internal SegmentSetup mSegmentSetup;

        // custom data needs to be able to be evaluated outside of mono behaviour
        // e.g. for inspector purposes or analytic examination
        // when this objects are needed in the run time during other places, we have to store them
        // because we will need those samples during run time
        public class DataCategory
        {
            public BaseCustomData PointA;
            public BaseCustomData PointB;
            public Type DataType;
            public List<BaseCustomData.InterpolatedData> Values = new List<BaseCustomData.InterpolatedData>();
        }

        public Dictionary<Type, DataCategory> DataCategories = new Dictionary<Type, DataCategory>();

        public SegmentCustomDataContainer(SegmentSetup owner)
        {
            mSegmentSetup = owner;
        }

        public void DrawGizmos()
        {
            foreach (var category in DataCategories.Values)
            {
                int id = 0;
                // Values must align one to one with subdivision positions; a stale list is skipped
                // rather than drawn at wrong points.
                if (category.Values.Count != mSegmentSetup.SubdivPositions.Count)
                {
                    // discrepancy between generation and querying of data
                    continue;
                }
                foreach (var data in category.Values)
                {
                    if (data != null)
                    {
                        data.DrawGizmo(mSegmentSetup.SubdivPositions[id].Point);
                    }
                    ++id;
                }
            }
        }

        public void CollectData()
        {
            // Cleared first so a segment with missing ends or no spline ends up with no data
            // instead of stale data.
            DataCategories.Clear();

            if (mSegmentSetup.ControlPointA == null || mSegmentSetup.ControlPointB == null)
            {
                return;
            }

            var spline = mSegmentSetup.GetComponentInParent<SplineSetup>();
            if (spline == null)
            {
                return;
            }

            var aCustomDataList = mSegmentSetup.ControlPointA.GetComponents<BaseCustomData>();
            foreach (var aData in aCustomDataList)
            {
                // Only types present on both end points form a category; types found on just one
                // end are ignored.
                var bData = mSegmentSetup.ControlPointB.GetComponent(aData.GetType()) as BaseCustomData;
                if (bData == null)
                {
                    continue;
                }

                var category = new DataCategory
                {
                    PointA = aData,
                    PointB = bData,
                    DataType = aData.GetType()
                };
                foreach (var subdiv in mSegmentSetup.SubdivPositions)
                {
                    // GetInterpolated may return null, which is still stored to keep the list
                    // aligned with the subdivisions.
                    category.Values.Add(aData.GetInterpolated(subdiv.T, aData.GetValue(), bData.GetValue(), spline, mSegmentSetup));
                }

                // Throws if point A carries two components of the same type.
                DataCategories.Add(category.DataType, category);
            }

            // call OnUpdateSubdivisions after all data has been created
            // to keep the old behaviour we call this after each segment 
            foreach (var aData in aCustomDataList)
            {
                var bData = mSegmentSetup.ControlPointB.GetComponent(aData.GetType()) as BaseCustomData;
                if (bData == null)
                {
                    continue;
                }

                aData.OnUpdateSubdivisions();
                bData.OnUpdateSubdivisions();
            }
        }
    }
}
