/*
 * Builds connection strings for the library database, opens native connections and transactions,
 * and starts a user session. It also links parameter definitions to named categories.
 * setParamCategory looks up or creates a category and then links a parameter definition to it.
 * FromNativeConnection and WithNativeConnection open a connection, switch on the change log, run
 * the caller's code and dispose the connection. OpenUserSession prepares session settings and a
 * temporary user table before a stored procedure resolves the current user.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using NLog;
using FLib;
using NData;
using NBuild;
using LightweightDataAccess;
using SyleVik;
using NExtensions;
// ReSharper disable CheckNamespace
namespace CADLibKernel
{
    public partial class CADLibraryBase: IObjectTreeQuery
    {
        public void setParamCategory(int nParamDefFirst, string category, int nParamOrder, int nCatOrder)
        {
            // The lookup is case-insensitive, so "Pipes" and "PIPES" resolve to the same category
            // row.
            int? idCategory = CurrentDbContext.QuerySingleOrDefault<int?>(
                db => db.ParamCategory.Where(Name: Case.Insensitive(category.ToUpper())),
                row => (int?) row.idParamCategory);

            if (idCategory == null)
            {
                idCategory = DoCreateParamCategory(category, nCatOrder);
            }

            // This runs for both found and newly created categories, so each call adds one link
            // row.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParamCategories
                .Insert(
                    idParamCategory: idCategory,
                    idParamDef: nParamDefFirst,
                    ParamOrder: nParamOrder);
        }

        public int DoCreateParamCategory(string category, int nCatOrder)
        {
            // The id is allocated before the insert and returned, so the caller can link to the
            // new category right away.
            int idCategory = GetNewID("ParamCategory");

            CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParamCategory
                .Insert(
                    idParamCategory: idCategory,
                    Name: category,
                    CategoryOrder: nCatOrder);
            return idCategory;
        }

        #region Подключение / Закрытие выбора  / Транзакции

        public string GetConnectionStringODBC()
        {
            // Server, database, user and password are taken from Dbcp and passed to the
            // four-argument overload.
            return Dbcp.FromParameters((s, pt, d, u, p) => 
                GetConnectionStringODBC(s.Value, d.Value, u.Value, p.Value));
        }

        public string GetConnectionString()
        {
            return Dbcp.MakeConnectionString();
        }

        public string GetConnectionStringSQL()
        {
            return Dbcp.MakeNativeConnectionString();
        }

        private bool IsWinUser(string strUser, string strPassword)
        {
            // A blank user, or a blank password with a user containing a backslash, slash or '@',
            // counts as a Windows login. For example, "DOM\\ivan" with no password gives true,
            // while "sa" with no password gives false.
            return (string.IsNullOrWhiteSpace(strUser)) ||
                (string.IsNullOrWhiteSpace(strPassword) &&
                strUser.IndexOfAny(new[] { '\\', '/', '@' }) != -1);
        }

        public string GetConnectionStringSQL(DbConnectParameters dbcp)
        {
            return dbcp.MakeNativeConnectionString();
        }

        public string GetConnectionString(DbConnectParameters dbcp)
        {
            return dbcp.MakeConnectionString();
        }

        public string GetConnectionStringODBC(string strServer, string strDatabase,
            string strUser, string strPassword)
        {
            string strDriver = @"{SQL Server}";

            // For server "srv" and database "db" with a Windows login, this yields "Driver={SQL
            // Server};Server=srv;Database=db;Trusted_Connection=Yes;". Otherwise it ends with
            // "Uid=...;Pwd=...".
            return "Driver={0};Server={1};Database={2};".With(strDriver,
                strServer, strDatabase) +
                 (IsWinUser(strUser, strPassword) ?
                    "Trusted_Connection=Yes;" :
                    "Uid={0};Pwd={1}".With(strUser, strPassword));
        }
 
        public T FromNativeConnection<T>(Func<DbConnectionInfo, T> func) {
            // The using block disposes the connection even when func throws.
            using (var conn = CreateNativeConnection()) {
                LOG.Debug("Подключение...");
                conn.Open();              
                LOG.Debug("Подключение установлено");
                // Change logging is enabled on every connection before the caller's code runs. On
                // PostgreSQL the undo log is also re-enabled for the session.
                conn.SP(DataExtensions.DefaultTimeout).spEnableChangeLog(enable: true);
                if(conn.ServerType == EServerType.PGSQL)
                    "set cadlib.disable_undo_log = 0;".NonQuery(conn.Command);
                return func(conn);
            }
        }

        public void WithNativeConnection(Action<DbConnectionInfo> action) {
            // The 0 is a placeholder result that lets the action reuse the generic method.
            FromNativeConnection(conn => {
                action(conn);
                return 0;
            });
        }

        /// <summary>
        /// Errors are returned rather than thrown, so null means committed. A failure in the action
        /// or in Commit triggers a rollback and returns the exception.
        /// </summary>
        public Exception WithSqlTransaction(DbConnectionInfo conn, Action<DbTransactionInfo> action) {
            using (var tr = conn.BeginTransaction()) {
                try {
                    action(tr);
                    tr.Commit();
                    return null;
                } catch (Exception e) {
                    tr.Rollback();
                    return e;
                }
            }
        }

        #endregion   

        #region User Session

        protected virtual bool CheckBaseCompatibility()
        {
            // Resets m_nDbHasLands to -1 and accepts every database. Derived classes may override
            // this check.
            m_nDbHasLands = -1;
            return true;
        }

        protected bool OpenUserSession(bool bAutoRegister)
        {
            LOG.Trace("Enter OpenUserSession()");
            try
            {
                if (Dbcp.ServerType == EServerType.PGSQL) {
                    "set cadlib.disable_triggers=0;".NonQuery(Command);
                    "set cadlib.disable_undo_log=0;".NonQuery(Command);
                }

                "CadLibUser".CreateTempTable(isTemporary: true,
                    columnsDefinition: "idUser int not null, nGroup int not null", command: Command);

                // The name is pre-sized to 256 spaces before it is passed by reference as the
                // output user name.
                string strUserName = "".PadLeft(256,  ' ');
                if (bAutoRegister)
                {
                    SPOut(0).sysOpenSession().userId.userName.Out(ref mUserId, ref strUserName);
                    mResolvedUserName = strUserName;

                    // Group membership is refreshed only when the dbUpdateUserGroups property is
                    // set to a value other than "0". A missing property defaults to "0".
                    if (GetDbPropertyDefault(EDbInfo.dbUpdateUserGroups.ToString(), "0", false) != "0")
                        UpdateCurrentUserGroupMembership();
                }
                else
                {
                    SPOut(0).sysOpenSessionNoReg().userId.userName.Out(ref mUserId, ref strUserName);
                    mResolvedUserName = strUserName;
                }

                LOG.Debug("mResolvedUserName = '{0}'", mResolvedUserName);
                // Success requires a positive user id. Any exception is reported and the method
                // returns false.
                return mUserId > 0;
            }
            catch (Exception e)
            {
                ReportError(e);
                return false;
            }
        }
        #endregion
    }
}
