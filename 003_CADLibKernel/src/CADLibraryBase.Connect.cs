/*
 * Manages the library's database connection lifecycle, plus user-property storage and batched
 * parameter writes. Connect tears down any previous connection and opens a new one from the
 * connect parameters. It then resets PostgreSQL session flags and runs the session, compatibility
 * and version checks. Only when all of these pass does it load parameter definitions and
 * categories, raise Connected and OnRefresh, and cache structure ids. Disconnect reverses this by
 * releasing every provider's connection pool and leaving a fresh connection object. DropDatabase
 * issues its drop through a separate connection to the server's master or postgres database, and
 * the query builders produce SQL text for parameter lists.
 */
#region using директивы

using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;

using CADLibKernel;
using SylaLia;

using CoSql.Runtime;

using SyleVik;

using Dependency;

using FLib;

using LightweightDataAccess;

using Ionic.Zip;

using NAlgorithms;
using NBuild;
using NData;
using NExtensions;
using NLog;

using DbTransactionInfo = LightweightDataAccess.DbTransactionInfo;

using Npgsql;

using Str = FLib.Str;

#endregion

namespace CADLibKernel
{
    /// <summary>
    /// Базовый класс, реализующий <see cref="ICADLibrary"/> - интерфейса для доступа к объектной модели
    /// </summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region Поля

        /// <summary>
        /// Установить значение свойства пользователя
        /// </summary>
        /// <remarks>
        /// <para>Сохраняет значение свойства текущего пользователя в БД, таблица USERPROPERTIES</para></remarks>
        /// <param name="strProp">Имя свойства</param>
        /// <param name="strVal">Значение свойства</param>
        /// <returns>true, если операция выполнена успешно, и false в противном случае</returns>
        public bool SetUserProperty(string strProp, string strVal)
        {
            // The delete and insert share one transaction, so the row for this user and property
            // is replaced rather than duplicated; a false result from doTrans becomes this
            // method's false result.
            if (!doTrans(txn =>
                    {
                        var du = ((DbContext)txn).Table(DataExtensions.DefaultTimeout).UserProperties;
                        du.Delete(idSysUser: mUserId, PropertyName: strProp);
                        // Values longer than 1023 characters are cut to their first 1023 before
                        // storing; for example a 1500-character string stores 1023 characters,
                        // while null and short strings pass unchanged.
                        du.Insert(idSysUser: mUserId, PropertyName: strProp,
                                                                               Value:
                                                                                   (strVal != null &&
                                                                                    strVal.Length > 1023)
                                                                                       ? strVal.Substring(0, 1023)
                                                                                       : strVal);
                        // GetUserProperties runs inside the transaction before the cache entry
                        // below is written.
                        GetUserProperties(false);
                        // The cache receives the untruncated strVal, so for values over 1023
                        // characters the cached copy is longer than the stored one.
                        m_userProperties[strProp] = strVal;
                    })) return false;
            return true;
        }

        public bool SetUserPropertyEncrypted(string strProp, string strVal)
        {
            // The second argument joins CryptoNoise with the property name, so each property's
            // value is encrypted with an input tied to its own name before being stored through
            // SetUserProperty.
            return SetUserProperty(strProp, Encrypt(strVal, CryptoNoise + strProp));
        }

        /// <summary>
        /// Удалить свойство пользователя из БД
        /// </summary>
        /// <param name="strProp">имя свойства</param>
        public void RemoveUserProperty(string strProp)
        {
            // The doTrans result is not checked, so the cache entry below is removed whatever the
            // transaction returned.
            doTrans(txn => ((DbContext)txn).Table(DataExtensions.DefaultTimeout).UserProperties.Delete(idSysUser: mUserId, PropertyName: strProp));
            // The null-conditional call covers the case where the property cache has never been
            // filled.
            m_userProperties?.Remove(strProp);
        }

        /// <summary>
        /// Открывает сессию подключения пользователя
        /// </summary>
        /// <param name="bAutoRegister">true - новый пользователь регистрируется автоматически, false - требуется вмешательство пользователя</param>
        /// <returns>true, если сессия была открыта успешно</returns>
        internal bool DoOpenSession(bool bAutoRegister)
        {
            // Gives internal callers access to the protected virtual OpenSession, so a subclass
            // override decides the outcome.
            return OpenSession(bAutoRegister);
        }

