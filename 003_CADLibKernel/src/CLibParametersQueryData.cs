/*
 * Builds one SQL query that returns the ids of objects, or of files when built for file data, that
 * have a value for any parameter in a set of classifier parameters. AddParameter asks the library
 * for each parameter's value-table description and groups the parameters by that table's name.
 * GenerateFilledParamsQuery then asks each group for one SELECT and joins them with UNION. A group
 * whose first parameter is a system parameter joins its tables to Objects; any other group selects
 * straight from its own table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Common;
using NExtensions;

namespace CADLibKernel
{
    internal class CLibParametersQueryData
    {
        /// <summary>
        /// Keyed by value-table name, so all parameters stored in one table produce a single
        /// subquery.
        /// </summary>
        private Dictionary<string, TableData> mTablesData = new Dictionary<string, TableData>();
        private bool mbFileData = false;
        public bool IsEmpty { get { return mTablesData.Count == 0; } }


        public CLibParametersQueryData(bool bFileData)
        {
            mbFileData = bFileData;
        }


        public void AddParameter(CLibClassifier.CLibParamDef paramDef, CADLibraryBase lib)
        {
            var ParamDef = lib.GetParamValuesTable(mbFileData, paramDef.mParamID, false);

            TableData curTable;
            if (mTablesData.ContainsKey(ParamDef.TableName))
                curTable = mTablesData[ParamDef.TableName];
            else
            {
                curTable = new TableData(mbFileData);
                mTablesData.Add(ParamDef.TableName, curTable);
            }

            mTablesData[ParamDef.TableName].AddParameter(new TableData.ParamInfo { ParamDef = ParamDef, clsParam = paramDef });

        }


        /// <summary>
        /// Example: parameters kept in tables A and B give "SELECT … FROM A WHERE … UNION SELECT …
        /// FROM B WHERE …".
        /// </summary>
        public string GenerateFilledParamsQuery()
        {
            return mTablesData.Select(table => table.Value.GenerateNullSubquery(table.Key))
                              .JoinWith(" UNION ");
        }

        class ValueData 
        {
            private int mType;
            private string strValueField;

            public int Type
            {
                get { return mType; }
            }

            public string Field
            {
                get { return strValueField; }
            }

            public ValueData(string strField, int nType)
            {
                mType = nType;
                strValueField = strField;
            }
        }

        class TableData
        {
            private bool mbFileData = false;
            
            private readonly List<ParamInfo> mParameters = new List<ParamInfo>();

            public TableData(bool bFileData)
            {
                mbFileData = bFileData;
            }

            public void AddParameter(ParamInfo p)
            {
                if (!mParameters.Contains(p))
                    mParameters.Add(p);
            }

            internal string GenerateNullSubquery(string strTableName)
            {
                var sb = new StringBuilder();

                // Only the first parameter's type is checked, so it decides the query form for the
                // whole group.
                if (mParameters.Any() && (mParameters.First().ParamDef is Models.SystemParameter))
                {
                    sb.AppendLine("SELECT O.idObject FROM Objects O");
                    // Each parameter gets an alias from its list position, PGC0, PGC1 and so on,
                    // so the level condition built below for position n refers to the same PGCn
                    // join.
                    mParameters.Select((p, pos) => " INNER JOIN {0} {1} ON {2}".With(p.ParamDef.TableName, "PGC" + pos,  p.ParamDef.MakeParamTableJoin(CADLibraryBase.MainTableInfo[mbFileData], "PGC" + pos, p.clsParam.IsLinkedObjectParam))).IterF(sb.AppendLine);
                    sb.Append(" WHERE ");
                    sb.AppendLine(mParameters.Select((param, pos) => param.ParamDef.GetLevelWhere("PGC" + pos)).JoinWithOr());
                } 
                else
                {
                    sb.AppendFormat("SELECT {0} FROM {1} WHERE ", mbFileData?"idFile":"idObject", strTableName);
                    // GetLevelWhere receives null because the table is queried directly, without
                    // an alias.
                    sb.AppendLine(mParameters.Select((param, pos) => param.ParamDef.GetLevelWhere(null)).JoinWithOr());
                }

                return sb.ToString();
            }

            internal class ParamInfo
            {
                public Models.Parameter ParamDef;
                public CLibClassifier.CLibParamDef clsParam;
            }
        }
    }
}
