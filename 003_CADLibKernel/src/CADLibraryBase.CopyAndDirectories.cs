/*
 * Creates and copies library object records, and attaches or detaches objects and files to
 * directories, mostly through stored procedures reached via SP(0). CopyObject reads the source
 * object's category, local element and tag, inserts a new record, then copies its parameters,
 * subobjects and files in that order. Bulk copies pack object and parent pairs into a two-column
 * table parameter named tt_CopyObjects and run a stored procedure inside a transaction, passing a
 * localized name suffix. The directory operations handle one item per transaction scope and stop
 * at the first failure.
 */
using LightweightDataAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace CADLibKernel
{
    public partial class CADLibraryBase: IObjectTreeQuery
    {
        public int  CreateObjectRecord(int idNewObject, string strName, int nCategory, int idParent, int nIdLocal, int nTag, int nUser)
        {
            // A name longer than 255 characters is cut to its first 254 (Remove(254) keeps indexes
            // 0 to 253), so a 300-character name becomes 254 characters, while a 255-character
            // name is kept whole.
            if (strName.Length > 255) strName = strName.Remove(254);
            // A parent of 0 is stored as null. A positive user sets idSysUser and status 3;
            // otherwise the user is null and the status is 1. The element order starts equal to
            // the new id.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects.Insert(idObject: idNewObject, idParentObject: (idParent == 0 ? (int?)null : idParent), idElementLocal: nIdLocal, idObjectCategory: nCategory, Name: strName, Tag: nTag, idSysUser: (nUser > 0 ? (int?)nUser : null), idSysStatus: (nUser > 0 ? 3 : 1), nElementOrder: idNewObject);
            return idNewObject;
        }
        

        /// <summary>
        /// Pairs every object with every new parent, so 2 objects and 3 parents give 6 rows, and an
        /// empty parent list gives no rows.
        /// </summary>
        protected TableParam makeCopyObjectsTableParam(IEnumerable<int> objects, IEnumerable<int> newParents)
        {
            return new TableParam(
                "tt_CopyObjects",
                new [] { "idObject INT NOT NULL", "idParentObject INT NULL" },
                new IntTupleSeqDataReader(objects.SelectMany(o => newParents, (o, p) => new[] { o, p }), 2), true
            );
        }
        /// <summary>
        /// Each array supplies idObject and then idParentObject, and the reader reads two values
        /// per array.
        /// </summary>
        protected TableParam makeCopyObjectsTableParam(IEnumerable<int[]> objects)            
        {
            return new TableParam(
                "tt_CopyObjects",
                new [] { "idObject INT NOT NULL", "idParentObject INT NULL" },
                new IntTupleSeqDataReader(objects, 2), true
            );            
        }

        /// <summary>
        /// Only a root copy with bModifyName set gets the localized suffix. A missing source
        /// returns null before anything is inserted, and a non-root copy also returns null even
        /// when it succeeds.
        /// </summary>
        protected CLibObjectInfo CopyObject(string strName, int nObjectID, bool bIsRoot, int nParentID, bool bModifyName)
        {
            string newName;
            if (bIsRoot & bModifyName)
                newName = strName + Common.Lang.Get("COPY_OF", " - Копия");
            else
                newName = strName;
            
            var @object = CurrentDbContext.QueryFirstOrDefault(db => db.Objects.Where(idObject: nObjectID), row => new Tuple<int, int, int>(row.idObjectCategory, row.idElementLocal, row.Tag ?? 0));
            if(@object==null) return null;
            var nOldCategoryID = @object.Item1;
            var nElementLocalID = @object.Item2;
            var nTag = @object.Item3;
            // The new id comes back from the CreateObjectRecord overload that takes no id, and the
            // copies that follow use it as their target.
            int nNewID = CreateObjectRecord(newName, nOldCategoryID, nParentID, nElementLocalID, nTag, CurrentUser);            
            CopyObjectParameters(nObjectID, nNewID);
            CopySubobjects(nObjectID, nNewID);
            CopyFiles(nObjectID, nNewID);
            return bIsRoot ? new CLibObjectInfo(newName) { idObject = nNewID, idObjectCategory=nOldCategoryID, idParentObject = nParentID } : null;
        }


        public void CopyFiles(int nObjectID, int nMaxObject)
        {
            // The second argument is the target object that receives copies of nObjectID's files.
            SP(0).spCopyFiles(idObjectFrom: nObjectID, idObjectTo: nMaxObject);            
        }






        #region directories operations

        public bool RemoveFromDirectory(CLibFileInfo obj, int nDir)
        {
            return commitOrRollback(() => SP(0).spFileDirectoryDetach(directory: nDir, @object: obj.midFile));
        }
        public virtual bool RemoveFromDirectory(IList<CLibObjectInfo> objs, int nDir)
        {
            // All stops at the first failed detach, and items detached before it stay detached
            // because each one runs in its own commit-or-rollback scope.
            return objs.All(obj => commitOrRollback(() => SP(0).spDirectoryDetach(directory: nDir, @object: obj.idObject)));
        }

        public bool AddToDirectory(int objectId, int nDir)
        {
            return doTrans(_ => 
                AttachObjectToDirectory(objectId, nDir)
            );        
        }
        public bool AddToDirectory(IEnumerable<CLibObjectInfo> objs, int nDir)
        {            
            // As with detaching, each attach has its own transaction, and All stops at the first
            // one that fails.
            return objs.All(obj => 
                doTrans(_ => 
                    AttachObjectToDirectory(obj.idObject, nDir)
                )
            );
        }

        public bool AddToDirectory(CLibFileInfo obj, int nDir)
        {            
            return doTrans(_ =>
              AttachFileToDirectory(obj.midFile, nDir)
            );
        }

        protected void AttachObjectToDirectory(int nObject, int nDir)
        {
            SP(0).spDirectoryAttach(directory: nDir, @object: nObject);
        }
        protected void AttachFileToDirectory(int nObject, int nDir)
        {
            SP(0).spFileDirectoryAttach(directory: nDir, @object: nObject);
        }

        #endregion directories operations

        #region custom operations
        /// <summary>Создать копии объектов в соответствующих папках соответствующих родительских объектов</summary>
        /// <param name="objects">объекты и их родители, для которых необходимо создать копии</param>
        public void CopyObjectsToSubobjects(IEnumerable<int[]> objects)
        {
            // An empty sequence returns without opening a transaction. The sequence is enumerated
            // again when the table parameter is built.
            if (objects.Count() == 0) return;
            doTrans(_ =>
            {
                var objectsParam = makeCopyObjectsTableParam(objects);
                var nameSuffix = Common.Lang.Get("COPY_OF", " - Копия");
                // WithTableParams makes objectsParam available to the procedure call.
                WithTableParams(() => SP(0).spCopyObjectsToSubobjects(name_suffix: nameSuffix.ToString()), objectsParam);
            });
        }
        /// <summary>Создать копии объектов в одной папке, в которой лежит соответствующий объект</summary>
        /// <param name="objects">объекты для копирования, которые копируются в одну папку</param>
        public void CopyObjectsToSameFolder(int idDirectory, IEnumerable<int[]> objects)
        {
            // Unlike CopyObjectsToSubobjects, an empty sequence still opens a transaction and
            // calls the procedure.
            doTrans(_ =>
            {
                var objectsParam = makeCopyObjectsTableParam(objects);
                var nameSuffix = Common.Lang.Get("COPY_OF", " - Копия");
                WithTableParams(() => SP(0).spCopyObjectsToSameFolder(id_dir: idDirectory, name_suffix: nameSuffix.ToString()), objectsParam);
            });
        }
        #endregion custom operations

    }
}
