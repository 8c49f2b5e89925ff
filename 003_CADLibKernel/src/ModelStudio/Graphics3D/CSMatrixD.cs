/*
 * Holds a 4x4 double matrix in a 16-element array, with element (row, column) at index row +
 * column * 4. The translation therefore sits at 12, 13 and 14, and points are treated as column
 * vectors. Set* methods rebuild the array in place and return this for chaining; Create* methods
 * and the * operator allocate a new matrix. Products apply the right operand first, which
 * CreateAlignCoordSys uses to map one frame onto another. TransformPoint and TransformVector never
 * read the fourth row, and Inverse writes it only when zeroing a singular matrix.
 */
using System;
using System.Linq;


namespace ModelStudio.Graphics3D
{
    public class CSMatrixD
    {
        /// <summary>
        /// One shared instance; changing it through Set* or Matr changes it for every user.
        /// </summary>
        public static readonly CSMatrixD Identity = new CSMatrixD();
        
        private double[] m_matrix = new double[16];

        /// <summary>
        /// With false the array stays all zeros, for callers that overwrite every element next.
        /// </summary>
        public CSMatrixD(bool bSetToIdentity = true)
        {
            if (bSetToIdentity) SetToIdentity();
        }

        public CSMatrixD(CSMatrixD source)
        {
            for (int n = 0; n < 16; n++) m_matrix[n] = source.m_matrix[n];
        }

        public CSMatrixD Clone()
        {
            return new CSMatrixD(this);
        }

        public CSVectorD3 TransformPoint(CSVectorD3 point)
        {
            // w is taken as 1 and nothing is divided by a fourth component; elements 3, 7, 11 and
            // 15 are ignored.
            var dx = point.x * m_matrix[0] + point.y * m_matrix[4] + point.z * m_matrix[8] + m_matrix[12];
            var dy = point.x * m_matrix[1] + point.y * m_matrix[5] + point.z * m_matrix[9] + m_matrix[13];
            var dz = point.x * m_matrix[2] + point.y * m_matrix[6] + point.z * m_matrix[10] + m_matrix[14];
            return new CSVectorD3(dx, dy, dz);
        }

        /// <summary>
        /// Same result as the returning overload, written back into the caller's variable.
        /// </summary>
        public void TransformPoint(ref CSVectorD3 point)
        {
            var dx = point.x * m_matrix[0] + point.y * m_matrix[4] + point.z * m_matrix[8] + m_matrix[12];
            var dy = point.x * m_matrix[1] + point.y * m_matrix[5] + point.z * m_matrix[9] + m_matrix[13];
            var dz = point.x * m_matrix[2] + point.y * m_matrix[6] + point.z * m_matrix[10] + m_matrix[14];
            point = new CSVectorD3(dx, dy, dz);
        }

        public CSVectorD3 TransformPoint(CSVector3 point)
        {
            var dx = point.x * m_matrix[0] + point.y * m_matrix[4] + point.z * m_matrix[8] + m_matrix[12];
            var dy = point.x * m_matrix[1] + point.y * m_matrix[5] + point.z * m_matrix[9] + m_matrix[13];
            var dz = point.x * m_matrix[2] + point.y * m_matrix[6] + point.z * m_matrix[10] + m_matrix[14];
            return new CSVectorD3(dx, dy, dz);
        }

        /// <summary>
        /// perform multiplication with column vector without translation
        /// with expectation that point components are all normalized
        /// used to compute point normals transformation
        /// </summary>
        public CSVectorD3 TransformVector(CSVectorD3 vector)
        {
            var dx = vector.x * m_matrix[0] + vector.y * m_matrix[4] + vector.z * m_matrix[8];
            var dy = vector.x * m_matrix[1] + vector.y * m_matrix[5] + vector.z * m_matrix[9];
            var dz = vector.x * m_matrix[2] + vector.y * m_matrix[6] + vector.z * m_matrix[10];
            return new CSVectorD3(dx, dy, dz);
        }

        public CSVectorD3 TransformVector(CSVector3 vector)
        {
            // Like the CSVectorD3 overload, only the upper-left 3x3 block is applied, with no
            // translation.
            var dx = vector.x * m_matrix[0] + vector.y * m_matrix[4] + vector.z * m_matrix[8];
            var dy = vector.x * m_matrix[1] + vector.y * m_matrix[5] + vector.z * m_matrix[9];
            var dz = vector.x * m_matrix[2] + vector.y * m_matrix[6] + vector.z * m_matrix[10];
            return new CSVectorD3(dx, dy, dz);
        }

