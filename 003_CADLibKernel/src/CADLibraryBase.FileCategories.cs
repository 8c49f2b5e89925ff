/*
 * Looks up and maintains file categories for library objects. Both lookup overloads join the files
 * table, filtered by category, to the object-file links, filtered by object, and return a found
 * flag plus the file name or id. Add, update and delete each call a stored procedure inside
 * doTrans, and add passes the new category id back through a captured local.
 */
using System.Linq;
using LightweightDataAccess;
using NExtensions;
using NLog;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Returns true with the file name when the object has a linked file of that category;
        /// otherwise it returns false with an empty string, so the out value is never null.
        /// </summary>
        public bool ObjectGetFileOfCategory(int nIdObject, int nIdFileCategory, out string strFileName)
        {
            // The two sets are joined on idFile, and the projection reads the name from the files
            // side of the (f, of) pair.
            strFileName = CurrentDbContext.QuerySingleOrDefault<string>(
                db => db.Files()
                    .Where(idFileCategory: nIdFileCategory)
                    .idFile.idFile
                    .ObjectFiles()
                    .Where(idObject: nIdObject),
                (f, of) => (string) f.FileName);
            if (strFileName != null)
                return true;

            strFileName = string.Empty;
            return false;
        }

        public bool ObjectGetFileOfCategory(int nIdObject, int nIdFileCategory, out int nFile)
        {
            // The projection is a nullable int so that a missing row stays distinguishable from a
            // real id; with a plain int, no match would look like 0.
            var res = CurrentDbContext.QuerySingleOrDefault<int?>(
                db => db.Files()
                    .Where(idFileCategory: nIdFileCategory)
                    .idFile.idFile
                    .ObjectFiles()
                    .Where(idObject: nIdObject),
                (f, of) => (int?) f.idFile);

            if (!res.HasValue)
            {
                // On a miss the out value is 0, paired with false.
                nFile = 0;
                return false;
            }
            nFile = (int) res;
            return true;
        }

        public int AddFileCategory(string strSysName, string strCaption, bool bUnique, bool bAutonomous, int nIconId)
        {
            int nRes = 0;
            // The delegate writes the id into the captured nRes, and the bool that doTrans returns
            // is ignored here.
            doTrans(_ =>
            {
                nRes = DoAddFileCategory(strSysName, strCaption, bUnique, bAutonomous, nIconId);
            });
            return nRes;
        }

        private int DoAddFileCategory(string strSysName, string strCaption, bool bUnique, bool bAutonomous, int nIconId)
        {
            int nRes = 0;
            var res = SPOut(0).spAddFileCategory(
                SysName: strSysName,
                Caption: strCaption,
                IsUnique: bUnique,
                IsAutonomous: bAutonomous,
                idIcon: nIconId).idFileCategory;

            // Copies the procedure's idFileCategory output value into nRes.
            res.Out(ref nRes);
            return nRes;
        }

        public bool DeleteFileCategory(int nIdFileCategory)
        {
            // The caller gets doTrans's result, so success is decided by the transaction wrapper,
            // not by any value from the procedure.
            return doTrans(
                txn =>
                {
                    ((DbContext) txn).SP(DataExtensions.DefaultTimeout).spDeleteFileCategory(idFileCategory: nIdFileCategory);
                });
        }

        public bool UpdateFileCategory(int nIdFileCategory, string strSysName, string strCaption, bool bUnique,
            bool bIsAutonomous, int nIconId)
        {
            return doTrans(
                (txn) =>
                {
                    ((DbContext) txn).SP(DataExtensions.DefaultTimeout).spUpdateFileCategory(
                        idFileCategory: nIdFileCategory,
                        SysName: strSysName, 
                        Caption: strCaption, 
                        IsUnique: bUnique,
                        IsAutonomous: bIsAutonomous, 
                        idIcon: nIconId);
                });
        }

    }
}
