/*
 * Creates, copies and locates rows of the Objects table, and attaches parameters to objects and
 * files through stored procedures and the CurrentDbContext query layer. The creation methods open
 * a transaction, insert the row and commit, and they roll back on any exception. Each new child
 * gets a local element number one above the highest in its whole tree, which GetMaxElementId finds
 * by climbing to the root and walking every descendant. Failures go to the virtual ReportError
 * overloads, except in the GUID variant, which rethrows. A parent id of 0 means "no parent"
 * throughout and is stored as NULL in the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using SylaLia;
using Ionic.Zip;
using LightweightDataAccess;
using NExtensions;
using Npgsql;

namespace CADLibKernel
{
    /// <summary>
    /// Базовый класс для любой библиотеки на создания объектов из БД
    /// </summary>
    // здесь реализованы методы, не связанные с типом БР
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Runs inside doTrans, so the stored procedure call gets its own transaction; the new file
        /// parameter starts with an empty value and an empty comment.
        /// </summary>
        public void AddParameterToFile(CLibFileInfo file, int nIdSelected)
        {
            doTrans(txn => txn.SP(DataExtensions.DefaultTimeout).spAddFileParameter(
                idObject: file.midFile,
                idParamDef: nIdSelected,
                value: "",
                comment: ""
            ));
        }

        public void AddParameterToObject(CLibObjectInfo mActiveObject, int nIdSelected)
        {
            //Объект подчинен объекту "Параметр" (nIdSelected)
            doTrans(txn => txn.SP(DataExtensions.DefaultTimeout).spAddObjectParameter(idObject: mActiveObject.idObject, idParamDef: nIdSelected));
        }

        /// <summary>
        /// Only the message text is passed on, and the base string overload discards it, so errors
        /// surface only where a derived library overrides it.
        /// </summary>
        public virtual void ReportError(Exception e)
        {
            ReportError(e.Message);
        }

        public virtual void ReportError(string msg)
        {

        }

        public virtual void ReportUserError(string msg)
        {

        }

        #region WRITE_ACCESS
        // операции с объектами

        protected void CopySubobjects(int nSrcID, int nDestID)
        {
            // Children are keyed and sorted by idObject, so copies are made in ascending id order;
            // each one is copied directly with both flags false, as the note below says.
            foreach (var childInfo in "select idObject, Name from Objects where idParentObject = {0}".With(nSrcID)
                .ToEnumerable(Command, record => new KeyValuePair<int, string>(record.GetInt32(0), record.GetString(1)))
                .ToSortedList(kv => kv.Key, kv => kv.Value))
            {
                // копирование потомков без рекурсии - копируем объект напрямую, минуя фильтры
                CopyObject(childInfo.Value, childInfo.Key, false, nDestID, false);
            }
        }

        protected void CopyObjectParameters(int nSrcID, int nDestID)
        {
            // The stored procedure does all the copying of parameters from the source object to
            // the destination object.
            SP(0).spCopyParameters(idObjectSrc: nSrcID, idObjectDst: nDestID);
        }

        public CLibObjectInfo CreateChildObject(CLibObjectInfo mActiveObject, string strName = null, int nElementId = 0)
        {
            CLibObjectInfo mNewObject = null;

            try
            {
                // The transaction is opened before validation, so the exception thrown for a
                // missing parent still reaches the matching rollback below.
                BeginTransaction();

                if (mActiveObject == null || mActiveObject.idObject < 1)
                    throw new Exception("Данный объект не поддерживает создание подчиненного объекта");

                if (strName == null)
                    strName = Common.Lang.Get("NOVYI", "Новый объект");
                // Example: if the highest idElementLocal anywhere under the parent's root is 12,
                // the new child gets 13.
                if (nElementId <= 0)
                    nElementId = GetMaxElementId(mActiveObject.idObject) + 1;

                //объект создаётся владельцем, который является активным объектом
                int nNewObjectID = CreateObjectRecord(strName, mActiveObject.idObjectCategory, mActiveObject.idObject, nElementId, -1, CurrentUser);

                mNewObject = new CLibObjectInfo(strName);
                mNewObject.idObject = nNewObjectID;
                mNewObject.idObjectCategory = mActiveObject.idObjectCategory;
                mNewObject.idParentObject = mActiveObject.idObject;

                CommitTransaction();
            }
            catch (Exception e)
            {
                RollbackTransaction();
                // On failure the method returns null instead of throwing, so callers must check
                // the result.
                ReportError(e);
            }

            return mNewObject;

        }

        public int GetMaxElementId(int idParentObject)
        {
            // 0 means no parent, so numbering for a direct child of nothing starts from 1.
            if (idParentObject == 0)
                return 0;

            // Climbs one parent at a time until GetObjectParent yields 0, which leaves
            // idParentObject at the root of the tree; element numbers are therefore unique across
            // the whole tree, not just among siblings.
            for (int idTopParent = GetObjectParent(idParentObject); idTopParent != 0; idTopParent = GetObjectParent(idParentObject))
                idParentObject = idTopParent;

            int max = 0;
            // The root's own idElementLocal is not counted, only those of its descendants; if it
            // has none, max stays 0.
            DoGetMaxElementId(idParentObject, ref max);

            return max;
        }

        /// <summary>
        /// Depth-first walk that issues one query per node: each call takes the largest
        /// idElementLocal among the direct children, raises nMax to it, then recurses into every
        /// child.
        /// </summary>
        protected void DoGetMaxElementId(int idParentObject, ref int nMax)
        {
            var childIds = new List<int>();
            int max = nMax;
            CurrentDbContext.QuerySet<Tuple<int, int>>(db => db.Objects.Where(idParentObject: idParentObject),
                row => new Tuple<int, int>(row.idObject, row.idElementLocal),
                rows =>
                    {
                        if (rows.Any())
                            max = rows.Max(r => r.Item2);
                        childIds.AddRange(rows.Select(r => r.Item1));
                    });
            // Math.Max stops a branch with smaller numbers from lowering a higher value found in
            // an earlier branch.
            nMax = Math.Max(nMax, max);
            foreach (var item in childIds)
            {
                DoGetMaxElementId(item, ref nMax);
            }
        }


        public int GetObjectRootParent(int nObject)
        {
            // The recursive CTE walks from the given object up through idParentObject links and
            // keeps the row whose parent is NULL; the RECURSIVE keyword sits inside a comment
            // marked pg, for the PostgreSQL form of the query.
            string query = @"
WITH 
/*pg
RECURSIVE --*/
CT(idObject, idParentObject) as (
    select idObject, idParentObject 
        from Objects 
        where idObject = ?
    UNION ALL 
    select O.idObject, O.idParentObject 
        from Objects O 
        inner join CT on CT.idParentObject = O.idObject
) SELECT idObject from CT where idParentObject is null";
            // If the object does not exist, no row comes back and FirstOrDefault yields 0.
            return query.ToEnumerable(Command, r => r.IsDBNull(0) ? 0 : r.GetInt32(0), "@idObject", nObject).FirstOrDefault();
        }

        public int GetObjectRootParent(CLibObjectInfo libObject)
        {
            // An object without a parent is its own root, so no query is needed.
            if (libObject.idParentObject == 0) return libObject.idObject;
            return GetObjectRootParent(libObject.idObject);
        }

        public int GetObjectParent(int idParentObject)
        {
            // Yields 0 both when the object has a NULL parent and when no object with that id
            // exists.
            return CurrentDbContext.QuerySingleOrDefault(db => db.Objects.Where(idObject: idParentObject), r => r.idParentObject) ?? 0;
        }

        public void CreateObjectByTemplate(CLibObjectInfo objectTemplate, bool bAddNameIndex = false)
        {
            try
            {
                //В режиме "объект модификации активный": если флаг установлен, то к имени будет добавлен индекс(ранее использованное значение+1)
                //нужно для спецификации
                if (bAddNameIndex)
                {
                    int nIndex = 0;
                    if (mCatListById != null && mCatListById.ContainsKey(objectTemplate.idObjectCategory))
                    {
                        string strTypeSysName = mCatListById[objectTemplate.idObjectCategory].mSysName;
                        // Example: for a category with sysname "spec" and a stored SPEC_LAST_INDEX
                        // of 4, the index becomes 5, "5" is stored back and "Spec" is renamed
                        // "Spec 5"; if the category is not in mCatListById, the suffix is 0 and
                        // nothing is stored.
                        nIndex = int.Parse(GetDbPropertyDefault(strTypeSysName.ToUpper() + "_LAST_INDEX", "0", false)) + 1;
                        SetDbProperty(strTypeSysName.ToUpper() + "_LAST_INDEX", nIndex.ToString());
                    }
                    objectTemplate.Name = string.Format("{0} {1}", objectTemplate.Name, nIndex);
                }

                // The last-index update above and this element number both happen before
                // BeginTransaction, so a later rollback does not undo the stored last index.
                int nElementId = 0;
                if (objectTemplate.idParentObject != 0)
                    nElementId = GetMaxElementId(objectTemplate.idParentObject) + 1;

                BeginTransaction();


                // A positive idObject on the template is used as the row's id; otherwise a new id
                // is allocated and written back to the template.
                if (objectTemplate.idObject > 0)
                {
                    CreateObjectRecord(objectTemplate.idObject, objectTemplate.Name, objectTemplate.idObjectCategory, objectTemplate.idParentObject, nElementId, -1, objectTemplate.idSysUser <= 0 ? CurrentUser : objectTemplate.idSysUser);
                }
                else
                {
                    objectTemplate.idObject = CreateObjectRecord(objectTemplate.Name, objectTemplate.idObjectCategory, objectTemplate.idParentObject, nElementId, -1,
                                               objectTemplate.idSysUser <= 0 ? CurrentUser : objectTemplate.idSysUser);
                }
                // Status becomes 3 when the effective owner is positive, otherwise 1; the
                // effective owner is the template's user if positive, else CurrentUser.
                objectTemplate.idSysStatus = (objectTemplate.idSysUser <= 0 ? CurrentUser : objectTemplate.idSysUser) > 0 ? 3 : 1;

                CommitTransaction();

            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
            }
        }

        public void CreateObjectByTemplateWithGUID(CLibObjectInfo mObjectNew, string strGUID)
        {
            try
            {
                BeginTransaction();
                // генерируем идентификатор объекта
                int nUniqID = GetNewID("Objects", 1);

                // Names longer than 255 characters are cut down to their first 254.
                if (mObjectNew.Name.Length > 255)
                    mObjectNew.Name = mObjectNew.Name.Remove(254);

                // The row gets no owner and status 1. A root object (parent 0) gets element number
                // 0 and a NULL parent; any other object gets one above its tree's maximum.
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects.Insert(
                    idObject: nUniqID,
                    Name: mObjectNew.Name,
                    Tag: -1,
                    idElementLocal: mObjectNew.idParentObject == 0 ? 0 : GetMaxElementId(mObjectNew.idParentObject/*может вызывать ошибки с внешним ключом, если раньше добавили кусочек иерархии без обновления элемент_лок*/) + 1,
                    idObjectCategory: mObjectNew.idObjectCategory,
                    idParentObject: mObjectNew.idParentObject == 0 ? (int?)null : mObjectNew.idParentObject,
                    idSysUser: null,
                    idSysStatus: 1,
                    UID: strGUID
                    );
                mObjectNew.idObject = nUniqID;
                CommitTransaction();
            }
            catch (Exception)
            {
                RollbackTransaction();
                // Unlike the other creation methods, this one rethrows failures to the caller
                // after the rollback.
                throw;
            }
        }

        //создает строку в таблице объекты
        public int CreateObjectRecord(string strName, int nCategory, int idParent, int nIdLocal, int nTag, int nUser)
        {
            // Allocates the next id of the Objects table and passes it to the overload that takes
            // an explicit id; callers such as CreateChildObject treat the returned value as the
            // new object's id.
            return CreateObjectRecord(GetNewID("Objects", 1), strName, nCategory, idParent, nIdLocal, nTag, nUser);
        }
        #endregion
    }
}