        /// <summary>
        /// perform multiplication with column vector without translation
        /// with expectation that point components are all normalized
        /// used to compute point normals transformation
        /// </summary>
        public void TransformVector(ref CSVectorD3 vector)
        {
            var dx = vector.x * m_matrix[0] + vector.y * m_matrix[4] + vector.z * m_matrix[8];
            var dy = vector.x * m_matrix[1] + vector.y * m_matrix[5] + vector.z * m_matrix[9];
            var dz = vector.x * m_matrix[2] + vector.y * m_matrix[6] + vector.z * m_matrix[10];
            vector = new CSVectorD3(dx, dy, dz);
        }


        /// <summary>
        /// Adds the absolute differences between the upper-left 3x3 block and the identity and
        /// accepts a total below 0.0001; the translation column is not checked.
        /// </summary>
        public bool IsTranslationOnly => Math.Abs(m_matrix[0] - 1.0) + Math.Abs(m_matrix[4]) 
                               + Math.Abs(m_matrix[8])
                                + Math.Abs(m_matrix[1])
                                + Math.Abs(m_matrix[5] - 1.0)
                                + Math.Abs(m_matrix[9])
                                + Math.Abs(m_matrix[2])
                                + Math.Abs(m_matrix[6])
                                + Math.Abs(m_matrix[10] - 1.0)
                               < 0.0001;

        public CSVectorD3 GetTranslation()
        {
            // Throws whenever the 3x3 block differs from identity, even if a translation is
            // present too.
            if (!IsTranslationOnly) throw new Exception("This not translation only matrix");
            return new CSVectorD3(m_matrix[12], m_matrix[13], m_matrix[14]);
        }

        public bool IsIdentity
        {
            get
            {
                // A sum of about 4 with all four diagonal entries about 1 leaves no room for any
                // other nonzero element; a translation (0, 0, 1) raises the sum to 5 and fails.
                var fSum = 0.0;
                for (int n = 0; n < 16; n++) fSum += Math.Abs(m_matrix[n]);
                if (fSum < 3.9999 || fSum > 4.0001) return false;
                return Math.Abs(m_matrix[0] - 1.0) < 0.0001
                    && Math.Abs(m_matrix[5] - 1.0) < 0.0001
                    && Math.Abs(m_matrix[10] - 1.0) < 0.0001
                    && Math.Abs(m_matrix[15] - 1.0) < 0.0001;
            }
        }

        public static CSMatrixD CreateAlignCoordSys(CSVectorD3 ptOrigSour, CSVectorD3 vtXSour, CSVectorD3 vtYSour, CSVectorD3 vtZSour,
                                                    CSVectorD3 ptOrigDest, CSVectorD3 vtXDest, CSVectorD3 vtYDest, CSVectorD3 vtZDest)
        {
            // The inverted source frame takes points into source-local coordinates and the
            // destination frame places them; e.g. source origin (1,0,0) and destination origin
            // (0,0,5) with unchanged axes map (1,0,0) to (0,0,5).
            var m1 = new CSMatrixD(false);
            m1.SetToCoordSystem(ptOrigSour, vtXSour, vtYSour, vtZSour);
            m1.Inverse();
            var m2 = new CSMatrixD(false);
            m2.SetToCoordSystem(ptOrigDest, vtXDest, vtYDest, vtZDest);
            return m2 * m1;
        }


        public static CSMatrixD CreateTranslation(CSVectorD3 vtTranslation)
        {
            // The false constructor leaves zeros, so identity is set before the translation is
            // written.
            var m = new CSMatrixD(false);
            m.SetToIdentity();
            m.Matr[12] = vtTranslation.x;
            m.Matr[13] = vtTranslation.y;
            m.Matr[14] = vtTranslation.z;
            return m;
        }



        public static CSMatrixD CreateScaling(double fScaleAll, CSVectorD3 ptCenter = new CSVectorD3())
        {
            // A default ptCenter is the zero vector, giving scaling about the origin.
            return new CSMatrixD().SetToScaling(fScaleAll, ptCenter);
        }

