/*
 * Holds a tone curve as a curve type plus a list of spline points, and implements the
 * radiometric-parameter and cloning contracts. Clone returns a copy whose point list and points
 * are new objects, so editing the copy leaves the source untouched. SetData instead copies the
 * source's point references into this instance's existing list, so both curves then share the same
 * point objects.
 */
using System;
using System.Collections.Generic;
using Microsoft.UltraCam.DragonFly.Managed;

namespace Microsoft.UltraCam.Dfr.Managed
{
    public class Curve:IRadParams,ICloneable
    {
        #region Constructors
        public Curve()
        {
            // A new curve starts as Custom with an empty, non-null point list, so Clone can
            // iterate it directly.
            CurveType = DfRadiometry.CurveType.Custom;
            SplinePoints = new List<DfrSplinePoint>();
        }
        #endregion

        #region Public
        public override string ToString()
        {
            string spl = "";
            if (SplinePoints != null)
            {
                foreach (var sp in SplinePoints)
                {
                    spl = spl + sp.ToString() + " ";
                }
            }
            return String.Format("Curve:\n CurveType:    {0}\n SplinePoints: {1}\n", CurveType.ToString(), spl);
        }

        public object Clone()
        {
            // MemberwiseClone copies CurveType but would share the list reference, so the list is
            // replaced before it is filled.
            var tmp = (Curve)MemberwiseClone();
            tmp.SplinePoints = new List<DfrSplinePoint>();
          
            foreach (var sp in SplinePoints)
            {
                tmp.SplinePoints.Add((DfrSplinePoint)sp.Clone());
            }
            return tmp;
        }

        public void SetData(object source)
        {
            // The type test is false for null, so null is rejected with InvalidOperationException
            // like any other foreign type.
            if (!(source is Curve))
                throw new System.InvalidOperationException();
            var tmp = source as Curve;
            CurveType = tmp.CurveType;
            // The snapshot taken before Clear keeps SetData(this) from emptying the list before it
            // is read back.
            var items = tmp.SplinePoints.ToArray();
            SplinePoints.Clear();
            SplinePoints.AddRange(items);
        }
        #endregion

        #region fields
        public DfRadiometry.CurveType CurveType;
        public List<DfrSplinePoint> SplinePoints;
        #endregion
    }
}
