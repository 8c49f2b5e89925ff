/*
 * Represents curves behind an abstract CSCurve: points, segments and polylines as CSPolyline, and
 * circles as CSCircle. Curves sort by MaterialIndex first, then by a subtype comparison, and mixed
 * subtypes are ordered by class name. Each subtype writes itself to a BinaryWriter and reports its
 * byte count. A polyline's first int is its point count; a circle's is the marker -100. Moves and
 * matrix transforms run through CSMatrixD in double precision and narrow back to 32-bit vectors.
 * Circle extents and box tests work on a closed ring of points from GetSamplePoints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NExtensions;
using NLib;

namespace ModelStudio.Graphics3D
{
    /// <summary>
    /// Line-segment, Polyline or Circle
    /// </summary>
    public abstract class CSCurve : IComparable, IComparable<CSCurve>
    {
        /// <summary>
        /// Returns the number of bytes written, which the shown subclasses keep equal to GetSize: 4
        /// plus 12 per point for a polyline, 32 for a circle.
        /// </summary>
        public abstract int Save(BinaryWriter writer);
        public abstract void TranslateBy(CSVector3 vtMove);
        public abstract void TransformBy(CSMatrixD mtTransform);
        public abstract int GetSize();
        /// <summary>
        /// Called by CompareTo only once material indices are equal; the shown overrides return 1
        /// for null and order different subtypes by class name.
        /// </summary>
        public abstract int CompareToInternal(CSCurve other);

        /// <summary>
        /// extDest is only extended, never cleared, so results from several curves accumulate; a
        /// null transform uses the curve's own coordinates.
        /// </summary>
        public abstract void CalculateExtents(CSExtents extDest, CSMatrixD mtTransform = null);

        public abstract bool IntersectBox(CSBox box);
        
        
        public CSCurve()
        {
            MaterialIndex = 0;
        }

        public virtual CSCurve Clone()
        {
            // Shallow copy; a subclass holding a reference-type field overrides this, as
            // CSPolyline does for its point list.
            return MemberwiseClone() as CSCurve;
        }

        public ushort MaterialIndex { get; set; }
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;
            CSCurve other = obj as CSCurve;
            // A null argument sorts this curve after it; a non-curve argument throws instead of
            // returning a sign.
            if (other == null) throw new Exception("Object is not a Curve!");
            return CompareTo(other);
        }

        public int CompareTo(CSCurve other)
        {
            if (other == null) 
                return 1;
            // Material index is the primary key, e.g. index 2 sorts before 5 whatever the
            // geometry; equal indexes fall through to the subtype comparison.
            if (MaterialIndex != other.MaterialIndex)
                return MaterialIndex <= other.MaterialIndex ? -1 : 1;
            return CompareToInternal(other);
        }
    }

    /// <summary>
    /// point, segment, or polyline multiple points
    /// </summary>
    public class CSPolyline : CSCurve, IComparable<CSPolyline>
    {
        /// <summary>
        /// Point order matters: comparison walks it pairwise and IntersectBox tests each
        /// consecutive pair as a segment.
        /// </summary>
        public List<CSVector3> Points;

        public CSPolyline()
        {
            Points = new List<CSVector3>();    
        }

        public CSPolyline(IEnumerable<CSVector3> points)
        {
            Points = points.ToList();    
        }

        public CSPolyline(CSVector3 ptStart, CSVector3 ptEnd)
        {
            Points = new List<CSVector3>(2);
            Points.Add(ptStart);
            Points.Add(ptEnd);
        }

        /// <summary>
        /// Reads exactly nPoints vectors with no count prefix, so the caller has already read the
        /// count that Save writes first.
        /// </summary>
        public CSPolyline(int nPoints, BinaryReader reader)
        {
            Points = new List<CSVector3>(nPoints);
            for (int k = 0; k < nPoints; k++)
            {
                Points.Add(new CSVector3(reader));
            }

            // A two-point polyline read from a stream stores its smaller endpoint first (by
            // CompareTo with fPointEps), so a segment saved in either direction loads and compares
            // the same; the other constructors keep the given order.
            if (Points.Count == 2)
            {
                if (Points[0].CompareTo(Points[1], NLib.CCSRealFloatExtensions.fPointEps) > 0)
                {
                    var tmp = Points[1];
                    Points[1] = Points[0];
                    Points[0] = tmp;
                }
            }
        }

        public override CSCurve Clone()
        {
            var res = MemberwiseClone() as CSPolyline;
            // A fresh list keeps point edits on the clone and on the original apart.
            res.Points = Points.ToList();
            return res;
        }
        
        public override int Save(BinaryWriter writer)
        {
            writer.Write(Points.Count);
            for (int k = 0; k < Points.Count; k++)
            {
                Points[k].Save(writer);
            }
            // 4 bytes for the count plus 12 per point; three points give 4 + 36 = 40.
            return 4 + 12 * Points.Count;
        }


        public override int GetSize()
        {
            return 4 + 12 * Points.Count;
        }


        public override void TranslateBy(CSVector3 vtMove)
        {
            for (int k = 0; k < Points.Count; k++) Points[k] = Points[k] + vtMove;
        }

        public override void TransformBy(CSMatrixD mtTransform)
        {
            for (int k = 0; k < Points.Count; k++) Points[k] = mtTransform.TransformPoint(Points[k]).To32BitVector();
        }

        public override int CompareToInternal(CSCurve other)
        {
            if (other == null) 
                return 1;
            CSPolyline otherPoly = other as CSPolyline;
            // A different subtype is ordered by class name, so a circle ("CSCircle") sorts before
            // a polyline ("CSPolyline") from either side.
            if (otherPoly == null) 
                return typeof(CSPolyline).Name.CompareTo(other.GetType().Name);
            // Fewer points sort first; equal counts are compared point by point with fPointEps,
            // and the first differing point decides.
            if (Points.Count != otherPoly.Points.Count)
                return Points.Count <= otherPoly.Points.Count ? -1 : 1;
            for (int k = 0; k < Points.Count; k++)
            {
                int n = Points[k].CompareTo(otherPoly.Points[k], NLib.CCSRealFloatExtensions.fPointEps);
                if (n != 0) return n;
            }
            return 0;            
        }

        public int CompareTo(CSPolyline other)
        {
            return CompareToInternal(other);
        }

        public override void CalculateExtents(CSExtents extDest, CSMatrixD mtTransform)
        {
            if (mtTransform == null)
            {
                foreach(var pt in Points)
                    extDest.AddPoint(pt);
            }
            else
            {
                foreach (var pt in Points)
                    extDest.AddPoint(mtTransform.TransformPoint(pt));
            }
        }
        
        
        /// <summary>
        /// Only segments whose own extents overlap the box extents are tested further. Fewer
        /// than two points always gives false.
        /// </summary>
        public override bool IntersectBox(CSBox box)
        {
            CSExtents boxExtent = box.GetExtents();
            // Walks consecutive point pairs as segments, running the cheap extents overlap check
            // before the exact box-segment test.
            for(int i = 0; i < Points.Count-1; i++)
            {
                CSVectorD3 ptBeg = Points[i];
                CSVectorD3 ptEnd = Points[i+1];
                if (boxExtent.IsIntersects(new CSExtents(ptBeg, ptEnd)))
                {
                    if (box.IntersectSegment(ptBeg, ptEnd))
                        return true;
                }
                
            }
            return false;
        }
        
        public override string ToString()
        {
            if (Points.Count == 1) 
                return string.Format("Point {0}", Points[0]);
            if (Points.Count == 2)
                return string.Format("LineSeg {0}{1}", Points[0], Points[1]);
            return string.Format("Polyline N={0}", Points.Count);
        }
    }    
    
    public class CSCircle : CSCurve, IComparable<CSCircle>
    {
        /// <summary>
        /// Written as the first int of a saved circle, in the slot where a polyline writes its
        /// point count.
        /// </summary>
        public const int TYPE = -100;
        /// <summary>
        /// Center 12 + normal 12 + radius 4 bytes; Save and GetSize also count the 4-byte TYPE
        /// marker, giving 32.
        /// </summary>
        public const int SIZE = 28;

        public CSVector3 ptCenter;
        public CSVector3 vtNormal;
        public float fRadius;

        public CSCircle()
        {}
        
        public CSCircle(BinaryReader reader)
        {
            // Reads the fields in Save's order but not the TYPE marker, so the stream is expected
            // to sit just after it.
            ptCenter = new CSVector3(reader);
            vtNormal = new CSVector3(reader);
            fRadius = reader.ReadSingle();
        }

        public override int Save(BinaryWriter writer)
        {
            writer.Write(TYPE);
            ptCenter.Save(writer);
            vtNormal.Save(writer);
            writer.Write(fRadius);
            return 32;
        }

        public override int GetSize()
        {
            return 32;
        }

        public override void TranslateBy(CSVector3 vtMove)
        {
            ptCenter += vtMove;
        }

        public override void TransformBy(CSMatrixD mtTransform)
        {
            ptCenter = mtTransform.TransformPoint(ptCenter).To32BitVector();
            // The radius is scaled along an in-plane direction and the normal is renormalized.
            CSVector3 vtU, vtV;
            vtNormal.GenerateComplementBasisOnUnit(out vtU, out vtV);
            // Only one in-plane direction is measured, so the result stays a circle even when the
            // matrix scales unevenly.
            fRadius = (float)mtTransform.TransformVector(vtU * fRadius).Length();
            vtNormal = mtTransform.TransformVector(vtNormal).To32BitVector();
            vtNormal.Normalize();
        }
        
        /// <summary>
        /// sample points for visual representation
        /// </summary>
        public CSVector3[] GetSamplePoints(int nPointsCount = 0)
        {
            // Automatic count: radius 50 gives 3 * 3 = 9 points, radius 600 gives (3 + 1 + 1) * 3
            // = 15, radius 1200 gives (3 + 1 + 2) * 3 = 18.
            if (nPointsCount <= 0)
            {
                nPointsCount = 3;   //so very small circle is actually triangle
                if (fRadius > 100) nPointsCount++;  //if it is medium 
                nPointsCount += (int) (fRadius/500);     //+ 1 for every next 500 mm radius 
                nPointsCount *= 3;

            }

            // A normal whose length is off 1 by more than 1e-5, or a radius below 0.001, yields an
            // empty array, so extents gain nothing and IntersectBox returns false.
            if (Math.Abs(vtNormal.Length() - 1) > 0.00001 || fRadius < 0.001) return new CSVector3[0];
            CSVector3 vX, vY;
            vtNormal.GenerateComplementBasisOnUnit(out vX, out vY);
            vX *= fRadius;
            vY *= fRadius;
            var result = new CSVector3[nPointsCount];
            // The step divides by count - 1, so the last sample lands at 2π, back on the first up
            // to rounding, closing the ring; 9 points give 8 distinct vertices.
            float d = (float)(2*Math.PI / (nPointsCount - 1));
            for (int n = 0; n < nPointsCount; n++)
            {
                float a = d*n;
                result[n] = ptCenter + vX * (float) Math.Cos(a) + vY*(float) Math.Sin(a);
            }
            return result;
        }

        /// <summary>
        /// calculate if circle is intersecting box
        /// usually used for clipping
        /// </summary>
        public override bool IntersectBox(CSBox box)
        {
            var boxExtent = box.GetExtents();
            var pts = GetSamplePoints();
            for (int n = 0; n < pts.Length; n++)
            {
                CSVectorD3 ptBeg = pts[n];
                // The modulo pairs the last sample with the first; since those coincide, that
                // final segment has about zero length.
                CSVectorD3 ptEnd = pts[(n + 1) % pts.Length];
                if (boxExtent.IsIntersects(new CSExtents(ptBeg, ptEnd)))
                {
                    if (box.IntersectSegment(ptBeg, ptEnd))
                        return true;
                }

            }
            return false;
        }
        
        public override void CalculateExtents(CSExtents extDest, CSMatrixD mtTransform)
        {
            if (mtTransform == null)
            {
                // Extents come from the samples, so they can be slightly smaller than the true
                // circle's bounds.
                foreach (var pt in GetSamplePoints())
                    extDest.AddPoint(pt);
            }
            else
            {
                foreach (var pt in GetSamplePoints())
                    extDest.AddPoint(mtTransform.TransformPoint(pt));
            }
        }        
        
        
        public override int CompareToInternal(CSCurve other)
        {
            if (other == null)
                return 1;
            CSCircle otherCir = other as CSCircle;
            if (otherCir == null)
                return typeof(CSCircle).Name.CompareTo(other.GetType().Name);
            // Radius is the first key, compared with fPointEps; then the center with fPointEps,
            // then the normal with the tighter 1e-6.
            if (fRadius.RealNotEquals(otherCir.fRadius, NLib.CCSRealFloatExtensions.fPointEps))
                return fRadius > otherCir.fRadius ? 1 : -1;

            int n = ptCenter.CompareTo(otherCir.ptCenter, NLib.CCSRealFloatExtensions.fPointEps);
            if (n != 0) return n;

            n = vtNormal.CompareTo(otherCir.vtNormal, 1e-6f);
            if (n != 0) return n;
            return 0;
        }
        
        public int CompareTo(CSCircle other)
        {
            return CompareToInternal(other);
        }

        public override string ToString()
        {
            return String.Format("Circle C={0} N={1} R={2:0.000}", ptCenter.ToString(), vtNormal.ToString(), fRadius);
        }

    }
    

}
