/*
 * Provides two bounding volumes. CSExtents is an axis-aligned box held as a min and a max corner;
 * it starts in an inverted empty state and grows through AddPoint and AddExtents. CSBox is an
 * oriented box given by a corner Origin, three axes and the Length, Width and Height measured
 * along them. CSBox.GetExtents feeds its eight vertices through CSExtents.AddPoint, and
 * CSBox(CSExtents) converts back the other way. CSBox answers overlap queries with separating-axis
 * tests against triangles, segments and other boxes, and hands mesh and curve tests to those
 * objects.
 */
using System;

namespace ModelStudio.Graphics3D
{
    /// <summary>
    /// AxisAligneBoundingBox
    ///
    /// </summary>
    public class CSExtents : IEquatable<CSExtents>, IComparable<CSExtents>
    {
       /// <summary>
       /// On an empty box every component is double.MaxValue, so the first AddPoint replaces all
       /// three.
       /// </summary>
       public CSVectorD3    MinPoint; // minimal box point
       public CSVectorD3    MaxPoint; // maximal box point

       #region Constructors

       // Constructs new box
       public CSExtents()
       {
            // The inverted start marks an empty box: any first point wins both comparisons in
            // AddPoint, and IsSet reads false until something is added.
            MinPoint = new CSVectorD3(double.MaxValue, double.MaxValue, double.MaxValue);
            MaxPoint = new CSVectorD3(double.MinValue, double.MinValue, double.MinValue);
       }
       /// <summary>
       /// Sorts the two corners per axis, so pt1 (3,0,5) and pt2 (1,4,2) give MinPoint (1,0,2) and
       /// MaxPoint (3,4,5).
       /// </summary>
       public CSExtents(CSVectorD3 pt1, CSVectorD3 pt2)
       {
            MinPoint = new CSVectorD3(double.MaxValue, double.MaxValue, double.MaxValue);
            MaxPoint = new CSVectorD3(double.MinValue, double.MinValue, double.MinValue);
            AddPoint(pt1);
            AddPoint(pt2);
       }
       // Copy constructor
       public CSExtents(CSExtents sour)
       {
            this.MinPoint = sour.MinPoint;
            this.MaxPoint = sour.MaxPoint;
       }

       /// <summary>
       /// Returns to the empty state so the box can be rebuilt from fresh points; SetSize relies on
       /// this.
       /// </summary>
       public void Reset()
       {
            MinPoint = new CSVectorD3(double.MaxValue, double.MaxValue, double.MaxValue);
            MaxPoint = new CSVectorD3(double.MinValue, double.MinValue, double.MinValue);
       }

       // Middle point of box
       public CSVectorD3   MiddlePoint
       {
            // Steps half the size back from the max corner; min (0,0,0) and max (4,2,6) give size
            // (4,2,6) and middle (2,1,3).
            get { return MaxPoint - Size / 2.0;}
       }

       // The size of box
       public CSVectorD3   Size
       {
            get { return MaxPoint - MinPoint; }
       }

        // Check - is created by user (else extents are having invalid values)
        public bool IsSet
        {
            // Only x is tested because AddPoint with any finite point lowers all three minima
            // together.
            get { return MinPoint.x < double.MaxValue; }
        }

        #endregion

        #region Configuration

