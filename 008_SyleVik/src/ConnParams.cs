// SyleVik.DbConnectParameters.cs

using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SyleVik
{
    /// <summary>
    /// Параметры подключения с учётом доступных провайдеров и драйверов.
    /// </summary>
    public abstract class DbConnectParameters
    {
        #region Параметры

        public EServerType ServerType;

        public Str DriverOrProviderName;

        /// <summary>
        /// Если этот параметр равен true, то вместо OLE DB-провайдера для подключения к MS SQL будет использоваться ODBC.
        /// </summary>
        public bool UseOdbcForMSSQL;

        public DbServerHost Server;

        public DbServerPort Port;

        internal DbUser User;

        public DbName Database;

        public DbName NewDatabaseName;

        public bool RenameDatabase;

        public bool ClearChangeLogBeforeUpgrade;

        #endregion

        #region Дополнительные параметры

        /// <summary>
        /// Таймаут подключения.
        /// </summary>
        public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Проверять версию репозитария?
        /// </summary>
        public bool CheckVersion = true;

        public Action<DbConnectionInfo> OnOpen;

        public bool UseMinimumDbVersion = false;

        public bool UseUpgradeSessionAPI = true;

        public bool UseSilentMode = false;

        /// <summary>
        /// Имя шаблона репозитария для новых БД.
        /// </summary>
        public string CDETemplate;

        public abstract bool IsOSAuthentication { get; }

        public abstract DbConnectParameters MakeOSAuthentication();

        public abstract DbConnectParameters MakeDbmsAuthentication(DbUser userName, DbPassword password);

        public abstract Str MakeConnectionString(DbName dbName);

        public abstract Str MakeNativeConnectionString(DbName dbName);

        public abstract TResult FromParameters<TResult>(Func<DbServerHost, DbServerPort, DbName, DbUser, DbPassword, TResult> calc);

        #endregion

        #region SQL Server - Driver

        /// <summary>
        /// The buffer receives the installed ODBC driver names, each one terminated by a NUL
        /// character. pcbBufOut returns the number of characters written.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("odbccp32.dll", EntryPoint = "SQLGetInstalledDriversW",
                                                  CharSet = System.Runtime.InteropServices.CharSet.Unicode,
                                                  SetLastError = true)]
        [return: MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Bool)]
        private static extern bool SQLGetInstalledDriversW(
            [InAttribute, OutAttribute()]
            [
                MarshalAs(
                    System.Runtime.InteropServices.UnmanagedType.LPArray,
                    ArraySubType = System.Runtime.InteropServices.UnmanagedType.U2,
                    SizeConst = 65535)] char[] lpszBuf,
            [InAttribute()] ushort cbufMax, [OutAttribute()] out ushort pcbBufOut);

        public static readonly char[] IllegalDatabaseNameCharacters = new[] { ',', ';', '{', '}' };

        /// <summary>
        /// This returns false when the name contains any of the listed characters; for example,
        /// "db;x" is rejected. In connection strings, semicolons separate keys and braces quote
        /// values.
        /// </summary>
        public static bool ValidateDatabaseName(DbName name)
        {
            return name.ToString().IndexOfAny(IllegalDatabaseNameCharacters) < 0;
        }

        #endregion

        #region Нативные строки подключения

        /// <summary>
        /// The user name is lower-cased. The PostgreSQL connection strings use it for uid or User
        /// ID.
        /// </summary>
        protected Str NormUserName { get { return (Str)User.Value.ToString().ToLower(); } }        

        #endregion

        #region OLE DB - Providers

        public static DbConnectParameters Create(EServerType serverType, Str server, Str db, Str user, Str pwd, string strTemplate = null)
        {
            DbConnectParameters dbcp;
            // A non-blank user name selects DBMS authentication with the given password. Otherwise
            // OS authentication is used and pwd is ignored.
            if (!user.IsEmptyOrWhiteSpace)
                dbcp = new dbcpDBMSAuthentication { User = new DbUser(user), Password = new DbPassword(pwd) };
            else
                dbcp = new dbcpOSAuthentication();
            dbcp.ServerType = serverType;
            dbcp.Server = new DbServerHost(server);
            dbcp.Database = new DbName(db);
            dbcp.CDETemplate = strTemplate;
            // UseOdbcForMSSQL is still false at this point, so MS SQL gets an OLE DB provider and
            // any other server type gets an ODBC driver. IntPtr.Size of 8 means a 64-bit process.
            // Port is left at its default.
            dbcp.DriverOrProviderName = (Str)(dbcp.UseOdbc ? SelectOdbcDriver(serverType, IntPtr.Size == 8) : SelectOleDbProvider());
            return dbcp;
        }

        public static DbConnectParameters CreateWithOSAuth(bool useOdbcForMSSQL, EServerType dbmsType, Str server, Str db, string strTemplate = null)
        {
            return CreateWithOSAuth2(useOdbcForMSSQL, dbmsType, server, db, default(DbUser), strTemplate);
        }

        /// <summary>
        /// OS authentication can still carry a user name. For PostgreSQL, MakeConnectionString
        /// turns that name into a uid key.
        /// </summary>
        public static DbConnectParameters CreateWithOSAuth2(bool useOdbcForMSSQL, EServerType dbmsType, Str server, Str db, DbUser userName, string strTemplate = null)
        {
            var dbcp = new dbcpOSAuthentication();
            dbcp.UseOdbcForMSSQL = useOdbcForMSSQL;
            dbcp.ServerType = dbmsType;
            dbcp.Server = new DbServerHost(server);
            dbcp.Database = new DbName(db);
            dbcp.User = userName;
            dbcp.CDETemplate = strTemplate;
            // This condition repeats the rule of the UseOdbc property.
            if (useOdbcForMSSQL || dbmsType != EServerType.MSSQL)
                dbcp.DriverOrProviderName = (Str)SelectOdbcDriver(dbmsType, IntPtr.Size == 8);
            else
                dbcp.DriverOrProviderName = (Str)SelectOleDbProvider();
            return dbcp;
        }

        public static DbConnectParameters CreateWithDbmsAuth(bool useOdbcForMSSQL, EServerType dbmsType, Str server, Str db, Str user, Str password, string strTemplate = null)
        {
            var dbcp = new dbcpDBMSAuthentication { User = new DbUser(user), Password = new DbPassword(password) };
            dbcp.UseOdbcForMSSQL = useOdbcForMSSQL;
            dbcp.ServerType = dbmsType;
            dbcp.Server = new DbServerHost(server);
            dbcp.Database = new DbName(db);
            dbcp.CDETemplate = strTemplate;
            if (useOdbcForMSSQL || dbmsType != EServerType.MSSQL)
                dbcp.DriverOrProviderName = (Str)SelectOdbcDriver(dbmsType, IntPtr.Size == 8);
            else
                dbcp.DriverOrProviderName = (Str)SelectOleDbProvider();
            return dbcp;
        }

        public static DbConnectParameters Create(Str connectionString, Str dbmsType, Str dbProviderName)
        {
            // The builder's indexer throws when the server or database key is missing. user falls
            // back to uid and password falls back to pwd, with an empty string when neither is
            // present. dbmsType text that does not parse falls back to MS SQL.
            var builder = new DbConnectionStringBuilder { ConnectionString = (string)connectionString };

            var res = Create(dbmsType.ToString().TryParseEnumValue<EServerType>().ValueOr(EServerType.MSSQL), (Str)builder["server"].ToString(),
                (Str)builder["database"].ToString(),
              (Str)builder.SafeValue("user", builder.SafeValue("uid", "")).ToString(), (Str)builder.SafeValue("password", builder.SafeValue("pwd", "")).ToString(), null);
            // The port defaults to 5432 and the timeout to 10 seconds, whatever the server type.
            // int.Parse throws on non-numeric values. For example,
            // "server=h;database=d;uid=u;pwd=p" with "PGSQL" yields PostgreSQL with DBMS
            // authentication, user u, port 5432 and a 10-second timeout.
            res.Port = new DbServerPort(int.Parse(builder.SafeValue("port", "5432").ToString()));
            res.ConnectTimeout = new TimeSpan(0, 0, int.Parse(builder.SafeValue("Connect Timeout", "10").ToString()));
            res.CheckVersion = false;
            // A non-blank provider name replaces the driver or provider chosen inside Create.
            if (!dbProviderName.IsEmptyOrWhiteSpace)
            {
                res.DriverOrProviderName = dbProviderName;
            }
            return res;
        }

        /// <summary>
        /// Необходимо ли использовать ODBC для подключения?
        /// </summary>
        public bool UseOdbc
        {
            // Every non-MS SQL server uses ODBC. MS SQL uses OLE DB unless UseOdbcForMSSQL is set.
            get { return UseOdbcForMSSQL || ServerType != EServerType.MSSQL; }
        }

        /// <summary>
        /// Создать экземпляр подключения ADO.NET.
        /// </summary>
        public DbConnectionInfo CreateConnection()
        {
            // The connection is created but not opened. Its connection string targets Database.
            DbConnectionInfo res;
            if (UseOdbc)
                res = new DbConnectionInfo(new OdbcConnection(), ServerType);
            else
                res = new DbConnectionInfo(new OleDbConnection(), ServerType);
            res.ConnectionString = (string)MakeConnectionString();
            return res;
        }

        /// <summary>
        /// Runs the action on an open connection to the server's master database.
        /// </summary>
        public void UsingMaster(Action<DbConnectionInfo> action)
        {
            // Working on a copy keeps this object's Database unchanged. Copy selects the driver or
            // provider again rather than reusing DriverOrProviderName. The master database name is
            // looked up by ServerType, and the using block disposes the connection even if the
            // action throws.
            var dbcp = Copy(UseOdbcForMSSQL);
            dbcp.Database = new DbName((Str)DataExtensions.MasterDatabase[ServerType]);
            using (var master = dbcp.CreateConnection())
            {
                master.Open();
                action(master);
            }
        }

        /// <summary>
        /// Создать строку подключения ADO для имени БД, описанного в параметрах
        /// </summary>
        public Str MakeConnectionString()
        {
            return MakeConnectionString(Database);
        }

        /// <summary>
        /// Возвращает native connection string для имени БД, описанного в параметрах.
        /// </summary>
        public Str MakeNativeConnectionString()
        {
            return MakeNativeConnectionString(Database);
        }

        public abstract DbConnectParameters Copy(bool useOdbcForMsSql);

        /// <summary>
        /// Распаковать параметры.
        /// </summary>
        /// <param name="action">Выполняемое действие.</param>
        public void WithParameters(Action<DbServerHost, DbServerPort, DbName, DbUser, DbPassword> action)
        {
            // The dummy 0 lets the generic FromParameters serve an action that returns nothing.
            this.FromParameters((s, port, d, u, p) => { action(s, port, d, u, p); return 0; });
        }


        #endregion


        public static string SelectOdbcDriver(EServerType dbmsType, bool platform64bit)
        {
            string[] installedDrivers = GetOdbcDriverNames();
            // Enumerable.Intersect yields items in the order of the preferred list, so the first
            // preferred driver that is installed wins. Names are compared without regard to case.
            var avail = PreferredOdbcDrivers(dbmsType, platform64bit).Intersect(installedDrivers, new Eq()).ToArray();
            if (avail.Any())
                return avail.First();
            // When none of the preferred drivers is installed, this marker string becomes the
            // Driver value in the connection string.
            return "***ODBC_DRIVER_NOT_FOUND***";
        }

        /// <summary>
        /// The patterns are tried in list order, and the table is scanned completely for each
        /// pattern. Pattern order therefore decides the result: if both SQLOLEDB and SQLNCLI11 are
        /// installed, SQLNCLI11 is chosen.
        /// </summary>
        static readonly string[] PreferredOleDbProviders =
                {
                    @"SQLNCLI\d+",
                    @"SQLNCLI\.\d+",
                    @"\bSQLOLEDB\b",
                    @"SQLOLEDB\d+",
                    @"SQLOLEDB\.\d+",
                };

        public static string SelectOleDbProvider()
        {
            var table = new OleDbEnumerator().GetElements();
            foreach (var name in PreferredOleDbProviders)
            {
                foreach (var row in table.AsEnumerable())
                {
                    string sourcesName = (string)row["SOURCES_NAME"];
                    // Only rows whose SOURCES_TYPE is 1 and whose name is not blank are matched.
                    // Matching ignores case.
                    if ((int)row["SOURCES_TYPE"] == 1 &&
                        !string.IsNullOrWhiteSpace(sourcesName) &&
                        Regex.IsMatch(sourcesName, name, RegexOptions.IgnoreCase)
                        )
                        return sourcesName;
                }
            }
            return "***OLEDB_PROVIDER_NOT_FOUND***";
        }

        /// <summary>
        /// Получить список имен установленных драйверов ODBC.
        /// </summary>
        /// <returns>Список установленных драйверов ODBC</returns>
        public static string[] GetOdbcDriverNames()
        {
            string[] drivers = null;
            // The buffer holds 65535 characters. When the native call fails, the method returns
            // null.
            char[] buff = new char[ushort.MaxValue];
            ushort bufferOut;
            if (SQLGetInstalledDriversW(buff, ushort.MaxValue, out bufferOut))
            {
                // Copying bufferOut - 1 characters drops the last terminator, and the remaining
                // text is then split on NUL into separate names.
                char[] tmpBuff = new char[bufferOut - 1];
                Array.Copy(buff, tmpBuff, bufferOut - 1);
                drivers = new string(tmpBuff).Split('\0');
            }
            return drivers;
        }

        public static string[] PreferredOdbcDrivers(EServerType dbmsType, bool platform64bit)
        {
            switch (dbmsType)
            {
                case EServerType.MSSQL:
                    // The array order is the preference order used by SelectOdbcDriver.
                    return new[] {
                        "ODBC Driver 13 for SQL Server",
                        "SQL Server Native Client 11.0",
                        "SQL Server Native Client 10.0",
                        "SQL Native Client" };
                case EServerType.PGSQL:
                    // In a 64-bit process, the x64 PostgreSQL driver name is tried first. Any
                    // server type other than MS SQL or PostgreSQL throws.
                    if (platform64bit)
                        return new[] { "PostgreSQL Unicode(x64)", "PostgreSQL Unicode", "Devart ODBC Driver for PostgreSQL" };
                    else
                        return new[] { "PostgreSQL Unicode", "Devart ODBC Driver for PostgreSQL" };
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Сравнение равенства двух строк без учёта регистра.
        /// </summary>
        private class Eq : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return string.Compare(x, y, true) == 0;
            }

            public int GetHashCode(string obj)
            {
                // The hash uses the lower-cased string, so strings that are equal ignoring case
                // hash alike. Intersect relies on this to match case-insensitively.
                return obj.ToLower().GetHashCode();
            }
        }
    }

    internal class dbcpOSAuthentication : DbConnectParameters
    {
        #region DbConnectParameters Members

        /// <summary>
        /// Для этого типа всегда возвращается true.
        /// </summary>
        public override bool IsOSAuthentication
        {
            get { return true; }
        }

        /// <summary>
        /// Для этого типа всегда возвращается this
        /// </summary>
        public override DbConnectParameters MakeOSAuthentication()
        {
            return this;
        }

        /// <summary>
        /// The new object keeps the connection settings and gets the given credentials. Fields not
        /// listed here, such as CDETemplate and NewDatabaseName, keep their defaults.
        /// </summary>
        public override DbConnectParameters MakeDbmsAuthentication(DbUser userName, DbPassword password)
        {
            return new dbcpDBMSAuthentication
            {
                ServerType = ServerType,
                DriverOrProviderName = DriverOrProviderName,
                ConnectTimeout = ConnectTimeout,
                UseOdbcForMSSQL = UseOdbcForMSSQL,
                Server = Server,
                Port = Port,
                Database = Database,
                User = userName,
                Password = password,
                CheckVersion = CheckVersion,
                ClearChangeLogBeforeUpgrade = ClearChangeLogBeforeUpgrade,
                OnOpen = OnOpen,
                UseUpgradeSessionAPI = UseUpgradeSessionAPI
            };
        }

        public override Str MakeConnectionString(DbName dbName)
        {
            // The tripled braces produce a brace-quoted driver name, such as Driver={PostgreSQL
            // Unicode}. A non-blank user becomes a lower-cased uid; otherwise
            // Trusted_Connection=yes is used.
            if (ServerType == EServerType.PGSQL)
                return (Str)"Driver={{{0}}};Server={1};Database={2};Port={3};{4}".With(
                    DriverOrProviderName,
                    Server,
                    dbName,
                    Port,
                    !User.Value.IsEmptyOrWhiteSpace ? "uid=" + NormUserName : "Trusted_Connection=yes");
            // The ODBC form for MS SQL enables MARS and always uses a trusted connection.
            if (UseOdbc)
                return (Str)"Driver={{{0}}};MARS_Connection=yes;Server={1};Database={2};Connect Timeout={3};Trusted_Connection=yes".With(
                    DriverOrProviderName,
                    Server,
                    dbName,
                    (int)ConnectTimeout.TotalSeconds);
            // The OLE DB form for MS SQL uses SSPI integrated security and does not persist
            // security info.
            return (Str)"Provider={0};OLE DB Services=-4;Data Source={1};Initial Catalog={2};Connect Timeout={3};Integrated Security=SSPI;Persist Security Info=False".With(
                DriverOrProviderName,
                Server,
                dbName,
                (int)ConnectTimeout.TotalSeconds);
        }

        public override Str MakeNativeConnectionString(DbName dbName)
        {
            Str res;
            // The native strings name no driver or provider. Any server type other than MS SQL or
            // PostgreSQL throws.
            switch (ServerType)
            {
                case EServerType.MSSQL:
                    res = (Str)@"Data Source={0};Initial Catalog={1};Connect Timeout={2};Integrated Security=SSPI;Persist Security Info=False"
                        .With(
                            Server,
                            dbName,
                            ConnectTimeout.TotalSeconds);
                    break;
                case EServerType.PGSQL:
                    res = (Str)@"Server={0};Port={1};Database={2};Timeout={3};Integrated Security=True;{4}"
                        .With(
                            Server,
                            Port,
                            dbName,
                            ConnectTimeout.TotalSeconds,
                            !User.Value.IsEmptyOrWhiteSpace ? "User ID=" + NormUserName : string.Empty);
                    break;
                default:
                    throw new InvalidOperationException();
            }
            return res;
        }

        public override TResult FromParameters<TResult>(Func<DbServerHost, DbServerPort, DbName, DbUser, DbPassword, TResult> calc)
        {
            // With OS authentication there is no password, so calc receives an empty one.
            return calc(Server, Port, Database, User, new DbPassword(Str.Empty));

        }


        /// <summary>
        /// The driver or provider is chosen again from useOdbcForMsSql, so a DriverOrProviderName
        /// that was set directly is not carried over. CDETemplate and RenameDatabase are not
        /// copied.
        /// </summary>
        public override DbConnectParameters Copy(bool useOdbcForMsSql)
        {
            return new dbcpOSAuthentication
            {
                ServerType = ServerType,
                Server = Server,
                Database = Database,
                User = User,
                NewDatabaseName = NewDatabaseName,
                CheckVersion = CheckVersion,
                ClearChangeLogBeforeUpgrade = ClearChangeLogBeforeUpgrade,
                DriverOrProviderName = (Str)(useOdbcForMsSql || ServerType != EServerType.MSSQL ? SelectOdbcDriver(ServerType, IntPtr.Size == 8) : SelectOleDbProvider()),
                ConnectTimeout = ConnectTimeout,
                OnOpen = OnOpen,
                Port = Port,
                UseOdbcForMSSQL = useOdbcForMsSql,
                UseUpgradeSessionAPI = UseUpgradeSessionAPI
            };
        }

        #endregion
    }
}