        public static CSMatrixD CreateCoordSystem(CSVectorD3 ptOrig, CSVectorD3 vtX, CSVectorD3 vtY, CSVectorD3 vtZ)
        {
            var m = new CSMatrixD(false);
            m.SetToCoordSystem(ptOrig, vtX, vtY, vtZ);
            return m;
        }



        public CSMatrixD SetToAlignCoordSys(CSVectorD3 ptOrigSour, CSVectorD3 vtXSour, CSVectorD3 vtYSour, CSVectorD3 vtZSour,
                                                CSVectorD3 ptOrigDest, CSVectorD3 vtXDest, CSVectorD3 vtYDest, CSVectorD3 vtZDest)
        {
            var m1 = new CSMatrixD(false);
            m1.SetToCoordSystem(ptOrigSour, vtXSour, vtYSour, vtZSour);
            m1.Inverse();
            SetToCoordSystem(ptOrigDest, vtXDest, vtYDest, vtZDest);
            // The product goes through a new matrix and is then copied, because SetToProduct(this,
            // m1) would read elements of this it has already overwritten.
            var m2 = this * m1;
            Set(m2.Matr);
            return this;
        }






        /// <summary>
        /// Reads the first 16 entries, so the source needs at least that many; the values are
        /// copied, not referenced.
        /// </summary>
        public void Set(double[] matrixData)
        {
            for (int n = 0; n < 16; n++)
                m_matrix[n] = matrixData[n];
        }




        public CSMatrixD SetToCoordSystem(CSVectorD3 ptOrig, CSVectorD3 vtX, CSVectorD3 vtY)
        {
            // Z is X cross Y, with the axes used as given.
            return SetToCoordSystem(ptOrig, vtX, vtY, vtX.Cross(vtY));
        }


        public CSMatrixD SetToCoordSystem(CSVectorD3 ptOrig, CSVectorD3 vtX, CSVectorD3 vtY, CSVectorD3 vtZ)
        {
            // Axes become columns 0 to 2 and the origin column 3; nothing checks unit length or
            // orthogonality.
            m_matrix[0] = vtX.x; m_matrix[1] = vtX.y; m_matrix[2] = vtX.z; m_matrix[3] = 0;
            m_matrix[4] = vtY.x; m_matrix[5] = vtY.y; m_matrix[6] = vtY.z; m_matrix[7] = 0;
            m_matrix[8] = vtZ.x; m_matrix[9] = vtZ.y; m_matrix[10] = vtZ.z; m_matrix[11] = 0;
            m_matrix[12] = ptOrig.x; m_matrix[13] = ptOrig.y; m_matrix[14] = ptOrig.z; m_matrix[15] = 1;
            return this;
        }

        public CSMatrixD SetToScaling(double fScaleAll, CSVectorD3 ptCenter = new CSVectorD3())
        {
            // Zero is accepted and collapses everything onto ptCenter; only negative factors
            // throw.
            if (fScaleAll < 0) throw new Exception("Negative scale is not supported");
            SetToIdentity();
            m_matrix[0] = fScaleAll;
            m_matrix[5] = fScaleAll;
            m_matrix[10] = fScaleAll;
            // The offset c - c * s keeps ptCenter fixed: with s = 2 and c = (1,0,0), m[12] = -1
            // and (1,0,0) maps to 2 - 1 = 1. A zero center is skipped because identity already
            // holds zeros there.
            if (!ptCenter.IsZeroLength())
            {
                m_matrix[12] = ptCenter.x - ptCenter.x * fScaleAll;
                m_matrix[13] = ptCenter.y - ptCenter.y * fScaleAll;
                m_matrix[14] = ptCenter.z - ptCenter.z * fScaleAll;
            }
            return this;
        }

        public CSMatrixD SetToScaling(double fScaleX, double fScaleY, double fScaleZ, CSVectorD3 ptCenter = new CSVectorD3())
        {
            if (fScaleX < 0 || fScaleY < 0 || fScaleZ < 0) throw new Exception("Negative scale is not supported");
            SetToIdentity();
            m_matrix[0] = fScaleX;
            m_matrix[5] = fScaleY;
            m_matrix[10] = fScaleZ;
            if (!ptCenter.IsZeroLength())
            {
                m_matrix[12] = ptCenter.x - ptCenter.x * fScaleX;
                m_matrix[13] = ptCenter.y - ptCenter.y * fScaleY;
                m_matrix[14] = ptCenter.z - ptCenter.z * fScaleZ;
            }
            return this;
        }

