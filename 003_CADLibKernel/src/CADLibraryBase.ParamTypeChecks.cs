/*
 * Maps parameter definitions to the tables that hold their values and builds SQL text for reading
 * and filtering those values. Type-code checks decide whether a parameter's values live in the
 * integer, real or string value table. DoGetParamValuesTable joins a definition to its own table
 * when it has one and falls back to the shared table for its type. makeDirectWhere escapes a value
 * and turns a condition into a comparison, an IN list or a case-insensitive LIKE clause, and uses
 * getPredInCondition to build the IN list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LightweightDataAccess;
using FLib;
using NExtensions;


namespace CADLibKernel
{
    // this class contains library structures that are bound to a concrete database
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// The caller's filter narrows ParamDefs. The left join keeps definitions that have no
        /// ParamTables row; for those, pt.idParamTable is null, so an ExtendedParameter is built
        /// over the shared value table chosen from the definition's type.
        /// </summary>
        Models.Parameter DoGetParamValuesTable(Func<dynamic, object> whereParamDefs, bool bCommentMode = false)
        {
            return CurrentDbContext.QuerySingleOrDefault<Models.Parameter>(
                        db => whereParamDefs(db.ParamDefs()).idParamTable.idParamTable.ParamTables(eJoin.Left),
                        (pd, pt) => (pt.idParamTable != null) ? 

                            (Models.Parameter)new Models.FastParameter(strTableName: pt.TableName, strColumnName: pd.Name, nDataType: pd.idType, 
                                        nParamDefId: pd.idParamDef, nParamTableId: pt.idParamTable, bCommentMode: bCommentMode)
                            : new Models.ExtendedParameter(strTableName: GetParamSrcTable((int)pd.idType),  nDataType: pd.idType,
                                        nParamDefId: pd.idParamDef, strParamName: pd.Name, bCommentMode: bCommentMode));
        }

        public static bool IsIntegerType(int nParamDefType)
        {
            // Only codes 2, 22 and 18 count as integer; every other code is not.
            return (nParamDefType == 2) || (nParamDefType == 22) || (nParamDefType == 18);
        }

        public static bool IsRealType(int nParamDefType)
        {
            return (nParamDefType == 3) || (nParamDefType == 23) || (nParamDefType == 19);
        }

        public static bool IsNumericType(int nParamDefType)
        {
            return IsIntegerType(nParamDefType) || IsRealType(nParamDefType);
        }

        /// <summary>
        /// For example, type 19 fails the integer check, passes the real check and gives
        /// Parameters_DBL. Any code in neither set, including unknown ones, falls through to
        /// Parameters_STR.
        /// </summary>
        public static string GetParamSrcTable(int nParamDefType)
        {
            if (IsIntegerType(nParamDefType))
                return "Parameters_INT";

            if (IsRealType(nParamDefType))
                return "Parameters_DBL";

            return "Parameters_STR";
        }


        /// <summary>
        /// The left join keeps every requested object, even one with no matching string value; that
        /// row reads DBNull and maps to null. If an object has more than one matching value row, it
        /// produces a duplicate key, and ToDictionary throws.
        /// </summary>
        public Dictionary<int, string> GetObjectStringParamValues(string strParamName, IEnumerable<int> objectIds)
        {
            return 
           
 @"
SELECT O.idObject, PS.Value from Objects O 
    LEFT JOIN Parameters_STR PS ON O.idObject = PS.idObject AND 
        PS.idParamDef IN (SELECT idParamDef FROM ParamDefs PD WHERE PD.Name = ?)	
    WHERE O.idObject IN ({0})
".With(objectIds.JoinWithComma(true)).ToEnumerable(new DMakeDbParamCommandInfo(Command),
                           row => TupleExtensions.Tuple(row.GetInt32(0), row.IsDBNull(1) ? null : row.GetString(1)),
                           new[] { "@ParamName",  strParamName }).ToDictionary(t => t.Item1,  t => t.Item2);
        }


        protected int GetParamDefType(int p)
        {
            // The long result is narrowed to int.
            return (int)SelectSingleLong("select idType from ParamDefs where idParamDef=" + p.ToString());
        }

        static string makeDirectWhere(string strTableAlias, string strColumnName, Either<string, bool> condition, string strValue)
        {

             
            // Doubling single quotes keeps the value inside the quoted literal it is placed in.
            strValue = strValue.Replace("'", "''");

            // A string condition is used as the operator. A bool condition picks LIKE when true
            // and NOT LIKE when false. Both the column and the value are uppercased so the match
            // ignores case.
            if (condition.IsFirst)
            {
                if (condition.FirstOrError == PRED_IN)
                    return "{0}.{1} IN ( {2} )".With(strTableAlias, strColumnName, getPredInCondition(strValue));
                else
                    return "{0}.{1} {2} '{3}'".With(strTableAlias, strColumnName, condition.FirstOrError, strValue);
            }
            else
            {
                //OK again sqlite!!!!! no ilike !!!!!
                return "UPPER ({0}.{1}) {2} LIKE '{3}'".With(strTableAlias, strColumnName,
                    condition.SecondOrError ? string.Empty : "NOT", strValue.ToUpper());
            }
        }

        private static string getPredInCondition(string strValue)
        {
            bool bNumeric = true;
            // For example, "1,5;2|||x" becomes "1.5, 2|||x", which splits into "1.5, 2" and "x".
            // Each piece goes through Quote, and the pieces are joined with commas.
            string sValue = strValue.Replace(",", ".").Replace(";", ", ");
            string[] values = sValue.Split(new string[] { "|||" }, StringSplitOptions.None);
           

            string predInValue = "";

            foreach (var v in values)
            {
                if (predInValue.Length > 0)
                    predInValue += ",";
                predInValue += bNumeric ? v.Quote('\'') : (v != String.Empty ? v : "null");
            }
            return predInValue;
        }
    }
}
