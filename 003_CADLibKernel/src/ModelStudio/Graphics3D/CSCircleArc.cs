/*
 * Represents a circular arc as a center, two axis vectors and a sweep angle, and carries out the
 * curve operations: binary save, move, transform, box test, extents and ordering. Arc points are
 * center + U·cos(t) + V·sin(t) for t from 0 to the absolute sweep. GetSamplePoints turns this into
 * a polyline, which IntersectBox and CalculateExtents both use. The reader constructor expects the
 * type tag to be consumed already, while Save writes the tag itself.
 */
using NLib;
namespace ModelStudio.Graphics3D
{
    using System;
    using System.IO;
    using Convert = System.Convert;

    public class CSCircleArc : CSCurve, IComparable<CSCircleArc>
    {
        #region Data

        /// <summary>
        /// CSCurves reads this tag before the record and picks this class for -101, while -100
        /// selects CSCircle and positive tags go to CSPolyline.
        /// </summary>
        public const int TYPE = -101;
        public const int SIZE = 40; // bytes

        public CSVector3 ptCenter;
        public CSVector3 vtUAxis;
        public CSVector3 vtVAxis;
        public float fArcAngle;

        #endregion

        #region Ctor

        /// <summary>
        /// Default constructor. Sets all data members to default values.
        /// </summary>
        /// <exclude/>
        public CSCircleArc()
        {
        }

        /// <summary>
        /// Constuctor
        /// </summary>
        /// <remarks>
        /// <para>
        /// Reads all data from input stream, constructs and sets all properties.
        /// </para>
        /// </remarks>
        /// <exclude/>
        public CSCircleArc(BinaryReader reader)
        {
            // Field order must match Save: center, U axis, V axis, then the angle.
            ptCenter = new CSVector3(reader);
            vtUAxis = new CSVector3(reader);
            vtVAxis = new CSVector3(reader);
            fArcAngle = reader.ReadSingle();
        }
        #endregion

        #region Save To Stream
        /// <summary>
        /// Saves curve and its proparties to binary file
        /// </summary>
        /// <param name="writer"></param>
        public override int Save(BinaryWriter writer)
        {
            writer.Write(TYPE);
            ptCenter.Save(writer);
            vtUAxis.Save(writer);
            vtVAxis.Save(writer);
            writer.Write(fArcAngle);
            // The 4-byte tag plus three 12-byte vectors plus a 4-byte float, the same sum GetSize
            // returns.
            return 44;
        }

        /// <summary>
        /// Size in bytes of CSCircleArc in binary file
        /// </summary>
        public override int GetSize()
        {
            return (4 + 12 * 3 + 4);
        }
        #endregion

        public override void TranslateBy(CSVector3 vtMove)
        {
            // Only the center moves; the axes are offsets from it and keep their value.
            ptCenter += vtMove;
        }

        public override void TransformBy(CSMatrixD mtTransform)
        {
            ptCenter = mtTransform.TransformPoint(ptCenter).To32BitVector();
            vtUAxis = mtTransform.TransformVector(vtUAxis).To32BitVector();
            vtVAxis = mtTransform.TransformVector(vtVAxis).To32BitVector();
        }
        
        public CSVector3[] GetSamplePoints(int nPointsCount = 0)
        {
			// With no count given, the count grows with the U axis length. For example, length 50
			// gives 3*3 = 9 points, 250 gives (3+1)*3 = 12, and 1200 gives (3+1+2)*3 = 18.
			if (nPointsCount <= 0)
			{
				float fLength = vtUAxis.Length();

                nPointsCount = 3;
                if (fLength > 100.0f)
                    nPointsCount++;

                nPointsCount += (int)(fLength / 500);
                nPointsCount *= 3;
			}
            CSVector3[] arrPoints = new CSVector3[nPointsCount];
            // angle increment
            float fAngleInc = Math.Abs(fArcAngle) / (nPointsCount - 1);
            // calculate points
            for (int i = 0; i < nPointsCount; i++)
            {
                // The sign of fArcAngle is dropped. With a sweep of π/2 and 12 points the step is
                // π/2/11, so the last point lands on center + V.
                float fAngle = fAngleInc * i;
                arrPoints[i] = ptCenter + vtUAxis * (float)Math.Cos(fAngle) + vtVAxis * (float)Math.Sin(fAngle);
            }
            return arrPoints;
        }

        /// <summary>
        /// Tests the arc as a polyline through its sample points. A segment is tested exactly when
        /// its own extents overlap the box extents.
        /// </summary>
        public override bool IntersectBox(CSBox box)
        {
            // Consecutive samples form segments, and the cheap extents overlap runs first, so
            // IntersectSegment is called only on segments that could touch the box.
            CSExtents extDest = box.GetExtents();
            CSVector3[] arrSamplePoints = GetSamplePoints();
            for (int i = 0; i < arrSamplePoints.Length - 1; i++)
            {
                CSVectorD3 ptA = arrSamplePoints[i];
                CSVectorD3 ptB = arrSamplePoints[i + 1];
                if (extDest.IsIntersects(new CSExtents(ptA, ptB)) && box.IntersectSegment(ptA, ptB))
                    return true;
            }
            return false;
        }

        public override void CalculateExtents(CSExtents extDest, CSMatrixD mtTransform)
        {
            if (mtTransform == null)
            {
                // The samples all lie on the arc, so between samples the box can fall slightly
                // inside the arc's true bounds.
                foreach (CSVector3 vtPoint in GetSamplePoints())
                    extDest.AddPoint(vtPoint);
            }
            else
            {
                foreach (CSVector3 vtPoint in GetSamplePoints())
                    extDest.AddPoint(mtTransform.TransformPoint(vtPoint));
            }
        }

        public override int CompareToInternal(CSCurve other)
        {
            // A null sorts first, a different curve type orders by class name, and arcs compare by
            // angle, center, U and V in turn, each within a tolerance.
            if (other == null)
                return 1;
            CSCircleArc other_circle_arc = other as CSCircleArc;
            if (other_circle_arc == null)
                return typeof(CSCircleArc).Name.CompareTo(other.GetType().Name);
            
            if (fArcAngle.RealNotEquals(other_circle_arc.fArcAngle, 0.00001f))
                return fArcAngle > other_circle_arc.fArcAngle ? 1 : -1;

            int nCompare = ptCenter.CompareTo(other_circle_arc.ptCenter, CCSRealFloatExtensions.fPointEps);
            if (nCompare != 0)
                return nCompare;

            nCompare = vtUAxis.CompareTo(other_circle_arc.vtUAxis, 0.00001f);
            if (nCompare != 0)
                return nCompare;

            nCompare = vtVAxis.CompareTo(other_circle_arc.vtVAxis, 0.00001f);
            if (nCompare != 0)
                return nCompare;

            return 0;
        }

        public int CompareTo(CSCircleArc other)
        {
            return CompareToInternal(other);
        }

        public override string ToString()
        {
            return string.Format("CircleArc C={0} U={1} V={2} R={3:0.000}", ptCenter, vtUAxis, vtVAxis, fArcAngle);
        }
    }
}
