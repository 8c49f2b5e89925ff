/*
 * Keeps curves in a list sorted by their own ordering, so an equal curve is stored once and two
 * sets can be compared element by element. The reader constructor builds curves from tagged
 * records and assigns material indices, either one per curve or from run records covering ranges,
 * and only then sorts. Save writes the curves followed by runs of consecutive equal material
 * indices, and Size reports the byte count of that output. TransformBy and CountMaterialsTable
 * re-sort the list, so curve positions can change across those calls.
 */
namespace ModelStudio.Graphics3D
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public class CSCurves : IComparable, IComparable<CSCurves>
    {
        #region Curves

        List<CSCurve> arrCurves = new List<CSCurve>();
        public IEnumerable<CSCurve> Curves { get { return arrCurves; } }

        /// <summary>
        /// Returns the number of Curves.
        /// </summary>
        public int Count
        {
            get { return arrCurves.Count; }
        }

        public void AddCurve(CSCurve curve)
        {
            // BinarySearch assumes the list is sorted. A negative result is the complement of the
            // insertion point, while a non-negative result means an equal curve exists and the new
            // one is dropped.
            int nPos = arrCurves.BinarySearch(curve);
            if (nPos < 0)
                arrCurves.Insert(~nPos, curve);
        }

        /// <summary>
        /// Performs the translation.
        /// </summary>
        /// <param name="vtMove">Offset vector.</param>
        public void TranslateBy(CSVector3 vtMove)
        {
            foreach (CSCurve c in arrCurves)
                c.TranslateBy(vtMove);
        }

        /// <summary>
        /// Performs the transformation.
        /// </summary>
        /// <param name="mtTransform">Transformation matrix.</param>
        public void TransformBy(CSMatrixD mtTransform)
        {
            foreach (CSCurve c in arrCurves)
                c.TransformBy(mtTransform);
            // Transforming changes the values the curves are ordered by, so the list is re-sorted
            // to keep AddCurve's binary search valid.
            arrCurves.Sort();
        }

        #endregion

        #region Ctor
        /// <summary>
        /// Default constructor. Sets all data members to default values.
        /// </summary>
        /// <exclude/>
        public CSCurves()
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
        internal CSCurves(BinaryReader reader, int nCurves, int nCurvesMaterialTableSize)
        {
            // The counts are passed in rather than read, so the stream must be positioned at the
            // first curve record.
            if (nCurves < 0)
                throw new Exception("Invalid curve count: " + nCurves);
            arrCurves = new List<CSCurve>();
            if (nCurves == 0)
            {
                return;
            }

            for (int i = 0; i < nCurves; i++)
            {
                // Each record starts with an int tag: a positive value up to 19900 goes to
                // CSPolyline with the reader, -100 builds a CSCircle, CSCircleArc.TYPE builds an
                // arc, and anything else throws.
                int type = reader.ReadInt32();
                if (type > 0)
                {
                    if (type > 19900)
                        throw new Exception("Unsupported polyline size: " + type);
                    arrCurves.Add(new CSPolyline(type, reader));
                }
                else if (type == -100)
                {
                    arrCurves.Add(new CSCircle(reader));
                }
                else if (type == CSCircleArc.TYPE)
                {
                    arrCurves.Add(new CSCircleArc(reader));
                }
                else
                    throw new Exception("Unsupported curve type: " + type);
            }

            // Materials follow all curve records and are applied before the final sort, so indices
            // and ranges refer to read order. A zero table size means one UInt32 per curve, of
            // which only the low 16 bits are kept.
            if (nCurvesMaterialTableSize == 0)
            {
                // Load material as in normal case: material for each curve separately
                for (int i = 0; i < nCurves; i++)
                    arrCurves[i].MaterialIndex = (ushort)reader.ReadUInt32();
            }
            else
            {
                // Load material indexing
                List<CSAttributeTableRecord> arrTable = new List<CSAttributeTableRecord>();
                for (int i = 0; i < nCurvesMaterialTableSize; i++)
                {
                    arrTable.Add(new CSAttributeTableRecord(reader));
                }
                foreach (CSAttributeTableRecord t in arrTable)
                {
                    // The sum is done in 64 bits so it cannot wrap; a start of 4294967295 with
                    // count 2 would wrap to 1 in 32 bits and pass.
                    if ((ulong)t.m_nFaceStart + (ulong)t.m_nFaceCount > (ulong)arrCurves.Count)
                        throw new Exception("Invalid curve material range: " + t.m_nFaceStart + "+" + t.m_nFaceCount);
                    // Where records overlap, the later record's material wins; curves no record
                    // covers keep their default index.
                    for (uint i = t.m_nFaceStart; i < t.m_nFaceStart + t.m_nFaceCount; i++)
                        arrCurves[(int)i].MaterialIndex = (ushort)t.m_nAttribute;
                }
            }


            arrCurves.Sort();
        }
        #endregion

        #region Save to Stream
        /// <summary>
        /// Saves curve data to binary file
        /// </summary>
        /// <param name="writer"></param>
        public void Save(BinaryWriter writer)
        {
            // An empty set yields null, so nothing is written, not even a table.
            List<CSAttributeTableRecord> arrMaterialRecords = GenerateMaterialsTable();
            if (arrMaterialRecords == null)
                return;

            for (int i = 0; i < arrCurves.Count; i++)
            {
                // Curves and run records are written in the same list order, so run ranges match
                // the positions a reader assigns materials by.
                arrCurves[i].Save(writer);
            }

            for (int i = 0; i < arrMaterialRecords.Count; i++)
            {
                arrMaterialRecords[i].Save(writer);
            }
        }

        /// <summary>
        /// How many material groups 
        /// </summary>
        /// <returns></returns>
        internal int CountMaterialsTable()
        {
            int nCount = 0;
            int nCurvesCount = arrCurves.Count;
            if (nCurvesCount <= 0)
                return 0;

            // Size calls this method, so reading Size can reorder the curves.
            arrCurves.Sort();
            
            // Runs equal material changes plus one: materials 2,2,5,5,5,2 change twice, giving 3.
            ushort wPrevMaterial = arrCurves[0].MaterialIndex;
            for (int i = 0; i < nCurvesCount; i++)
            {
                ushort wCurrMaterial = arrCurves[i].MaterialIndex;
                if (wCurrMaterial != wPrevMaterial)
                {
                    nCount++;
                    wPrevMaterial = wCurrMaterial;
                }
            }
            nCount++;

            return nCount;
        }

        internal List<CSAttributeTableRecord> GenerateMaterialsTable()
        {
            List<CSAttributeTableRecord> arrTable = new List<CSAttributeTableRecord>();
            int nCurvesCount = arrCurves.Count;
            if (nCurvesCount <= 0)
                return null;

            // Nothing is sorted here, so runs follow the current order. For 2,2,5,5,5,2 the
            // records are (2, start 0, count 2), (5, 2, 3) and (2, 5, 1); the last run is added
            // after the loop, where i equals the count.
            ushort wPrevMaterial = arrCurves[0].MaterialIndex;
            uint nPrevStart = 0;
            int i = 0;
            for (; i < nCurvesCount; i++)
            {
                ushort wCurrMaterial = arrCurves[i].MaterialIndex;
                if (wCurrMaterial != wPrevMaterial)
                {
                    arrTable.Add(new CSAttributeTableRecord(wPrevMaterial, nPrevStart, (uint)i - nPrevStart));
                    nPrevStart = (uint)i;
                    wPrevMaterial = wCurrMaterial;
                }
            }
            arrTable.Add(new CSAttributeTableRecord(wPrevMaterial, nPrevStart, (uint)i - nPrevStart));
            return arrTable;
        }
        /// <summary>
        /// Size in bytes of curves object in binary file
        /// </summary>
        public uint Size
        {
            get
            {
                int nSize = 0;
                for (int i = 0; i < arrCurves.Count; i++)
                    nSize += arrCurves[i].GetSize();
                // Each run record takes 12 bytes.
                nSize += CountMaterialsTable() * 12;
                return (uint)nSize;
            }
        }
        #endregion

        #region Compare Methods
        public int CompareTo(CSCurves other)
        {
            // More curves orders later; with equal counts, the first unequal pair of curves
            // decides.
            if (arrCurves.Count != other.arrCurves.Count)
                return arrCurves.Count > other.arrCurves.Count ? 1 : -1;

            for (int i = 0; i < arrCurves.Count; i++)
            {
                int nCompare = arrCurves[i].CompareTo(other.arrCurves[i]);
                if (nCompare != 0)
                    return nCompare;
            }

            return 0;
        }

        public int CompareTo(Object obj)
        {
            if (obj == null)
                return 1;
            CSCurves other = obj as CSCurves;
            if (other == null)
                throw new Exception("Object is not Curves!");
            return CompareTo(other);
        }
        public override int GetHashCode()
        {
            // Depends only on the count, so sets that compare equal, which must have equal counts,
            // also hash equally.
            return arrCurves.Count * arrCurves.Count;
        }
        #endregion

        public override string ToString()
        {
            return string.Format("Curves Count={0}", arrCurves.Count);
        }
    }
}