        // Add point to box
        public void AddPoint(CSVectorD3 point)
        {
            // Each axis widens independently; a point already inside, or added twice, leaves the
            // box unchanged.
            if (MinPoint.x > point.x)      MinPoint.x = point.x;
            if (MinPoint.y > point.y)      MinPoint.y = point.y;
            if (MinPoint.z > point.z)      MinPoint.z = point.z;
            if (MaxPoint.x < point.x)      MaxPoint.x = point.x;
            if (MaxPoint.y < point.y)      MaxPoint.y = point.y;
            if (MaxPoint.z < point.z)      MaxPoint.z = point.z;
        }
        // Add other extents to box
        public void  AddExtents(CSExtents other)
        {
            // Merges by taking per-axis minima and maxima; merging an empty extents changes
            // nothing because its corners lose every comparison.
            if (MinPoint.x > other.MinPoint.x)      MinPoint.x = other.MinPoint.x;
            if (MinPoint.y > other.MinPoint.y)      MinPoint.y = other.MinPoint.y;
            if (MinPoint.z > other.MinPoint.z)      MinPoint.z = other.MinPoint.z;
            if (MaxPoint.x < other.MaxPoint.x)      MaxPoint.x = other.MaxPoint.x;
            if (MaxPoint.y < other.MaxPoint.y)      MaxPoint.y = other.MaxPoint.y;
            if (MaxPoint.z < other.MaxPoint.z)      MaxPoint.z = other.MaxPoint.z;
        }
        // Apply transformation to extents/cancel transformation - multiply by inverted transformation
        public void  TransformBy(CSMatrixD mtTransform)
        {
            // Only the two stored corners are mapped through the matrix; the other six corners are
            // not visited and the results are not re-sorted.
            MinPoint = mtTransform.TransformPoint(MinPoint);
            MaxPoint = mtTransform.TransformPoint(MaxPoint);
       }
        // Set new size for extents
        public void  SetSize(CSVectorD3 vtSize)
        {
            // An empty box has no middle, so it is left empty.
            if ( ! IsSet) return;
            CSVectorD3 ptMid = MiddlePoint;
            Reset();
            // vtSize is applied on both sides of the middle, so it acts as a half-size: middle
            // (2,1,3) with vtSize (1,1,1) gives min (1,0,2) and max (3,2,4). Rebuilding through
            // Reset and AddPoint keeps min and max sorted even when vtSize has negative
            // components.
            AddPoint(ptMid + vtSize);
            AddPoint(ptMid - vtSize);
        }

        #endregion

        #region Calculations

        // Get extents point by index
        public void  GetExtentsPoint(int nPoint, out CSVectorD3 point)
        {
            // Indices 0-3 walk the face at minimum y and 4-7 the face at maximum y.
            // CSBox.GetVertex uses the same numbering, so for an axis-aligned box with Origin at
            // the min corner the two agree point for point. Any other index yields a
            // default-constructed vector.
            switch(nPoint)
            {
                 case 0: point = new CSVectorD3( MinPoint.x, MinPoint.y, MinPoint.z); break;
                 case 1: point = new CSVectorD3( MinPoint.x, MinPoint.y, MaxPoint.z); break;
                 case 2: point = new CSVectorD3( MaxPoint.x, MinPoint.y, MaxPoint.z); break;
                 case 3: point = new CSVectorD3( MaxPoint.x, MinPoint.y, MinPoint.z); break;
                 case 4: point = new CSVectorD3( MaxPoint.x, MaxPoint.y, MinPoint.z); break;
                 case 5: point = new CSVectorD3( MinPoint.x, MaxPoint.y, MinPoint.z); break;
                 case 6: point = new CSVectorD3( MinPoint.x, MaxPoint.y, MaxPoint.z); break;
                 case 7: point = new CSVectorD3( MaxPoint.x, MaxPoint.y, MaxPoint.z); break;
                 default: point = new CSVectorD3(); break;
            }
        }

        // Check if extents intersects/contains point
        public bool  IsIntersects(CSVectorD3 point)
        {
            // Bounds are inclusive, so a point lying on a face counts as inside; an empty box
            // contains no finite point.
            return    point.x >= MinPoint.x   &&   point.x <= MaxPoint.x
                   && point.y >= MinPoint.y   &&   point.y <= MaxPoint.y
                   && point.z >= MinPoint.z   &&   point.z <= MaxPoint.z;
        }

        // Check if extents intersects/contains another extents
        public bool  IsIntersects(CSVectorD3 ptMinOther, CSVectorD3 ptMaxOther)
        {
            // Two intervals overlap on an axis when each starts no later than the other ends, so
            // boxes that only touch along a face still count as intersecting.
            return    ptMinOther.x <= MaxPoint.x   &&   ptMaxOther.x >= MinPoint.x
                   && ptMinOther.y <= MaxPoint.y   &&   ptMaxOther.y >= MinPoint.y
                   && ptMinOther.z <= MaxPoint.z   &&   ptMaxOther.z >= MinPoint.z;
        }
        // Check if extents intersects/contains another extents
        public bool  IsIntersects(CSExtents extOther)
        {
            return extOther.MinPoint.x <= MaxPoint.x   &&   extOther.MaxPoint.x >= MinPoint.x
                && extOther.MinPoint.y <= MaxPoint.y   &&   extOther.MaxPoint.y >= MinPoint.y
                && extOther.MinPoint.z <= MaxPoint.z   &&   extOther.MaxPoint.z >= MinPoint.z;
        }
        // Check if other extents totally inside extents
        public bool IsOtherInside(CSExtents extOther)
        {
            return extOther.MaxPoint.x < MaxPoint.x && extOther.MinPoint.x >= MinPoint.x
                && extOther.MaxPoint.y < MaxPoint.y && extOther.MinPoint.y >= MinPoint.y
                && extOther.MaxPoint.z < MaxPoint.z && extOther.MinPoint.z >= MinPoint.z;
        }

