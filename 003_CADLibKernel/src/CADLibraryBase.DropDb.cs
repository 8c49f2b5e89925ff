/*
 * Deletes a database by running a DROP DATABASE statement over a connection to the master
 * database.
 */
using LightweightDataAccess;
using SyleVik;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        public static void DropDb(DbConnectParameters dbcp)
        {
            // Doubling embedded double quotes keeps the whole name one quoted identifier.
            dbcp.UsingMaster(master => string.Format("DROP DATABASE \"{0}\"", dbcp.Database.ToString().Replace("\"", "\"\"")).NonQuery(new DMakeDbCommandInfo(master.Command)));
        }
    }
}
