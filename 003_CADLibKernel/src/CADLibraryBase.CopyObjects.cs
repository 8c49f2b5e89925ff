/*
 * Copies library objects in a database transaction and returns a map from each source object id to
 * its copy id. Root objects are copied into a directory first, then the remaining subobjects are
 * copied. Each step sends object and parent id pairs to a stored procedure through the table
 * parameter "tt_CopyObjects". The file also provides a single-object copy with its own transaction
 * handling, icon index lookups, a file list for a catalog filter, and object and file counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyleVik;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        public Dictionary<int, int> CopyObjects(
            int idDirectory, IEnumerable<CLibObjectInfo> objects, bool return_copy_map)
        {
            return doTrans(_ =>
            {
                // Both maps start empty, so a step that is skipped adds nothing to the merged
                // result.
                Dictionary<int, int> rootCopyMap = FLib.Empty<int, int>.Dict;
                Dictionary<int, int> subCopyMap = FLib.Empty<int, int>.Dict;

                var rootObjects = objects.Where(obj => obj.IsRoot);
                if (rootObjects.Any())
                {
                    // rootObjects is a lazy query, so the reader enumerates the incoming objects
                    // again when the procedure reads the table parameter.
                    Func<TableParam> tb_upsert = () => new TableParam(
                        "tt_CopyObjects", new[] {"idObject int not null", "idParentObject int null"},
                        new TupleSeqDataReader(2, from obj in rootObjects select new object[] {obj.idObject, obj.idParentObject}),
                        true
                        );

                    CurrentDbContext.WithTableParams(() =>
                    {
                        // Each result row becomes a pair of source id and copy id, and the dynamic
                        // result is disposed once it has been read. ToDictionary throws if a
                        // source id appears twice.
                        dynamic map = SP(row => new Tuple<int, int>(row.id_src, row.id_copy)).spCopyObjectsToSameFolder(id_dir: idDirectory);
                        using (map)
                            rootCopyMap = ((IEnumerable<Tuple<int, int>>)map).ToDictionary(map_ => map_.Item1, map_ => map_.Item2);
                    }, tb_upsert());
                }

                // This uses the root map filled in above. For example, if root object 5 was
                // copied, a non-root object whose idParentObject is 5 is left out of this second
                // step.
                var subobjects = objects.Where(obj => !obj.IsRoot && !rootCopyMap.ContainsKey(obj.idParentObject));
                if (subobjects.Any())
                {
                    Func<TableParam> tb_upsert = () => new TableParam(
                        "tt_CopyObjects", new[] { "idObject int not null", "idParentObject int null" },
                        new TupleSeqDataReader(2, from obj in subobjects select new object[] { obj.idObject, obj.idParentObject }),
                        true
                        );

                    CurrentDbContext.WithTableParams(() =>
                    {
                        dynamic map = SP(row => new Tuple<int, int>(row.id_src, row.id_copy)).spCopyObjectsToSubobjects(return_copy_map: return_copy_map);
                        using (map)
                            subCopyMap = ((IEnumerable<Tuple<int, int>>)map).ToDictionary(map_ => map_.Item1, map_ => map_.Item2);
                    }, tb_upsert());
                }

                // The result holds the mappings from both steps. Null is passed as doTrans's
                // second argument.
                return rootCopyMap.Merge(subCopyMap);
            }, null);
        }

        public CLibObjectInfo CopyObject(CLibObjectInfo mActiveObject, int nDirectory, bool bMarkCopied) {
            CLibObjectInfo obj = null;
            try {
                BeginTransaction();
                // A null copy rolls back and returns null before any directory attachment.
                obj = CopyObject(mActiveObject.Name, mActiveObject.idObject, true, mActiveObject.idParentObject, bMarkCopied);
                if (obj == null) {
                    RollbackTransaction();
                    return null;
                }
                // A directory id of zero means the copy is not attached to a directory.
                if (nDirectory != 0) {
                    AttachObjectToDirectory(obj.idObject, nDirectory);
                }
                CommitTransaction();
            }
            catch (Exception e) {
                RollbackTransaction();
                ReportError(e);
            }
            return obj;
        }

        public int GetImageIndex(CLibObjectInfo obj)
        {
            return GetImageIndexByCategoryId(obj.idObjectCategory);
        }

        public int GetImageIndex(CLibFileInfo obj)
        {
            return GetImageIndexByIconId(obj.midIcon);
        }

        public List<CLibFileInfo> GetFilesList(CLibCatalogFilterItem catId)
        {
            try {
                // Queries in Auto filter mode for the current user, with default paging and empty
                // strings for the last two arguments. On failure the error is reported and null is
                // returned, not an empty list.
                return GetFilesQuery(catId, CADLibraryBase.FilterInfo.E.Auto, mUserId, PageData.Default, true, "", "")
                    .ToEnumerable(Command, (row, ord) => new CLibFileInfo(row, ord), catId.FromOrEmpty(c => c.GetPathParameters()))
                    .ToList();
            }
            catch (Exception e) {
                ReportError(e); return null;
            }
        }

        public int GetObjectsCount() {
            // Runs a count query on the Objects table with the default timeout and converts the
            // result to int.
            return Convert.ToInt32(CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects.Count().Go());
        }

        public int GetFilesCount()
        {
            return Convert.ToInt32(CurrentDbContext.Table(DataExtensions.DefaultTimeout).Files.Count().Go());
        }
    }
}