        /// <summary>
        /// Extract coordinate system basis vectors from matrix.
        /// Valid only for matrices composed using SetToCoordSystem() function or without scaling to get normalized bases.
        /// </summary>
        public void GetCoordSystem(out CSVectorD3 ptOrig, out CSVectorD3 vtX, out CSVectorD3 vtY, out CSVectorD3 vtZ)
        {
            vtX.x = m_matrix[0]; vtX.y = m_matrix[1]; vtX.z = m_matrix[2];
            vtY.x = m_matrix[4]; vtY.y = m_matrix[5]; vtY.z = m_matrix[6];
            vtZ.x = m_matrix[8]; vtZ.y = m_matrix[9]; vtZ.z = m_matrix[10];
            ptOrig.x = m_matrix[12]; ptOrig.y = m_matrix[13]; ptOrig.z = m_matrix[14];
        }




        /// <summary>
        /// Determinant of the upper-left 3x3 block only, which is all Inverse uses.
        /// </summary>
        private double Determinant() { return
            m_matrix[0]*m_matrix[5]*m_matrix[10] + m_matrix[1]*m_matrix[6]*m_matrix[8] + m_matrix[2]*m_matrix[4]*m_matrix[9]
            -m_matrix[2]*m_matrix[5]*m_matrix[8] - m_matrix[1]*m_matrix[4]*m_matrix[10] - m_matrix[0]*m_matrix[6]*m_matrix[9];
        }

        public CSMatrixD Inverse()
        {
            double d = this.Determinant();
            // A determinant at or below 1e-16 in size zeroes all 16 elements instead of throwing,
            // after which every point transforms to the origin.
            if (Math.Abs(d) <= 1e-16)
            {
                for (int n = 0; n < 16; n++) m_matrix[n] = 0.0;
                return this;
            }
            // A snapshot is needed because results overwrite m_matrix while later formulas still
            // read the old values.
            var src = m_matrix.Clone() as double[];
            double s = 1.0 / d;
            // The 3x3 block becomes its adjugate divided by the determinant; elements 3, 7, 11 and
            // 15 keep their old values.
            m_matrix[0] = (src[5]*src[10]-src[9]*src[6])*s;
            m_matrix[4] = (-src[4]*src[10]+src[8]*src[6])*s;
            m_matrix[8] = (src[4]*src[9]-src[8]*src[5])*s;
            // Translation entries are the negated source translation run through the inverted 3x3
            // block, so the inverse undoes the offset.
            m_matrix[12] = (-(src[4]*src[9]*src[14])-src[8]*src[13]*src[6]-src[12]*src[5]*src[10]+src[12]*src[9]*src[6]
                +src[8]*src[5]*src[14]+src[4]*src[13]*src[10])*s;
            m_matrix[1] = (-src[1]*src[10]+src[9]*src[2])*s;
            m_matrix[5] = (src[0]*src[10]-src[8]*src[2])*s;
            m_matrix[9] = (-src[0]*src[9]+src[8]*src[1])*s;
            m_matrix[13] = (src[0]*src[9]*src[14]+src[8]*src[13]*src[2]+src[12]*src[1]*src[10]-src[12]*src[9]*src[2]
                -src[8]*src[1]*src[14]-src[0]*src[13]*src[10])*s;
            m_matrix[2] = (src[1]*src[6]-src[5]*src[2])*s;
            m_matrix[6] = (-src[0]*src[6]+src[4]*src[2])*s;
            m_matrix[10] = (src[0]*src[5]-src[4]*src[1])*s;
            m_matrix[14] = (-src[0]*src[5]*src[14]-src[4]*src[13]*src[2]-src[12]*src[1]*src[6]+src[12]*src[5]*src[2]+
                             src[4]*src[1]*src[14]+src[0]*src[13]*src[6])*s;
            return this;
        }

        public CSMatrixD SetToRotationAroundX(double fAngle)
        {
            SetToIdentity();
            // With angle π/2 this maps (0,1,0) to (0,0,-1).
            m_matrix[5] = Math.Cos(fAngle);
            m_matrix[6] = -Math.Sin(fAngle);
            m_matrix[9] = -m_matrix[6];
            m_matrix[10] = m_matrix[5];
            return this;
        }        
        
