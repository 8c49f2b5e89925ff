/*
 * Loads stored library files and their metadata from the database. GetFile runs a parameterized
 * SQL join of Files and FileCategories and builds a DataFile from the matching row, reading the
 * data column either compressed or uncompressed. GetFileInfoById and GetFileInfoByUID query the
 * file joined to its type and category through CurrentDbContext and wrap the result in a
 * CLibFileInfo.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Windows.Forms;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;

using LightweightDataAccess;
using NLog;
using NData;
using NBuild;

using Npgsql;
using FLib;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        public DataFile GetFile(int idFile, Boolean bCompressed)
        {
            StringBuilder sUsql = new StringBuilder();

            sUsql.Append("select F.FileName, FC.SysName, F.Data, F.UID ");
            sUsql.Append("from (Files F inner join FileCategories FC on F.idFileCategory=FC.idFileCategory) ");
            // The single ? placeholder receives the idFile value passed to CreateDbCommand below.
            sUsql.Append("where F.idFile=?");

            using (DbCommandInfo dci = CreateDbCommand(sUsql.ToString(), true, "@idFile", idFile))
            {
                using (DbDataReader dr = dci.ExecuteReader())
                {
                    // Only the first row is read, and GetFile returns null when there is none. The
                    // select order (name, category, data, UID) fixes the ordinals 0 to 3 used
                    // below.
                    if (dr.Read())
                    {
                        return new DataFile
                        {
                            name = dr.GetString(0),
                            category = dr.GetString(1),
                            Data = bCompressed ? GetFileCompressed(dr, 2) : GetFileUncompressed(dr, 2),
                            UID = dr.GetGuid(3)
                        };
                    }
                    else
                        return null;
                }
            }
        }

        public CLibFileInfo GetFileInfoById(int nFileId)
        {
            try
            {
                return CurrentDbContext.QuerySingleOrDefault<CLibFileInfo>(
                    db => db.FileTypes().idFileType.idFileType.Files().Where(idFile: nFileId).idFileCategory.idFileCategory.FileCategories(),
                    (ft, f, fc) => new CLibFileInfo(CurrentDbContext, ft, f, fc, 0),
                    null);
            }
            catch (Exception) { }
            // Any exception from the query is swallowed, so a failed query also yields null.
            return null;
        }

        public CLibFileInfo GetFileInfoByUID(Guid fileUID)
        {
            try
            {
                // Same join as GetFileInfoById, filtered on UID instead of idFile.
                return CurrentDbContext.QuerySingleOrDefault<CLibFileInfo>(
                    db => db.FileTypes().idFileType.idFileType.Files().Where(UID: fileUID).idFileCategory.idFileCategory.FileCategories(),
                    (ft, f, fc) => new CLibFileInfo(CurrentDbContext, ft, f, fc, 0),
                    null);
            }
            catch (Exception) { }
            return null;
        }
    }
}
