/*
 * Upgrades an application database from version and revision data kept in XML files next to the
 * installed program. Targets are methods that name their prerequisites through DEPENDS, and they
 * share their results through the instance fields. Upgrade reads the database properties from the
 * DbInfo table and loads UpgradeInfo.xml, plus UpgradeInfo_3D.xml when the 3D property is set. It
 * compares each file's current version and revision with the values stored in the database, asks
 * the user through a callback, and then runs the SQL scripts that are due, batch by batch. The IIS
 * and local-account helpers find the anonymous web user of a named site and the authority it
 * belongs to.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using FLib;
using LightweightDataAccess;
using NBuild;
using NExtensions;

namespace SyleVik
{
    public partial class UpgradeDatabaseBuild : Build
    {
        /// <summary>
        /// confirmUpgrade is called at most from ConfirmUpgrade, and only when version scripts are
        /// pending; it returns whether the upgrade may go ahead.
        /// </summary>
        public UpgradeDatabaseBuild(DbTransactionInfo library, string strWebSiteName, Func<bool> confirmUpgrade)
        {
            this.library = library;
            this.strWebSiteName = strWebSiteName;
            this.confirmUpgrade = confirmUpgrade;
        }

        /// <summary>
        /// Entry target; the internet support step also relies on ConfirmUpgrade and GetAppDir.
        /// </summary>
        public void Upgrade()
        {
            DEPENDS(
                CheckDbConfig,
                UpgradeDatabase,
                InitInternetSupport,
                GrantAccessToInternetUser);
        }

        private void CheckDbConfig()
        {
            DEPENDS(
                CheckDatabaseUpToDate,
                Check3DSupport,
                CheckInternetSupport);
        }

        /// <summary>
        /// UpgradeConfirmed starts as true, so with no pending version scripts the callback is
        /// skipped and revision and internet scripts still run.
        /// </summary>
        private void ConfirmUpgrade()
        {
            DEPENDS(
                CheckDatabaseUpToDate);

            if (CONDITION(() => UpgradeSqlScripts.Any()))
                UpgradeConfirmed = confirmUpgrade();
        }

        private void UpgradeDatabase()
        {
            DEPENDS(
                UpgradeDatabaseVersion,
                UpgradeDatabaseRevision);
        }

        private void UpgradeDatabaseVersion()
        {
            DEPENDS(
                CheckDatabaseUpToDate,
                ConfirmUpgrade);

            // Version scripts run before the revision scripts that UpgradeDatabase lists after
            // them.
            if (CONDITION(() => UpgradeSqlScripts.Any() && UpgradeConfirmed))
                runSqlScripts(library, UpgradeSqlScripts);
        }

        private void UpgradeDatabaseRevision()
        {
            DEPENDS(
                CheckDatabaseUpToDate,
                ConfirmUpgrade);

            if (CONDITION(() => RevisionSqlScripts.Any() && UpgradeConfirmed))
                runSqlScripts(library, RevisionSqlScripts);
        }

        private void InitInternetSupport()
        {
            DEPENDS(
                ConfirmUpgrade,
                GetAppDir);

            // The script sits in Scripts/<ServerType> directly, not in the Upgrade subfolder.
            if (CONDITION(() => !InternetEnabled && UpgradeConfirmed))
                runSqlScripts(library, scriptsPath(AppDir, library.ServerType, "initInternetSupport.sql").ToEnumerable());
        }


        /// <summary>
        /// Looks the site up in the IIS metabase by its ServerComment; First throws when no site
        /// matches strWebSiteName.
        /// </summary>
        private void GetInternetUserName()
        {
            var iis = new DirectoryEntry("IIS://localhost/W3SVC");
            var website =
                iis.Children.Cast<DirectoryEntry>()
                    .Where(de => de.SchemaClassName == "IIsWebServer")
                    .ToList()
                    .First(s => s.Properties["ServerComment"].Value.Equals(strWebSiteName));

            InternetUserName = website.Properties["AnonymousUserName"].Value.ToString();
        }

        private void GetInternetUserSecurityContext()
        {
            DEPENDS(
                GetInternetUserName);

            // Any failure in the account search yields an empty list, which falls through to "NT
            // AUTHORITY".
            if (getLocalMachineUsers().Any(u => u.EqualsNoCase(InternetUserName)))
                InternetUserSecurityContext = Environment.MachineName;
            else
                InternetUserSecurityContext = "NT AUTHORITY";
        }

        private void CheckDatabaseUpToDate()
        {
            DEPENDS(
                GetDbInfo,
                LoadUpgradeInfo,
                GetAppDir);

            // UpgradeInfo and VersionToScript are parallel arrays, so pos pairs each XML file with
            // its own version-to-script map; a missing database property counts as version 0.
            var statuses =
                (from pu in UpgradeInfo.Select((ui, pos) => new {Info = ui, Scripts = VersionToScript[pos]})
                select new
                {
                    Info = pu.Info,
                    Scripts = pu.Scripts,
                    AppVer = parseVersion(pu.Info.Attribute("currentVersion").Value),
                    DbVer = parseVersion(DbInfo.TryGet(pu.Info.Attribute("versionProperty").Value, "0")),
                    AppRev = parseVersion(pu.Info.Attribute("currentRevision").Value),
                    DbRev = parseVersion(DbInfo.TryGet(pu.Info.Attribute("revisionProperty").Value, "0"))
                }).ToList();

            // Takes every script whose version key is at least the database version, in ascending
            // key order. For example, with DbVer 100, AppVer 120 and scripts keyed 90, 100 and
            // 110, it runs 100 and then 110.
            UpgradeSqlScripts =
                statuses
                    .Where(ui => ui.DbVer < ui.AppVer)
                    .Select(ui => ui.Scripts.Keys.Where(ver => ver >= ui.DbVer).Select(ver => ui.Scripts[ver]).ToList())
                    .SelectMany(Func.Identity)
                    .ToArray();

            // Any revision mismatch, higher or lower, selects all revision scripts listed in that
            // file, not only the newer ones.
            RevisionSqlScripts =
                statuses
                    .Where(ui => ui.DbRev != ui.AppRev)
                    .SelectMany(
                        ui =>
                            ui.Info.XPathSelectElements("revision")
                                .Select(xrev => scriptsUpgradePath(AppDir, library.ServerType, xrev.Attribute("script").Value)))
                    .ToArray();

            // Reports an error through Error for each file whose application version is lower than
            // the database version.
            statuses
                .Where(ui => ui.AppVer < ui.DbVer)
                .Iter(ui => Error("Версия базы более новая, чем клиентское приложение. Необходимо обновить клиентское приложение."));
        }

        private void Check3DSupport()
        {
            DEPENDS(
                GetDbInfo);

            // Only the exact value "1" enables 3D support; a missing property counts as "0".
            Enabled3D = DbInfo.TryGet("MODEL3D", "0") == "1";
        }

        private void CheckInternetSupport()
        {
            DEPENDS(
                GetDbInfo);

            InternetEnabled = DbInfo.TryGet("INTERNET", "0") == "1";
        }

        private void GetDbInfo()
        {
            // Reads the DBPROPERTY/DBPROPValue rows into a dictionary; ToDictionary throws when a
            // property name appears twice.
            var dbInfo = (IEnumerable<KeyValuePair<string, string>>) library.Table(kv => new KeyValuePair<string, string>(kv.DBPROPERTY, kv.DBPROPValue)).DbInfo.Go();
            DbInfo = dbInfo.ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        private void LoadUpgradeInfo()
        {
            DEPENDS(
                GetAppDir,
                SelectUpgradeInfoScripts);

            // Each file name is resolved under Scripts/<ServerType>/Upgrade and parsed as XML; the
            // order follows UpgradeInfoScripts.
            UpgradeInfo = UpgradeInfoScripts.Select(s => XElement.Load(scriptsUpgradePath(AppDir, library.ServerType, s)))
                .ToArray();

            // Each upgrade element maps its version, scaled by parseVersion, to the full script
            // path; the sorted list keeps ascending keys, which the script selection relies on.
            VersionToScript =
                UpgradeInfo
                    .Select(
                        ui =>
                            ui.XPathSelectElements("upgrade")
                                .ToSortedList(u => parseVersion(u.Attribute("version").Value),
                                    u => scriptsUpgradePath(AppDir, library.ServerType, u.Attribute("script").Value))).ToArray();
        }

        private void GetAppDir()
        {
            // Takes the parent of the folder that holds the assembly, so for <root>/bin/app.dll it
            // yields <root>.
            AppDir = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.Parent.FullName;
        }

        private void SelectUpgradeInfoScripts()
        {
            DEPENDS(
                Check3DSupport);

            // The base file always comes first, so index 0 of UpgradeInfo refers to it.
            UpgradeInfoScripts.Add("UpgradeInfo.xml");

            if (Enabled3D)
                UpgradeInfoScripts.Add("UpgradeInfo_3D.xml");
        }

        /// <summary>
        /// Scales a decimal version by 100 and truncates it, using the invariant culture: "1.05"
        /// gives 105, "1.055" gives 105, and text that does not parse gives 0.
        /// </summary>
        private static int parseVersion(string strVersion)
        {
            decimal d;
            if (!Decimal.TryParse(strVersion, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                d = 0;
            return (int) (100*d);
        }

        private static string scriptsPath(string strAppDir, EServerType dbmsType, string strFilePath)
        {
            return Path.Combine(strAppDir, "Scripts", dbmsType.ToString(), strFilePath);
        }

        private static string scriptsUpgradePath(string strAppDir, EServerType dbmsType, string strFilePath)
        {
            return Path.Combine(strAppDir, "Scripts", dbmsType.ToString(), "Upgrade", strFilePath);
        }

        private static void runSqlScripts(DbTransactionInfo library, IEnumerable<string> scripts)
        {
            foreach (var script in scripts)
            {
                // MSSQL scripts are read as code page 1251 and PGSQL scripts as UTF-8; for any
                // other server type the encoding is left null.
                var encoding = default(Encoding);
                switch (library.ServerType)
                {
                    case EServerType.MSSQL:
                        encoding = Encoding.GetEncoding(1251);
                        break;
                    case EServerType.PGSQL:
                        encoding = Encoding.UTF8;
                        break;
                }

                // Splits each script file into batches at "GO" separators and runs each batch as a
                // non-query on the shared command, one file after another.
                var sqlBatch = new SqlBatchParser(script, encoding).GetBatches("GO");

                foreach (var strSqlStatement in sqlBatch)
                    strSqlStatement.NonQuery(library.Command);
            }
        }

        /// <summary>
        /// Lists the names of local machine accounts; any exception gives an empty list instead.
        /// </summary>
        private static List<string> getLocalMachineUsers()
        {
            try
            {
                var ctx = new PrincipalContext(ContextType.Machine);
                var up = new UserPrincipal(ctx);
                var search = new PrincipalSearcher(up);
                var users = new List<string>();
                // A loop, not a lambda: a lambda's cached delegate would make every lambda of this
                // class load System.DirectoryServices.AccountManagement, which Mono lacks.
                foreach (var p in search.FindAll())
                    users.Add(p.Name);
                return users;
            }
            catch
            {
                // The shared empty list from Empty<string> is returned rather than a new one.
                return Empty<string>.List;
            }
        }

        private DbTransactionInfo library;
        private string strWebSiteName;
        private Func<bool> confirmUpgrade;
        /// <summary>
        /// Database property names mapped to their values, filled by GetDbInfo.
        /// </summary>
        private Dictionary<string, string> DbInfo;
        private bool InternetEnabled;
        private bool Enabled3D;
        private string AppDir;
        /// <summary>
        /// Parsed upgrade XML files, in the order of UpgradeInfoScripts.
        /// </summary>
        private XElement[] UpgradeInfo;
        /// <summary>
        /// One map per UpgradeInfo element, giving the scaled version and its script path.
        /// </summary>
        private SortedList<int, string>[] VersionToScript;
        private string[] UpgradeSqlScripts;
        private string[] RevisionSqlScripts;
        /// <summary>
        /// Appended to by SelectUpgradeInfoScripts and never cleared, so it assumes that target
        /// runs once per instance.
        /// </summary>
        private List<string> UpgradeInfoScripts = new List<string>();
        private bool UpgradeConfirmed = true;

        private string InternetUserName;
        /// <summary>
        /// Either the machine name, for a local account, or "NT AUTHORITY".
        /// </summary>
        private string InternetUserSecurityContext;
        private bool InternetUserLoginExists;
    }
}