        /// <summary>
        /// See <see cref="DoOpenSession"/> for details.
        /// </summary>
        protected virtual bool OpenSession(bool bAutoRegister) { return true; }

        /// <summary>
        /// Вызывается перед установлением подключения. 
        /// </summary>
        protected virtual void onConnect() { }

        /// <summary>
        /// True only while Connect runs; Connect sets it at the start and clears it in its finally
        /// block.
        /// </summary>
        public bool IsConnecting { get { return isConnecting.Value; } }

        /// <summary>
        /// Изменяет уровень изоляции транзакций в адаптивных СУБД
        /// </summary>
        /// <param name="tl">Уровень изоляции транзакций для установки</param>
        protected void SetTransactionIsolationLevel(ETransIsolationLevel tl)
        {
            // On PostgreSQL no command is sent, so the server's own isolation level stays in
            // effect.
            if (Dbcp.ServerType == EServerType.PGSQL)
                return;

            string level;

            // Only three levels map to SQL text; any other enum value returns without sending a
            // command. For example, Snapshot produces "SET TRANSACTION ISOLATION LEVEL SNAPSHOT".
            switch (tl)
            {
                case ETransIsolationLevel.ReadUncommitted:
                    level = "READ UNCOMMITTED";
                    break;
                case ETransIsolationLevel.ReadCommitted:
                    level = "READ COMMITTED";
                    break;
                case ETransIsolationLevel.Snapshot:
                    level = "SNAPSHOT";
                    break;
                default:
                    return;
            }

            string query = string.Format("SET TRANSACTION ISOLATION LEVEL {0}", level);
            using (var cmd = CreateDbCommand(query))
            {
                // A CommandTimeout of 0 makes ADO.NET wait without limit for the SET statement.
                cmd.Command.CommandTimeout = 0;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Подключение к СУБД и открытие сессии обработки CAD-блоков и параметров
        /// </summary>
        /// <param name="dbcp"></param>
        /// <returns>true, если подключение и открытие сессии прошли успешно, иначе false</returns>
        /// <remarks>Если происходит исключительная ситуация, она регистрируется объектом устройства вывода ошибок</remarks>
        /// <seealso cref="DbConnectParameters"></seealso>
        public bool Connect(DbConnectParameters dbcp)
        {
            // The parameters are published before anything else, so code run during the connect
            // that reads Dbcp, such as the OpenSession call below, sees the new values.
            mDbcp.Value = dbcp;

            isConnecting.Value = true;
            try
            {
                // Any transaction still open on the old connection is rolled back before that
                // connection is disposed.
                RollbackTransaction();

                if (mConnection != null)
                {
                    // Marks the disposal of the old connection as planned before it happens.
                    isPlannedDisconnect = true;
                    mConnection.Dispose();
                    mConnection = null;
                }

                // The UseOdbc flag selects which provider's connection object is created before
                // the connection string is applied to it.
                createConnection(dbcp.UseOdbc);

                mConnection.ConnectionString = GetConnectionString(dbcp);

                LOG.Debug("Открытие соединения '{0}'",
                          mConnection.ConnectionString.HidePassword());
            
                mConnection.Open();
        
                LOG.Debug("Успешно открыто соединение '{0}'",
                          mConnection.ConnectionString.HidePassword());

                // Only an ODBC connection gets the coConnection wrapper; every other provider sets
                // it to null so a wrapper from an earlier ODBC connection is not kept.
                if (mConnection.Connection is OdbcConnection)
                {
                    coConnection = new dbhandle(new CoOdbcConnection((OdbcConnection)mConnection.Connection), dbcp.ServerType.ToString(), true);
                }
                else
                    coConnection = null;

                // For PostgreSQL, the cadlib.disable_triggers and cadlib.disable_undo_log session
                // settings are set to 0 on every new connection.
                if (dbcp.ServerType == EServerType.PGSQL)
                {
                    var cmd = new DMakeDbCommandInfo(Command);
                    "set cadlib.disable_triggers = 0"
                        .NonQuery(cmd);

                    "set cadlib.disable_undo_log = 0"
                        .NonQuery(cmd);
                }

               

                // The working directory and cache are reset so nothing from a previously connected
                // database carries over.
                mDirectory = "";
                mDbcp.Value = dbcp;
            
                CleanCache();

                // The caller's OnOpen callback sees the opened connection before the upgrade,
                // session and version checks run.
                if(dbcp.OnOpen != null)
                    dbcp.OnOpen(mConnection);
            
                // When the upgrade session API is requested and fails, Connect returns false here
                // without calling Disconnect.
                if (dbcp.UseUpgradeSessionAPI && !UpgradeSessionAPI(true, null))
                {
                    LOG.Trace("UpgradeSessionAPI() завершилась с ошибкой");
                    return false;
                }

                // The && chain short-circuits: compatibility is checked only after OpenSession
                // succeeds, and the version only when CheckVersion is set. With CheckVersion false
                // the last term is simply true. The OS-authentication flag is passed as
                // OpenSession's auto-register argument.
                bool bConnected = OpenSession(Dbcp.IsOSAuthentication)
                                  && CheckBaseCompatibility()
                                  && (!dbcp.CheckVersion || CheckVersion(dbcp));

                if (!bConnected)
                {
                    LOG.Debug("Connect(): обнаружена несовместимость БД и приложения");
                    // Closes the session and the connection, so an incompatible database does not
                    // stay connected.
                    Disconnect(true, true);

                    return false;
                }

                if (bConnected)
                {
                    // Parameter definitions, events and cached ids are set up only after a fully
                    // successful connect; the FENSATEC adapter then reads this library.
                    dmParamDefs.Load();
                    UpdateCategoriesList();
                    // The default database gets a lambda rather than a value, so each use reads
                    // whatever CurrentDbContext is at that moment.
                    FlexDriver.Database.DefaultDb = new FlexDriver.Database(() => CurrentDbContext);
                }

                // Connected fires before OnRefresh, and both fire only after parameter definitions
                // and categories are loaded.
                if(bConnected && Connected != null)
                    Connected();

                if (bConnected && OnRefresh != null)
                    OnRefresh(UpdatedSet.usAll);

                if (bConnected)
                {
                    // Structure ids are cached after the events, and the onConnect hook runs last,
                    // only on a successful connect.
                    m_nStructureDataGroupParamId = StructureDataGroupParamId;
                    m_nStructureDataCategory = StructureDataCategoryId;
                    onConnect();
                }

                return bConnected;
            }
            catch (Exception e)
            {
                // In silent mode a failure returns false with no rollback and no error report.
                if (dbcp.UseSilentMode)
                    return false;

                RollbackTransaction();

                // The masked connection string is reported first, then the exception itself.
                ReportError("connection string: " + mConnection.ConnectionString.HidePassword());
                ReportError(e);

                return false;
            }
            finally
            {
                // Runs on every exit path, including the early false returns, so IsConnecting
                // never stays true.
                isConnecting.Value = false;
            }
        }

        /// <summary>
        /// Hook invoked by disconnect right after the connection is disposed and before driver
        /// pools are released.
        /// </summary>
        protected virtual void AfterConnectionClosed()
        {

        }

        /// <summary>
        /// Завершить текущее подключение пользователя
        /// </summary>
        /// <remarks>Происходит закрытие сессии <see cref="doInClosedSession"/>, соединения с СУБД, и повторная инициализация объекта <see cref="mConnection"/></remarks>
        public void Disconnect(bool closeSession = true, bool isPlanned = true)
        {
            // Even when nothing is connected, listeners still receive a full refresh before the
            // method returns.
            if (!IsConnected)
            {
                if (OnRefresh != null) OnRefresh(UpdatedSet.usAll);
                return;
            }
            RollbackTransaction();
            // The non-short-circuit & needs both flags true; for example Disconnect(true, false)
            // leaves the session open and only drops the connection.
            if (closeSession & isPlanned)
            {
                SP(0).sysCloseSession();
            }

            try
            {
                // isPlannedDisconnect holds the caller's flag only while disconnect runs. The
                // finally block resets it and raises OnRefresh even if closing throws.
                isPlannedDisconnect = isPlanned;
                disconnect();
            }
            finally
            {
                isPlannedDisconnect = false;
                if (OnRefresh != null) OnRefresh(UpdatedSet.usAll);
            }
        }

        private void disconnect()
        {
            // The connection is closed and disposed, then the ODBC, OLE DB, SQL Server and Npgsql
            // pools are released so pooled physical connections are not reused.
            mConnection.Close();

            mConnection.Dispose();

            AfterConnectionClosed();

            OdbcConnection.ReleaseObjectPool();
            // Mono has no OLE DB: its pool is cleared where the connections are OLE DB ones.
            if (!Dbcp.UseOdbc)
                OleDbConnection.ReleaseObjectPool();
            SqlConnection.ClearAllPools();
            NpgsqlConnection.ClearAllPools();

            CleanCache();

            // A full garbage collection is forced after the caches are cleared.
            GC.Collect();

            // A new unopened connection object replaces the disposed one. This reads Dbcp, so it
            // must run before mDbcp is cleared on the next line.
            createConnection(Dbcp.UseOdbc);

            mDbcp.Value = null;
        }


        /// <summary>
        /// Удалить БД
        /// </summary>
        /// <param name="disconnect">процедура, закрывающая все подключения/сессии к указанной БД</param>
        /// <returns>true, если операция прошла успешно, иначе false</returns>
        /// <remarks>Внимание! Операция является деструктивной для данных, идёт минуя любые API. Для того, чтобы завершить текущее подключение пользователя, 
        /// необходимо вызвать <see cref="Disconnect"/></remarks>
        public bool DropDatabase(Action<DbConnectParameters> disconnect)
        {
            // The parameters are captured first because Disconnect clears mDbcp, and both the
            // callback and the DROP need them afterwards.
            var dbcp = Dbcp;
            try
            {
                Disconnect(true, true);
             
                // The caller's delegate receives the captured parameters so it can close other
                // sessions on that database before the drop.
                disconnect(dbcp);

                // The name is wrapped in double quotes with embedded quotes doubled, so my"db
                // becomes "my""db". The command runs from the server's master or postgres
                // database, never from the database being dropped.
                withMaster(dbcp, conn =>
                                 string.Format("DROP DATABASE \"{0}\"", dbcp.Database.ToString().Replace("\"", "\"\"")).NonQuery(conn.CommandBy()));

                return true;
            }
            catch (Exception e)
            {
                // If the connection is already gone, this call only raises OnRefresh; the failure
                // is then reported as a warning wrapping the original exception.
                Disconnect(true, true);
                ReportError(new CLWarningException(string.Format("Невозможно удалить БД '{0}', потому что она используется другими пользователями или нет разрешения.", dbcp.Database), e));
                return false;
            }
        }


        /// <summary>
        /// Adapts an Action to fromMaster by returning a dummy 0.
        /// </summary>
        protected void withMaster(DbConnectParameters dbcp, Action<DbConnectionInfo> action)
        {
            fromMaster(dbcp, conn =>
                             {
                                 action(conn);
                                 return 0;
                             });
        }

        /// <summary>
        /// MSSQL targets master; every other server type targets postgres.
        /// </summary>
        protected T fromMaster<T>(DbConnectParameters dbcp, Func<DbConnectionInfo, T> action)
        {
            return fromDifferentDatabase(dbcp,
                                         new DbName(dbcp.ServerType == EServerType.MSSQL
                                                        ? "master"
                                                        : "postgres"), action);
        }

        protected void withDifferentDatabase(DbConnectParameters dbcp, DbName dbName,
                                             Action<DbConnectionInfo> action)
        {
            fromDifferentDatabase(dbcp, dbName,
                                  conn =>
                                  {
                                      action(conn);
                                      return 0;
                                  });
        }

        /// <summary>
        /// Opens a separate, short-lived connection to dbName and disposes it after the action;
        /// mConnection is not touched. The lambda ignores the values FromParameters supplies.
        /// </summary>
        protected T fromDifferentDatabase<T>(DbConnectParameters dbcp, DbName dbName,
                                             Func<DbConnectionInfo, T> action)
        {
            return dbcp.FromParameters(
                (s, pt, d, u, p) =>
                    {
                        using (var conn = dbcp.CreateConnection())
                        {
                            conn.ConnectionString = dbcp.MakeConnectionString(dbName);
                            conn.Open();
                            return action(conn);
                        }
                    });
        }

        #endregion

        /// <summary>
        /// Builds a comma-joined query listing parameter definitions with their category names,
        /// ordered by category and then by caption or name as bCaptions selects. With bHideUnused,
        /// derived table V keeps only definitions that have stored string, double or integer values
        /// or a parameter table. Definitions with IsGrpHidden set are always excluded.
        /// </summary>
        protected string GetParamsTreeQueryCategorized(bool bCaptions, bool bHideUnused)
        {
            string strName;

            if (bCaptions)
                strName = "P.Caption";
            else
                strName = "P.Name";

            var sb = new StringBuilder("select distinct P.idParamDef, ");
            sb.Append(strName);
            sb.Append(", C.Name ");
            sb.Append("from ParamDefsVW P, ParamCategory C, ParamCategories PC");

            if (bHideUnused)
            {
                sb.Append(", (select distinct idParamDef from Parameters_STR union ");
                sb.Append("select distinct idParamDef from Parameters_DBL union ");
                sb.Append("select distinct idParamDef from Parameters_INT union ");
                sb.Append("select distinct idParamDef from ParamDefs where idParamTable is not null) V");
            }

            sb.Append(" where P.idParamDef=PC.idParamDef and C.idParamCategory=PC.idParamCategory and P.IsGrpHidden=0 ");

            if (bHideUnused)
            {
                sb.Append(" and V.idParamDef=P.idParamDef");
            }

            sb.Append(" order by C.Name, ");
            sb.Append(strName);

            return sb.ToString();
        }

        /// <summary>
        /// Builds a query for parameter ids, names and captions with group-hidden definitions
        /// excluded. bExtendedOnly drops the parameter-table branch from the used-id union and
        /// keeps only rows with a null idParamTable; bIndependentOnly keeps only rows with a null
        /// idDependency. For example (false, true, true) yields "... from ParamDefsVW P where
        /// P.IsGrpHidden = 0 AND (P.idParamTable is null) AND (P.idDependency is null)".
        /// </summary>
        protected string GetSimpleParamsQuery(bool bHideUnused, bool bExtendedOnly, bool bIndependentOnly)
        {
            var sb =
                new StringBuilder(
                    "select distinct P.idParamDef, P.Name, P.Caption from ParamDefsVW P");

            if (bHideUnused)
            {
                sb.Append(@", 
               (select distinct idParamDef from Parameters_STR 
                union
                select distinct idParamDef from Parameters_DBL 
                union 
                select distinct idParamDef from Parameters_INT ");

                if (!bExtendedOnly)
                    sb.Append(
                                     "union select distinct idParamDef from ParamDefs where idParamTable is not null");

                sb.Append(") V where V.idParamDef=P.idParamDef AND P.IsGrpHidden = 0");
            }
            else
            {
                sb.Append(" where P.IsGrpHidden = 0");
            }
            if (bExtendedOnly)
            {
                sb.Append(" AND (P.idParamTable is null)");
            }

            if (bIndependentOnly)
            {
                sb.Append(" AND (P.idDependency is null)");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Изменить параметры объекта вывода
        /// </summary>
        /// <remarks>Данный метод позволяет добавлять/удалять/изменять параметры объектов за одну транзакцию
        /// </remarks>
        /// <param name="objects">список объектов вывода, которые модифицируются</param>
        /// <param name="sysParamsModified">системные параметры объкта вывода, которые модифицируются</param>
        /// <param name="paramsAdded">параметры, которые необходимо добавить к объекту</param>
        /// <param name="paramsModified">параметры объекта, которые необходимо модифицировать</param>
        /// <param name="paramsErased">имена параметров объекта, которые необходимо удалить</param>
        /// <returns>true, если операция прошла успешно, иначе false</returns>
        public bool ModifyObjectParameters(List<CLibObjectInfo> objects,
                                           Dictionary<string, string> sysParamsModified,
                                           Dictionary<string, CLibParamValue> paramsAdded,
                                           Dictionary<string, CLibParamValue> paramsModified,
                                           Dictionary<string, CLibParamValue> paramsModifiedComment,
                                           Dictionary<string, CLibParamValue> paramsErased
                                           )
        {
            try
            {
                // All edits share one transaction, and any exception, including one from a null
                // dictionary or a null mValue, rolls everything back and returns false. Steps run
                // in a fixed order: system parameters, erasures, additions, value changes, then
                // comment changes, so a name that is both erased and added ends up added.
                BeginTransaction();
               
                foreach (var kvp in sysParamsModified)
                {
                    UpdateSysParameter(objects, kvp.Key, kvp.Value);
                }

                foreach (string strName in paramsErased.Keys)
                {
                    int nParamId = GetParamDefId(strName);

                    // System parameter ids are skipped in every loop here; they change only
                    // through the sysParamsModified step above.
                    if (SystemParameters.IsSystemParameter(nParamId))
                        continue;

                    // Erasure deletes per object, while the later steps pass the whole object list
                    // in a single call.
                    foreach(var o in objects) DoDeleteParameter(o.idObject, nParamId);
                   
                }

                foreach (var kvp in paramsAdded)
                {
                    int nParamId = GetParamDefId(kvp.Key);

                    if (SystemParameters.IsSystemParameter(nParamId))
                        continue;

                    DoSetParameter(objects, nParamId, true, kvp.Value.mValue.ToString(), true, kvp.Value.mstrComment);
                }

                foreach (var kvp in paramsModified)
                {
                    int nParamId = GetParamDefId(kvp.Key);

                    if (SystemParameters.IsSystemParameter(nParamId))
                        continue;

                    DoSetParameter(objects, nParamId, true, kvp.Value.mValue.ToString(), false, kvp.Value.mstrComment);
                }

                foreach (var kvp in paramsModifiedComment)
                {
                    int nParamId = GetParamDefId(kvp.Key);

                    if (SystemParameters.IsSystemParameter(nParamId))
                        continue;

                    // Comment-only changes pass the boolean flags in the opposite order from value
                    // changes, and the value still goes through ToString.
                    DoSetParameter(objects, nParamId, false, kvp.Value.mValue.ToString(), true, kvp.Value.mstrComment);
                }

                CommitTransaction();
                return true;
            }

            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }

        protected bool DoSetFileParameterComment(int nFile, string strParam, string strParamComment)
        {
            // Returns true whenever the call returns; a failure can surface only as an exception.
            SP(0).spSetFileParameterComment(idFile: nFile, idParamDef: strParam, comment: strParamComment);
            return true;
        }

        protected bool DoSetParameterComment(int nObject, string strParam, string strParamComment)
        {
            SP(0).spSetObjectParameterComment(idObject: nObject, idParamDef: strParam, comment: strParamComment);
            return true;
        }

        /// <summary>
        /// Установить значение параметра для объекта
        /// </summary>
        /// <param name="nObj">Идентификатор объекта</param>
        /// <param name="strParamName">Имя параметра</param>
        /// <param name="value">Значение параметра</param>
        /// <returns>true, если операция выполнена успешно, и false в противном случае</returns>
        protected bool DoSetParameter(int nObj, string strParamName, object value)
        {
            // The parameter is addressed by name rather than by definition id, and the result is
            // true whenever the call returns.
            SP(0).spSetObjectParameterValueByName(idObject: nObj,paramName: strParamName, value: value);
            return true;
        }

        public bool DoSetFileParameter(int nObj, string strParamName, object value)
        {
            // The public counterpart for files; it returns true whenever the call returns, so
            // failures arrive only as exceptions.
            SP(0).spSetFileParameterValueByName(idObject: nObj,paramName: strParamName, value: value);
            return true;
        }
    }
}
