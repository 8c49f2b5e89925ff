/*
 * Runs the database connection dialog as a view model. It keeps server type, authentication mode,
 * user, password and port in reactive fields, and reads and writes host, port and database name
 * through shared Module state. From these it builds DbConnectParameters. The constructor starts
 * two background loops, one listing servers and one listing databases; the dialog posts requests
 * to their mailboxes, and results come back through Progress<T> callbacks that replace the
 * observable lists. try_connect saves the settings, builds parameters and opens a test connection,
 * keeping any exception in lastError for the message controls. An explicit SetConnectionParameters
 * call suppresses the next settings load.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading.Tasks;
using SyleVik;
using Dependency;
using DependencyCollections;
using FLib;
using LightweightDataAccess;
using CymeVia;
using NExtensions;

namespace NordeNia
{
    /// <summary>
    /// Диалог соединения с сервером базы данных
    /// </summary>
    public class vmDbConnect : ViewModel
    {
        /// <summary>
        /// Suggested name for a new or renamed database, computed by makeNewDatabaseName.
        /// </summary>
        private readonly D<Str> NewDatabaseName;
        /// <summary>
        /// Host for which the last database search was started; DbConnectDatabase searches again
        /// when the current host differs.
        /// </summary>
        private DbServerHost lastUsedServer;
        /// <summary>
        /// Set by SetConnectionParameters so the next load_settings keeps the parameters passed in;
        /// load_settings clears it after one call.
        /// </summary>
        private bool skipLoadSettings;
        /// <summary>
        /// Rename flag from the last try_connect, copied into the result of the parameterless
        /// MakeConnectionParameters.
        /// </summary>
        private bool setRenameDatabase;
        private readonly Independent<bool> createMode = IndependentHelpers.ToIndependent(false, null);
        private readonly I<Exception> lastError = new I<Exception>(null, null);
        private readonly Independent<EServerType> serverType = IndependentHelpers.ToIndependent(EServerType.MSSQL, null);
        private readonly Independent<bool> useOdbc = IndependentHelpers.ToIndependent(true, null);
        private readonly Independent<bool> dbmsAuth = IndependentHelpers.ToIndependent(false, null);
        /// <summary>
        /// Starts as the current Windows account name; it is passed as the user name only for PGSQL
        /// with OS authentication.
        /// </summary>
        private readonly Independent<DbUser> osUser = IndependentHelpers.ToIndependent(new DbUser((Str)WindowsIdentity.GetCurrent().Name), null);
        private readonly Independent<DbUser> dbmsUser = IndependentHelpers.ToIndependent(default(DbUser), null);
        private readonly Independent<DbPassword> password = IndependentHelpers.ToIndependent(default(DbPassword), null);
        private readonly I<bool> connectRouterWithSameCredentials = IndependentHelpers.ToI(true, null);
        /// <summary>
        /// Placeholder list entry shown while a search runs; choosing it sets an empty host or
        /// database name.
        /// </summary>
        private readonly Str SearchInProgress = (Str)"(идёт поиск...)";
        private readonly IndependentList<Str> servers = new IndependentList<Str>();
        /// <summary>
        /// Last successful server list, shown at once when a new search starts instead of the two
        /// localhost aliases.
        /// </summary>
        private Str[] previouslyFoundServers = Empty<Str>.Array;
        private readonly IndependentList<Str> databases = new IndependentList<Str>();
        /// <summary>
        /// Request queue of the server search loop; Progress&lt;T&gt; raises ProgressChanged on the
        /// synchronization context captured when it is constructed, here while the view model is
        /// created.
        /// </summary>
        private Mailbox<eServerSearchMsg, ServerSearchInputMsg> ServerSearch = new Mailbox<eServerSearchMsg, ServerSearchInputMsg>();
        private Progress<ServerSearchOutputMsg> ServerSearchReply = new Progress<ServerSearchOutputMsg>();
        private Mailbox<eDatabaseSearchMsg, DatabaseSearchInputMsg> DatabaseSearch = new Mailbox<eDatabaseSearchMsg, DatabaseSearchInputMsg>();
        private Progress<DatabaseSearchOutputMsg> DatabaseSearchReply = new Progress<DatabaseSearchOutputMsg>();

        /// <summary>
        /// Attaches the reply handlers and starts both search loops. Each loop waits on its mailbox
        /// until it dequeues an Exit message.
        /// </summary>
        public vmDbConnect()
        {
            NewDatabaseName = new D<Str>(makeNewDatabaseName, null);
            ServerSearchReply.ProgressChanged += serverSearchEnded;
            DatabaseSearchReply.ProgressChanged += databaseSearchEnded;
            Task.Run(() => new p_ServerSearch().Run(ServerSearch, ServerSearchReply));
            Task.Run(() => new p_DatabaseSearch().Run(DatabaseSearch, DatabaseSearchReply));
        }

        public bool CreateMode
        {
            get { return createMode.Value; }
            set { createMode.Value = value; }
        }

        public bool ConnectRouterWithSameCredentials
        {
            get { return connectRouterWithSameCredentials.Value; }
        }

        /// <summary>
        /// Applies externally supplied parameters only when the server or the database is not
        /// blank. For example, with both blank nothing changes and saved settings load as usual.
        /// Otherwise skipLoadSettings is set so the next dialog reset keeps these values.
        /// </summary>
        public void SetConnectionParameters(DbConnectParameters dbcp)
        {
            if (!dbcp.Server.Value.IsEmptyOrWhiteSpace || !dbcp.Database.Value.IsEmptyOrWhiteSpace)
            {
                Module.DbHostName = dbcp.Server;
                Module.DbPort = dbcp.Port;
                Module.DbName = dbcp.Database;
                dbmsAuth.Value = !dbcp.IsOSAuthentication;
                if (!dbcp.IsOSAuthentication)
                {
                    // Only DBMS authentication carries a user and password to copy.
                    dbcp.WithParameters((DbServerHost s, DbServerPort pt, DbName d, DbUser u, DbPassword p) =>
                    {
                        dbmsUser.Value = u;
                        password.Value = p;
                    });
                }
                skipLoadSettings = true;
            }
        }

        /// <summary>
        /// Uses the database chosen in the dialog and adds the rename choice recorded by the last
        /// try_connect.
        /// </summary>
        public DbConnectParameters MakeConnectionParameters()
        {
            DbConnectParameters dbcp = MakeConnectionParameters(Module.DbName);
            dbcp.RenameDatabase = setRenameDatabase;
            return dbcp;
        }

        /// <summary>
        /// Builds parameters for an explicit host, port and database. With OS authentication no
        /// user name is passed here, unlike the DbName overload.
        /// </summary>
        public DbConnectParameters MakeConnectionParameters(DbServerHost host, DbServerPort port, DbName db)
        {
            DbConnectParameters dbcp;
            if (DbmsAuth)
                dbcp = DbConnectParameters.CreateWithDbmsAuth(UseOdbc, serverType.Value, host.Value, db.Value, dbmsUser.Value.Value, password.Value.Value, null);
            else
                dbcp = DbConnectParameters.CreateWithOSAuth(UseOdbc, serverType.Value, host.Value, db.Value, null);
            // Every parameter set carries the current suggested new name, whether or not a rename
            // is requested.
            dbcp.NewDatabaseName = new DbName(NewDatabaseName.Value);
            dbcp.Port = port;
            return dbcp;
        }

        /// <summary>
        /// Uses the dialog's host and port with a given database, for example the master database
        /// in create mode or for listing databases.
        /// </summary>
        public DbConnectParameters MakeConnectionParameters(DbName dbName)
        {
            DbConnectParameters dbcp;
            if (DbmsAuth)
            {
                dbcp = DbConnectParameters.CreateWithDbmsAuth(UseOdbc, serverType.Value, Module.DbHostName.Value, dbName.Value, dbmsUser.Value.Value, password.Value.Value, null);
            }
            else
            {
                // Only PostgreSQL with OS authentication sends the OS user name; otherwise the
                // user stays default.
                DbUser user = UseOsUserName ? new DbUser((Str)osUser.Value) : default(DbUser);
                dbcp = DbConnectParameters.CreateWithOSAuth2(UseOdbc, serverType.Value, Module.DbHostName.Value, dbName.Value, user, null);
            }
            dbcp.NewDatabaseName = new DbName(NewDatabaseName.Value);
            dbcp.Port = Module.DbPort;
            return dbcp;
        }

        /// <summary>
        /// Replaces each illegal character with '-', then appends " (2)", " (3)" and so on while
        /// the name is already in the database list. For example, "Sales" with "Sales" and "Sales
        /// (2)" listed gives "Sales (3)". The loop stops at i = 100, so if every suffix is taken
        /// the result is "Sales (99)".
        /// </summary>
        private Str makeNewDatabaseName()
        {
            Str name = Module.DbName.Value;
            foreach (char c in DbConnectParameters.IllegalDatabaseNameCharacters)
                name = (Str)name.ToString().Replace(c, '-');
            Str baseName = name;
            for (int i = 2; databases.Contains(name) && i < 100; i++)
                name = (Str)((string)baseName + " (" + i.ToString() + ")");
            return name;
        }

        /// <summary>
        /// Each dialog reset reloads saved settings; the title depends on whether a new database is
        /// being created.
        /// </summary>
        private void LoginDlg()
        {
            base.RESET_DIALOG(() => load_settings());
            base.TEXT(() => createMode.Value
                ? Common.Lang.Get("SOZDANIE", "Создание новой базы")
                : Common.Lang.Get("SOEDINENIE_S", "Соединение с базой данных"));
        }

        private void frmDbConnect()
        {
            LoginDlg();
        }

        /// <summary>
        /// PostgreSQL always goes through ODBC, whatever the checkbox says.
        /// </summary>
        private bool UseOdbc
        {
            get { return useOdbc.Value || serverType.Value == EServerType.PGSQL; }
        }

        private bool DbmsAuth
        {
            get { return dbmsAuth.Value; }
        }

        /// <summary>
        /// True only for OS authentication against PostgreSQL, the case where the OS user name is
        /// sent.
        /// </summary>
        private bool UseOsUserName
        {
            get { return !DbmsAuth && serverType.Value == EServerType.PGSQL; }
        }

        /// <summary>
        /// Server drop-down. Opening it with an empty list starts a search. Both the list-selection
        /// and the typed-text setters turn the placeholder into an empty host.
        /// </summary>
        public void DbConnectServer()
        {
            base.stdDropDown<Str>(
                () =>
                {
                    if (!servers.Any())
                        startServerSearch();
                    return servers;
                },
                (Str svr) => (string)svr,
                () => (string)Module.DbHostName.Value,
                (Str svr) => { Module.DbHostName = new DbServerHost(svr != SearchInProgress ? svr : Str.Empty); },
                (string svr) => { Module.DbHostName = new DbServerHost(svr != SearchInProgress ? new Str(svr) : Str.Empty); });
        }

        /// <summary>
        /// Database drop-down. It searches again when the list is empty or the host changed since
        /// the last search; a failed search clears the list, so the next opening retries.
        /// </summary>
        public void DbConnectDatabase()
        {
            base.stdDropDown<Str>(
                () =>
                {
                    if (!databases.Any() || Module.DbHostName != lastUsedServer)
                        startDatabaseSearch();
                    return databases;
                },
                (Str db) => (string)db,
                () => (string)Module.DbName.Value,
                (Str db) => { Module.DbName = new DbName(db != SearchInProgress ? db : Str.Empty); },
                (string db) => { Module.DbName = new DbName(db != SearchInProgress ? new Str(db) : Str.Empty); });
        }

        /// <summary>
        /// OS authentication and DBMS authentication act as a pair of options over the single
        /// dbmsAuth flag.
        /// </summary>
        private void DbConnectOSAuth()
        {
            base.VALUE(() => !DbmsAuth);
            base.ACTION(() => { dbmsAuth.Value = false; });
        }

        private void DbConnectDbmsAuth()
        {
            base.VALUE(() => DbmsAuth);
            base.ACTION(() => { dbmsAuth.Value = true; });
        }

        /// <summary>
        /// The user field is hidden only for OS authentication against MSSQL.
        /// </summary>
        private void DbConnectUserLabel()
        {
            base.HIDDEN(() => !DbmsAuth && serverType.Value != EServerType.PGSQL);
        }

        /// <summary>
        /// The text box edits the DBMS user under DBMS authentication and the OS user otherwise.
        /// </summary>
        private void DbConnectUser()
        {
            DbConnectUserLabel();
            base.stdTextBox(
                () => DbmsAuth ? dbmsUser.Value.ToString() : osUser.Value.ToString(),
                (string text) => { (DbmsAuth ? dbmsUser : osUser).Value = new DbUser((Str)text); },
                null);
        }

        private void DbConnectPasswordLabel()
        {
            base.HIDDEN(() => !DbmsAuth);
        }

        /// <summary>
        /// The password row shows only under DBMS authentication.
        /// </summary>
        public void DbConnectPassword()
        {
            DbConnectPasswordLabel();
            base.PASSWORD_CHAR(() => '•');
            base.stdTextBox(
                () => password.Value.ToString(),
                (string text) => { password.Value = new DbPassword((Str)text); },
                null);
        }

        /// <summary>
        /// Uses the password row's visibility rule, so this option is hidden under OS
        /// authentication.
        /// </summary>
        private void DbConnectRouterWithSameCredentials()
        {
            DbConnectPasswordLabel();
            base.VALUE(() => connectRouterWithSameCredentials.Value);
            base.ACTION(() => { connectRouterWithSameCredentials.Value = !connectRouterWithSameCredentials.Value; });
        }

        /// <summary>
        /// Each option instance is bound to a type code. It is checked only for "MS" with MSSQL or
        /// "PG" with PGSQL; choosing it maps "MS" to MSSQL and every other code to PGSQL.
        /// </summary>
        public void DbConnectServerType(string type)
        {
            base.VALUE(() => type == "MS" && serverType.Value == EServerType.MSSQL
                          || type == "PG" && serverType.Value == EServerType.PGSQL);
            base.ACTION(() => { serverType.Value = type == "MS" ? EServerType.MSSQL : EServerType.PGSQL; });
        }

        /// <summary>
        /// The ODBC option is shown only for MSSQL, since PostgreSQL always uses ODBC.
        /// </summary>
        private void DbConnectOdbcLabel()
        {
            base.HIDDEN(() => serverType.Value != EServerType.MSSQL);
        }

        private void DbConnectOdbc()
        {
            DbConnectOdbcLabel();
            base.VALUE(() => useOdbc.Value);
            base.ACTION(() => { useOdbc.Value = !useOdbc.Value; });
        }

        private void DbConnectPortLabel()
        {
            base.HIDDEN(() => serverType.Value != EServerType.PGSQL);
        }

        /// <summary>
        /// The cast to int drops any fractional part of the entered value, so 5432.7 becomes 5432.
        /// </summary>
        public void DbConnectPort()
        {
            base.HIDDEN(() => serverType.Value != EServerType.PGSQL);
            base.VALUE(() => (decimal)Module.DbPort.Value);
            base.SET_VALUE((decimal port) => { Module.DbPort = new DbServerPort((int)port); });
        }

        /// <summary>
        /// Hidden when there is no error and the name is valid. A connection error, or an invalid
        /// name in create mode, shows the error icon. An invalid name of an existing database shows
        /// only a warning, because that database can still be opened or renamed.
        /// </summary>
        private void DbConnectGraphicMessage()
        {
            base.HIDDEN(() => lastError.Value == null && dbNameOK);
            base.IMAGE(() =>
            {
                if (lastError.Value != null)
                    return Module.ErrorIcon;
                if (!dbNameOK && createMode.Value)
                    return Module.ErrorIcon;
                if (!dbNameOK && !createMode.Value)
                    return Module.WarningIcon;
                return null;
            });
        }

        /// <summary>
        /// Shows the connection error first. Otherwise, for an invalid name, it lists the illegal
        /// characters, and when opening it also offers the rename target from NewDatabaseName.
        /// </summary>
        private void DbConnectMessage()
        {
            base.HIDDEN(() => dbNameOK && lastError.Value == null);
            base.TEXT(() =>
            {
                if (lastError.Value != null)
                    return lastError.Value.Message;
                string illegalCharacters = CollectionExtensions.JoinWith(DbConnectParameters.IllegalDatabaseNameCharacters, CollectionExtensions.Inf(string.Empty));
                if (!dbNameOK && createMode.Value)
                    return "Название БД не должно содержать символов: " + illegalCharacters;
                if (!dbNameOK && !createMode.Value)
                    return "Название БД не должно содержать символов: {0}\r\nВыберите OK для автоматического переименования БД в '{1}' (требуются права администратора).\r\nВыберите OK/Открыть без переименования, чтобы открыть БД без переименования.\r\n"
                        .With(illegalCharacters, (object)NewDatabaseName.Value);
                return string.Empty;
            });
        }

        /// <summary>
        /// Enabled when host and name are not blank and the name is valid, or when an existing
        /// database is being opened. An invalid existing name is passed as a rename request.
        /// </summary>
        private void DbConnectAccept()
        {
            base.ENABLED(() =>
                !Module.DbHostName.Value.IsEmptyOrWhiteSpace
                && !Module.DbName.Value.IsEmptyOrWhiteSpace
                && (dbNameOK || !createMode.Value));
            base.OK_ACTION(() => try_connect(!dbNameOK));
        }

        /// <summary>
        /// Offered only for an invalid name of an existing database; it connects without asking for
        /// a rename.
        /// </summary>
        private void DbConnectAcceptNoRename()
        {
            base.ENABLED(() =>
                !Module.DbHostName.Value.IsEmptyOrWhiteSpace
                && !Module.DbName.Value.IsEmptyOrWhiteSpace
                && !dbNameOK && !createMode.Value);
            base.OK_ACTION(() => try_connect(false));
        }

        private bool dbNameOK
        {
            get { return DbConnectParameters.ValidateDatabaseName(Module.DbName); }
        }

        /// <summary>
        /// Saves settings before the attempt, so even a failed attempt is persisted. In create mode
        /// the target database does not exist yet, so it connects to the server's master database.
        /// The connection is opened and disposed at once; on failure the exception goes to
        /// lastError and false is returned.
        /// </summary>
        private bool try_connect(bool setRenameDb)
        {
            setRenameDatabase = setRenameDb;
            save_settings();
            lastError.Value = null;
            try
            {
                DbConnectParameters dbcp;
                if (createMode.Value)
                    dbcp = MakeConnectionParameters(new DbName((Str)DataExtensions.MasterDatabase[serverType.Value]));
                else
                    dbcp = MakeConnectionParameters();
                using (DbConnectionInfo connection = dbcp.CreateConnection())
                {
                    connection.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                lastError.Value = ex;
                return false;
            }
        }

        /// <summary>
        /// Hands the current parameters to the host's save callback when one is set.
        /// </summary>
        private void save_settings()
        {
            if (Module.SaveConnectionParameters != null)
                Module.SaveConnectionParameters.Invoke(MakeConnectionParameters());
        }

        /// <summary>
        /// Restores saved settings unless SetConnectionParameters supplied them just before. Under
        /// DBMS authentication only the user is restored, not the password. Under OS authentication
        /// a blank saved user keeps the current Windows account name.
        /// </summary>
        private void load_settings()
        {
            if (Module.LoadConnectionParameters != null && !skipLoadSettings)
            {
                DbConnectParameters dbcp = Module.LoadConnectionParameters.Invoke();
                dbcp.WithParameters((DbServerHost s, DbServerPort pt, DbName d, DbUser u, DbPassword p) =>
                {
                    serverType.Value = dbcp.ServerType;
                    Module.DbHostName = s;
                    Module.DbPort = pt;
                    Module.DbName = d;
                    dbmsAuth.Value = !dbcp.IsOSAuthentication;
                    if (!dbcp.IsOSAuthentication)
                    {
                        dbmsUser.Value = u;
                        return;
                    }
                    if (!u.Value.IsEmptyOrWhiteSpace)
                        osUser.Value = u;
                });
            }
            // Cleared after every call, so the skip covers only one reset.
            skipLoadSettings = false;
        }

        /// <summary>
        /// Shows the previous results, or the two localhost aliases, followed by the placeholder
        /// until the background reply replaces the list.
        /// </summary>
        private void startServerSearch()
        {
            Str[] localhost = new Str[] { new Str("(local)"), new Str("localhost") };
            servers.Replace(previouslyFoundServers.Any() ? previouslyFoundServers : localhost);
            servers.Add(SearchInProgress);
            ServerSearch.PostMessage(eServerSearchMsg.GetServerList, new ServerSearchInputMsg { DbmsType = serverType.Value, Localhost = localhost }, null);
        }

        /// <summary>
        /// A failed search clears the list, so the next drop-down opening searches again. After
        /// success, a current host missing from the list is replaced by the first found host.
        /// </summary>
        private void serverSearchEnded(object sender, ServerSearchOutputMsg e)
        {
            if (e.Error != null)
            {
                lastError.Value = e.Error;
                servers.Clear();
                return;
            }
            lastError.Value = null;
            servers.Replace(e.Hosts);
            previouslyFoundServers = servers.ToArray();
            if (servers.Any() && !servers.Any(svr => svr == Module.DbHostName.Value))
                Module.DbHostName = new DbServerHost(CollectionExtensions.First(servers));
        }

        /// <summary>
        /// Records the host before posting, so the drop-down can tell when the host changes. The
        /// listing connects to the master database with the dialog's current credentials.
        /// </summary>
        private void startDatabaseSearch()
        {
            databases.Replace(new Str[] { SearchInProgress });
            lastUsedServer = Module.DbHostName;
            DatabaseSearch.PostMessage(eDatabaseSearchMsg.GetDatabaseList, new DatabaseSearchInputMsg { Dbcp = MakeConnectionParameters(new DbName((Str)DataExtensions.MasterDatabase[serverType.Value])) }, null);
        }

        /// <summary>
        /// Same handling as for servers: an error clears the list, and a current name not in the
        /// result is replaced by the first database.
        /// </summary>
        private void databaseSearchEnded(object sender, DatabaseSearchOutputMsg e)
        {
            if (e.Error != null)
            {
                lastError.Value = e.Error;
                databases.Clear();
                return;
            }
            lastError.Value = null;
            databases.Replace(e.Databases);
            if (databases.Any() && !databases.Any(db => db == Module.DbName.Value))
                Module.DbName = new DbName(CollectionExtensions.First(databases));
        }

        private class ServerSearchInputMsg
        {
            public EServerType DbmsType;
            public Str[] Localhost;
        }

        private class ServerSearchOutputMsg
        {
            public Str[] Hosts;
            public Exception Error;
        }

        /// <summary>
        /// Background loop that serves server list requests from its mailbox and reports each
        /// result or exception through the Progress reply.
        /// </summary>
        private class p_ServerSearch
        {
            public void Run(Mailbox<eServerSearchMsg, ServerSearchInputMsg> mailbox, IProgress<ServerSearchOutputMsg> reply)
            {
                // The inner loop drains every queued message after each wake-up; Exit stops it
                // even if more messages are queued.
                bool exit = false;
                while (!exit)
                {
                    mailbox.WaitForIncomingMessage();
                    Msg<eServerSearchMsg, ServerSearchInputMsg> msg;
                    while (!exit && mailbox.TryDequeue(out msg))
                    {
                        switch (msg.Code)
                        {
                            case eServerSearchMsg.Exit:
                                exit = true;
                                break;
                            case eServerSearchMsg.GetServerList:
                                try
                                {
                                    Str hostName = (Str)Dns.GetHostName();
                                    // The result always starts with the localhost aliases sent by
                                    // the request; PostgreSQL gets only these.
                                    List<Str> hosts = new List<Str>(msg.InputData.Localhost);
                                    if (msg.InputData.DbmsType == EServerType.MSSQL)
                                    {
                                        using (DataTable table = SqlDataSourceEnumerator.Instance.GetDataSources())
                                        {
                                            foreach (DataRow row in table.Rows)
                                            {
                                                // Enumerated entries whose server name matches this
                                                // machine's DNS name, compared by EqualsCCIC, are
                                                // skipped because the localhost aliases already
                                                // stand for them. Named instances are added as
                                                // "SERVER\INSTANCE".
                                                if (!row["ServerName"].ToString().EqualsCCIC((string)hostName))
                                                {
                                                    string instance = row["InstanceName"].ToString();
                                                    hosts.Add((Str)(row["ServerName"].ToString() + (string.IsNullOrWhiteSpace(instance) ? string.Empty : "\\" + instance)));
                                                }
                                            }
                                        }
                                    }
                                    reply.Report(new ServerSearchOutputMsg { Hosts = hosts.ToArray() });
                                }
                                catch (Exception ex)
                                {
                                    // Any failure, including name lookup or enumeration, is
                                    // reported instead of ending the loop.
                                    reply.Report(new ServerSearchOutputMsg { Error = ex });
                                }
                                break;
                        }
                    }
                }
            }
        }

        private class DatabaseSearchInputMsg
        {
            public DbConnectParameters Dbcp;
        }

        private class DatabaseSearchOutputMsg
        {
            public Str[] Databases;
            public Exception Error;
        }

        private class p_DatabaseSearch
        {
            /// <summary>
            /// Background loop that opens each request's connection and reports the sorted user
            /// database names or the exception.
            /// </summary>
            public void Run(Mailbox<eDatabaseSearchMsg, DatabaseSearchInputMsg> mailbox, IProgress<DatabaseSearchOutputMsg> reply)
            {
                bool exit = false;
                while (!exit)
                {
                    mailbox.WaitForIncomingMessage();
                    Msg<eDatabaseSearchMsg, DatabaseSearchInputMsg> msg;
                    while (!exit && mailbox.TryDequeue(out msg))
                    {
                        switch (msg.Code)
                        {
                            case eDatabaseSearchMsg.Exit:
                                exit = true;
                                break;
                            case eDatabaseSearchMsg.GetDatabaseList:
                                try
                                {
                                    using (DbConnectionInfo connection = msg.InputData.Dbcp.CreateConnection())
                                    {
                                        connection.Open();
                                        string[] names = Empty<string>.Array;
                                        // System database names are quoted in single quotes and
                                        // joined into the NOT IN list so they are left out of the
                                        // result.
                                        string systemDatabases = DataExtensions.SystemDatabases[msg.InputData.Dbcp.ServerType]
                                            .Select(name => name.Quote('\''))
                                            .JoinWithComma(true);
                                        // A server type without a case here yields an empty list.
                                        switch (msg.InputData.Dbcp.ServerType)
                                        {
                                            case EServerType.MSSQL:
                                                names = DataExtensions.ToEnumerable(
                                                    "SELECT name FROM sys.databases WHERE name NOT IN ({0}) ORDER BY name".With(systemDatabases),
                                                    connection.Command,
                                                    (IDataRecord row) => row.GetString(0)).ToArray();
                                                break;
                                            case EServerType.PGSQL:
                                                names = DataExtensions.ToEnumerable(
                                                    "SELECT datname FROM pg_database WHERE datname NOT IN ({0}) ORDER BY datname".With(systemDatabases),
                                                    connection.Command,
                                                    (IDataRecord row) => row.GetString(0)).ToArray();
                                                break;
                                        }
                                        Str[] databases = names.Select(n => new Str(n)).ToArray();
                                        reply.Report(new DatabaseSearchOutputMsg { Databases = databases });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    reply.Report(new DatabaseSearchOutputMsg { Error = ex });
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Message codes for the database search loop; Exit ends it.
        /// </summary>
        private enum eDatabaseSearchMsg
        {
            Exit = 0,
            GetDatabaseList = 1,
        }

        /// <summary>
        /// Message codes for the server search loop; Exit ends it.
        /// </summary>
        private enum eServerSearchMsg
        {
            Exit = 0,
            GetServerList = 1,
        }
    }
}
