using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;

using ModelStudio.Graphics3D;

using SyleVik;
using SylaLia;
using NBuild;
using Dependency;

using LightweightDataAccess;
using Microsoft.CSharp.RuntimeBinder;
using NLog;
using Ionic.Zip;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using Microsoft.Win32;
using System.Security.Principal;
using System.Collections;
using FLib;
using NExtensions;


namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region Import/Update
        public void Import(string[] path, bool bMerge, ImportParameters iparams, DResolveConflicts resolveConflicts,
            DReportExchangeProgress reportProgress)
        {
            // Each change the exchange reports reaches LogChange together with a command factory
            // bound to this instance's Command, plus the owner id and the item id.
            DataExchange.ImportLogChange changeLog = (DataExchange.ImportLogChange change, DID idStuffOwner, int idStuff) => { LogChange(change, new DMakeDbCommandInfo(Command), idStuffOwner, idStuff); };
            DataExchange dataExchange = new DataExchange(changeLog, Dbcp);
            bool bImpRes = false;

            DbConnectionInfo.Current(connDestination =>
            {
                // mDBImporting stays true only for the duration of ImportDatabaseFromCDE on the
                // destination connection.
                mDBImporting.Value = true;
                // The last argument is a factory that ImportDatabaseFromCDE can call with a
                // command maker, a parameter table name and its id. The storage it builds gets
                // three delegates: merged exchange info from the scripts directory, the schema
                // list queried through that command maker, and a folder rebuild bound to the same
                // maker.
                bImpRes = dataExchange.ImportDatabaseFromCDE(path, bMerge, mUserId,
                    iparams, connDestination, resolveConflicts, reportProgress,
                    PostImportAction, (cmd, name, id) => new SyleVik.ParameterStorageBuild(() =>
                    {
                        return DataExchange.MakeMergedExchange(GetScriptsDir(), GetExchangeInfo());
                    }, () => ExtendedTable.QuerySchemas(cmd, None<string>.Value).ToList(), () => rebuildFoldersIn(cmd))
                     { makeCommand = cmd, ParamTableName = name, idParamTable = id });
                mDBImporting.Value = false;
            });
        }

        /// <summary>
        /// Imports the chosen objects by their idObject values with default ImportParameters,
        /// passing Dbcp together with the current connection as the destination. It returns the
        /// result of ImportObjectsFromDatabase.
        /// </summary>
        public bool ImportObjects(List<CLibObjectInfo> sel, DResolveConflicts resolveConflicts, DReportExchangeProgress reportProgress)
        {
            DataExchange.ImportLogChange changeLog = (DataExchange.ImportLogChange change, DID idStuffOwner, int idStuff) => { LogChange(change, new DMakeDbCommandInfo(Command), idStuffOwner, idStuff); };
            DataExchange dataExchange = new DataExchange(changeLog, Dbcp);
            bool bResult = false;

            DbConnectionInfo.Current(connDestination =>
            {
                // Only the ids of the selected objects are used; the other CLibObjectInfo fields
                // play no part in the import.
                bResult = dataExchange.ImportObjectsFromDatabase(mUserId,
                    new ImportParameters(), Dbcp, sel.Select(obj => obj.idObject), connDestination,
                    resolveConflicts, reportProgress, PostImportAction,
                    (cmd, name, id) => new SyleVik.ParameterStorageBuild(() =>
                    {
                        return DataExchange.MakeMergedExchange(GetScriptsDir(), GetExchangeInfo());
                    }, () => ExtendedTable.QuerySchemas(cmd, None<string>.Value).ToList(), () => rebuildFoldersIn(cmd))
                    { makeCommand = cmd, ParamTableName = name, idParamTable = id });
            });

            return bResult;
        }

        /// <summary>
        /// Folders rebuilt in the import's transaction, whose commands cmd makes, and on its connection
        /// (the destination's, which CreateDbCommand pairs with it).
        /// </summary>
        void rebuildFoldersIn(DMakeDbCommandInfo cmd)
        {
            // The current transaction and connection are saved so the finally block can restore
            // them after the rebuild.
            var txn = mTransaction; var conn = mConnection;
            // RebuildFolders uses the instance fields, so they are pointed at the command maker's
            // transaction when its Target is a DbTransactionInfo; otherwise the current
            // transaction stays in place.
            mTransaction = cmd.Target as DbTransactionInfo ?? txn;
            // The connection follows the chosen transaction, falling back to the saved one when
            // there is no transaction.
            mConnection = mTransaction?.ConnectionInfo ?? conn;
            // The finally block restores both fields even if RebuildFolders throws, so later calls
            // on this instance do not run inside the import's transaction.
            try { RebuildFolders(); }
            finally { mTransaction = txn; mConnection = conn; }
        }

        #endregion

        public List<CLibObjectInfo> QueryObjectTree(IEnumerable<int> objectIds)
        {
            var result = new List<CLibObjectInfo>();
            DbConnectionInfo.Current(conn =>
            {
                // The query joins three row sets with UNION ALL. First, the ids CTE finds children
                // that occur under more than one of the given parents; from UObjectLinks rows that
                // also meet the parent conditions, it keeps the row numbered 1 in a random order.
                // Second, it takes the ULinks rows of the given objects. Third, it takes the
                // level-0 UViewObjectTree rows of the given objects, with the parent set to the
                // object itself.
                var strQry = @"
WITH ids AS (SELECT t.objIdChild FROM (SELECT objIdChild FROM UViewObjectTree WHERE objIdParent IN (
  --/*ms
    (SELECT idObject FROM #tt_ObjectIds FOR XML RAW('row'),ELEMENTS, TYPE).query('/row/idObject') --*/
    /*pg
    SELECT idObject FROM tt_ObjectIds --*/
    )) t GROUP BY t.objIdChild HAVING COUNT(*) > 1)
--/*ms
SELECT --TOP 1000000  --*/
/*pg
SELECT --*/
  objIdChild, objIdParent, objectCategory, objectCategoryName, objectName, exportName, paramString
, objectType, objectDescription
    FROM (
      SELECT *, ROW_NUMBER() OVER (ORDER BY 
  --/*ms
      NEWID() --*/
  /*pg
      random() --*/
      ) AS mpid
      FROM UObjectLinks 
  --/*ms
      WITH (NOLOCK) --*/
      WHERE (objIdChild IN (SELECT * FROM ids) AND ( objIdParent IN (
  --/*ms
    (SELECT idObject FROM #tt_ObjectIds FOR XML RAW('row'),ELEMENTS, TYPE).query('/row/idObject') --*/
    /*pg
    SELECT idObject FROM tt_ObjectIds --*/
    ))  AND objIdChild IN (SELECT objIdParent FROM UViewObjectTree 
    
    WHERE objIdParent IN (
  --/*ms
    (SELECT idObject FROM #tt_ObjectIds FOR XML RAW('row'),ELEMENTS, TYPE).query('/row/idObject') --*/
    /*pg
    SELECT idObject FROM tt_ObjectIds --*/
    )))
    ) v
    WHERE v.mpid = 1
  union all  SELECT objectId as objIdChild, objectIdParent as objIdParent, objectCategory, objectCategoryName, objectName, exportName, paramString, objectType, objectDescription  from ULinks where objectId in (
  --/*ms
    (SELECT idObject FROM #tt_ObjectIds FOR XML RAW('row'),ELEMENTS, TYPE).query('/row/idObject') --*/
    /*pg
    SELECT idObject FROM tt_ObjectIds --*/
    ) 
    union all  
    SELECT objectId as objIdChild, objectId as objIdParent, objectCategory, objectCategoryName, objectName, exportName, paramString, objectType, objectDescription  from UViewObjectTree where objectId in (
  --/*ms
    (SELECT idObject FROM #tt_ObjectIds FOR XML RAW('row'),ELEMENTS, TYPE).query('/row/idObject') --*/
    /*pg
    SELECT idObject FROM tt_ObjectIds --*/
    ) and level=0
    ";

                WithTableParams(() =>
                {
                    // The stored procedure, whose name takes the connection's SpSuffix, runs
                    // before the select inside the same temp-table scope. Its reader is closed
                    // without being read.
                    conn.NonQuery(MDbCommand("sppUpdateObjectTree" + conn.SpSuffix), null, Empty<object>.Seq).Close();

                    // The captured counter numbers rows in the order they are read, for example 0,
                    // 1, 2. It advances only while ToList materialises the query.
                    int index = 0;
                    result = conn.Query(strQry, MDbCommand("tblObjectTree"),
                        Empty<object>.Seq,
                        (IDataRecord row) => new CLibObjectInfo(row, index++)).ToList();
                }, new TableParam("tt_ObjectIds", new[] { "idObject int NOT NULL" }, new IntSeqDataReader(objectIds), true));
            });
            return result;
        }

        /// <summary>
        /// Returns the ULinks rows whose objectId matches the selected objects, numbered by read
        /// order just as in QueryObjectTree.
        /// </summary>
        public List<CLibObjectInfo> QueryObjects(List<CLibObjectInfo> selectedObjects)
        {
            var result = new List<CLibObjectInfo>();

            DbConnectionInfo.Current(conn =>
            {
                var strQry = @"
  SELECT objIdChild, objIdParent, objectCategory, objectCategoryName, objectName, exportName, paramString, objectType, objectDescription  from ULinks where objectId IN (
  --/*ms
    (SELECT idObject FROM #tt_ObjectIds FOR XML RAW('row'),ELEMENTS, TYPE).query('/row/idObject') --*/
    /*pg
    SELECT idObject FROM tt_ObjectIds --*/
    )";

                int index = 0;
                WithTableParams(() => result = conn.Query(strQry, MDbCommand("tblObjectTree"),
                    Empty<object>.Seq,
                    (IDataRecord row) => new CLibObjectInfo(row, index++)).ToList(),
                    new TableParam("tt_ObjectIds", new[] { "idObject int NOT NULL" }, new IntSeqDataReader(selectedObjects.Select(o => o.idObject)), true));
            });
            return result;
        }

        #region Parameters
        /// <summary>
        /// The XmlReader is wrapped in NoNamespaceReader before deserialising. Because of the `as`
        /// cast, a result that is not a T comes back as null.
        /// </summary>
        private static T DeserializeFromStream<T>(Stream stream) where T : class
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            return serializer.Deserialize(new NoNamespaceReader(XmlReader.Create(stream), true)) as T;
        }

        /// <summary>
        /// Copies column 0 of the reader's current row into memory and hands the stream to
        /// createFromStream. The stream is disposed when this method returns, so the factory must
        /// finish reading before then.
        /// </summary>
        private static T DeserializeFromDb<T>(IDataReader reader, Func<MemoryStream, T> createFromStream) where T : class
        {
            T deserialized = null;
            using (MemoryStream ms = new MemoryStream())
            {
                var bw = new BinaryWriter(ms);
                CADLibraryBase.DownloadFile(reader, 0, bw);
                // Writing leaves the position at the end of the stream, so it is rewound;
                // otherwise the factory would read nothing.
                ms.Seek(0, SeekOrigin.Begin);
                deserialized = createFromStream(ms);
            }
            return deserialized;
        }

        /// <summary>
        /// Every parameter table is read inside a single temp-table scope, and all of them add to
        /// one dictionary keyed by object id. The select passed on only names the tt_ObjectIds
        /// table, and neededParamCategories is passed through unchanged.
        /// </summary>
        public Dictionary<int, List<Parameter>> QueryParameters(IEnumerable<string> paramTables, IEnumerable<int> objectIds
            , List<string> neededParamCategories)
        {
            Dictionary<int, List<Parameter>> res = new Dictionary<int, List<Parameter>>();
            DbConnectionInfo.Current(conn => ((DbContext)conn).WithTableParams(
                () =>
                {
                      foreach (var paramTable in paramTables)
                           doGetObjectsParameters(@"
select idObject from 

    --/*ms
    #tt_ObjectIds --*/

    /*pg
    tt_ObjectIds --*/

", paramTable, new DMakeDbCommandInfo(conn.AdaptedCommand), res, neededParamCategories);
                },
                new TableParam("tt_ObjectIds", new string[] { @"idObject int NOT NULL" },
                    new IntSeqDataReader(objectIds), true)
                ));
            return res;
        }

        /// <summary>
        /// getVParameters and getHParameters run in that order and fill the same dictionary. The
        /// dictionary is returned through DbConnectionInfo.Current.
        /// </summary>
        public Dictionary<int, List<ParamValue>> QueryParameters2020(IEnumerable<int> objectIds
            )
        {
            return DbConnectionInfo.Current(conn =>
            {
                Dictionary<int, List<ParamValue>> result = new Dictionary<int, List<ParamValue>>();
                ((DbContext)conn).WithTableParams(
                    () =>
                    {
                        getVParameters(new DMakeDbCommandInfo(conn.AdaptedCommand), result);
                        getHParameters(new DMakeDbCommandInfo(conn.AdaptedCommand), result);
                    },
                    new TableParam("tt_ObjectIds", new string[] { @"idObject int NOT NULL" },
                        new IntSeqDataReader(objectIds), true));
                return result;
            });
        }

        /// <summary>
        /// Both temporary tables, the object ids and the parameter definition ids, exist while the
        /// two Lim getters run one after the other into one dictionary.
        /// </summary>
        public Dictionary<int, List<ParamValue>> QueryParametersLim(IEnumerable<int> objectIds
                    , IEnumerable<int> paramDefsIds)
        {
            return DbConnectionInfo.Current(conn =>
            {
                Dictionary<int, List<ParamValue>> result = new Dictionary<int, List<ParamValue>>();
                ((DbContext)conn).WithTableParams(
                    () =>
                    {
                        getVParametersLim(new DMakeDbCommandInfo(conn.AdaptedCommand), result);
                        getHParametersLim(new DMakeDbCommandInfo(conn.AdaptedCommand), result);
                    },
                    new TableParam("tt_ObjectIds", new string[] { @"idObject int NOT NULL" },
                        new IntSeqDataReader(objectIds), true),
                    new TableParam("tt_QueryParamDefsIds", new string[] { @"idParamDef int NOT NULL" },
                        new IntSeqDataReader(paramDefsIds), true)
                    );
                return result;
            });
        }
        #endregion
        #region Graphics
        /// <summary>
        /// When orderBySize is true, the query adds a GraphicsSize column and sorts on it in
        /// descending order. Otherwise there is no ORDER BY clause, and the rows come in whatever
        /// order the server returns.
        /// </summary>
        public List<CSShapeInfo> queryGraphics(IEnumerable<int> objectIds, bool orderBySize,
            params Expression<Func<CSShapeInfo, object>>[] properties)
        {
            var result = new List<CSShapeInfo>();
            DbConnectionInfo.Current(conn =>
            {
                // GraphicsSize is the sum of the three extents, each divided by 100, then cast to
                // int. For example, extents of 250, 100 and 50 give 2.5 + 1 + 0.5 = 4.0, which
                // becomes 4. Both the column and the ORDER BY are added only when orderBySize is
                // set.
                var strQry = $@"SELECT idGraphics,idMesh,idObject,
                            ExtMin_X,ExtMin_Y,ExtMin_Z,ExtMax_X,ExtMax_Y,ExtMax_Z,
                            XAxis_X,XAxis_Y,XAxis_Z,YAxis_X,YAxis_Y,YAxis_Z,
                            ZAxis_X,ZAxis_Y,ZAxis_Z,Position_X,Position_Y,Position_Z,
                            Color,ColorBlock,ColorLayer,ModifiedDate {(orderBySize ? $",{"cast((ExtMax_X-ExtMin_X)/100.0+(ExtMax_Y-ExtMin_Y)/100.0+(ExtMax_Z-ExtMin_Z)/100.0 as int)"} as GraphicsSize " : "")}
                            FROM Graphics 
                                --/*ms
                                (nolock) --*/
                                where idObject IN (
                                select idObject from 
                                   --/*ms
                                    #tt_ObjectIds --*/
                                   /*pg
                                    tt_ObjectIds --*/
                                   ){(orderBySize ? " ORDER BY GraphicsSize DESC " : "")}";

                ((DbContext)conn).WithTableParams(() => result = strQry.ToDynamicEnumerable<CSShapeInfo>(new DMakeDbParamCommandInfo(conn.Command),
                    shapeInfoFromDbRow, Empty<object>.Seq).ToList(),
                    new TableParam("tt_ObjectIds", new[] { "idObject int NOT NULL" }, new IntSeqDataReader(objectIds), true));
            });
            return result;
        }

        /// <summary>
        /// Запрос графики по списку идентификаторов графических мешей
        /// </summary>
        public List<CSShapeInfo> queryGraphics(IEnumerable<int> graphicsIds)
        {
            var result = new List<CSShapeInfo>();
            DbConnectionInfo.Current(conn =>
            {
                // Filters on idGraphics through tt_GraphicsIds instead of idObject. It has no size
                // column and no ordering, but shares the row mapper shapeInfoFromDbRow with the
                // overload above.
                var strQry = $@"
    SELECT idGraphics, idMesh, idObject,
    ExtMin_X, ExtMin_Y, ExtMin_Z, ExtMax_X, ExtMax_Y, ExtMax_Z,
    XAxis_X, XAxis_Y, XAxis_Z, YAxis_X, YAxis_Y, YAxis_Z,
    ZAxis_X, ZAxis_Y, ZAxis_Z, Position_X, Position_Y, Position_Z,
    Color, ColorBlock, ColorLayer, ModifiedDate 
    FROM Graphics 
    --/*ms
    (nolock) --*/
    WHERE idGraphics IN (select idGraphics from 
    --/*ms
    #tt_GraphicsIds --*/
    /*pg
    tt_GraphicsIds --*/
    )";

                ((DbContext)conn).WithTableParams(() => result = strQry.ToDynamicEnumerable<CSShapeInfo>(new DMakeDbParamCommandInfo(conn.Command),
                    shapeInfoFromDbRow, Empty<object>.Seq).ToList(),
                    new TableParam("tt_GraphicsIds", new[] { "idGraphics int NOT NULL" }, new IntSeqDataReader(graphicsIds), true));
            });
            return result;
        }
        #endregion
    }
}
