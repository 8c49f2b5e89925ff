/*
 * Reads file records from the database: name, type caption, category system name and modified date
 * for one file, or the files attached to one object, with their contents optionally
 * gzip-compressed into byte arrays. Both byte-array helpers let DownloadFile write a field into an
 * in-memory stream through a BinaryWriter and then copy that stream into an array. CreateElement
 * maps a reader row with a fixed seven-column layout onto an Element.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LightweightDataAccess;
using Microsoft.CSharp.RuntimeBinder;
using NExtensions;

#endregion

namespace CADLibKernel
{
    public partial class CADLibraryBase
    {
        public bool GetFileSysParams(int nFileId, out string strFileName, out string strFileType, out string strFileCat,
            out DateTime modifiedDate)
        {
            // The out values are set before the query so a miss (false) still leaves them null and
            // modifiedDate at DateTime.MinValue.
            strFileName = null;
            strFileType = null;
            strFileCat = null;
            modifiedDate = new DateTime();

            var fileInfoRows = CurrentDbContext.QuerySet(db => db.FileCategories().idFileCategory.idFileCategory.Files().
                Where(idFile: nFileId).idFileType.idFileType.FileTypes(), (dynamic fc, dynamic f, dynamic ft) =>

            new Tuple<string, string, string, DateTime>(f.FileName,
                ft.Caption,
                fc.SysName,
                f.ModifiedDate), (fi) => fi.ToArray());

            // Only the first joined row is used if the query yields several.
            if (fileInfoRows.Any())
            {
                var result = fileInfoRows.First();
                strFileName = result.Item1;
                strFileType = result.Item2;
                strFileCat = result.Item3;
                modifiedDate = result.Item4;

                return true;
            }

            return false;
        }

        public DataFile GetObjectFileFirst(long nObjectId, bool bGetFileData)
        {
            var files = GetObjectFiles(nObjectId, bGetFileData);
            // The query has no ORDER BY, so which file counts as first depends on the database's
            // row order.
            return files == null || files.Count == 0 ? null : files[0];
        }

        private List<DataFile> GetObjectFiles(long nObjectId, bool bGetFileData)
        {
            // The column order (0 name, 1 category, 2 data, 3 UID) must match the indices read
            // below; the "?" placeholder is filled from the idObject pair.
            return DataExtensions.ToEnumerable(@"
select F.FileName, FC.SysName, F.Data, F.UID 
    from Files F 
    inner join FileCategories FC on F.idFileCategory = FC.idFileCategory
    inner join ObjectFiles FO on F.idFile = FO.idFile 
    where FO.idObject = ?
", new DMakeDbParamCommandInfo(Command), (row) =>
            {
                DataFile rData;
                rData = new DataFile
                {
                    name = row.GetString(0),
                    category = row.GetString(1),
                    UID = row.GetGuid(3)
                };
                // Contents are stored gzip-compressed, not raw, and Data stays unset when
                // bGetFileData is false.
                if (bGetFileData) rData.Data = GetFileCompressed((IDataReader) row, 2);
                return rData;
            }, new object[] { "@idObject", nObjectId }).ToList();
        }

        private byte[] GetFileUncompressed(DbDataReader reader, int nField)
        {
            byte[] result = null;
            using (var writer = new MemoryStream())
            {
                using (var sWriter = new BinaryWriter(writer))
                {
                    DownloadFile(reader, nField, sWriter);
                    result = new byte[writer.Length];
                    writer.Position = 0;
                    writer.Read(result, 0, (int) writer.Length);
                    sWriter.Close();
                }
                return result;
            }
        }

        private byte[] GetFileCompressed(IDataReader reader, int nField)
        {
            using (var pureWriter = new MemoryStream())
            {
                // leaveOpen is true so pureWriter can still be read once the gzip stream is
                // disposed.
                using (var deflateWriter = new GZipStream(pureWriter, CompressionMode.Compress, true))
                using (var sWriter = new BinaryWriter(deflateWriter))
                {
                    DownloadFile(reader, nField, sWriter);
                    // Closing the writer closes the gzip stream, which writes the final block and
                    // footer before the length is read.
                    sWriter.Close();
                }

                var result = new byte[pureWriter.Length];
                pureWriter.Position = 0;
                pureWriter.Read(result, 0, (int) pureWriter.Length);
                return result;
            }
        }

        private Element CreateElement(DbDataReader reader, out int objIdTemp)
        {
            var rElement = new Element();
            objIdTemp = reader.GetInt32(0);
            rElement.id = reader.GetInt32(1);
            // A NULL tag becomes 0.
            rElement.tag = reader.IsDBNull(2) ? 0 : reader.GetInt32(2);
            // The value's text is wrapped in braces, e.g. abc becomes {abc}.
            rElement.uid = "{" + reader.GetValue(3) + "}";
            rElement.name = reader.GetString(4);
            rElement.category = reader.GetString(5);
            rElement.categoryCaption = reader.GetString(6);
            return rElement;
        }
    }
}
