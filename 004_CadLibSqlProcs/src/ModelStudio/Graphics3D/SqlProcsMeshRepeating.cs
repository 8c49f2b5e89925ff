/*
 * Stores 3D meshes and reads and writes them in a versioned binary format, with the vector,
 * matrix, curve, material, bounding and simplification code the meshes depend on. CSMesh is the
 * hub. AddTriangleFace merges duplicate vertices through a sorted index and tags each face with
 * the current material. AddCurve clones curves into sorted, duplicate-free CSCurves sets.
 * LoadFromStream picks a reader from the stored version, and the newer readers inflate a Deflate
 * stream first. SaveToStream writes the version 2.0 layout, optionally deflating everything after
 * the intro and version. CSExtents and CSBox supply the bounding and separating-axis tests behind
 * IntersectBox, and MeshProcessor supplies the collapse order and reduction map that
 * ReduceToNumVertices uses to rebuild a smaller mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlTypes;
using System.IO;
using System.Runtime.InteropServices;
using NLib;
using System.Globalization;

namespace NLib
{
        /// <summary>
        /// Tolerance-based float comparisons shared by the vector, curve, material and mesh
        /// comparers below.
        /// </summary>
        public static class CCSRealFloatExtensions
        {
            /// <summary>
            /// Tolerance of 0.05 used wherever point positions are compared for ordering or
            /// duplicate detection: polyline points, circle centers and radii, arc centers, and the
            /// one-argument CSVertexCompressed comparison.
            /// </summary>
            public static readonly float fPointEps = 0.05f; // Значение точки пространства

            /// <summary>
            /// True when the values are exactly equal or differ by less than e. The exact test also
            /// makes two equal infinities compare equal, which the difference alone would not,
            /// since infinity minus infinity is NaN. Example with e = 0.05: 1.00 and 1.04 are
            /// equal; 1.00 and 1.05 are not.
            /// </summary>
            public static bool RealEquals(this float a, float b, float e)
            {
                float d = Math.Abs(a - b);
                return a == b || d < e;
            }
            /// <summary>
            /// For ordinary numbers this is the complement of RealEquals: true only when the values
            /// differ by e or more.
            /// </summary>
            public static bool RealNotEquals(this float a, float b, float e)
            {
                float d = Math.Abs(a - b);
                return a != b && !(d < e);
            }
            /// <summary>
            /// True when a is below b by at least e. With e = 0.05, 1.00 is less than 1.06 but not
            /// less than 1.04.
            /// </summary>
            public static bool RealLess(this float a, float b, float e)
            {
                return (RealNotEquals(a, b, e) && a < b);
            }
        }
}
namespace ModelStudio.Graphics3D
{
        #region CSVector3
        /// <summary>
        /// Three-float point or direction. SIZE is its 12-byte binary footprint, as written by Save
        /// and read by the BinaryReader constructor.
        /// </summary>
        public struct CSVector3
        {
            public float x;
            public float y;
            public float z;

            public const int SIZE = 12;

            public CSVector3(float x, float y, float z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            /// <summary> Разбор строки вида {X; Y; Z}, полученной от функции ToString </summary>
            /// <param name="strVal"> строка источник </param>
            /// <returns> результат разбора </returns>
            public static CSVector3 Parse(string strVal)
            {
                // Замена разделителей целой и дробной части на разделитель текущей культуры
                strVal = strVal.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                strVal = strVal.Replace(",", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                // After the separator swap, "{1.5; 2,25; 3}" under a culture whose separator is a
                // comma becomes "1,5; 2,25; 3" once braces and outer spaces are trimmed. Splitting
                // on ';' then gives three parts that float.Parse reads in the current culture.
                // Because commas are rewritten too, a comma can never act as a thousands separator
                // here.
                strVal = strVal.Trim(' ', '{', '}');
                string[] arrStr = strVal.Split(';');
                // Fewer than three parts throws IndexOutOfRangeException, and unparsable text
                // throws from float.Parse. Parts after the third are ignored.
                CSVector3 pt = new CSVector3(float.Parse(arrStr[0]), float.Parse(arrStr[1]), float.Parse(arrStr[2]));
                return pt;
            }

            /// <summary> Разбор строки вида {X; Y; Z}, полученной от функции ToString </summary>
            /// <param name="strVal"> строка источник </param>
            /// <param name="ptOut"> выходной вектор </param>
            /// <returns> результат разбора </returns>
            public static bool TryParse(string strVal, out CSVector3 ptOut)
            {
                // Any exception from Parse is swallowed. A false result therefore covers both
                // malformed text and too few coordinates, and ptOut is then the zero vector.
                try
                {
                    ptOut = Parse(strVal);
                    return true;
                }
                catch (Exception)
                {
                    ptOut = new CSVector3();
                }
                return false;
            }
            /// <summary>
            /// Reads x, y, z as three consecutive 4-byte floats, the same order Save writes them.
            /// </summary>
            public CSVector3(BinaryReader reader)
            {
                x = reader.ReadSingle();
                y = reader.ReadSingle();
                z = reader.ReadSingle();
            }
            public void Save(BinaryWriter writer)
            {
                writer.Write(x);
                writer.Write(y);
                writer.Write(z);
            }
            /// <summary>
            /// Rounds to four decimals in the current culture, so Parse of this text restores the
            /// vector only to that precision. ToFullString keeps all digits.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{{{0:0.0000}; {1:0.0000}; {2:0.0000}}}", x, y, z);
            }
            /// <summary> Строковое предстваление в формате {x; y; z} без округления </summary>
            /// <returns> строковое представление </returns>
            public string ToFullString()
            {
                return string.Format("{{{0}; {1}; {2}}}", x, y, z);
            }
            public static readonly CSVector3 Origin = new CSVector3(0, 0, 0);
            public static readonly CSVector3 NullVector = Origin;
            public static readonly CSVector3 AxisX = new CSVector3(1, 0, 0);
            public static readonly CSVector3 AxisY = new CSVector3(0, 1, 0);
            public static readonly CSVector3 AxisZ = new CSVector3(0, 0, 1);

            /// <summary>
            /// Преобразование вектора из координат типа 32 бит float в координаты 64 бита double
            /// </summary>
            /// <returns></returns>
            public CSVectorD3 To64BitVector()
            {
                return new CSVectorD3(x, y, z);
            }

            /// <summary>
            /// Преобразование вектора из координат типа 32 бит float в координаты 64 бита double смещенные на заданный вектор.
            /// </summary>
            /// <returns></returns>
            public CSVectorD3 To64BitVector(CSVectorD3 vtMove)
            {
                // Float x is promoted to double before vtMove is added, so the sum keeps double
                // precision.
                return new CSVectorD3(x + vtMove.x, y + vtMove.y, z + vtMove.z);
            }

            /// <summary>
            /// растояние между двумя вершинами
            /// </summary>
            /// <param name="pt2">вторая вершина</param>
            /// <returns></returns>
            public float DistanceTo(CSVector3 pt2)
            {
                // pt2 is a by-value copy, so subtracting into it leaves the caller's vector
                // unchanged.
                pt2.x -= x;
                pt2.y -= y;
                pt2.z -= z;
                return (float)Math.Sqrt(pt2.x * pt2.x + pt2.y * pt2.y + pt2.z * pt2.z);
            }
            /// <summary>
            /// квадрат расстояния между двумя вершинами
            /// </summary>
            /// <param name="pt2"> вторая вершина </param>
            /// <returns></returns>
            public float DistanceSqr(CSVector3 pt2)
            {
                pt2.x -= x;
                pt2.y -= y;
                pt2.z -= z;
                // Same as DistanceTo without the square root, which is enough when only comparing
                // or ordering distances.
                return (pt2.x * pt2.x + pt2.y * pt2.y + pt2.z * pt2.z);
            }
            /// <summary>
            /// квадратная длина вектора
            /// </summary>
            /// <returns></returns>
            public float SquaredLength()
            {
                return (x * x + y * y + z * z);
            }
            /// <summary>
            /// Вовзращает угол между двумя векторами.
            /// </summary>
            /// <param name="vector2"> вторая векторная величина </param>
            /// <returns> результирующая величина угла </returns>
            public float AngleTo(CSVector3 vector2)
            {
                // The dot product equals the cosine of the angle only when both vectors have unit
                // length. The clamp below only keeps Acos from returning NaN when rounding pushes
                // a unit-vector dot product just past ±1. The result is in radians, from 0 to π.
                double f = Dot(vector2);

                // Контроль границ значений функции арккосинуса
                if (f < -1.0) f = -1.0;
                else if (f > 1.0) f = 1.0;
                return (float)Math.Acos(f);
            }
            /// <summary>
            /// полная длина вектора
            /// </summary>
            /// <returns></returns>
            public float Length()
            {
                return (float)Math.Sqrt(x * x + y * y + z * z);
            }
            /// <summary>
            /// обращение направления вектора
            /// </summary>
            public void Inverse()
            {
                x = -x;
                y = -y;
                z = -z;
            }
            /// <summary>
            /// скалярное произведение
            /// </summary>
            /// <param name="vector2"> второй вектор</param>
            /// <returns></returns>
            public float Dot(CSVector3 vector2)
            {
                return x * vector2.x + y * vector2.y + z * vector2.z;
            }
            /// <summary>
            /// векторное произведение
            /// </summary>
            /// <param name="vector2"> второй вектор</param>
            /// <returns></returns>
            public CSVector3 Cross(CSVector3 vector2)
            {
                // Right-handed cross product: AxisX.Cross(AxisY) gives AxisZ.
                return new CSVector3(y * vector2.z - z * vector2.y, z * vector2.x - x * vector2.z, x * vector2.y - y * vector2.x);
            }
            /// <summary>
            /// Приведение к единичной длине и построение ортонормированного базиса
            /// </summary>
            /// <param name="vtU">результат: первый базисный вектор</param>
            /// <param name="vtV">результат: второй базисный вектор</param>
            public void GenerateOrthonormalBasis(out CSVector3 vtU, out CSVector3 vtV)
            {
                // Normalize modifies this vector in place before the basis is built. The caller's
                // variable is left unit length, or zero if it was shorter than 0.001.
                Normalize();
                GenerateComplementBasisOnUnit(out vtU, out vtV);
            }
            /// <summary>
            /// Создает в двух векторах ортонормированный базис, дополняющий заданный
            /// </summary>
            /// <param name="vtU">результат: первый базисный вектор</param>
            /// <param name="vtV">результат: второй базисный вектор</param>
            public void GenerateComplementBasisOnUnit(out CSVector3 vtU, out CSVector3 vtV)
            {
                // Both outputs start as zero vectors. They stay zero if the early return below is
                // taken, which happens when the components used for the chosen plane are all zero,
                // e.g. for the zero vector.
                vtU = new CSVector3();
                vtV = new CSVector3();

                double d;

                // Chooses the plane that avoids dividing by a near-zero value. When |x| ≥ |y|, the
                // perpendicular U is built from x and z, otherwise from y and z, so the
                // normalizing length is never smaller than the larger of |x| and |y|.
                if (Math.Abs(x) >= Math.Abs(y))
                {
                    d = Math.Sqrt(x * x + z * z);
                    if (d != 0)
                        d = 1 / d;
                    else
                        return;

                    // U = (-z, 0, x)/d is perpendicular to this vector because their dot product
                    // is -xz + zx = 0. Example for (0,0,1): d = 1, U = (-1,0,0), and V = D x U =
                    // (0,-1,0).
                    vtU.x = (float)(-z * d);
                    vtU.y = 0;
                    vtU.z = (float)(x * d);

                    // V = D x U
                    vtV.x = y * vtU.z;
                    // The terms with vtU.y are dropped because vtU.y is zero in this branch. U and
                    // V are unit length only if this vector is.
                    vtV.y = z * vtU.x - x * vtU.z;
                    vtV.z = -y * vtU.x;
                }
                else
                {
                    d = Math.Sqrt(y * y + z * z);
                    if (d != 0)
                        d = 1 / d;
                    else
                        return;

                    // Mirror of the first branch: U = (0, z, -y)/d lies in the y-z plane and is
                    // perpendicular because y·z - z·y = 0.
                    vtU.x = 0;
                    vtU.y = (float)(z * d);
                    vtU.z = (float)(-y * d);

                    // V = D x U
                    vtV.x = y * vtU.z - z * vtU.y;
                    // vtU.x is zero here, which removes its terms from the cross product.
                    vtV.y = -x * vtU.z;
                    vtV.z = x * vtU.y;
                }
            }

            /// <summary>
            /// Приведение к единичной длине.
            /// </summary>
            /// <returns> длина исходного вектора </returns>
            public float Normalize()
            {
                double k;

                // A squared length below 1e-6 (a length under 0.001) is treated as zero: the
                // vector is cleared and 0 returned instead of dividing by a tiny value. Otherwise
                // the method returns the original length; e.g. (3,4,0) becomes (0.6,0.8,0) and
                // returns 5.
                k = x * x + y * y + z * z;
                if (k < 1e-06)
                {
                    x = 0;
                    y = 0;
                    z = 0;
                    return 0f;
                }

                k = Math.Sqrt(k);
                x = (float)(x / k);
                y = (float)(y / k);
                z = (float)(z / k);
                return (float)k;
            }


            #region Operators

            /// <summary>
            /// Coordinate-wise test with a fixed absolute tolerance of 1e-5, not scaled to the size
            /// of the coordinates. For ordinary values != is exactly the negation of ==.
            /// </summary>
            public static bool operator !=(CSVector3 p1, CSVector3 p2)
            {
                return CCSRealFloatExtensions.RealNotEquals(p1.x, p2.x, 1e-05f) ||
                    CCSRealFloatExtensions.RealNotEquals(p1.y, p2.y, 1e-05f) ||
                    CCSRealFloatExtensions.RealNotEquals(p1.z, p2.z, 1e-05f);
            }
            public static bool operator ==(CSVector3 p1, CSVector3 p2)
            {
                return CCSRealFloatExtensions.RealEquals(p1.x, p2.x, 1e-05f)
                    && CCSRealFloatExtensions.RealEquals(p1.y, p2.y, 1e-05f)
                    && CCSRealFloatExtensions.RealEquals(p1.z, p2.z, 1e-05f);
            }

            /// <summary>
            /// Always throws, so a CSVector3 cannot be a key in a Dictionary or HashSet. Equality
            /// here is tolerance-based, and a tolerance relation cannot give every pair of
            /// near-equal values the same hash code.
            /// </summary>
            public override int GetHashCode()
            {
                throw new Exception("Операция получения хэш кода вектора не имеет смысла в контексте работы операторов сравнения");
            }

            /// <summary> Метод сравнения пары векторов с некоторой точностью </summary>
            /// <param name="other"> объект для сравнения </param>
            /// <param name="fEps"> точность </param>
            /// <returns> результат сравнения </returns>
            public int CompareTo(CSVector3 other, float fEps = 1e-06f)
            {
                // Orders lexicographically by x, then y, then z; a coordinate decides the order
                // only when it differs by fEps or more. Example with fEps 0.05: (1.00, 5, 0)
                // against (1.02, 3, 0) ties on x, is ordered by y and returns 1.
                if (CCSRealFloatExtensions.RealNotEquals(x, other.x, fEps))
                {
                    return x > other.x ? 1 : -1;
                }

                if (CCSRealFloatExtensions.RealNotEquals(y, other.y, fEps))
                {
                    return y > other.y ? 1 : -1;
                }

                if (CCSRealFloatExtensions.RealNotEquals(z, other.z, fEps))
                {
                    return z > other.z ? 1 : -1;
                }
                return 0;
            }

            /// <summary>
            /// Routes through the tolerant == operator, so Equals agrees with the operators rather
            /// than with exact field equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || obj.GetType() != this.GetType())
                {
                    return false;
                }

                return (CSVector3)obj == this;
            }

            /// <summary>
            /// сложение векторов
            /// </summary>
            /// <returns></returns>
            public static CSVector3 operator +(CSVector3 p1, CSVector3 p2)
            {
                return new CSVector3(p1.x + p2.x, p1.y + p2.y, p1.z + p2.z);
            }

            /// <summary>
            /// разность векторов
            /// </summary>
            /// <returns></returns>
            public static CSVector3 operator -(CSVector3 p1, CSVector3 p2)
            {
                return new CSVector3(p1.x - p2.x, p1.y - p2.y, p1.z - p2.z);
            }

            /// <summary>
            /// обращение направления векторной величины
            /// </summary>
            /// <returns></returns>
            public static CSVector3 operator -(CSVector3 pt)
            {
                return new CSVector3(-pt.x, -pt.y, -pt.z);
            }

            /// <summary>
            /// умножение на скаляр
            /// </summary>
            /// <returns></returns>
            public static CSVector3 operator *(CSVector3 p1, float factor)
            {
                return new CSVector3(p1.x * factor, p1.y * factor, p1.z * factor);
            }

            /// <summary>
            /// деление на скаляр
            /// </summary>
            /// <returns></returns>
            public static CSVector3 operator /(CSVector3 p1, float factor)
            {
                // Float division by zero does not throw; a zero factor yields infinite or NaN
                // coordinates.
                return new CSVector3(p1.x / factor, p1.y / factor, p1.z / factor);
            }

            /// <summary>
            /// Оператор неявного приведения к вектору 64
            /// </summary>
            /// <param name="vt32"></param>
            /// <returns></returns>
            public static implicit operator CSVectorD3(CSVector3 vt32)
            {
                // Widening float to double loses nothing, so this conversion is implicit. Going
                // back needs the explicit To32BitVector.
                return new CSVectorD3(vt32.x, vt32.y, vt32.z);
            }

            #endregion // Operators

            /// <summary>
            /// проверка на нуль-вектор
            /// </summary>
            /// <returns></returns>
            public bool IsZeroLength()
            {
                // Uses the sum of absolute coordinates, not the length: (4e-7, 4e-7, 0) counts as
                // zero. The cutoffs differ from Normalize's: (0.0005, 0, 0) is non-zero here, yet
                // Normalize would clear it because its length is under 0.001.
                return (Math.Abs(x) + Math.Abs(y) + Math.Abs(z)) < 1e-06;
            }

            /// <summary>
            /// Packed with no padding, so it is exactly three consecutive 4-byte floats, matching
            /// SIZE, for marshaling to unmanaged code.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Interop
            {
                public float fX;
                public float fY;
                public float fZ;

                public CSVector3 ToVector()
                {
                    return new CSVector3(fX, fY, fZ);
                }

                public override string ToString()
                {
                    // Unlike CSVector3.ToString, this prints full precision.
                    return string.Format("{{{0}; {1}; {2}}}", fX, fY, fZ);
                }
            }

            public Interop ToInterop()
            {
                return new Interop() { fX = x, fY = y, fZ = z };
            }
        }
        #endregion

        #region CSVectorD3
        /// <summary>
        /// Структура представления 3-мерного вектора в координатах типа double 
        /// (в отличие от <see cref="CSVector3"/> с координатами типа float).
        /// Структура значений типа double занимает в 2 раза больше памяти.
        /// </summary>
        public struct CSVectorD3
        {
            public double x;
            public double y;
            public double z;

            /// <summary>
            /// Three 8-byte doubles, the footprint written by Save.
            /// </summary>
            public const int SIZE = 24;

            public CSVectorD3(double x, double y, double z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            /// <summary>
            /// Separate float overload so that float arguments bind here; the values widen without
            /// loss.
            /// </summary>
            public CSVectorD3(float x, float y, float z)
            {
                this.x = x;
                this.y = y;
                this.z = z;
            }

            public CSVectorD3(CSVector3 ptOther)
            {
                x = ptOther.x;
                y = ptOther.y;
                z = ptOther.z;
            }
            /// <summary> Проверает, что все значения вектора - корректные числа 
            /// и не превышают абсолютные значения координат (10 000 000 000) </summary>
            /// <returns> результат проверки</returns>
            public bool IsValid()
            {
                // Rejects NaN and infinities, then requires every coordinate to lie strictly
                // inside ±1e10; a coordinate equal to 1e10 fails.
                return !Double.IsNaN(x) && !Double.IsNaN(y) && !Double.IsNaN(z) &&
                    !Double.IsInfinity(x) && !Double.IsInfinity(y) && !Double.IsInfinity(z) &&
                    x < 10000000000.0 && x > -10000000000.0 &&
                    y < 10000000000.0 && y > -10000000000.0 &&
                    z < 10000000000.0 && z > -10000000000.0;
            }

            /// <summary> Разбор строки вида {X; Y; Z}, полученной от функции ToString </summary>
            /// <param name="strVal"> строка источник </param>
            /// <returns> результат разбора </returns>
            public static CSVectorD3 Parse(string strVal)
            {
                // Замена разделителей целой и дробной части на разделитель текущей культуры
                strVal = strVal.Replace(".", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                strVal = strVal.Replace(",", System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

                // Same text handling as CSVector3.Parse, read as doubles. ToString's four-decimal
                // rounding limits round-trip precision the same way.
                strVal = strVal.Trim(' ', '{', '}');
                string[] arrStr = strVal.Split(';');
                CSVectorD3 pt = new CSVectorD3(double.Parse(arrStr[0]), double.Parse(arrStr[1]), double.Parse(arrStr[2]));
                return pt;
            }

            /// <summary> Разбор строки вида {X; Y; Z}, полученной от функции ToString </summary>
            /// <param name="strVal"> строка источник </param>
            /// <param name="ptOut"> выходной вектор </param>
            /// <returns> результат разбора </returns>
            public static bool TryParse(string strVal, out CSVectorD3 ptOut)
            {
                // Any parse failure returns false with a zero vector.
                try
                {
                    ptOut = Parse(strVal);
                    return true;
                }
                catch (Exception)
                {
                    ptOut = new CSVectorD3();
                }
                return false;
            }
            /// <summary>
            /// Reads three 8-byte doubles in x, y, z order, mirroring Save.
            /// </summary>
            public CSVectorD3(BinaryReader reader)
            {
                x = reader.ReadDouble();
                y = reader.ReadDouble();
                z = reader.ReadDouble();
            }
            public void Save(BinaryWriter writer)
            {
                writer.Write(x);
                writer.Write(y);
                writer.Write(z);
            }
            public override string ToString()
            {
                return string.Format("{{{0:0.0000}; {1:0.0000}; {2:0.0000}}}", x, y, z);
            }
            /// <summary> Строковое предстваление в формате {x; y; z} без округления </summary>
            /// <returns> строковое представление </returns>
            public string ToFullString()
            {
                return string.Format("{{{0}; {1}; {2}}}", x, y, z);
            }

            public static readonly CSVectorD3 Origin = new CSVectorD3(0, 0, 0);
            public static readonly CSVectorD3 NullVector = Origin;
            public static readonly CSVectorD3 AxisX = new CSVectorD3(1, 0, 0);
            public static readonly CSVectorD3 AxisY = new CSVectorD3(0, 1, 0);
            public static readonly CSVectorD3 AxisZ = new CSVectorD3(0, 0, 1);

            /// <summary>
            /// Преобразует координаты типа 64-бита до 32-битных координат типа float
            /// </summary>
            /// <returns></returns>
            public CSVector3 To32BitVector()
            {
                // Each coordinate is narrowed to float, which keeps about seven significant
                // digits; 1234567.891 becomes roughly 1234568.
                return new CSVector3((float)x, (float)y, (float)z);
            }

            /// <summary>
            /// Преобразует координаты типа 64-бита до 32-битных координат типа float смещенные на вектор
            /// </summary>
            /// <returns></returns>
            public CSVector3 To32BitVector(CSVectorD3 vtMove)
            {
                // The offset is added in double before narrowing. A large shift that brings
                // coordinates near zero therefore keeps precision that adding after narrowing
                // would lose.
                return new CSVector3((float)(x + vtMove.x), (float)(y + vtMove.y), (float)(z + vtMove.z));
            }

            /// <summary>
            /// Packed layout of three consecutive 8-byte doubles, matching SIZE, for marshaling.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct Interop
            {
                public double fX;
                public double fY;
                public double fZ;

                public CSVectorD3 ToVector()
                {
                    return new CSVectorD3(fX, fY, fZ);
                }

                public override string ToString()
                {
                    return string.Format("{{{0}; {1}; {2}}}", fX, fY, fZ);
                }
            }

            public Interop ToInterop()
            {
                return new Interop() { fX = x, fY = y, fZ = z };
            }

            /// <summary>
            /// растояние между двумя вершинами
            /// </summary>
            /// <param name="pt2">вторая вершина</param>
            /// <returns></returns>
            public double DistanceTo(CSVectorD3 pt2)
            {
                // pt2 is a by-value copy, so the subtraction does not touch the caller's vector.
                pt2.x -= x;
                pt2.y -= y;
                pt2.z -= z;
                return Math.Sqrt(pt2.x * pt2.x + pt2.y * pt2.y + pt2.z * pt2.z);
            }
            /// <summary>
            /// квадрат расстояния между двумя вершинами
            /// </summary>
            /// <param name="pt2"> вторая вершина </param>
            /// <returns></returns>
            public double DistanceSqr(CSVectorD3 pt2)
            {
                pt2.x -= x;
                pt2.y -= y;
                pt2.z -= z;
                return (pt2.x * pt2.x + pt2.y * pt2.y + pt2.z * pt2.z);
            }
            /// <summary>
            /// квадратная длина вектора
            /// </summary>
            /// <returns></returns>
            public double SquaredLength()
            {
                return (x * x + y * y + z * z);
            }
            /// <summary>
            /// получение координаты по индексу
            /// </summary>
            /// <param name="nDim"> индекс координаты, 0 - x, 1 - y, 2 - z</param>
            /// <returns>координата 0 - x, 1 - y, 2 - z</returns>
            public double this[int nDim]
            {
                // Any index other than 0 or 1, including negative or large values, reads z.
                get
                {
                    switch (nDim)
                    {
                        case 0: return x;
                        case 1: return y;
                        default: return z;
                    }
                }
                set
                {
                    // On write, indices outside 0..2 are silently ignored, unlike the getter,
                    // which falls back to z.
                    switch (nDim)
                    {
                        case 0: x = value; break;
                        case 1: y = value; break;
                        case 2: z = value; break;
                    }
                }
            }
            /// <summary>
            /// Вовзращает угол между двумя векторами.
            /// </summary>
            /// <param name="vector2"> вторая векторная величина </param>
            /// <returns> результирующая величина угла </returns>

            public double AngleTo(CSVectorD3 vector2)
            {
                // As in the float version, the result is the angle in radians only for unit
                // vectors; the clamp just keeps Acos defined.
                double f = Dot(vector2);

                // Контроль границ значений функции арккосинуса
                if (f < -1.0) f = -1.0;
                else if (f > 1.0) f = 1.0;
                return Math.Acos(f);
            }
            /// <summary>
            /// полная длина вектора
            /// </summary>
            /// <returns></returns>
            public double Length()
            {
                return Math.Sqrt(x * x + y * y + z * z);
            }
            /// <summary>
            /// обращение направления вектора
            /// </summary>
            public void Inverse()
            {
                x = -x;
                y = -y;
                z = -z;
            }
            /// <summary>
            /// скалярное произведение
            /// </summary>
            /// <param name="vector2"> второй вектор</param>
            /// <returns></returns>
            public double Dot(CSVectorD3 vector2)
            {
                return x * vector2.x + y * vector2.y + z * vector2.z;
            }
            /// <summary>
            /// векторное произведение
            /// </summary>
            /// <param name="vector2"> второй вектор</param>
            /// <returns></returns>
            public CSVectorD3 Cross(CSVectorD3 vector2)
            {
                return new CSVectorD3(y * vector2.z - z * vector2.y, z * vector2.x - x * vector2.z, x * vector2.y - y * vector2.x);
            }
            /// <summary>
            /// Приведение к единичной длине и построение ортонормированного базиса
            /// </summary>
            /// <param name="vtU">результат: первый базисный вектор</param>
            /// <param name="vtV">результат: второй базисный вектор</param>
            public void GenerateOrthonormalBasis(out CSVectorD3 vtU, out CSVectorD3 vtV)
            {
                Normalize();
                GenerateComplementBasisOnUnit(out vtU, out vtV);
            }
            /// <summary>
            /// Создает в двух векторах ортонормированный базис, дополняющий заданный
            /// </summary>
            /// <param name="vtU">результат: первый базисный вектор</param>
            /// <param name="vtV">результат: второй базисный вектор</param>
            public void GenerateComplementBasisOnUnit(out CSVectorD3 vtU, out CSVectorD3 vtV)
            {
                vtU = new CSVectorD3();
                vtV = new CSVectorD3();

                double d;
                // Same plane choice and construction as the float version, computed fully in
                // double.
                if (Math.Abs(x) >= Math.Abs(y))
                {
                    d = Math.Sqrt(x * x + z * z);
                    if (d != 0)
                        d = 1 / d;
                    else
                        return;

                    vtU.x = -z * d;
                    vtU.y = 0;
                    vtU.z = x * d;

                    // V = D x U
                    vtV.x = y * vtU.z;
                    vtV.y = z * vtU.x - x * vtU.z;
                    vtV.z = -y * vtU.x;
                }
                else
                {
                    d = Math.Sqrt(y * y + z * z);
                    if (d != 0)
                        d = 1 / d;
                    else
                        return;

                    vtU.x = 0;
                    vtU.y = z * d;
                    vtU.z = -y * d;

                    // V = D x U
                    vtV.x = y * vtU.z - z * vtU.y;
                    vtV.y = -x * vtU.z;
                    vtV.z = x * vtU.y;
                }
            }

            /// <summary>
            /// Приведение к единичной длине.
            /// </summary>
            /// <returns> длина исходного вектора </returns>
            public double Normalize()
            {
                double k;
                k = x * x + y * y + z * z;
                // Same cutoff as the float version: a squared length under 1e-6 clears the vector
                // and returns 0. Otherwise the original length is returned.
                if (k < 1e-06)
                {
                    x = 0;
                    y = 0;
                    z = 0;
                    return 0;
                }

                k = Math.Sqrt(k);
                x /= k;
                y /= k;
                z /= k;
                return k;
            }


            #region Operators

            /// <summary>
            /// Absolute tolerance of 1e-6 per coordinate, tighter than CSVector3's 1e-5. == is
            /// defined as the negation of this operator, so the two can never disagree.
            /// </summary>
            public static bool operator !=(CSVectorD3 p1, CSVectorD3 p2)
            {
                return (Math.Abs(p1.x - p2.x) > 1e-06 ||
                        Math.Abs(p1.y - p2.y) > 1e-06 ||
                        Math.Abs(p1.z - p2.z) > 1e-06);
            }
            public static bool operator ==(CSVectorD3 p1, CSVectorD3 p2)
            {
                return !(p1 != p2);
            }

            /// <summary> Метод сравнения пары векторов с некоторой точностью </summary>
            /// <param name="other"> объект для сравнения </param>
            /// <param name="fEps"> точность </param>
            /// <returns> результат сравнения </returns>
            public int CompareTo(CSVectorD3 other, double fEps = 1e-06)
            {
                // Lexicographic by x, y, z. A difference counts only when strictly greater than
                // fEps, whereas CSVector3.CompareTo also counts a difference exactly equal to its
                // tolerance.
                if (Math.Abs(x - other.x) > fEps)
                {
                    return x > other.x ? 1 : -1;
                }
                if (Math.Abs(y - other.y) > fEps)
                {
                    return y > other.y ? 1 : -1;
                }
                if (Math.Abs(z - other.z) > fEps)
                {
                    return z > other.z ? 1 : -1;
                }
                return 0;
            }

            /// <summary>
            /// сложение векторов
            /// </summary>
            /// <returns></returns>
            public static CSVectorD3 operator +(CSVectorD3 p1, CSVectorD3 p2)
            {
                return new CSVectorD3(p1.x + p2.x, p1.y + p2.y, p1.z + p2.z);
            }

            /// <summary>
            /// сложение векторов
            /// </summary>
            /// <returns></returns>
            public static CSVectorD3 operator +(CSVectorD3 p1, CSVector3 p2)
            {
                // Adds a float vector to a double vector without first narrowing, so the result
                // keeps double precision.
                return new CSVectorD3(p1.x + p2.x, p1.y + p2.y, p1.z + p2.z);
            }

            /// <summary>
            /// разность векторов
            /// </summary>
            /// <returns></returns>
            public static CSVectorD3 operator -(CSVectorD3 p1, CSVectorD3 p2)
            {
                return new CSVectorD3(p1.x - p2.x, p1.y - p2.y, p1.z - p2.z);
            }

            /// <summary>
            /// обращение направления векторной величины
            /// </summary>
            /// <returns></returns>
            public static CSVectorD3 operator -(CSVectorD3 pt)
            {
                return new CSVectorD3(-pt.x, -pt.y, -pt.z);
            }

            /// <summary>
            /// умножение на скаляр
            /// </summary>
            /// <returns></returns>
            public static CSVectorD3 operator *(CSVectorD3 p1, double factor)
            {
                return new CSVectorD3(p1.x * factor, p1.y * factor, p1.z * factor);
            }

            /// <summary>
            /// деление на скаляр
            /// </summary>
            /// <returns></returns>
            public static CSVectorD3 operator /(CSVectorD3 p1, double factor)
            {
                // Division by zero gives infinities or NaN rather than an exception.
                return new CSVectorD3(p1.x / factor, p1.y / factor, p1.z / factor);
            }

            public override bool Equals(object obj)
            {
                if (obj == null || obj.GetType() != this.GetType())
                {
                    return false;
                }

                return (CSVectorD3)obj == this;
            }

            public override int GetHashCode()
            {
                return (int)(x * 77777.0 + y * 541784.0 + z * 70.0);
            }
            #endregion // Operators

            /// <summary>
            /// проверка на нуль-вектор
            /// </summary>
            /// <returns></returns>
            public bool IsZeroLength()
            {
                // Sum of absolute coordinates below 1e-6, the same L1 test as the float version.
                return (Math.Abs(x) + Math.Abs(y) + Math.Abs(z)) < 1e-06;
            }
        }
        #endregion

    /// <summary>
    /// Container for all the mesh types that follow; each is nested inside it.
    /// </summary>
    public class SqlProcsMeshRepeating
    {
        #region CSMatrixD
        /// <summary>
        /// Affine transform stored as 16 doubles in column-major order. As TransformPoint and
        /// SetToCoordSystem show, entries 0-2, 4-6 and 8-10 are the images of the X, Y and Z axes,
        /// and 12-14 the translation. Entries 3, 7 and 11 are not used when transforming.
        /// </summary>
        public class CSMatrixD
        {
            private double[] m_matrix = new double[16];    // Матрица преобразования (трансформации)

            /// <summary> Конструктор объекта с матрицей аффинной трансформации </summary>
            /// <param name="bSetToIdentity"> признак, что матрица должна быть 
            /// установлена в единичную (нет преобразования), иначе матрица является
            /// не инициализированной (все нули) </param>
            public CSMatrixD(bool bSetToIdentity = true)
            {
                // With false the array keeps its default zeros. That is the state the factory
                // methods expect before they fill every entry themselves.
                if (bSetToIdentity)
                    SetToIdentity();
            }
            /// <summary>
            /// Copies all 16 entries, so the new matrix shares no storage with source.
            /// </summary>
            public CSMatrixD(CSMatrixD source)
            {
                for (int i = 0; i < 16; i++)
                {
                    m_matrix[i] = source.m_matrix[i];
                }
            }
            public CSMatrixD Clone()
            {
                return new CSMatrixD(this);
            }
            /// <summary>
            /// Applies the full affine map p' = X·px + Y·py + Z·pz + T, where X, Y, Z and T are the
            /// stored columns. Example: with T = (5,0,0) and identity axes, (1,2,3) maps to
            /// (6,2,3).
            /// </summary>
            public CSVectorD3 TransformPoint(CSVectorD3 point)
            {
                double x = m_matrix[0] * point.x + m_matrix[4] * point.y + m_matrix[8] * point.z + m_matrix[12];
                double y = m_matrix[1] * point.x + m_matrix[5] * point.y + m_matrix[9] * point.z + m_matrix[13];
                double z = m_matrix[2] * point.x + m_matrix[6] * point.y + m_matrix[10] * point.z + m_matrix[14];

                return new CSVectorD3(x, y, z);
            }
            /// <summary>
            /// All three results are computed from the original coordinates before point is
            /// overwritten, so no coordinate is read after being changed.
            /// </summary>
            public void TransformPoint(ref CSVectorD3 point)
            {
                double x = m_matrix[0] * point.x + m_matrix[4] * point.y + m_matrix[8] * point.z + m_matrix[12];
                double y = m_matrix[1] * point.x + m_matrix[5] * point.y + m_matrix[9] * point.z + m_matrix[13];
                double z = m_matrix[2] * point.x + m_matrix[6] * point.y + m_matrix[10] * point.z + m_matrix[14];

                point = new CSVectorD3(x, y, z);
            }
            /// <summary>
            /// Float input is widened; the result comes back in double precision.
            /// </summary>
            public CSVectorD3 TransformPoint(CSVector3 point)
            {
                double x = m_matrix[0] * point.x + m_matrix[4] * point.y + m_matrix[8] * point.z + m_matrix[12];
                double y = m_matrix[1] * point.x + m_matrix[5] * point.y + m_matrix[9] * point.z + m_matrix[13];
                double z = m_matrix[2] * point.x + m_matrix[6] * point.y + m_matrix[10] * point.z + m_matrix[14];

                return new CSVectorD3(x, y, z);
            }
            /// <summary>
            /// Direction transform: the translation column is left out, so a pure translation
            /// returns the vector unchanged.
            /// </summary>
            public CSVectorD3 TransformVector(CSVectorD3 vector)
            {
                double x = m_matrix[0] * vector.x + m_matrix[4] * vector.y + m_matrix[8] * vector.z + 0;
                double y = m_matrix[1] * vector.x + m_matrix[5] * vector.y + m_matrix[9] * vector.z + 0;
                double z = m_matrix[2] * vector.x + m_matrix[6] * vector.y + m_matrix[10] * vector.z + 0;

                return new CSVectorD3(x, y, z);
            }
            public CSVectorD3 TransformVector(CSVector3 vector)
            {
                double x = m_matrix[0] * vector.x + m_matrix[4] * vector.y + m_matrix[8] * vector.z + 0;
                double y = m_matrix[1] * vector.x + m_matrix[5] * vector.y + m_matrix[9] * vector.z + 0;
                double z = m_matrix[2] * vector.x + m_matrix[6] * vector.y + m_matrix[10] * vector.z + 0;

                return new CSVectorD3(x, y, z);
            }
            /// <summary> Преобразование векторной величины при помощи данной матрицы трансформации </summary>
            /// <param name="vector"> векторная величина - исходная и результирующая </param>
            public void TransformVector(ref CSVectorD3 vector)
            {
                double x = m_matrix[0] * vector.x + m_matrix[4] * vector.y + m_matrix[8] * vector.z + 0;
                double y = m_matrix[1] * vector.x + m_matrix[5] * vector.y + m_matrix[9] * vector.z + 0;
                double z = m_matrix[2] * vector.x + m_matrix[6] * vector.y + m_matrix[10] * vector.z + 0;

                vector = new CSVectorD3(x, y, z);
            }
            /// <summary> Свойство определения матрицы transformation, как матрицы только переноса. </summary>
            /// <returns> признак "матрица транслирует точку без масштабирования и поворотов" </returns>
            public bool IsTranslationOnly
            {
                // Sums how far the upper-left 3x3 block is from identity and accepts a total below
                // 1e-4. The translation column is free, and entries 3, 7, 11 and 15 are not
                // examined.
                get { return Math.Abs(m_matrix[0] - 1.0) + Math.Abs(m_matrix[4]) + Math.Abs(m_matrix[8]) +
                             Math.Abs(m_matrix[1]) + Math.Abs(m_matrix[5] - 1.0) + Math.Abs(m_matrix[9]) +
                             Math.Abs(m_matrix[2]) + Math.Abs(m_matrix[6]) + Math.Abs(m_matrix[10] - 1.0) < 0.0001; }
            }
            /// <summary> Получение вектора смещения, если матрица является матрицей смещения </summary>
            /// <returns> результат </returns>
            public CSVectorD3 GetTranslation()
            {
                // Throws unless IsTranslationOnly holds, so callers test that first, as
                // CSMesh.TransformBy does.
                if (!IsTranslationOnly)
                    throw new Exception("This not translation only matrix");
                return new CSVectorD3(m_matrix[12], m_matrix[13], m_matrix[14]);
            }
            /// <summary> Свойство определения матрицы transformation, как единичной матрицы. </summary>
            /// <returns> признак "матрица является единичной, не трансформирует точку" </returns>
            public bool IsIdentity
            {
                get
                {
                    // Two-step test. The absolute values of all 16 entries must total 4 within
                    // 1e-4, and each diagonal entry must be within 1e-4 of 1. Together these leave
                    // almost nothing for off-diagonal entries, so any translation fails; T =
                    // (5,0,0) makes the total 9.
                    double fSum = 0;
                    for (int i = 0; i < 16; i++)
                    {
                        fSum += Math.Abs(m_matrix[i]);
                    }

                    if (fSum < 4.0 - 0.0001 || fSum > 4.0 + 0.0001)
                        return false;

                    return Math.Abs(m_matrix[0] - 1.0) < 0.0001 && Math.Abs(m_matrix[5] - 1.0) < 0.0001 &&
                           Math.Abs(m_matrix[10] - 1.0) < 0.0001 && Math.Abs(m_matrix[15] - 1.0) < 0.0001;
                }
            }
            /// <summary> Создает матрицу преобразования (трансформации), которая выравнивает исходную СК до конечного положения </summary>
            /// <param name="ptOrigSour"> начало исходной системы координат </param>
            /// <returns> Матрица выравнивания координат графического объекта </returns>
            public static CSMatrixD CreateAlignCoordSys(CSVectorD3 ptOrigSour, CSVectorD3 vtXSour, CSVectorD3 vtYSour, CSVectorD3 vtZSour,
                CSVectorD3 ptOrigDest, CSVectorD3 vtXDest, CSVectorD3 vtYDest, CSVectorD3 vtZDest)
            {
                // inv maps world points into the source frame's local coordinates, and dest maps
                // local coordinates into the destination frame. SetToProduct multiplies left by
                // right, so dest * inv applies inv first: ptOrigSour lands on ptOrigDest, and each
                // source axis is carried to the matching destination axis.
                CSMatrixD inv = new CSMatrixD(false);
                inv.SetToCoordSystem(ptOrigSour, vtXSour, vtYSour, vtZSour);
                // If the source axes are degenerate, the inverse becomes all zeros, and the
                // product then maps every point to ptOrigDest.
                inv.Inverse();
                CSMatrixD dest = new CSMatrixD(false);
                dest.SetToCoordSystem(ptOrigDest, vtXDest, vtYDest, vtZDest);
                return dest * inv;
            }
            /// <summary> Создает матрицу преобразования (трансформации) сдвига </summary>
            /// <param name="vtTranslation"> вектор смещения </param>
            /// <returns> матрица трансформации, смещения </returns>
            public static CSMatrixD CreateTranslation(CSVectorD3 vtTranslation)
            {
                // Identity block plus the translation column; the result passes IsTranslationOnly.
                CSMatrixD res = new CSMatrixD(false);
                res.SetToIdentity();
                res.Matr[12] = vtTranslation.x;
                res.Matr[13] = vtTranslation.y;
                res.Matr[14] = vtTranslation.z;
                return res;
            }
            /// <summary> Создает матрицу преобразования (трансформации) масштабирования </summary>
            /// <param name="fScaleAll"> величина масштабирования </param>
            /// <param name="ptCenter"> центр растяжения (0,0,0) </param>
            /// <returns> матрица трансформации, масштабирования </returns>
            public static CSMatrixD CreateScaling(double fScaleAll, CSVectorD3 ptCenter = new CSVectorD3())
            {
                // The default ptCenter is the zero vector, for which SetToScaling adds no
                // translation.
                return new CSMatrixD().SetToScaling(fScaleAll, ptCenter);
            }
            /// <summary> Создает матрицу по началу и трем осям координат
            /// Трансформация из текущей системы в мировую </summary>
            /// <param name="ptOrig"> начало координат </param>
            /// <param name="vtX"> оси Х </param>
            /// <param name="vtY"> оси Y </param>
            /// <param name="vtZ"> оси Z </param>
            /// <returns> матрица системы координат </returns>
            public static CSMatrixD CreateCoordSystem(CSVectorD3 ptOrig, CSVectorD3 vtX, CSVectorD3 vtY, CSVectorD3 vtZ)
            {
                // The axes go into the columns as given, without normalizing or orthogonalizing,
                // so scaled or skewed axes produce scaling or skew.
                CSMatrixD res = new CSMatrixD(false);
                res.SetToCoordSystem(ptOrig, vtX, vtY, vtZ);
                return res;
            }        

            /// <summary> Выравнивание системы координат по заданным видам </summary>
            /// <param name="ptOrigSour"> исходная система координат </param>
            /// <param name="ptOrigDest"> выравниваемая система координат </param>
            /// <returns> matrix </returns>
            public CSMatrixD SetToAlignCoordSys(CSVectorD3 ptOrigSour, CSVectorD3 vtXSour, CSVectorD3 vtYSour, CSVectorD3 vtZSour,
                CSVectorD3 ptOrigDest, CSVectorD3 vtXDest, CSVectorD3 vtYDest, CSVectorD3 vtZDest)
            {
                // Same composition as CreateAlignCoordSys, written into this instance. Operator *
                // forms the product in a separate matrix and Set copies it back, so this is never
                // read and written in the same pass.
                CSMatrixD inv = new CSMatrixD(false);
                inv.SetToCoordSystem(ptOrigSour, vtXSour, vtYSour, vtZSour);
                inv.Inverse();
                SetToCoordSystem(ptOrigDest, vtXDest, vtYDest, vtZDest);
                CSMatrixD matr = this * inv;
                Set(matr.Matr);
                return this;
            }
            /// <summary> 
            /// Копирует данные в матрицу 
            /// </summary>
            /// <param name="matrixData"> Данные матрицы </param>
            public void Set(double[] matrixData)
            {
                // matrixData needs at least 16 elements. Values are copied, so later changes to
                // matrixData do not affect this matrix.
                for (int i = 0; i < 16; i++)
                {
                    m_matrix[i] = matrixData[i];
                }
            }


            /// <summary> Устанавливает матрицу преобразования (трансформации) в качестве представления СК из местной в мировую </summary>
            /// <param name="ptOrig"> начало координат </param>
            /// <param name="vtX"> вектор X </param>
            /// <param name="vtY"> вектор Y </param>
            /// <returns> матрица преобразования (трансформации) </returns>
            public CSMatrixD SetToCoordSystem(CSVectorD3 ptOrig, CSVectorD3 vtX, CSVectorD3 vtY)
            {
                // Z is derived as X x Y, so it is right-handed relative to the given axes. Its
                // length is |X||Y| times the sine of their angle, which is 1 only when X and Y are
                // orthonormal.
                CSVectorD3 vtZ = vtX.Cross(vtY);
                return SetToCoordSystem(ptOrig, vtX, vtY, vtZ);
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) в качестве представления СК из местной в мировую </summary>
            /// <param name="ptOrig"> начало координат </param>
            /// <param name="vtX"> вектор X </param>
            /// <param name="vtY"> вектор Y </param>
            /// <param name="vtZ"> вектор Z </param>
            /// <returns> матрица преобразования (трансформации) </returns>
            public CSMatrixD SetToCoordSystem(CSVectorD3 ptOrig, CSVectorD3 vtX, CSVectorD3 vtY, CSVectorD3 vtZ)
            {
                // Axes go into columns 0, 1 and 2 and the origin into column 3, with a bottom row
                // of 0,0,0,1, so TransformPoint maps local (1,0,0) to ptOrig + vtX.
                m_matrix[0] = vtX.x;
                m_matrix[1] = vtX.y;
                m_matrix[2] = vtX.z;
                m_matrix[3] = 0.0;

                m_matrix[4] = vtY.x;
                m_matrix[5] = vtY.y;
                m_matrix[6] = vtY.z;
                m_matrix[7] = 0.0;

                m_matrix[8] = vtZ.x;
                m_matrix[9] = vtZ.y;
                m_matrix[10] = vtZ.z;
                m_matrix[11] = 0.0;

                m_matrix[12] = ptOrig.x;
                m_matrix[13] = ptOrig.y;
                m_matrix[14] = ptOrig.z;
                m_matrix[15] = 1.0;
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) масштабирования </summary>
            /// <param name="fScaleAll"> масштаб (растяжение) </param>
            /// <param name="ptCenter"> точка центра растяжения </param>
            /// <returns> матрица трансформации, масштабирования </returns>
            public CSMatrixD SetToScaling(double fScaleAll, CSVectorD3 ptCenter = new CSVectorD3())
            {
                // Negative factors throw, so a mirror cannot be built here; zero is accepted.
                if (fScaleAll < 0)
                    throw new Exception("Negative scale is not supported");
                SetToIdentity();
                m_matrix[0] = fScaleAll;
                m_matrix[5] = fScaleAll;
                m_matrix[10] = fScaleAll;
                // The translation c - c·s keeps the center fixed. With s = 2 and c = (1,1,1) it is
                // (-1,-1,-1), so c maps to 2 - 1 = 1 on each axis, while (2,0,0) maps to
                // (3,-1,-1). A zero center needs no translation, hence the skip.
                if (!ptCenter.IsZeroLength())
                {
                    m_matrix[12] = ptCenter.x - ptCenter.x * fScaleAll;
                    m_matrix[13] = ptCenter.y - ptCenter.y * fScaleAll;
                    m_matrix[14] = ptCenter.z - ptCenter.z * fScaleAll;
                }
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) масштабирования </summary>
            /// <param name="fScaleX"> масштаб X </param>
            /// <param name="fScaleY"> масштаб Y </param>
            /// <param name="fScaleZ"> масштаб Z </param>
            /// <param name="ptCenter"> точка центра растяжения </param>
            /// <returns> матрица трансформации, масштабирования </returns>
            public CSMatrixD SetToScaling(double fScaleX, double fScaleY, double fScaleZ, CSVectorD3 ptCenter = new CSVectorD3())
            {
                // Same rule per axis: each translation term uses that axis's own factor.
                if (fScaleX < 0 || fScaleY < 0 || fScaleZ < 0)
                    throw new Exception("Negative scale is not supported");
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
            /// <summary> Get the csvectord3 representation of the COORDSYSTEM </summary>
            /// <param name="ptOrig"> start point of the coordinate system </param>
            /// <param name="vtX"> X axis ort </param>
            /// <param name="vtY"> Y axis ort </param>
            /// <param name="vtZ"> Z axis ort </param>
            public void GetCoordSystem(out CSVectorD3 ptOrig, out CSVectorD3 vtX, out CSVectorD3 vtY, out CSVectorD3 vtZ)
            {
                // Reads the columns back in the layout SetToCoordSystem writes. The returned axes
                // keep whatever length or scaling the matrix holds.
                vtX.x = m_matrix[0];
                vtX.y = m_matrix[1];
                vtX.z = m_matrix[2];

                vtY.x = m_matrix[4];
                vtY.y = m_matrix[5];
                vtY.z = m_matrix[6];

                vtZ.x = m_matrix[8];
                vtZ.y = m_matrix[9];
                vtZ.z = m_matrix[10];

                ptOrig.x = m_matrix[12];
                ptOrig.y = m_matrix[13];
                ptOrig.z = m_matrix[14];
            }
            /// <summary> Вычисление определителя матрицы трансформации </summary>
            /// <returns> значение определителя </returns>
            private double Determinant()
            {
                // Determinant of the upper-left 3x3 block only. This equals the determinant of the
                // whole affine matrix when the bottom row is 0,0,0,1.
                return m_matrix[0] * m_matrix[5] * m_matrix[10] + m_matrix[1] * m_matrix[6] * m_matrix[8] + m_matrix[2] * m_matrix[4] * m_matrix[9] -
                    m_matrix[2] * m_matrix[5] * m_matrix[8] - m_matrix[1] * m_matrix[4] * m_matrix[10] - m_matrix[0] * m_matrix[6] * m_matrix[9];
            }
            /// <summary> Инверсия матрицы трансформации </summary>
            /// <returns> результат матрица трансформации </returns>
            public CSMatrixD Inverse()
            {
                // Inverts the affine matrix in place. The 3x3 block becomes its adjugate divided
                // by the determinant, and the translation column is solved from the same
                // cofactors.
                double det = this.Determinant();
                // Особый случай
                if (Math.Abs(det) <= 1e-16)
                {
                    // A determinant within 1e-16 of zero clears every entry, including the
                    // bottom-right 1, instead of throwing. The result maps every point to the
                    // origin.
                    for (int i = 0; i < 16; i++)
                        m_matrix[i] = 0.0;
                    return this;
                }

                // temp keeps the original entries, because the formulas below read entries that
                // earlier lines in the sequence have already overwritten in m_matrix.
                double[] temp = this.m_matrix.Clone() as double[];
                double det_inv = 1.0 / det;

                m_matrix[0] = (temp[5] * temp[10] - temp[9] * temp[6]) * det_inv;
                m_matrix[4] = (-temp[4] * temp[10] + temp[8] * temp[6]) * det_inv;
                m_matrix[8] = (temp[4] * temp[9] - temp[8] * temp[5]) * det_inv;
                m_matrix[12] = (-temp[4] * temp[9] * temp[14] - temp[8] * temp[13] * temp[6] - temp[12] * temp[5] * temp[10] +
                    temp[12] * temp[9] * temp[6] + temp[8] * temp[5] * temp[14] + temp[4] * temp[13] * temp[10]) * det_inv;
                m_matrix[1] = (-temp[1] * temp[10] + temp[9] * temp[2]) * det_inv;
                m_matrix[5] = (temp[0] * temp[10] - temp[8] * temp[2]) * det_inv;
                m_matrix[9] = (-temp[0] * temp[9] + temp[8] * temp[1]) * det_inv;
                m_matrix[13] = (temp[0] * temp[9] * temp[14] + temp[8] * temp[13] * temp[2] + temp[12] * temp[1] * temp[10] -
                    temp[12] * temp[9] * temp[2] - temp[8] * temp[1] * temp[14] - temp[0] * temp[13] * temp[10]) * det_inv;
                m_matrix[2] = (temp[1] * temp[6] - temp[5] * temp[2]) * det_inv;
                m_matrix[6] = (-temp[0] * temp[6] + temp[4] * temp[2]) * det_inv;
                m_matrix[10] = (temp[0] * temp[5] - temp[4] * temp[1]) * det_inv;
                m_matrix[14] = (-temp[0] * temp[5] * temp[14] - temp[4] * temp[13] * temp[2] - temp[12] * temp[1] * temp[6] +
                    temp[12] * temp[5] * temp[2] + temp[4] * temp[1] * temp[14] + temp[0] * temp[13] * temp[6]) * det_inv;
                // Entries 3, 7, 11 and 15 are left as they were, so the inverse of a matrix built
                // by SetToCoordSystem keeps its 0,0,0,1 bottom row.
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) вращения вокруг оси Х</summary>
            /// <param name="fAngle"> величина угла в радианах </param>
            /// <returns> матрица трансформации, вращения </returns>
            public CSMatrixD SetToRotationAroundX(double fAngle)
            {
                SetToIdentity();
                // Fills entries 5, 6, 9 and 10. With column-major storage, a point (0,y,z) maps to
                // (0, y·cos + z·sin, -y·sin + z·cos).
                m_matrix[5] = Math.Cos(fAngle);
                m_matrix[6] = -Math.Sin(fAngle);
                m_matrix[9] = -m_matrix[6];
                m_matrix[10] = m_matrix[5];
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) вращения вокруг оси Y</summary>
            /// <param name="fAngle"> величина угла в радианах </param>
            /// <returns> матрица трансформации, вращения </returns>
            public CSMatrixD SetToRotationAroundY(double fAngle)
            {
                SetToIdentity();
                // Fills entries 0, 2, 8 and 10, so a point (x,0,z) maps to (x·cos - z·sin, 0,
                // x·sin + z·cos).
                m_matrix[0] = Math.Cos(fAngle);
                m_matrix[2] = Math.Sin(fAngle);
                m_matrix[8] = -m_matrix[2];
                m_matrix[10] = m_matrix[0];
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) вращения вокруг оси Z </summary>
            /// <param name="fAngle"> величина угла в радианах </param>
            /// <returns> матрица трансформации, вращения </returns>
            public CSMatrixD SetToRotationAroundZ(double fAngle)
            {
                SetToIdentity();
                // Fills entries 0, 1, 4 and 5, so (x,y,0) maps to (x·cos + y·sin, -x·sin + y·cos,
                // 0); e.g. at π/2, (1,0,0) goes to (0,-1,0).
                m_matrix[0] = Math.Cos(fAngle);
                m_matrix[1] = -Math.Sin(fAngle);
                m_matrix[4] = -m_matrix[1];
                m_matrix[5] = m_matrix[0];
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) вращения вокруг произвольной оси </summary>
            /// <param name="vtAxis"> ось вращения </param>
            /// <param name="fAngle"> величина угла в радианах </param>
            /// <returns> матрица трансформации, вращения </returns>
            public CSMatrixD SetToRotation(CSVectorD3 vtAxis, double fAngle)
            {
                SetToIdentity();
                // vtId is a copy, so normalizing it leaves the caller's axis untouched. The 3x3
                // block is filled from cos, sin and products of the unit axis components, and the
                // translation column stays zero, so the axis passes through the origin. A zero
                // axis leaves just cos(angle) on the diagonal.
                CSVectorD3 vtId = vtAxis;
                vtId.Normalize();
                double fCos = Math.Cos(fAngle);
                double fSin = Math.Sin(fAngle);
                m_matrix[0] = fCos + (1 - fCos) * (vtId.x * vtId.x);
                m_matrix[1] = (1 - fCos) * vtId.x * vtId.y - fSin * vtId.z;
                m_matrix[2] = (1 - fCos) * vtId.x * vtId.z + fSin * vtId.y;
                m_matrix[4] = (1 - fCos) * vtId.y * vtId.x + fSin * vtId.z;
                m_matrix[5] = fCos + (1 - fCos) * (vtId.y * vtId.y);
                m_matrix[6] = (1 - fCos) * vtId.y * vtId.z - fSin * vtId.x;
                m_matrix[8] = (1 - fCos) * vtId.z * vtId.x - fSin * vtId.y;
                m_matrix[9] = (1 - fCos) * vtId.z * vtId.y + fSin * vtId.x;
                m_matrix[10] = fCos + (1 - fCos) * (vtId.z * vtId.z);
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) в единичную</summary>
            /// <returns> единичная матрица трансформации </returns>
            public CSMatrixD SetToIdentity()
            {
                // All 16 entries are cleared first so nothing from the previous state survives;
                // then the diagonal is set.
                for (int i = 0; i < 16; i++)
                {
                    m_matrix[i] = 0;
                }

                m_matrix[0] = 1;
                m_matrix[5] = 1;
                m_matrix[10] = 1;
                m_matrix[15] = 1;
                return this;
            }
            /// <summary> Устанавливает матрицу преобразования (трансформации) сдвига</summary>
            /// <param name="vtTranslation"> вектор смещения </param>
            /// <returns> матрица трансформации, сдвига </returns>
            public CSMatrixD SetToTranslation(CSVectorD3 vtTranslation)
            {
                SetToIdentity();
                m_matrix[12] = vtTranslation.x;
                m_matrix[13] = vtTranslation.y;
                m_matrix[14] = vtTranslation.z;
                return this;
            }
            /// <summary> Оператор умножения матриц трансформации </summary>
            /// <param name="matrix1"> первая матрица трансформации </param>
            /// <param name="matrix2"> вторая матрица трансформации </param>
            /// <returns> перемноженная матрица трансформации </returns>
            public static CSMatrixD operator *(CSMatrixD matrix1, CSMatrixD matrix2)
            {
                // Always returns a new matrix and leaves both operands unchanged. Applying matrix1
                // * matrix2 to a point equals applying matrix2 first and then matrix1.
                CSMatrixD tm = new CSMatrixD(false);
                tm.SetToProduct(matrix1, matrix2);
                return tm;
            }

            /// <summary> Установка произведения двух матриц </summary>
            /// <param name="mat1"> первая матрица трансформации </param>
            /// <param name="mat2"> вторая матрица трансформации </param>
            /// <returns> перемноженная матрица трансформации </returns>
            public CSMatrixD SetToProduct(CSMatrixD mat1, CSMatrixD mat2)
            {
                // Standard 4x4 product with column-major indexing: entry (row j, column k) at j +
                // 4k is the sum over i of mat1(j,i)·mat2(i,k). This must not be mat1 or mat2,
                // since entries would be overwritten while still needed; operator * supplies a
                // fresh target.
                double[] matr1 = mat1.Matr,
                    matr2 = mat2.Matr;
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        double val = 0.0;
                        for (int i = 0; i < 4; i++)
                        {
                            val += matr1[j + i * 4] * matr2[i + k * 4];
                        }
                        m_matrix[j + k * 4] = val;
                    }
                }
                return this;
            }
            /// <summary> Доступ к образующей матрице трансформации</summary>
            public double[] Matr
            {
                // Returns the live array, not a copy. Writes through it, as CreateTranslation
                // makes, change the matrix directly.
                get { return m_matrix; }
            }

            /// <summary>
            /// A single shared, mutable instance. CSMesh.NormalizeGraphics returns it directly, so
            /// changing the returned object changes this field for every later user.
            /// </summary>
            public static readonly CSMatrixD Identity = new CSMatrixD(true);
        }
        #endregion CSMatrixD

        #region CSVertexCompressed

        /// <summary>
        /// Mesh vertex with a float position and a normal packed into three bytes, each byte
        /// mapping [-1, 1] onto 0..255. SaveCompressed writes it as 15 bytes.
        /// </summary>
        public class CSVertexCompressed : IComparable, IComparable<CSVertexCompressed>
        {
            public CSVector3 ptPosition;
            /// <summary>
            /// Each instance allocates its own array, so vertices never share normal storage.
            /// </summary>
            public byte[] vtCompressedNormal = new byte[3];

            public CSVertexCompressed()
            {
            }

            public CSVertexCompressed(CSVector3 position, CSVector3 normal)
            {
                ptPosition = position;
                SetNormal(normal);
            }

            /// <summary>
            /// Reads the uncompressed layout of old files: 12 bytes of position, then 12 bytes of
            /// float normal only when bHasNormals. A missing normal is stored as the zero vector,
            /// which packs to 127 in every byte.
            /// </summary>
            internal CSVertexCompressed(BinaryReader reader, bool bHasNormals)
            {
                ptPosition = new CSVector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

                if (bHasNormals)
                {
                    CSVector3 vtNormal = new CSVector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    if (!vtNormal.IsZeroLength())
                        vtNormal.Normalize();

                    SetNormal(vtNormal);
                }
                else
                    SetNormal(CSVector3.NullVector);
            }

            /// <summary>
            /// Reads the 15-byte compressed layout and copies the normal bytes verbatim without
            /// renormalizing; counterpart of SaveCompressed.
            /// </summary>
            internal static CSVertexCompressed ReadCompressed( BinaryReader reader)
            {
                CSVertexCompressed vtCmp = new CSVertexCompressed();
                vtCmp.ptPosition = new CSVector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                vtCmp.vtCompressedNormal[0] = reader.ReadByte();
                vtCmp.vtCompressedNormal[1] = reader.ReadByte();
                vtCmp.vtCompressedNormal[2] = reader.ReadByte();
                return vtCmp;
            }

            public CSVector3 Position
            {
                get { return ptPosition; }
            }

            internal void SaveCompressed( BinaryWriter writer)
            {
                writer.Write(ptPosition.x);
                writer.Write(ptPosition.y);
                writer.Write(ptPosition.z);
                writer.Write(vtCompressedNormal[0]);
                writer.Write(vtCompressedNormal[1]);
                writer.Write(vtCompressedNormal[2]);
            }

            public override string ToString()
            {
                // Shows the decoded normal, so values appear quantized; byte 127 prints as about
                // -0.004 rather than 0.
                return "{Pos=" + ptPosition.ToString() + " Norm=" + GetUncompressedNormal().ToString() + "}";
            }

            /// <summary>
            /// The one-argument comparison used by List.Sort and IComparable applies the 0.05 point
            /// tolerance, which also selects the tolerant normal branch below.
            /// </summary>
            public int CompareTo(CSVertexCompressed other)
            {
                return CompareTo(other, CCSRealFloatExtensions.fPointEps);
            }

            public int CompareTo(CSVertexCompressed other, float fEps = 1e-06f)
            {
                // Position decides first, coordinate by coordinate with fEps; normals only break
                // ties.
                int ret = ptPosition.CompareTo(other.ptPosition, fEps);
                if (ret != 0)
                    return ret;
                // A tolerance above 1/255 (about 0.0039) lets normal bytes differ by one step
                // before they count as different. Smaller tolerances, such as the 0.001 used by
                // CSMesh.CSVertexIndex, require exact byte equality. Example: bytes 127 and 128
                // compare equal at 0.05 but not at 0.001.
                if (fEps > 1.0f / 255.0f)
                {
                    if (Math.Abs(vtCompressedNormal[0] - other.vtCompressedNormal[0]) > 1)
                        return vtCompressedNormal[0] <= other.vtCompressedNormal[0] ? -1 : 1;

                    if (Math.Abs(vtCompressedNormal[1] - other.vtCompressedNormal[1]) > 1)
                        return vtCompressedNormal[1] <= other.vtCompressedNormal[1] ? -1 : 1;

                    if (Math.Abs(vtCompressedNormal[2] - other.vtCompressedNormal[2]) > 1)
                        return vtCompressedNormal[2] <= other.vtCompressedNormal[2] ? -1 : 1;
                }
                else
                {
                    if (vtCompressedNormal[0] != other.vtCompressedNormal[0])
                        return vtCompressedNormal[0] <= other.vtCompressedNormal[0] ? -1 : 1;

                    if (vtCompressedNormal[1] != other.vtCompressedNormal[1])
                        return vtCompressedNormal[1] <= other.vtCompressedNormal[1] ? -1 : 1;

                    if (vtCompressedNormal[2] != other.vtCompressedNormal[2])
                        return vtCompressedNormal[2] <= other.vtCompressedNormal[2] ? -1 : 1;
                }
                return 0;
            }

            /// <summary>
            /// null sorts before every vertex; an argument that is not a vertex throws.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj == null)
                    return 1;

                CSVertexCompressed other = obj as CSVertexCompressed;
                if (other == null)
                    throw new Exception("Object is not a CSVertex!");
                return CompareTo(other);
            }

            /// <summary>
            /// Inverse of the packing in SetNormal: byte b becomes 2b/255 - 1, so 0 gives -1, 255
            /// gives 1 and 127 about -0.004. The result is not renormalized.
            /// </summary>
            public CSVector3 GetUncompressedNormal()
            {
                return new CSVector3((float)2.0 * vtCompressedNormal[0] / 255 - 1, (float)2.0 * vtCompressedNormal[1] / 255 - 1, (float)2.0 * vtCompressedNormal[2] / 255 - 1);
            }

            public void SetNormal(CSVector3 vtNormal)
            {
                // The normal is normalized on a copy, then each component c is stored as
                // truncate((c·0.5 + 0.5)·255). Example: (0,0,1) packs to 127, 127, 255. The
                // (-1,-1,-1) marker from CSMesh.AddTriangleFace normalizes to about -0.577 per
                // component and packs to 53 in all three bytes.
                vtNormal.Normalize();
                vtCompressedNormal[0] = (byte)((vtNormal.x * 0.5f + 0.5f) * 255f);
                vtCompressedNormal[1] = (byte)((vtNormal.y * 0.5f + 0.5f) * 255f);
                vtCompressedNormal[2] = (byte)((vtNormal.z * 0.5f + 0.5f) * 255f);
            }

            /// <summary>
            /// Changes this vertex and returns the same instance, so CSMesh.TransformBy can store
            /// the result back into its list. The position goes through the full affine map in
            /// double and is narrowed back to float.
            /// </summary>
            public CSVertexCompressed TransformBy(CSMatrixD mtTransform)
            {
                // Преобразуем координаты точки
                ptPosition = mtTransform.TransformPoint(ptPosition).To32BitVector();

                // Трансформируем и нормализуем нормаль
                CSVector3 vtNorm = GetUncompressedNormal();
                // The normal is decoded, mapped as a direction with translation ignored, narrowed
                // and repacked. SetNormal renormalizes, so a positive uniform scale leaves the
                // direction unchanged, but every pass re-quantizes it to byte precision.
                SetNormal(mtTransform.TransformVector(vtNorm).To32BitVector());

                return this;
            }
            /// <summary>
            /// Float addition only; the packed normal is untouched because translation does not
            /// change directions.
            /// </summary>
            public CSVertexCompressed TranslateBy( CSVector3 vtTranslation)
            {
                ptPosition += vtTranslation;
                return this;
            }
        }
        #endregion

        /// <summary>
        /// One run of consecutive faces or curves that share an attribute, used as a material
        /// index: items m_nFaceStart through m_nFaceStart + m_nFaceCount - 1. Serialized as three
        /// 32-bit unsigned integers, 12 bytes.
        /// </summary>
        internal class CSAttributeTableRecord
        {
            public uint m_nAttribute;
            public uint m_nFaceStart;
            public uint m_nFaceCount;

            public const int SIZE = 12;

            public CSAttributeTableRecord(BinaryReader reader)
            {
                m_nAttribute = reader.ReadUInt32();
                m_nFaceStart = reader.ReadUInt32();
                m_nFaceCount = reader.ReadUInt32();
            }

            public CSAttributeTableRecord(uint nAttribute, uint nFaceStart, uint nFaceCount)
            {
                m_nAttribute = nAttribute;
                m_nFaceStart = nFaceStart;
                m_nFaceCount = nFaceCount;
            }

            public void Set(uint nAttribute, uint nFaceStart, uint nFaceCount)
            {
                m_nAttribute = nAttribute;
                m_nFaceStart = nFaceStart;
                m_nFaceCount = nFaceCount;
            }

            public void Save(BinaryWriter writer)
            {
                writer.Write(m_nAttribute);
                writer.Write(m_nFaceStart);
                writer.Write(m_nFaceCount);
            }

            public override int GetHashCode()
            {
                return ((17 * 72 + m_nAttribute.GetHashCode()) * 4 + m_nFaceStart.GetHashCode()) * 14 + m_nFaceCount.GetHashCode();
            }
        }

        #region CSCurve
        /// <summary>
        /// Base of the curve kinds stored in CSCurves. Ordering compares MaterialIndex first and
        /// then the subclass comparison, so a sorted curve list is grouped by material, which the
        /// run-based material tables depend on.
        /// </summary>
        public abstract class CSCurve : IComparable, IComparable<CSCurve>
        {
            public abstract int Save(BinaryWriter writer);

            public abstract void TranslateBy(CSVector3 vtMove);

            public abstract void TransformBy(CSMatrixD mtTransform);

            /// <summary>
            /// Must equal the number of bytes Save writes, because CSMesh.SaveVersion20 sums these
            /// sizes to size the stream before writing.
            /// </summary>
            public abstract int GetSize();

            public CSCurve()
            {
                MaterialIndex = 0;
            }
            /// <summary>
            /// Создает копию кривой.
            /// </summary>
            /// <returns></returns>
            public virtual CSCurve Clone()
            {
                // Shallow copy. This is enough for value-type fields; subclasses holding lists,
                // like CSPolyline, override it to copy the list too.
                return MemberwiseClone() as CSCurve;
            }

            /// <summary>
            /// Сравнение двух кривых.
            /// </summary>
            /// <param name="obj"> объект для сравнения. </param>
            /// <returns> результат сравнения. </returns>
            public int CompareTo(object obj)
            {
                if (obj == null)
                    return 1;

                CSCurve other = obj as CSCurve;
                if (other == null)
                    throw new Exception("Object is not a Curve!");
                return CompareTo(other);
            }

            /// <summary>
            /// Сравнение типизированной кривой.
            /// </summary>
            /// <param name="other"> объект для сравнения. </param>
            /// <returns> результат сравнения. </returns>
            public int CompareTo( CSCurve other )
            {
                if( other == null )
                    return 1;
                // Material index compares first: every curve with material 1 sorts before every
                // curve with material 2, whatever their geometry.
                if( MaterialIndex != other.MaterialIndex )
                    return MaterialIndex <= other.MaterialIndex ? -1 : 1;
                return CompareToInternal(other);
            }
            
            /// <summary>
            /// ushort, so 32-bit material values read from files are narrowed when assigned.
            /// </summary>
            public ushort MaterialIndex
            { get; set; }

            /// <summary>
            /// Subclass comparison. The implementations order curves of different classes by class
            /// name, so mixed lists still sort consistently.
            /// </summary>
            public abstract int CompareToInternal(CSCurve other);

            /// <summary>
            /// Grows extDest by the curve's points, transformed by mtTransform when it is not null.
            /// </summary>
            public abstract void CalculateExtents(CSExtents extDest, CSMatrixD mtTransform = null);

            public abstract bool IntersectBox( CSBox box );
        }

        #region CSPolyline
        /// <summary> Полилиния - набор последовательных отрезков от точки к точке </summary>
        /// <remarks> Полилиния описывает последовательный набор точек: одна точка (вырожденный случай), 
        /// две точки (отрезок) или более. Объекты имеют переменный размер в хранилище. 
        /// Реализует интерфейс IComparable для определения одинаковых полилиний</remarks>
        public class CSPolyline : CSCurve, IComparable<CSPolyline>
        {
            /// <summary> Список точек, принимающий в себя все точки полилинии </summary>
            public List<CSVector3> Points;
            /// <summary> Пустой конструктор полилинии, подразумевающий создание списка без начальной точки </summary>
            public CSPolyline()
            {
                Points = new List<CSVector3>();
            }
            /// <summary> Конструктор полилинии, по готовому списку точект </summary>
            /// <param name="points"> список точек </param>
            public CSPolyline(IEnumerable<CSVector3> points)
            {
                // Copies the sequence into a new list, so later changes to the source collection
                // do not reach this polyline.
                Points = points.ToList();
            }


            /// <summary> Конструктор полилинии, для случая, если к нему приходит простой отрезок состоящий только из 2-х точек </summary>
            /// <param name="ptStart"> начальная точка </param>
            /// <param name="ptEnd"> конечная точка </param>
            public CSPolyline(CSVector3 ptStart, CSVector3 ptEnd)
            {
                Points = new List<CSVector3>(2);
                Points.Add(ptStart);
                Points.Add(ptEnd);
            }

            /// <summary> Конструктор полилинии, чтение точек из потока </summary>
            /// <param name="nPoints"> количество точек </param>
            /// <param name="reader"> поток данных для чтения полилинии </param>
            public CSPolyline(int nPoints, BinaryReader reader)
            {
                // CSCurves has already read the point count as the type tag; this constructor
                // reads only the nPoints coordinate triples.
                Points = new List<CSVector3>(nPoints);
                for (int i = 0; i < nPoints; i++)
                {
                    Points.Add(new CSVector3(reader));
                }

                // Упорядочиваем точки отрезка от меньшей к большей
                if (Points.Count == 2)
                {
                    // A two-point segment is stored with the lower point first under the 0.05
                    // tolerance, so the same segment read in either direction compares equal. Only
                    // this reading constructor reorders; the other constructors keep the given
                    // order.
                    if (Points[0].CompareTo(Points[1], CCSRealFloatExtensions.fPointEps) > 0)
                    {
                        var tmp = Points[1];
                        Points[1] = Points[0];
                        Points[0] = tmp;
                    }
                }
            }

            /// <summary> Клонирование полилинии вместе со списком точек </summary>
            /// <returns> клонированная линия </returns>
            public override CSCurve Clone()
            {
                // MemberwiseClone would share the Points list, so a fresh copy is made. CSVector3
                // elements are values, so the copy is fully independent.
                CSPolyline clone = MemberwiseClone() as CSPolyline;
                clone.Points = Points.ToList();
                return clone;
            }
            /// <summary> Сохранение полилинии в поток данных для последующей записи </summary>
            /// <param name="writer"> поток данных для записи </param>
            /// <returns> размер данных </returns>
            public override int Save(BinaryWriter writer)
            {
                // The point count is written first and doubles as the type tag that CSCurves
                // reads. Any positive value means a polyline with that many points, which
                // separates it from the negative circle and arc tags.
                writer.Write(Points.Count);
                for (int i = 0; i < Points.Count; i++)
                {
                    Points[i].Save(writer);
                }
                // Returns 4 + 12·n bytes, e.g. 28 for a two-point segment, the same figure GetSize
                // gives.
                return sizeof(int) + sizeof(float) * 3 * Points.Count;
            }

            /// <summary> Получение размера полилинии </summary>
            /// <returns> размер данных </returns>
            public override int GetSize()
            {
                return sizeof(Int32) + sizeof(float) * 3 * Points.Count;
            }

            /// <summary> Смещение полилинии </summary>
            /// <param name="vtMove">смещение полилинии </param>
            public override void TranslateBy(CSVector3 vtMove)
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    Points[i] = Points[i] + vtMove;
                }
            }

            /// <summary> Трансформация полилинии с сохранением координат в 32-битном формате float </summary>
            /// <param name="mtTransform">матрица трансформации </param>
            public override void TransformBy(CSMatrixD mtTransform)
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    // Each point is transformed in double and narrowed back to float, so repeated
                    // transforms accumulate float rounding.
                    Points[i] = mtTransform.TransformPoint(Points[i]).To32BitVector();
                }
            }

            /// <summary> Сравнение типа </summary>
            /// <param name="other"> объект сравнения </param>
            /// <returns> результат сравнения </returns>
            public override int CompareToInternal(CSCurve other)
            {
                // A different class is ordered by class name. Within this class, fewer points come
                // first, then points are compared one by one with the 0.05 tolerance.
                if (other == null)
                    return 1;

                CSPolyline polyline = (other as CSPolyline);
                if (polyline == null)
                    return typeof(CSPolyline).Name.CompareTo(other.GetType().Name);

                if (Points.Count != polyline.Points.Count)
                    return Points.Count <= polyline.Points.Count ? -1 : 1;

                for (int i = 0; i < Points.Count; i++)
                {
                    int diff = Points[i].CompareTo(polyline.Points[i], CCSRealFloatExtensions.fPointEps);
                    if (diff != 0)
                        return diff;
                }

                return 0;
            }

            /// <summary> Сравнение типизированной полилинии </summary>
            /// <param name="other"> объект сравнения </param>
            /// <returns> результат сравнения </returns>
            public int CompareTo(CSPolyline other)
            {
                return CompareToInternal(other);
            }


            /// <summary>
            /// Only the points are added. They bound every segment exactly, even after an affine
            /// transform, because segments stay straight.
            /// </summary>
            public override void CalculateExtents(CSExtents extDest, CSMatrixD mtTransform)
            {
                if (mtTransform == null)
                {
                    foreach (CSVector3 pt in Points)
                    {
                        extDest.AddPoint(pt);
                    }
                }
                else
                {
                    foreach (CSVector3 pt in Points)
                    {
                        extDest.AddPoint(mtTransform.TransformPoint(pt));
                    }
                }
            }


            public override bool IntersectBox(CSBox box)
            {
                // A single-point polyline has no segment, so the loop never runs and the result is
                // false even when that point lies inside the box.
                CSExtents extBox = box.GetExtents();

                // Each segment runs a quick test of whether its own axis-aligned extents overlap
                // the box's axis-aligned extents before the exact segment test.
                for (int i = 0; i < Points.Count - 1; i++)
                {
                    CSVectorD3 ptBeg = Points[i];
                    CSVectorD3 ptEnd = Points[i + 1];

                    if (extBox.IsIntersects(new CSExtents(ptBeg, ptEnd)))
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
        #endregion
        #region CSCircle
        /// <summary> Кривая окружности </summary>
        /// <remarks> Определяет окружность с центром в точке и плоскостью, определяемой нормалью. 
        /// Окружность с нулевым радиусом или с ненормированной нормалью не имеет точек выборки.</remarks>
        public class CSCircle : CSCurve, IComparable<CSCircle>
        {
            /// <summary> Центр окружности </summary>
            public CSVector3 ptCenter;
            /// <summary> Нормаль плоскости, на которой расположена окружность </summary>
            public CSVector3 vtNormal;
            /// <summary> Радиус окружности, при нулевом значении окружность не отображается </summary>
            public float fRadius;

            /// <summary>
            /// Negative tag written before the data so CSCurves can tell circles from polylines,
            /// whose tag is a positive point count.
            /// </summary>
            public const int TYPE = -100;

            /// <summary>
            /// Payload size without the tag: center and normal at 12 bytes each plus the 4-byte
            /// radius make 28. Save and GetSize add 4 for the tag.
            /// </summary>
            public const int SIZE = 28;

            public CSCircle()
            {
            }

            /// <summary>
            /// Called after CSCurves has consumed the tag. Reads center, normal and radius in the
            /// order Save writes them.
            /// </summary>
            public CSCircle(BinaryReader reader)
            {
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
                return sizeof(Int32) + (3 + 3 + 1) * sizeof(float); // тип + CSVector3 * 2 + fRadius
            }
            public override int GetSize()
            {
                return sizeof(Int32) + (3 + 3 + 1) * sizeof(float); // тип + CSVector3 * 2 + fRadius
            }

            public override void TranslateBy(CSVector3 vtMove)
            {
                ptCenter += vtMove;
            }

            public override void TransformBy(CSMatrixD mtTransform)
            {
                // The center is mapped as a point; the normal below is mapped as a direction and
                // renormalized.
                ptCenter = mtTransform.TransformPoint(ptCenter).To32BitVector();
                CSVector3 vtU;
                CSVector3 vtV;
                // The basis comes from the normal before it is transformed, because U must lie in
                // the circle's original plane for its mapped length to be a radius.
                vtNormal.GenerateComplementBasisOnUnit(out vtU, out vtV);
                // The new radius is the length of the mapped vector U·r, where U is a unit vector
                // in the plane when the normal is unit. Under a uniform scale by 2, radius 5
                // becomes 10; under non-uniform scaling only that one in-plane direction is
                // measured.
                fRadius = (float)mtTransform.TransformVector(vtU * fRadius).Length();
                vtNormal = mtTransform.TransformVector(vtNormal).To32BitVector();
                vtNormal.Normalize();
            }

            /// <summary> Выборка точек окружности </summary>
            /// <param name="nPointsCount"> количество точек выборки </param>
            /// <returns> массив точек окружности, пустой для некорректной окружности </returns>
            public CSVector3[] GetSamplePoints(int nPointsCount = 0)
            {
                // Default count: start at 3, add 1 when the radius exceeds 100, add one per full
                // 500 of radius, then triple. Examples: radius 50 gives 9 points, 150 gives 12,
                // and 1200 gives (3 + 1 + 2)·3 = 18.
                if (nPointsCount <= 0)
                {
                    nPointsCount = 3;
                    if (fRadius > 100)
                        nPointsCount++;
                    nPointsCount += (int)(fRadius / 500);
                    nPointsCount *= 3; // 9 точек для маленького круга, от 12 для большого
                }

                // A normal whose length is off from 1 by more than 1e-5, or a radius under 0.001,
                // yields an empty array. Callers then add no extents and find no intersection.
                if (Math.Abs(vtNormal.Length() - 1) > 1e-05 || fRadius < 0.001)
                    return new CSVector3[] { };

                CSVector3 vtU;
                CSVector3 vtV;

                vtNormal.GenerateComplementBasisOnUnit(out vtU, out vtV);
                vtU *= fRadius;
                vtV *= fRadius;

                CSVector3[] arrPoints = new CSVector3[nPointsCount];
                // The step divides 2π by n - 1, so the first and last samples both fall at angle 0
                // and coincide, closing the loop; 9 samples give 8 chords of 45° each.
                float fStep = (float)(2 * Math.PI / (nPointsCount - 1));

                for (int i = 0; i < nPointsCount; i++)
                {
                    float angle = fStep * i;
                    // center + U·r·cos + V·r·sin traces the circle in the plane spanned by the
                    // unit vectors U and V.
                    arrPoints[i] = ptCenter + vtU * (float)Math.Cos(angle) + vtV * (float)Math.Sin(angle);
                }

                return arrPoints;
            }
            public override bool IntersectBox(CSBox box)
            {
                CSExtents extBox = box.GetExtents();
                CSVector3[] arrPoints = GetSamplePoints();

                for (int i = 0; i < arrPoints.Length; i++)
                {
                    CSVectorD3 ptBeg = arrPoints[i];
                    // The modulo wraps the last index back to 0. Because the first and last
                    // samples coincide, that closing chord has zero length.
                    CSVectorD3 ptEnd = arrPoints[(i + 1) % arrPoints.Length];

                    if (extBox.IsIntersects(new CSExtents(ptBeg, ptEnd)))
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
                    // Extents come from the samples only, so between samples they can fall
                    // slightly inside the true circle.
                    foreach (CSVector3 pt in GetSamplePoints())
                    {
                        extDest.AddPoint(pt);
                    }
                }
                else
                {
                    foreach (CSVector3 pt in GetSamplePoints())
                    {
                        extDest.AddPoint(mtTransform.TransformPoint(pt));
                    }
                }
            }

            public override int CompareToInternal(CSCurve other)
            {
                if (other == null)
                    return 1;

                CSCircle circle = (other as CSCircle);
                if (circle == null)
                    return typeof(CSCircle).Name.CompareTo(other.GetType().Name);

                // Order: class name, radius with the 0.05 tolerance, center with 0.05, then the
                // normal with the much tighter 1e-6.
                if (CCSRealFloatExtensions.RealNotEquals(fRadius, circle.fRadius, CCSRealFloatExtensions.fPointEps))
                    return fRadius > circle.fRadius ? 1 : -1;

                int diff = ptCenter.CompareTo(circle.ptCenter, CCSRealFloatExtensions.fPointEps);
                if (diff != 0)
                    return diff;

                diff = vtNormal.CompareTo(circle.vtNormal, 1e-06f);
                if (diff != 0)
                    return diff;

                return 0;
            }

            public int CompareTo(CSCircle other)
            {
                return CompareToInternal(other);
            }

            public override string ToString()
            {
                return string.Format("Circle C={0} N={1} R={2:0.000}", ptCenter.ToString(), vtNormal.ToString(), fRadius);
            }

        }
        #endregion
        #region CSCircleArc
        /// <summary> Дуга окружности </summary>
        /// <remarks> Дуга окружности строится от оси vtUAxis в сторону оси vtVAxis вокруг центра на угол fArcAngle.</remarks>
        public class CSCircleArc : CSCurve, IComparable<CSCircleArc>
        {
            /// <summary>
            /// Arc points are center + U·cos(t) + V·sin(t) for t from 0 to |fArcAngle|. U and V
            /// carry the radius in their length and are used as stored, not normalized.
            /// </summary>
            public CSVector3 ptCenter;
            public CSVector3 vtUAxis;
            public CSVector3 vtVAxis;
            public float fArcAngle;

            /// <summary>
            /// Negative tag that CSCurves reads to construct an arc.
            /// </summary>
            public const int TYPE = -101;

            /// <summary>
            /// Center, U and V at 12 bytes each plus the 4-byte angle make 40; Save and GetSize
            /// report 44 including the tag.
            /// </summary>
            public const int SIZE = 40;

            public CSCircleArc()
            {
            }

            public CSCircleArc(BinaryReader reader)
            {
                ptCenter = new CSVector3(reader);
                vtUAxis = new CSVector3(reader);
                vtVAxis = new CSVector3(reader);
                fArcAngle = reader.ReadSingle();
            }

            public override int Save(BinaryWriter writer)
            {
                writer.Write(TYPE);
                ptCenter.Save(writer);
                vtUAxis.Save(writer);
                vtVAxis.Save(writer);
                writer.Write(fArcAngle);
                return (4 + 40);
            }
            public override int GetSize()
            {
                return (4 + 40);
            }

            public override void TranslateBy(CSVector3 vtMove)
            {
                ptCenter += vtMove;
            }

            public override void TransformBy(CSMatrixD mtTransform)
            {
                ptCenter = mtTransform.TransformPoint(ptCenter).To32BitVector();
                // U and V are mapped as directions without renormalizing, so scaling changes the
                // radius through their lengths.
                vtUAxis = mtTransform.TransformVector(vtUAxis).To32BitVector();
                vtVAxis = mtTransform.TransformVector(vtVAxis).To32BitVector();
            }

            /// <summary> Выборка точек дуги </summary>
            /// <param name="nPointsCount"> количество точек выборки </param>
            /// <returns> массив точек дуги </returns>
            public CSVector3[] GetSamplePoints(int nPointsCount = 0)
            {
                if (nPointsCount <= 0)
                {
                    // The default count uses |U| as the radius with the same rule as CSCircle;
                    // e.g. |U| = 150 gives 12 points.
                    float fRadius = vtUAxis.Length();
                    nPointsCount = 3;
                    if (fRadius > 100)
                        nPointsCount++;
                    nPointsCount += (int)(fRadius / 500);
                    nPointsCount *= 3; // 9 точек для маленького круга, от 12 для большого
                }

                CSVector3[] arrPoints = new CSVector3[nPointsCount];
                // The step spreads n points over |fArcAngle|, both ends included, so a negative
                // angle is swept like its absolute value. Example: π/2 with 9 points gives steps
                // of π/16.
                float fStep = Math.Abs(fArcAngle) / (nPointsCount - 1);
                for (int i = 0; i < nPointsCount; i++)
                {
                    float angle = fStep * i;
                    arrPoints[i] = ptCenter + vtUAxis * (float)Math.Cos(angle) + vtVAxis * (float)Math.Sin(angle);
                }
                return arrPoints;
            }

            public override bool IntersectBox(CSBox box)
            {
                CSExtents extBox = box.GetExtents();
                CSVector3[] arrPoints = GetSamplePoints();

                // Unlike the circle, no closing chord is tested, only the n - 1 chords between
                // consecutive samples.
                for (int i = 0; i < arrPoints.Length - 1; i++)
                {
                    CSVectorD3 ptBeg = arrPoints[i];
                    CSVectorD3 ptEnd = arrPoints[i + 1];

                    if (extBox.IsIntersects(new CSExtents(ptBeg, ptEnd)))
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
                    foreach (CSVector3 pt in GetSamplePoints())
                    {
                        extDest.AddPoint(pt);
                    }
                }
                else
                {
                    foreach (CSVector3 pt in GetSamplePoints())
                    {
                        extDest.AddPoint(mtTransform.TransformPoint(pt));
                    }
                }
            }

            public override int CompareToInternal(CSCurve other)
            {
                if (other == null)
                    return 1;

                CSCircleArc circleArc = (other as CSCircleArc);
                if (circleArc == null)
                    return typeof(CSCircleArc).Name.CompareTo(other.GetType().Name);

                // Order: class name, angle with 1e-5, center with 0.05, then U and V with 1e-5.
                if (CCSRealFloatExtensions.RealNotEquals(fArcAngle, circleArc.fArcAngle, 1e-05f))
                    return fArcAngle > circleArc.fArcAngle ? 1 : -1;

                int diff = ptCenter.CompareTo(circleArc.ptCenter, CCSRealFloatExtensions.fPointEps);
                if (diff != 0)
                    return diff;

                diff = vtUAxis.CompareTo(circleArc.vtUAxis, 1e-05f);
                if (diff != 0)
                    return diff;

                diff = vtVAxis.CompareTo(circleArc.vtVAxis, 1e-05f);
                if (diff != 0)
                    return diff;

                return 0;
            }

            public int CompareTo(CSCircleArc other)
            {
                return CompareToInternal(other);
            }

            public override string ToString()
            {
                return string.Format("CircleArc C={0} U={1} V={2} R={3:0.000}", this.ptCenter, this.vtUAxis, this.vtVAxis, this.fArcAngle);
            }
        }
        #endregion
        /// <summary>
        /// Sorted, duplicate-free set of curves. Sorting by CSCurve.CompareTo keeps curves grouped
        /// by material. The serialized form is the curve records followed by a material run table
        /// built from those groups.
        /// </summary>
        public class CSCurves : IComparable, IComparable<CSCurves>
        {
            public IEnumerable<CSCurve> Curves
            {
                get { return arrCurves; }
            }
            public int Count { get { return arrCurves.Count; } }

            /// <summary>
            /// BinarySearch returns the index of an equal curve or the complement of the insertion
            /// point. An equal curve, same material and geometry within tolerance, means the new
            /// one is dropped; otherwise it is inserted where the list stays sorted.
            /// </summary>
            public void AddCurve(CSCurve curve)
            {
                int nIndex = arrCurves.BinarySearch(curve);
                if (nIndex < 0)
                {
                    arrCurves.Insert(~nIndex, curve);
                }
            }

            public void TranslateBy(CSVector3 vtMove)
            {
                foreach (CSCurve curve in arrCurves)
                {
                    curve.TranslateBy(vtMove);
                }
            }

            public void TransformBy(CSMatrixD mtTransform)
            {
                foreach (CSCurve curve in arrCurves)
                {
                    curve.TransformBy(mtTransform);
                }
                // Transforming can change the order, so the list is re-sorted to keep AddCurve's
                // BinarySearch and the material runs valid.
                arrCurves.Sort();
            }

            #region CSCurves
            public CSCurves()
            {
            }

            /// <summary>
            /// nCurves and nCurvesMaterialTableSize come from the mesh header; the stream must be
            /// positioned at the first curve record.
            /// </summary>
            internal CSCurves(BinaryReader reader, int nCurves, int nCurvesMaterialTableSize)
            {
                arrCurves = new List<CSCurve>(nCurves);
                // With no curves nothing more is read; no material data follows in the stream for
                // this block.
                if (nCurves == 0)
                    return;

                for (int i = 0; i < nCurves; i++)
                {
                    int nType = reader.ReadInt32();
                    // The tag selects the record type: a positive tag is a polyline point count,
                    // at most 19900; -100 is a circle and -101 an arc; anything else throws.
                    if (nType > 0)
                    {
                        if (nType > 19900)
                            throw new Exception("Unsupported polyline size: " + nType);
                        arrCurves.Add(new CSPolyline(nType,reader));  // если nType - положительное число, то получаем полилинию, иначе окружность или дуга окружности
                    }
                    else if (nType == CSCircle.TYPE)
                        arrCurves.Add(new CSCircle(reader));
                    else if (nType == CSCircleArc.TYPE)
                        arrCurves.Add(new CSCircleArc(reader));
                    else
                        throw new Exception("Unsupported curve type: " + nType);
                }

                // A zero table size means the older layout, with one 32-bit material index per
                // curve, narrowed to ushort.
                if (nCurvesMaterialTableSize == 0)
                {
                    for (int i = 0; i < nCurves; i++)
                    {
                        arrCurves[i].MaterialIndex = (ushort)reader.ReadUInt32();
                    }
                }
                else
                {
                    List<CSAttributeTableRecord> tblAttributes = new List<CSAttributeTableRecord>(nCurvesMaterialTableSize);
                    for (int i = 0; i < nCurvesMaterialTableSize; i++)
                    {
                        tblAttributes.Add(new CSAttributeTableRecord(reader));
                    }

                    foreach (var attr in tblAttributes)
                    {
                        // The sum is computed in 64 bits so that a huge start plus count cannot
                        // wrap around in 32-bit arithmetic and slip past the check; 0xFFFFFFFF + 2
                        // would wrap to 1.
                        if ((ulong)attr.m_nFaceStart + attr.m_nFaceCount > (ulong)nCurves)
                            throw new Exception("Wrong curves attribute table face range: " + attr.m_nFaceStart);
                        for (int i = (int)attr.m_nFaceStart; i < attr.m_nFaceStart + attr.m_nFaceCount; i++)
                        {
                            arrCurves[i].MaterialIndex = (ushort)attr.m_nAttribute;
                        }
                    }
                }

                // Curves are re-sorted after materials are applied, because MaterialIndex is the
                // primary sort key.
                arrCurves.Sort();
            }

            /// <summary>
            /// Writes nothing at all for an empty set; otherwise each curve with its own tag, then
            /// the run table.
            /// </summary>
            public void Save(BinaryWriter writer)
            {
                // Создаем таблицу материалов
                // если ее нет, значит нет данных для сохранения
                List<CSAttributeTableRecord> arrMaterialsTable = GenerateMaterialsTable();
                if (arrMaterialsTable == null)
                    return;

                for (int i = 0; i < arrCurves.Count; i++)
                {
                    arrCurves[i].Save(writer);
                }
                for (int i = 0; i < arrMaterialsTable.Count; i++)
                {
                    arrMaterialsTable[i].Save(writer);
                }
            }

            /// <summary>
            /// Sorts, which groups by material, and counts runs of equal MaterialIndex. Example:
            /// materials 0,0,2,2,2,5 form 3 runs. An empty set counts 0.
            /// </summary>
            internal int CountMaterialsTable()
            {
                int nMaterialTableCount = 0;
                int nFaces = arrCurves.Count;
                if (nFaces <= 0)
                    return 0;

                arrCurves.Sort();
                ushort prevMatIndex = arrCurves[0].MaterialIndex;

                for (int i = 0; i < nFaces; i++)
                {
                    ushort nMatIndex = arrCurves[i].MaterialIndex;
                    if (nMatIndex != prevMatIndex)
                    {
                        // Нашли начало следующего блока
                        nMaterialTableCount++;
                        prevMatIndex = nMatIndex;
                    }
                }

                nMaterialTableCount++;
                return nMaterialTableCount;
            }
            /// <summary>
            /// Builds one record per run without sorting, relying on the list already being sorted,
            /// as AddCurve, TransformBy and CountMaterialsTable leave it. Materials 0,0,2,2,2,5
            /// give (0, 0, 2), (2, 2, 3) and (5, 5, 1). Returns null, not an empty list, when there
            /// are no curves.
            /// </summary>
            internal List<CSAttributeTableRecord> GenerateMaterialsTable()
            {
                List<CSAttributeTableRecord> arrMaterialsTable = new List<CSAttributeTableRecord>();

                int nFaces = arrCurves.Count;
                if (nFaces <= 0)
                    return null;

                ushort prevMatIndex = arrCurves[0].MaterialIndex;

                uint nFaceStart = 0;

                int i;
                for (i = 0; i < nFaces; i++)
                {
                    ushort nMatIndex = arrCurves[i].MaterialIndex;
                    if (nMatIndex != prevMatIndex)
                    {
                        // Нашли начало следующего блока
                        arrMaterialsTable.Add(new CSAttributeTableRecord(prevMatIndex, nFaceStart, (uint)i - nFaceStart));
                        nFaceStart = (uint)i;

                        prevMatIndex = nMatIndex;
                    }
                }
                // The last run is closed after the loop, when i equals the curve count.
                arrMaterialsTable.Add(new CSAttributeTableRecord(prevMatIndex, nFaceStart, (uint)i - nFaceStart));

                return arrMaterialsTable;
            }

            /// <summary>
            /// Bytes Save will write: each curve's GetSize plus 12 per run record, and 0 for an
            /// empty set.
            /// </summary>
            public uint Size
            {
                get
                {
                    int nSize = 0;

                    for (int i = 0; i < arrCurves.Count; i++)
                        nSize += arrCurves[i].GetSize();

                    nSize += CountMaterialsTable() * CSAttributeTableRecord.SIZE;

                    return (uint)nSize;
                }
            }

            /// <summary>
            /// Fewer curves sort first, then element by element. Both lists are sorted, so equal
            /// sets line up element for element.
            /// </summary>
            public int CompareTo(CSCurves other)
            {
                if (arrCurves.Count != other.arrCurves.Count)
                    return arrCurves.Count <= other.arrCurves.Count ? -1 : 1;

                for (int i = 0; i < arrCurves.Count; i++)
                {
                    int ret = arrCurves[i].CompareTo(other.arrCurves[i]);
                    if (ret != 0)
                        return ret;
                }
                return 0;
            }

            public int CompareTo(object obj)
            {
                if (obj == null)
                    return 1;

                CSCurves cc = obj as CSCurves;
                if (cc == null)
                    throw new Exception("Object is not Curves!");
                return CompareTo(cc);
            }
            /// <summary>
            /// Depends only on the count, the one property that equality under CompareTo guarantees
            /// to be identical.
            /// </summary>
            public override int GetHashCode()
            {
                return arrCurves.Count * arrCurves.Count;
            }
            public override string ToString()
            {
                return String.Format("Curves Count={0}", arrCurves.Count);
            }
            #endregion CSCurves

            private List<CSCurve> arrCurves = new List<CSCurve>();
        }
       
        #endregion
        #region CSMaterial
        /// <summary>
        /// Surface appearance: ambient, diffuse and specular colors in 0..1, shininess, alpha and a
        /// specular flag, plus a name stored as a fixed 20-character UTF-16 field.
        /// </summary>
        public class CSMaterial : IComparable, IComparable<CSMaterial>
        {
            public string strName;
            public CSVector3 vAmbient;
            public CSVector3 vDiffuse;
            public CSVector3 vSpecular;
            public uint nShininess;
            public float fAlpha;
            public bool bSpecular;

            /// <summary>
            /// 40 name bytes + 36 for three color vectors + 4 for shininess + 4 for alpha + 1
            /// boolean = 85 bytes, the record size Save writes and the BinaryReader constructor
            /// reads.
            /// </summary>
            public const int SIZE = 20 * 2 + 3 * sizeof(float) * 3 + sizeof(uint) + sizeof(float) + sizeof(byte);

            /// <summary>
            /// Copies every field. The vectors are values and the string is immutable, so the copy
            /// is independent.
            /// </summary>
            public CSMaterial(CSMaterial sour)
            {
                strName = sour.strName;
                vAmbient = sour.vAmbient;
                vDiffuse = sour.vDiffuse;
                vSpecular = sour.vSpecular;
                nShininess = sour.nShininess;
                fAlpha = sour.fAlpha;
                bSpecular = sour.bSpecular;
            }

            /// <summary> Конструктор материала по цвету </summary>
            /// <param name="nArgbColor"> цвет в формате ARGB </param>
            public CSMaterial(int nArgbColor)
                : this((byte)(nArgbColor >> 16), (byte)(nArgbColor >> 8), (byte)(nArgbColor), (byte)(nArgbColor >> 24))
            { }

            /// <summary> Конструктор материала по составляющим цвета </summary>
            /// <param name="r"> красная составляющая цвета </param>
            /// <param name="g"> зеленая составляющая цвета </param>
            /// <param name="b"> голубая составляющая цвета </param>
            /// <param name="a"> прозрачная(альфа) составляющая цвета </param>
            public CSMaterial(byte r, byte g, byte b, byte a = 255)
            {
                // Both color constructors land here. The int constructor passes bits 16-23 as r,
                // 8-15 as g, 0-7 as b and 24-31 as a, so 0xFF336699 gives r 51, g 102, b 153, a
                // 255. Ambient and diffuse get the same color scaled to 0..1, here (0.2, 0.4,
                // 0.6); specular is black and the name empty.
                strName = "";
                vAmbient.x = r / 255.0f;
                vAmbient.y = g / 255.0f;
                vAmbient.z = b / 255.0f;
                vDiffuse.x = vAmbient.x;
                vDiffuse.y = vAmbient.y;
                vDiffuse.z = vAmbient.z;
                vSpecular = new CSVector3();
                fAlpha = a / 255.0f;
                bSpecular = false;
                nShininess = 0;
            }

            /// <summary> Конструктор материала для чтения материала из потока при обработке графических объектов </summary>
            /// <param name="reader"> поток данных для чтения </param>
            public CSMaterial(BinaryReader reader)
            {
                // The name takes a fixed 40 bytes decoded as UTF-16; padding written by Save stays
                // in strName after loading.
                strName = System.Text.Encoding.Unicode.GetString(reader.ReadBytes(20 * 2));

                vAmbient.x = reader.ReadSingle();
                vAmbient.y = reader.ReadSingle();
                vAmbient.z = reader.ReadSingle();

                vDiffuse.x = reader.ReadSingle();
                vDiffuse.y = reader.ReadSingle();
                vDiffuse.z = reader.ReadSingle();

                vSpecular.x = reader.ReadSingle();
                vSpecular.y = reader.ReadSingle();
                vSpecular.z = reader.ReadSingle();

                nShininess = reader.ReadUInt32();

                fAlpha = reader.ReadSingle();

                bSpecular = reader.ReadBoolean();
            }

            /// <summary> Сохранения материала в поток при сохранении графических объектов </summary>
            /// <param name="writer"> поток данных для записи </param>
            public void Save(BinaryWriter writer)
            {
                // Clamping changes this object's fields permanently, not just the values written.
                NormalizeMaterial();

                // Записываем строку материала
                if (strName == null)
                    writer.Write(new byte[20 * 2]);
                else
                {
                    // The name is forced to exactly 20 characters, by padding with spaces or
                    // cutting, so its UTF-16 bytes always fill the 40-byte field. A null name
                    // writes 40 zero bytes.
                    if (strName.Length < 20)
                        strName += new string(' ', 20 - strName.Length);
                    else if (strName.Length > 20)
                        strName = strName.Remove(19, strName.Length - 20);
                    writer.Write(System.Text.Encoding.Unicode.GetBytes(strName));
                }

                // Записываем прочие данные
                writer.Write(vAmbient.x);
                writer.Write(vAmbient.y);
                writer.Write(vAmbient.z);

                writer.Write(vDiffuse.x);
                writer.Write(vDiffuse.y);
                writer.Write(vDiffuse.z);

                writer.Write(vSpecular.x);
                writer.Write(vSpecular.y);
                writer.Write(vSpecular.z);

                writer.Write(nShininess);
                writer.Write(fAlpha);

                writer.Write(bSpecular);
            }

            /// <summary> Сравнение типизированных материалов </summary>
            /// <param name="other"> объект сравнения </param>
            /// <returns> результат сравнения </returns>
            public int CompareTo(CSMaterial other)
            {
                // Order: ambient, diffuse and specular with a 0.001 tolerance, alpha with 0.01,
                // the specular flag, then shininess. The name takes no part, so materials that
                // differ only by name are equal, and CSMesh.SetCurrentMaterial reuses the first
                // one.
                int diff = 0;

                diff = vAmbient.CompareTo(other.vAmbient, 0.001f);
                if (diff != 0) return diff;
                diff = vDiffuse.CompareTo(other.vDiffuse, 0.001f);
                if (diff != 0) return diff;
                diff = vSpecular.CompareTo(other.vSpecular, 0.001f);
                if (diff != 0) return diff;

                if (CCSRealFloatExtensions.RealNotEquals(fAlpha, other.fAlpha, 0.01f))
                    return fAlpha > other.fAlpha ? 1 : -1;

                if (bSpecular != other.bSpecular)
                    return bSpecular ? 1 : 0;

                if (nShininess != other.nShininess)
                    return nShininess <= other.nShininess ? -1 : 1;

                return 0;
            }

            /// <summary> Сравнение материала без приведения типов </summary>
            /// <param name="obj"> объект для сравнения </param>
            /// <returns> результат сравнения </returns>
            public int CompareTo(object obj)
            {
                if (obj == null)
                    return 1;

                CSMaterial other = obj as CSMaterial;
                if (other == null)
                    throw new Exception("Object is not a CSMaterial!");
                return CompareTo(other);
            }

            /// <summary> Дополнительный ограничитель параметров материала </summary>
            public void NormalizeMaterial()
            {
                // Clamps colors to [0, 1], shininess to at most 255 and alpha to [0.2, 1]. An
                // alpha of 0 is raised to 0.2, so a fully transparent material cannot be stored.
                vAmbient.x = Math.Min(Math.Max(vAmbient.x, 0), 1);
                vAmbient.y = Math.Min(Math.Max(vAmbient.y, 0), 1);
                vAmbient.z = Math.Min(Math.Max(vAmbient.z, 0), 1);

                vDiffuse.x = Math.Min(Math.Max(vDiffuse.x, 0), 1);
                vDiffuse.y = Math.Min(Math.Max(vDiffuse.y, 0), 1);
                vDiffuse.z = Math.Min(Math.Max(vDiffuse.z, 0), 1);

                vSpecular.x = Math.Min(Math.Max(vSpecular.x, 0), 1);
                vSpecular.y = Math.Min(Math.Max(vSpecular.y, 0), 1);
                vSpecular.z = Math.Min(Math.Max(vSpecular.z, 0), 1);

                nShininess = Math.Min(Math.Max(nShininess, 0), 255);

                fAlpha = Math.Min(Math.Max(fAlpha, 0.2f), 1);
            }


            /// <summary> Получение хэш-кода материала </summary>
            /// <returns> хэш-код материала </returns>
            public override int GetHashCode()
            {
                // Packs ambient color and alpha as bytes, reversing them on little-endian hosts so
                // the same material yields the same int on either byte order; e.g. (0.2, 0.4, 0.6)
                // with alpha 1 gives 0x336699FF. Diffuse, specular and shininess do not
                // contribute.
                byte[] bytes = new byte[] { (byte)(vAmbient.x * 255), (byte)(vAmbient.y * 255), (byte)(vAmbient.z * 255), (byte)(fAlpha * 255) };
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
                return BitConverter.ToInt32(bytes, 0);
            }

            /// <summary> Строковое представление материала для отладки </summary>
            /// <returns> представление материала </returns>
            public override string ToString()
            {
                return String.Format("Material Color={0} Alpha={1:0.000}", this.vAmbient, this.fAlpha);
            }
        }
        #endregion
        #region CSMesh
        /// <summary>
        /// Triangle mesh plus graphic curves and isolines. m_vertices holds each vertex once in
        /// insertion order, and m_uniqueVertices is the sorted index AddVertex searches for
        /// duplicates. m_index holds three vertex indices per face and m_indexMaterial one material
        /// per face, so m_index.Count / 3 and m_indexMaterial.Count move together.
        /// </summary>
        public class CSMesh : IComparable, IComparable<CSMesh>
        {
            /// <summary>
            /// Version read by the last LoadFromStream, or LAST_VERSION after Clear.
            /// </summary>
            public float VersionLoad
            { get { return m_fVersionLoad; } }

            /// <summary> Получение массива вершин </summary>
            public List<CSVertexCompressed> Vertices
            { get { return m_vertices; } }

            /// <summary> Доступ к вершине по номеру в индексном массиве </summary>
            /// <param name="i">номер в индексном массиве </param>
            /// <returns></returns>
            public CSVertexCompressed this[int i]
            {
                // i indexes the flat triangle list; face f uses entries 3f, 3f+1 and 3f+2.
                get { return m_vertices[m_index[i]]; }
            }

            /// <summary> Количество граней сетки </summary>
            public int Faces
            { get { return m_index.Count / 3; } }

            /// <summary> Индексный массив массива vertices </summary>
            /// <returns></returns>
            public List<int> Index
            { get { return m_index; } }

            /// <summary> Установка текущего материала, сравнение происходит через CompareTo </summary>
            /// <param name="material"> устанавливаемый материал </param>
            public void SetCurrentMaterial(CSMaterial material)
            {
                // сравнение материала из выборки и установленного
                int nMatIndex = m_materials.FindIndex(delegate(CSMaterial m)
                {
                    // Matching uses CSMaterial.CompareTo: colors, alpha and shininess within
                    // tolerance, with the name ignored.
                    return m.CompareTo(material) == 0;
                });

                // если материала нет в списке материалов сетки, то создаем его и устанавливаем в качестве текущего
                if (nMatIndex == -1)
                {
                    // A copy is stored, so later changes to the caller's material do not alter the
                    // mesh. The new index is the list position, cast to ushort.
                    m_materials.Add(new CSMaterial(material));
                    m_nCurrentMaterial = (ushort)(m_materials.Count - 1);
                }
                else
                // если материал существует, то устанавливаем, как текущий
                {
                    m_nCurrentMaterial = (ushort)nMatIndex;
                }
            }

            /// <summary> Получение индекса текущего материала </summary>
            /// <returns> индекс в коллекции материалов </returns>
            public ushort GetCurrentMaterial()
            {
                return m_nCurrentMaterial;
            }

            /// <summary> Добавление кривой к изображению </summary>
            /// <param name="curve"> кривая для добавления </param>
            /// <param name="bIsoline"> признак - является ли кривая изолинией; изолинии хранятся отдельно от кривых графики </param>
            public void AddCurve(CSCurve curve, bool bIsoline = false)
            {
                // The curve is cloned before its material is set, so the caller's object is
                // neither changed nor shared. CSCurves drops the clone if an equal curve is
                // already present.
                CSCurve curveDup = curve.Clone();
                curveDup.MaterialIndex = m_nCurrentMaterial;

                if (bIsoline)
                {
                    m_curvesIsolines.AddCurve(curveDup);
                }
                else
                {
                    m_curvesGraphics.AddCurve(curveDup);
                }
            }

            /// <summary>
            /// Добавление треугольной грани с текущим материалом
            /// </summary>
            /// <param name="pt1">первая точка треугольника</param>
            /// <param name="pt2">вторая точка треугольника</param>
            /// <param name="pt3">третья точка треугольника</param>
            /// <param name="bNoNormal">признак отсутствия нормали</param>
            public void AddTriangleFace(CSVector3 pt1, CSVector3 pt2, CSVector3 pt3, bool bNoNormal = true)
            {
                // Проверка на допустимость треугольника
                if (pt1 == pt2 || pt2 == pt3 || pt3 == pt1)
                {
                    // Two corners within 1e-5 on every axis (CSVector3 ==) make a degenerate face.
                    // It is skipped with no vertex, index or material added.
                    return;
                }

                // Computed for every face but stored only when bNoNormal is false. Example:
                // corners (0,0,0), (1,0,0), (0,1,0) give (1,0,0) x (1,-1,0) = (0,0,-1). Collinear
                // corners give a zero vector, which Normalize leaves at zero.
                CSVector3 normal = (pt2 - pt1).Cross(pt2 - pt3);
                normal.Normalize();

                // With bNoNormal, the default, all three vertices get the (-1,-1,-1) marker,
                // packed to 53, 53, 53. The same position then always produces the same compressed
                // vertex and is shared across faces.
                CSVector3 norm = new CSVector3(-1, -1, -1);
                if (!bNoNormal)
                    norm = normal;

                CSVertexCompressed vertex1 = new CSVertexCompressed(pt1, norm);
                CSVertexCompressed vertex2 = new CSVertexCompressed(pt2, norm);
                CSVertexCompressed vertex3 = new CSVertexCompressed(pt3, norm);

                // AddVertex returns the index of an existing equal vertex or appends a new one.
                // The face's material is added afterwards, keeping one material entry per three
                // index entries.
                m_index.Add(AddVertex(vertex1));
                m_index.Add(AddVertex(vertex2));
                m_index.Add(AddVertex(vertex3));
                m_indexMaterial.Add(m_nCurrentMaterial);
            }

            /// <summary> Свойство, возвращающее коллекцию материалов </summary>
            /// <returns></returns>
            public List<CSMaterial> Materials
            {
                // Live list; the per-face entries in MaterialIndex point into it.
                get { return m_materials; }
            }
            /// <summary> Индексы материалов граней </summary>
            /// <returns></returns>
            public List<ushort> MaterialIndex
            {
                // One entry per face, parallel to the triples in Index.
                get { return m_indexMaterial; }
            }
            /// <summary> Кривые графического представления </summary>
            /// <returns></returns>
            public CSCurves CurvesGraphics
            { get { return m_curvesGraphics; } }


            public CSCurves CurvesIsolines
            { get { return m_curvesIsolines; } }

            /// <summary> Имя сетки </summary>
            /// <returns> имя сетки </returns>
            public string Name
            {
                get
                {
                    // Decodes the stored UTF-16 bytes. Names loaded from a file come straight from
                    // it, so any padding in them is kept.
                    if (m_meshName != null)
                        return Encoding.Unicode.GetString(m_meshName);
                    else
                        return "";
                }
                // Setting null throws from Encoding.GetBytes.
                set { m_meshName = Encoding.Unicode.GetBytes(value); }
            }
            /// <summary> Вводная строка, прочитанная при загрузке сетки </summary>
            /// <returns> вводная строка </returns>
            public string IntroString
            {
                get { return m_strLoadIntro; }
            }

            /// <summary>
            /// Нормализация сетки с вычислением ограничивающего объема
            /// </summary>
            /// <param name="vtSize"> возвращает размер сетки </param>
            /// <returns> возвращает матрицу трансформации выравнивания сетки </returns>
            public CSMatrixD NormalizeGraphics(out CSVector3 vtSize)
            {
                // Moves the mesh so its minimum corner sits at the origin and returns that
                // translation. Example: extents starting at (10,-5,2) give a translation of
                // (-10,5,-2). An empty or oversized mesh yields null extents, a zero size and the
                // shared Identity.
                CSExtents localExtents = CalculateExtents();
                if (localExtents == null)
                {
                    vtSize = CSVector3.NullVector;
                    return CSMatrixD.Identity;
                }

                // вычисление минимальной точки определения сетки и выравнивание необходимой матрицей
                vtSize = localExtents.Size.To32BitVector();
                CSMatrixD matrixAlignToMyCs = CSMatrixD.CreateTranslation(CSVectorD3.Origin - localExtents.MinPoint);
                TransformBy(matrixAlignToMyCs);
                return matrixAlignToMyCs;
            }
            /// <summary>
            /// Same as the overload above without reporting the size.
            /// </summary>
            public CSMatrixD NormalizeGraphics()
            {
                CSExtents localExtents = CalculateExtents();
                if (localExtents == null)
                {
                    return CSMatrixD.Identity;
                }

                // вычисление минимальной точки определения сетки и выравнивание необходимой матрицей
                CSMatrixD matrixAlignToMyCs = CSMatrixD.CreateTranslation(CSVectorD3.Origin - localExtents.MinPoint);
                TransformBy(matrixAlignToMyCs);
                return matrixAlignToMyCs;
            }
            public void TransformBy(CSMatrixD mtTransform)
            {
                // Отработка простейших случаев - единичная матрица и матрица переноса
                if (mtTransform.IsIdentity)
                    return;

                // A translation-only matrix is applied as a float offset to positions and curves,
                // leaving normals untouched; a zero offset returns early. Any other matrix goes
                // through each vertex's and curve's TransformBy, which also transforms normals and
                // re-sorts the curve sets.
                if (mtTransform.IsTranslationOnly)
                {
                    // GetTranslation would throw without the IsTranslationOnly test just made; the
                    // offset is narrowed to float before use.
                    CSVector3 vtMove = mtTransform.GetTranslation().To32BitVector();
                    if (vtMove.IsZeroLength())
                        return;

                    for (int i = 0; i < m_vertices.Count; i++)
                    {
                        // TranslateBy changes the vertex in place and returns it, so this
                        // assignment stores the same object.
                        m_vertices[i] = m_vertices[i].TranslateBy(vtMove);
                    }

                    m_curvesGraphics.TranslateBy(vtMove);
                    m_curvesIsolines.TranslateBy(vtMove);
                }
                else
                {
                    for (int i = 0; i < m_vertices.Count; i++)
                    {
                        m_vertices[i] = m_vertices[i].TransformBy(mtTransform);
                    }

                    m_curvesGraphics.TransformBy(mtTransform);
                    m_curvesIsolines.TransformBy(mtTransform);
                }
            }

            /// <summary> Редуцирование сетки до заданного количества вершин </summary>
            /// <param name="nVerticesDest"> количество необходимых вершин для выборки </param>
            /// <returns> признак успешного завершения операции </returns>
            public bool ReduceToNumVertices(int nVerticesDest)
            {
                // Fails and leaves the mesh unchanged when there are no vertices or no indices, or
                // when the target is below 18 or not smaller than the current vertex count.
                if (m_vertices == null || m_vertices.Count == 0)
                    return false;
                if (m_index == null || m_index.Count == 0)
                    return false;

                if (nVerticesDest >= m_vertices.Count || nVerticesDest < 18)
                    return false;

                // MeshProcessor merges vertices by position only, ignoring normals. It returns
                // them ordered so that keeping the first n and redirecting the rest through
                // reductionMap gives the n-vertex approximation.
                MeshProcessor mp = new MeshProcessor();

                // Создание списка уникальных вершин с новым порядком 
                mp.MakeProgressiveMesh(m_vertices, m_index, out List<CSVertexCompressed> verticesNew, out int[] triangleNew, out int[] reductionMap);

                // The position-merged list can be shorter than m_vertices, so the target is capped
                // at its length.
                if (nVerticesDest > verticesNew.Count)
                    nVerticesDest = verticesNew.Count;

                // Генерация меньшего числа вершин
                m_vertices.Clear();
                // Everything is cleared and rebuilt through AddTriangleFace, which also rebuilds
                // the duplicate index and the per-face materials.
                m_uniqueVertices.Clear();
                m_index.Clear();

                // Данные материалов
                ushort[] mtnIndexNew = m_indexMaterial.ToArray();
                // The old per-face materials are copied first. triangleNew keeps the original face
                // order, so face i of the new list still matches entry i.
                m_indexMaterial.Clear();

                int nTriangles = triangleNew.Length / 3;
                for (int i = 0; i < nTriangles; ++i)
                {
                    // Получение индекса вершины в новой сетке
                    int v1 = MeshProcessor.Map(reductionMap, triangleNew[i * 3], nVerticesDest);
                    // MeshProcessor.Map follows reductionMap until the index falls below the
                    // target. Example with target 3: if reductionMap[5] = 4 and reductionMap[4] =
                    // 1, vertex 5 maps to 1.
                    int v2 = MeshProcessor.Map(reductionMap, triangleNew[i * 3 + 1], nVerticesDest);
                    int v3 = MeshProcessor.Map(reductionMap, triangleNew[i * 3 + 2], nVerticesDest);
                    // Faces whose corners map to fewer than three distinct vertices vanish.
                    // AddTriangleFace may also drop faces whose corners now lie within 1e-5 of
                    // each other.
                    if (v1 != v2 && v2 != v3 && v3 != v1)
                    {
                        // Determine index face
                        m_nCurrentMaterial = mtnIndexNew[i];
                        // Faces are re-added with the no-normal marker, so stored normals are
                        // lost. m_nCurrentMaterial is left at the material of the last face
                        // processed.
                        AddTriangleFace(verticesNew[v1].Position, verticesNew[v2].Position, verticesNew[v3].Position, true);
                    }
                }

                return true;
            }

            /// <summary> Создание ограничивающего параллелепипеда сетки </summary>
            /// <returns> границы сетки </returns>
            public CSBox CalculateBoundingBox()
            {
                // Builds an axis-aligned CSBox from the extents; an empty mesh gives a default box
                // at the origin with zero sizes.
                CSExtents localExtents = CalculateExtents();
                if (localExtents == null)
                {
                    return new CSBox();
                }

                // Создание CSBox по границам сетки
                CSVector3 size = localExtents.Size.To32BitVector();
                // The minimum corner is rounded to float and widened back, so the box origin has
                // float precision.
                CSBox localBox = new CSBox()
                {
                    Origin = (CSVectorD3)localExtents.MinPoint.To32BitVector(),
                    AxisX = CSVector3.AxisX,
                    AxisY = CSVector3.AxisY,
                    AxisZ = CSVector3.AxisZ,
                    Length = size.x,
                    Width = size.y,
                    Height = size.z
                };

                return localBox;
            }

            /// <summary> Вычисление габаритов сетки </summary>
            /// <param name="mtTransform"> матрица трансформации координат (по умолчанию - отсутствует) </param>
            /// <returns> габариты сетки или null для пустой или некорректной сетки </returns>
            public CSExtents CalculateExtents(CSMatrixD mtTransform = null)
            {
                // Returns null for an empty mesh, for extents that received no point, and when any
                // side exceeds 1e7 units.
                CSExtents localExtents = new CSExtents();

                if (IsEmpty)
                    return null;
                {
                    // Обход вершин
                    if (mtTransform == null || mtTransform.IsIdentity || mtTransform.IsTranslationOnly)
                    {
                        // With no transform, the identity, or a pure translation, raw coordinates
                        // are collected first. A translation keeps the box axis-aligned, so moving
                        // just its two corners afterwards gives the exact result.
                        foreach (CSVertexCompressed pt in Vertices)
                        {
                            // Vertices count even when no face uses them.
                            localExtents.AddPoint(pt.Position);
                        }

                        foreach (CSCurve crv in m_curvesGraphics.Curves)
                        {
                            crv.CalculateExtents(localExtents);
                        }

                        foreach (CSCurve crv in m_curvesIsolines.Curves)
                        {
                            crv.CalculateExtents(localExtents);
                        }

                        if (mtTransform != null && mtTransform.IsTranslationOnly)
                        {
                            localExtents.TransformBy(mtTransform);
                        }
                    }
                    else
                    {
                        // Обход вершин
                        foreach (CSVertexCompressed pt in Vertices)
                        {
                            // Any other transform is applied to each vertex before it is added,
                            // because the transformed corners of the original box would not bound
                            // a rotated mesh.
                            localExtents.AddPoint(mtTransform.TransformPoint(pt.Position));
                        }

                        foreach (CSCurve crv in m_curvesGraphics.Curves)
                        {
                            // Curves transform their own points; circles and arcs contribute
                            // sampled points only.
                            crv.CalculateExtents(localExtents, mtTransform);
                        }

                        foreach (CSCurve crv in m_curvesIsolines.Curves)
                        {
                            crv.CalculateExtents(localExtents, mtTransform);
                        }
                    }

                    // IsSet stays false when nothing was added, e.g. for a mesh whose only curves
                    // are circles with a radius under 0.001, which return no samples.
                    if (!localExtents.IsSet)
                        return null;

                    // Проверка корректности границ
                    CSVectorD3 vtPrvSize = localExtents.Size;
                    // 1e7 is the limit per axis; a mesh larger than that in any direction is
                    // reported the same as an empty one.
                    if (Math.Abs(vtPrvSize.x) > 10000000 || Math.Abs(vtPrvSize.y) > 10000000 || Math.Abs(vtPrvSize.z) > 10000000)
                        return null;
                }
                return localExtents;
            }

            /// <summary> Проверка пересечения сетки с параллелепипедом </summary>
            /// <param name="box"> параллелепипед </param>
            /// <returns> признак пересечения </returns>
            public bool IntersectBox(CSBox box)
            {
                // Пустая сетка
                if (IsEmpty)
                    return false;

                // The box's axis-aligned extents are computed once. Each triangle's own extents
                // are rebuilt in extTriangle and serve as a cheap reject before the exact
                // separating-axis test.
                CSExtents extBox = box.GetExtents();
                CSExtents extTriangle = new CSExtents();

                // Проверка всех треугольников сетки
                for (int i = 0; i < m_index.Count / 3; i++)
                {
                    CSVectorD3 pt1 = m_vertices[m_index[i * 3]].Position;
                    CSVectorD3 pt2 = m_vertices[m_index[i * 3 + 1]].Position;
                    CSVectorD3 pt3 = m_vertices[m_index[i * 3 + 2]].Position;

                    extTriangle.Reset();
                    extTriangle.AddPoint(pt1);
                    extTriangle.AddPoint(pt2);
                    extTriangle.AddPoint(pt3);

                    if (extTriangle.IsIntersects(extBox))
                    {
                        if (box.IntersectTriangle(pt1, pt2, pt3))
                            return true;
                    }
                }

                // Все графики
                foreach (CSCurve curve in m_curvesGraphics.Curves)
                {
                    // Curves and isolines are checked only after no face has hit; the first hit
                    // returns true.
                    if (curve.IntersectBox(box))
                        return true;
                }

                // Все изолинии
                foreach (CSCurve curve in m_curvesIsolines.Curves)
                {
                    if (curve.IntersectBox(box))
                        return true;
                }

                return false;
            }

            /// <summary> Добавление вершины в сетку </summary>
            /// <param name="vertex"> вершина для добавления </param>
            public int AddVertex(CSVertexCompressed vertex)
            {
                // Duplicate detection follows CSVertexIndex ordering: position within 0.001 and
                // identical normal bytes. Two vertices at (1,2,3) with the same packed normal
                // share one index, while the same position with normals one byte step apart gets
                // two.
                CSVertexIndex vi = new CSVertexIndex();
                vi.vertex = vertex;

                // Поиск дубликата
                int idx = m_uniqueVertices.BinarySearch(vi);
                if (idx >= 0)
                {
                    // The matching entry's nMeshIdx is the position of the earlier vertex in
                    // m_vertices.
                    return m_uniqueVertices[idx].nMeshIdx;
                }
                else
                {
                    // Дубликат не найден, необходимо добавить вершину
                    m_uniqueVertices.Insert(~idx, vi);

                    // Добавление вершины
                    vi.nMeshIdx = m_vertices.Count;
                    // nMeshIdx was set on the same object that was just inserted, so the sorted
                    // entry already holds the index that m_vertices assigns here.
                    m_vertices.Add(vi.vertex);

                    // Индекс новой вершины
                    return vi.nMeshIdx;
                }
            }

            /// <summary> Добавление индекса в массив индексов </summary>
            /// <param name="nIndex"> индекс для добавления </param>
            public void AddIndex(int nIndex)
            {
                // Appends to m_index only. The caller must also keep m_indexMaterial at one entry
                // per three indices, because saving reads the two lists face by face.
                m_index.Add(nIndex);
            }
            #region Implementation
            /// <summary>
            /// Entry of the sorted duplicate index: the vertex plus its position in m_vertices, -1
            /// until assigned. Ordering uses the 0.001 tolerance, which compares normal bytes
            /// exactly.
            /// </summary>
            public class CSVertexIndex : IComparable<CSVertexIndex>
            {
                public CSVertexCompressed vertex;

                public int CompareTo(CSVertexIndex other)
                {
                    return vertex.CompareTo(other.vertex, 0.001f);
                }

                public int nMeshIdx = -1;
            }
            /// <summary>
            /// ReadOldVersion14 branches on this value, so LoadFromStream sets it before calling
            /// that reader.
            /// </summary>
            private float m_fVersionLoad = LAST_VERSION;

            /// <summary>
            /// 2.1 marks the compressed layout SaveToStream writes by default; 2.0 marks the
            /// uncompressed layout SaveVersion20 writes.
            /// </summary>
            public static readonly float LAST_VERSION = 2.1f;
            public static readonly float LAST_VERSION_NOCOMP = 2f;
            public static readonly int MIN_SIZE = 54 + 40 + 4;

            /// <summary>
            /// Name kept as raw UTF-16 bytes, exactly as loaded or set, and stored in files with a
            /// 32-bit length prefix.
            /// </summary>
            private byte[] m_meshName = new byte[0];
            private CSCurves m_curvesGraphics = new CSCurves();
            private CSCurves m_curvesIsolines = new CSCurves();
            private List<CSMaterial> m_materials = new List<CSMaterial>();
            private List<CSVertexCompressed> m_vertices = new List<CSVertexCompressed>();
            /// <summary>
            /// Kept sorted by CSVertexIndex order; AddVertex depends on that for BinarySearch.
            /// </summary>
            private List<CSVertexIndex> m_uniqueVertices = new List<CSVertexIndex>();
            private List<int> m_index = new List<int>();
            private List<ushort> m_indexMaterial = new List<ushort>();
            private ushort m_nCurrentMaterial = 0;
            /// <summary>
            /// The intro text written on save, a fixed prefix plus the version formatted as 0.000,
            /// is 27 characters, i.e. 54 UTF-16 bytes, matching this length.
            /// </summary>
            private const long meshIntroLength = 54; // Длина вводной строки
            private string m_strLoadIntro = String.Empty;
            public CSMesh()
            {
                Clear();
            }
            /// <summary>
            /// Curve sets are replaced with new objects rather than cleared, so references obtained
            /// earlier from CurvesGraphics and CurvesIsolines keep the old curves.
            /// </summary>
            public void Clear()
            {
                m_fVersionLoad = LAST_VERSION;
                Name = "CLMesh";
                m_strLoadIntro = String.Empty;

                m_curvesGraphics = new CSCurves();
                m_curvesIsolines = new CSCurves();
                m_materials.Clear();
                m_nCurrentMaterial = 0;
                m_vertices.Clear();
                m_uniqueVertices.Clear();
                m_index.Clear();
                m_indexMaterial.Clear();
            }

            public bool IsEmpty
            {
                get
                {
                    // A mesh is empty when it has no faces (no vertices or no indices) and no
                    // curves of either kind; a mesh with only curves is not empty.
                    return (m_vertices.Count == 0 || m_index.Count == 0) && m_curvesGraphics.Count == 0 && m_curvesIsolines.Count == 0;
                }
            }

            internal void ReadVersion15(BinaryReader reader)
            {
                // Expected layout after the intro and version: block header, 40-byte header,
                // length-prefixed name, materials, compressed vertices, indices, face attribute
                // table, then graphic curves.
                CSBlockHeader header = new CSBlockHeader(reader);

                // Only block type 100 is accepted as mesh data.
                if (header.nBlockType != CSBlockHeader.MSM_BLOCK_TYPE_MESH)
                    throw new Exception("Переданные данные не содержат определения сетки. Тип: " + header.nBlockType);

                // The header constructor validates the counts before any list is sized from them.
                CS3DHeader15 h = new CS3DHeader15(reader);

                h.CheckForWrongData();

                // Чтение данных
                m_meshName = reader.ReadBytes(reader.ReadInt32());

                // читаем материалы
                m_materials = new List<CSMaterial>((int)h.nMaterials);
                // Materials are fixed-size 85-byte records.
                for (ulong i = 0; i < h.nMaterials; i++)
                {
                    m_materials.Add(new CSMaterial(reader));
                }

                // Maps vertex numbers in the file to mesh indices. AddVertex merges duplicates, so
                // several file vertices can map to one index.
                int[] arrOldToNewMap = new int[h.nVertices];

                // читаем вершины и их индексы
                if (h.nVertices > 0)
                {
                    // Capacities come from the header, whose counts CheckForWrongData has bounded
                    // against the declared mesh size.
                    m_vertices = new List<CSVertexCompressed>((int)h.nVertices);
                    m_uniqueVertices = new List<CSVertexIndex>((int)h.nVertices);
                    for (ulong i = 0; i < h.nVertices; i++)
                    {
                        arrOldToNewMap[i] = AddVertex(CSVertexCompressed.ReadCompressed(reader));
                    }
                }

                m_index = new List<int>((int)h.nVertIndex);
                m_indexMaterial = new List<ushort>((int)(h.nVertIndex) / 3);
                if (h.nVertIndex > 0)
                {
                    // Indices are 16-bit when the file has fewer than 65535 vertices and 32-bit
                    // otherwise; SaveVersion20 uses the same threshold. 65534 vertices give 2-byte
                    // indices, 65535 give 4-byte.
                    bool bFourByteIndex = h.nVertices >= 65535;
                    for (ulong i = 0; i < h.nVertIndex; i++)
                    {
                        uint nVertex = bFourByteIndex ? reader.ReadUInt32() : reader.ReadUInt16();
                        // Each index is checked against the file's vertex count before mapping, so
                        // an out-of-range value throws instead of reading past arrOldToNewMap.
                        if (nVertex >= h.nVertices)
                            throw new Exception("Wrong mesh data! Vertex index: " + nVertex);
                        m_index.Add(arrOldToNewMap[nVertex]);
                    }

                    // читаем таблицу атрибутов
                    List<CSAttributeTableRecord> arrAttributes = new List<CSAttributeTableRecord>((int)h.nFacesAttrTableSize);
                    for (ulong i = 0; i < h.nFacesAttrTableSize; i++)
                    {
                        arrAttributes.Add(new CSAttributeTableRecord(reader));
                    }

                    // параметры материала
                    for (uint i = 0; i < (uint)(h.nVertIndex / 3); i++)
                    {
                        // Every face starts with material 0, which it keeps unless an attribute
                        // record covers it.
                        m_indexMaterial.Add(0);
                    }

                    // обход таблицы
                    foreach (CSAttributeTableRecord rec in arrAttributes)
                    {
                        // The sum is taken in 64 bits so that start plus count cannot wrap past
                        // the check.
                        if ((ulong)rec.m_nFaceStart + rec.m_nFaceCount > (ulong)m_indexMaterial.Count)
                            throw new Exception("Wrong mesh data! Attribute table face range: " + rec.m_nFaceStart);
                        for (uint i = rec.m_nFaceStart; i < rec.m_nFaceStart + rec.m_nFaceCount; i++)
                        {
                            // Where ranges overlap, later records overwrite earlier ones; the
                            // attribute is narrowed to ushort.
                            m_indexMaterial[(int)i] = (ushort)rec.m_nAttribute;
                        }
                    }
                }

                // чтение кривых графики
                m_curvesGraphics = new CSCurves(reader, (int)h.nCurves, (int)h.nCurvesAttrTableSize);
            }

            /// <summary>
            /// Same layout as version 1.5 with a 52-byte header, plus a second curve block for
            /// isolines after the graphic curves.
            /// </summary>
            internal void ReadVersion20(BinaryReader reader)
            {
                CSBlockHeader header = new CSBlockHeader(reader);

                if (header.nBlockType != CSBlockHeader.MSM_BLOCK_TYPE_MESH)
                    throw new Exception("Переданные данные не содержат определения сетки. Тип: " + header.nBlockType);

                CS3DHeader20 h = new CS3DHeader20(reader);

                h.CheckForWrongData();

                // читаем данные 
                m_meshName = reader.ReadBytes(reader.ReadInt32());

                // читаем материалы
                m_materials = new List<CSMaterial>((int)h.nMaterials);
                for (ulong i = 0; i < h.nMaterials; i++)
                {
                    m_materials.Add(new CSMaterial(reader));
                }

                int[] arrOldToNewMap = new int[h.nVertices];

                // чтение вершин и их индексов
                if (h.nVertices > 0)
                {
                    m_vertices = new List<CSVertexCompressed>((int)h.nVertices);
                    m_uniqueVertices = new List<CSVertexIndex>((int)h.nVertices);
                    for (ulong i = 0; i < h.nVertices; i++)
                    {
                        arrOldToNewMap[i] = AddVertex(CSVertexCompressed.ReadCompressed(reader));
                    }
                }

                m_index = new List<int>((int)h.nVertIndex);
                m_indexMaterial = new List<ushort>((int)(h.nVertIndex) / 3);
                if (h.nVertIndex > 0)
                {
                    bool bFourByteIndex = h.nVertices >= 65535;
                    for (ulong i = 0; i < h.nVertIndex; i++)
                    {
                        uint nVertex = bFourByteIndex ? reader.ReadUInt32() : reader.ReadUInt16();
                        if (nVertex >= h.nVertices)
                            throw new Exception("Wrong mesh data! Vertex index: " + nVertex);
                        m_index.Add(arrOldToNewMap[nVertex]);
                    }

                    // чтение таблицы
                    List<CSAttributeTableRecord> arrAttributes = new List<CSAttributeTableRecord>((int)h.nFacesAttrTableSize);
                    for (ulong i = 0; i < h.nFacesAttrTableSize; i++)
                    {
                        arrAttributes.Add(new CSAttributeTableRecord(reader));
                    }

                    // параметры материала
                    for (uint i = 0; i < (uint)(h.nVertIndex / 3); i++)
                    {
                        m_indexMaterial.Add(0);
                    }

                    // обход таблицы
                    foreach (CSAttributeTableRecord rec in arrAttributes)
                    {
                        if ((ulong)rec.m_nFaceStart + rec.m_nFaceCount > (ulong)m_indexMaterial.Count)
                            throw new Exception("Wrong mesh data! Attribute table face range: " + rec.m_nFaceStart);
                        for (uint i = rec.m_nFaceStart; i < rec.m_nFaceStart + rec.m_nFaceCount; i++)
                        {
                            m_indexMaterial[(int)i] = (ushort)rec.m_nAttribute;
                        }
                    }
                }

                // чтение кривых графики и изолиний
                m_curvesGraphics = new CSCurves(reader, (int)h.nCurvesGraphics, (int)h.nCurvesGraphicsAttrTableSize);
                // Isolines follow the graphic curves directly, each block with its own material
                // data.
                m_curvesIsolines = new CSCurves(reader, (int)h.nCurvesIsolines, (int)h.nCurvesIsolinesAttrTableSize);
            }

            /// <summary>
            /// Everything after the intro and version is one Deflate stream. It is inflated fully
            /// into memory and parsed as version 2.0 data.
            /// </summary>
            internal void ReadVersion21(System.IO.Stream zipStream)
            {
                // Распаковка потока
                MemoryStream ms = new MemoryStream();
                // leaveOpen is true, so disposing the DeflateStream does not close the caller's
                // stream.
                using (System.IO.Compression.DeflateStream stream = new System.IO.Compression.DeflateStream(zipStream, System.IO.Compression.CompressionMode.Decompress, true))
                {
                    byte[] buffer = new byte[1000 * 1024];
                    int nRead;
                    while ((nRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        ms.Write(buffer, 0, nRead);
                    }
                }

                // смещение в начало потока
                ms.Seek(0, SeekOrigin.Begin);

                // Reading restarts at offset 0 of the inflated data, which begins with the block
                // header.
                BinaryReader reader = new BinaryReader(ms);
                ReadVersion20(reader);
            }

            /// <summary>
            /// Compressed counterpart of version 1.5: inflate into memory, then parse with
            /// ReadVersion15.
            /// </summary>
            internal void ReadVersion16(System.IO.Stream zipStream)
            {
                // Распаковка потока данных
                MemoryStream ms = new MemoryStream();
                using (System.IO.Compression.DeflateStream stream = new System.IO.Compression.DeflateStream(zipStream, System.IO.Compression.CompressionMode.Decompress, true))
                {
                    byte[] buffer = new byte[1000 * 1024];
                    int nRead;
                    while ((nRead = stream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        ms.Write(buffer, 0, nRead);
                    }
                }

                // смещение в начало буфера
                ms.Seek(0, SeekOrigin.Begin);

                // чтение данных
                BinaryReader reader = new BinaryReader(ms);
                ReadVersion15(reader);
            }

            internal void ReadOldVersion14(BinaryReader reader)
            {
                // преобразуем заголовки старых версий в заголовок 1.4
                CS3DHeader14 h = new CS3DHeader14();
                // Files before 1.3 have a bare five-field header, and the rest of the 1.4 header
                // takes defaults: normals stored only below 1.2, indices always present, per-face
                // material arrays through the field default, and no attribute tables.
                if (m_fVersionLoad < 1.3f)
                {
                    h.nMaterials = reader.ReadUInt32();
                    h.nVertices = reader.ReadUInt32();
                    h.nVertIndex = reader.ReadUInt32();
                    h.nCurves = reader.ReadUInt32();
                    h.nSize = reader.ReadUInt32();
                    h.bHasNormals = m_fVersionLoad < 1.2f;
                    h.bHasIndex = true;
                    h.nCurvesSize = 0;
                }
                else
                    h = new CS3DHeader14(reader);

                h.CheckForWrongData();

                // Чтение данных
                m_meshName = reader.ReadBytes(reader.ReadInt32());

                // чтение материалов
                m_materials = new List<CSMaterial>((int)h.nMaterials);
                for (ulong i = 0; i < h.nMaterials; i++)
                {
                    m_materials.Add(new CSMaterial(reader));
                }

                // чтение вершин и индексов
                if (h.nVertices > 0 && h.nVertIndex > 0)
                {
                    // Geometry and material data are read only when both vertices and indices
                    // exist; otherwise reading goes straight to the curves.
                    int nFaces = (int)h.nVertIndex / 3;

                    m_vertices = new List<CSVertexCompressed>((int)h.nVertices);
                    m_uniqueVertices = new List<CSVertexIndex>((int)h.nVertices);
                    int[] arrOldToNewMap = new int[h.nVertices];
                    for (ulong i = 0; i < h.nVertices; i++)
                    {
                        // Old files store uncompressed vertices: a float position and, when
                        // present, a float normal that is normalized and packed on load.
                        CSVertexCompressed vert = new CSVertexCompressed(reader, h.bHasNormals);
                        arrOldToNewMap[i] = AddVertex(vert);
                    }

                    if (h.bHasIndex)
                    {
                        m_index = new List<int>((int)h.nVertIndex);
                        for (ulong i = 0; i < h.nVertIndex; i++)
                        {
                            // Indices are always 32-bit in these versions.
                            uint nVertex = reader.ReadUInt32();
                            if (nVertex >= h.nVertices)
                                throw new Exception("Wrong mesh data! Vertex index: " + nVertex);
                            m_index.Add(arrOldToNewMap[nVertex]);
                        }
                    }

                    // читаем таблицы
                    m_indexMaterial = new List<ushort>(nFaces);

                    // Инициализация в случае ошибки
                    bool bError = false;
                    // A per-face material array and an attribute table together are treated as an
                    // error.
                    if (h.bHasMaterialArrays)
                    {
                        // массив параметров
                        if (h.nFacesAttrTableSize == 0)
                        {
                            for (int i = 0; i < nFaces; i++)
                            {
                                ushort matIdx = (ushort)reader.ReadUInt32();
                                // A material index beyond the material list marks the data as bad
                                // and stops this loop.
                                if (matIdx >= h.nMaterials)
                                {
                                    bError = true;
                                    break;
                                }

                                m_indexMaterial.Add(matIdx);
                            }
                        }
                        else
                            bError = true;
                    }
                    else if (h.nFacesAttrTableSize > 0)
                    {
                        // чтение таблицы
                        List<CSAttributeTableRecord> arrAttributes = new List<CSAttributeTableRecord>((int)h.nFacesAttrTableSize);
                        for (ulong i = 0; i < h.nFacesAttrTableSize; i++)
                        {
                            arrAttributes.Add(new CSAttributeTableRecord(reader));
                        }

                        for (int i = 0; i < nFaces; i++)
                        {
                            m_indexMaterial.Add(0);
                        }

                        // обход таблицы
                        foreach (CSAttributeTableRecord rec in arrAttributes)
                        {
                            ushort matIdx = (ushort)rec.m_nAttribute;
                            // A record is rejected when its material does not exist or its range
                            // goes past the face count derived from the indices read.
                            if ((matIdx >= h.nMaterials) ||
                                (rec.m_nFaceStart + rec.m_nFaceCount > ((uint)m_index.Count / 3)))
                            {
                                bError = true;
                                break;
                            }

                            for (uint i = rec.m_nFaceStart; i < rec.m_nFaceStart + rec.m_nFaceCount; i++)
                            {
                                m_indexMaterial[(int)i] = matIdx;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < nFaces; i++)
                        {
                            m_indexMaterial.Add(0);
                        }
                    }

                    // Ошибка обработки сетки - аварийная обработка
                    if (bError)
                    {
                        // сброс материалов граней
                        m_indexMaterial.Clear();
                        // On any material error, every face falls back to material 0, and the
                        // method returns before the curves are read, so such a mesh loads without
                        // graphic curves.
                        for (int i = 0; i < nFaces; i++)
                        {
                            m_indexMaterial.Add(0);
                        }
                        return;
                    }
                }

                // чтение графики
                m_curvesGraphics = new CSCurves(reader, (int)h.nCurves, (int)h.nCurvesAttrTableSize);
            }

            /// <summary>
            /// Wraps the array in a MemoryStream; the array is only read.
            /// </summary>
            public void LoadFromBuffer(byte[] data)
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    LoadFromStream(stream);
                }
            }

            /// <summary> Чтение сетки из потока данных реализующего класс Stream </summary>
            /// <param name="stream"> поток данных для чтения сетки </param>
            public void LoadFromStream(Stream stream)
            {
                // Clear runs first, so a failed load leaves a partly filled mesh rather than the
                // previous contents.
                Clear();

                // The stream must be seekable, and the mesh data must start at its beginning.
                stream.Seek(0, SeekOrigin.Begin);
                // Disposing the BinaryReader at the end also closes the caller's stream.
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // считывание вводной строки 
                    var bytes = reader.ReadBytes((int)meshIntroLength);
                    // The 54-byte intro is kept as text in IntroString; its content is not
                    // checked.
                    m_strLoadIntro = System.Text.Encoding.Unicode.GetString(bytes);

                    // считывание версии формата
                    m_fVersionLoad = reader.ReadSingle();
                    // The small offset protects against float truncation. 2.1f is slightly below
                    // 2.1, so (int)(2.1f·1000) would give 2099 and select the 2.0 reader, while
                    // adding 0.0001 first gives 2100.
                    int version = (int)((m_fVersionLoad + 0.0001) * 1000);

                    // Accepted range: from 1.09 up to LAST_VERSION plus 0.001.
                    if (version < 1090 || m_fVersionLoad > LAST_VERSION + 0.001f)
                    {
                        throw new Exception("Unsupported mesh version: " + m_fVersionLoad);
                    }

                    // Dispatch on version·1000: below 1490 the old layouts, below 1600 version
                    // 1.5, below 2000 compressed 1.5, below 2100 version 2.0, otherwise compressed
                    // 2.0. The compressed readers take the raw stream, which sits right after the
                    // 58 bytes already read through the reader.
                    if (version < 1490)
                    {
                        // старый формат данных
                        ReadOldVersion14(reader);
                    }
                    else if (version < 1600)
                    {
                        ReadVersion15(reader);
                    }
                    else if (version < 2000)
                    {
                        ReadVersion16(stream);
                    }
                    else if (version < 2100)
                    {
                        ReadVersion20(reader);
                    }
                    else
                    {
                        ReadVersion21(stream);
                    }
                }
            }

            /// <summary>
            /// Таблица материалов создается при сохранении сетки в поток; грани упорядочиваются по материалам
            /// </summary>
            /// <returns> Записи в таблице материалов </returns>
            internal List<CSAttributeTableRecord> GenerateMaterialsTable()
            {
                // Returns an empty list, not null, when there are no faces.
                if (m_index.Count == 0 || m_indexMaterial.Count == 0)
                    return new List<CSAttributeTableRecord>();

                int nFaces = m_indexMaterial.Count;

                // построение множества используемых материалов
                List<ushort> materialSet = new List<ushort>();
                // Collects the distinct material indices in ascending order by sorted insertion.
                for (int i = 0; i < nFaces; i++)
                {
                    ushort matIndex = m_indexMaterial[i];
                    int index = materialSet.BinarySearch(matIndex);
                    if (index < 0)
                        materialSet.Insert(~index, matIndex);
                }

                List<CSAttributeTableRecord> table = new List<CSAttributeTableRecord>(materialSet.Count);

                // единственный материал
                if (materialSet.Count == 1)
                {
                    // With a single material the faces stay in place, and one record covers them
                    // all.
                    CSAttributeTableRecord record = new CSAttributeTableRecord(materialSet.First(), 0, (uint)nFaces);
                    table.Add(record);

                    return table;
                }

                // несколько материалов
                List<int> idx = new List<int>(m_index);
                List<ushort> mnIdx = new List<ushort>(m_indexMaterial);

                // With several materials the mesh itself is rewritten: faces are regrouped by
                // ascending material, keeping their relative order within each group. Face
                // materials 2,0,2,1 become faces 1,3,0,2 with records (0,0,1), (1,1,1), (2,2,2).
                // Saving therefore changes the face order seen through Index and MaterialIndex.
                m_index.Clear();
                m_indexMaterial.Clear();

                foreach (ushort matIndex in materialSet)
                {
                    uint startFace = (uint)m_indexMaterial.Count;
                    for (int i = 0; i < nFaces; i++)
                    {
                        if (mnIdx[i] == matIndex)
                        {
                            m_index.Add(idx[i * 3]);
                            m_index.Add(idx[i * 3 + 1]);
                            m_index.Add(idx[i * 3 + 2]);
                            m_indexMaterial.Add(matIndex);
                        }
                    }

                    uint countFace = (uint)m_indexMaterial.Count - startFace;
                    if (countFace == 0)
                        continue;

                    CSAttributeTableRecord record = new CSAttributeTableRecord((uint)matIndex, startFace, countFace);
                    table.Add(record);
                }

                return table;
            }

            /// <summary> Сохранение сетки в массив байт </summary>
            /// <param name="bNotCompressed"> признак сохранения без сжатия </param>
            public byte[] Save(bool bNotCompressed = false)
            {
                // Returns a new array holding exactly the bytes SaveToStream produced.
                using (System.IO.MemoryStream out_stream = new System.IO.MemoryStream())
                {
                    SaveToStream(out_stream, bNotCompressed);
                    return out_stream.ToArray();
                }
            }

            /// <summary> Сохранение без компресии в System.IO.Stream </summary>
            /// <param name="stream"> поток для сохранения графических данных </param>
            internal void SaveVersion20(Stream stream)
            {
                // An empty mesh cannot be saved. The stream should be empty and at position 0,
                // because the final check compares the absolute position with the computed size.
                if (IsEmpty)
                {
                    throw new Exception("Can not save empty mesh");
                }

                // Предварительное вычисление размера хранимых данных
                long nSize = 54 + 4 + CSBlockHeader.SIZE + CS3DHeader20.SIZE + 4 + m_meshName.Length + CSMaterial.SIZE * m_materials.Count;

                // The fixed part of the size counts 54 intro bytes, 4 for the version, 6 for the
                // block header, 52 for the header, 4 for the name length, the name bytes and 85
                // per material. The material table is generated before anything is written because
                // it may reorder the faces written below.
                List<CSAttributeTableRecord> arrMaterialsTable = GenerateMaterialsTable();

                // заголовок сетки

                CS3DHeader20 h = new CS3DHeader20();
                h.nMaterials = (uint)m_materials.Count;
                h.nVertices = (uint)m_vertices.Count;
                h.nVertIndex = (uint)m_index.Count;
                h.nFacesAttrTableSize = (uint)arrMaterialsTable.Count;
                h.nEdgeVisibleArraySize = 0;
                h.nOsnapPointsArraySize = 0;
                h.nCurvesGraphics = (uint)m_curvesGraphics.Count;
                // CountMaterialsTable also sorts the curves, so the run count recorded here
                // matches the records CSCurves.Save writes later.
                h.nCurvesGraphicsAttrTableSize = (uint)m_curvesGraphics.CountMaterialsTable();
                h.nCurvesGraphicsSize = m_curvesGraphics.Size;
                h.nCurvesIsolines = (uint)m_curvesIsolines.Count;
                h.nCurvesIsolinesAttrTableSize = (uint)m_curvesIsolines.CountMaterialsTable();
                h.nCurvesIsolinesSize = m_curvesIsolines.Size;

                // Each vertex costs 12 bytes of position plus 3 of packed normal.
                if (m_vertices != null && m_vertices.Count > 0)
                {
                    h.nVertices = (uint)m_vertices.Count;
                    // Размер координат вершин
                    nSize += m_vertices.Count * 12;
                    // Размер сжатых нормалей
                    nSize += m_vertices.Count * 3;
                }

                // Index width follows the same 65535 threshold as the readers.
                bool bFourByteIndex = (h.nVertices >= 65535);

                // Размер таблицы индексов
                if (bFourByteIndex)
                    nSize += m_index.Count * 4;
                else
                    nSize += m_index.Count * 2;

                // Размер таблицы материалов
                if (arrMaterialsTable != null)
                {
                    nSize += arrMaterialsTable.Count * 12;
                }
                if (m_curvesGraphics != null)
                {
                    nSize += h.nCurvesGraphicsSize;
                }
                if (m_curvesIsolines != null)
                {
                    nSize += h.nCurvesIsolinesSize;
                }

                // The stream length is set up front to the computed size, and both nBlockSize and
                // nMeshSize record that total.
                stream.SetLength(nSize);
                h.nMeshSize = (uint)nSize;

                BinaryWriter writer = new BinaryWriter(stream);

                // запись данных в поток
                string strLoadInto = "ModelStudio 3D Mesh v." + LAST_VERSION_NOCOMP.ToString("0.000", CultureInfo.InvariantCulture);
                byte[] arrIntom = System.Text.Encoding.Unicode.GetBytes(strLoadInto);
                // The intro names version 2.0, and the float version written next makes the loader
                // pick ReadVersion20.
                writer.Write(arrIntom);
                writer.Write(LAST_VERSION_NOCOMP);
                // WriteToStream throws unless the block size is at least 6 and the type non-zero.
                new CSBlockHeader(CSBlockHeader.MSM_BLOCK_TYPE_MESH) { nBlockSize = (uint)nSize }.WriteToStream(writer);
                // WriteToStream re-runs the header sanity checks, so counts beyond their limits
                // fail here before any body data is written.
                h.WriteToStream(writer);

                writer.Write(m_meshName.Length);
                writer.Write(m_meshName);
                for (ulong i = 0; i < h.nMaterials; i++)
                {
                    m_materials[(int)i].Save(writer);
                }
                for (ulong i = 0; i < h.nVertices; i++)
                {
                    m_vertices[(int)i].SaveCompressed(writer);
                }
                for (ulong i = 0; i < h.nVertIndex; i++)
                {
                    if (bFourByteIndex)
                        writer.Write((uint)m_index[(int)i]);
                    else
                        writer.Write((ushort)m_index[(int)i]);
                }
                if (arrMaterialsTable != null)
                {
                    for (int i = 0; i < arrMaterialsTable.Count; i++)
                    {
                        arrMaterialsTable[i].Save(writer);
                    }
                }
                if (m_curvesGraphics != null)
                {
                    m_curvesGraphics.Save(writer);
                }
                if (m_curvesIsolines != null)
                {
                    m_curvesIsolines.Save(writer);
                }

                // A mismatch between the computed and written sizes, for example a curve whose
                // GetSize disagrees with its Save, throws here after the data has been written.
                if (stream.Position != h.nMeshSize)
                    throw new Exception("Error writing Mesh");
            }

            /// <summary> Запись содержимого объекта в поток данных </summary>
            /// <param name="stream"> поток для сохранения данных </param>
            /// <param name="bNotCompressed"> признак сохранения без сжатия </param>
            public void SaveToStream(Stream stream, bool bNotCompressed = false)
            {
                // Сохранение сетки в несжатом виде
                if (bNotCompressed)
                {
                    // Uncompressed output is the version 2.0 image written directly to stream.
                    SaveVersion20(stream);
                    return;
                }

                BinaryWriter writer = new BinaryWriter(stream);

                // запись данных в поток
                string strLoadInto = "ModelStudio 3D Mesh v." + LAST_VERSION.ToString("0.000", CultureInfo.InvariantCulture);
                byte[] arrIntom = System.Text.Encoding.Unicode.GetBytes(strLoadInto);
                writer.Write(arrIntom);
                // The intro and version 2.1 go out uncompressed, so LoadFromStream can read them
                // before choosing a reader.
                writer.Write(LAST_VERSION);

                // Сжатие данных из MemoryStream в выходной поток
                using (MemoryStream ms = new MemoryStream())
                {
                    SaveVersion20(ms);
                    // Skips the first 58 bytes of the in-memory version 2.0 image, its own intro
                    // and version, so only the block header onward is deflated. ReadVersion21
                    // inflates exactly this part and parses it with ReadVersion20.
                    ms.Seek(58, SeekOrigin.Begin);

                    // запись в стрим
                    using (System.IO.Compression.DeflateStream stubStream = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Compress, true))
                    {
                        // leaveOpen keeps stream open; disposing the DeflateStream flushes the
                        // final compressed block.
                        byte[] buffer = new byte[1000 * 1024];
                        int nRead;
                        while ((nRead = ms.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            stubStream.Write(buffer, 0, nRead);
                        }
                    }
                }
            }

            /// <summary> Сравнение содержимого CSMesh сеток </summary>
            /// <param name="other"> входная CSMesh сетка для сравнения </param>
            /// <returns> результат сравнения, 0 - сетки совпадают </returns>
            public int CompareTo(CSMesh other)
            {
                // Cheap count comparisons come first, then the index and per-face material arrays
                // exactly, then materials, curves and finally vertices with the 0.05 point
                // tolerance. Vertex order matters, so the same geometry added in a different order
                // can compare unequal.
                if (m_vertices.Count != other.m_vertices.Count)
                    return m_vertices.Count <= other.m_vertices.Count ? -1 : 1;

                if (m_index.Count != other.m_index.Count)
                    return m_index.Count <= other.m_index.Count ? -1 : 1;

                if (Materials.Count != other.Materials.Count)
                    return Materials.Count <= other.Materials.Count ? -1 : 1;

                if (MaterialIndex.Count != other.MaterialIndex.Count)
                    return MaterialIndex.Count <= other.MaterialIndex.Count ? -1 : 1;

                if (CurvesGraphics.Count != other.CurvesGraphics.Count)
                    return CurvesGraphics.Count <= other.CurvesGraphics.Count ? -1 : 1;

                if (CurvesIsolines.Count != other.CurvesIsolines.Count)
                    return CurvesIsolines.Count <= other.CurvesIsolines.Count ? -1 : 1;

                for (int i = 0; i < m_index.Count; i++)
                {
                    if (m_index[i] != other.m_index[i])
                        return m_index[i] <= other.m_index[i] ? -1 : 1;
                }

                for (int i = 0; i < m_indexMaterial.Count; i++)
                {
                    if (m_indexMaterial[i] != other.m_indexMaterial[i])
                        return m_indexMaterial[i] <= other.m_indexMaterial[i] ? -1 : 1;
                }

                int ret;
                for (int i = 0; i < Materials.Count; i++)
                {
                    ret = Materials[i].CompareTo(other.Materials[i]);
                    if (ret != 0)
                        return ret;
                }

                ret = m_curvesGraphics.CompareTo(other.m_curvesGraphics);
                if (ret != 0)
                    return ret;

                ret = m_curvesIsolines.CompareTo(other.m_curvesIsolines);
                if (ret != 0)
                    return ret;

                for (int i = 0; i < m_vertices.Count; i++)
                {
                    ret = m_vertices[i].CompareTo(other.m_vertices[i], CCSRealFloatExtensions.fPointEps);
                    if (ret != 0)
                        return ret;
                }
                return 0;
            }

            /// <summary> Сравнение содержимого CSMesh сетки без приведения типов </summary>
            /// <param name="obj"> входная CSMesh сетка для сравнения </param>
            /// <returns> признак сравнения данных </returns>
            public int CompareTo(object obj)
            {
                if (obj == null)
                    return 1;

                CSMesh mesh = obj as CSMesh;
                if (mesh == null)
                    throw new Exception("Object is not a Mesh!");
                return CompareTo(mesh);
            }

            /// <summary> Получение хэш-кода сетки </summary>
            /// <returns> хэш-код для поиска дубликатов </returns>
            public override int GetHashCode()
            {
                // Combines the index array, material hash codes, per-face materials and curve
                // counts with position-dependent weights; vertex positions are not included.
                int hashCode = 16;
                for (int i = 0; i < m_index.Count; i++)
                    hashCode += m_index[i] * (991 + i % 590);
                for (int i = 0; i < Materials.Count; i++)
                    hashCode += m_materials[i].GetHashCode() * (771 + i % 400);
                for (int i = 0; i < m_indexMaterial.Count; i++)
                    hashCode += m_indexMaterial[i].GetHashCode() * (71 + i % 400);
                hashCode += m_curvesGraphics.GetHashCode() * 15
                         + m_curvesIsolines.GetHashCode() * 11;

                return hashCode;
            }

            /// <summary> Строковое представление сетки для отладки </summary>
            /// <returns> строковое представление </returns>
            public override string ToString()
            {
                // Placeholder {3} is the isoline count and {2} the vertex count, matching the
                // labels despite the argument order.
                return String.Format("Mesh Face={0} Curves={1} Isolines={3} Vertices={2}",
                   Faces, m_curvesGraphics.Count, m_vertices.Count, m_curvesIsolines.Count);
            }

            /// <summary>
            /// Six-byte block prefix: a 32-bit size followed by a 16-bit type. Mesh blocks use type
            /// 100.
            /// </summary>
            internal class CSBlockHeader
            {
                public uint nBlockSize;
                public ushort nBlockType;
                public const int SIZE = 6;
                public const ushort MSM_BLOCK_TYPE_MESH = 100;

                public CSBlockHeader(BinaryReader reader)
                {
                    nBlockSize = reader.ReadUInt32();
                    nBlockType = reader.ReadUInt16();
                    // A size smaller than the header itself is rejected on read.
                    if (nBlockSize < CSBlockHeader.SIZE)
                        throw new Exception("Wrong block data. Type:" + nBlockType);
                }

                public void WriteToStream(BinaryWriter writer)
                {
                    if (nBlockSize < CSBlockHeader.SIZE)
                        throw new Exception("Wrong block data. Type:" + nBlockType);
                    if (nBlockType == 0)
                        throw new Exception("Wrong block Type:" + nBlockType);
                    writer.Write(nBlockSize);
                    writer.Write(nBlockType);
                }

                /// <summary>
                /// Leaves nBlockSize at 0; it has to be set before WriteToStream, which rejects
                /// sizes below 6.
                /// </summary>
                public CSBlockHeader(ushort nType)
                {
                    nBlockType = nType;
                }
            }

            /// <summary> Заголовок 3D сетки версии 1.5 </summary>
            internal class CS3DHeader15
            {
                public uint nMaterials;              // количество материалов
                public uint nVertices;               // количество вершин; от 65535 - 32-битные индексы
                public uint nVertIndex;              // количество индексов
                public uint nFacesAttrTableSize;     // размер таблицы атрибутов граней
                public uint nEdgeVisibleArraySize;   // размер массива видимости ребер
                public uint nOsnapPointsArraySize;   // размер массива точек привязки
                public uint nCurves;                 // количество кривых графических объектов
                public uint nCurvesSize;             // размер таблицы кривых графических объектов
                public uint nCurvesAttrTableSize;    // размер таблицы атрибутов кривых
                public uint nMeshSize;               // полный размер сетки, для проверки

                /// <summary>
                /// Ten 32-bit fields, 40 bytes, in the order read and written below.
                /// </summary>
                public const int SIZE = 40;

                public CS3DHeader15()
                {
                }

                public CS3DHeader15(BinaryReader reader)
                {
                    nMaterials = reader.ReadUInt32();
                    nVertices = reader.ReadUInt32();
                    nVertIndex = reader.ReadUInt32();
                    nFacesAttrTableSize = reader.ReadUInt32();
                    nEdgeVisibleArraySize = reader.ReadUInt32();
                    nOsnapPointsArraySize = reader.ReadUInt32();
                    nCurves = reader.ReadUInt32();
                    nCurvesSize = reader.ReadUInt32();
                    nCurvesAttrTableSize = reader.ReadUInt32();
                    nMeshSize = reader.ReadUInt32();
                    // Validated as soon as it is read, before any count is used to size a list.
                    CheckForWrongData();
                }

                public void WriteToStream(BinaryWriter writer)
                {
                    CheckForWrongData();
                    writer.Write(nMaterials);
                    writer.Write(nVertices);
                    writer.Write(nVertIndex);
                    writer.Write(nFacesAttrTableSize);
                    writer.Write(nEdgeVisibleArraySize);
                    writer.Write(nOsnapPointsArraySize);
                    writer.Write(nCurves);
                    writer.Write(nCurvesSize);
                    writer.Write(nCurvesAttrTableSize);
                    writer.Write(nMeshSize);
                }

                /// <summary> Проверка заголовка сетки на корректность данных </summary>
                public void CheckForWrongData()
                {
                    // Sanity limits: at most 16000 materials and 999000 curves, a curve block
                    // smaller than the whole mesh, and vertex and index counts that fit the
                    // declared size at 12 bytes per vertex and 2 per index. Example: nMeshSize
                    // 1000 allows at most 83 vertices.
                    if (nMaterials > 1600 * 10)
                        throw new Exception("Unsupported materials count: " + nMaterials);
                    if (nCurves > 999000)
                        throw new Exception("Unsupported curves count: " + nCurves);
                    if (nCurvesSize >= nMeshSize)
                        throw new Exception("Wrong mesh data! Curves size: " + nCurvesSize);
                    if (nVertIndex > 0 && nVertices == 0)
                        throw new Exception("Wrong mesh data! There is no m_vertices.");
                    if (nVertices * 12 > nMeshSize)
                        throw new Exception("Wrong mesh data! Number of m_vertices: " + nVertices);
                    if (nVertIndex * 2 > nMeshSize)
                        throw new Exception("Wrong mesh data! Number of faces: " + nVertIndex);
                }
            }

            /// <summary>
            /// Version 2.0 header: 13 fields, 52 bytes. nMeshSize stays in the tenth slot, and the
            /// three isoline fields are appended after it.
            /// </summary>
            internal class CS3DHeader20
            {
                public uint nMaterials;              // количество материалов
                public uint nVertices;               // количество вершин; от 65535 - 32-битные индексы
                public uint nVertIndex;              // количество индексов
                public uint nFacesAttrTableSize;     // размер таблицы атрибутов граней
                public uint nEdgeVisibleArraySize;   // размер массива видимости ребер
                public uint nOsnapPointsArraySize;   // размер массива точек привязки
                public uint nCurvesGraphics;         // количество кривых графических объектов
                public uint nCurvesGraphicsSize;     // размер таблицы кривых графических объектов
                public uint nCurvesGraphicsAttrTableSize;       // размер таблицы атрибутов кривых графики
                public uint nMeshSize;               // полный размер сетки, для проверки
                public uint nCurvesIsolines;         // количество изолиний
                public uint nCurvesIsolinesSize;     // размер таблицы изолиний
                public uint nCurvesIsolinesAttrTableSize;       // размер таблицы атрибутов изолиний

                public const int SIZE = 13 * 4;

                public CS3DHeader20()
                {
                }

                public CS3DHeader20(BinaryReader reader)
                {
                    nMaterials = reader.ReadUInt32();
                    nVertices = reader.ReadUInt32();
                    nVertIndex = reader.ReadUInt32();
                    nFacesAttrTableSize = reader.ReadUInt32();
                    nEdgeVisibleArraySize = reader.ReadUInt32();
                    nOsnapPointsArraySize = reader.ReadUInt32();
                    nCurvesGraphics = reader.ReadUInt32();
                    nCurvesGraphicsSize = reader.ReadUInt32();
                    nCurvesGraphicsAttrTableSize = reader.ReadUInt32();
                    nMeshSize = reader.ReadUInt32();
                    nCurvesIsolines = reader.ReadUInt32();
                    nCurvesIsolinesSize = reader.ReadUInt32();
                    nCurvesIsolinesAttrTableSize = reader.ReadUInt32();
                    CheckForWrongData();
                }

                public void WriteToStream(BinaryWriter writer)
                {
                    CheckForWrongData();
                    writer.Write(nMaterials);
                    writer.Write(nVertices);
                    writer.Write(nVertIndex);
                    writer.Write(nFacesAttrTableSize);
                    writer.Write(nEdgeVisibleArraySize);
                    writer.Write(nOsnapPointsArraySize);
                    writer.Write(nCurvesGraphics);
                    writer.Write(nCurvesGraphicsSize);
                    writer.Write(nCurvesGraphicsAttrTableSize);
                    writer.Write(nMeshSize);
                    writer.Write(nCurvesIsolines);
                    writer.Write(nCurvesIsolinesSize);
                    writer.Write(nCurvesIsolinesAttrTableSize);
                }

                /// <summary> Проверка на корректность полученных данных </summary>
                public void CheckForWrongData()
                {
                    // Same limits as version 1.5, applied to graphic curves and isolines
                    // separately.
                    if (nMaterials > 1600 * 10)
                        throw new Exception("Unsupported materials count: " + nMaterials);
                    if (nCurvesGraphics > 999000)
                        throw new Exception("Unsupported curves count: " + nCurvesGraphics);
                    if (nCurvesGraphicsSize >= nMeshSize)
                        throw new Exception("Wrong mesh data! Curves size: " + nCurvesGraphicsSize);
                    if (nCurvesIsolines > 999000)
                        throw new Exception("Unsupported Isolines count: " + nCurvesIsolines);
                    if (nCurvesIsolinesSize >= nMeshSize)
                        throw new Exception("Wrong mesh data! Isolines size: " + nCurvesIsolinesSize);
                    if (nVertIndex > 0 && nVertices == 0)
                        throw new Exception("Wrong mesh data! There is no m_vertices.");
                    if (nVertices * 12 > nMeshSize)
                        throw new Exception("Wrong mesh data! Number of m_vertices: " + nVertices);
                    if (nVertIndex * 2 > nMeshSize)
                        throw new Exception("Wrong mesh data! Number of faces: " + nVertIndex);
                }
            }

            /// <summary> Заголовок 3D сетки старых версий (до 1.4) </summary>
            internal class CS3DHeader14
            {
                public uint nMaterials;             // количество материалов/цветов 
                public uint nVertices;              // количество вершин сетки
                public uint nVertIndex;             // количество индексов сетки
                public uint nCurves;                // количество кривых
                public uint nSize;                  // длина данных в байтах после заголовков
                public bool bHasVertexReductionMap; // признак наличия карты редуцирования сетки
                public uint nVerticesReduced;       // размер сетки после редуцирования
                public uint nFacesAttrTableSize;    // размер таблицы атрибутов граней
                public uint nCurvesAttrTableSize;   // размер таблицы атрибутов кривых
                public uint nCurvesSize;            // размер данных кривых
                public uint nReductionInitVerticesCount;    // начальное количество вершин для редукции

                /// <summary>
                /// Five 32-bit counts, four 1-byte flags and five more 32-bit values: 20 + 4 + 20 =
                /// 44 bytes, written here as 10·4 + 4.
                /// </summary>
                public const int SIZE = 10 * 4 + 4;

                /// <summary>
                /// These defaults matter for pre-1.3 files, whose header is built by hand and never
                /// sets bHasMaterialArrays.
                /// </summary>
                public bool bHasNormals = true;     // признак наличия нормалей вершин
                public bool bHasIndex = true;       // признак наличия индексного массива
                public bool bHasMaterialArrays = true;  // признак наличия массива материалов граней

                public CS3DHeader14()
                {
                }

                public CS3DHeader14(BinaryReader reader)
                {
                    nMaterials = reader.ReadUInt32();
                    nVertices = reader.ReadUInt32();
                    nVertIndex = reader.ReadUInt32();
                    nCurves = reader.ReadUInt32();
                    nSize = reader.ReadUInt32();
                    bHasNormals = reader.ReadBoolean();
                    bHasIndex = reader.ReadBoolean();
                    bHasMaterialArrays = reader.ReadBoolean();
                    bHasVertexReductionMap = reader.ReadBoolean();
                    nVerticesReduced = reader.ReadUInt32();
                    nFacesAttrTableSize = reader.ReadUInt32();
                    nCurvesAttrTableSize = reader.ReadUInt32();
                    nCurvesSize = reader.ReadUInt32();
                    nReductionInitVerticesCount = reader.ReadUInt32();
                    CheckForWrongData();
                }

                public void WriteToStream(BinaryWriter writer)
                {
                    CheckForWrongData();
                    writer.Write(nMaterials);
                    writer.Write(nVertices);
                    writer.Write(nVertIndex);
                    writer.Write(nCurves);
                    writer.Write(nSize);
                    writer.Write(bHasNormals);
                    writer.Write(bHasIndex);
                    writer.Write(bHasMaterialArrays);
                    writer.Write(bHasVertexReductionMap);
                    writer.Write(nVerticesReduced);
                    writer.Write(nFacesAttrTableSize);
                    writer.Write(nCurvesAttrTableSize);
                    writer.Write(nCurvesSize);
                    writer.Write(nReductionInitVerticesCount);
                }

                /// <summary> Проверка заголовка на корректность данных </summary>
                public void CheckForWrongData()
                {
                    // Stricter limits than the later headers: 1600 materials, and 4 bytes per
                    // index because these versions always store 32-bit indices. An index list is
                    // required whenever vertices exist and bHasIndex is set.
                    if (nMaterials > 1600)
                        throw new Exception("Unsupported materials count: " + nMaterials);
                    if (nCurves > 999000)
                        throw new Exception("Unsupported curves count: " + nCurves);
                    if (nCurvesSize >= nSize)
                        throw new Exception("Wrong mesh data! Curves size: " + nCurvesSize);
                    if (bHasIndex && nVertIndex == 0 && nVertices > 0)
                        throw new Exception("Wrong mesh data! There is no vertex m_index.");
                    if (nVertIndex > 0 && nVertices == 0)
                        throw new Exception("Wrong mesh data! There is no m_vertices.");
                    if (nVertices * 12 > nSize)
                        throw new Exception("Wrong mesh data! Number of m_vertices: " + nVertices);
                    if (bHasIndex && nVertIndex * 4 > nSize)
                        throw new Exception("Wrong mesh data! Number of faces: " + nVertIndex);
                }
            }
            #endregion
        }
        #endregion
        #region CSExtents
        /// <summary> Габариты - объект CSExtents определяет габарит объекта, выровненный по осям координат </summary>
        /// <remarks> Класс хранит минимальную (MinPoint) и максимальную (MaxPoint) точки габарита по осям x, y, z.</remarks>
        public class CSExtents : IEquatable<CSExtents>, IComparable<CSExtents>
        {
            /// <summary>
            /// An unset box has MinPoint at double.MaxValue and MaxPoint at double.MinValue, so the
            /// first AddPoint sets both corners to that point.
            /// </summary>
            public CSVectorD3 MinPoint;
            public CSVectorD3 MaxPoint;

            /// <summary> Конструктор пустого габарита </summary>
            public CSExtents()
            {
                MinPoint = new CSVectorD3(double.MaxValue, double.MaxValue, double.MaxValue);
                MaxPoint = new CSVectorD3(double.MinValue, double.MinValue, double.MinValue);
            }

            /// <summary> Конструктор габарита по двум точкам </summary>
            /// <param name="pt1"> первая точка </param>
            /// <param name="pt2"> вторая точка </param>
            public CSExtents(CSVectorD3 pt1, CSVectorD3 pt2)
            {
                // The order of pt1 and pt2 does not matter; the box spans both.
                MinPoint = new CSVectorD3(double.MaxValue, double.MaxValue, double.MaxValue);
                MaxPoint = new CSVectorD3(double.MinValue, double.MinValue, double.MinValue);
                AddPoint(pt1);
                AddPoint(pt2);
            }

            /// <summary> Конструктор копии габарита </summary>
            /// <param name="sour"> исходный габарит </param>
            public CSExtents(CSExtents sour)
            {
                MinPoint = sour.MinPoint;
                MaxPoint = sour.MaxPoint;
            }

            /// <summary> Сброс габарита </summary>
            public void Reset()
            {
                MinPoint = new CSVectorD3(double.MaxValue, double.MaxValue, double.MaxValue);
                MaxPoint = new CSVectorD3(double.MinValue, double.MinValue, double.MinValue);
            }

            /// <summary> Центральная точка габарита </summary>
            /// <returns> Центр габарита </returns>
            public CSVectorD3 MiddlePoint
            {
                // Computed as MaxPoint - Size/2; e.g. [0,0,0]-[2,4,6] gives (1,2,3). Check IsSet
                // first, since an unset box has no real middle.
                get { return MaxPoint - this.Size / 2; }
            }

            /// <summary> Размеры габарита по осям </summary>
            /// <returns> Размер габарита </returns>
            public CSVectorD3 Size
            {
                get { return MaxPoint - MinPoint; }
            }

            /// <summary> Признак, что габарит заполнен </summary>
            /// <returns> Флаг установлен ли габарит </returns>
            public bool IsSet
            {
                // Only x is checked. AddPoint updates all three axes together, so x is enough for
                // boxes filled through it.
                get { return MinPoint.x < double.MaxValue; }
            }

            /// <summary> Добавление точки с расширением габарита </summary>
            /// <param name="point"> добавляемая точка </param>
            public void AddPoint(CSVectorD3 point)
            {
                // Each axis widens independently. NaN coordinates fail every comparison and are
                // ignored.
                if (MinPoint.x > point.x)
                    MinPoint.x = point.x;
                if (MinPoint.y > point.y)
                    MinPoint.y = point.y;
                if (MinPoint.z > point.z)
                    MinPoint.z = point.z;
                if (MaxPoint.x < point.x)
                    MaxPoint.x = point.x;
                if (MaxPoint.y < point.y)
                    MaxPoint.y = point.y;
                if (MaxPoint.z < point.z)
                    MaxPoint.z = point.z;
            }

            /// <summary>
            /// Объединение с другим габаритом
            /// </summary>
            /// <param name="other">Другой габарит</param>
            public void AddExtents(CSExtents other)
            {
                // Находим минимальные и максимальные точки
                if (MinPoint.x > other.MinPoint.x)
                    MinPoint.x = other.MinPoint.x;
                // Merging with an unset box changes nothing, because its MaxValue minimum and
                // MinValue maximum never win.
                if (MinPoint.y > other.MinPoint.y)
                    MinPoint.y = other.MinPoint.y;
                if (MinPoint.z > other.MinPoint.z)
                    MinPoint.z = other.MinPoint.z;
                if (MaxPoint.x < other.MaxPoint.x)
                    MaxPoint.x = other.MaxPoint.x;
                if (MaxPoint.y < other.MaxPoint.y)
                    MaxPoint.y = other.MaxPoint.y;
                if (MaxPoint.z < other.MaxPoint.z)
                    MaxPoint.z = other.MaxPoint.z;
            }

            /// <summary>
            /// Трансформация минимальной и максимальной точек габарита
            /// </summary>
            /// <param name="mtTransform">Матрица трансформации объекта</param>
            public void TransformBy(CSMatrixD mtTransform)
            {
                // Only the two corners are mapped, so the result is the true box only for
                // transforms that keep axes aligned and directions positive, such as the
                // translations CSMesh.CalculateExtents passes.
                MinPoint = mtTransform.TransformPoint(MinPoint);
                MaxPoint = mtTransform.TransformPoint(MaxPoint);
            }

            /// <summary>
            /// Установка размера габарита относительно его центра
            /// </summary>
            /// <param name="vtSize">Смещение от центра до границ</param>
            public void SetSize(CSVectorD3 vtSize)
            {
                // vtSize is the half-size: middle (0,0,0) with vtSize (1,2,3) yields
                // [-1,-2,-3]-[1,2,3]. An unset box stays unset.
                if (!IsSet)
                    return;

                CSVectorD3 ptMiddle = this.MiddlePoint;
                this.Reset();
                this.AddPoint(ptMiddle + vtSize);
                this.AddPoint(ptMiddle - vtSize);
            }

            /// <summary>
            /// Получение вершины габарита по номеру
            /// </summary>
            /// <param name="nPoint">Номер вершины 0-7</param>
            /// <param name="point">Координаты вершины</param>
            public void GetExtentsPoint(int nPoint, out CSVectorD3 point)
            {
                // Corners 0-3 lie on the minimum-y face and 4-7 on the maximum-y face, numbered as
                // in CSBox.GetVertex for an axis-aligned box. Other numbers give the zero vector.
                switch (nPoint)
                {
                    case 0: point = new CSVectorD3(MinPoint.x, MinPoint.y, MinPoint.z); break;
                    case 1: point = new CSVectorD3(MinPoint.x, MinPoint.y, MaxPoint.z); break;
                    case 2: point = new CSVectorD3(MaxPoint.x, MinPoint.y, MaxPoint.z); break;
                    case 3: point = new CSVectorD3(MaxPoint.x, MinPoint.y, MinPoint.z); break;
                    case 4: point = new CSVectorD3(MaxPoint.x, MaxPoint.y, MinPoint.z); break;
                    case 5: point = new CSVectorD3(MinPoint.x, MaxPoint.y, MinPoint.z); break;
                    case 6: point = new CSVectorD3(MinPoint.x, MaxPoint.y, MaxPoint.z); break;
                    case 7: point = new CSVectorD3(MaxPoint.x, MaxPoint.y, MaxPoint.z); break;
                    default: point = new CSVectorD3(); break;
                }
            }

            /// <summary>
            /// Проверка попадания точки в габарит
            /// </summary>
            /// <param name="point">координаты точки</param>
            /// <returns>признак попадания</returns>
            public bool IsIntersects(CSVectorD3 point)
            {
                // Points on the boundary count as inside.
                return (point.x >= MinPoint.x && point.x <= MaxPoint.x &&
                    point.y >= MinPoint.y && point.y <= MaxPoint.y &&
                    point.z >= MinPoint.z && point.z <= MaxPoint.z);
            }

            /// <summary>
            /// Проверка пересечения габарита с объемом, заданным минимальной и максимальной точками
            /// </summary>
            /// <param name="ptMinOther">Минимальная точка объема</param>
            /// <param name="ptMaxOther">Максимальная точка объема</param>
            /// <returns>Признак пересечения</returns>
            public bool IsIntersects(CSVectorD3 ptMinOther, CSVectorD3 ptMaxOther)
            {
                // The intervals must overlap on every axis; touching counts.
                return (ptMinOther.x <= MaxPoint.x) && (ptMaxOther.x >= MinPoint.x) &&
                    (ptMinOther.y <= MaxPoint.y) && (ptMaxOther.y >= MinPoint.y) &&
                    (ptMinOther.z <= MaxPoint.z) && (ptMaxOther.z >= MinPoint.z);
            }

            /// <summary>
            /// Проверка пересечения с другим габаритом
            /// </summary>
            /// <param name="extOther">Другой габарит</param>
            /// <returns>Признак пересечения</returns>
            public bool IsIntersects(CSExtents extOther)
            {
                return (extOther.MinPoint.x <= this.MaxPoint.x) && (extOther.MaxPoint.x >= this.MinPoint.x) &&
                    (extOther.MinPoint.y <= this.MaxPoint.y) && (extOther.MaxPoint.y >= this.MinPoint.y) &&
                    (extOther.MinPoint.z <= this.MaxPoint.z) && (extOther.MaxPoint.z >= this.MinPoint.z);
            }

            /// <summary>
            /// Проверка, что другой габарит находится внутри данного
            /// </summary>
            /// <param name="extOther">Другой габарит</param>
            /// <returns> Признак "другой габарит внутри данного" </returns>
            public bool IsOtherInside(CSExtents extOther)
            {
                return (extOther.MaxPoint.x < this.MaxPoint.x) && (extOther.MinPoint.x >= this.MinPoint.x) &&
                    (extOther.MaxPoint.y < this.MaxPoint.y) && (extOther.MinPoint.y >= this.MinPoint.y) &&
                    (extOther.MaxPoint.z < this.MaxPoint.z) && (extOther.MinPoint.z >= this.MinPoint.z);
            }

            /// <summary>
            /// Per axis the gap is zero when the intervals overlap, otherwise the distance between
            /// the nearer ends, and the squared gaps are added. Example: [0,1]³ against a box
            /// starting at x = 3 that overlaps in y and z gives 4.
            /// </summary>
            public double FindMinDistanceSqr(CSExtents extOther)
            {
                double left = 0;
                if (MaxPoint.x < extOther.MinPoint.x)
                    left = extOther.MinPoint.x - MaxPoint.x;
                else if (MinPoint.x > extOther.MaxPoint.x)
                    left = MinPoint.x - extOther.MaxPoint.x;
                double bottom = 0;
                if (MaxPoint.y < extOther.MinPoint.y)
                    bottom = extOther.MinPoint.y - MaxPoint.y;
                else if (MinPoint.y > extOther.MaxPoint.y)
                    bottom = MinPoint.y - extOther.MaxPoint.y;
                double near = 0;
                if (MaxPoint.z < extOther.MinPoint.z)
                    near = extOther.MinPoint.z - MaxPoint.z;
                else if (MinPoint.z > extOther.MaxPoint.z)
                    near = MinPoint.z - extOther.MaxPoint.z;

                return left * left + bottom * bottom + near * near;
            }
            /// <summary>
            /// Квадрат минимального расстояния от габарита до точки
            /// </summary>
            /// <param name="point"> принимаемая к вычислению точка </param>
            /// <returns></returns>
            public double FindMinDistanceSqr(CSVectorD3 point)
            {
                // Zero when the point is inside; the point (2,0,0) against [0,1]³ gives 1.
                double left = 0;
                if (MaxPoint.x < point.x)
                    left = point.x - MaxPoint.x;
                else if (MinPoint.x > point.x)
                    left = MinPoint.x - point.x;
                double bottom = 0;
                if (MaxPoint.y < point.y)
                    bottom = point.y - MaxPoint.y;
                else if (MinPoint.y > point.y)
                    bottom = MinPoint.y - point.y;
                double near = 0;
                if (MaxPoint.z < point.z)
                    near = point.z - MaxPoint.z;
                else if (MinPoint.z > point.z)
                    near = MinPoint.z - point.z;

                return left * left + bottom * bottom + near * near;
            }
            public override string ToString()
            {
                return String.Format("[{0}-{1}]", MinPoint, MaxPoint);
            }

            /// <summary>
            /// Реализация метода Equals через сравнение с точностью
            /// </summary>
            /// <param name="other"> сравниваемый объект </param>
            /// <returns> результат сравнения </returns>
            public bool Equals(CSExtents other)
            {
                // Tolerance-based equality through CompareTo with 1e-6.
                return CompareTo(other) == 0;
            }
            public int CompareTo(CSExtents other)
            {
                return CompareTo(other, 1e-06f);
            }
            public int CompareTo(CSExtents other, float fEps)
            {
                // Lexicographic: minimum corner first, then maximum corner, each by
                // CSVectorD3.CompareTo.
                int ret = MinPoint.CompareTo(other.MinPoint, fEps);
                return (ret != 0) ? ret : MaxPoint.CompareTo(other.MaxPoint, fEps);
            }
        }
        #endregion
        #region CSBox
        /// <summary> Расчетный Bounding Box компонента </summary>
        public class CSBox : IEquatable<CSBox>, IComparable<CSBox>
        {
            /// <summary>
            /// Oriented box: Origin is one corner, and AxisX, AxisY, AxisZ are unit directions
            /// along which Length, Width and Height extend. Center and GetVertex assume unit axes.
            /// </summary>
            public CSVectorD3 Origin;
            public CSVectorD3 AxisX, AxisY, AxisZ;

            /// <summary>
            /// World axes with a zero origin and zero sizes.
            /// </summary>
            public CSBox()
            {
                this.AxisX = CSVectorD3.AxisX;
                this.AxisY = CSVectorD3.AxisY;
                this.AxisZ = CSVectorD3.AxisZ;
            }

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


            public CSBox(double ptOriginX, double ptOriginY, double ptOriginZ, double vtXx, double vtXy, double vtXz,
                double vtYx, double vtYy, double vtYz, double vtZx, double vtZy, double vtZz)
            {
                Origin = new CSVectorD3(ptOriginX, ptOriginY, ptOriginZ);
                AxisX = new CSVectorD3(vtXx, vtXy, vtXz);
                AxisY = new CSVectorD3(vtYx, vtYy, vtYz);
                AxisZ = new CSVectorD3(vtZx, vtZy, vtZz);

                // The axis vectors arrive scaled by the box sizes. Normalize makes them unit and
                // returns their lengths, so an X vector of (0,4,0) gives AxisX (0,1,0) and Length
                // 4.
                Length = AxisX.Normalize();
                Width = AxisY.Normalize();
                Height = AxisZ.Normalize();
            }

            public CSBox Clone()
            {
                return new CSBox(this);
            }

            public CSBox(CSExtents extents)
            {
                this.AxisX = CSVectorD3.AxisX;
                this.AxisY = CSVectorD3.AxisY;
                this.AxisZ = CSVectorD3.AxisZ;

                // Axis-aligned box at the extents' minimum corner with sizes equal to the extents'
                // span.
                this.Origin = extents.MinPoint;
                this.Length = extents.MaxPoint.x - extents.MinPoint.x;
                this.Width = extents.MaxPoint.y - extents.MinPoint.y;
                this.Height = extents.MaxPoint.z - extents.MinPoint.z;
            }

            /// <summary> Длина прямоугольника ограничивающей рамки (Bounding Box) </summary>
            public double Length { get; set; }
            /// <summary> Ширина прямоугольника ограничивающей рамки (Bounding Box) </summary>
            public double Width { get; set; }
            /// <summary> Высота прямоугольника ограничивающей рамки (Bounding Box) </summary>
            public double Height { get; set; }

            /// <summary> Реализация метода Equals </summary>
            /// <param name="other"> сравниваемый объект </param>
            /// <returns> сравнение</returns>
            public bool Equals(CSBox other)
            {
                return CompareTo(other, 1e-06f) == 0;
            }

            /// <summary> Сравнение двух Bounding Box с точностью </summary>
            /// <param name="other"> сравниваемый Bounding Box </param>
            /// <returns> результат сравнения </returns>
            public int CompareTo(CSBox other)
            {
                return CompareTo(other, 1e-06f);
            }

            /// <summary> Метод сравнения BB с точностью </summary>
            /// <param name="other"> сравниваемый Bounding Box </param>
            /// <param name="fEps"> точность сравнения </param>
            /// <returns> результат сравнения </returns>
            public int CompareTo(CSBox other, float fEps)
            {
                // Lexicographic over origin, the three sizes and the three axes, all with the same
                // tolerance.
                int ret = Origin.CompareTo(other.Origin, fEps);
                if (ret != 0)
                    return ret;

                if (Math.Abs(Length - other.Length) > fEps)
                    return Length > other.Length ? 1 : -1;

                if (Math.Abs(Width - other.Width) > fEps)
                    return Width > other.Width ? 1 : -1;

                if (Math.Abs(Height - other.Height) > fEps)
                    return Height > other.Height ? 1 : -1;

                ret = AxisX.CompareTo(other.AxisX, fEps);
                if (ret != 0)
                    return ret;
                ret = AxisY.CompareTo(other.AxisY, fEps);
                if (ret != 0)
                    return ret;
                ret = AxisZ.CompareTo(other.AxisZ, fEps);
                if (ret != 0)
                    return ret;

                return 0;
            }

            /// <summary>
            /// Projects the box onto vtAxis: the center projects to fCenter, and each half-size
            /// adds |half·(axis·boxAxis)|. A box with world axes and half-sizes (1,2,3) projected
            /// on (1,0,0) spans center.x ± 1. The axis need not be unit, since the triangle is
            /// projected onto the same unscaled axis.
            /// </summary>
            private static void GetBoxAxisProjection(ref CSVectorD3 vtAxis, CSBox box, ref CSVectorD3 szBoxExtent, ref CSVectorD3 ptBoxCenter,
                out double fMinRes, out double fMaxRes)
            {
                double fCenter = vtAxis.Dot(ptBoxCenter);
                double fRad = Math.Abs(szBoxExtent.x * vtAxis.Dot(box.AxisX)) + Math.Abs(szBoxExtent.y * vtAxis.Dot(box.AxisY)) +
                    Math.Abs(szBoxExtent.z * vtAxis.Dot(box.AxisZ));
                fMinRes = fCenter - fRad;
                fMaxRes = fCenter + fRad;
                return;
            }

            /// <summary>
            /// Minimum and maximum of the three corner projections. The else-if is enough because,
            /// once min ≤ max holds, a value cannot be both below the minimum and above the
            /// maximum.
            /// </summary>
            private static void GetTriangleAxisProjection(ref CSVectorD3 vtAxis, ref CSVectorD3 pt1, ref CSVectorD3 pt2,
                ref CSVectorD3 pt3, out double fMinRes, out double fMaxRes)
            {
                double[] arrProj = new double[3];
                arrProj[0] = vtAxis.Dot(pt1);
                arrProj[1] = vtAxis.Dot(pt2);
                arrProj[2] = vtAxis.Dot(pt3);

                fMinRes = arrProj[0];
                fMaxRes = fMinRes;

                if (arrProj[1] < fMinRes)
                    fMinRes = arrProj[1];
                else if (arrProj[1] > fMaxRes)
                    fMaxRes = arrProj[1];

                if (arrProj[2] < fMinRes)
                    fMinRes = arrProj[2];
                else if (arrProj[2] > fMaxRes)
                    fMaxRes = arrProj[2];
                return;
            }
            /// <summary>
            /// Delegates to the mesh so the same face and curve tests apply.
            /// </summary>
            public bool IntersectMesh(CSMesh mesh)
            {
                return mesh.IntersectBox(this);
            }
            public bool IntersectCurve(CSCurve curve)
            {
                return curve.IntersectBox(this);
            }

            /// <summary>
            /// Separating-axis test over 13 axes: the triangle normal, the three box axes, and the
            /// nine cross products of triangle edges with box axes. The first axis that separates
            /// the projections returns false; if none does, the shapes intersect.
            /// </summary>
            public bool IntersectTriangle(CSVectorD3 pt1, CSVectorD3 pt2, CSVectorD3 pt3)
            {
                double fProjMin, fProjMax;
                double fMin, fMax;

                CSVectorD3[] e = new CSVectorD3[3];
                CSVectorD3 vtNormal;
                CSVectorD3 szBoxSizeHf = new CSVectorD3(Length / 2, Width / 2, Height / 2);
                CSVectorD3 ptCenter = Center;

                e[0] = pt2 - pt1;
                e[1] = pt3 - pt1;

                // The triangle projects onto its own normal as a single value, so its minimum and
                // maximum are both the projection of pt1.
                vtNormal = e[0].Cross(e[1]);

                fProjMin = vtNormal.Dot(pt1);
                fProjMax = fProjMin;

                GetBoxAxisProjection(ref vtNormal, this, ref szBoxSizeHf, ref ptCenter, out fMin, out fMax);

                if (fMax < fProjMin || fProjMax < fMin)
                    return false;

                for (int i = 0; i < 3; i++)
                {
                    switch (i)
                    {
                        case 0: vtNormal = AxisX; break;
                        case 1: vtNormal = AxisY; break;
                        case 2: vtNormal = AxisZ; break;
                    }

                    GetTriangleAxisProjection(ref vtNormal, ref pt1, ref pt2, ref pt3, out fProjMin, out fProjMax);

                    double fCenterProj = vtNormal.Dot(Center);
                    // Box axes are unit, so the box interval is the center projection plus or
                    // minus that axis's half-size, read through the CSVectorD3 indexer.
                    fMin = fCenterProj - szBoxSizeHf[i];
                    fMax = fCenterProj + szBoxSizeHf[i];

                    if (fMax < fProjMin || fProjMax < fMin)
                        return false;
                }

                // e[2] = pt3 - pt2 completes the three edges. An edge parallel to a box axis gives
                // a zero cross product; both projections are then 0, so that axis cannot separate.
                e[2] = e[1] - e[0];
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        switch (j)
                        {
                            case 0: vtNormal = e[i].Cross(AxisX); break;
                            case 1: vtNormal = e[i].Cross(AxisY); break;
                            case 2: vtNormal = e[i].Cross(AxisZ); break;
                        }

                        GetTriangleAxisProjection(ref vtNormal, ref pt1, ref pt2, ref pt3, out fProjMin, out fProjMax);
                        GetBoxAxisProjection(ref vtNormal, this, ref szBoxSizeHf, ref ptCenter, out fMin, out fMax);

                        if (fMax < fProjMin || fProjMax < fMin)
                            return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Пересечение отрезка с параллелепипедом
            /// </summary>
            /// <param name="pt1">начальная точка</param>
            /// <param name="pt2">конечная точка</param>
            /// <returns>результат</returns>
            public bool IntersectSegment(CSVectorD3 pt1, CSVectorD3 pt2)
            {
                // Separating-axis test between a segment and the box: the three box axes, then the
                // cross products of the segment direction with each of them.
                double[] expd = new double[3];
                double[] dr = new double[3];
                double[] r = new double[3];

                CSVectorD3 ptCenterSeg = (pt1 + pt2) / 2;
                double extdSeg;
                CSVectorD3 vtSeg = pt2 - pt1;
                // Normalize turns vtSeg into the unit direction and returns the full length,
                // halved here. A segment shorter than 0.001 becomes a zero direction with zero
                // half-length, which reduces the test to whether its midpoint is inside the box.
                extdSeg = vtSeg.Normalize() / 2;

                CSVectorD3 szHalfBox = new CSVectorD3(Length / 2, Width / 2, Height / 2);
                CSVectorD3 vtBoxToSegCenter = ptCenterSeg - Center;

                // Per box axis, the shapes are separated when the distance between centers along
                // it exceeds the box half-size plus the segment's projected half-length. Example:
                // half-size 1 and a segment of half-length 2 along that axis reach 3, so centers
                // 3.5 apart are separated.
                expd[0] = Math.Abs(vtSeg.Dot(AxisX));
                dr[0] = Math.Abs(vtBoxToSegCenter.Dot(AxisX));
                r[0] = szHalfBox.x + extdSeg * expd[0];
                if (dr[0] > r[0])
                    return false;

                expd[1] = Math.Abs(vtSeg.Dot(AxisY));
                dr[1] = Math.Abs(vtBoxToSegCenter.Dot(AxisY));
                r[1] = szHalfBox.y + extdSeg * expd[1];
                if (dr[1] > r[1])
                    return false;

                expd[2] = Math.Abs(vtSeg.Dot(AxisZ));
                dr[2] = Math.Abs(vtBoxToSegCenter.Dot(AxisZ));
                r[2] = szHalfBox.z + extdSeg * expd[2];
                if (dr[2] > r[2])
                    return false;

                // vtF = direction x center offset. Its component on each box axis is the center
                // distance along the axis direction x boxAxis, compared with the box's projected
                // radius there. The segment projects to a single point on such an axis, so it adds
                // nothing.
                CSVectorD3 vtF = vtSeg.Cross(vtBoxToSegCenter);
                double fRad;

                fRad = Math.Abs(vtF.Dot(AxisX));
                r[0] = szHalfBox.y * expd[2] + szHalfBox.z * expd[1];
                if (fRad > r[0])
                    return false;

                fRad = Math.Abs(vtF.Dot(AxisY));
                r[1] = szHalfBox.x * expd[2] + szHalfBox.z * expd[0];
                if (fRad > r[1])
                    return false;

                fRad = Math.Abs(vtF.Dot(AxisZ));
                r[2] = szHalfBox.x * expd[1] + szHalfBox.y * expd[0];
                if (fRad > r[2])
                    return false;

                return true;
            }

            /// <summary> Рассчет центра рамки Bounding Box </summary>
            /// <returns> координаты центра Bounding Box </returns>
            public CSVectorD3 Center
            {
                // Origin plus half of each size along its axis.
                get { return Origin + AxisX * (Length / 2) + AxisY * (Width / 2) + AxisZ * (Height / 2); }
            }

            /// <summary> Проверка пересечения с другим Bounding Box </summary>
            /// <param name="otherBox"> другой Bounding Box </param>
            /// <returns> признак пересечения </returns>
            public bool IntersectBox(CSBox otherBox)
            {
                // Builds half-sizes, centers and axes for both boxes and hands them to OBBOverlap.
                CSVectorD3 localCenter = new CSVectorD3(Length / 2f, Width / 2f, Height / 2f);
                CSVectorD3[] lcAxis = new CSVectorD3[] { AxisX, AxisY, AxisZ };

                CSVectorD3 otherCenter = new CSVectorD3(otherBox.Length / 2f, otherBox.Width / 2f, otherBox.Height / 2f);
                CSVectorD3[] fcOtherAxis = new CSVectorD3[] { otherBox.AxisX, otherBox.AxisY, otherBox.AxisZ };

                return OBBOverlap(localCenter, this.Center, lcAxis, otherCenter, otherBox.Center, fcOtherAxis);
            }

            /// <summary> Получение координат вершины Bounding Box </summary>
            /// <param name="nPoint"> номер вершины </param>
            /// <returns> координаты точки 0-7 </returns>
            public CSVectorD3 GetVertex(int nPoint)
            {
                // Corner numbering matches CSExtents.GetExtentsPoint; numbers outside 0-7 return
                // Origin.
                switch (nPoint)
                {
                    case 0: return Origin;
                    case 1: return Origin + AxisZ * Height;
                    case 2: return Origin + AxisZ * Height + AxisX * Length;
                    case 3: return Origin + AxisX * Length;
                    case 4: return Origin + AxisY * Width + AxisX * Length;
                    case 5: return Origin + AxisY * Width;
                    case 6: return Origin + AxisY * Width + AxisZ * Height;
                    case 7: return Origin + AxisY * Width + AxisZ * Height + AxisX * Length;
                    default: return Origin;
                }
            }

            /// <summary> Рассчет габаритов Bounding Box </summary>
            /// <returns> объект габаритов </returns>
            public CSExtents GetExtents()
            {
                // Axis-aligned extents of the eight corners, which bound a rotated box exactly.
                CSExtents ext = new CSExtents();
                for (int i = 0; i < 8; i++)
                    ext.AddPoint(GetVertex(i));
                return ext;
            }

            /// <summary> Трансформация Bounding Box матрицей transformation</summary>
            /// <param name="mtTransform"> матрица трансформации </param>
            /// <returns> результат трансформации </returns>
            public CSBox TransformBy(CSMatrixD mtTransform)
            {
                // Each axis is scaled by its size, mapped as a direction and renormalized, and the
                // mapped length becomes the new size, so a uniform scale by 2 doubles Length,
                // Width and Height. The origin corner is mapped as a point. Changes and returns
                // this.
                CSVectorD3 vtLengthAxis = AxisX * Length;
                CSVectorD3 vtWidthAxis = AxisY * Width;
                CSVectorD3 vtHeightAxis = AxisZ * Height;

                AxisX = mtTransform.TransformVector(vtLengthAxis);
                Length = AxisX.Normalize();
                AxisY = mtTransform.TransformVector(vtWidthAxis);
                Width = AxisY.Normalize();
                AxisZ = mtTransform.TransformVector(vtHeightAxis);
                Height = AxisZ.Normalize();

                Origin = mtTransform.TransformPoint(Origin);

                return this;
            }

            /// <summary>
            /// Separating-axis test for two oriented boxes: a and b are half-sizes, Pa and Pb
            /// centers, A and B unit axes. It tests A's 3 axes, B's 3 and the 9 cross products,
            /// returning false on the first axis where the center distance exceeds the sum of the
            /// projected radii.
            /// </summary>
            protected static bool OBBOverlap(CSVectorD3 a, CSVectorD3 Pa, CSVectorD3[] A, CSVectorD3 b, CSVectorD3 Pb, CSVectorD3[] B)
            {
                double[,] R = new double[,] { { 0, 0, 0 }, { 0, 0, 0 }, { 0, 0, 0 } }; // R[0][0] R[0][1] R[0][2]
                                                                                       // R[1][0] R[1][1] R[1][2]
                                                                                       // R[2][0] R[2][1] R[2][2]

                CSVectorD3 T = Pb - Pa;

                // Перемещение по вектору Pb-Pa в осях A
                CSVectorD3 T_B = new CSVectorD3(T.Dot(A[0]), T.Dot(A[1]), T.Dot(A[2]));

                // Матрица поворота B относительно A
                for (int i = 0; i < 3; i++)
                {
                    // R[i,k] = A_i·B_k expresses B's axes in A's frame, and T_B holds the center
                    // offset expressed along A's axes.
                    for (int k = 0; k < 3; k++)
                    {
                        R[i, k] = A[i].Dot(B[k]);
                    }
                }

                // Разделяющие оси A и B
                double LA, LB;
                for (int i = 0; i < 3; i++)
                {
                    // Axis A_i: A's radius is simply a[i], and B's radius is the sum of its
                    // half-sizes times |R[i,k]|.
                    LA = a[i];
                    LB = b[0] * Math.Abs(R[i, 0]) + b[1] * Math.Abs(R[i, 1]) + b[2] * Math.Abs(R[i, 2]);
                    if (Math.Abs(T_B[i]) > LA + LB) return false;
                }
                for (int k = 0; k < 3; k++)
                {
                    // Axis B_k: the offset along B_k is T_B dotted with column k of R.
                    LA = a[0] * Math.Abs(R[0, k]) + a[1] * Math.Abs(R[1, k]) + a[2] * Math.Abs(R[2, k]);
                    LB = b[k];
                    if (Math.Abs(T_B[0] * R[0, k] + T_B[1] * R[1, k] + T_B[2] * R[2, k]) > LA + LB) return false;
                }

                // Разделяющие оси - векторные произведения осей A и B (3x3):
                LA = a[1] * Math.Abs(R[2, 0]) + a[2] * Math.Abs(R[1, 0]);
                // Each of the nine cross-product axes uses the two remaining axes of each box for
                // the radii and a difference of two T_B terms for the distance; this block is A_0
                // x B_0.
                LB = b[1] * Math.Abs(R[0, 2]) + b[2] * Math.Abs(R[0, 1]);
                if (Math.Abs(T_B[2] * R[1, 0] - T_B[1] * R[2, 0]) > LA + LB) return false;

                LA = a[1] * Math.Abs(R[2, 1]) + a[2] * Math.Abs(R[1, 1]);
                LB = b[0] * Math.Abs(R[0, 2]) + b[2] * Math.Abs(R[0, 0]);
                if (Math.Abs(T_B[2] * R[1, 1] - T_B[1] * R[2, 1]) > LA + LB) return false;

                LA = a[1] * Math.Abs(R[2, 2]) + a[2] * Math.Abs(R[1, 2]);
                LB = b[0] * Math.Abs(R[0, 1]) + b[1] * Math.Abs(R[0, 0]);
                if (Math.Abs(T_B[2] * R[1, 2] - T_B[1] * R[2, 2]) > LA + LB) return false;

                LA = a[0] * Math.Abs(R[2, 0]) + a[2] * Math.Abs(R[0, 0]);
                LB = b[1] * Math.Abs(R[1, 2]) + b[2] * Math.Abs(R[1, 1]);
                if (Math.Abs(T_B[0] * R[2, 0] - T_B[2] * R[0, 0]) > LA + LB) return false;

                LA = a[0] * Math.Abs(R[2, 1]) + a[2] * Math.Abs(R[0, 1]);
                LB = b[0] * Math.Abs(R[1, 2]) + b[2] * Math.Abs(R[1, 0]);
                if (Math.Abs(T_B[0] * R[2, 1] - T_B[2] * R[0, 1]) > LA + LB) return false;

                LA = a[0] * Math.Abs(R[2, 2]) + a[2] * Math.Abs(R[0, 2]);
                LB = b[0] * Math.Abs(R[1, 1]) + b[1] * Math.Abs(R[1, 0]);
                if (Math.Abs(T_B[0] * R[2, 2] - T_B[2] * R[0, 2]) > LA + LB) return false;

                LA = a[0] * Math.Abs(R[1, 0]) + a[1] * Math.Abs(R[0, 0]);
                LB = b[1] * Math.Abs(R[2, 2]) + b[2] * Math.Abs(R[2, 1]);
                if (Math.Abs(T_B[1] * R[0, 0] - T_B[0] * R[1, 0]) > LA + LB) return false;

                LA = a[0] * Math.Abs(R[1, 1]) + a[1] * Math.Abs(R[0, 1]);
                LB = b[0] * Math.Abs(R[2, 2]) + b[2] * Math.Abs(R[2, 0]);
                if (Math.Abs(T_B[1] * R[0, 1] - T_B[0] * R[1, 1]) > LA + LB) return false;

                LA = a[0] * Math.Abs(R[1, 2]) + a[1] * Math.Abs(R[0, 2]);
                LB = b[0] * Math.Abs(R[2, 1]) + b[1] * Math.Abs(R[2, 0]);
                if (Math.Abs(T_B[1] * R[0, 2] - T_B[0] * R[1, 2]) > LA + LB) return false;

                // Разделяющая ось не найдена
                return true;
            }
        }
        #endregion
        /// <summary>
        /// Plain data holder: origin, direction (Z by default), radius and height, both zero at
        /// first.
        /// </summary>
        public class CSCylinder
        {
            public CSCylinder()
            {
                Direction = CSVectorD3.AxisZ;
                Radius = 0;
                Height = 0;
            }
            public CSVectorD3 Origin { get; set; }
            public CSVectorD3 Direction { get; set; }
            public double Radius { get; set; }
            public double Height { get; set; }
        }
        /// <summary>
        /// Edge-collapse simplifier. It builds linked Vertex and Triangle objects, repeatedly
        /// removes the vertex whose cheapest edge costs least, and records the removal order as a
        /// permutation plus a reductionMap naming the vertex that absorbed each one. State lives in
        /// the instance lists, and ProgressiveMesh removes every vertex from them as it runs.
        /// </summary>
        public class MeshProcessor
        {
            #region Private

            // Вершины
            protected List<Vertex> vertices;

            // Треугольники
            protected List<Triangle> triangles;

            // Конструктор mesh processor 
            public MeshProcessor()
            {
                vertices = new List<Vertex>();
                triangles = new List<Triangle>();
            }

            // Сравнение вершин по стоимости схлопывания
            protected static int ComapreVerticesByCost(Vertex x, Vertex y)
            {
                // Nulls sort first; otherwise ascending collapse cost (objdist).
                if (x == null)
                {
                    if (y == null)
                    {
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    if (y == null)
                    {
                        return 1;
                    }
                    else
                    {
                        if (x.objdist == y.objdist)
                        {
                            return 0;
                        }
                        else if (x.objdist > y.objdist)
                        {
                            return 1;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                }
            }

            // Создание вершин по вершинам сетки
            private void AddVertices(List<CSVertexCompressed> vert)
            {
                for (int i = 0; i < vert.Count; i++)
                {
                    // Each Vertex adds itself to this.vertices in its constructor, so the new
                    // expression alone registers it; id is the input index.
                    new Vertex(new Vector(vert[i].ptPosition.x, vert[i].ptPosition.y, vert[i].ptPosition.z), i, this);
                }
            }

            // Создание треугольников по индексам
            private void AddFaces(int[] tri)
            {
                // Вырожденные треугольники пропускаются
                for (int i = 0; i < tri.Length / 3; ++i)
                    if (tri[i * 3] != tri[i * 3 + 1] && tri[i * 3 + 1] != tri[i * 3 + 2] && tri[i * 3 + 2] != tri[i * 3])
                    {
                        // Triangles with a repeated index are skipped here, though the caller's
                        // index array still contains them. Each Triangle registers itself and
                        // links its corners as neighbors.
                        new Triangle(vertices[tri[i * 3]], vertices[tri[i * 3 + 1]], vertices[tri[i * 3 + 2]], this);
                    }
            }

            // Отображение индекса вершины через карту редукции
            public static int Map(List<int> map, int a, int mx)
            {
                // A non-positive limit maps everything to 0. Otherwise the loop ends, because each
                // collapsed vertex points to a vertex that was removed later and so received a
                // smaller new index.
                if (mx <= 0)
                    return 0;

                while (a >= mx)
                    a = map[a];

                return a;
            }

            // Отображение индекса вершины через карту редукции
            public static int Map(int[] map, int a, int maxVertices)
            {
                // Array form of the same mapping.
                if (maxVertices <= 0) return 0;

                while (a >= maxVertices)
                    a = map[a];

                return a;
            }

            // Стоимость схлопывания ребра u-v
            private float ComputeEdgeCollapseCost(Vertex u, Vertex v)
            {
                int i;

                // Длина ребра
                float edgelength = (v.position - u.position).Length;
                // Cost is edge length times a curvature term in 0..1 built from face normals. For
                // each face around u, take the smallest (1 - n·n_side)/2 over the faces on edge
                // u-v, then keep the largest of those. Flat neighborhoods give 0, so their edges
                // go first; a 90° fold gives 0.5, so an edge of length 2 there costs 1.
                float curvature = 0;

                // Поиск смежных граней ребра
                List<Triangle> sides = new List<Triangle>();
                // The faces on edge u-v are those of u that also contain v. If there are none and
                // u has faces, each mincurv stays 1, so the cost equals the edge length.
                for (i = 0; i < u.face.Count; ++i)
                {
                    if (u.face[i].HasVertex(v)) sides.Add(u.face[i]);
                }

                // Оценка кривизны по нормалям граней
                for (i = 0; i < u.face.Count; ++i)
                {
                    float mincurv = 1;
                    for (int j = 0; j < sides.Count; ++j)
                    {
                        float dotprod = u.face[i].normal ^ sides[j].normal;
                        mincurv = Math.Min(mincurv, (1 - dotprod) / 2.0f);
                    }
                    curvature = Math.Max(curvature, mincurv);
                }

                return edgelength * curvature;
            }

            // Вычисление наименьшей стоимости схлопывания ребер вершины
            private void ComputeEdgeCostAtVertex(Vertex v)
            {
                // Вершина без соседей
                if (v.neighbor.Count == 0)
                {
                    // A vertex with no neighbors gets cost -0.01, below any real cost, so it is
                    // removed first, with no collapse target.
                    v.collapse = null;
                    v.objdist = -0.01f;
                    return;
                }
                // Ties keep the first neighbor found, since only a strictly smaller cost replaces
                // the current choice.
                v.objdist = 1000000;
                v.collapse = null;

                int i;

                float dist;
                for (i = 0; i < v.neighbor.Count; ++i)
                {
                    dist = ComputeEdgeCollapseCost(v, v.neighbor[i]);
                    if (dist < v.objdist)
                    {
                        v.collapse = v.neighbor[i];
                        v.objdist = dist;
                    }
                }
            }

            // Вычисление стоимости схлопывания для всех вершин
            private void ComputeAllEdgeCollapseCosts()
            {
                // Обход всех вершин
                for (int i = 0; i < vertices.Count; ++i)
                {
                    ComputeEdgeCostAtVertex(vertices[i]);
                }
            }
            // Схлопывание вершины u в вершину v
            private void Collapse(Vertex u, Vertex v)
            {
                // если v == null, удаляем vertex u
                if (v == null)
                {
                    // With no target, u is only unlinked from its neighbors and removed from the
                    // vertex list.
                    u.Dispose();
                    return;
                }

                int i;

                // Сохранение списка соседей для пересчета
                List<Vertex> tmp = new List<Vertex>();
                // The neighbor list is copied because the steps below change u.neighbor while
                // these vertices still need new costs.
                for (i = 0; i < u.neighbor.Count; ++i)
                {
                    tmp.Add(u.neighbor[i]);
                }

                // Удаление треугольников на ребре u-v
                for (i = u.face.Count - 1; i >= 0; --i)
                {
                    // Faces containing both u and v would become degenerate after the merge and
                    // are deleted. The loop runs backwards because Dispose removes each face from
                    // u.face.
                    if (u.face[i].HasVertex(v))
                    {
                        u.face[i].Dispose();
                    }
                }

                // Замена u на v в оставшихся треугольниках
                for (i = u.face.Count - 1; i >= 0; --i)
                {
                    // The remaining faces swap u for v. ReplaceVertex also removes the face from
                    // u.face, hence the backward loop again.
                    u.face[i].ReplaceVertex(u, v);
                }
                u.Dispose();

                // Пересчет стоимости схлопывания соседей вершины u
                for (i = 0; i < tmp.Count; ++i)
                {
                    // Only u's former neighbors get their costs recomputed.
                    ComputeEdgeCostAtVertex(tmp[i]);
                }

            }

            // Поиск вершины с минимальной стоимостью схлопывания
            private Vertex MinimumCostEdge()
            {
                // Linear scan with ties going to the earliest vertex. It runs once per collapse,
                // so building the whole order takes time quadratic in the vertex count.
                Vertex mn = vertices[0];
                for (int i = 0; i < vertices.Count; ++i)
                {
                    if (vertices[i].objdist < mn.objdist)
                    {
                        mn = vertices[i];
                    }
                }
                return mn;
            }

            /// <summary> Построение прогрессивной сетки </summary>
            /// <param name="vertices"> 3D-Mesh вершины для обработки </param>
            /// <param name="triangles"> 3D-Mesh треугольники для обработки </param>
            /// <param name="verticesNew"> Новые вершины в порядке схлопывания </param>
            /// <param name="trianglesNew"> Грани новой треугольной сетки </param>
            /// <param name="reductionMap"> Карта редукции вершин </param>
            public void MakeProgressiveMesh(List<CSVertexCompressed> vertices, List<int> triangles,
                out List<CSVertexCompressed> verticesNew, out int[] trianglesNew, out int[] reductionMap)
            {
                verticesNew = default;
                trianglesNew = default;
                reductionMap = default;

                // Empty vertex or index lists throw ArgumentException.
                if (vertices.Count == 0 || triangles.Count == 0)
                {
                    throw new System.ArgumentException("Нет данных для создания прогрессивной сетки");
                }

                // Создаем множество уникальных вершин
                List<CSVertexCompressed> vertexUnique = new List<CSVertexCompressed>(vertices.Count);
                int[] old2NewMap;

                // Vertices are merged by position alone with a 1e-6 tolerance, so copies of one
                // point that differ only in normal become a single vertex for simplification.
                List<CSMesh.CSVertexIndex> uniqueVertices = new List<CSMesh.CSVertexIndex>(vertices.Count);
                // сравнение вершин только по положению
                UniquePositionsComaparer comparer = new UniquePositionsComaparer();

                // Множество уникальных вершин для прогрессивной сетки
                int[] old2NewMapBaseMesh = new int[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    CSMesh.CSVertexIndex vi = new CSMesh.CSVertexIndex();
                    vi.vertex = vertices[i];

                    // Поиск дубликатов по точкам
                    int idx = uniqueVertices.BinarySearch(vi, comparer);
                    // For every input vertex, old2NewMapBaseMesh records the index of the first
                    // kept vertex at its position.
                    if (idx >= 0)
                    {
                        old2NewMapBaseMesh[i] = uniqueVertices[idx].nMeshIdx;
                    }
                    else
                    {
                        // Дубликат не найден
                        uniqueVertices.Insert(~idx, vi);

                        // Добавление объекта
                        vi.nMeshIdx = vertexUnique.Count;
                        vertexUnique.Add(vi.vertex);

                        // Новая вершина хранится как новый индекс
                        old2NewMapBaseMesh[i] = vi.nMeshIdx;
                    }
                }

                // База - новые грани для прогрессивной сетки
                trianglesNew = new int[triangles.Count];
                // Triangles are rewritten onto the merged vertices; faces that became degenerate
                // stay in this array.
                for (int i = 0; i < triangles.Count; ++i)
                    trianglesNew[i] = old2NewMapBaseMesh[triangles[i]];

                // База - набор вершин 
                verticesNew = vertexUnique;

                // Построение прогрессивной сетки
                ProgressiveMesh(vertexUnique, trianglesNew, out old2NewMap, out reductionMap);

                // Проверка результата построения
                if (old2NewMap.Length != vertexUnique.Count || reductionMap.Length != vertexUnique.Count)
                    throw new Exception("Ошибка создания прогрессивной сетки");

                // Перестановка вершин в порядке схлопывания
                CSVertexCompressed[] verticesTmp = vertexUnique.ToArray();
                // verticesNew refers to the same list as vertexUnique, so this in-place reordering
                // is what the caller receives. Vertex i moves to slot old2NewMap[i], which puts
                // the last vertex to collapse at index 0 and the first at the end.
                for (int i = 0; i < verticesTmp.Length; i++)
                {
                    vertexUnique[old2NewMap[i]] = verticesTmp[i];
                }

                // Карта из старого индекса в новый
                for (int i = 0; i < trianglesNew.Length; i++)
                {
                    // Triangle indices follow the vertices into the new numbering, the same
                    // numbering reductionMap uses.
                    trianglesNew[i] = old2NewMap[trianglesNew[i]];
                }

                // Контроль результата
                if (verticesNew == null || trianglesNew == null || reductionMap == null || reductionMap.Length != verticesNew.Count)
                {
                    throw new Exception("ошибка создания прогрессивной сетки");
                }
            }

            // Построение порядка схлопывания вершин и карты редукции
            protected void ProgressiveMesh(List<CSVertexCompressed> vert, int[] tri, out int[] permutation, out int[] reductionMap)
            {
                // Order matters: vertices must exist before faces link them, and costs need both
                // the neighbor and face links.
                AddVertices(vert);
                AddFaces(tri);
                ComputeAllEdgeCollapseCosts();

                permutation = new int[vertices.Count];
                reductionMap = new int[vertices.Count];
                for (int i = 0; i < vertices.Count; i++)
                {
                    // -1 marks slots not yet assigned; every vertex receives a slot by the end of
                    // the loop.
                    permutation[i] = -1;
                    reductionMap[i] = -1;
                }

                // Поочередное схлопывание вершин с наименьшей стоимостью
                while (vertices.Count > 0)
                {
                    Vertex mn = MinimumCostEdge();
                    // The vertex removed now gets the highest free index. For now, reductionMap at
                    // that index stores the target's input id, or -1 when there is no target.
                    permutation[mn.id] = vertices.Count - 1;
                    reductionMap[vertices.Count - 1] = (mn.collapse != null) ? mn.collapse.id : -1;
                    Collapse(mn, mn.collapse);
                }

                // Перевод карты редукции в новые индексы
                for (int i = 0; i < reductionMap.Length; i++)
                {
                    // Ids are turned into new indices after the loop, because targets get their
                    // index only when they are removed later; no target maps to 0. Example: the
                    // first of 10 vertices collapsing into input vertex 7, which is removed last,
                    // gives reductionMap[9] = 0.
                    reductionMap[i] = (reductionMap[i] == -1) ? 0 : permutation[reductionMap[i]];
                }
            }

            /// <summary> Локальный класс вершины в вершинной сетке </summary>
            protected class Vertex : IDisposable
            {
                public Vector position;                 // Позиция vertex
                public int id;                          // индекс вершины в исходном массиве
                public List<Vertex> neighbor;           // Список соседних вершин
                public List<Triangle> face;             // Список соседних треугольников
                public float objdist;                   // Стоимость схлопывания
                public Vertex collapse;                 // соседняя вершина, в которую схлопывается эта вершина

                private MeshProcessor owner;            // владелец вершин

                // Конструктор вершин
                public Vertex(Vector v, int _id, MeshProcessor owner)
                {
                    face = new List<Triangle>();
                    neighbor = new List<Vertex>();
                    this.owner = owner;
                    position = v;
                    id = _id;
                    // Registers itself in the owner's list, which is how AddVertices fills it.
                    owner.vertices.Add(this);
                }

                // Убирает vertex и связи с соседями
                public void Dispose()
                {
                    // Drops the link in both directions for every neighbor, then removes this
                    // vertex from the owner's list, taking the cheap path when it is last. Faces
                    // are not touched; Collapse disposes or rewires them first.
                    while (neighbor.Count > 0)
                    {
                        neighbor[0].neighbor.Remove(this);
                        neighbor.Remove(neighbor[0]);
                    }
                    if (owner.vertices[owner.vertices.Count - 1] == this)
                    {
                        owner.vertices.RemoveAt(owner.vertices.Count - 1);
                    }
                    else
                    {
                        owner.vertices.Remove(this);
                    }
                }

                // Убирает соседа n, если у вершин нет общих треугольников
                public void RemoveIfNonNeighbor(Vertex n)
                {
                    // The link stays while any face of this vertex still contains n.
                    if (!neighbor.Contains(n))
                        return;

                    for (int i = 0; i < face.Count; i++)
                    {
                        if (face[i].HasVertex(n))
                            return;
                    }
                    neighbor.Remove(n);
                }
            }

            // Класс треугольника
            protected class Triangle : System.IDisposable
            {
                public Vector normal;                           // вектор нормалей треугольника
                private Vertex[] vertex = new Vertex[3];        // массив вершин треугольника

                private MeshProcessor owner;                    // владелец треугольника

                // Конструктор треугольника
                public Triangle(Vertex v0, Vertex v1, Vertex v2, MeshProcessor owner)
                {
                    this.owner = owner;
                    vertex[0] = v0;
                    vertex[1] = v1;
                    vertex[2] = v2;
                    // The normal is computed before registration. The loop then links every corner
                    // to the two others without duplicates.
                    ComputeNormal();

                    // Регистрация треугольника у владельца
                    owner.triangles.Add(this);

                    // Добавление связей вершин
                    for (int i = 0; i < 3; ++i)
                    {
                        vertex[i].face.Add(this);

                        // Обход других вершин в треугольнике
                        for (int j = 0; j < 3; ++j)
                        {
                            if (i != j && !vertex[i].neighbor.Contains(vertex[j]))
                            {
                                vertex[i].neighbor.Add(vertex[j]);
                            }
                        }
                    }
                }

                // Вычисление нормалей к треугольнику
                private void ComputeNormal()
                {
                    Vector v0 = vertex[0].position;
                    Vector v1 = vertex[1].position;
                    Vector v2 = vertex[2].position;
                    normal = (v1 - v0) * (v2 - v1);
                    if (normal.Length == 0) return;
                    normal.Normalize();
                }

                // Замена вершины на соседнюю
                public void ReplaceVertex(Vertex vold, Vertex vnew)
                {
                    // Замена соседней вершины
                    if (vold == vertex[0]) vertex[0] = vnew;
                    else if (vold == vertex[1]) vertex[1] = vnew;
                    else vertex[2] = vnew;

                    vold.face.Remove(this);

                    vnew.face.Add(this);
                    int i;
                    for (i = 0; i < 3; ++i)
                    {
                        vold.RemoveIfNonNeighbor(vertex[i]);
                        vertex[i].RemoveIfNonNeighbor(vold);
                    }
                    for (i = 0; i < 3; ++i)
                    {
                        for (int j = 0; j < 3; ++j)
                        {
                            if (i != j && !vertex[i].neighbor.Contains(vertex[j]))
                            {
                                vertex[i].neighbor.Add(vertex[j]);
                            }
                        }
                    }
                    ComputeNormal();
                }

                // Проверка вершин
                public bool HasVertex(Vertex v)
                {
                    return (v == vertex[0] || v == vertex[1] || v == vertex[2]);
                }

                // Удаление треугольника
                public void Dispose()
                {
                    owner.triangles.Remove(this);

                    for (int i = 0; i < 3; ++i)
                    {
                        // Удаление треугольника из вершин
                        if (vertex[i] != null)
                        {
                            vertex[i].face.Remove(this);
                        }
                    }

                    // Уборка связей вершин
                    for (int i = 0; i < 3; ++i)
                    {
                        int i2 = (i + 1) % 3;
                        if (vertex[i] != null && vertex[i2] != null)
                        {
                            vertex[i].RemoveIfNonNeighbor(vertex[i2]);
                            vertex[i2].RemoveIfNonNeighbor(vertex[i]);
                        }
                    }
                }
            }

            // Вектор с координатами x, y, z для вычислений
            protected struct Vector
            {
                private float x;
                private float y;
                private float z;

                public Vector(float x, float y, float z)
                {
                    this.x = x;
                    this.y = y;
                    this.z = z;
                }

                public static Vector operator +(Vector v1, Vector v2)
                {
                    return new Vector(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
                }
                public static Vector operator -(Vector v1, Vector v2)
                {
                    return new Vector(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
                }

                public static Vector operator -(Vector v)
                {
                    return new Vector(-v.x, -v.y, -v.z);
                }

                public static Vector operator *(Vector v1, float s)
                {
                    return new Vector(v1.x * s, v1.y * s, v1.z * s);
                }

                public static Vector operator *(float s, Vector v1)
                {
                    return new Vector(v1.x * s, v1.y * s, v1.z * s);
                }

                public static Vector operator /(Vector v1, float s)
                {
                    return v1 * (1 / s);
                }

                /// <summary>
                /// скалярное произведение
                /// </summary>
                /// <param name="v1"> первый вектор</param>
                /// <param name="v2"> второй вектор</param>
                /// <returns></returns>
                public static float operator ^(Vector v1, Vector v2) //скалярное произведение
                {
                    return v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
                }

                /// <summary>
                /// векторное произведение
                /// </summary>
                /// <param name="v1"> первый вектор</param>
                /// <param name="v2"> второй вектор</param>
                /// <returns></returns>
                public static Vector operator *(Vector v1, Vector v2) //векторное произведение
                {
                    return new Vector(v1.y * v2.z - v1.z * v2.y, v1.z * v2.x - v1.x * v2.z, v1.x * v2.y - v1.y * v2.x);
                }

                /// <summary>
                /// полная длина вектора
                /// </summary>
                /// <returns></returns>
                public float Length
                {
                    get { return (float)Math.Sqrt(x * x + y * y + z * z); }
                }

                /// <summary>
                /// Приведение к единичной длине.
                /// </summary>
                /// <returns> нормализованный вектор </returns>
                public Vector Normalize()
                {
                    float m = Length;
                    if (m == 0) return this;
                    x /= m;
                    y /= m;
                    z /= m;
                    return this;
                }

            }
            #endregion

            /// <summary> Сравнение вершин только по положению для поиска идентичных вершин </summary>
            private class UniquePositionsComaparer : IComparer<CSMesh.CSVertexIndex>
            {
                public int Compare(CSMesh.CSVertexIndex x, CSMesh.CSVertexIndex y)
                {
                    return x.vertex.Position.CompareTo(y.vertex.Position, 0.000001f);
                }
            }

            /// <summary> Индексы вершин треугольника </summary>
            private class tridata
            {
                public int[] v = new int[3];
            }
        }
    }
}
