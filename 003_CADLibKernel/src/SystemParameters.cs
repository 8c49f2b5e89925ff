/*
 * Builds a fixed catalogue of built-in parameters keyed by negative ids and answers range
 * questions about those ids. The constructor makes each definition with a local factory, then
 * indexes them all by Id into one dictionary read by the indexer and Params. Join clauses are
 * lambdas that, given the main table info, a join alias and a linked-object flag, produce SQL text
 * joining the main table, or the ORO alias, to a lookup table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NExtensions;

namespace CADLibKernel
{
    public class SystemParameters
    {
        /// <summary>
        /// Codes stored in SysParamDef.DataType; inside this class the name String means the
        /// constant 4, not System.String.
        /// </summary>
        private const int Integer = 2;
        private const int Real = 3;
        private const int String = 4;

        /// <summary>
        /// Shared catalogue; the public constructor still lets callers build separate instances,
        /// each with its own dictionary.
        /// </summary>
        public static readonly SystemParameters Instance = new SystemParameters();

        private readonly Dictionary<int, SysParamDef> mParams;

        public SystemParameters()
        {
            SysParamDef GetSysParamName(int val) => new SysParamDef
            {
                Id = val, CanBeChangedByFolder = true, DataType = String,
                Name = "SYS_OBJECT_NAME", Caption = CADLibraryBase.SYS_NAME_CAPTION,
                DbColumnName = "Name"
            };
            // Unlike the other joins, this one also sets DbJoinTable and joins on the category id
            // column named by the main table info, without parentheses; e.g. with main alias O,
            // join alias C and column idCat it yields "O.idCat = C.idCat".
            SysParamDef GetSysParamCategory(int val) => new SysParamDef
            {
                Id = val, CanBeChangedByFolder = true, DataType = String,
                Name = "SYS_OBJECT_CATEGORY", Caption = CADLibraryBase.SYS_CATEGORY_CAPTION,
                DbTableName = main => main.CategoryTableName, DbColumnName = "Caption",
                DbJoinTable = main => main.CategoryTableName,
                DbJoinClause = (main, alias, lop) =>
                    $"{GetMainTableAlias(main, lop)}.{main.IdCategoryColumnName} = {alias}.{main.IdCategoryColumnName}"
            };
            SysParamDef GetSysParamUser(int val) => new SysParamDef
            {
                Id = val, DataType = String,
                Name = "SYS_OBJECT_USER", Caption = CADLibraryBase.SYS_USER_CAPTION,
                DbTableName = _ => "SysUsers", DbColumnName = "Name",
                DbJoinClause = (main, alias, lop) =>
                    $"({GetMainTableAlias(main, lop)}.idSysUser = {alias}.idSysUser)"
            };
            // Modified and its short-date variant read the same ModifiedDate column and differ
            // only in id, name and caption; DataType stays String while IsDateTimeType marks the
            // value as a date.
            SysParamDef GetSysParamModified(int val) => new SysParamDef
            {
                Id = val, DataType = String,
                Name = "SYS_OBJECT_MODIFIED", Caption = CADLibraryBase.SYS_MODIFIED_CAPTION,
                DbColumnName = "ModifiedDate", IsDateTimeType = true
            };
            SysParamDef GetSysParamModifiedShort(int val) => new SysParamDef
            {
                Id = val, DataType = String,
                Name = "SYS_OBJECT_MODIFIED_SHORTDATE", Caption = CADLibraryBase.SYS_MODIFIED_SHORTDATE_CAPTION,
                DbColumnName = "ModifiedDate", IsDateTimeType = true
            };
            SysParamDef GetSysParamStateCaption(int val) => new SysParamDef
            {
                Id = val, DataType = String,
                Name = "SYS_OBJECT_STATUS", Caption = CADLibraryBase.SYS_STATUS_CAPTION,
                DbTableName = _ => "SysStatuses", DbColumnName = "Caption",
                DbJoinClause = (main, alias, lop) =>
                    $"({GetMainTableAlias(main, lop)}.idSysStatus = {alias}.idSysStatus)"
            };
            SysParamDef GetSysParamLocalIndex(int val) => new SysParamDef
            {
                Id = val, DataType = Integer,
                Name = "SYS_ELEMENT_INDEX", Caption = CADLibraryBase.SYS_ELEMENT_INDEX_CAPTION,
                DbColumnName = "idElementLocal"
            };

            SysParamDef GetSysParamFileName(int val) => new SysParamDef
            {
                Id = val, DataType = String,
                Name = "SYS_FILE_NAME", Caption = CADLibraryBase.SYS_FILE_NAME_CAPTION,
                DbColumnName = "FileName"
            };
            SysParamDef GetSysParamFileType(int val) => new SysParamDef
            {
                Id = val, DataType = String,
                Name = "SYS_FILE_TYPE", Caption = CADLibraryBase.SYS_FILE_TYPE_CAPTION,
                DbTableName = _ => "FileTypes", DbColumnName = "Caption",
                DbJoinClause = (main, alias, lop) =>
                    $"({GetMainTableAlias(main, lop)}.idFileType = {alias}.idFileType)"
            };
            // Takes its table from the main table info like the object category, but joins on
            // idFileCategory and sets no DbJoinTable.
            SysParamDef GetSysParamFileCategory(int val) => new SysParamDef
            {
                Id = val, DataType = String,
                Name = "SYS_FILE_CATEGORY", Caption = CADLibraryBase.SYS_FILE_CATEGORY_CAPTION,
                DbTableName = main => main.CategoryTableName, DbColumnName = "Caption",
                DbJoinClause = (main, alias, lop) =>
                    $"({GetMainTableAlias(main, lop)}.idFileCategory = {alias}.idFileCategory)"
            };
            SysParamDef GetSysParamFileModified(int val) => new SysParamDef()
            {
                Id = val, DataType = String,
                Name = "SYS_FILE_MODIFIED", Caption = CADLibraryBase.SYS_FILE_MODIFIED_CAPTION,
                DbColumnName = "ModifiedDate", IsDateTimeType = true
            };
            SysParamDef GetSysParamFileUid(int val) => new SysParamDef()
            {
                Id = val, DataType = String,
                Name = "SYS_FILE_UID", Caption = CADLibraryBase.SYS_FILE_UID_CAPTION,
                DbColumnName = "UID"
            };

            // Ids are negative; object ones run -1 to -6 plus -41, file ones -10 to -14.
            // ToDictionary throws if two definitions share an Id, so a new entry needs an unused
            // id.
            mParams = new List<SysParamDef>
            {
                GetSysParamName(-1),
                GetSysParamCategory(-2),
                GetSysParamUser(-3),
                GetSysParamModified(-4),
                GetSysParamModifiedShort(-41),
                GetSysParamStateCaption(-5),
                GetSysParamLocalIndex(-6),
                GetSysParamFileName(-10),
                GetSysParamFileType(-11),
                GetSysParamFileCategory(-12),
                GetSysParamFileModified(-13),
                GetSysParamFileUid(-14),
            }.ToDictionary(param => param.Id);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id not in the catalogue, including any positive id.
        /// </summary>
        public SysParamDef this[int nParamId] => mParams[nParamId];

        public IEnumerable<SysParamDef> Params => mParams.Values;

        /// <summary>
        /// Checks only the sign, so a negative id missing from the catalogue still returns true.
        /// </summary>
        public static bool IsSystemParameter(int nParamId) => nParamId < 0;
        /// <summary>
        /// Covers -6 to -1, so for the short-date id -41 it returns false.
        /// </summary>
        public static bool IsObjectParameter(int nParamId) => nParamId >= -6 && nParamId <= -1;
        public static bool IsFileParameter(int nParamId) => nParamId >= -14 && nParamId <= -10;
        /// <summary>
        /// True for the object name id -1 and the file name id -10.
        /// </summary>
        public static bool IsNameParameter(idParamDef nParamId) => nParamId.Value == -1 || nParamId.Value == -10;
        /// <summary>
        /// Matches -4 and -13 only, not -41.
        /// </summary>
        public static bool IsDateParameter(idParamDef nParamId) => nParamId.Value == -4 || nParamId.Value == -13;
        /// <summary>
        /// Selects the alias the join clauses put on the main-table side: "ORO" when the
        /// linked-object flag converts to true, otherwise the main table's own alias.
        /// </summary>
        private static string GetMainTableAlias(MainTableInfo main, IsLinkedObjectParam lop) => lop ? "ORO" : main.TableAlias;
    }
}