        /// <summary>
        /// On each axis the gap is zero when the intervals overlap, otherwise the space between the
        /// nearer faces. Returning the square skips a square root and still orders distances
        /// correctly.
        /// </summary>
        public double FindMinDistanceSqr(CSExtents extOther)
        {
            double distX = 0.0;
            if (MaxPoint.x < extOther.MinPoint.x)
                distX = extOther.MinPoint.x - MaxPoint.x; 
            else if (MinPoint.x > extOther.MaxPoint.x)
                distX = MinPoint.x - extOther.MaxPoint.x;
            double distY = 0.0;
            if (MaxPoint.y < extOther.MinPoint.y)
                distY = extOther.MinPoint.y - MaxPoint.y; 
            else if (MinPoint.y > extOther.MaxPoint.y)
                distY = MinPoint.y - extOther.MaxPoint.y;
            double distZ = 0.0;
            if (MaxPoint.z < extOther.MinPoint.z)
                distZ = extOther.MinPoint.z - MaxPoint.z; 
            else if (MinPoint.z > extOther.MaxPoint.z)
                distZ = MinPoint.z - extOther.MaxPoint.z;
            return distX * distX + distY * distY + distZ * distZ;
        }
        /// <summary>
        /// Uses the same per-axis gaps for a point: box (0,0,0)-(1,1,1) and point (4,5,0.5) give
        /// gaps 3, 4 and 0, so the result is 25.
        /// </summary>
        public double FindMinDistanceSqr(CSVectorD3 point)
        {
            double distX = 0.0;
            if (MaxPoint.x < point.x)
                distX = point.x - MaxPoint.x;
            else if (MinPoint.x > point.x)
                distX = MinPoint.x - point.x;
            double distY = 0.0;
            if (MaxPoint.y < point.y)
                distY = point.y - MaxPoint.y;
            else if (MinPoint.y > point.y)
                distY = MinPoint.y - point.y;
            double distZ = 0.0;
            if (MaxPoint.z < point.z)
                distZ = point.z - MaxPoint.z;
            else if (MinPoint.z > point.z)
                distZ = MinPoint.z - point.z;
            return distX * distX + distY * distY + distZ * distZ;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("[{0}-{1}]", MinPoint, MaxPoint);
        }

        #region IEquatable<CSExtents> Members

        // Check for equal to another extents
        public bool Equals(CSExtents other)
        {
            // Equality is tolerance-based, so corners that differ by less than the default epsilon
            // still compare equal.
            return CompareTo(other) == 0;
        }

        /// <summary>
        /// Compare extents
        /// </summary>
        /// <param name="other">Other extents</param>
        /// <returns>0 - equal, -1 - less, 1 - greater</returns>
        public int CompareTo(CSExtents other)
        {
            // Default tolerance is 1e-6, passed as a float.
            return CompareTo(other, (float)1.0e-6);
        }
        public int CompareTo(CSExtents other, float fEps)
        {
            // Comparison is lexicographic: the minimum corners decide first, the maximum corners
            // only break a tie, and CSVectorD3.CompareTo applies fEps.
            int cmp = MinPoint.CompareTo(other.MinPoint, fEps);
            if (cmp != 0)
                        return cmp;
            return MaxPoint.CompareTo(other.MaxPoint, fEps);
         }

        #endregion
    }
    /// <summary>
    /// Orientied Bounding box
    /// </summary>
    public class CSBox : IEquatable<CSBox>, IComparable<CSBox>
    {
        #region Fields

        /// <summary>
        /// GetVertex(0) returns this corner, and Center and every other vertex are offsets from it.
        /// Center, GetVertex and the projections scale the axes by the sizes directly, so the axes
        /// are expected to have unit length.
        /// </summary>
        public CSVectorD3 Origin;     // origin point of box
        public CSVectorD3 AxisX;      // axis of box X-direction
        public CSVectorD3 AxisY;      // axis of box Y-direction
        public CSVectorD3 AxisZ;      // axis of box Z-direction

        #endregion

        #region Constructors

