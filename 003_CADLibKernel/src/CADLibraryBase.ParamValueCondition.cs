/*
 * Builds one SQL select over a parameter's table that returns, for each row, the object id, the
 * parameter definition id, the value cast to text, the integer or real value, and the comment.
 */
using System.Data.SqlClient;
using LightweightDataAccess;
using SyleVik;
using SylaLia;
using Ionic.Zip;
using System.Linq;

namespace CADLibKernel
{
  //#####################################################################################################################
  public partial class CADLibraryBase : IObjectTreeQuery
  {
    #region GetObjectAsRow

    private string GetParamValueCondition(dynamic pd, dynamic pt)
    {
      string cpName = HParam.MakeParamName(pd.Name);
      string cpValue = HParam.MakeComment(pd.Name);
      string where = null;
      // Integer types fill the fourth column and real types the fifth; any other type leaves both
      // null.
      if (IsIntegerType(pd.idType))
        where = "select idObject, " + (int)pd.idParamDef + 
        ", cast(" + cpName + " as {0}({1})), " + cpName + ", null, " + cpValue + " as Comment from " + pt.TableName;
      else if (IsRealType(pd.idType))
        where = "select idObject, " + (int)pd.idParamDef +
        ", cast(" + cpName + " as {0}({1})), null, " + cpName + ", " + cpValue + " as Comment from " + pt.TableName;
      else // string or (!!!) other types... 
        where = "select idObject, " + (int)pd.idParamDef +
        ", cast(" + cpName + " as {0}({1})), null, null, " + cpValue + " as Comment from " + pt.TableName;
      // The {0} and {1} placeholders take nvarchar or varchar, as the current database context
      // chooses, and the maximum string parameter length.
      return string.Format(where, CurrentDbContext.ChooseSqlSyntax("nvarchar", "varchar"), MAX_STR_PARAM_LENGTH);
    }
    #endregion
  }
}
