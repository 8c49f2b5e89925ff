/*
 * Manages relation types and the links between objects in the library database, using
 * CurrentDbContext for type records and SQL text for links. Relation types are found by
 * case-insensitive name: Add reuses an existing type of that name, Update falls back to Add when
 * none exists, and both can resolve or create an icon first. Links are written to
 * ObjectsRelationsShadow, while duplicate checks and every read go through ObjectsRelations. Every
 * method except GetProjectDocumentList returns null, 0, false or an empty array while IsConnected
 * is false, and many pass caught exceptions to ReportError and return that same default.
 */
using FLib;
using LightweightDataAccess;
using System;
using System.Collections.Generic;
using System.Linq;
namespace CADLibKernel
{
    /// <summary>
    /// Базовый класс для КД Либ
    /// </summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        //----------------------------------------------------------------------------
        /// <summary>
        /// Получить запись о типе объектов связи по имени
        /// </summary>
        /// <param name="strRelTypeName">имя типа объектов связи</param>
        /// <returns></returns>
        public ObjectRelationType GetObjectRelationTypeByName(string strRelTypeName)
        {
            // The connection check comes before validation, so a blank name is only rejected while
            // connected.
            if (!IsConnected)
                return null;
            if (string.IsNullOrWhiteSpace(strRelTypeName))
                throw new Exception("Необходимо указать имя объекта связи");
            try
            {
                // The name is matched with Case.Insensitive, so names that differ only in letter
                // case find the same row, which is wrapped in a new ObjectRelationType.
                return CurrentDbContext.QuerySingleOrDefault(db => db.ObjectsRelationTypes.Where(Name: Case.Insensitive(strRelTypeName)),
                    row => new ObjectRelationType(row));
            }
            catch (Exception e)
            {
                // Query errors are reported rather than rethrown, so a caller gets the same null
                // for a failed query as for a name that is not stored.
                ReportError(e);
            }
            return null;
        }
        /// <summary>
        /// Добавить тип объектов связи. Если такой тип уже есть, то вернет
        /// его ID по имени.
        /// </summary>
        /// <param name="relTypeTemplate">добавляемый темплэйт связи, сюда же
        /// записывается итоговый вариант типа</param>
        /// <param name="strIcon">Имя иконки</param>
        /// <param name="icon16">Иконка 16x16</param>
        /// <param name="icon32">Иконка 32x32</param>
        /// <returns></returns>
        public int AddObjectRelationType(ref ObjectRelationType relTypeTemplate,
            string strIcon = null,
            byte[] icon16 = null,
            byte[] icon32 = null)
        {
            if (!IsConnected)
                return 0;
            // These checks sit outside the try, so their exceptions reach the caller instead of
            // ReportError.
            if (string.IsNullOrWhiteSpace(relTypeTemplate.Name))
                throw new Exception("Необходимо указать имя объекта связи");
            if (string.IsNullOrWhiteSpace(relTypeTemplate.Caption))
                throw new Exception("Необходимо указать заголовок объекта связи");
            try
            {
                // The lookup runs before BeginTransaction, and an existing type short-circuits the
                // whole insert.
                ObjectRelationType existType = GetObjectRelationTypeByName(relTypeTemplate.Name);
                if (existType != null)
                {
                    // Through ref the caller's template is replaced by the stored record, so its
                    // Caption, link flags and IconId are discarded in favour of the database
                    // values.
                    relTypeTemplate = existType;
                    return relTypeTemplate.Id;
                }
                BeginTransaction();
                // An icon is resolved only when the template has none and all three icon arguments
                // are given: an image with that name is reused, otherwise a new one is created
                // from the two bitmaps.
                if (relTypeTemplate.IconId <= 0 && strIcon != null && icon16 != null && icon32 != null)
                {
                    relTypeTemplate.IconId = GetImageIdByName(strIcon);
                    if (relTypeTemplate.IconId <= 0)
                        relTypeTemplate.IconId = CreateImage(strIcon, icon16, icon32);
                }
                // The id comes from GetNewID and is inserted explicitly; an IconId of zero or less
                // is stored as a null idIcon.
                int nid = GetNewID("ObjectsRelationTypes");
                ((dynamic)CurrentDbContext.Table(DataExtensions.DefaultTimeout)).ObjectsRelationTypes.Insert(idRelationType: nid,
                    Name: relTypeTemplate.Name, Caption: relTypeTemplate.Caption, LinkType1: relTypeTemplate.IsHardLink1,
                    LinkType2: relTypeTemplate.IsHardLink2, idIcon: relTypeTemplate.IconId > 0 ? relTypeTemplate.IconId : (int?)null);
                CommitTransaction();
                // Id is written back only after the commit, so on failure the template keeps its
                // old Id, although IconId may already have been changed above.
                relTypeTemplate.Id = nid;
                return nid;
            }
            catch (Exception e)
            {
                // Any failure after the transaction starts is rolled back and reported, and 0
                // signals that no type was added.
                RollbackTransaction();
                ReportError(e);
            }
            return 0;
        }
        /// <summary>
        /// Обновить тип объектов связи. Отличается от Add только тем, что если
        /// такой тип уже существует, то данные обновятся
        /// </summary>
        /// <param name="relTypeTemplate">добавляемый темплэйт связи, сюда же
        /// записывается итоговый вариант типа</param>
        /// <param name="strIcon">Имя иконки</param>
        /// <param name="icon16">Иконка 16x16</param>
        /// <param name="icon32">Иконка 32x32</param>
        /// <returns></returns>
        public int UpdateObjectRelationType(ref ObjectRelationType relTypeTemplate,
            string strIcon = null,
            byte[] icon16 = null,
            byte[] icon32 = null)
        {
            if (!IsConnected)
                return 0;
            if (string.IsNullOrWhiteSpace(relTypeTemplate.Name))
                throw new Exception("Необходимо указать имя объекта связи");
            if (string.IsNullOrWhiteSpace(relTypeTemplate.Caption))
                throw new Exception("Необходимо указать заголовок объекта связи");
            try
            {
                ObjectRelationType existType = GetObjectRelationTypeByName(relTypeTemplate.Name);
                // With no stored type of this name the call becomes an Add, which repeats the name
                // lookup itself.
                if (existType == null)
                    return AddObjectRelationType(ref relTypeTemplate, strIcon, icon16, icon32);
                // Copying the stored id makes the update target the existing row even when the
                // template carried a different or zero Id.
                relTypeTemplate.Id = existType.Id;
                // Same icon rule as in Add: only used when the template has no icon and all three
                // icon arguments are supplied.
                if (relTypeTemplate.IconId <= 0 && strIcon != null && icon16 != null && icon32 != null)
                {
                    relTypeTemplate.IconId = GetImageIdByName(strIcon);
                    if (relTypeTemplate.IconId <= 0)
                        relTypeTemplate.IconId = CreateImage(strIcon, icon16, icon32);
                }
                ((dynamic)CurrentDbContext.Table(DataExtensions.DefaultTimeout)).ObjectsRelationTypes.Update(
                  Name: relTypeTemplate.Name,
                    Caption: relTypeTemplate.Caption, 
                    LinkType1: relTypeTemplate.IsHardLink1,
                    LinkType2: relTypeTemplate.IsHardLink2,
                    idIcon: relTypeTemplate.IconId > 0 ? relTypeTemplate.IconId : (int?)null).Where(idRelationType: relTypeTemplate.Id);
                // The update is filtered by the id of the type found by name, which is also
                // written back to the template and returned.
                return relTypeTemplate.Id;
            }
            catch (Exception e)
            {
                // Failures are reported and 0 is returned, so 0 means no update happened.
                ReportError(e);
            }
            return 0;
        }
        /// <summary>
        /// Удалить тип объекта связи
        /// </summary>
        /// <param name="relType"></param>
        public void DeleteObjectRelationType(ObjectRelationType relType)
        {
            // A type without a stored id has nothing to delete and is ignored.
            if (!IsConnected || relType.Id <= 0)
                return;
            // Links of the type are deleted first, then the type row; if the first delete fails
            // the error is reported and the type row stays.
            try
            {
                ((dynamic)CurrentDbContext.Table(DataExtensions.DefaultTimeout)).ObjectsRelationsShadow.Delete(idRelType: relType.Id);
                ((dynamic)CurrentDbContext.Table(DataExtensions.DefaultTimeout)).ObjectsRelationTypes.Delete(idRelationType: relType.Id);
            }
            catch (Exception e)
            {
                ReportError(e);
            }
        }
        /// <summary>
        /// Установить связь между объектами
        /// </summary>
        /// <param name="nObject1Id"></param>
        /// <param name="nObject2Id"></param>
        /// <param name="relationType"></param>
        /// <returns></returns>
        public bool LinkObjects(int nObject1Id, int nObject2Id,
            ObjectRelationType relationType)
        {
            if (!IsConnected)
                return false;
            if (relationType == null)
                throw new Exception("Объект связи должен быть задан");
            // The connection check runs before the null check, so a null type does not throw while
            // disconnected.
            return LinkObjects(nObject1Id, nObject2Id, relationType.Id);
        }
        /// <summary>
        /// Links every left id to every right id with one type and skips pairs of equal ids, which
        /// the single-pair overload would reject. Example: left {1, 2} and right {2, 3} give links
        /// 1-2, 1-3 and 2-3.
        /// </summary>
        public bool LinkObjects(IEnumerable<int> leftObjectsIds, IEnumerable<int> rightObjectsIds, int nRelationTypeId)
        {
            if (!IsConnected)
                return false;
            // If either side is empty there is nothing to link and false is returned without
            // touching the database.
            if (!(leftObjectsIds.Any() && rightObjectsIds.Any()))
                return false;
            try
            {
                // The loop stops at the first pair that fails, and links already written stay in
                // place; a validation exception from the inner call, such as an id of zero, is
                // caught here and reported.
                foreach (var id1 in leftObjectsIds)
                    foreach (var id2 in rightObjectsIds)
                    {
                        if (id1 != id2)
                            if (!LinkObjects(id1, id2, nRelationTypeId))
                                return false;
                    }
                return true;
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            return false;
        }
        /// <summary>
        /// Установить связь между объектами
        /// </summary>
        /// <param name="nObject1Id"></param>
        /// <param name="nObject2Id"></param>
        /// <param name="nRelationTypeId"></param>
        /// <returns></returns>
        public bool LinkObjects(int nObject1Id, int nObject2Id, int nRelationTypeId)
        {
            if (!IsConnected)
                return false;
            // Validation is outside the try, so these exceptions go to the caller; the id order is
            // kept, so (5, 7) and (7, 5) are different links.
            if (nObject1Id == nObject2Id)
                throw new Exception("Объекты не должны совпадать");
            if (nObject1Id <= 0)
                throw new Exception("Объект 1 должен быть задан");
            if (nObject2Id <= 0)
                throw new Exception("Объект 2 должен быть задан");
            if (nRelationTypeId <= 0)
                throw new Exception("Id связи должен быть задан");
            try
            {
                string qstr = "";
                // For SQL Server the insert runs only when ObjectsRelations has no row with the
                // same object pair in the same order and the same type.
                if (Dbcp.ServerType == EServerType.MSSQL)
                {
                    qstr = string.Format(@"IF NOT EXISTS (
                        select * from ObjectsRelations where [idObject1]={0} AND [idObject2]={1} AND [idRelType]={2})
                        insert into ObjectsRelationsShadow (idObject1, idObject2, idRelType) values ({3}, {4}, {5})"
                        , nObject1Id, nObject2Id, nRelationTypeId, nObject1Id, nObject2Id, nRelationTypeId);
                }
                else
                if (Dbcp.ServerType == EServerType.PGSQL)
                {
                    // For PostgreSQL the insert is tried directly, and any conflict the target
                    // table raises is skipped instead of failing the call.
                    qstr = string.Format(@"insert into ObjectsRelationsShadow (idObject1, idObject2, idRelType) 
                        values ({0}, {1}, {2}) ON CONFLICT DO NOTHING", nObject1Id, nObject2Id, nRelationTypeId);
                }
                // Ids are formatted straight into the text, and the statement runs on the shared
                // Command.
                qstr.NonQuery(Command);
                // True means the statement ran without error, not that a new row was added.
                return true;
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            return false;
        }
        /// <summary>
        /// Удалить связи объекта
        /// </summary>
        /// <param name="nObject1Id">любой объект, кроме 0</param>
        /// <param name="relType">тип объекта связи, может быть null</param>
        /// <param name="nObject2Id">дочерний объект, если задано 0, прорабатываются связи с объектом 1</param>
        /// <returns></returns>
        public int RemoveObjectLinks(int nObject1Id, ObjectRelationType relType = null, int nObject2Id = 0)
        {
            // A null type becomes relation type id 0, which adds no type filter.
            return RemoveObjectLinks(nObject1Id, relType == null ? 0 : relType.Id, nObject2Id);
        }
        public int RemoveObjectLinks(int nObject1Id, int nRelationTypeId, int nObject2Id = 0)
        {
            if (!IsConnected)
                return 0;
            // At least one positive criterion is required so the statement never lacks a WHERE
            // clause and empties the whole table.
            if (nObject1Id <= 0 && nObject2Id <= 0 && nRelationTypeId <= 0)
                throw new Exception("Невозможно удалить все связи (не указан ни один критерий)");
            // The flag records whether a condition has already been added, choosing between "
            // WHERE " and " AND " for the next one.
            bool bAndRequired = false;
            string qstr = "DELETE FROM ObjectsRelationsShadow";
            if (nRelationTypeId > 0)
            {
                qstr += string.Format(" where idRelType={0}", nRelationTypeId);
                bAndRequired = true;
            }
            // With both ids the link is matched in either direction. Example: ids 5 and 7 with
            // type 3 give "DELETE FROM ObjectsRelationsShadow where idRelType=3 AND ((idObject1=5
            // AND idObject2=7) OR (idObject2=5 AND idObject1=7))".
            if (nObject1Id > 0 && nObject2Id > 0)
            {
                if (bAndRequired)
                    qstr += " AND ";
                else
                    qstr += " WHERE ";
                qstr += string.Format("((idObject1={0} AND idObject2={1}) OR (idObject2={0} AND idObject1={1}))", nObject1Id, nObject2Id);
                bAndRequired = true;
            }
            else
            if (nObject1Id > 0)
            {
                if (bAndRequired)
                    qstr += " AND ";
                else
                    qstr += " WHERE ";
                // With one id every link holding that object on either side is removed.
                qstr += string.Format("(idObject1={0} OR idObject2={0})", nObject1Id);
                bAndRequired = true;
            }
            else
            if (nObject2Id > 0)
            {
                if (bAndRequired)
                    qstr += " AND ";
                else
                    qstr += " WHERE ";
                // When only the second id is given it is treated exactly like the first id.
                qstr += string.Format("(idObject1={0} OR idObject2={0})", nObject2Id);
                bAndRequired = true;
            }
            // Returns the number of deleted rows; there is no try here, so database errors reach
            // the caller, unlike the other link methods.
            using (var cif = CreateDbCommand(qstr))
            {
                return cif.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Возвращает id обозначений для проекта 4 ур-я с типами связей:
        /// toModel - модели в сборку
        /// toFrame - рамки в модели
        /// toDoc - обозначения в рамке
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="toModel"></param>
        /// <param name="toFrame"></param>
        /// <param name="toDoc"></param>
        /// <returns></returns>
        public int[] GetProjectDocumentList(int objectId, ObjectRelationType toModel, ObjectRelationType toFrame, ObjectRelationType toDoc)
        {
            var str = string.Format(
@"select distinct O2.idObject
from Objects O
	join ObjectsRelations OR1	on O.idObject = OR1.idObject2 and OR1.idRelType = {0}
	join ObjectsRelations OR2	on OR1.idObject1 = OR2.idObject2 and OR2.idRelType = {1}
	join ObjectsRelations OR3	on OR2.idObject1 = OR3.idObject2 and OR3.idRelType = {2}
	join Objects O2	on OR3.idObject1 = O2.idObject
where O.idObject = {3}", toModel.Id, toFrame.Id, toDoc.Id, objectId);
            // The first column of each row is read as an int into the result array.
            return str.ToEnumerable<int>(Command, r => r.GetInt32(0)).ToArray();
        }

        /// <summary>
        /// Получить связанные объекты
        /// </summary>
        /// <param name="nKeyObjectId">Опорный объект</param>
        /// <param name="relType">Тип объекта связи</param>
        /// <returns></returns>
        public int[] GetLinkedObjects(int nKeyObjectId, ObjectRelationType relType)
        {
            if (!IsConnected)
                return Empty<int>.Array;
            if (relType == null || relType.Id <= 0)
                throw new Exception("Ошибка указания типа связи");
            // The union gathers objects on either side of the key object's links of this type, so
            // the result ignores direction. Example: links 4-9 and 2-4 with key 4 give {9, 2}.
            return (string.Format(@"SELECT distinct idObject from (select idObject1 as idObject from ObjectsRelations where idObject2={0} AND idRelType={1} union select idObject2 as idObject from ObjectsRelations where idObject1={0} AND idRelType={1}) RU",
                nKeyObjectId, relType.Id).ToEnumerable<int>(Command, r => r.GetInt32(0)).ToArray());
        }
        /// <summary>
        /// Получить связанные объекты по правой стороне
        /// </summary>
        /// <param name="nKeyObjectId">Опорный объект</param>
        /// <param name="relType">Тип объекта связи</param>
        /// <returns></returns>
        public int[] GetLinkedObjectsRight(int nKeyObjectId, ObjectRelationType relType)
        {
            if (!IsConnected)
                return Empty<int>.Array;
            if (relType == null || relType.Id <= 0)
                throw new Exception("Ошибка указания типа связи");
            // Only links where the key object is idObject1 count, and their idObject2 values are
            // returned.
            return (string.Format(@"select distinct idObject2 from ObjectsRelations where idObject1={0} and idRelType={1}",
                nKeyObjectId, relType.Id).ToEnumerable<int>(Command, r => r.GetInt32(0)).ToArray());
        }
        /// <summary>
        /// Получить связанные объекты по левой стороне
        /// </summary>
        /// <param name="nKeyObjectId">Опорный объект</param>
        /// <param name="relType">Тип объекта связи</param>
        /// <returns></returns>
        public int[] GetLinkedObjectsLeft(int nKeyObjectId, ObjectRelationType relType)
        {
            if (!IsConnected)
                return Empty<int>.Array;
            if (relType == null || relType.Id <= 0)
                throw new Exception("Ошибка указания типа связи");
            // The mirror of the right-side query: links where the key object is idObject2,
            // returning their idObject1 values.
            return (string.Format(@"select distinct idObject1 from ObjectsRelations where idObject2={0} and idRelType={1}",
                nKeyObjectId, relType.Id).ToEnumerable<int>(Command, r => r.GetInt32(0)).ToArray());
        }
    }
}