        public CSBox()
        {
            // Starts aligned with the world axes; the auto-property sizes stay 0 until set.
            AxisX = CSVectorD3.AxisX;
            AxisY = CSVectorD3.AxisY;
            AxisZ = CSVectorD3.AxisZ;
        }

        /// <summary>
        /// Copy constructor: create stable copy of box
        /// </summary>
        /// <param name="sour">Source box</param>
        public CSBox(CSBox sour)
        {
            Origin = sour.Origin;
            AxisX = sour.AxisX;
            AxisY = sour.AxisY;
            AxisZ = sour.AxisZ;
            Length = sour.Length;
            Width = sour.Width;
            Height = sour.Height;
        }

        public CSBox(double ptOriginX, double ptOriginY, double ptOriginZ,
                     double vtXx, double vtXy, double vtXz,
                     double vtYx, double vtYy, double vtYz,
                     double vtZx, double vtZy, double vtZz)
        {
            // The axis arguments may carry the box's size. Each one is normalized, and the value
            // Normalize returns becomes Length, Width or Height, so passing edge vectors sizes the
            // box.
            Origin = new CSVectorD3(ptOriginX, ptOriginY, ptOriginZ);
            AxisX = new CSVectorD3(vtXx, vtXy, vtXz);
            AxisY = new CSVectorD3(vtYx, vtYy, vtYz);
            AxisZ = new CSVectorD3(vtZx, vtZy, vtZz);
            Length = AxisX.Normalize();
            Width = AxisY.Normalize();
            Height = AxisZ.Normalize();
        }
        /// <summary>
        /// Useful before TransformBy, which changes the box in place.
        /// </summary>
        public CSBox Clone()
        {
            return new CSBox(this);
        }

