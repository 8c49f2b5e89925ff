using System;
using LightweightDataAccess;

namespace SyleVik
{
    public partial class UpgradeDatabaseBuild
    {
        /// <summary>
        /// Gives the anonymous user of the IIS site a Windows login and a user in this database
        /// (MS SQL only, when a site name is given and the upgrade was not declined).
        /// </summary>
        private void GrantAccessToInternetUser()
        {
            DEPENDS(
                ConfirmUpgrade);

            if (CONDITION(() => UpgradeConfirmed && library.ServerType == EServerType.MSSQL && !string.IsNullOrEmpty(strWebSiteName)))
            {
                DEPENDS(
                    CheckInternetUserLogin);

                if (!InternetUserLoginExists)
                    executeForLogin("DECLARE @l sysname; SET @l = ?; EXEC('CREATE LOGIN ' + QUOTENAME(@l) + ' FROM WINDOWS')");
                executeForLogin(@"DECLARE @l sysname; SET @l = ?;
IF USER_ID(@l) IS NULL EXEC('CREATE USER ' + QUOTENAME(@l) + ' FOR LOGIN ' + QUOTENAME(@l));
EXEC sp_addrolemember 'db_datareader', @l; EXEC sp_addrolemember 'db_datawriter', @l");
            }
        }

        private void CheckInternetUserLogin()
        {
            DEPENDS(
                GetInternetUserSecurityContext);

            InternetUserLoginExists = Convert.ToInt32(executeForLogin("SELECT COUNT(*) FROM sys.server_principals WHERE name = ?", true)) != 0;
        }

        private object executeForLogin(string sql, bool scalar = false)
        {
            using (var cmd = library.Command(sql))
            {
                cmd.AddParameter("login", InternetUserSecurityContext + "\\" + InternetUserName);
                return scalar ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
            }
        }
    }
}
