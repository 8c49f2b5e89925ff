#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

#endregion

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {

        #region queries to the object tree
        /// <summary>
        /// Children of a classifier
        /// </summary>
        private static readonly Func<dynamic, int, dynamic> ObjectChildrenQuery =
            (t, clsId) => t.Where(idClassifier: clsId);

        /// <summary>
        /// Parents of a classifier
        /// </summary>
        private static readonly Func<dynamic, int, dynamic> ObjectParentsQuery =
            (t, clsId) => t.Where(idFileClassifier: clsId);

        /// <summary>
        /// Query parameter name and value
        /// </summary>
        private static readonly Func<object, int, IEnumerable<object>> QueryParameter =
            (p, i) => new object[] { "p" + i.ToString(), p };
        #endregion

        #region system parameters
        /// <summary>
        /// System parameter by id
        /// </summary>
        private static readonly Func<int, SysParamDef> SysParamById =
            nParamId =>
                SystemParameters.Instance.Params.FirstOrDefault(p => p.Id == nParamId) ?? new SysParamDef();
        #endregion

        #region row readers
        /// <summary>
        /// Object to object link from a data record
        /// </summary>
        private static readonly Func<IDataRecord, ObjectToObjectLink> ReadObjectLink =
            row => new ObjectToObjectLink
            {
                ObjectId1 = row.GetInt32(0),
                ObjectId2 = row.GetInt32(1),
                RelationTypeId = row.GetInt32(2)
            };

        /// <summary>
        /// Relation type from a row
        /// </summary>
        private static readonly Func<dynamic, ObjectRelationType> ReadRelationTypeFirst =
            row => new ObjectRelationType(row);

        /// <summary>
        /// Relation type from a row
        /// </summary>
        private static readonly Func<dynamic, ObjectRelationType> ReadRelationTypeSecond =
            row => new ObjectRelationType(row);

        /// <summary>
        /// Object category from a data record
        /// </summary>
        private static readonly Func<IDataRecord, ObjectCategory> ReadObjectCategory =
            row => new ObjectCategory(
                row.GetString(0),
                row.GetString(1),
                row.IsDBNull(2) ? "" : row.GetString(2),
                (short)(row.IsDBNull(3) ? 0 : row.GetInt16(3)),
                row.IsDBNull(4) ? "" : row.GetString(4));
        #endregion

        #region default parameters
        /// <summary>
        /// Join of parameter definitions, default parameters and object categories
        /// </summary>
        private static readonly Func<dynamic, dynamic> ParametersDefaultQuery =
            db => db.ParamDefs().idParamDef.idParamDef.ParametersDefault().idObjectCategory.idObjectCategory.ObjectCategories();

        /// <summary>
        /// Default parameter entry keyed by category name
        /// </summary>
        private static readonly Func<dynamic, dynamic, dynamic, Tuple<string, ParameterDefault>> ParameterDefaultEntry =
            (pd, def, oc) => new Tuple<string, ParameterDefault>(
                oc.Name,
                new ParameterDefault(pd.Name, def.Value, def.Comment ?? string.Empty));
        #endregion
    }
}