        public CSBox(CSExtents extents)
        {
            AxisX = CSVectorD3.AxisX;
            AxisY = CSVectorD3.AxisY;
            AxisZ = CSVectorD3.AxisZ;
            // Origin becomes the minimum corner and the sizes become the spans; min (1,0,2) and
            // max (3,4,5) give Length 2, Width 4 and Height 3.
            Origin = extents.MinPoint;
            Length = extents.MaxPoint.x - extents.MinPoint.x;
            Width = extents.MaxPoint.y - extents.MinPoint.y;
            Height = extents.MaxPoint.z - extents.MinPoint.z;
        }
        #endregion
        #region Properties
        public double Length { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        #endregion
        #region IEquatable<CSBox> Members

        // Check for equal to another box
        public bool Equals(CSBox other)
        {
            return CompareTo(other, (float)1.0e-6) == 0;
        }

        /// <summary>
        /// Compare boxes
        /// </summary>
        /// <param name="other">Other box</param>
        /// <returns>0 - equal, -1 - less, 1 - greater</returns>
        public int CompareTo(CSBox other)
        {
            return CompareTo(other, (float)1.0e-6);
        }
        public int CompareTo(CSBox other, float fEps)
        {
            // Keys are compared in order: origin, then Length, Width and Height with the fEps
            // tolerance, then the three axes. A size difference within fEps, such as 2.0 against
            // 2.0000005, falls through to the next key.
            int cmp = Origin.CompareTo(other.Origin, fEps);
            if (cmp != 0)
                return cmp;
            if (Math.Abs(Length - other.Length) > fEps)
                return Length > other.Length ? 1 : -1;
            if (Math.Abs(Width - other.Width) > fEps)
                return Width > other.Width ? 1 : -1;
            if (Math.Abs(Height - other.Height) > fEps)
                return Height > other.Height ? 1 : -1;
            cmp = AxisX.CompareTo(other.AxisX, fEps);
            if (cmp != 0)
                return cmp;
            cmp = AxisY.CompareTo(other.AxisY, fEps);
            if (cmp != 0)
                return cmp;
            cmp = AxisZ.CompareTo(other.AxisZ, fEps);
            if (cmp != 0)
                return cmp;
            return 0;
        }

        #endregion

        #region Calculations

        // Get box projection onto axis
        private static void GetBoxAxisProjection(ref CSVectorD3 vtAxis, CSBox box, 
                                                  ref CSVectorD3 szBoxExtent, ref CSVectorD3 ptBoxCenter,
                                                  out double fMinRes, out double fMaxRes)
        {
            // Projects the box as its center projection plus or minus the sum of each half-extent
            // times the absolute dot product of vtAxis with that box axis. vtAxis need not be unit
            // length because the triangle is projected with the same vector. Half-extents (1,2,3)
            // centered at the origin, with vtAxis equal to the box X axis, give [-1, 1].
            double fCenter = vtAxis.Dot(ptBoxCenter);
            double fRadius = Math.Abs(szBoxExtent.x * vtAxis.Dot(box.AxisX))
                            + Math.Abs(szBoxExtent.y * vtAxis.Dot(box.AxisY))
                            + Math.Abs(szBoxExtent.z * vtAxis.Dot(box.AxisZ));
            fMinRes = fCenter - fRadius;
            fMaxRes = fCenter + fRadius;
        }

        // Get triangle projection onto axis
        private static void GetTriangleAxisProjection(ref CSVectorD3 vtAxis, ref CSVectorD3 pt1, 
                                                       ref CSVectorD3 pt2, ref CSVectorD3 pt3,
                                                       out double fMinRes, out double fMaxRes)
        {
            // The else-if is enough: min and max start equal, so no later projection can be both
            // below the current min and above the current max.
            double[] mdProj = new double[] {vtAxis.Dot(pt1), vtAxis.Dot(pt2), vtAxis.Dot(pt3)};
            fMinRes = mdProj[0]; 
            fMaxRes = fMinRes;
            if (mdProj[1] < fMinRes)
                fMinRes = mdProj[1];
            else if (mdProj[1] > fMaxRes) 
                fMaxRes = mdProj[1];
            if (mdProj[2] < fMinRes)
                fMinRes = mdProj[2];
            else if (mdProj[2] > fMaxRes) 
                fMaxRes = mdProj[2];
        }
        // Check if box intersects mesh
        public bool IntersectMesh(CSMesh mesh)
        {
            return mesh.IntersectBox(this);
        }
        // Check if box intersects curve
        public bool IntersectCurve(CSCurve curve)
        {
            return curve.IntersectBox(this);
        }
        // Check if box intersects triangle
        public bool IntersectTriangle(CSVectorD3 pt1, CSVectorD3 pt2, CSVectorD3 pt3)
        {
            double fAxisProjMin, fAxisProjMax;
            double fOtherAxisProjMin, fOtherAxisProjMax;
            CSVectorD3 vtAxis;
            CSVectorD3[] vtBoxEdges = new CSVectorD3[3];
            // These half-extents and this center feed every box projection below.
            CSVectorD3 szExtent = new CSVectorD3(Length / 2.0, Width / 2.0, Height / 2.0);
            CSVectorD3 ptCenter = Center;

            vtBoxEdges[0] = pt2 - pt1;
            vtBoxEdges[1] = pt3 - pt1;
            // The first candidate axis is the triangle normal. All three vertices project to the
            // same value on it, so the triangle's interval is the single number pt1·normal. A
            // degenerate triangle gives a zero normal, and this test then cannot reject.
            vtAxis = vtBoxEdges[0].Cross(vtBoxEdges[1]);
            fAxisProjMin = vtAxis.Dot(pt1);
            fAxisProjMax = fAxisProjMin;
            GetBoxAxisProjection(ref vtAxis, this, ref szExtent, ref ptCenter,
                                 out fOtherAxisProjMin, out fOtherAxisProjMax);
            // A gap on any axis proves separation and ends the test early.
            if (fOtherAxisProjMax < fAxisProjMin || fAxisProjMax < fOtherAxisProjMin)
                return false;

            // Next come the box's three face axes. Along its own axis i the box spans its center
            // projection plus or minus the i-th half-extent, so no general box projection is
            // needed.
            for (var i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0: vtAxis = AxisX; break;
                    case 1: vtAxis = AxisY; break;
                    default: vtAxis = AxisZ; break;
                }
                GetTriangleAxisProjection(ref vtAxis, ref pt1, ref pt2, ref pt3,
                                          out fAxisProjMin, out fAxisProjMax);
                double fDiff = vtAxis.Dot(Center);
                fOtherAxisProjMin = fDiff - szExtent[i];
                fOtherAxisProjMax = fDiff + szExtent[i];
                if (fOtherAxisProjMax < fAxisProjMin || fAxisProjMax < fOtherAxisProjMin)
                    return false;
            }

            // The third triangle edge, pt3 - pt2, completes the set for the nine edge-cross-axis
            // tests.
            vtBoxEdges[2] = vtBoxEdges[1] - vtBoxEdges[0];
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 3; j++)
                {
                    switch (j)
                    {
                        // Each triangle edge is crossed with each box axis. A parallel pair gives
                        // a zero axis, which projects both shapes to 0 and so cannot separate
                        // them.
                        case 0: vtAxis = vtBoxEdges[i].Cross(AxisX); break;
                        case 1: vtAxis = vtBoxEdges[i].Cross(AxisY); break;
                        default: vtAxis = vtBoxEdges[i].Cross(AxisZ); break;
                    }
                    GetTriangleAxisProjection(ref vtAxis, ref pt1, ref pt2, ref pt3,
                                              out fAxisProjMin, out fAxisProjMax);
                    GetBoxAxisProjection(ref vtAxis, this, ref szExtent, ref ptCenter,
                                         out fOtherAxisProjMin, out fOtherAxisProjMax);
                    if (fOtherAxisProjMax < fAxisProjMin || fAxisProjMax < fOtherAxisProjMin)
                        return false;
                }
            }

