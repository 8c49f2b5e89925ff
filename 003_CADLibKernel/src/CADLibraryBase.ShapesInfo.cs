/*
 * Reads shape records (graphics with extents, axes, position and colours) from the database and
 * turns each row into a CSShapeInfo through shapeInfoFromDbRow. Callers can filter by one object
 * id, pass a list of object or graphics ids, give a path with an optional bounding box and detail
 * level, or page through results ordered by an estimated size. The id-list methods send the ids to
 * the server as a table parameter on SQL Server and hand PostgreSQL work to queryGraphics. The
 * paged method takes the last size and id back from the caller to fetch the next page.
 */
using FLib;
using LightweightDataAccess;
using ModelStudio.Graphics3D;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Any nObjectId of zero or less, including the default -1, leaves the query unfiltered and
        /// returns every row.
        /// </summary>
        public IEnumerable<CSShapeInfo> GetObject3DShapesInfo(int nObjectId = -1)
        {
            var vResult = CurrentDbContext.Table(shapeInfoFromDbRow).Graphics;

            if (nObjectId > 0)
                vResult = vResult.Where(idObject: nObjectId);

            // ToList reads every row before the using block disposes the row source, so the
            // returned list stays valid after the reader closes.
            using (var vRows = vResult.Go())
                return Enumerable.ToList(vRows);
        }

        public List<CSShapeInfo> GetObjectIDENTY3DShapesInfo()
            => FromNativeConnection(DoGetIDENTYObject3DShapesInfo);

        #region Test new queries

        public List<CSShapeInfo> GetObject3DShapesInfo(
                IEnumerable<int> objectsToRetrieve,
                bool orderBySize = false)
        {
            var result = new List<CSShapeInfo>();

            // A disconnected library returns an empty list rather than failing.
            if (!IsConnected) return result;
            // The 2D table belongs to another program on SQL Server; PostgreSQL reads the shapes.
            if (Connection.ServerType == EServerType.PGSQL) return queryGraphics(objectsToRetrieve, orderBySize);

            var conn = mConnection;
            ((DbContext)conn).WithTableParams(() =>
            {
                // The query text is loaded and run inside the WithTableParams callback, so it runs
                // while the tt_ObjectIds table parameter built from objectsToRetrieve is in place.
                var detailedConfig = conn.LoadTestQuery(GraphicsByObjIdWithBBSize);

                int nColumn = 0;
                // TryParse only checks that each configured value is an integer and the parsed
                // number is thrown away; the raw text goes into the SQL. For example, BBcolumnH
                // "3" adds "cast(3 as numeric(10,4)) as BBsizeH", and a non-numeric value leaves
                // that column out.
                bool bH = int.TryParse(detailedConfig["BBcolumnH"], out nColumn);
                bool bM = int.TryParse(detailedConfig["BBcolumnM"], out nColumn);
                bool bL = int.TryParse(detailedConfig["BBcolumnL"], out nColumn);

                string detailedConfigQuery = string.Format($@"
SELECT 
    geom.idObject
    {(bH ? $", cast({detailedConfig["BBcolumnH"]} as numeric(10,4)) as BBsizeH " : "")}
    {(bM ? $", cast({detailedConfig["BBcolumnM"]} as numeric(10,4)) as BBsizeM " : "")}
    {(bL ? $", cast({detailedConfig["BBcolumnL"]} as numeric(10,4)) as BBsizeL " : "")}
FROM dbo.Geometrie2D geom 
    inner join {detailedConfig["JoinTable"]} tb 
        on geom.{detailedConfig["JoinColumn"]} = tb.idObject
    where
        geom.OrdreVariante = 1");


                // The result is assigned inside the callback and read after WithTableParams
                // returns.
                result = conn.FromSqlScript(detailedConfigQuery, shapeInfoFromDbRow).ToList();
            },
            new TableParam(
                "tt_ObjectIds",
                new[] { "idObject int not null" },
                new IntSeqDataReader(objectsToRetrieve),
                true));

            return result;
        }

        public List<CSShapeInfo> GetGraphicsByIds(
          IEnumerable<int> graphicsToRetrieve)
        {
            var result = new List<CSShapeInfo>();

            if (!IsConnected) return result;
            if (Connection.ServerType == EServerType.PGSQL) return queryGraphics(graphicsToRetrieve);

            var conn = mConnection;
            ((DbContext)conn).WithTableParams(() =>
            {
                // This works like the object-id version, but the configured join matches graphics
                // ids and idGeometrie2D is also selected.
                var detailedConfig = conn.LoadTestQuery(GraphicsByGraphIdWithBBSize);

                int nColumn = 0;
                bool bH = int.TryParse(detailedConfig["BBcolumnH"], out nColumn);
                bool bM = int.TryParse(detailedConfig["BBcolumnM"], out nColumn);
                bool bL = int.TryParse(detailedConfig["BBcolumnL"], out nColumn);

                string detailedConfigQuery = string.Format($@"
SELECT 
    geom.idGeometrie2D,
    geom.idObject
    {(bH ? $", cast({detailedConfig["BBcolumnH"]} as numeric(10,4)) as BBsizeH " : "")}
    {(bM ? $", cast({detailedConfig["BBcolumnM"]} as numeric(10,4)) as BBsizeM " : "")}
    {(bL ? $", cast({detailedConfig["BBcolumnL"]} as numeric(10,4)) as BBsizeL " : "")}
FROM dbo.Geometrie2D geom 
    inner join {detailedConfig["JoinTable"]} tb 
        on geom.{detailedConfig["JoinColumn"]} = tb.idGeometrie2D
    where
        geom.OrdreVariante = 1");


                result = conn.FromSqlScript(detailedConfigQuery, shapeInfoFromDbRow).ToList();
            },
            new TableParam(
                "tt_GraphicsIds",
                new[] { "idGraphics int not null" },
                new IntSeqDataReader(graphicsToRetrieve),
                true));

            return result;
        }

        #endregion // Test

        public List<CSShapeInfo> GetObject3DShapesInfo(
            string strPath,
            int nDetailLevel,
            double ptMinX,
            double ptMinY,
            double ptMinZ,
            double ptMaxX,
            double ptMaxY,
            double ptMaxZ,
            out string strQuery)
        {
            // The joins and the WHERE clause are built separately and placed into the query
            // template at its {0} and {1} slots.
            StringBuilder vJoins = new StringBuilder();
            StringBuilder vWhere = new StringBuilder();

            var vFilter = filterFromPath(strPath);
            vJoins.AppendLine("INNER JOIN Graphics GR ON O.idObject = GR.idObject");
            // A filter that already contains WHERE is used as it stands; otherwise WHERE is added
            // first. An empty path therefore gives " WHERE 1 = 1", so later " AND " terms still
            // form valid SQL.
            if (!vFilter.TrimStart().ToUpper().Contains("WHERE"))
                vWhere.Append(" WHERE ");

            // Without a folder an always-true term comes before the joined conditions.
            if (!string.IsNullOrWhiteSpace(vFilter))
                vWhere.Append(vFilter);
            else
                vWhere.Append("1 = 1");

            // A nonzero detail level reads from LoDetailMesh and later limits the rows to M.nLevel
            // equal to that level; zero reads the full Mesh table.
            if (nDetailLevel != 0)
            {
                vJoins.AppendLine("INNER JOIN LoDetailMesh M ON M.idMesh = GR.idMesh");
            }
            else
            {
                vJoins.AppendLine("INNER JOIN Mesh M ON M.idMesh = GR.idMesh");
            }

            // The box filter is added only when the minimum is strictly less than the maximum on
            // all three axes. A flat or inverted box applies no spatial filter.
            if (ptMinX < ptMaxX &&
                ptMinY < ptMaxY && ptMinZ < ptMaxZ)
            {
                vWhere.AppendLine(" AND ");
                vWhere.Append(makeCubeWhere(
                    "GR",
                    new[] { ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ }));
            }

            if (nDetailLevel != 0)
                vWhere.AppendFormat(" AND M.nLevel = {0}", nDetailLevel);


            strQuery = (@"
SELECT 
    GR.idGraphics, M.idMesh, O.idObject, 
    ExtMin_X, ExtMin_Y, ExtMin_Z,
    ExtMax_X, ExtMax_Y, ExtMax_Z,
    XAxis_X, XAxis_Y, XAxis_Z,
    YAxis_X, YAxis_Y, YAxis_Z,
    ZAxis_X, ZAxis_Y, ZAxis_Z,
    Position_X, Position_Y, Position_Z,
    Color, ColorBlock, ColorLayer,
    O.ModifiedDate
FROM Objects O
{0}
{1} ").With(vJoins, vWhere);

            // No parameters are bound, because every value is already written into the SQL text,
            // which the caller also receives through strQuery.
            var vResult =
                strQuery.ToDynamicEnumerable(
                    new DMakeDbParamCommandInfo(Command),
                    shapeInfoFromDbRow,
                    FLib.Empty<object>.Seq);
            return vResult.ToList<CSShapeInfo>();
        }

        /// <summary>
        /// This uses keyset paging. Rows are ordered by GraphicsSize descending and then idGraphics
        /// ascending. The caller passes the size and id of the last row of the previous page to get
        /// the next one, and gets the last size back through nLastGraphicsSize. A page size or id
        /// of zero or less returns from the start.
        /// </summary>
        public List<CSShapeInfo> GetObject3DShapesInfoByPage(
            string strPath,
            int nPageSize,
            int nGraphicsSize,
            int nPgIdGraphics,
            ref int nLastGraphicsSize)
        {
            var vFilter = filterFromPath(strPath);
            StringBuilder vQuery = new StringBuilder();

            // SQL Server limits the page with TOP here, and PostgreSQL uses LIMIT at the end of
            // the query.
            vQuery.AppendFormat(@"
            SELECT {0}
                idGraphics, idMesh, idObject, 
                ExtMin_X, ExtMin_Y, ExtMin_Z,
                ExtMax_X, ExtMax_Y, ExtMax_Z,
                XAxis_X, XAxis_Y, XAxis_Z,
                YAxis_X, YAxis_Y, YAxis_Z,
                ZAxis_X, ZAxis_Y, ZAxis_Z,
                Position_X, Position_Y, Position_Z,
                Color, ColorBlock, ColorLayer,
                ModifiedDate, GraphicsSize 
            FROM (", nPageSize > 0 && Connection.ServerType == EServerType.MSSQL ? $"TOP({nPageSize})" : "");

            // GraphicsSize is the sum of the three extent spans divided by 100 and cast to int.
            // For spans of 150, 200 and 50 that is 400 / 100 = 4, so many shapes can share a size
            // and idGraphics breaks ties.
            vQuery.AppendFormat(@"
            SELECT
                S.idGraphics, S.idMesh, S.idObject, 
                S.ExtMin_X, S.ExtMin_Y, S.ExtMin_Z,
                S.ExtMax_X, S.ExtMax_Y, S.ExtMax_Z,
                S.XAxis_X, S.XAxis_Y, S.XAxis_Z,
                S.YAxis_X, S.YAxis_Y, S.YAxis_Z,
                S.ZAxis_X, S.ZAxis_Y, S.ZAxis_Z,
                S.Position_X, S.Position_Y, S.Position_Z,
                S.Color, S.ColorBlock, S.ColorLayer,
                S.ModifiedDate, 
                {0} as GraphicsSize ", 
                    "cast(((S.ExtMax_X-S.ExtMin_X)+(S.ExtMax_Y-S.ExtMin_Y)+(S.ExtMax_Z-S.ExtMin_Z))/100.0 as int)");

            vQuery.AppendLine("FROM Graphics S ");
            // A path filter becomes a subquery over Objects that keeps only the matching object
            // ids.
            if (vFilter.Length > 0)
            {
                vQuery.AppendLine("INNER JOIN (SELECT O.idObject FROM [Objects] O ");
                vQuery.AppendLine(vFilter);
                vQuery.AppendLine(") O ON S.idObject=O.idObject ");
            }

            vQuery.AppendLine(") GSel ");

            if (nPageSize > 0 && nPgIdGraphics > 0)
            {
                // Rows after the previous page are either smaller, or equal in size with a higher
                // id. This matches the ORDER BY, so no row is skipped or repeated.
                vQuery.AppendFormat(
                    " WHERE GraphicsSize<{0} OR (GraphicsSize={0} AND idGraphics>{1}) ",
                    nGraphicsSize,
                    nPgIdGraphics);
            }

            vQuery.AppendLine(" ORDER BY GraphicsSize DESC, idGraphics ASC");
            if (nPageSize > 0 && Connection.ServerType == EServerType.PGSQL)
                vQuery.AppendFormat(" LIMIT {0}", nPageSize);

            var vQueryString = vQuery.ToString();

            var vResult = new List<CSShapeInfo>();
            using (var vCommandInfo = CreateDbCommand(vQueryString))
            {
                // The timeout is set to its maximum so that large unpaged reads are not cut off.
                vCommandInfo.Command.CommandTimeout = Int32.MaxValue;

                using (var vReader = vCommandInfo.ExecuteReader())
                {
                    while (vReader.Read())
                    {
                        dynamic vRecord = new DynamicDataRecord(vReader);
                        CSShapeInfo vInfo = shapeInfoFromDbRow((object)vRecord);

                        // A null size is stored as 0. When no rows come back, nLastGraphicsSize
                        // keeps the caller's value.
                        nLastGraphicsSize = vRecord.GraphicsSize != null ? vRecord.GraphicsSize : 0;
                        vResult.Add(vInfo);
                    }
                }
            }

            return vResult;
        }
    }
}
