/*
 * Reads and updates land surface records through the database context. It can list lands for one
 * owner object, for all objects, or for an object and everything nested under it. It also computes
 * a land's bounding box from its points and writes back a land's owner, name and color. The
 * all-lands and subtree queries share makeLandSurface to turn rows into LandSurface objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using NExtensions;
using LightweightDataAccess;
using FLib;
using Common;
using ModelStudio;
using ModelStudio.Graphics3D;



namespace CADLibKernel
{
    partial class CADLibraryBase : IObjectTreeQuery
    {
        public IEnumerable<LandSurface> GetLandsByObject(int nOwnerObjectId)
        {
            // A non-positive owner id returns an empty sequence without touching the database.
            if (nOwnerObjectId <= 0)
                return Empty<LandSurface>.Seq;

            // OwnerObjectId is set from the parameter rather than read from the row, since the
            // filter already fixes it.
            return CurrentDbContext.QuerySet(
                (db) => db.Land.Where(idObject: nOwnerObjectId),
                (row) => new LandSurface()
                {
                    Id = row.idLand,
                    Uid = row.UID,
                    OwnerObjectId = nOwnerObjectId,
                    Name = row.Name,
                    Color = row.Color
                },
                (rows) => rows.ToList()); //ToList - извлечение ВСЕХ записей в список
        }

        /// <summary>
        /// Used as the row mapper by GetLands and GetLandsByParentObject, whose rows carry
        /// idObject.
        /// </summary>
        private LandSurface makeLandSurface(dynamic row)
        {
            return new LandSurface()
            {
                Id = row.idLand,
                Uid = row.UID,
                OwnerObjectId = row.idObject,
                Name = row.Name,
                Color = row.Color
            };
        }

        public List<LandSurface> GetLands()
        {
            return CurrentDbContext.QuerySet(
                (db) => db.Land,
                makeLandSurface,
                (rows) => rows.ToList()); //ToList - извлечение ВСЕХ записей в список
        }

        public IList<LandSurface> GetLandsByParentObject(int nParentObjectId) //rus: функция ищет вложенные обекты 
        {
            if (nParentObjectId <= 0)
                return Empty<LandSurface>.IList;
            // The CTE starts at the given object and repeatedly adds objects whose idParentObject
            // is already collected. Lands of the object itself and of every descendant are
            // therefore returned. The single placeholder is bound to nParentObjectId.
            return @"
with 
/*pg
RECURSIVE --*/
CT(idObject,idParentObject) as 
(
    select RO.idObject, RO.idParentObject from Objects RO where RO.idObject=? 
    union all 
    select O.idObject,O.idParentObject from Objects O inner join CT on O.idParentObject=CT.idObject

) select idLand, UID, Land.idObject, Name, Color from Land inner join CT on Land.idObject=CT.idObject".ToDynamicEnumerable(
                            new DMakeDbParamCommandInfo(Command),
                            makeLandSurface,
                            "@idParentObject", nParentObjectId).ToList();
        }

        public CSExtents GetLandExetnts(int nLandId)
        {
            string sSql = string.Format("select Min(X), Min(Y), Min(Z), Max(X), Max(Y), Max(Z) from LandPoints where idLand={0}", nLandId);
            using (var Cmd = CreateDbCommand(sSql))
            using (DbDataReader R = Cmd.ExecuteReader())
            {
                // MIN/MAX over zero rows still yield one row of NULLs, so a land without points
                // falls through to return null.
                if (R.Read() && !R.IsDBNull(0))
                {
                    return new CSExtents(new CSVectorD3(R.GetDouble(0), R.GetDouble(1), R.GetDouble(2)),
                                        new CSVectorD3(R.GetDouble(3), R.GetDouble(4), R.GetDouble(5)));
                }
            }
            return null;
        }


        public bool ApplyLand(LandSurface land)
        {
            if (land == null || land.Id <= 0)
                return false;

            // True only when at least one row was updated. ModifiedDate is stored with
            // milliseconds dropped.
            return CurrentDbContext.Table(DataExtensions.DefaultTimeout).Land
                .Update(idObject: land.OwnerObjectId, Name: land.Name, Color: land.Color.HasValue ? land.Color.Value.ToString() : null, ModifiedDate: DateTimeExtensions.DropMilliseconds(DateTime.Now))
                .Where(idLand: land.Id) > 0;
        }


        /// <summary>
        /// Calls are compiled only in DEBUG builds. It throws unless the MODEL3D database property
        /// equals "1".
        /// </summary>
        [Conditional("DEBUG")]
        private void assertModel3D()
        {
            if (GetDbProperty("MODEL3D", false) != "1")
                throw new Exception(Lang.Get("VYBRANNAYA", "Выбранная база данных не поддерживается 3D"));
        }
    }
} //CADLibKernel namespace
