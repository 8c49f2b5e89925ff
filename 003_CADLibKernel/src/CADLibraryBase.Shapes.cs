/*
 * Reads the 3D graphics of library objects from the database: bounding boxes, shape counts, pages
 * of shape records and the mesh blobs those records point to. A catalog path is turned into an SQL
 * fragment (filterFromPath or ConvertFilter) through GetFolderByPath, and that fragment is spliced
 * into SQL text built by hand over the Graphics, Objects, Mesh and LoDetailMesh tables.
 * Detalization level 0 reads the Mesh table; any other level reads LoDetailMesh rows whose nLevel
 * matches. SelectShapesEx returns idMesh values of the kind SelectMeshesEx takes, and
 * SelectMeshesEx reads each blob through ReadBlob.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;
using FLib;
using LightweightDataAccess;
using NData;
using NExtensions;
using NLog;
using Npgsql;
using NpgsqlTypes;

namespace CADLibKernel
{
#pragma warning disable 1591
  public partial class CADLibraryBase : IObjectTreeQuery
  {
    /// <summary>
    /// The query is limited to one LoDetailMesh row with this nLevel, and QuerySingleOrDefault
    /// yields 0 when there is none, so an empty level gives false and any row with an idMesh above
    /// zero gives true.
    /// </summary>
    public bool GetModelHasLowDetailMesh(int nLevel)
    {
      return CurrentDbContext
        .QuerySingleOrDefault<int>(db => db.LoDetailMesh.Where(nLevel: nLevel), row => row.idMesh, new QueryOptions { Limit = opt.to_opt(1) }) > 0;
    }

    /// <summary>
    /// An empty or whitespace path means no filter and yields ""; otherwise the folder found for
    /// the path supplies its full filter text, built with FilterInfo.E.NoParam.
    /// </summary>
    public string filterFromPath(string strPath)
    {
      if (string.IsNullOrWhiteSpace(strPath))
        return "";

      CLibCatalogFilterItem treeElement = GetFolderByPath(strPath, false);

      return treeElement.GetFullFilter(FilterInfo.E.NoParam);
    }

    /// <summary>
    /// Takes the union of the matching Graphics boxes: the minimum of each ExtMin column and the
    /// maximum of each ExtMax column. The outputs stay zero when the aggregate row is null, which
    /// is what the aggregates return when no rows match.
    /// </summary>
    public void GetModelExtents(string strPath,
        out double ptMinX, out double ptMinY, out double ptMinZ, out double ptMaxX, out double ptMaxY, out double ptMaxZ
        )
    {
      ptMinX = ptMinY = ptMinZ = ptMaxX = ptMaxY = ptMaxZ = 0;
      string strSQl = "";
      string strFilter = filterFromPath(strPath);
      var sbQuery = new StringBuilder("SELECT min(ExtMin_X), min(ExtMin_Y), min(ExtMin_Z), max(ExtMax_X), max(ExtMax_Y), max(ExtMax_Z) FROM Graphics");
      // A filter that already holds its own WHERE gets only a space before the joined conditions,
      // so "where X" becomes "where X AND Graphics.idObject = O.idObject AND 1 = 1"; without a
      // filter the keyword is supplied here.
      var strWhere = !string.IsNullOrWhiteSpace(strFilter)
        && strFilter.ToUpper().Contains("WHERE")
        ? " "
        : " WHERE ";
      var arStrWhere = new List<string>();
      if (!string.IsNullOrWhiteSpace(strFilter))
      {
        sbQuery.Append(", Objects O");
        arStrWhere.Add(strFilter);
        arStrWhere.Add("Graphics.idObject = O.idObject");
      }
      // With no filter this is the only condition, so the query still ends in a valid " WHERE 1 =
      // 1".
      arStrWhere.Add("1 = 1");
      strSQl = sbQuery.ToString() + strWhere + arStrWhere.JoinWithAnd();

      using var command = CreateDbCommand(strSQl, true);
      using var dbr = command.ExecuteReader();
      if (dbr.Read() && !dbr.IsDBNull(0))
      {
        // Экстэнты объекта собраны в таблице по частям
        ptMinX = dbr.GetDouble(0);
        ptMinY = dbr.GetDouble(1);
        ptMinZ = dbr.GetDouble(2);
        ptMaxX = dbr.GetDouble(3);
        ptMaxY = dbr.GetDouble(4);
        ptMaxZ = dbr.GetDouble(5);
      }
    }

    /// <summary>
    /// Computes the same union of boxes, but over the objects selected by the filter's CoreFilter,
    /// which is spliced into a subquery over Objects aliased O. Any exception makes the method
    /// return false.
    /// </summary>
    public bool GetModelExtents(CLibCatalogFilterItem filter, out ModelStudio.Graphics3D.CSVectorD3 ptMin,
      out ModelStudio.Graphics3D.CSVectorD3 ptMax)
    {
      ptMin = new ModelStudio.Graphics3D.CSVectorD3(0, 0, 0);
      ptMax = new ModelStudio.Graphics3D.CSVectorD3(0, 0, 0);

      try
      {
        string sSQl = string.Format(
          "SELECT min(ExtMin_X), min(ExtMin_Y), min(ExtMin_Z), max(ExtMax_X), max(ExtMax_Y), max(ExtMax_Z) \r\n" +
          "FROM Graphics, (select O.* from Objects O {0}) O WHERE Graphics.idObject = O.idObject;", filter.CoreFilter);

        using (DbCommandInfo command = CreateDbCommand(sSQl, true))
        {
          using (DbDataReader dbr = command.ExecuteReader())
          {
            // When nothing matches, the aggregates are null, GetDouble throws on them, and the
            // catch turns that into a false result.
            if (dbr.Read())
            {
              // Экстэнты объекта собраны в таблице по частям
              ptMin.x = dbr.GetDouble(0);
              ptMin.y = dbr.GetDouble(1);
              ptMin.z = dbr.GetDouble(2);
              ptMax.x = dbr.GetDouble(3);
              ptMax.y = dbr.GetDouble(4);
              ptMax.z = dbr.GetDouble(5);
            }
          }
        }

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Computes the box of one object as the union of all its Graphics rows, with idObject written
    /// into the SQL text as a number; an object with no graphics ends in the catch and returns
    /// false.
    /// </summary>
    public bool GetObjectExtents(CLibObjectInfo libObject, out ModelStudio.Graphics3D.CSVectorD3 ptMin,
      out ModelStudio.Graphics3D.CSVectorD3 ptMax)
    {
      ptMin = new ModelStudio.Graphics3D.CSVectorD3(0, 0, 0);
      ptMax = new ModelStudio.Graphics3D.CSVectorD3(0, 0, 0);

      try
      {
        string sSQl = string.Format(
          "SELECT min(ExtMin_X), min(ExtMin_Y), min(ExtMin_Z), max(ExtMax_X), max(ExtMax_Y), max(ExtMax_Z) \r\n" +
          "FROM Graphics WHERE idObject={0}", libObject.idObject);

        using (DbCommandInfo command = CreateDbCommand(sSQl, true))
        {
          using (DbDataReader dbr = command.ExecuteReader())
          {
            if (dbr.Read())
            {
              // Экстэнты объекта собраны в таблице по частям
              ptMin.x = dbr.GetDouble(0);
              ptMin.y = dbr.GetDouble(1);
              ptMin.z = dbr.GetDouble(2);
              ptMax.x = dbr.GetDouble(3);
              ptMax.y = dbr.GetDouble(4);
              ptMax.z = dbr.GetDouble(5);
            }
          }
        }

        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Builds the fragment that SelectShapesEx places after "from Objects O". For a structure or
    /// building hierarchy folder it is a JOIN keeping objects linked to that folder's hierarchy by
    /// the matching relation type, leaving out the structure data category; otherwise it is the
    /// folder's CoreFilter limited to objects with no parent. An empty path gives "".
    /// </summary>
    string ConvertFilter(string strPath)
    {
      string strFilter = "";

      if (!string.IsNullOrEmpty(strPath))
      {
        CLibCatalogFilterItem treeElement = GetFolderByPath(strPath, false);

        if (treeElement.IsStructureHierarchyFolder || treeElement.IsBuildingsHierarchyFolder)
        {
          int nHierarchyRelation = treeElement.IsBuildingsHierarchyFolder ? GetBuildingToHierarchyRelType() :
            GetStructureToHierarchyRelType();
          strFilter =
            string.Format("\r\n JOIN " +
            "(select T1.* from " +
            "Objects T1 ,ObjectsRelations LINKED_BH, spGetObjectHierarchyEx({0},'BuildingHierarchyBlockToRoom') SEL_BH " +
            "where " +
            "(LINKED_BH.idObject1=T1.idObject) AND (LINKED_BH.idObject2=SEL_BH.idObject) " +
            "AND (LINKED_BH.idRelType={1}) AND (T1.idObjectCategory <> {2})) " +
            "SubO ON O.idObject=SubO.idObject \r\n",
             treeElement.idObject, nHierarchyRelation, m_nStructureDataCategory);
        }
        else
        {
          strFilter = treeElement.CoreFilter;

          // A non-empty CoreFilter is extended with AND, so it has to carry its own where; an
          // empty one becomes "where O.idParentObject IS NULL".
          if (strFilter.Length == 0)
          {
            strFilter += "where ";
          }
          else
          {
            strFilter += " AND ";
          }

          strFilter += "O.idParentObject IS NULL";
        }
      }

      return strFilter;
    }

    /// <summary>
    /// Hands the counting to spCountShapesSize with the user, session, filter fragment, query box
    /// and level, then reads its cnt and datasize outputs. nDataSize stays 0 unless at least one
    /// shape was counted and datasize is not null.
    /// </summary>
    public void Count3DShapesSize(int nSessionId, string strPath, int nDetalizationLevel,
      double ptMinX, double ptMinY, double ptMinZ, double ptMaxX, double ptMaxY, double ptMaxZ,
      out int nShapes, out int nDataSize)
    {
      var strFilter = ConvertFilter(strPath);

      nShapes = 0;
      nDataSize = 0;

      int? nDataSizeN = 0;
      SPOut(0).spCountShapesSize(idUser: mUserId, idSession: nSessionId, filter: strFilter,
          volume_minX: ptMinX, volume_minY: ptMinY, volume_minZ: ptMinZ,
          volume_maxX: ptMaxX, volume_maxY: ptMaxY, volume_maxZ: ptMaxZ, detalizationLevel: nDetalizationLevel)
        .cnt.datasize.Out(ref nShapes, ref nDataSizeN);

      if (nShapes > 0 && nDataSizeN.HasValue)
      {
        nDataSize = nDataSizeN.Value;
      }
    }

    /// <summary>
    /// Pages shapes by key: each row gets GraphicsSize, the integer cast of the summed box edges
    /// divided by 100, so a 250 x 100 x 50 box gives 2.5 + 1 + 0.5 = 4. Rows are ordered by size
    /// descending, then idGraphics ascending; passing the last row's size and idGraphics as
    /// nPgIdSize and nPgIdGraphics returns the rows after it. A page size of 0 or less drops the
    /// wrapper, the order and the limit.
    /// </summary>
    public List<ShapeInfoEx> SelectShapesEx(int nSessionId, string strPath, int nDetalizationLevel, 
      double ptMinX, double ptMinY, double ptMinZ,double ptMaxX, double ptMaxY, double ptMaxZ, 
      int nPageSize, int nPgIdSize, int nPgIdGraphics)
    {
      var strFilter = ConvertFilter(strPath);
      var sbSQl = new StringBuilder();
      var enUS_CI = new System.Globalization.CultureInfo("en-US");

      if (nPageSize > 0)
      {
        sbSQl.AppendFormat("select ");

        // MSSQL takes its row limit here as top(n); PGSQL takes it at the end as limit(n); any
        // other server type gets no limit.
        if (Connection.ServerType == EServerType.MSSQL)
        {
          sbSQl.AppendFormat(" top({0}) ", nPageSize);
        }

        sbSQl.AppendLine("idGraphics, idObject, ");
        sbSQl.AppendLine("ExtMin_X, ExtMin_Y, ExtMin_Z, ExtMax_X, ExtMax_Y, ExtMax_Z, ");
        sbSQl.AppendLine("XAxis_X,XAxis_Y,XAxis_Z,YAxis_X,YAxis_Y,YAxis_Z,ZAxis_X,ZAxis_Y,ZAxis_Z, ");
        sbSQl.AppendLine("Color, ModifiedDate, idMesh, GraphicsSize ");
        sbSQl.AppendLine("from (");
      }

      sbSQl.Append("select ");
      sbSQl.AppendLine("S.idGraphics, S.idObject, ");
      sbSQl.AppendLine("S.ExtMin_X, S.ExtMin_Y, S.ExtMin_Z, S.ExtMax_X, S.ExtMax_Y, S.ExtMax_Z, ");
      sbSQl.AppendLine("S.XAxis_X,S.XAxis_Y,S.XAxis_Z,S.YAxis_X,S.YAxis_Y,S.YAxis_Z,S.ZAxis_X,S.ZAxis_Y,S.ZAxis_Z, ");
      sbSQl.AppendLine("S.Color, M.ModifiedDate, M.idMesh, ");
      sbSQl.AppendFormat("{0} as GraphicsSize ", "cast((S.ExtMax_X-S.ExtMin_X)/100.0+(S.ExtMax_Y-S.ExtMin_Y)/100.0+(S.ExtMax_Z-S.ExtMin_Z)/100.0 as int)");

      if (nDetalizationLevel == 0)
      {
        sbSQl.AppendLine("from Graphics S inner join Mesh M on S.idMesh=M.idMesh ");
      }
      else
      {
        sbSQl.AppendLine("from Graphics S inner join LoDetailMesh M on S.idMesh=M.idMesh ");
      }

      // With a path filter the query box is not applied and only the filter selects objects; the
      // box restricts shapes only when there is no filter.
      if (strFilter.Length > 0)
      {
        sbSQl.AppendLine("inner join (select O.idObject from Objects O ");
        sbSQl.AppendLine(strFilter);
        sbSQl.AppendLine(") O on S.idObject=O.idObject ");

        if (nDetalizationLevel != 0)
        {
          sbSQl.AppendFormat("where M.nLevel={0} ", nDetalizationLevel);
        }
      }
      else
      {
        // A shape is kept when its box overlaps the query box on all three axes, touching edges
        // included; the en-US culture keeps the decimal point a dot in the SQL text.
        sbSQl.AppendFormat(enUS_CI, " where ( S.ExtMax_X >= {0} AND S.ExtMin_X <= {3} AND S.ExtMax_Y >= {1} AND S.ExtMin_Y <= {4} AND S.ExtMax_Z >= {2} AND S.ExtMin_Z <= {5}) ",
          ptMinX, ptMinY, ptMinZ, ptMaxX, ptMaxY, ptMaxZ);

        if (nDetalizationLevel != 0)
        {
          sbSQl.AppendFormat(" AND M.nLevel={0} ", nDetalizationLevel);
        }
      }

      if (nPageSize > 0)
      {
        sbSQl.AppendLine(") GSel ");
        // A value of 0 or less means the first page, so no position condition is added.
        if (nPgIdGraphics > 0)
        {
          sbSQl.AppendFormat(
            " where GraphicsSize<{0} OR (GraphicsSize={0} AND idGraphics>{1}) ", nPgIdSize, nPgIdGraphics
          );
        }

        sbSQl.AppendLine(" order by GraphicsSize DESC,idGraphics ASC");

        if (Connection.ServerType == EServerType.PGSQL)
        {
          sbSQl.AppendFormat(" limit({0}) ", nPageSize);
        }
      }

      List<ShapeInfoEx> arObjects = new List<ShapeInfoEx>();

      using (DbCommandInfo command = CreateDbCommand(sbSQl.ToString(), false))
      using (DbDataReader dbr = command.ExecuteReader())
        while (dbr.Read())
        {
          var objectInfo = new ShapeInfoEx();

          objectInfo.idGraphics = dbr.GetInt32(0);
          objectInfo.idObject = dbr.GetInt32(1);
          objectInfo.ExtMin_X = dbr.GetDouble(2);
          objectInfo.ExtMin_Y = dbr.GetDouble(3);
          objectInfo.ExtMin_Z = dbr.GetDouble(4);
          objectInfo.ExtMax_X = dbr.GetDouble(5);
          objectInfo.ExtMax_Y = dbr.GetDouble(6);
          objectInfo.ExtMax_Z = dbr.GetDouble(7);

          objectInfo.XAxis_X = dbr.GetDouble(8);
          objectInfo.XAxis_Y = dbr.GetDouble(9);
          objectInfo.XAxis_Z = dbr.GetDouble(10);
          objectInfo.YAxis_X = dbr.GetDouble(11);
          objectInfo.YAxis_Y = dbr.GetDouble(12);
          objectInfo.YAxis_Z = dbr.GetDouble(13);
          objectInfo.ZAxis_X = dbr.GetDouble(14);
          objectInfo.ZAxis_Y = dbr.GetDouble(15);
          objectInfo.ZAxis_Z = dbr.GetDouble(16);

          // A null Color is reported as 0 with ColorDefined false, which keeps it apart from a
          // real color value of 0.
          if (dbr.IsDBNull(17))
          {
            objectInfo.Color = 0;
            objectInfo.ColorDefined = false;
          }
          else
          {
            objectInfo.Color = dbr.GetInt32(17);
            objectInfo.ColorDefined = true;
          }

          objectInfo.ModifiedDate = dbr.GetDateTime(18);
          objectInfo.idMesh = dbr.GetInt32(19);
          objectInfo.GraphicsSize = dbr.GetInt32(20);

          arObjects.Add(objectInfo);
        }

      return arObjects;
    }

    /// <summary>
    /// Reads the column in 512-byte chunks at growing offsets until a chunk comes back short, then
    /// writes that last partial chunk. For 1100 bytes the reads return 512, 512 and 76; for exactly
    /// 1024 the third read returns 0 and adds nothing.
    /// </summary>
    private byte[] ReadBlob(DbDataReader reader, int nColumnId)
    {
      MemoryStream stream = new MemoryStream();
      int bufferSize = 512;
      byte[] outbyte = new byte[bufferSize];
      int startIndex = 0;
      long retval = reader.GetBytes(nColumnId, startIndex, outbyte, 0, bufferSize);

      while (retval == bufferSize)
      {
        stream.Write(outbyte, 0, bufferSize);
        startIndex += bufferSize;
        retval = reader.GetBytes(nColumnId, startIndex, outbyte, 0, bufferSize);
      }
      stream.Write(outbyte, 0, (int)retval);
      return stream.ToArray();
    }

    /// <summary>
    /// Level 0 reads the Mesh column from Mesh; any other level reads Data from LoDetailMesh rows
    /// with that nLevel. The ids are written into an IN list, and ids with no matching row simply
    /// produce no entry.
    /// </summary>
    public List<MeshInfoEx> SelectMeshesEx(int nSessionId, int nDetalizationLevel, List<int> MeshIds)
    {
      var sbSQlObjects = new StringBuilder("select M.idMesh,M.ModifiedDate");

      if (nDetalizationLevel == 0)
      {
        sbSQlObjects.AppendLine(",M.Mesh from Mesh M where ");
      }
      else
      {
        sbSQlObjects.AppendFormat(",M.Data from LoDetailMesh M where M.nLevel={0} AND \n", nDetalizationLevel);
      }

      sbSQlObjects.AppendLine("M.idMesh in(");
      // Puts a comma before every id except the first, so ids 5, 9 and 12 become "5,9,12".
      bool fNeedComma = false;

      foreach (int nMeshId in MeshIds)
      {
        if (fNeedComma)
        {
          sbSQlObjects.Append(",");
        }
        else
        {
          fNeedComma = true;
        }

        sbSQlObjects.Append(nMeshId);
      }

      sbSQlObjects.AppendLine(")");

      List<MeshInfoEx> arObjects = new List<MeshInfoEx>();
      using (DbCommandInfo command = CreateDbCommand(sbSQlObjects.ToString(), false))
      using (DbDataReader dbr = command.ExecuteReader())
        while (dbr.Read())
        {
          var meshInfo = new MeshInfoEx(dbr.GetInt32(0), dbr.GetDateTime(1), ReadBlob(dbr, 2));
          arObjects.Add(meshInfo);
        }

      return arObjects;
    }

    /// <summary>
    /// Hands the copy to spCopyMovedShapes with the source and destination object ids and the x, y
    /// and z parts of the move vector, and returns the integer that procedure gives back.
    /// </summary>
    public int CopyObject3DShape(int nObjectIdSource, int nObjectIdDest,
      ModelStudio.Graphics3D.CSVectorD3 vtMove)
    {
      var id = SP(0).spCopyMovedShapes(idObjectSour: nObjectIdSource, idObjectDest: nObjectIdDest,
          deltaX: vtMove.x, deltaY: vtMove.y, deltaZ: vtMove.z);

      return id;
    }
  }
}
#pragma warning restore 1591
