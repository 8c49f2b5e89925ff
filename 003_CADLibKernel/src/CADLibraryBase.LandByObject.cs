/*
 * Looks up the land surface attached to an object and returns it as a LandSurfaceEx built from a
 * single Land row, or null for an invalid id.
 */
using System.Data;
using System.Linq;
using System.Web;
using NLog.Targets;
using NLog;
using CoSql;
using FLib;
using Ionic.Zip;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        public LandSurfaceEx GetLandByObject(int nOwnerObjectId)
        {
            // Ids of zero or below yield null without querying the database.
            if (nOwnerObjectId <= 0)
                return null;

            // Only the first Land row whose idObject matches is mapped, and the limit of 1 keeps
            // the query to one row. Origin and the three axis vectors are copied component by
            // component, and OwnerObjectId comes from the argument, not the row.
            return CurrentDbContext
                .QueryFirstOrDefault(db => db.Land.Where(idObject: nOwnerObjectId), row => new LandSurfaceEx
                {
                    Id = row.idLand,
                    Uid = row.UID,
                    OwnerObjectId = nOwnerObjectId,
                    Name = row.Name,
                    Color = row.Color,
                    Origin_X = row.Origin_X,
                    Origin_Y = row.Origin_Y,
                    Origin_Z = row.Origin_Z,
                    XAxis_X = row.XAxis_X,
                    XAxis_Y = row.XAxis_Y,
                    XAxis_Z = row.XAxis_Z,
                    YAxis_X = row.YAxis_X,
                    YAxis_Y = row.YAxis_Y,
                    YAxis_Z = row.YAxis_Z,
                    ZAxis_X = row.ZAxis_X,
                    ZAxis_Y = row.ZAxis_Y,
                    ZAxis_Z = row.ZAxis_Z
                },
                new LightweightDataAccess.QueryOptions { Limit = opt.to_opt<int>(1) });
        }
    }
}
