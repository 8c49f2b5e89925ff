using FLib;
using LightweightDataAccess;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CADLibKernel.DataExchangeUnit
{
    // The other half of CsvImportBuild: the steps that write to the library.
    internal partial class CsvImportBuild
    {
        // Value columns of a parameter row: the text as it is, and its integer and real readings
        // (null when the text is not a number; a comma is read as the decimal point).
        private const string VALUE_COLUMNS = @"C.Value,
    --/*ms
    try_cast(C.Value as int), try_cast(replace(C.Value, ',', '.') as float) --*/
    /*pg
    case when C.Value ~ '^\s*[-+]?[0-9]+\s*$' then cast(C.Value as int) end,
    case when replace(C.Value, ',', '.') ~ '^\s*[-+]?([0-9]+[.]?[0-9]*|[.][0-9]+)([eE][-+]?[0-9]+)?\s*$' then cast(replace(C.Value, ',', '.') as float) end --*/
    ";

        /// <summary>
        /// Header names that are not yet parameters of the library are created as string
        /// parameters, captioned from the caption line. System parameter names are skipped.
        /// </summary>
        private void CreateMissingParamDefs()
        {
            DEPENDS(LoadHeader);
            var existing = dbContext.QuerySet(db => db.ParamDefs, pd => (string)pd.Name, rows => new HashSet<string>(rows, StringComparer.CurrentCultureIgnoreCase));
            existing.UnionWith(SystemParameters.Instance.Params.Select(p => p.Name));
            var missing = paramHeader.Values.Where(ph => existing.Add(ph.Name)).ToArray();
            if (CONDITION(() => missing.Any()))
            {
                overall("Создание параметров");
                CADLibraryBase.UpdateParamDefs(dbContext, new IntSeqDataReader(Empty<int>.Seq),
                    new TupleSeqDataReader(11, missing.Select(ph => new object[] { 1, (string)ph.Name, (string)ph.Caption, -1, (short)0, null, null, null, null, -1, 1 })),
                    TupleSeqDataReader.Empty(4), TupleSeqDataReader.Empty(4), TupleSeqDataReader.Empty(2), false, false, false);
            }
        }

        /// <summary>
        /// Writes the row values of object paths into the copies: a path names the subobject at that
        /// place under each new root ("1" is the root itself); paths the template lacks are skipped.
        /// </summary>
        private void UpdateParamValues()
        {
            overall("Запись значений параметров");
            DataExtensions.NonQuery(string.Format(@"
insert into {0}tt_ParamUpdate2 (idObject, idParamDef, idType, Value_STR, Value_INT, Value_DBL, SetValue, Comment, SetComment)
select coalesce(S.id_copy, C.id_obj_copy_root), C.idParamDef, coalesce(PD.idType, 1), {1}, '1', null, '0'
    from {0}tt_CsvParam C
    left join {0}tt_Subobject S on S.id_copy_root = C.id_obj_copy_root and S.path = C.path
    left join ParamDefs PD on PD.idParamDef = C.idParamDef
    where C.is_node_param = 0 and (C.path = '1' or S.id_copy is not null)
", tempTablePrefix, VALUE_COLUMNS).AdaptSyntax(dbContext.ServerType), new DMakeDbCommandInfo(dbContext.Command));
            dbContext.SP(DataExtensions.DefaultTimeout).spSetObjectParameterMOMP(input_table_name: dbContext.TempTableName("tt_ParamUpdate2", false), input_delete_name: dbContext.TempTableName("tt_ParamDelete2", false));
        }

        /// <summary>
        /// Gives each new root its own parametric file: the template's graphics XML with the values of
        /// the node columns of its row, named after the part type, else the object name.
        /// </summary>
        private void CreateParametricGraphics()
        {
            DEPENDS(UpdateParamValues, GetPartTypeParameter);
            if (CONDITION(() => xmlTemplate != null))
            {
                overall("Создание параметрической графики");
                var paramNames = ParamDefs.GroupBy(pd => pd.Value.Value).ToDictionary(g => g.Key, g => g.First().Key);
                var partType = idPartType == null ? "null"
                    : isPartTypeVertical ? string.Format("(select max(P.Value) from {0} P where P.idObject = R.id_copy and P.idParamDef = {1})", partTypeTableName, idPartType.Value.Value)
                    : string.Format("(select max(P.\"{0}\") from {1} P where P.idObject = R.id_copy)", PART_TYPE_NAME, partTypeTableName);
                var parms = DataExtensions.ToEnumerable(string.Format(@"
select R.id_copy, C.level, C.elem_ord, C.idParamDef, C.Value, {1}, O.Name
    from {0}tt_RootObject R
    inner join Objects O on O.idObject = R.id_copy
    left join {0}tt_CsvParam C on C.id_obj_copy_root = R.id_copy and C.is_node_param = 1
    order by R.id_copy", tempTablePrefix, partType).AdaptSyntax(dbContext.ServerType), new DMakeDbCommandInfo(dbContext.Command),
                    row => new CsvParamRow
                    {
                        idObjectRoot = row.GetInt32(0),
                        Level = row.IsDBNull(1) ? 0 : row.GetInt32(1),
                        ElemOrd = row.IsDBNull(2) ? 0 : row.GetInt32(2),
                        idParamDef = row.IsDBNull(3) ? 0 : row.GetInt32(3),
                        ParamValue = row.IsDBNull(4) ? null : row.GetString(4),
                        ParamName = row.IsDBNull(3) ? null : paramNames[row.GetInt32(3)],
                        PartType = row.IsDBNull(5) ? null : Convert.ToString(row.GetValue(5)),
                        ObjectName = row.IsDBNull(6) ? null : row.GetString(6),
                    }).ToArray();

                long idFileLast = 0;
                dbContext.SPOut(true, DataExtensions.DefaultTimeout).spGetNextFilesId(nCount: newRootCount).id.Out(ref idFileLast);
                dbContext.WithTableParams(() => DataExtensions.NonQuery(string.Format(@"
insert into Files (idFile, FileName, idFileType, idFileCategory, Data)
    select T.idFile, T.FileName, F.idFileType, F.idFileCategory, T.Data
    from {0}tt_File T
    cross join (select max(F.idFileType) idFileType, max(F.idFileCategory) idFileCategory
        from Files F
        inner join ObjectFiles fo on fo.idFile = F.idFile
        inner join FileCategories fc on fc.idFileCategory = F.idFileCategory
        where fo.idObject = {1} and lower(fc.SysName) = lower('parametric')) F;
insert into ObjectFiles (idObject, idFile) select idObject, idFile from {0}tt_File;
", tempTablePrefix, templateObject.Value).AdaptSyntax(dbContext.ServerType), new DMakeDbCommandInfo(dbContext.Command)),
                    new TableParam("tt_File", new[] { "idObject int not null", "idFile int not null", dbContext.DeclVarchar("FileName", 255, false), dbContext.DeclBinary("Data", false) },
                        new TupleSeqDataReader(4, makeFileRows(new object[4], (int)(idFileLast - newRootCount + 1), parms)), true));
            }
        }

        /// <summary>
        /// Parameters mode: column 0 holds the key, the value of the parameter named in its header
        /// (SYS_OBJECT_NAME or a parameter of the library); a row sets its other columns on every
        /// object whose key value equals the row's key.
        /// </summary>
        private void CalculateObjectParameters()
        {
            overall("Запись значений параметров");
            ParamHeader key;
            if (!paramHeader.TryGetValue(0, out key) || !ParamDefs.ContainsKey(key.Name))
                return;
            var idKey = ParamDefs[key.Name].Value;
            var keyType = idKey < 0 ? 1 : dbContext.QuerySet(db => db.ParamDefs.Where(idParamDef: idKey), pd => (int?)pd.idType, rows => rows.FirstOrDefault()) ?? 1;
            var keyMatch = idKey < 0 ? "T.Name = K.Value"
                : string.Format("exists (select 1 from {0} P where P.idObject = T.idObject and P.idParamDef = {1} and cast(P.Value as varchar(448)) = K.Value)", CADLibraryBase.GetParamSrcTable(keyType), idKey);
            DataExtensions.NonQuery(string.Format(@"
insert into {0}tt_Input (idObject, idParamDef, idType, Value_STR, Value_INT, Value_DBL, SetValue, Comment, SetComment)
select T.idObject, C.idParamDef, coalesce(PD.idType, 1), {1}, '1', null, '0'
    from {0}tt_CsvParam C
    inner join {0}tt_CsvParam K on K.row = C.row and K.col = 1
    inner join Objects T on {2}
    left join ParamDefs PD on PD.idParamDef = C.idParamDef
    where C.col <> 1;
insert into {0}tt_Object (idObject, idParentObject)
    select O.idObject, O.idParentObject from Objects O where O.idObject in (select idObject from {0}tt_Input);
", tempTablePrefix, VALUE_COLUMNS, keyMatch).AdaptSyntax(dbContext.ServerType), new DMakeDbCommandInfo(dbContext.Command));
            dbContext.SP(DataExtensions.DefaultTimeout).spSetObjectParameterMOMP(input_table_name: dbContext.TempTableName("tt_Input", false), input_delete_name: dbContext.TempTableName("tt_Delete", false));

            if (CONDITION(() => options.UpdateCalculatedParameters))
            {
                overall("Обновление вычисляемых параметров");
                ObjectTreeQuery.WithObjectTreeQuery(library, dbContext, false, () => { }, CalculateObjectTree);
            }
        }

        // The new roots are the input of the object tree query; it loads their whole subtrees.
        private void PrepareObjectTree()
        {
            DataExtensions.NonQuery(string.Format("insert into {0}tt_Object (idObject, idParentObject) select id_copy, null from {0}tt_RootObject", tempTablePrefix).AdaptSyntax(dbContext.ServerType),
                new DMakeDbCommandInfo(dbContext.Command));
        }

        /// <summary>
        /// Recalculates the formulas that depend on the imported values and writes the changes back,
        /// through UpdateCalculatedParametersAction when the caller gives one.
        /// </summary>
        private void CalculateObjectTree(ObjectTreeQuery otq)
        {
            var changed = DataExtensions.ToEnumerable(string.Format("select idObject, idParamDef from {0}{1}", tempTablePrefix, mode == eCsvImportMode.DimType ? "tt_ParamUpdate2" : "tt_Input").AdaptSyntax(dbContext.ServerType),
                new DMakeDbCommandInfo(dbContext.Command), row => new ObjectTreeQuery.ParamKey(new idObject(row.GetInt32(0)), new idParamDef(row.GetInt32(1)))).ToArray();
            if (options.UpdateCalculatedParametersAction != null)
                options.UpdateCalculatedParametersAction(dbContext, otq, changed);
            else
            {
                otq.UpdateCalculatedParameterValues(changed, f => options.GetParamRefs(f),
                    (f, idObj, value) => options.EvaluateFormula(f, paramName => otq.GetObjectParameterValue(idObj, paramName), value));
                otq.WriteObjectParameters(dbContext);
            }
        }
    }
}
