/*
 * Reads parameter values of objects and the parameter categories visible to the current user from
 * the database. Values come in two shapes: rows in three typed tables (one row per object and
 * definition), and triples of columns (value, comment, defined flag) in the tables listed in
 * ParamTables. Each public method first loads object ids, and sometimes definition ids, into
 * temporary tables through WithTableParams. Inside that scope, private readers join against those
 * tables and append to one dictionary keyed by object id. The readers work only inside the scope
 * that creates the temporary tables they name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyleVik;
using NExtensions;
using System.Data;
using FLib;
using NData;
using System.Data.Common;
using LightweightDataAccess;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Returns the categories that contain the named parameter definition, as seen by user
        /// mUserId. The subquery sums each category's hidden and read-only flags over all of the
        /// user's groups. A category is kept only when the hidden sum is 0 or the user's groups
        /// have no row for it, so one hiding group is enough to drop it. Readonly is set when the
        /// read-only sum is nonzero. Rows are ordered by category id.
        /// </summary>
        public List<CLibParamCategoryInfo> GetParamCategoryInfo(DMakeDbCommandInfo makeCommand, Str paramSysName)
        {
            // The name is compared case-insensitively and its single quotes are doubled before
            // insertion, so a'b becomes 'a''b' inside the literal. COALESCE turns a missing group
            // row into 0, so such a category reads as writable.
            string select = @"
SELECT PCW.idParamCategory, PCW.Name, PCW.CategoryOrder, PCS.ParamOrder, COALESCE(SP.IsReadOnly, 0), PCS.*, PD.*
FROM ParamCategory PCW
INNER JOIN ParamCategories PCS ON PCS.idParamCategory = PCW.idParamCategory
INNER JOIN ParamDefs PD ON PD.idParamDef = PCS.idParamDef
LEFT JOIN 
    (SELECT PC.idParamCategory, SUM(SGP.IsHidden) AS IsHidden, SUM(SGP.IsReadOnly) AS IsReadOnly
        FROM ParamCategories AS PC 
        INNER JOIN SysGroupParamCategories AS SGP ON SGP.idParamCategory = PC.idParamCategory 
        INNER JOIN SysGroupUsers AS GU ON SGP.idSysGroup = GU.idSysGroup 
        WHERE GU.idSysUser = {0}
        GROUP BY PC.idParamCategory) SP 
    ON PCW.idParamCategory = SP.idParamCategory

WHERE UPPER(PD.Name) = UPPER('{1}') AND (SP.IsHidden = 0 OR SP.IsHidden is NULL)

ORDER BY PCW.idParamCategory
".With(mUserId, Convert.ToString(paramSysName).Replace("'", "''"));

            // Only the first five columns are read by position below; the PCS.* and PD.* columns
            // after them are fetched but not used here.
            var result = new List<CLibParamCategoryInfo>();
            // The command and reader are disposed when reading ends, including when an exception
            // is thrown.
            using (var command = makeCommand(select))
            using (var reader = command.ExecuteReader())
                while (reader.Read())
                    result.Add(new CLibParamCategoryInfo(reader.GetString(1))
                    {
                        idParamCategory = reader.GetInt32(0),
                        idCategoryOrder = reader.GetInt32(2),
                        idParamOrder = reader.GetInt32(3),
                        Readonly = reader.GetInt32(4) != 0
                    });

            return result;
        }

        /// <summary>
        /// Returns every stored value of the given objects, with no filter on definitions. An
        /// object gets no key if it has no typed-table rows and no row in any listed parameter
        /// table.
        /// </summary>
        public Dictionary<int, List<ParamValue>> GetObjectsParameters(IEnumerable<int> objectIds)
        {
            return FromNativeConnection(dbcon =>
            {
                var parameters = new Dictionary<int, List<ParamValue>>();
                // The ids go into tt_ObjectIds for the length of the callback. Both readers select
                // from that table, so they have to run inside this callback.
                dbcon.WithTableParams(() =>
                {
                    // Typed-table values go in first, then column-based values are appended to the
                    // same per-object lists.
                    getVParameters(dbcon.CommandInfo, parameters);
                    getHParameters(dbcon.CommandInfo, parameters);
                }, new TableParam("tt_ObjectIds", new[] { "idObject int NOT NULL" }, new IntSeqDataReader(objectIds), true));
                return parameters;
            });
        }

        /// <summary>
        /// Fills Id, Name and Caption on the ParamDef2 instances already in the dictionary, keyed
        /// by definition id. The instances are changed in place, so every value that points at one
        /// sees the loaded data. This method uses the class-level Command and WithTableParams, not
        /// a command factory passed in.
        /// </summary>
        void loadParamDefs(Dictionary<int, ParamDef2> paramDefs)
        {
            // ToArray reads every row before any instance is changed. The indexer lookup finds
            // each returned id because the temporary table holds exactly the dictionary keys. For
            // example, keys {5, 9} give at most two rows, and each row updates its own instance.
            WithTableParams(() =>
            {
                (
                    @"
SELECT D.idParamDef, D.Name, D.Caption 
FROM ParamDefs D 
inner join 

    --/*ms
    #tt_ParamDefIds --*/

    /*pg
    tt_ParamDefIds --*/

    S on D.idParamDef=S.idParamDef"
                    .ToEnumerable
                    (Command, row => Tuple.Create(paramDefs[row.GetInt32(0)], row.GetInt32(0), row.GetString(1), row.GetString(2)))
                    .ToArray()
                ).Iter(row => { row.Item1.Id = row.Item2; row.Item1.Name = row.Item3; row.Item1.Caption = row.Item4; });
            }, new TableParam("tt_ParamDefIds", new[] { "idParamDef int NOT NULL" }, new IntSeqDataReader(paramDefs.Keys), true));
        }

        /// <summary>
        /// Reads typed-table values for the objects in tt_ObjectIds and the definitions in
        /// tt_QueryParamDefsIds, using path to choose which row's parameters are read for each
        /// queried object. Results are keyed by the queried id (OS.idObject), not by the id that
        /// owns the parameter row, and each value records its path.
        /// </summary>
        private void getVParametersLim(Func<string, DbCommandInfo> makeCommand, string path, Dictionary<int, List<ParamValueEx>> paramValues)
        {
            const string select = @"SELECT P.idParamDef, P.Value, P.Comment, OS.idObject FROM {0} P 
                    inner join 

                    --/*ms
                    #tt_ObjectIds --*/

                    /*pg
                    tt_ObjectIds --*/

                    OS on P.idObject={1}
                inner join 

                    --/*ms
                    #tt_QueryParamDefsIds --*/

                    /*pg
                    tt_QueryParamDefsIds --*/

                    PS on P.idParamDef=PS.idParamDef";
            // One ParamDef2 per definition id is shared by all values read in this call, across
            // all three tables.
            var paramDefs = new Dictionary<int, ParamDef2>();
            
            string path2;
            // A null or empty path means the parameter row belongs to the queried object itself.
            if (path == null || path.Length == 0)
            {
                path2 = "OS.idObject";
            }
            else
            {
                // Otherwise path is a format string whose {0} receives OS.idObject, so a path
                // shaped X({0}) gives the condition P.idObject=X(OS.idObject).
                path2 = path.With("OS.idObject");
            }
            
            // All three tables use the same query text. GetValue returns the provider's type for
            // each table's Value column, and that type is stored unchanged.
            foreach (var tableName in new[] { "Parameters_STR", "Parameters_INT", "Parameters_DBL" })
            {
                string queryText = select.With(tableName, path2);
                using (var command = makeCommand(queryText))
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            ParamDef2 pd;
                            int paramDefId = reader.GetInt32(0);
                            // Get-or-add keeps a single shared instance per definition id.
                            if (!paramDefs.TryGetValue(paramDefId, out pd))
                            {
                                paramDefs.Add(paramDefId, pd = new ParamDef2());
                            }
                            List<ParamValueEx> lPV;
                            var objectId = reader.GetInt32(3);
                            // A key is created only when a row for that object arrives.
                            // paramValues can already hold lists from earlier paths, and those
                            // lists are extended.
                            if (!paramValues.TryGetValue(objectId, out lPV))
                            {
                                paramValues.Add(objectId, lPV = new List<ParamValueEx>());
                            }

                            // Rows are appended, so one definition can appear several times for an
                            // object when it is requested through different paths.
                            lPV.Add(new ParamValueEx
                            {
                                Path = path,
                                ParamDef = pd,
                                Value = reader.IsDBNull(1) ? null : reader.GetValue(1),
                                Comment = reader.IsDBNull(2) ? null : reader.GetString(2),
                            });
                        }
                // Runs after each table and reloads every definition collected so far. When
                // nothing has been read, the temporary table is empty and nothing changes.
                loadParamDefs(paramDefs);
            }
        }

        /// <summary>
        /// Reads values stored as columns of the table strParamTable (registered as idParamTable).
        /// Only definitions listed in tt_QueryParamDefsIds are read, for objects reached through
        /// path from tt_ObjectIds.
        /// </summary>
        private void getHParametersLim(DMakeDbCommandInfo makeCommand, int idParamTable, string strParamTable, string path, Dictionary<int, List<ParamValueEx>> paramValues)
        {
            const string query = @"
SELECT D.idParamDef, D.Name, D.Caption FROM ParamDefs D 
    inner join 

    --/*ms
    #tt_QueryParamDefsIds --*/

    /*pg
    tt_QueryParamDefsIds --*/

    S on D.idParamDef=S.idParamDef where D.idParamTable = {0}";

            // idParamTable is an int, so string.Format writes it straight into the SQL.
            var sql = string.Format(query, idParamTable);
            var paramDefsById = new Dictionary<int, ParamDef2>();
            // Name lookup ignores case. Dictionary.Add throws if two definitions share an id or
            // have names that differ only in case.
            var paramDefsByName = new Dictionary<string, ParamDef2>(StringComparer.InvariantCultureIgnoreCase);
            using (var cmd = makeCommand(sql))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    // Definitions here are filled directly from the query, so loadParamDefs is not
                    // needed.
                    var paramDef = new ParamDef2 { Id = reader.GetInt32(0), Name = reader.GetString(1), Caption = reader.GetString(2) };
                    paramDefsById.Add(reader.GetInt32(0), paramDef);
                    paramDefsByName.Add(reader.GetString(1), paramDef);
                }
            // This list fixes the column layout of the value query. The same list is used to read
            // the columns back, which keeps the two aligned.
            var paramDefs = paramDefsById.Values.Select(pd => pd.Name).ToList();
            // With no matching definitions the column list would be empty, so the value query is
            // skipped.
            if (paramDefs.Any())
            {
                // {0} is the generated column list, {1} the table name inserted as is, and {2} the
                // expression compared with DT.idObject.
                const string qFormat = @"
SELECT IDS.idObject, {0} FROM {1} DT 
inner join 

    --/*ms
    #tt_ObjectIds --*/

    /*pg
    tt_ObjectIds --*/

    IDS on DT.idObject={2}";

                // Each definition adds three consecutive columns, built from its name by the
                // HParam helpers: value, comment, defined flag.
                string sqlParamStr = paramDefs.Select(str => "{0}, {1}, {2}".With(HParam.MakeParamName(str), HParam.MakeComment(str), HParam.MakeDefined(str))).JoinWithComma();
                
                string arg_ObjectIdFilter_0;
                // Same path rule as the typed-table reader, with IDS.idObject as the placeholder
                // value.
                if (path == null || path.Length == 0)
                {
                    arg_ObjectIdFilter_0 = "IDS.idObject";
                }
                else
                {
                    arg_ObjectIdFilter_0 = path.With("IDS.idObject");
                }

                var queryText = qFormat.With(sqlParamStr, strParamTable, arg_ObjectIdFilter_0);
                
                using (var command = makeCommand(queryText))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        List<ParamValueEx> lPV;
                        // Column 0 is the queried object id. Any object with a row here gets a
                        // list, even if none of its flags are set.
                        var objectId = reader.GetInt32(0);
                        if (!paramValues.TryGetValue(objectId, out lPV))
                        {
                            paramValues.Add(objectId, lPV = new List<ParamValueEx>());
                        }
                        for (int i = 0; i < paramDefs.Count; i++)
                        {
                            // Triple i starts at column 1+3i. For i=0 the columns are 1, 2, 3; for
                            // i=2 they are 7, 8, 9.
                            var j = 1 + i * 3;
                            // The third column of the triple says whether the object has this
                            // parameter. Only then is a value added, with the ParamDef2 found by
                            // name.
                            if (reader.GetBoolean(j + 2))
                                lPV.Add(new ParamValueEx
                                {
                                    Path = path,
                                    ParamDef = paramDefsByName[paramDefs[i]],
                                    Value = reader.IsDBNull(j) ? null : reader.GetValue(j),
                                    Comment = reader.IsDBNull(j + 1) ? null : reader.GetString(j + 1),
                                });
                        }
                    }
            }
        }

        /// <summary>
        /// Runs the column-based reader for each table in ParamTables. ToList reads the whole
        /// listing first, so the per-table queries run after it and not while it is still being
        /// read.
        /// </summary>
        private void getHParametersLim(DMakeDbCommandInfo makeCommand, string path, Dictionary<int, List<ParamValueEx>> paramValues)
        {
            var tables = "SELECT idParamTable, TableName FROM ParamTables".ToEnumerable(makeCommand, row => Tuple.Create(row.GetInt32(0), row.GetString(1))).ToList();
            foreach (var table in tables)
            {
                getHParametersLim(makeCommand, table.Item1, table.Item2, path, paramValues);
            }
        }

        /// <summary>
        /// Each ParamDefIdEx pairs a definition id with the path it is read through. Ids are
        /// grouped by path. For each group, both readers run with that group's ids in
        /// tt_QueryParamDefsIds, and all of them append to one dictionary. Each value keeps its
        /// path, so entries from different paths can be told apart.
        /// </summary>
        public Dictionary<int, List<ParamValueEx>> GetObjectsParameters(IEnumerable<int> objectIds, IEnumerable<ParamDefIdEx> paramDefsIds)
        {
            // SortedSet drops duplicate ids within a path. A null Path throws because Dictionary
            // keys cannot be null; an empty string is a valid key and means no path.
            Dictionary<string, SortedSet<int>> defsByPath = new Dictionary<string,SortedSet<int>>();
            foreach (ParamDefIdEx id in paramDefsIds)
            {
                string path = id.Path;
                SortedSet<int> item;
                if(defsByPath.TryGetValue(path, out item))
                {
                    item.Add(id.Id);
                }
                else
                {
                    item = new SortedSet<int>();
                    item.Add(id.Id);
                    defsByPath.Add(path, item);
                }
            }

            var parameters = new Dictionary<int, List<ParamValueEx>>();
            // Runs inside the tt_ObjectIds scope created below, so the object table exists on
            // every iteration.
            Action withParamIds = () =>
            {
                foreach (KeyValuePair<string, SortedSet<int>> pair in defsByPath)
                {
                    // A new tt_QueryParamDefsIds is built for each path and lives only while that
                    // path's reads run.
                    WithTableParams(() =>
                    {
                        // AdaptedCommand serves as the command factory for both readers.
                        getVParametersLim(AdaptedCommand, pair.Key, parameters);
                        getHParametersLim(AdaptedCommand, pair.Key, parameters);
                    }, new TableParam("tt_QueryParamDefsIds", new[] { "idParamDef int NOT NULL" }, new IntSeqDataReader(pair.Value), true));
                }
            };
            // The object ids are loaded once and shared by all path groups.
            WithTableParams(withParamIds, new TableParam("tt_ObjectIds", new[] { "idObject int NOT NULL" }, new IntSeqDataReader(objectIds), true));
            
            return parameters;
        }

        /// <summary>
        /// Like the path-grouped overload, but the definition ids apply to the listed objects
        /// themselves, and the results are plain ParamValue lists.
        /// </summary>
        public Dictionary<int, List<ParamValue>> GetObjectsParameters(IEnumerable<int> objectIds, IEnumerable<int> paramDefsIds)
        {
            return FromNativeConnection(dbcon =>
            {
                var parameters = new Dictionary<int, List<ParamValue>>();
                // The outer scope creates tt_QueryParamDefsIds and the inner one tt_ObjectIds, so
                // both tables exist while the two readers run.
                dbcon.WithTableParams(() => dbcon.WithTableParams(() =>
                {
                    getVParametersLim(dbcon.CommandInfo, parameters);
                    getHParametersLim(dbcon.CommandInfo, parameters);
                }, new TableParam("tt_ObjectIds", new[] { "idObject int NOT NULL" }, new IntSeqDataReader(objectIds), true)),
                new TableParam("tt_QueryParamDefsIds", new[] { "idParamDef int NOT NULL" }, new IntSeqDataReader(paramDefsIds), true));
                return parameters;
            });
        }

        /// <summary>
        /// Typed-table reader filtered by both temporary tables through IN subqueries. Values
        /// belong to the listed objects directly.
        /// </summary>
        private void getVParametersLim(DMakeDbCommandInfo makeCommand, Dictionary<int, List<ParamValue>> paramValues)
        {
            const string sql = @"SELECT idParamDef, Value, Comment, idObject FROM {0} 
                 WHERE idObject IN (select idObject from 
                    --/*ms
                    #tt_ObjectIds --*/

                    /*pg
                    tt_ObjectIds --*/

                ) AND idParamDef IN 
                (select idParamDef from     
                    --/*ms
                    #tt_QueryParamDefsIds --*/

                    /*pg
                    tt_QueryParamDefsIds --*/

                 )";
            // Shared across the three tables; loadParamDefs later fills in Name and Caption.
            var paramDefs = new Dictionary<int, ParamDef2>();
            foreach (var tableName in new[] { "Parameters_STR", "Parameters_INT", "Parameters_DBL" })
            {
                string queryText = sql.With(tableName);
                using (var command = makeCommand(queryText))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        ParamDef2 pd;
                        int paramDefId = reader.GetInt32(0);
                        if (!paramDefs.TryGetValue(paramDefId, out pd))
                        {
                            paramDefs.Add(paramDefId, pd = new ParamDef2());
                        }
                        List<ParamValue> lPV;
                        var objectId = reader.GetInt32(3);
                        // A key appears only for objects with at least one matching row.
                        if (!paramValues.TryGetValue(objectId, out lPV))
                        {
                            paramValues.Add(objectId, lPV = new List<ParamValue>());
                        }

                        lPV.Add(new ParamValue
                        {
                            ParamDef = pd,
                            Value = reader.IsDBNull(1) ? null : reader.GetValue(1),
                            Comment = reader.IsDBNull(2) ? null : reader.GetString(2),
                        });
                    }
                // Reloads every definition collected so far, after each table.
                loadParamDefs(paramDefs);
            }
        }

        /// <summary>
        /// Reads every typed-table value of the objects in tt_ObjectIds, with no filter on
        /// definitions.
        /// </summary>
        private void getVParameters(DMakeDbCommandInfo makeCommand, Dictionary<int, List<ParamValue>> paramValues)
        {
            // Only tt_ObjectIds is referenced, so this runs inside the single-table scope of
            // GetObjectsParameters(objectIds).
            const string sql = @"
SELECT idParamDef, Value, Comment, idObject 
    FROM {0} 
    WHERE idObject IN (select idObject from 

    --/*ms
    #tt_ObjectIds --*/

    /*pg
    tt_ObjectIds --*/

)";
            // One shared instance per definition id, filled later by loadParamDefs.
            var paramDefs = new Dictionary<int, ParamDef2>();
            foreach (var tableName in new[] { "Parameters_STR", "Parameters_INT", "Parameters_DBL" })
            {
                string queryText = sql.With(tableName);
                using (var command = makeCommand(queryText))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        ParamDef2 pd;
                        int paramDefId = reader.GetInt32(0);
                        if (!paramDefs.TryGetValue(paramDefId, out pd))
                        {
                            paramDefs.Add(paramDefId, pd = new ParamDef2());
                        }
                        List<ParamValue> lPV;
                        var objectId = reader.GetInt32(3);
                        if (!paramValues.TryGetValue(objectId, out lPV))
                        {
                            paramValues.Add(objectId, lPV = new List<ParamValue>());
                        }

                        lPV.Add(new ParamValue
                        {
                            ParamDef = pd,
                            Value = reader.IsDBNull(1) ? null : reader.GetValue(1),
                            Comment = reader.IsDBNull(2) ? null : reader.GetString(2),
                        });
                    }
                // Runs after each table, reloading every definition collected so far.
                loadParamDefs(paramDefs);
            }
        }

        /// <summary>
        /// Column-based reader for one table, limited to definitions in tt_QueryParamDefsIds and
        /// objects in tt_ObjectIds, with no path.
        /// </summary>
        private void getHParametersLim(DMakeDbCommandInfo makeCommand, int idParamTable, string strParamTable, Dictionary<int, List<ParamValue>> paramValues)
        {
            const string query = @"

SELECT idParamDef, Name, Caption FROM ParamDefs WHERE idParamTable = {0} AND idParamDef IN (

    select idParamDef from 

        --/*ms
        #tt_QueryParamDefsIds --*/

        /*pg
        tt_QueryParamDefsIds --*/

)";

            var sql = string.Format(query, idParamTable);
            var paramDefsById = new Dictionary<int, ParamDef2>();
            // Case-insensitive; a duplicate id or name makes Add throw.
            var paramDefsByName = new Dictionary<string, ParamDef2>(StringComparer.InvariantCultureIgnoreCase);
            using (var cmd = makeCommand(sql))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var paramDef = new ParamDef2 { Id = reader.GetInt32(0), Name = reader.GetString(1), Caption = reader.GetString(2) };
                    paramDefsById.Add(reader.GetInt32(0), paramDef);
                    paramDefsByName.Add(reader.GetString(1), paramDef);
                }
            // The same list drives both the generated columns and the read loop, which keeps their
            // positions aligned.
            var paramDefs = paramDefsById.Values.Select(pd => pd.Name).ToList();
            // Skipped when no definition of this table was requested.
            if (paramDefs.Any())
            {
                const string qFormat = @"
SELECT idObject, {0} FROM {1} WHERE idObject IN (

    select idObject from 

        --/*ms
        #tt_ObjectIds --*/

        /*pg
        tt_ObjectIds --*/

)";

                // Three columns per definition: value, comment, defined flag.
                string sqlParamStr = paramDefs.Select(str => "{0}, {1}, {2}".With(HParam.MakeParamName(str), HParam.MakeComment(str), HParam.MakeDefined(str))).JoinWithComma();
                var queryText = qFormat.With(sqlParamStr, strParamTable);
                
                using (var command = makeCommand(queryText))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        List<ParamValue> lPV;
                        // An object with a row in this table gets a list even if none of its flags
                        // are set.
                        var objectId = reader.GetInt32(0);
                        if (!paramValues.TryGetValue(objectId, out lPV))
                        {
                            paramValues.Add(objectId, lPV = new List<ParamValue>());
                        }
                        for (int i = 0; i < paramDefs.Count; i++)
                        {
                            // Triple i occupies columns 1+3i to 3+3i.
                            var j = 1 + i * 3;
                            // A value is added only when the defined flag of the triple is true.
                            if (reader.GetBoolean(j + 2))
                                lPV.Add(new ParamValue
                                {
                                    ParamDef = paramDefsByName[paramDefs[i]],
                                    Value = reader.IsDBNull(j) ? null : reader.GetValue(j),
                                    Comment = reader.IsDBNull(j + 1) ? null : reader.GetString(j + 1),
                                });
                        }
                    }
            }
        }

        /// <summary>
        /// The table list is read in full before any per-table query runs.
        /// </summary>
        private void getHParametersLim(DMakeDbCommandInfo makeCommand, Dictionary<int, List<ParamValue>> paramValues)
        {
            var tables = "SELECT idParamTable, TableName FROM ParamTables".ToEnumerable(makeCommand, row => Tuple.Create(row.GetInt32(0), row.GetString(1))).ToList();
            foreach (var table in tables)
            {
                getHParametersLim(makeCommand, table.Item1, table.Item2, paramValues);
            }
        }

        /// <summary>
        /// Unfiltered column-based reader across every table listed in ParamTables.
        /// </summary>
        private void getHParameters(DMakeDbCommandInfo makeCommand, Dictionary<int, List<ParamValue>> paramValues)
        {
            var tables = "SELECT idParamTable, TableName FROM ParamTables".ToEnumerable(makeCommand, row => Tuple.Create(row.GetInt32(0), row.GetString(1))).ToList();
            foreach (var table in tables)
            {
                getHParameters(makeCommand, table.Item1, table.Item2, paramValues);
            }
        }

        /// <summary>
        /// Reads all definitions of one table and every defined value they have for the objects in
        /// tt_ObjectIds.
        /// </summary>
        private void getHParameters(DMakeDbCommandInfo makeCommand, int idParamTable, string strParamTable, Dictionary<int, List<ParamValue>> paramValues)
        {
            const string query = "SELECT idParamDef, Name, Caption FROM ParamDefs WHERE idParamTable = {0}";
            var sql = string.Format(query, idParamTable);
            var paramDefsById = new Dictionary<int, ParamDef2>();
            var paramDefsByName = new Dictionary<string, ParamDef2>(StringComparer.InvariantCultureIgnoreCase);
            using (var cmd = makeCommand(sql))
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                {
                    var paramDef = new ParamDef2 { Id = reader.GetInt32(0), Name = reader.GetString(1), Caption = reader.GetString(2) };
                    paramDefsById.Add(reader.GetInt32(0), paramDef);
                    paramDefsByName.Add(reader.GetString(1), paramDef);
                }
            // Column order follows this list when the query is built and when it is read.
            var paramDefs = paramDefsById.Values.Select(pd => pd.Name).ToList();
            // A table with no definitions is skipped.
            if (paramDefs.Any())
            {
                const string qFormat = @"
SELECT idObject, {0} FROM {1} WHERE idObject IN (
    select idObject from 

        --/*ms
        #tt_ObjectIds --*/

        /*pg
        tt_ObjectIds --*/

)";

                string sqlParamStr = paramDefs.Select(str => "{0}, {1}, {2}".With(HParam.MakeParamName(str), HParam.MakeComment(str), HParam.MakeDefined(str))).JoinWithComma();
                var queryText = qFormat.With(sqlParamStr, strParamTable);

                using (var command = makeCommand(queryText))
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                    {
                        List<ParamValue> lPV;
                        var objectId = reader.GetInt32(0);
                        if (!paramValues.TryGetValue(objectId, out lPV))
                        {
                            paramValues.Add(objectId, lPV = new List<ParamValue>());
                        }
                        for (int i = 0; i < paramDefs.Count; i++)
                        {
                            // Triple i starts at column 1+3i: value, then comment, then defined
                            // flag.
                            var j = 1 + i * 3;
                            // Columns whose flag is false add nothing.
                            if (reader.GetBoolean(j + 2))
                                lPV.Add(new ParamValue
                                {
                                    ParamDef = paramDefsByName[paramDefs[i]],
                                    Value = reader.IsDBNull(j) ? null : reader.GetValue(j),
                                    Comment = reader.IsDBNull(j + 1) ? null : reader.GetString(j + 1),
                                });
                        }
                    }
            }
        }
    }
}
