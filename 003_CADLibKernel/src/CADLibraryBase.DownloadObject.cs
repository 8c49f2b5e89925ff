/*
 * Imports an object delivered as gzip-compressed XML into the library database, together with its
 * attached files. Both public entry points unpack the XML with GetObjectXMLData, build the object
 * tree with CreateObjectFromXML and pass each file to UploadInternetFile inside one transaction,
 * rolling it back on any exception. DownloadObjectFromInternet can first run CheckObjectData,
 * which walks the element tree through CheckElementData. That check lists the object categories,
 * parameter definitions and file categories the database lacks, and the import stops if any are
 * missing. Names are deduplicated case-insensitively with uppercase keys in hash sets shared
 * across the recursion.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Xml;
using SyleVik;
using FLib;
using LightweightDataAccess;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Maps one object row and its category row onto an Element and returns it paired with the
        /// row's idObject. A null Tag becomes 0, and the UID is wrapped in braces, so "abc" becomes
        /// "{abc}".
        /// </summary>
        private Tuple<Element, int> CreateElement(dynamic objects, dynamic objcats)
        {
            var element = new Element()
            {
                id = (int)objects.idElementLocal,
                tag = objects.Tag ?? 0,
                uid = "{" + objects.UID + "}",
                name = (string)objects.Name,
                category = (string)objcats.Name,
                categoryCaption = (string)objcats.Caption
            };

            return new Tuple<Element, int>(element, objects.idObject);
        }

        /// <summary>
        /// Returns the new object id produced by CreateObjectFromXML. Files whose Data is null are
        /// skipped.
        /// </summary>
        public int DownloadObject(ObjectData objectData, ICadDataSource dataSource)
        {
            var xmlDoc = GetObjectXMLData(objectData);

            try
            {
                BeginTransaction();
                // The change log is switched off for the whole import and switched back on in both
                // the success and failure paths, before commit or rollback.
                ChangeLog.EnableChangeLog(false, Dbcp.ServerType, new DMakeDbCommandInfo(Command));
                int res = CreateObjectFromXML(xmlDoc.DocumentElement, 0, dataSource);

                if (objectData.Files != null)
                {
                    string filesCache = GetFileCacheDir();

                    foreach (DataFile dataFile in objectData.Files)
                    {
                        if (dataFile.Data != null)
                        {
                            UploadInternetFile(res, Unpacked(dataFile), objectData.uid, filesCache, dataSource);
                        };
                    }
                }

                ChangeLog.EnableChangeLog(true, Dbcp.ServerType, new DMakeDbCommandInfo(Command));
                CommitTransaction();
                return res;
            }
            catch (Exception)
            {
                ChangeLog.EnableChangeLog(true, Dbcp.ServerType, new DMakeDbCommandInfo(Command));
                RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// With a non-null res, errors are reported through res instead of thrown, and a failed
        /// check leaves the database untouched. With a null res, the check is skipped and
        /// exceptions propagate after rollback.
        /// </summary>
        public void DownloadObjectFromInternet(ObjectData objectData, LibOperationResult res)
        {
            XmlDocument xmlDoc = GetObjectXMLData(objectData);

            if (res != null)
            {
                res.result = EObjectOperationResult.opSuccess;

                try
                {
                    // An exception from the check is turned into opFail with its message rather
                    // than propagated.
                    CheckObjectData(xmlDoc.DocumentElement, objectData.Files, res);
                }
                catch (Exception ex)
                {
                    res.result = EObjectOperationResult.opFail;
                    res.message = ex.Message;
                }

                // The import proceeds only when the result's numeric value is zero. A check that
                // added missing names has set opNeedsData.
                if (res.result != 0) return;
            }

            try
            {
                BeginTransaction();
                int newIdObject = CreateObjectFromXML(xmlDoc.DocumentElement, 0);

                if (objectData.Files != null)
                {
                    var filesCache = GetFileCacheDir();

                    // Unlike DownloadObject, every file is passed on here, including those without
                    // Data, and no data source is supplied.
                    foreach (DataFile dataFile in objectData.Files)
                        UploadInternetFile(newIdObject, Unpacked(dataFile), objectData.uid, filesCache);
                }

                CommitTransaction();
            }
            catch (Exception ex)
            {
                RollbackTransaction();

                if (res == null) throw;
                res.result = EObjectOperationResult.opFail;
                res.message = ex.Message;
            }
        }

        private static XmlDocument GetObjectXMLData(ObjectData objectData)
        {
            var xmlDoc = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external resources such as DTDs
            // while loading.
            xmlDoc.XmlResolver = null;

            using (var ms = new MemoryStream())
            {
                // Wraps the compressed bytes in a read-only stream and inflates them in 1024-byte
                // chunks into ms.
                using (var zippedStream = new MemoryStream(objectData.Data, 0, objectData.Data.Length, false))
                {
                    zippedStream.Position = 0;

                    using (var ds = new GZipStream(zippedStream, CompressionMode.Decompress))
                    {
                        var data = new byte[1024];
                        int num = ds.Read(data, 0, 1024);

                        // Only a zero-length read ends the loop, so the final write copies
                        // nothing.
                        while (num > 0)
                        {
                            ms.Write(data, 0, num);
                            num = ds.Read(data, 0, 1024);
                        }
                        ms.Write(data, 0, num);
                    }
                }

                // ms must be rewound after writing, or Load would start at the end and find no
                // XML.
                ms.Position = 0;
                xmlDoc.Load(ms);
            }

            return xmlDoc;
        }

        /// <summary>
        /// First checks the element tree, then each file's category. The outcome is only added to
        /// res: a missing name sets opNeedsData and appends the name to the matching list.
        /// </summary>
        private void CheckObjectData(XmlElement xmlElement, List<DataFile> filesList, LibOperationResult res)
        {
            var categoriesChecked = new HashSet<string>();
            var paramsChecked = new HashSet<string>();

            CheckElementData(xmlElement, categoriesChecked, paramsChecked, res);

            var FilesCategoriesCheckedList = new HashSet<string>();

            if (filesList == null) return;

            foreach (DataFile dataFile in filesList)
            {
                // Looks up at most one file category whose SysName matches the file's category
                // case-insensitively. A null result means the category is unknown.
                int? categories = this.CurrentDbContext.QuerySingleOrDefault<int?>(
                    db => db.FileCategories.Where(SysName: Case.Insensitive(dataFile.category)),
                    row => (int?)row.idFileCategory, new QueryOptions { Limit = opt.to_opt(1) });

                // The uppercase key makes "dwg" and "DWG" count once, and the spelling seen first
                // is the one reported.
                string key = dataFile.category.ToUpper();

                if (!FilesCategoriesCheckedList.Contains(key))
                {
                    FilesCategoriesCheckedList.Add(key);

                    if (!categories.HasValue)
                    {
                        res.result = EObjectOperationResult.opNeedsData;
                        if (res.FileCategories == null)
                            res.FileCategories = new List<string>();
                        res.FileCategories.Add(dataFile.category);
                    }
                }
            }
        }

        /// <summary>
        /// Checks this element's category and parameters, then recurses depth-first into child
        /// elements. The shared sets ensure each category and parameter name is looked up once per
        /// object.
        /// </summary>
        private void CheckElementData(XmlElement xmlElement, HashSet<string> categoriesChecked, HashSet<string> paramsChecked, LibOperationResult res)
        {
            string category = xmlElement.GetAttribute("category");
            string key = category.ToUpper();

            if (!categoriesChecked.Contains(key))
            {
                categoriesChecked.Add(key);

                // A category id of zero or less is treated as not found. The original spelling of
                // the name is reported.
                if (GetCategoryByName(category) <= 0)
                {
                    res.result = EObjectOperationResult.opNeedsData;
                    if (res.ObjectCategories == null)
                        res.ObjectCategories = new List<string>();
                    res.ObjectCategories.Add(category);
                }
            }

            foreach (XmlElement param in xmlElement.SelectNodes("Parameters/Parameter"))
            {
                // Parameter names are uppercased before both the lookup and the report, so
                // ParamDefs holds uppercase names.
                string paramName = param.GetAttribute("name").ToUpper();

                if (!paramsChecked.Contains(paramName))
                {
                    paramsChecked.Add(paramName);

                    if (GetParamDefId(paramName) <= 0)
                    {
                        res.result = EObjectOperationResult.opNeedsData;
                        if (res.ParamDefs == null)
                            res.ParamDefs = new List<string>();
                        res.ParamDefs.Add(paramName);
                    }
                }
            }

            foreach (XmlElement childEl in xmlElement.SelectNodes("Elements/Element"))
            {
                CheckElementData(childEl, categoriesChecked, paramsChecked, res);
            }
        }

    }
}