        public CSMatrixD SetToRotationAroundY(double fAngle)
        {
            SetToIdentity();
            // With angle π/2 this maps (1,0,0) to (0,0,1).
            m_matrix[0] = Math.Cos(fAngle);
            m_matrix[2] = Math.Sin(fAngle);
            m_matrix[8] = -m_matrix[2];
            m_matrix[10] = m_matrix[0];
            return this;
        }        
        
        public CSMatrixD SetToRotationAroundZ(double fAngle)
        {
            SetToIdentity();
            // With angle π/2 this maps (1,0,0) to (0,-1,0).
            m_matrix[0] = Math.Cos(fAngle);
            m_matrix[1] = -Math.Sin(fAngle);
            m_matrix[4] = -m_matrix[1];
            m_matrix[5] = m_matrix[0];
            return this;
        }

        public CSMatrixD SetToRotation(CSVectorD3 vtAxis, double fAngle)
        {
            SetToIdentity();
            var vtSource = vtAxis;
            // The axis is a value copy, so normalizing it leaves the caller's vector alone; axis
            // (0,0,1) with π/2 gives the same matrix as SetToRotationAroundZ.
            vtSource.Normalize();
            var cosAngle = Math.Cos(fAngle);
            var sinAngle = Math.Sin(fAngle);

            m_matrix[0] = cosAngle + (1 - cosAngle) * (vtSource.x * vtSource.x);
            m_matrix[1] = (1 - cosAngle) * vtSource.x * vtSource.y - sinAngle * vtSource.z;
            m_matrix[2] = (1 - cosAngle) * vtSource.x * vtSource.z + sinAngle * vtSource.y;

            m_matrix[4] = (1 - cosAngle) * vtSource.y * vtSource.x + sinAngle * vtSource.z;
            m_matrix[5] = cosAngle + (1 - cosAngle) * (vtSource.y * vtSource.y);
            m_matrix[6] = (1 - cosAngle) * vtSource.y * vtSource.z - sinAngle * vtSource.x;

            m_matrix[8] = (1 - cosAngle) * vtSource.z * vtSource.x - sinAngle * vtSource.y;
            m_matrix[9] = (1 - cosAngle) * vtSource.z * vtSource.y + sinAngle * vtSource.x;
            m_matrix[10] = cosAngle + (1 - cosAngle) * (vtSource.z * vtSource.z);
            return this;
        }

        public CSMatrixD SetToIdentity()
        {
            for (int n = 0; n < 16; n++) m_matrix[n] = 0;
            m_matrix[0] = 1;
            m_matrix[5] = 1;
            m_matrix[10] = 1;
            m_matrix[15] = 1;
            return this;
        }

        public CSMatrixD SetToTranslation(CSVectorD3 vtTranslation)
        {
            SetToIdentity();
            m_matrix[12] = vtTranslation.x;
            m_matrix[13] = vtTranslation.y;
            m_matrix[14] = vtTranslation.z;
            return this;
        }
        
        
        
        /// <summary>
        ///product = matrix1 * matrix2 (first transformation is matrix2 then matrix1)
        /// </summary>
        public static CSMatrixD operator *(CSMatrixD matrix1, CSMatrixD matrix2)
        {
            // A new target is used because SetToProduct writes into its own array while reading
            // the operands.
            var m = new CSMatrixD(false);
            m.SetToProduct(matrix1, matrix2);
            return m;
        }
        
        
        public CSMatrixD SetToProduct(CSMatrixD mat1, CSMatrixD mat2)
        {
            // Matr gives the live arrays, so the target must be neither operand, or partial
            // results would feed back into the sums.
            var sourceMatrix1 = mat1.Matr;
            var sourceMatrix2 = mat2.Matr;
            double s;
            for (int i = 0; i < 4; i ++)
            {
                for (int j = 0; j < 4; j++)
                {
                    s = 0;
                    for (int k = 0; k < 4; k++) //sum up multiplication products between related row and column in the loop
                    { 
                        // Element (i, j) is row i of mat1 dotted with column j of mat2; along a
                        // row the index steps by 4, down a column by 1.
                        s += sourceMatrix1[i + k*4]*sourceMatrix2[k + j*4];
                    }
                    m_matrix[i + j*4] = s;
                }
            }
            return this;
        }
        
        
        /// <summary>
        /// Returns the backing array itself, so writes through it change the matrix, as
        /// CreateTranslation relies on.
        /// </summary>
        public double[] Matr => m_matrix;
    }
}
