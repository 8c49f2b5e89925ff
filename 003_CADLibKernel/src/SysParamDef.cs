/*
 * Describes one parameter and how to read it from the database: source table, column, and an
 * optional join table and join clause. ToDictionary exposes only its id, name and caption.
 */
using System;
using System.Collections.Generic;

namespace CADLibKernel
{
    public class SysParamDef
    {
        public SysParamDef()
        {
            // Defaults the source table to the main table; definitions that read from another
            // table replace this lambda.
            DbTableName = main => main.TableName;
        }

        public int Id;
        public int DataType;
        public bool IsDateTimeType;
        public string Name;
        public string Caption;
        public Func<MainTableInfo, string> DbTableName;
        public string DbColumnName;
        public Func<MainTableInfo, string> DbJoinTable;
        public Func<MainTableInfo, string, IsLinkedObjectParam, string> DbJoinClause;
        public bool CanBeChangedByFolder;

        public Dictionary<string, object> ToDictionary() => new Dictionary<string, object>
        {
            {"idParamDef", Id},
            {nameof(Name), Name},
            {nameof(Caption), Caption},
        };
    }
}
