/*
 * Writes the name and category of library objects to the database and copies each change onto the
 * in-memory object info. It also reads user names and distinct parameter values, and checks
 * whether a file may move to a category. All queries go through CurrentDbContext, which uses the
 * open transaction when there is one and the plain connection otherwise. Name changes all go
 * through UpdateObjectName, which also raises OnObjectNameChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NExtensions;
using LightweightDataAccess;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Returns true only when the procedure yields no row or a single null value. Any
        /// exception, including SingleOrDefault meeting several rows, is reported and gives false.
        /// </summary>
        protected bool FileCheckCatConstrain(int nFileID, int nCatId)
        {
            try
            {
                // We make sure that this file exists and belongs to any of the available file functions of that category
                using (var db = this.SP<int?>(row => (int?)row[0], 0).spCheckFileCatConstrain(idFile: nFileID, idFileNewCategory: nCatId))
                    return ((IEnumerable<int?>)db).SingleOrDefault() == null;
            }
            catch (Exception ex) { ReportError(ex); }
            return false;
        }

        /// <summary>
        /// Only SYS_NAME and SYS_CATEGORY are handled; any other parameter name returns false
        /// without touching the database.
        /// </summary>
        protected bool UpdateSysParameter(CLibObjectInfo Obj, string p, string value)
        {
            if (p == SYS_NAME)
                return UpdateObjectName(Obj, value.ToString(), true);
            else if (p == SYS_CATEGORY)
            {
                // One truncated timestamp is written to the row and to Obj, so the stored and
                // in-memory modified dates match.
                var modifiedDate = DateTime.UtcNow.DropMilliseconds();
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects
                .Update(idObjectCategory: mCatListByName[value].idCategory, ModifiedDate: modifiedDate)
                .Where(idObject: Obj.idObject);
                Obj.idObjectCategory = mCatListByName[value].idCategory;
                Obj.modifiedDate = modifiedDate;
                return true;
            }

            return false;
        }

        public bool UpdateObjectName(CLibObjectInfo Obj, string value, bool checkChanges=true)
        {
            // With checkChanges true and the name unchanged, it skips the write and the event.
            // With false, it always writes and raises the event.
            if (checkChanges && Obj.Name == value)
                return true;
            var modifiedDate = DateTime.UtcNow.DropMilliseconds(); 
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects
                .Update(Name: value, ModifiedDate: modifiedDate)
                .Where(idObject: Obj.idObject);
            Obj.Name = value;
            Obj.modifiedDate = modifiedDate;

            // Raised only after both the row and Obj hold the new name.
            if (OnObjectNameChanged != null)
                OnObjectNameChanged(this, Obj);

            return true;
        }

        /// <summary>
        /// Name updates go through UpdateObjectName, so each object gets its own timestamp and
        /// event. Category updates share one timestamp but issue one UPDATE per object. An empty
        /// list returns true in both cases.
        /// </summary>
        protected bool UpdateSysParameter(List<CLibObjectInfo> Objects, string strParam, string value)
        {
            if (strParam == SYS_NAME)
            {
                foreach (CLibObjectInfo Obj in Objects)
                    UpdateObjectName(Obj, value, true);

                return true;
            }
            else if (strParam == SYS_CATEGORY)
            {
                var modifiedDate = DateTime.UtcNow.DropMilliseconds();
                foreach (CLibObjectInfo Obj in Objects)
                {
                    CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects
                    .Update(idObjectCategory: mCatListByName[value].idCategory, ModifiedDate: modifiedDate)
                    .Where(idObject: Obj.idObject);
                    Obj.idObjectCategory = mCatListByName[value].idCategory;
                    Obj.modifiedDate = modifiedDate;
                }
                return true;
            }

            return false;
        }

        public string GetUserName(CLibObjectInfo obj)
        {
            return GetUserName(obj.idSysUser);

        }


        /// <summary>
        /// A non-null mTransaction takes precedence over mConnection.
        /// </summary>
        public DbContext CurrentDbContext => (DbContext)mTransaction ?? mConnection;

        public string GetUserName(int nUser)
        {
            // An unknown user or a null name gives String.Empty, never null.
            return CurrentDbContext.QuerySingleOrDefault<string>(db => db.SysUsers.Where(idSysUser: nUser)
                        , row => (string)row.Name)
                ?? String.Empty;
        }

        public List<string> GetParamValuesList(int nIdParamDef)
        {
            // Distinct is set, so a value shared by several rows appears once.
            var values = CurrentDbContext.QuerySet(db => db.ParamValues.Where(idParamDef: nIdParamDef)
                                      , row => (string)row.Value
                                      , rows => rows.ToList()
                                      , new QueryOptions { Distinct = true });
            return values;
        }

        public void AddParameterToObject(CLibObjectInfo mObjectNew, string paramName, string paramValue)
        {
            doTrans(_ =>
            {
                DoSetParameter(mObjectNew, paramName, paramValue);
            });
        }

        public void AddParameterToFile(CLibFileInfo mFileNew, string paramName, string paramValue)
        {
            doTrans(_ =>
            {
                DoSetFileParameter(mFileNew, paramName, paramValue);
            });
        }
    }
}