            // None of the 13 axes tried separated the shapes (normal, 3 face axes, 9 cross axes),
            // so they overlap.
            return true;
        }

        /// <summary>
        /// Separating-axis test of a segment against the box, with the segment written as a
        /// midpoint, a unit direction and a half-length.
        /// </summary>
        public bool IntersectSegment(CSVectorD3 pt1, CSVectorD3 pt2)
        {
            double[] fEa = new double[3];
            double[] fEb = new double[3];
            double[] fEc = new double[3];

            CSVectorD3 ptPt = (pt1 + pt2) / 2.0;
            CSVectorD3 vtD = pt2 - pt1; 
            // Normalize turns vtD into the unit direction, and half its returned length is the
            // segment's half-length. For example, pt1 (0,0,0) and pt2 (4,0,0) give midpoint
            // (2,0,0), direction (1,0,0) and half-length 2.
            double fD = vtD.Normalize() / 2.0;
            CSVectorD3 szBoxExtent = new CSVectorD3(Length / 2.0, Width / 2.0, Height / 2.0);

            CSVectorD3 vtDiff = ptPt - Center;

            // On each box axis the segment reaches fD·|d·axis| either side of its midpoint. It
            // misses when the center offset exceeds the box half-extent plus that reach.
            fEa[0] = Math.Abs(vtD.Dot(AxisX));
            fEb[0] = Math.Abs( vtDiff.Dot(AxisX));
            double fEs = szBoxExtent.x + fD * fEa[0];
            if (fEb[0] > fEs)
                return false;

            fEa[1] = Math.Abs(vtD.Dot(AxisY));
            fEb[1] = Math.Abs( vtDiff.Dot(AxisY));
            fEs = szBoxExtent.y + fD * fEa[1];
            if (fEb[1] > fEs)
                return false;

            fEa[2] = Math.Abs(vtD.Dot(AxisZ));
            fEb[2] = Math.Abs( vtDiff.Dot(AxisZ));
            fEs = szBoxExtent.z + fD * fEa[2];
            if (fEb[2] > fEs)
                return false;

            // The remaining axes are d crossed with each box axis. The segment projects to a
            // single point on them, so the right side holds only the box radius, built from the
            // stored fEa values.
            CSVectorD3 vtE = vtD.Cross(vtDiff);
            fEc[0] = Math.Abs(vtE.Dot(AxisX));
            fEs = szBoxExtent.y * fEa[2] + szBoxExtent.z * fEa[1];
            if (fEc[0] > fEs)
                return false;

            fEc[1] = Math.Abs(vtE.Dot(AxisY));
            fEs = szBoxExtent.x * fEa[2] + szBoxExtent.z * fEa[0];
            if (fEc[1] > fEs)
                return false;

            fEc[2] = Math.Abs(vtE.Dot(AxisZ));
            fEs = szBoxExtent.x * fEa[1] + szBoxExtent.y * fEa[0];
            if (fEc[2] > fEs)
                return false;

            // All six axes passed, so the segment touches the box.
            return true;
        }
        #endregion
        // Box center
        public CSVectorD3   Center
        {
            // Adds half of each scaled axis to the corner; Origin (0,0,0), world axes and sizes 4,
            // 2, 6 give center (2,1,3).
            get {return  Origin + AxisX * (Length/2.0) +
                                AxisY * (Width/2.0) +
                                AxisZ * (Height/2.0); }
        }

		// Check for other box intersection
		public bool IntersectBox(CSBox otherBox)
		{
			// Half-extents and axis triples for both boxes are collected in X, Y, Z order, the
			// form OBBOverlap indexes.
			CSVectorD3 a = new CSVectorD3(Length / 2, Width / 2, Height / 2);
			CSVectorD3[] A = new CSVectorD3[3] { AxisX, AxisY, AxisZ };
			CSVectorD3 b = new CSVectorD3(otherBox.Length / 2, otherBox.Width / 2, otherBox.Height / 2);
			CSVectorD3[] B = new CSVectorD3[3] { otherBox.AxisX, otherBox.AxisY, otherBox.AxisZ };
			return OBBOverlap(a, Center, A, b, otherBox.Center, B);
		}

        /// <summary>
        /// Vertices 0-3 lie on the face through Origin spanned by X and Z, and 4-7 on that face
        /// shifted by Width along Y. An out-of-range index returns Origin.
        /// </summary>
        public CSVectorD3 GetVertex(int nPoint)
        {
            switch (nPoint)
            {
                case 0:
                    return Origin;
                case 1:
                    return Origin + (AxisZ * Height);
                case 2:
                    return Origin + (AxisZ * Height) + (AxisX * Length);
                case 3:
                    return Origin + (AxisX * Length);
                case 4:
                    return Origin + (AxisY * Width) + (AxisX * Length);
                case 5:
                    return Origin + (AxisY * Width);
                case 6:
                    return Origin + (AxisY * Width) + (AxisZ * Height);
                case 7:
                    return Origin + (AxisY * Width) + (AxisZ * Height) + (AxisX * Length);
                default:
                    return Origin;
            }
        }

        public CSExtents GetExtents()
        {
            CSExtents ext = new CSExtents();
            // All eight vertices are bounded because a rotated box's extremes can sit at any
            // corner.
            for(int i = 0; i < 8; i++)
            {
                ext.AddPoint(GetVertex(i));
            }
            return ext;
        }


        #region Other



		/// <summary>
		/// Transforms the box.
		/// </summary>
		/// <param name="mtTransform">The mt transform.</param>
		public CSBox     TransformBy(CSMatrixD mtTransform)
		{
			 // The axes are scaled to full edge vectors before transforming, so any scaling in the
			 // matrix reaches the sizes; Normalize then splits each result back into a unit axis
			 // and its new length. The axes go through TransformVector, so translation moves only
			 // Origin.
			 CSVectorD3 vtAxisX = AxisX * Length;
			 CSVectorD3 vtAxisY = AxisY * Width;
			 CSVectorD3 vtAxisZ = AxisZ * Height;
			 AxisX = mtTransform.TransformVector(vtAxisX);
			 Length = AxisX.Normalize();
			 AxisY = mtTransform.TransformVector(vtAxisY);
			 Width = AxisY.Normalize();
			 AxisZ = mtTransform.TransformVector(vtAxisZ);
			 Height = AxisZ.Normalize();
			 Origin = mtTransform.TransformPoint(Origin);
			 // The box itself is changed and returned for chaining; call Clone first to keep the
			 // original.
			 return this;
		}

		/// <summary>
		/// Checks boxes overlap.
		/// </summary>
		protected static bool OBBOverlap(CSVectorD3 a, CSVectorD3 Pa, CSVectorD3[] A, 
			                           CSVectorD3 b, CSVectorD3 Pb, CSVectorD3[] B)
		{
			// T is the center offset and TL the same offset in A's frame, while R[i,j] = A[i]·B[j]
			// expresses B's axes in A's frame. Reading these dot products as frame coordinates
			// requires both axis sets to be orthonormal.
			CSVectorD3 T = Pb - Pa;
			CSVectorD3 TL = new CSVectorD3(T.Dot(A[0]), T.Dot(A[1]), T.Dot(A[2]));
			double[,] R = new double[3, 3];
			double ra, rb;

			for (int i = 0; i < 3; i++) 
				for (int j = 0; j < 3; j++)
					R[i, j] = A[i].Dot(B[j]);
			// Axis Ae0, Ae1, Ae2
			for (int i = 0; i < 3; i++) 
			{
				// On A's face axes, A's radius is its half-extent and B's radius is the sum of its
				// half-extents weighted by |R|.
				ra = a[i];
				rb = b[0] * Math.Abs(R[i, 0]) + b[1] * Math.Abs(R[i, 1]) + b[2] * Math.Abs(R[i, 2]);
				if (Math.Abs(TL[i]) > ra + rb) return false;
			}
			// Axis Be0, Be1, Be2
			for (int j = 0; j < 3; j++)
			{
				// On B's face axes, the center offset is TL carried into B's frame through column
				// j of R.
				ra = a[0] * Math.Abs(R[0, j]) + a[1] * Math.Abs(R[1, j]) + a[2] * Math.Abs(R[2, j]);
				rb = b[j];
				if (Math.Abs(TL[0] * R[0, j] + TL[1] * R[1, j] + TL[2] * R[2, j]) > ra + rb) return false;
			}

			// Axis Ae0 x Be0, Ae0 x Be1, Ae0 x Be2
			ra = a[1] * Math.Abs(R[2, 0]) + a[2] * Math.Abs(R[1, 0]);
			// The nine cross-product axes A[i] × B[j] are written out from R and TL; for A0 × B0,
			// for example, the offset is TL2·R10 − TL1·R20.
			rb = b[1] * Math.Abs(R[0, 2]) + b[2] * Math.Abs(R[0, 1]);
			if (Math.Abs(TL[2] * R[1, 0] - TL[1] * R[2, 0]) > ra + rb) return false;
			ra = a[1] * Math.Abs(R[2, 1]) + a[2] * Math.Abs(R[1, 1]);
			rb = b[0] * Math.Abs(R[0, 2]) + b[2] * Math.Abs(R[0, 0]);
			if (Math.Abs(TL[2] * R[1, 1] - TL[1] * R[2, 1]) > ra + rb) return false;
			ra = a[1] * Math.Abs(R[2, 2]) + a[2] * Math.Abs(R[1, 2]);
			rb = b[0] * Math.Abs(R[0, 1]) + b[1] * Math.Abs(R[0, 0]);
			if (Math.Abs(TL[2] * R[1, 2] - TL[1] * R[2, 2]) > ra + rb) return false;

			// Axis Ae1 x Be0, Ae1 x Be1, Ae1 x Be2
			ra = a[0] * Math.Abs(R[2, 0]) + a[2] * Math.Abs(R[0, 0]);
			rb = b[1] * Math.Abs(R[1, 2]) + b[2] * Math.Abs(R[1, 1]);
			if (Math.Abs(TL[0] * R[2, 0] - TL[2] * R[0, 0]) > ra + rb) return false;
			ra = a[0] * Math.Abs(R[2, 1]) + a[2] * Math.Abs(R[0, 1]);
			rb = b[0] * Math.Abs(R[1, 2]) + b[2] * Math.Abs(R[1, 0]);
			if (Math.Abs(TL[0] * R[2, 1] - TL[2] * R[0, 1]) > ra + rb) return false;
			ra = a[0] * Math.Abs(R[2, 2]) + a[2] * Math.Abs(R[0, 2]);
			rb = b[0] * Math.Abs(R[1, 1]) + b[1] * Math.Abs(R[1, 0]);
			if (Math.Abs(TL[0] * R[2, 2] - TL[2] * R[0, 2]) > ra + rb) return false;

			// Axis Ae2 x Be0, Ae2 x Be1, Ae2 x Be2
			ra = a[0] * Math.Abs(R[1, 0]) + a[1] * Math.Abs(R[0, 0]);
			rb = b[1] * Math.Abs(R[2, 2]) + b[2] * Math.Abs(R[2, 1]);
			if (Math.Abs(TL[1] * R[0, 0] - TL[0] * R[1, 0]) > ra + rb) return false;
			ra = a[0] * Math.Abs(R[1, 1]) + a[1] * Math.Abs(R[0, 1]);
			rb = b[0] * Math.Abs(R[2, 2]) + b[2] * Math.Abs(R[2, 0]);
			if (Math.Abs(TL[1] * R[0, 1] - TL[0] * R[1, 1]) > ra + rb) return false;
			ra = a[0] * Math.Abs(R[1, 2]) + a[1] * Math.Abs(R[0, 2]);
			rb = b[0] * Math.Abs(R[2, 1]) + b[1] * Math.Abs(R[2, 0]);
			if (Math.Abs(TL[1] * R[0, 2] - TL[0] * R[1, 2]) > ra + rb) return false;

			// None of the 15 axes separated the boxes, so they overlap. By contrast, two
			// axis-aligned unit cubes with centers 2 apart along x stop at the first A-axis test,
			// since |2| > 0.5 + 0.5.
			return true;
		}
        #endregion
    }
}
