/*
 * Reads mesh graphics records from a SQL Server library database. It builds ad hoc SQL that lists
 * graphics ids ordered by a bounding-box size measure, or counts them, optionally narrowed by the
 * filter that filterFromPath derives from a path. It also asks the stored procedure
 * spGetTransformedExtents for a mesh's extents under a transformation. Mesh bytes are fetched raw
 * or packed into a one-entry zip; both byte methods wrap the stream-taking Download3DMesh and
 * return null when the stream stays empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.IO;
using System.Data;

using System.Xml.Linq;




using Ionic.Zip;
using Ionic.Zlib;

using NExtensions;


using LightweightDataAccess;

using ModelStudio;
using ModelStudio.Graphics3D;
using System.Globalization;


namespace CADLibKernel
{
    public partial class CADLibraryBase: IObjectTreeQuery
    {
        /// <summary>
        /// Size is the sum of the three box edge lengths, so a 2x3x4 box scores 9; ids come back
        /// largest first, and the outer DISTINCT collapses rows that differ only in idObject.
        /// </summary>
        public int[] GetOrderedBySizeGraphicsIds(string strPath)
        {
            string strPathFilter = filterFromPath(strPath);
            StringBuilder strSQL = new StringBuilder();

            strSQL.AppendLine("SELECT DISTINCT idGraphics, GraphicsSize ");
            strSQL.AppendLine("FROM ( ");
            strSQL.AppendLine("SELECT S.idGraphics, S.idObject, ((S.ExtMax_X-S.ExtMin_X)+(S.ExtMax_Y-S.ExtMin_Y)+(S.ExtMax_Z-S.ExtMin_Z)) as GraphicsSize ");
            strSQL.AppendLine("FROM Graphics S ");

            if (strPathFilter.Length > 0)
            {
                strSQL.AppendLine("INNER JOIN (");
                strSQL.AppendLine("SELECT O.idObject FROM Objects O ");
                strSQL.AppendLine(strPathFilter);

                // The number after "?" in the path selects a hierarchy node, so "...?42" gives 42,
                // while a missing or non-numeric suffix gives 0, which turns off the union branch
                // below.
                int nSelectedId = 0;
                int filterIdIndex = strPath.IndexOf("?");
                string strFilterId = filterIdIndex != -1 ? strPath.Substring(filterIdIndex + 1) : "";

                if (string.IsNullOrEmpty(strFilterId) || !int.TryParse(strFilterId, out nSelectedId))
                {
                    nSelectedId = 0;
                }


                // For building-level filters with a selected node, the union adds objects outside
                // category 1 that are related to the node's block-to-room hierarchy through
                // relation types other than the three named ones; the id is an int, so only digits
                // reach the SQL text.
                if (strPathFilter.Contains("BUILDINGS_STRUCT_LEVEL") && nSelectedId != 0)
                {
                    strSQL.AppendFormat(
                    @"
                    UNION
                    SELECT DISTINCT O.idObject 
                    FROM Objects O,
	                    ObjectsRelations NOT_LINKED_BH, 
	                    spGetObjectHierarchyEx({0},'BuildingHierarchyBlockToRoom') SEL_BH
                    WHERE 
	                    (O.idObjectCategory <> 1) AND 
	                    (NOT_LINKED_BH.idObject1=O.idObject) AND (NOT_LINKED_BH.idObject2=SEL_BH.idObject) 
	                    AND	NOT_LINKED_BH.idRelType NOT in 
	                    (
		                    select idRelationType 
		                    from ObjectsRelationTypes 
		                    where Name in('ObjectToBuildingHierarchy', 'ObjectToBuildingHierarchySituation', 'ObjectToBuildingHierarchySystem') 
	                    )", nSelectedId);
                }


                // Closes the derived table, so only graphics whose object passed the filter, or
                // the union, remain.
                strSQL.AppendLine(") F ON S.idObject=F.idObject ");
            }


            strSQL.AppendLine(") as GS ");
            strSQL.AppendLine("ORDER BY GraphicsSize DESC");

            String strQuery = strSQL.ToString();

            List<int> arrGraphicsIds = new List<int>();
            using (var db = CreateDbCommand(strQuery.ToString(), false))
            {
                // Int32.MaxValue seconds removes any practical limit on long scans.
                db.Command.CommandTimeout = Int32.MaxValue; 

                using (var reader = db.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        dynamic rec = new DynamicDataRecord(reader);

                        // Rows with a null idGraphics are skipped rather than added.
                        if (rec.idGraphics != null)
                            arrGraphicsIds.Add(rec.idGraphics);
                    }
                }
            }

            return arrGraphicsIds.ToArray();            
        }


        /// <summary>
        /// Returns -1 when no row is read; it uses the same path filter but no building union, so
        /// its count can differ from the length of GetOrderedBySizeGraphicsIds for the same path.
        /// </summary>
        public int GetGraphicsCount(string strPath)
        {
            int nCount = -1;

            string strPathFilter = filterFromPath(strPath);
            StringBuilder strSQL = new StringBuilder();

            strSQL.AppendLine("SELECT CAST(COUNT(*) AS int) AS nCount FROM Graphics S ");

            if (strPathFilter.Length > 0)
            {
                strSQL.AppendLine("INNER JOIN (SELECT O.idObject FROM [Objects] O ");
                strSQL.AppendLine(strPathFilter);
                strSQL.AppendLine(") O ON S.idObject=O.idObject ");
            }


            String strQuery = strSQL.ToString();

            using (var db = this.CreateDbCommand(strQuery.ToString(), false))
            {
                db.Command.CommandTimeout = Int32.MaxValue; 

                using (var reader = db.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        dynamic rec = new DynamicDataRecord(reader);
                        nCount = rec.nCount;
                    }
                }
            }

            return nCount;
        }


        /// <summary>
        /// Expects six values: min X, Y, Z and then max X, Y, Z, and yields a box-overlap test. For
        /// alias S and cube (0,0,0,1,1,1) it gives S.ExtMax_X &gt;= 0.0000000000 up to S.ExtMin_Z
        /// &lt;= 1.0000000000, joined by JoinWithAnd. The invariant culture keeps a dot as the
        /// decimal separator in the SQL.
        /// </summary>
        string makeCubeWhere(string strShapeTableAlias, params double[] cube)
        {
            string[] borders = cube.Select(n => n.ToString("F10", CultureInfo.InvariantCulture)).ToArray();
            string[] dim = new string[] { "X", "Y", "Z" };

            var sMinExpr = borders.Take(3).Select((n, d) => "{0}.ExtMax_{1} >= {2}".With(strShapeTableAlias, dim[d], n));
            var sMaxExpr = borders.Skip(3).Take(3).Select((n, d) => "{0}.ExtMin_{1} <= {2}".With(strShapeTableAlias, dim[d], n));
            return sMinExpr.Concat(sMaxExpr).JoinWithAnd();
        }


        // API functions


        public CSExtents GetTransformedExtents(int nMeshId, CSMatrixD mtTransformation)            
        {
            // The matrix is split into an origin and three axis vectors so they can be passed to
            // the procedure as twelve scalar parameters.
            CSVectorD3 ptOx, ptOy, ptOz, ptOrigin;
            mtTransformation.GetCoordSystem(out ptOrigin, out ptOx, out ptOy, out ptOz);

            double extMin_X = 0.0;
            double extMin_Y = 0.0;
            double extMin_Z = 0.0;

            double extMax_X = 0.0;
            double extMax_Y = 0.0;
            double extMax_Z = 0.0;

            // invoke
            /////////////////////////////
            this.Connection.SPOut(60*60*10).spGetTransformedExtents(nMeshId: nMeshId,
                ptOriginX: ptOrigin.x, ptOriginY: ptOrigin.y, ptOriginZ: ptOrigin.z,
                vtXx: ptOx.x, vtXy: ptOx.y, vtXz: ptOx.z,
                vtYx: ptOy.x, vtYy: ptOy.y, vtYz: ptOy.z,
                vtZx: ptOz.x, vtZy: ptOz.y, vtZz: ptOz.z).ptMinX.ptMinY.ptMinZ.ptMaxX.ptMaxY.ptMaxZ.Out(ref extMin_X, ref extMin_Y, ref extMin_Z, ref extMax_X, ref extMax_Y, ref extMax_Z);

            // prepare result
            /////////////////////////////
            
            CSExtents result = new CSExtents(
                new CSVectorD3(extMin_X, extMin_Y, extMin_Z), 
                new CSVectorD3(extMax_X, extMax_Y, extMax_Z));

            return result;
        }


        
        /// <summary>
        /// Returns null, not an empty array, when the mesh writes nothing; ptBase comes from the
        /// stream overload.
        /// </summary>
        public byte[] Download3DMesh(int nMeshId, int nDetailLevel, out CSVectorD3 ptBase)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                this.Download3DMesh(nMeshId, nDetailLevel, stream, out ptBase);
                return stream.Length > 0 ? stream.ToArray() : null;
            }
        }
        
        public byte[] Download3DMeshCompressed(int nMeshId, int nDetailLevel, out CSVectorD3 ptBase)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bool hasData;
                // The true argument leaves the memory stream open after the archive is disposed,
                // so ToArray after the using block can read the finished zip.
                using (ZipOutputStream archive = new ZipOutputStream(stream, true))
                {
                    // Level9 is maximum compression, and the single entry is named g3d.
                    archive.CompressionLevel = CompressionLevel.Level9;
                    archive.PutNextEntry("g3d");
                    this.Download3DMesh(nMeshId, nDetailLevel, archive, out ptBase);
                    // hasData is read while the archive is still open, before its disposal.
                    hasData = stream.Length > 0;
                }
                return hasData ? stream.ToArray() : null;
            }
        }

        // helper functions
        /////////////////////////////
        static string makeMeshFileId(int nMeshId, int nDetailLevel)
        {
            // Builds an id from the mesh id and detail level, so (7, 2) gives "mesh_7_2".
            return "mesh_" + nMeshId + '_' + nDetailLevel;
        }
    }
}
