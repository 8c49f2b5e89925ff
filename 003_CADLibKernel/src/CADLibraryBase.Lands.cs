/*
 * Looks up one land surface record either by numeric id or by GUID through the current database
 * context and maps the matching row into a LandSurface. Both methods return null straight away for
 * a non-positive id or an empty GUID. Any exception is passed to ReportError and also yields null.
 */
using System;
using System.Linq;
using LightweightDataAccess;
using System.Data.Common;

namespace CADLibKernel
{
    /// <summary>
    /// CadLibraryBase
    /// </summary>
    /// <remarks>It's not an actual class; for code formatting/codes editing purpose only.</remarks>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region Methods for Land

        /// <summary>
        /// Get Land by Id.
        /// </summary>
        /// <param name="nLandId"></param>
        /// <returns></returns>
        public LandSurface GetLandById(int nLandId)
        {
            try
            {
                // Ids at or below zero never reach the database; for example 0 returns null at
                // once.
                if (nLandId <= 0)
                {
                    return null;
                }

                // Id comes from the argument rather than the row, because the filter makes them
                // equal; Color is cast to a nullable int so a null column is allowed.
                LandSurface land = CurrentDbContext.QueryFirstOrDefault<LandSurface>(
                    db => (db.Land.Where(idLand: nLandId)),
                    row => new LandSurface()
                    {
                        Id = nLandId,
                        OwnerObjectId = row.idObject,
                        Uid = (Guid)row.UID,
                        Name = (string)row.Name,
                        Color = (int?)row.Color
                    });
                return land;
            }
            catch (Exception ex)
            {
                // The error is reported and then swallowed, so callers cannot tell a failed query
                // from an invalid id.
                ReportError(ex);
                return null;
            }
        }

        /// <summary>
        /// Get Land by UID.
        /// </summary>
        /// <param name="landUid"></param>
        /// <returns></returns>
        public LandSurface GetLandByUid(Guid landUid)
        {
            try
            {
                if (landUid == Guid.Empty)
                {
                    return null;
                }

                // Here Uid comes from the argument and Id is read from the row's idLand column.
                LandSurface land = CurrentDbContext.QueryFirstOrDefault<LandSurface>(
                    db => db.Land.Where(UID: landUid),
                    row => new LandSurface()
                    {
                        Uid = (Guid)landUid,
                        OwnerObjectId = row.idObject,
                        Id = (int)row.idLand,
                        Name = (string)row.Name,
                        Color = (int?)row.Color
                    });
                return land;
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }

            // Reached only after the catch block runs, since a successful lookup returns earlier.
            return null;
        }

        #endregion
    }
}
