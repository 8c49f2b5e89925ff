/*
 * Manages files linked to library objects. It reads local files into byte arrays, writes binary
 * content into a table column, creates or replaces file records, and links or unlinks them through
 * stored procedures. UploadObjectFiles opens one transaction, resolves the object UID, then passes
 * each file to UploadObjectFile, which reuses or creates the file record, clears the object's
 * links in a matching unique category and attaches the file. Detach and delete calls each run one
 * stored procedure inside doTrans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightweightDataAccess;
using SyleVik;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Data.Odbc;
using FLib;
using NExtensions;
using System.Data.Common;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Builds a file-dialog filter from the caption and extension of the file type joined to
        /// the file; caption "Drawing" and extension "dwg" give "Drawing (*.dwg)|*.dwg", and no
        /// matching row gives an empty string.
        /// </summary>
        public string GetFilterForFile(int idFile)
        {
            try
            {
                return CurrentDbContext.QuerySingleOrDefault<string>(
                    db => db.FileTypes().idFileType.idFileType.Files().Where(idFile: idFile),
                    (ft, f) => string.Format("{0} (*.{1})|*.{1}", (string)ft.Caption, (string)ft.Extension)) ?? string.Empty;
            }
            catch (Exception ex)
            {
                // On failure the transaction is rolled back and the error reported, then control
                // falls through to return an empty string instead of throwing.
                RollbackTransaction();
                ReportError(ex);
            }

            return "";
        }

        public bool RemoveFile(CLibObjectInfo mActiveObject, int nIdFile)
        {
            return doTrans(txn =>
            {
                txn.SP(DataExtensions.DefaultTimeout).spFileDetach(idObject: mActiveObject.idObject, idFile: nIdFile);
            });
        }

        public bool DetachFile(IEnumerable<int> idObjects, int idFile)
        {
            return doTrans(txn =>
            {
                // The ids are streamed into table parameter tt_Objects, one int column, so
                // spFileDetachMO detaches idFile from every listed object in a single call.
                txn.WithTableParams(() =>
                {
                    txn.SP(DataExtensions.DefaultTimeout).spFileDetachMO(idFile: idFile);
                }, new TableParam("tt_Objects", new[] { "idObject int not null" }, new IntSeqDataReader(idObjects), true));
            });
        }

        public bool RemoveAllFiles(CLibObjectInfo mActiveObject)
        {
            return doTrans(txn =>
            {
                txn.SP(DataExtensions.DefaultTimeout).spFileDetachAll(idObject: mActiveObject.idObject);
            });
        }

        public bool DeleteFile(int nIdFile)
        {
            return doTrans(txn =>
            {
                // spFileDelete takes only the file id, unlike the detach procedures that also name
                // an object.
                txn.SP(DataExtensions.DefaultTimeout).spFileDelete(idFile: nIdFile);
            });
        }

        public static void DoUploadFile(
            byte[] buffer,
             string strTable,
             string strFieldName,
             string strPKName,
             int nPK,
             DbTransaction transDest
         )
        {
            // The content goes through a positional ? marker while table, column and key are put
            // into the text; Files, Data, idFile and 42 give "update Files set Data=? where
            // idFile=42".
            var strCommand = "update " + strTable + " set " + strFieldName + "="
                    + "? where " + strPKName + "=" + nPK.ToString();

            // Only OleDb and Odbc transactions are handled; any other DbTransaction type returns
            // without writing.
            if (transDest is OleDbTransaction)
            {
                using (var s = new OleDbCommand(strCommand, (OleDbConnection)transDest.Connection, (OleDbTransaction)transDest))
                {
                    // Sizing the parameter to the buffer length sends the whole array as binary.
                    s.Parameters.Add(strFieldName, OleDbType.Binary, buffer.Length).Value = buffer;
                    s.ExecuteNonQuery();
                }
            }
            else if (transDest is OdbcTransaction)
            {
                using (var s = new OdbcCommand(strCommand, (OdbcConnection)transDest.Connection, (OdbcTransaction)transDest))
                {
                    s.Parameters.Add(strFieldName, OdbcType.VarBinary, buffer.Length).Value = buffer;
                    s.ExecuteNonQuery();
                }
            }
        }

        public static void DoUploadFile(
            string strFileName,
            string strTable,
            string strFieldName,
            string strPKName,
            int nPK,
            DbTransaction transDest
            )
        {
            ReadFileForUpload(strFileName, out string strTitle, out byte[] buffer);
            DoUploadFile(buffer, strTable, strFieldName, strPKName, nPK, transDest);
        }


        protected bool DoUploadObjectFile(
             int nIdObject,
             string strFileCat,
             string strPath,
             string strTitle,
             Guid? uid = null
             )
        {
            ReadFileForUpload(strPath, out byte[] buffer);
            // The bytes travel as the second branch of the Either; a non-positive id from creation
            // returns false before anything is attached.
            int nFile = DoCreateFile(strTitle, strFileCat, Either.ToSecond<string, byte[]>(buffer), uid);

            if (nFile <= 0)
                return false;

            DoAttachObjectFile(nIdObject, nFile);
            return true;
        }

        public bool UploadObjectFiles(int idUser, Guid objectUID, DataFile[] files)
        {
            // The commit comes only after every file is attached, and any exception rolls back and
            // rethrows, so files uploaded before a failure are undone as well.
            BeginTransaction();

            try
            {
                var idObject = (int)GetObjectIdByUID(objectUID.ToString(), idUser);

                // Returns false when the UID resolves to no object.
                if (idObject <= 0)
                {
                    RollbackTransaction();
                    return false;
                }

                foreach (var file in files)
                {
                    UploadObjectFile(idObject, file);
                }

                CommitTransaction();
                return true;
            }
            catch (Exception)
            {
                RollbackTransaction();
                throw;
            }
        }


        public void UploadObjectFile(int idObject, DataFile file)
        {
            // A file already known by its UID keeps its id and has its name and content replaced;
            // otherwise a new record is created carrying that UID.
            var fileInfo = GetFileInfoByUID(file.UID);
            int idFile = 0;

            if (fileInfo != null)
            {
                DoReplaceFile(fileInfo.midFile, file.name, file.Data);
                idFile = fileInfo.midFile;
            }
            else
            {
                idFile = DoCreateFile(file.name, file.category, Either.ToSecond<string, byte[]>(file.Data), file.UID);
            }

            string sql = "";

            // Both dialects remove the object's links to files whose category is unique and whose
            // SysName matches file.category ignoring case; the PostgreSQL form joins ObjectFiles
            // to itself on idObject and idFile through USING.
            if (Dbcp.ServerType == EServerType.MSSQL)
            {
                sql = @"DELETE FROM ObjectFiles 
                                            from ObjectFiles FO
                                                inner join Files F on F.idFile = FO.idFile
                                                inner join FileCategories FC on FC.idFileCategory = F.idFileCategory
                                         where FC.IsUnique = 1 and FO.idObject = ? and UPPER(FC.SysName) = UPPER(?)";
            }
            else if (Dbcp.ServerType == EServerType.PGSQL)
            {
                sql = @"DELETE FROM ObjectFiles FO1
                                            USING  ObjectFiles FO 
                                                inner join Files F on F.idFile = FO.idFile 
                                                inner join FileCategories FC on FC.idFileCategory = F.idFileCategory
                                             where FO1.idObject = FO.idObject AND FO1.idFile = FO.idFile 
                                                   AND FC.IsUnique = true and FO.idObject = ? and UPPER(FC.SysName) = UPPER(?)";
            }

            // The object id and the category name fill the two ? markers in that order.
            sql.NonQuery(Command, varList: new object[] { "idObject", idObject, "@catName", file.category });

            // Attaching after the delete leaves this file as the object's only link in a unique
            // category, even when it was linked before.
            DoAttachObjectFile(idObject, idFile);
        }

        /// <summary>
        /// Runs on the current command context, so inside UploadObjectFiles it joins that open
        /// transaction.
        /// </summary>
        public void DoAttachObjectFile(int nIdObject, int nFile)
        {
            SP(0).spFileAttach(idObject: nIdObject, idFile: nFile);
        }

        #region Загрузка и выгрузка файлов WOC

        private static void ReadFileForUpload(string strFileName, out byte[] buffer)
        {
            buffer = null;

            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var teleFileStream = new FileStream(
                strFileName,
                FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite)
            )
            {
                long lnLengthFile = teleFileStream.Length;

                // A byte array is indexed by int, so a longer file is refused before the length is
                // narrowed.
                if (lnLengthFile > Int32.MaxValue)
                    throw new Exception("Файл слишком велик: " + strFileName);

                int lnLength = (int)lnLengthFile;
                // The buffer is sized from the stream length read once before the read.
                buffer = new Byte[lnLength];
                teleFileStream.Read(buffer, 0, lnLength);
            }
        }

        private static void ReadFileForUpload(string strFileName, out string strFileTitle, out byte[] buffer)
        {
            // A backslash or a slash counts as a separator. For a path with neither, LastIndexOfAny
            // gives -1, so the whole string becomes the title.
            var nDelim = strFileName.LastIndexOfAny(new[] { '\\', '/' });
            // "C:\dwg\a.dwg" gives nDelim 6 and title "a.dwg".
            strFileTitle = strFileName.Substring(nDelim + 1);

            ReadFileForUpload(strFileName, out buffer);
        }

        #endregion Загрузка и выгрузка файлов

        public Dictionary<int, CLibParamValue> GetFileCategoryDefaultParams(string strFileCatId)
        {
            // Quotes are doubled so the name can sit inside the SQL literal; "it's" becomes
            // "it''s".
            var strText = strFileCatId.Replace("'", "''");
            var idFileCategory = SelectSingleLong(
                                    "select idFileCategory from FileCategories where " +
                                    string.Format("UPPER(SysName)=UPPER('{0}')", strText), new object[0]);
            // An unknown category yields null rather than an empty dictionary; a found id goes to
            // the int overload.
            if (idFileCategory <= 0)
                return null;
            return GetFileCategoryDefaultParams((int)idFileCategory);
        }
    }
}
