/*
 * Loads the user and system parameters of one classifier, builds each row into a caller-supplied
 * value and returns them merged in parameter order. File mode selects different query builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Dependency;
using SylaLia;
using SyleVik;
using System.Windows.Forms;
using CoSql;
using LightweightDataAccess;
using FLib;

namespace CADLibKernel
{
    /// <summary>Base class for CAD Library operations.</summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        public List<T> LoadClassifierFields<T>(int nClsId, bool bFileMode,
            Func<dynamic, dynamic, T> makeParam, Func<dynamic, T> makeSysParam)
        {
            // Index 1 picks the file-mode builders in cpWhere and cpFrom, 0 the default ones.
            var kType = bFileMode ? 1 : 0;

            // Each row keeps its ParamOrder so both lists can be merged after mapping.
            Func<dynamic, dynamic, ClsParam<T>> mkTuple = (cp, pd) =>
                new ClsParam<T> { Ordinal = cp.ParamOrder, UserParam = makeParam(cp, pd) };
            Func<dynamic, ClsParam<T>> mkTupleSys = cp =>
                new ClsParam<T> { Ordinal = cp.ParamOrder, UserParam = makeSysParam(cp) };

            using (var userParams = cpWhere[kType](cpFrom[kType, 0](
                CurrentDbContext.Table<ClsParam<T>>(mkTuple)), nClsId)
                .OrderBy(ParamOrder: true).idParamDef.idParamDef.ParamDefs().Go())
            {
                using (var sysParams = cpWhere[kType](cpFrom[kType, 1](
                    CurrentDbContext.Table<ClsParam<T>>(mkTupleSys)), nClsId)
                    .OrderBy(ParamOrder: true).Go())
                {
                    List<ClsParam<T>> R = Enumerable.ToList(Enumerable.Concat(userParams, sysParams));
                    // Concatenation puts all user rows first, so this sort interleaves them by
                    // Ordinal; OrderBy is stable, so user rows stay ahead on ties.
                    return R.OrderBy(p => p.Ordinal).Select(p => p.UserParam).ToList();
                }
            }
        }
    }
}
