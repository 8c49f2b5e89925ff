/*
 * Holds connection settings for a login by database user name and password and turns them into
 * connection strings. MakeConnectionString gives the ODBC or OLE DB form,
 * MakeNativeConnectionString gives the native client form, and FromParameters hands the raw parts
 * to a callback. MakeOSAuthentication, MakeDbmsAuthentication and Copy derive new parameter
 * objects from the current settings.
 */
using System;
using FLib;
using LightweightDataAccess;
using NExtensions;

namespace SyleVik;

public class dbcpDBMSAuthentication : DbConnectParameters
{
    public DbPassword Password;

    public override bool IsOSAuthentication => false;

    /// <summary>
    /// The OS-authentication object carries the server and option settings but no User or Password.
    /// Neither it nor MakeDbmsAuthentication carries NewDatabaseName, which Copy does carry.
    /// </summary>
    public override DbConnectParameters MakeOSAuthentication() {
        return new dbcpOSAuthentication {
            ServerType = ServerType,
            DriverOrProviderName = DriverOrProviderName,
            ConnectTimeout = ConnectTimeout,
            UseOdbcForMSSQL = UseOdbcForMSSQL,
            Server = Server,
            Port = Port,
            Database = Database,
            CheckVersion = CheckVersion,
            ClearChangeLogBeforeUpgrade = ClearChangeLogBeforeUpgrade,
            OnOpen = OnOpen,
            UseUpgradeSessionAPI = UseUpgradeSessionAPI
        };
    }

    /// <summary>
    /// Builds the same server and option settings with the given user and password in place of the
    /// current ones.
    /// </summary>
    public override DbConnectParameters MakeDbmsAuthentication(DbUser userName, DbPassword password) {
        return new dbcpDBMSAuthentication {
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
        };;
    }

    /// <summary>
    /// PostgreSQL always takes the Driver form with Port and no timeout. MSSQL uses ODBC when UseOdbc
    /// holds, otherwise the OLE DB Provider form. Only the MSSQL ODBC form uses NormUserName; the
    /// others pass User as it is.
    /// </summary>
    public override Str MakeConnectionString(DbName dbName) {
        // The tripled braces are format escapes that wrap the driver name in literal braces, e.g.
        // Driver={X}, as ODBC expects for names that contain spaces.
        if (ServerType == EServerType.PGSQL)
            return "Driver={{{0}}};Server={1};Database={2};Uid={3};Pwd={4};Port={5}".With(DriverOrProviderName,
                Server, dbName, User, Password, Port);
        // Any server other than PostgreSQL reaches this point. The timeout is cast to int, so 30.9
        // seconds is written as 30.
        if (UseOdbc)
            return
                "Driver={{{0}}};MARS_Connection=yes;Server={1};Database={2};Uid={3};Pwd={4};Connect Timeout={5};Persist Security Info=True"
                    .With(DriverOrProviderName, Server, dbName, NormUserName, Password, (int)ConnectTimeout.TotalSeconds);
        return
            "Provider={0};OLE DB Services=-4;Data Source={1};Initial Catalog={2};User ID={3};Password={4};Connect Timeout={5};Persist Security Info=True"
                .With(DriverOrProviderName, Server, dbName, User, Password, (int)ConnectTimeout.TotalSeconds);
    }

    /// <summary>
    /// Builds a string for the native client rather than for ODBC or OLE DB. Only MSSQL and
    /// PostgreSQL are handled; any other server type throws.
    /// </summary>
    public override Str MakeNativeConnectionString(DbName dbName) {
        switch (ServerType) {
            case EServerType.MSSQL:
                // Unlike the ODBC and OLE DB forms, the timeout here is passed as a double, so a
                // fractional value such as 1.5 seconds keeps its fraction.
                return "Data Source={0};Initial Catalog={1};User ID={2};Password={3};Connect Timeout={4};Persist Security Info=True"
                    .With(Server, dbName, User, Password, ConnectTimeout.TotalSeconds);
            case EServerType.PGSQL:
                // PostgreSQL's native form puts Port right after Server and uses Timeout, with
                // NormUserName as the user.
                return "Server={0};Port={1};Database={2};Timeout={3};User Id={4};Password={5}".With(Server, Port,
                    dbName, ConnectTimeout.TotalSeconds, NormUserName, Password);
            default:
                throw new InvalidOperationException();
        }
    }

    public override TResult FromParameters<TResult>(Func<DbServerHost, DbServerPort, DbName, DbUser, DbPassword, TResult> calc) {
        // Hands the raw parts, not a formatted string, to calc, so a caller can build its own
        // connection form from the same values.
        return calc(Server, Port, Database, User, Password);
    }

    /// <summary>
    /// Makes a full copy, including NewDatabaseName and the credentials, with only UseOdbcForMSSQL
    /// replaced by the argument.
    /// </summary>
    public override DbConnectParameters Copy(bool useOdbcForMsSql) {
        return new dbcpDBMSAuthentication {
            ServerType = ServerType,
            Server = Server,
            Database = Database,
            NewDatabaseName = NewDatabaseName,
            User = User,
            Password = Password,
            CheckVersion = CheckVersion,
            ClearChangeLogBeforeUpgrade = ClearChangeLogBeforeUpgrade,
            DriverOrProviderName = DriverOrProviderName,
            ConnectTimeout = ConnectTimeout,
            OnOpen = OnOpen,
            Port = Port,
            UseOdbcForMSSQL = useOdbcForMsSql,
            UseUpgradeSessionAPI = UseUpgradeSessionAPI
        };
    }
}
