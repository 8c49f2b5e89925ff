/*
 * Lists the files attached to the object with the given UID, with each file's category, by joining
 * categories, files, object-file links and objects in one dynamic query and mapping each joined
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CoSql.Runtime;
using LightweightDataAccess;
using SyleVik;
using FLib;
using Ionic.Zip;
using Dependency;
using DependencyCollections;
using System.Data;
using NAlgorithms;
using System.Runtime.CompilerServices;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        public List<ObjectFileInfoMS> GetObjectInfoFilesMS(string strUID)
        {
            try
            {
                // Each repeated id column links one table to the next, and the filter keeps only
                // rows whose object UID equals strUID.
                Func<dynamic, dynamic> bFilter = (db) => db.FileCategories()
                    .idFileCategory.idFileCategory.Files()
                    .idFile.idFile.ObjectFiles()
                    .idObject.idObject.Objects()
                    .Where(UID: strUID);
                // The parameters follow the chain's table order, and only the file and category
                // rows feed the result.
                Func<dynamic, dynamic, dynamic, dynamic, ObjectFileInfoMS> rowMapper = (fc, f, of, o) => new ObjectFileInfoMS
                {
                    UID = f.UID,
                    name = f.FileName,
                    categoryCaption = fc.Caption,
                    categoryName = fc.SysName,
                    nId = f.idFile
                };
                Func<IEnumerable<ObjectFileInfoMS>, List<ObjectFileInfoMS>> lastFunc = rows => rows.ToList();
                var result = CurrentDbContext.QuerySet(
                               bFilter,
                               rowMapper,
                               lastFunc,
                               null
                        );
                return result;
            }
            catch (Exception e)
            {
                // A failed query returns an empty list, so callers cannot tell it apart from an
                // object with no files.
                ReportError(e);
                return FLib.Empty<ObjectFileInfoMS>.List;
            }
        }
    }
}
