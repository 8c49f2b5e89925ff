/*
 * Checks the connected database's schema version and revision against upgrade description files,
 * exports mesh shapes and stored file blobs to disk or zip archives, and resolves catalog paths
 * into objects, files, subfolders and classifier levels. CheckVersion loads the database
 * properties once, then runs the overridable confirm and upgrade hooks for each upgrade file, and
 * reloads the properties after every upgrade step. The export and download methods all read blobs
 * in 1024-byte chunks through ReadBlobToStream or DownloadFile. They stamp the written file with
 * the row's ModifiedDate, so that a later call can skip rewriting an unchanged file. Errors are
 * caught and passed to ReportError rather than thrown, and CheckVersion and GetObjectFile also
 * roll back the current transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.IO;
using SylaLia;
using FLib;
using NData;
using NBuild;
using NExtensions;
using SyleVik;
using Npgsql;
using System.Collections;
using System.Windows.Forms;
using LightweightDataAccess;
using CADLibKernel.CustomFolders.StructureHierarchy;
using Ionic.Zip;
using Ionic.Zlib;

using System.Data.Common;
using static CADLibKernel.CLibCatalogFilterItem;

using static LightweightDataAccess.EServerType;
using CADLibKernel.CustomFolders.BuildingsHierarchy;

namespace CADLibKernel
{
    using NLog;

    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Returns true when no scripts directory is set or when every upgrade file's version and
        /// revision match the database, possibly after upgrading it. Returns false when the user
        /// declines an upgrade or when anything throws. Example: if the database version code is 3
        /// and the file's Version is 5, an upgrade runs from 3. If the database code is 6, a
        /// warning is thrown and the result is false.
        /// </summary>
        protected bool CheckVersion(DbConnectParameters dbcp)
        {
            try
            {
                string strScrDir = ServerSpecificScriptsDir.FullName;
                LOG.Debug("CheckVersion(): strScrDir = '{0}'", strScrDir);
                // An empty scripts path turns the whole check off and accepts the database as it
                // is.
                if (strScrDir.Length == 0) return true;

                var upgradeScripts = new List<string>();
                // Fills the list with upgrade file names. Each name is resolved below inside the
                // "Upgrade" subfolder of the scripts directory.
                GetUpgradeInfo(upgradeScripts);

                string strUpgrDir = Path.Combine(strScrDir, "Upgrade");

                // bUpgrade makes the user confirm only once across all files and across both the
                // version and the revision steps. bChangeLogCleared keeps ChangeLog from being
                // emptied more than once.
                bool bUpgrade = false, bChangeLogCleared = false;
                LOG.Debug("CheckVersion(): upgradeScripts.Count = {0}", upgradeScripts.Count);
                // GetDbProperty reads the properties loaded here. After each upgrade step they are
                // loaded again with true, before the next property is read.
                GetDbProperties(false);
                foreach (string strUpgrFile in upgradeScripts)
                {
                    LOG.Debug("[{0}] Чтение файла конфигурации", strUpgrFile);
                    var upgradeInfo = new CLibUpgradeInfoFile(Path.Combine(strUpgrDir, strUpgrFile));
                    // The property name to read comes from the upgrade file itself, so different
                    // files can track different version properties in the same database.
                    int nVer = CLibUpgradeInfoFile.GetVersionCode(GetDbProperty((string)upgradeInfo[EUpgradeInfo.Version].DbInfoProperty));
                    LOG.Debug("[{0}] nVer = {1}", strUpgrFile, nVer);
                    // In minimum-version mode, with a minimum given in the file, the database only
                    // has to reach that minimum. A newer database is accepted and no upgrade is
                    // attempted.
                    if (dbcp.UseMinimumDbVersion &&
                        !upgradeInfo[EUpgradeInfo.MinimumVersion].CurrentNumberString.IsEmptyOrWhiteSpace)
                    {
                        if (nVer < upgradeInfo[EUpgradeInfo.MinimumVersion].CurrentNumber)
                            throw new CLWarningException("База данных имеет более старую версию, чем клиентское приложение.");
                    }
                    else
                    {
                        LOG.Debug("[{0}] upgradeInfo[EUpgradeInfo.Version].CurrentNumber = {1}",
                            strUpgrFile, upgradeInfo[EUpgradeInfo.Version].CurrentNumber);
                        if (nVer > upgradeInfo[EUpgradeInfo.Version].CurrentNumber)
                            throw new CLWarningException(Common.Lang.Get("VERSIYA",
                                "Версия базы более новая, чем клиентское приложение. Необходимо обновить клиентское приложение."));

                        // Если версия базы и программы не совпадают, выполняется обновление версии.
                        if (nVer < upgradeInfo[EUpgradeInfo.Version].CurrentNumber)
                        {
                            // Declining returns false directly, without an exception, so nothing
                            // is rolled back or reported.
                            if (!bUpgrade)
                            {
                                if (!ConfirmDbUpgrade(dbcp)) return false;
                                bUpgrade = true;
                            }

                            // Конфигурацию вообще можно было бы очищать не равнодушно к бд, а только когда 
                            // до её апгрэйда дойдёт дело, но так менее сложно; ибо такого бывает достаточно -
                            // очистить один раз, дальше уже нечего ни очищать, ни проверять.
                            if (bUpgrade)
                            {
                                if (dbcp.ClearChangeLogBeforeUpgrade && !bChangeLogCleared)
                                {
                                    clearChangeLog();
                                    bChangeLogCleared = true;
                                }
                                // A false result becomes an exception. The catch below then rolls
                                // back, reports the error and returns false. With the base
                                // UpgradeDatabase, any needed upgrade fails this way.
                                if (!UpgradeDatabase(upgradeInfo, nVer, strUpgrDir))
                                {
                                    // to stop upgrading other databases and close application
                                    throw new Exception(Common.Lang.Get("NEVOZMOZHNO_OBNOVIT",
                                        "Невозможно обновить базу данных."));
                                }
                                GetDbProperties(true);
                            }
                        }
                    }

                    // The revision is read after a possible version upgrade in the same iteration,
                    // so it is compared against the reloaded properties.
                    int nRev = CLibUpgradeInfoFile.GetVersionCode(GetDbProperty((string)upgradeInfo[EUpgradeInfo.Revision].DbInfoProperty));
                    LOG.Debug("[{0}] nRev = {1}", strUpgrFile, nRev);
                    if (dbcp.UseMinimumDbVersion &&
                        !upgradeInfo[EUpgradeInfo.MinimumRevision].CurrentNumberString.IsEmptyOrWhiteSpace)
                    {
                        if (nRev < upgradeInfo[EUpgradeInfo.MinimumRevision].CurrentNumber)
                            throw new CLWarningException("База данных имеет более старую ревизию, чем клиентское приложение.");
                    }
                    else
                    {
                        LOG.Debug("[{0}] upgradeInfo[EUpgradeInfo.Revision].CurrentNumber = {1}",
                            strUpgrFile, upgradeInfo[EUpgradeInfo.Revision].CurrentNumber);
                        if (nRev > upgradeInfo[EUpgradeInfo.Revision].CurrentNumber)
                            throw new CLWarningException(Common.Lang.Get("REVIZIYA",
                                "Ревизия базы более новая, чем клиентское приложение. Необходимо обновить клиентское приложение."));

                        if (nRev < upgradeInfo[EUpgradeInfo.Revision].CurrentNumber)
                        {  // Если ревизия базы и программы не совпадают, выполняется обновление ревизии.
                            // If a version upgrade has already been confirmed, the revision
                            // upgrade goes ahead without asking ConfirmDbRevision.
                            if (!bUpgrade)
                            {
                                if (!ConfirmDbRevision(dbcp)) return false;
                                bUpgrade = true;
                            }

                            if (dbcp.ClearChangeLogBeforeUpgrade && !bChangeLogCleared)
                            {
                                clearChangeLog();
                                bChangeLogCleared = true;
                            }

                            // Forbidden and Error both throw. Any other result falls through to
                            // the property reload.
                            switch (UpgradeDbRevision(upgradeInfo, strUpgrDir))
                            {
                                case EUpgradeDbRevisionResult.Forbidden:
                                    throw new CLWarningException(
                                        "База данных имеет более старую ревизию, чем клиентское приложение.\n" +
                                        "Для продолжения работы базу данных необходимо обновить.\n\n" +
                                        "Для обновления базы данных обратитесь к её администратору."
                                    );
                                case EUpgradeDbRevisionResult.Error:
                                    throw new Exception(Common.Lang.Get("NEVOZMOZHNO_OBNOVIT_RELIZ",
                                        "Невозможно обновить ревизию базы данных."));
                            }
                            GetDbProperties(true);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Warnings and real failures are handled the same way here: roll back, report, and
                // return false.
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }

        /// <summary>
        /// The base implementation refuses every upgrade. CheckVersion turns this false into an
        /// error whenever the database is behind the application.
        /// </summary>
        protected virtual bool UpgradeDatabase(CLibUpgradeInfoFile upgradeInfo, int nCurrentVerCode, string strScrDir)
        {
            return false;
        }

        /// <summary>
        /// The base result is Error, so CheckVersion fails on any database whose revision is
        /// behind, unless this method is overridden.
        /// </summary>
        protected virtual EUpgradeDbRevisionResult UpgradeDbRevision(CLibUpgradeInfoFile upgradeInfo, string strScrDir)
        {
            return EUpgradeDbRevisionResult.Error;
        }

        /// <summary>
        /// The base implementation does nothing and reports success.
        /// </summary>
        protected virtual bool UpgradeSessionAPI(bool interactive, DReportExchangeProgress reportProgress)
        {
            return true;
        }

        /// <summary>
        /// Returning false here makes CheckVersion return false as soon as an upgrade is needed,
        /// with no error report.
        /// </summary>
        protected virtual bool ConfirmDbUpgrade(DbConnectParameters dbcp)
        {
            return false;
        }

        /// <summary>
        /// Same contract as ConfirmDbUpgrade, but it is asked only when no version upgrade was
        /// confirmed earlier in the same CheckVersion call.
        /// </summary>
        protected virtual bool ConfirmDbRevision(DbConnectParameters dbcp)
        {
            return false;
        }

        /// <summary>
        /// Deletes every ChangeLog row. CheckVersion calls this at most once, right before the
        /// first upgrade step, and only when dbcp asks for it.
        /// </summary>
        private void clearChangeLog()
        {
            "DELETE FROM ChangeLog".NonQuery(Command, 1800);
        }

        /// <summary>
        /// Exports all meshes of the Graphics rows inside the cube, optionally limited to a folder,
        /// as one zip with one entry per mesh id. Returns the output path, or null when nothing
        /// matches or the archive ends up empty. Example: base path "shapes" and 42 matching
        /// Graphics rows give "shapes_42".
        /// </summary>
        public string ExportShapes(double[] cube, int nDetailLevel, Option<string> folderPath, string strBaseOutputPath, Func<string, DateTime, bool> shouldUpdate, Func<string, Stream> createOutputArchive, System.Action<string> logDebug)
        {
            // The FROM, JOIN and WHERE parts are built once and reused by both the count query and
            // the mesh id query, so both queries select the same rows.
            StringBuilder sqlFrom = new StringBuilder();
            StringBuilder sqlJoin = new StringBuilder();
            StringBuilder sqlWhereCond = new StringBuilder();

            sqlFrom.AppendLine("Graphics GR");
            CLibCatalogFilterItem cfi = null;
            if(folderPath.HasValue) cfi = GetFolderByPath(folderPath.ValueOrError(), false);
            // condFolder is the folder's filter text. When it is blank, the folder adds neither a
            // condition nor the Objects join.
            string condFolder = cfi == null ? "" : cfi.FullFilterInfo.Select((fi) => fi[FilterInfo.E.NoParam], "");
            if (cfi == null || string.IsNullOrWhiteSpace(condFolder))
            {
                // Only this branch adds the WHERE keyword. In the other branch the folder
                // condition text is placed directly after the joins and is followed by AND.
                sqlWhereCond.Append(" WHERE ");
            }
            else
            {
                sqlJoin.AppendLine("INNER JOIN Objects O ON O.idObject = GR.idObject");
                sqlWhereCond.Append(condFolder);
                sqlWhereCond.Append(" AND ");
            }
            // Detail level 0 means full meshes from Mesh. Any other level joins LoDetailMesh and
            // later filters on M.nLevel.
            if (nDetailLevel != 0)
            {
                sqlJoin.Append("INNER JOIN LoDetailMesh M ON M.idMesh = GR.idMesh");
            }
            else
            {
                sqlJoin.Append("INNER JOIN Mesh M ON M.idMesh = GR.idMesh");
            }
            sqlWhereCond.Append(makeCubeWhere("GR", cube));
            if (nDetailLevel != 0)
            {
                sqlWhereCond.AppendFormat(" AND M.nLevel = {0}", nDetailLevel);
            }
            string SqlCheckCount = "SELECT COUNT(*), MAX(GR.ModifiedDate) FROM {0} {1} {2}".With(sqlFrom, sqlJoin, sqlWhereCond);
            logDebug(SqlCheckCount);
            // The aggregate always yields one row. When every ModifiedDate is null,
            // DateTime.MinValue stands for "no date".
            var countAndDate = SqlCheckCount.ToEnumerable(Command, row => Tuple.Create(row.GetInt32(0), !row.IsDBNull(1) ? row.GetDateTime(1) : DateTime.MinValue)).ToList().First();
            int nCount = countAndDate.Item1;
            // The check is done before any file is created, so an empty selection leaves nothing
            // on disk.
            if (nCount <= 0) return null;
            string strOutputPath = @"{0}_{1}".With(strBaseOutputPath, nCount);

            bool bExportCorrectlyFinished = true;
            // shouldUpdate receives the newest ModifiedDate in UTC with the milliseconds dropped.
            // When it returns false, the existing path is returned without being rewritten.
            if (shouldUpdate(strOutputPath, countAndDate.Item2.ToUniversalTime().DropMilliseconds()))
            {
                // DISTINCT makes each mesh appear once in the archive, even when several Graphics
                // rows share it.
                string strIdsQuery = "SELECT DISTINCT M.idMesh FROM {0} {1} {2}".With(sqlFrom, sqlJoin, sqlWhereCond);
                string SqlQuery;
                if (nDetailLevel == 0)
                {
                    SqlQuery = "SELECT Mesh.idMesh, Mesh.Mesh FROM Mesh INNER JOIN ({0}) MM ON Mesh.idMesh = MM.idMesh".With(strIdsQuery);
                }
                else
                {
                    SqlQuery = "SELECT LoDetailMesh.idMesh, LoDetailMesh.Data FROM LoDetailMesh INNER JOIN ({0}) MM ON LoDetailMesh.idMesh = MM.idMesh where LoDetailMesh.nLevel = {1}".With(strIdsQuery, nDetailLevel);
                }
                logDebug(SqlQuery);
                // Column 0 is the mesh id, used as the entry name, and column 1 is the blob.
                using (var cmd = Command(SqlQuery))
                using (var reader = cmd.Command.ExecuteReader())
                using (var outputStream = createOutputArchive(strOutputPath))
                    bExportCorrectlyFinished = archiveShapes(reader, 0, 1, outputStream);
                // Stamps the archive with the newest ModifiedDate. This is the value a later run's
                // shouldUpdate can compare against.
                System.IO.File.SetLastWriteTime(strOutputPath, countAndDate.Item2);
            }
            if (!bExportCorrectlyFinished) return null;

            return strOutputPath;
        }


        /// <summary>
        /// Writes one zip entry per reader row, named by the integer id column. Returns false when
        /// the reader had no rows, even though the output stream was already created.
        /// </summary>
        private bool archiveShapes(IDataReader reader, int nShapeIdField, int nDataField, Stream archive)
        {
            bool anythingArchived = false;
            using (var zos = new ZipOutputStream(archive))
            {
                zos.CompressionLevel = CompressionLevel.BestCompression;
                while (reader.Read())
                {
                    anythingArchived = true;
                    zos.PutNextEntry(reader.GetInt32(nShapeIdField).ToString());
                    ReadBlobToStream(reader, nDataField, zos);
                }
            }
            return anythingArchived;
        }

        /// <summary>
        /// A detail level of 0 reads the full Mesh column, and any other level reads
        /// LoDetailMesh.Data for that level. Column 1 is ModifiedDate in both queries, and the blob
        /// is stored in a zip under the entry name "mesh".
        /// </summary>
        public bool ExportShape(int idShape, int nDetailLevel, FileInfo output)
        {
            using (var cmd =
                nDetailLevel == 0 ?
                Command("SELECT Mesh, ModifiedDate FROM Mesh WHERE idMesh = ?", new object[] { "@idShape", idShape }) :
                Command("SELECT Data, ModifiedDate FROM LoDetailMesh WHERE idMesh= ? AND nLevel = ?", new object[] { "@idShape", idShape, "@nLevel", nDetailLevel }))
            {
                return updateExportedBlob(cmd, new[] { 1 }, new Str("mesh").to_opt(), output);
            }
        }

        /// <summary>
        /// Stores the file blob in a zip under the entry name "doc". The file is rewritten only
        /// when the Files.ModifiedDate is newer than the existing output.
        /// </summary>
        public bool ExportFile(int idFile, FileInfo output)
        {
            using (var cmd = CreateDbCommand("SELECT Data, ModifiedDate FROM Files WHERE idFile=" + idFile, true))
            {
                return updateExportedBlob(cmd, new[] { 1 }, new Str("doc").to_opt(), output);
            }
        }

        /// <summary>
        /// Writes the raw file of the given category attached to an object, found by id or UID. The
        /// newest of the file's and the object's ModifiedDate decides whether the file is
        /// rewritten. Returns false on any error, after reporting it.
        /// </summary>
        public bool ExportFile(Either<int, Guid> objectID, string sysFileCategory, FileInfo output)
        {
            try
            {
                // The {0} condition and the @p1 value both follow the same Either branch, so the
                // id or the UID always meets its matching column. The category comparison ignores
                // case.
                var query = @"
SELECT F.Data, F.ModifiedDate, O.ModifiedDate
    FROM Files F
    inner join ObjectFiles FO on F.idFile = FO.idFile
    inner join Objects O on O.idObject = FO.idObject
    inner join FileCategories FC on FC.idFileCategory = F.idFileCategory
    where {0} and lower(FC.SysName) = lower(?)".With(objectID.Select(id => @"O.idObject = ?", uid => @"O.UID = ?"));
                using (var cmd = CreateDbCommand(query, true, "@p1", objectID.Select(id => id as object, uid => uid), "@p2", sysFileCategory))
                {
                    return updateExportedBlob(cmd, new[] { 1, 2 }, opt.none, output);
                }
            }
            catch (Exception e)
            {
                ReportError(e);
                return false;
            }
        }

        /// <summary>
        /// Returns true whenever a row exists, whether or not the output was rewritten, and false
        /// when the query returns no row. The blob is expected in column 0, and nDateTimes lists
        /// the date columns to consider.
        /// </summary>
        private bool updateExportedBlob(DbCommandInfo cmd, int[] nDateTimes, opt<Str> strArchiveEntryName, FileInfo output)
        {
            using (DbDataReader reader = cmd.Command.ExecuteReader())
            {
                if (reader.Read())
                {
                    var actualDates = nDateTimes.Where(dt => !reader.IsDBNull(dt)).ToArray();
                    // 2000-01-01 is used only when every listed date column is null. Such a row
                    // still rewrites a missing file or one that is older than this date.
                    var modifiedDate = new DateTime(2000, 1, 1);
                    if (actualDates.Any())
                        modifiedDate = actualDates.Select(dt => reader.GetDateTime(dt)).Max().DropMilliseconds();
                    // Both sides drop milliseconds. A file written at 10:00:00.700 therefore
                    // counts as current for a database date of 10:00:00.200.
                    if (!File.Exists(output.FullName) ||
                        modifiedDate > File.GetLastWriteTime(output.FullName).DropMilliseconds())
                    {
                        // With an entry name the blob goes into a single-entry zip. Without one,
                        // the raw bytes overwrite the file.
                        if(!strArchiveEntryName.Do(name => ArchiveBlobToFile(reader, 0, (string)name, output)))
                        using (var outputStream = new FileStream(output.FullName, FileMode.Create, FileAccess.Write, FileShare.None))
                            ReadBlobToStream(reader, 0, outputStream);
                        // Stamping the file with the database date is what makes the next call
                        // skip an unchanged blob.
                        File.SetLastWriteTime(output.FullName, modifiedDate);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always overwrites the target, because the modified-field index -1 skips the date check.
        /// Afterwards the file takes the database ModifiedDate when that date is not null.
        /// </summary>
        public bool DownloadFile(int idFile, string strOutputPath)
        {
            return downloadFile(idFile, (reader, modified) =>
            {
                DownloadFile(reader, 1, -1, DateTime.MinValue, strOutputPath);
                modified.Do(d => File.SetLastWriteTime(strOutputPath, d));
            });
        }

        /// <summary>
        /// Passes column 0 and the local file's write time, so the file is rewritten only when the
        /// database date is newer or null. For a missing file .NET reports a very early write time,
        /// so the file is downloaded.
        /// </summary>
        public bool DownloadFileIfOutdated(int idFile, string strOutputPath)
        {
            return downloadFile(idFile, (reader, modified) =>
            {
                if (DownloadFile(reader, 1, 0, File.GetLastWriteTime(strOutputPath), strOutputPath))
                    modified.Do(d => File.SetLastWriteTime(strOutputPath, d));
            });
        }

        /// <summary>
        /// Buffers the whole blob in memory and hands putFile the bytes and their length. putFile
        /// is not called when no row matches.
        /// </summary>
        public bool DownloadFile(int idFile, Action<byte[], long> putFile)
        {
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                return downloadFile(idFile, (reader, modified) =>
                {
                    DownloadFile(reader, 1, writer);
                    putFile(ms.ToArray(), ms.Length);
                });
            }
        }

        public bool DownloadFile(int idFile, BinaryWriter writer)
        {
            return downloadFile(idFile, (reader, modified) =>
            {
                DownloadFile(reader, 1, writer);
            });
        }

        /// <summary>
        /// The query is run with SequentialAccess, so columns must be read in order. ModifiedDate
        /// (column 0) is taken before the callback reads Data (column 1). Returns true only when a
        /// row was found and the callback finished. Any exception is reported and gives false.
        /// </summary>
        protected bool downloadFile(int idFile, Action<DbDataReader, opt<DateTime>> readFile)
        {
            bool result = false;
            try
            {
                "SELECT ModifiedDate, Data FROM Files WHERE idFile = ?".ToEnumerable(Command, CommandBehavior.SequentialAccess, row =>
                {
                    readFile((DbDataReader)row, row.IsDBNull(0) ? opt.none : row.GetDateTime(0).to_opt());
                    result = true;
                    return 0;
                }, new object[] { "@idFile", idFile }).Iter();
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            return result;
        }

        /// <summary>
        /// Writes the blob when no date column is given (index below 0), when the date is null, or
        /// when it is newer than modified. Returns whether the file was written. A null blob still
        /// creates an empty file.
        /// </summary>
        protected static bool DownloadFile(IDataReader reader, int nDataField, int nModifiedField, DateTime modified, string strPath)
        {
            if (nModifiedField < 0 || reader.IsDBNull(nModifiedField) || reader.GetDateTime(nModifiedField) > modified)
            {
                using (var fileStream = new FileStream(strPath, FileMode.Create, FileAccess.Write))
                using (var writer = new BinaryWriter(fileStream))
                {
                    DownloadFile(reader, nDataField, writer);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates or replaces the zip at the output path, holding a single entry with the blob.
        /// </summary>
        protected static void ArchiveBlobToFile(DbDataReader reader, int nField, string strArchiveEntryName, FileInfo output)
        {
            using (var zos = new ZipOutputStream(output.FullName))
            {
                zos.CompressionLevel = CompressionLevel.BestCompression;
                zos.PutNextEntry(strArchiveEntryName);
                ReadBlobToStream(reader, nField, zos);
            }
        }

        /// <summary>
        /// Copies the first non-directory entry into destStream and returns its name, or returns
        /// null when the archive has none. The second constructor argument keeps zippedStream open
        /// after the zip reader is disposed.
        /// </summary>
        public static string ExtractZipFirstEntry(Stream zippedStream, Stream destStream)
        {
            using (var zis = new ZipInputStream(zippedStream, true))
            {
                ZipEntry ze = null;
                while ((ze = zis.GetNextEntry()) != null)
                {
                    if (!ze.IsDirectory)
                    {
                        byte[] tempBuf = new byte[4096];
                        int count;
                        while ((count = zis.Read(tempBuf, 0, tempBuf.Length)) > 0)
                        {
                            destStream.Write(tempBuf, 0, count);
                        }
                        return ze.FileName;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Reads until one GetBytes call returns fewer bytes than a full chunk. Example: 2500 bytes
        /// are read as 1024, 1024 and 452, and the loop stops. 2048 bytes need a last read that
        /// returns 0.
        /// </summary>
        protected static void ReadBlobToStream(IDataReader reader, int nField, Stream output)
        {
            const int chunk_size = 1024;
            byte[] chunk = new byte[chunk_size];
            long len, offset = 0;
            do
            {
                len = reader.GetBytes(nField, offset, chunk, 0, chunk.Length);
                if (len > 0)
                {
                    output.Write(chunk, 0, (int)len);
                    offset += len;
                }
            }
            while (len >= chunk.Length);

            output.Flush();
        }

        /// <summary>
        /// A null blob writes nothing. Otherwise full 1024-byte blocks are written while each read
        /// fills the buffer, then the shorter remainder is written, so a 2500-byte blob is written
        /// as 1024, 1024 and 452.
        /// </summary>
        protected static void DownloadFile(IDataReader reader, int nDataField, BinaryWriter writer)
        {
            const int FILE_BLOCK_SIZE = 1024;
            // Определяем длину файла, загружаемого из БД
            long lenFile = 0;
            byte[] arrByte = new byte[FILE_BLOCK_SIZE];
            if (reader.IsDBNull(nDataField)) return;
            long nCountByte = reader.GetBytes(nDataField, lenFile, arrByte, 0,
                FILE_BLOCK_SIZE);
            while (nCountByte == FILE_BLOCK_SIZE)
            {
                writer.Write(arrByte);
                writer.Flush();
                lenFile += FILE_BLOCK_SIZE;
                nCountByte = reader.GetBytes(nDataField, lenFile, arrByte, 0,
                    FILE_BLOCK_SIZE);
            }

            // Дозаписываем оставшуюся информацию
            if (nCountByte > 0)
                writer.Write(arrByte, 0, (int)nCountByte);
            writer.Flush();
        }

        /// <summary>
        /// Guid.Parse is outside any try, so a malformed UID string throws to the caller instead of
        /// returning null.
        /// </summary>
        public Stream GetPreview(string strObjectUID)
        {
            return GetObjectFile(Guid.Parse(strObjectUID).ToSecond<int, Guid>(), "Preview");
        }

        /// <summary>
        /// Returns the first matching file's data as a memory stream. Returns null when nothing
        /// matches, when the data is null, or when an error was rolled back and reported. Without
        /// ORDER BY, which of several matching files is used is not defined.
        /// </summary>
        public Stream GetObjectFile(Either<int, Guid> objectID, string strCategorySysName)
        {
            try
            {
                var query = @"
SELECT F.Data
    FROM Files F
    inner join ObjectFiles FO on F.idFile = FO.idFile
    inner join Objects O on O.idObject = FO.idObject
    inner join FileCategories FC on FC.idFileCategory = F.idFileCategory
    where {0} and lower(FC.SysName) = lower(?)".With(objectID.Select(id => @"O.idObject = ?", uid => @"O.UID = ?"));
                using (var cmd = CreateDbCommand(query, true, "@p1", objectID.Select(id => id as object, uid => uid), "@p2", strCategorySysName))
                using (var dr = cmd.ExecuteReader())
                {
                    if (dr.Read() && !dr.IsDBNull(0))
                    {
                        return ReadIntoMemoryStream(dr, 0);
                    }
                }
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
            }

            return null;
        }

        /// <summary>
        /// Parses the filter text into a catalog filter and pages through the matching objects.
        /// </summary>
        public List<string> FindObjects(string strFilter, PageData pageData)
        {
            CLibCatalogFilterItem filter = CreateFilter(strFilter);

            return GetObjects(filter, pageData);
        }

        /// <summary>
        /// Builds a text-search filter over names and/or parameters, limited to cfiParent, then
        /// pages through the results.
        /// </summary>
        public List<string> FindObjectsSimple(string strFilter, bool bUseName, bool bUseParameters, bool bWholeWordOnly, CLibCatalogFilterItem cfiParent, PageData pageData)
        {
            CLibCatalogFilterItem filter = CreateTextSearchFilter(strFilter, bUseName, bUseParameters, bWholeWordOnly, cfiParent);

            return GetObjects(filter, pageData);
        }

        /// <summary>
        /// The relation type id comes from the buildings hierarchy folder class for this library.
        /// </summary>
        private int GetBuildingToHierarchyRelType()
        {
            return CBuildingsHierarchyFolder.GetRelType(this);
        }

        private int GetStructureToHierarchyRelType()
        {
            return CStructureHierarchyFolder.GetRelType(this);
        }

        /// <summary>
        /// The top level of a classification has no objects of its own, so it returns an empty
        /// list. Hierarchy folders get a CoreFilter that selects objects linked to this folder's
        /// object hierarchy.
        /// </summary>
        public List<string> GetObjects(string strPath, PageData pageData)
        {
            CLibCatalogFilterItem filter = GetFolderByPath(strPath);
            if (filter != null && filter.FolderType == FolderType.ftClassifier)
            {
                var cls = (CLibClassifierFilterItem)filter;
                // Если folder == null, то эта строка соответствует классификации.
                // Если folder != null и folder.mLevel == 0, то эта строка классификация.
                if (cls.mLevel == 0 && cls.Parent == null)
                    return new List<string>();	// Пустой список. Классификацию объекты напрямую не не привязаны.
            }

            if (filter.IsBuildingsHierarchyFolder || filter.IsStructureHierarchyFolder)
            {
                // Особенности: объекты у пользователя отображаются в иерархии папок. Выводим объекты соответствующего типа, иерархия папки которых относит их к этой папке.
                // В отличие от обычных папок результатом выборки являются только объекты - они и являются папками.
                var rid = filter.IsBuildingsHierarchyFolder ? GetBuildingToHierarchyRelType() : GetStructureToHierarchyRelType();
                // This replaces CoreFilter on the folder item returned by the lookup. The leading
                // comma appends ObjectsRelations and the hierarchy function to the FROM list. The
                // object id, relation type and category are inserted into the SQL text directly.
                filter.CoreFilter =
                    $",ObjectsRelations LINKED_BH, spGetObjectHierarchyEx({filter.idObject},'BuildingHierarchyBlockToRoom') " +
                    $"SEL_BH where (LINKED_BH.idObject1=O.idObject) AND (LINKED_BH.idObject2=SEL_BH.idObject) AND " +
                    $"(LINKED_BH.idRelType={rid}) AND (O.idObjectCategory <> {m_nStructureDataCategory})";
            }

            return GetObjects(filter, pageData);
        }

        /// <summary>
        /// Returns file entries under a file folder, leaving out the listed category system names,
        /// compared without regard to case. The top level of a file classification returns an empty
        /// list.
        /// </summary>
        public List<string> GetFiles(string strPath, PageData pageData, IList<string> excludeCategories = null)
        {
            CLibCatalogFilterItem filter = GetFolderByPath(strPath, true);

            if (filter.FolderType == FolderType.ftFileClassifier &&
                ((CLibClassifierFilterItem)filter).mLevel == 0)
                return new List<string>();  // Пустой список. Классификацию объекты напрямую не не привязаны.

            string strGetFilesWhere = "";
            string strExcludeCategoriesWhere = "";

            // Example: ["Preview", "O'Doc"] gives " AND UPPER(FC.SysName) NOT IN
            // (UPPER('Preview'),UPPER('O''Doc')) ", since quotes are doubled. A null item is
            // written as UPPER('').
            if (excludeCategories != null && excludeCategories.Count > 0)
            {
                StringBuilder str = new StringBuilder();
                str.Append(" AND UPPER(FC.SysName) NOT IN (");
                for (int i = 0; i < excludeCategories.Count; i++)
                {
                    str.AppendFormat("{1}UPPER('{0}')", excludeCategories[i]?.Replace("'", "''"), i > 0 ? "," : "");
                }
                str.Append(") ");
                strExcludeCategoriesWhere = str.ToString();
            }

            string query = GetFilesQuery(filter, filter.PreferredFilterExpression, mUserId, pageData, true, strGetFilesWhere, strExcludeCategoriesWhere);

            var result = QueryObjects(query, 5, 0, 2, 3, filter);

            return result;
        }


        /// <summary>
        /// An empty path lists the root folders. A classifier lists its next level, and a hierarchy
        /// folder lists its objects as "F:" + name. Any other folder lists its subfolders followed
        /// by the classifiers of its category. A path that does not resolve gives an empty list.
        /// </summary>
        public List<string> GetFolders(string strPath, bool bFilesFolders = false)
        {
            List<string> folders = new List<string>();
            if (string.IsNullOrWhiteSpace(strPath))
            {
                GetRootFolders(ref folders, bFilesFolders);
            }
            else
            {
                CLibCatalogFilterItem filter = GetFolderByPath(strPath, bFilesFolders);
                if (filter != null)
                {
                    if (filter.FolderType == FolderType.ftClassifier || filter.FolderType == FolderType.ftFileClassifier)
                    {
                        GetSubClassifiers(folders, (CLibClassifierFilterItem)filter, bFilesFolders);
                    }
                    else if (filter.IsBuildingsHierarchyFolder || filter.IsStructureHierarchyFolder)
                    {
                        foreach (var o in GetObjectsList(filter))
                        {
                            folders.Add("F:" + (o.Name));
                        }
                    }
                    else
                    {
                        filter.GetSubfolders(this, bFilesFolders, folders);
                        GetClassifiers(ref folders, filter.nCatID, bFilesFolders);
                    }
                }
            }

            return folders;
        }

        /// <summary>
        /// Returns one [system name, caption] pair for each field of the classifier at the path.
        /// Throws ArgumentException when the path is blank, unknown, or not a classifier or file
        /// classifier.
        /// </summary>
        public string[][] GetClassifierParameters(string strPath, bool bFiles)
        {
            if (string.IsNullOrWhiteSpace(strPath)) throw new ArgumentException("Empty strPath");
            CLibCatalogFilterItem filter = GetFolderByPath(strPath, bFiles);
            if (filter == null) throw new ArgumentException("Invalid strPath");
            if (filter.FolderType != FolderType.ftClassifier && filter.FolderType != FolderType.ftFileClassifier) throw new ArgumentException("strPath is not a classifier");

            return ((CLibClassifierFilterItem)filter).mClassifier.Fields.Select((f) => new[] { f.mSysName, f.mCaption }).ToArray();
        }

        /// <summary>
        /// On PostgreSQL with disable set, this turns enable_sort off for the session while action
        /// runs. It turns sorting back on afterwards only if it was on before, even when action
        /// throws. With disable false it simply runs action.
        /// </summary>
        private void withDisabledPgSort(bool disable, System.Action action)
        {
            string enable_sort = null;
            if (disable && ((DbContext)Connection).ServerType == EServerType.PGSQL)
            {
                enable_sort = @"select current_setting('enable_sort')"
                    .ToEnumerable(Command, row => row.GetString(0))
                    .FirstOrDefault();
                @"select set_config('enable_sort', 'off', false)".NonQuery(Command);
            }

            try
            {
                action();
            }
            finally
            {
                if (disable && ((DbContext)Connection).ServerType == EServerType.PGSQL && enable_sort != null && enable_sort.ToLower() == "on")
                {
                    @"select set_config('enable_sort', 'on', false)".NonQuery(Command);
                }
            }
        }

        /// <summary>
        /// Loads the classifier level below cls. Each value returned by the level query becomes a
        /// child item, passed to loadDefinedClassifier. A "&lt;Not defined&gt;" child is passed to
        /// loadUndefinedClassifier only when at least one object or file has no value at that
        /// level.
        /// </summary>
        protected void loadLevelClassifiers(List<object> strPath, CLibClassifierFilterItem cls, Func<object, string, string> getClassifierName, Action<CLibClassifierFilterItem> loadDefinedClassifier, Action<CLibClassifierFilterItem> loadUndefinedClassifier)
        {
            var nLevel = cls.mLevel + 1;
            var strSubitemsQry = cls.mClassifier.GetLevelQuery(strPath, this);
            withDisabledPgSort(false, () =>
            {
                // The path values become flat name/value pairs such as ["p0", v0, "p1", v1] for
                // the positional parameters of the level query.
                using (var query = CreateDbCommand(strSubitemsQry, true, strPath.RemoveNullClassifierValue().SelectMany((val, index) => new[] { "p" + index, val }).ToArray()))
                {
					// CommandTimeout is in seconds, so the level query may run for up to two
					// minutes.
					query.Command.CommandTimeout = 120;
                    using (var reader = query.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var value = reader.GetValue(0);
                            var fi = cls.mClassifier.GetFilter(strPath, nLevel, value, this);
                            // The child's caption comes from getClassifierName, applied to the
                            // value and the caption of the classifier field at the current path
                            // depth.
                            var clsNew = new CLibClassifierFilterItem(cls, cls.nCatID,
                                getClassifierName(value, cls.mClassifier[strPath.Count].mCaption),
                                fi,
                                cls.mClassifier, nLevel, value, false)
                            { RootFilter = true };
                            loadDefinedClassifier(clsNew);
                        }
                    }
                }
            });
            // The "$$NULL$$" value marks the child that collects items with no value at this
            // level. Its filter comes from GetFilterOthers.
            var fiNull = cls.mClassifier.GetFilterOthers(strPath, nLevel, this);
            var clsNew1 = new CLibClassifierFilterItem(cls, cls.nCatID,
                (Common.Lang.Get("NE", "<Не определено> - {0}").With(cls.mClassifier[nLevel - 1].mCaption)),
                fiNull, cls.mClassifier, nLevel, "$$NULL$$", false){RootFilter = true};
            var lObjIdFirst = 0L;
            try
            {
                withDisabledPgSort(false, () =>
                {
                    // File classifier folders check for files and object classifiers check for
                    // objects. Either query returns the first id found, or 0 when none exists.
                    var cmd = clsNew1.IsFileDir ? GetFileExistsQuery(clsNew1) : GetObjectExistsQuery(clsNew1);
                    lObjIdFirst = SelectSingleLong(cmd, strPath.RemoveNullClassifierValue().ToArray());
                });
            }
            catch (Exception)
            {
                lObjIdFirst = 0;
                throw;
            }
            if (lObjIdFirst > 0)// Если есть хотя бы один объект, отображаем папку.
            {
                loadUndefinedClassifier(clsNew1);
            }
        }
    }
}
