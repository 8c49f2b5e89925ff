using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.Common;
using LightweightDataAccess;
using System.Drawing.Imaging;
using SyleVik;
using CADLibKernel.DataModels;
using SylaLia;
using System.Windows.Forms;
using Dependency;
using CoSql.Runtime;
using FLib;
using NData;
using NExtensions;
using System.Runtime.CompilerServices;

namespace CADLibKernel
{
    /// <summary>Kernel methods for IDEF0 and CADLIB</summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        #region Predicate identifiers
        /// <summary>Key value on error</summary>
        public const int UndefinedKeyValue = 0;
        /// <summary>Name string length limit</summary>
        public const int MAX_OBJECT_NAME_LENGTH = 255;
        /// <summary>File name limit</summary>
        public const int MAX_FILE_NAME_LENGTH = 255;
        /// <summary>Parameter name length</summary>
        public const int MAX_PARAMDEF_NAME_LENGTH = 255;
        /// <summary>String parameter length</summary>
        public const int MAX_STR_PARAM_LENGTH = 448;
        /// <summary>String</summary>
        public const int ID_TYPE_STRING = 1;
        /// <summary>Integer</summary>
        public const int ID_TYPE_INT = 2;
        /// <summary>Floating point</summary>
        public const int ID_TYPE_DOUBLE = 3;
        /// <summary>Long string</summary>
        public const int ID_TYPE_MEMO = 4;
        /// <summary>Versions list</summary>
        public const int ID_TYPE_WLIST = 5;
        /// <summary>Plain list</summary>
        public const int ID_TYPE_LIST = 6;
        /// <summary>Calculated text</summary>
        public const int ID_TYPE_CALCULATED = 16;

        /// <summary>Столбец с именем</summary>
        public const string SYS_NAME = "SYS_OBJECT_NAME";
        /// <summary>Столбец с категорией</summary>
        public const string SYS_CATEGORY = "SYS_OBJECT_CATEGORY";
        /// <summary>Столбец с пользователем</summary>
        public const string SYS_USER = "SYS_OBJECT_USER";
        /// <summary>Столбец с датой модификации</summary>
        public const string SYS_MODIFIED = "SYS_OBJECT_MODIFIED";
        /// <summary>Столбец с датой модификации (краткая форма)</summary>
        public const string SYS_MODIFIED_SHORTDATE = "SYS_OBJECT_MODIFIED_SHORTDATE";
        /// <summary>Столбец со статусом (жизненный цикл)</summary>
        public const string SYS_STATUS = "SYS_OBJECT_STATUS";
        /// <summary>Столбец с порядковым номером</summary>
        public const string SYS_ELEMENT_INDEX = "SYS_ELEMENT_INDEX";
        /// <summary>Столбец с порядком сортировки</summary>
        public const string SYS_ELEMENT_ORDER = "SYS_ELEMENT_ORDER";
        /// <summary>Столбец цвета</summary>
        public const string SYS_SHAPE_COLOR = "SYS_SHAPE_COLOR";
        /// <summary>Столбец с именем файла</summary>
        public const string SYS_FILE_NAME = "SYS_FILE_NAME";
        /// <summary>Столбец с типом файла</summary>
        public const string SYS_FILE_TYPE = "SYS_FILE_TYPE";
        /// <summary>Столбец с категорией файла</summary>
        public const string SYS_FILE_CATEGORY = "SYS_FILE_CATEGORY";
        /// <summary>Столбец с датой модификации файла</summary>
        public const string SYS_FILE_MODIFIED = "SYS_FILE_MODIFIED";
        /// <summary>Столбец с идентификатором файла</summary>
        public const string SYS_FILE_UID = "SYS_FILE_UID";
        /// <summary>Категория иерархических списков</summary>
        public const string SYS_CAT_HIERARCHICAL_LIST_DATA = "hierarchical_list";
        /// <summary>Категория иерархических списков (локализация)</summary>
        public const string SYS_CAT_HIERARCHICAL_LIST_DATA_CAPTION = "Иерархический список";
        /// <summary>Категория подложки</summary>
        public const string SYS_CAT_MISC = "misc";
        /// <summary>Категория подложки (локализация)</summary>
        public const string SYS_CAT_MISC_CAPTION = "Подложка";
        /// <summary>Категория структурных данных</summary>
        public const string SYS_CAT_STRUCTURE_DATA = "structure_data";
        /// <summary>Категория структурных данных (локализация)</summary>
        public const string SYS_CAT_STRUCTURE_DATA_CAPTION = "Структурные данные";
        /// <summary>Имя параметра с группой категорий</summary>
        public const string SYS_CATEGORY_GROUP = "SYS_CATEGORY_GROUP";
        /// <summary>Файл с данными модели</summary>
        public const string SYS_FILE_CAT_OBJECT_DATA = "object_data";

        /// <summary>В скриптах обозначает конец части с инициализацией</summary>
        public const string SYS_QUERY_INIT_END = "--SYS_QUERY_INIT_END--";

        /// <summary>Название параметра проекта</summary>
        public const string PROJECT_OPTIONS_NAME = "PRJ_NAME";

        /// <summary>Комбинированный столбец с именем</summary>
        public const int SYS_NAME_ID = -1;
        /// <summary>Комбинированный столбец с категорией</summary>
        public const int SYS_CATEGORY_ID = -2;
        /// <summary>Комбинированный столбец с пользователем</summary>
        public const int SYS_USER_ID = -3;
        /// <summary>Комбинированный столбец с датой модификации</summary>
        public const int SYS_MODIFIED_ID = -4;
        /// <summary>Комбинированный столбец с датой модификации (краткая форма)</summary>
        public const int SYS_MODIFIED_SHORTDATE_ID = -41;
        /// <summary>Комбинированный столбец со статусом (жизненный цикл)</summary>
        public const int SYS_STATUS_ID = -5;
        /// <summary>Комбинированный столбец с порядковым номером</summary>
        public const int SYS_ELEMENT_INDEX_ID = -6;
        /// <summary>Комбинированный столбец с порядком сортировки</summary>
        public const int SYS_ELEMENT_ORDER_ID = -7;
        /// <summary>Комбинированный столбец цвета</summary>
        public const int SYS_SHAPE_COLOR_ID = -55;
        /// <summary>Комбинированный столбец с именем файла</summary>
        public const int SYS_FILE_NAME_ID = -10;
        /// <summary>Комбинированный столбец с типом файла</summary>
        public const int SYS_FILE_TYPE_ID = -11;
        /// <summary>Комбинированный столбец с категорией файла</summary>
        public const int SYS_FILE_CATEGORY_ID = -12;
        /// <summary>Комбинированный столбец с датой модификации файла</summary>
        public const int SYS_FILE_MODIFIED_ID = -13;
        /// <summary>Комбинированный столбец с идентификатором внешнего файла</summary>
        public const int SYS_FILE_UID_ID = -14;
        /// <summary>Неизвестный столбец</summary>
        public const int SYS_UNKNOWN_ID = 0;

        /// <summary>Протокол ссылок библиотеки</summary>
        public const string CADLIB_PROTOCOL_STRING = "cadlib://";
        /// <summary>Префикс ссылки библиотеки</summary>
        public const string CADLIB_LINK_PREFIX = "[clLink>";
        /// <summary>Разделитель частей ссылки библиотеки</summary>
        public const string CADLIB_LINK_DELIMITER = "::";

        private const string CryptoNoise = "@$%^&!&#~";

        #endregion

        #region CADLIB predefined columns & tables

        /// <summary>Строка запроса столбцов для полей объекта</summary>
        public const string cstrObjectFields =
              "O.idObject, O.idParentObject, O.idObjectCategory, O.Name, O.idSysStatus, O.idSysUser, O.ModifiedDate, O.idElementLocal, O.UID, O.nElementOrder";
        /// <summary>Строка запроса столбцов для полей объекта (без квалификации)</summary>
        public const string cstrObjectFieldsUnqualified =
    "idObject, idParentObject, idObjectCategory, Name, idSysStatus, idSysUser, ModifiedDate, idElementLocal, UID, nElementOrder";

        /// <summary>Строка запроса столбцов для полей файла</summary>
        public const string cstrFileFields =
          "F.idFile, F.idFileType, F.idFileCategory, F.FileName, F.ModifiedDate, F.UID, FC.idIcon, F.isExternal, F.URL";

        #endregion

        #region Members

        /// <summary>Word to use for boolean predicate "key sasisfies the predicate"</summary>
        public const string PRED_EXISTS_INTERNATIONAL = "defined";
        /// <summary>Word to use for boolean predicate "key sasisfies the predicate"</summary>
        public const string PRED_NOT_EXISTS_INTERNATIONAL = "undefined";

        /// <summary>Is the predicate an "in" predicate</summary>
        public static bool IsInPredicate(Str pred)
        {
            // Predicate words are compared without regard to case under the current culture.
            return pred.ToString().EqualsCCIC(PRED_IN);
        }

        /// <summary>Is the predicate an "exists" predicate</summary>
        public static bool IsExistsPredicate(Str pred)
        {
            // Both the local predicate word and "defined" are accepted, so queries written in
            // either form behave the same.
            return pred.ToString().EqualsCCIC(PRED_EXISTS) || pred.ToString().EqualsCCIC(PRED_EXISTS_INTERNATIONAL);
        }

        /// <summary>Is the predicate a "not exists" predicate</summary>
        public static bool IsNotExistsPredicate(Str pred)
        {
            // Both the local predicate word and "undefined" are accepted as "not exists".
            return pred.ToString().EqualsCCIC(PRED_NOT_EXISTS) || pred.ToString().EqualsCCIC(PRED_NOT_EXISTS_INTERNATIONAL);
        }

        /// <summary>Is the predicate an existence predicate</summary>
        public static bool IsExistencePredicate(Str pred)
        {
            // This is true for both the "exists" and "not exists" forms, in either spelling.
            return IsExistsPredicate(pred) || IsNotExistsPredicate(pred);
        }

        #endregion

        protected SortedList<int, ImageInfo> mImagesIndex;
        protected SortedList<string, CLibCategoryInfo> mCatListByName;
        protected SortedList<int, CLibCategoryInfo> mCatListById;
        protected DbConnectionInfo mConnection;
        protected DbTransactionInfo mTransaction;
        dbhandle coConnection;
        Str mResolvedUserName;
        private readonly Independent<DbConnectParameters> mDbcp;
        private Independent mConnectionState;
        private bool isPlannedDisconnect;
        protected readonly Dictionary<string, List<string>> mDbScriptNames;
        private readonly Independent<bool> isConnecting;
        protected readonly Func<dynamic, dynamic>[,] cpFrom;
        protected readonly Func<dynamic, int, dynamic>[] cpWhere;

        /// <summary>Raised on connection</summary>
        public event DConnected Connected;

        #region <<Connection management>>

        /// <summary>Getter for the connection</summary>
        public DbConnectionInfo Connection
        {
            get { return mConnection; }
        }

        /// <summary>Is connection opened</summary>
        public bool IsConnected
        {
            get
            {
                // This records a read of the connection state so that dependents are notified when
                // createConnection signals a change.
                mConnectionState.OnGet();
                // A connection that exists but is closed, broken or still connecting counts as not
                // connected.
                return mConnection != null && mConnection.State == ConnectionState.Open;
            }
        }

        /// <summary>Database connection parameters</summary>
        public DbConnectParameters Dbcp
        {
            get { return mDbcp.Value; }
            set { mDbcp.Value = value; }
        }

        protected DbTransactionInfo Transaction
        {
            get { return mTransaction; }
        }

        /// <summary>Create command within transaction (or not if not existing)</summary>
        /// <param name="strText">Text</param>
        /// <returns></returns>
        public DbCommandInfo Command(string strText)
        {
            // Commands enlist in the current transaction when one is open and run on the bare
            // connection otherwise. The same rule applies to every command and table-parameter
            // helper below.
            if (mTransaction == null)
                return mConnection.Command(strText, Empty<object>.Seq);
            else
                return mTransaction.Command(strText, Empty<object>.Seq);
        }

        /// <summary>Create command within transaction (or not if not existing), syntax is adapted</summary>
        /// <param name="strText">Text</param>
        /// <returns></returns>
        public DbCommandInfo AdaptedCommand(string strText)
        {
            if (mTransaction == null)
                return mConnection.AdaptedCommand(strText);
            else
                return mTransaction.AdaptedCommand(strText);
        }
        public DbCommandInfo Command(string strText, IEnumerable<object> args = null)
        {
            // A null argument list is replaced with an empty one, so the call behaves the same as
            // passing no arguments.
            if (args == null)
                args = Enumerable.Empty<object>();
            if (mTransaction == null)
                return mConnection.Command(strText, args);
            else
                return mTransaction.Command(strText, args);
        }

        /// <summary>Execute command directly</summary>
        /// <param name="commandText">Command text</param>
        /// <param name="useTransaction">True if wrap in transaction</param>
        /// <param name="cmdParams">Parameters name-value in alternating order</param>
        public void ExecuteDbCommand(string commandText, bool useTransaction = true, params object[] cmdParams)
        {
            // The command is disposed as soon as it has run, so no reader or state from it
            // survives the call.
            using (DbCommandInfo cmd = this.CreateDbCommand(commandText, useTransaction, cmdParams))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Create command directly</summary>
        /// <param name="commandText">Загрузка запроса по имени</param>
        /// <param name="useTransaction">True if wrap in transaction</param>
        /// <param name="cmdParams">Имя и значение параметров</param>
        /// <returns></returns>
        public DbCommandInfo CreateDbCommand(string commandText, bool useTransaction = true, params object[] cmdParams)
        {
            // With useTransaction false, the command runs outside any open transaction even when
            // one exists, so its effects are not rolled back with that transaction.
            return CreateDbCommand(mConnection,
                useTransaction && (mTransaction != null)
                    ? mTransaction.Transaction
                    : null, commandText, cmdParams);
        }

        /// <summary>Create command directly</summary>
        /// <param name="conn">Connection</param>
        /// <param name="txn">Optional transaction</param>
        /// <param name="commandText">Загрузка запроса по имени</param>
        /// <param name="cmdParams">Имя и значение параметров</param>
        /// <returns></returns>
        public static DbCommandInfo CreateDbCommand(
            DbConnectionInfo conn, DbTransaction txn, string commandText, params object[] cmdParams)
        {
            // The transaction must belong to the same provider as the connection; the casts throw
            // if an OLE DB connection is given an ODBC transaction, or the reverse. A null
            // transaction passes through both casts.
            if (conn.Connection is OleDbConnection)
            {
                OleDbCommand command = new OleDbCommand(commandText, (OleDbConnection)conn.Connection, (OleDbTransaction)txn);
                // Parameters arrive as name/value pairs, so index i is a name and i + 1 its value.
                // An odd-length array reads past the end and throws; an empty array adds no
                // parameters.
                for (int i = 0; i < cmdParams.Length; i += 2)
                {
                    // OLE DB binds parameters by position rather than by name, so the pairs must
                    // be given in the same order as the placeholders in the command text.
                    command.Parameters.AddWithValue(cmdParams[i].ToString(), cmdParams[i + 1]);
                }
                return new DbCommandInfo(conn, command);
            }
            else if (conn.Connection is OdbcConnection)
            {
                // Only the ODBC branch adapts the text to the server dialect with autoquoting; OLE
                // DB text is sent exactly as written.
                OdbcCommand command = new OdbcCommand(
                    commandText.AdaptSyntax(conn.ServerType, needsAutoquoting: true), (OdbcConnection)conn.Connection, (OdbcTransaction)txn);
                for (int i = 0; i < cmdParams.Length; i += 2)
                {
                    command.Parameters.AddWithValue(cmdParams[i].ToString(), cmdParams[i + 1]);
                }
                return new DbCommandInfo(conn, command);
            }
            // Any connection type other than OLE DB or ODBC gives null rather than throwing, so
            // callers that dereference the result fail later.
            return null;
        }

        /// <summary>Create a new connection object</summary>
        /// <param name="useOdbc">True for ODBC, false for OLE DB</param>
        private void createConnection(bool useOdbc)
        {
            // This marks the connection state as changed before the connection object is replaced,
            // so values that depend on IsConnected are refreshed.
            mConnectionState.OnSet();
            // The handler is detached from the old connection before the new one is made.
            // Otherwise the old connection would keep firing state changes into this instance and
            // keep it reachable.
            if (mConnection != null)
                mConnection.Connection.StateChange -= mConnection_StateChange;
            if (useOdbc)
                mConnection = new DbConnectionInfo(new OdbcConnection(), Dbcp.ServerType);
            else
                mConnection = new DbConnectionInfo(new OleDbConnection(), Dbcp.ServerType);
            // The handler is attached only once the new connection is stored, so the handler
            // always sees the current connection.
            mConnection.Connection.StateChange += mConnection_StateChange;
        }

        #endregion <</Connection management>>

        /// <summary>
        /// Stored-procedure callers come from the current database context; a timeout of 0 is
        /// passed through unchanged.
        /// </summary>
        public dynamic SP(int nTimeout = 0) { return CurrentDbContext.SP(nTimeout); }
        public dynamic SPOut(int nTimeout = 0) { return CurrentDbContext.SPOut(nTimeout); }
        public dynamic SP<T>(Func<dynamic, T> convertRow, int nTimeout = 0) { return CurrentDbContext.SP(convertRow, nTimeout); }

        #region Table variables

        /// <summary>Use table variables defined on TVP parameters</summary>
        /// <seealso cref="MsSqlDbConnectionInfo.SetTvp(TableParam[])"/>
        /// <typeparam name="TResult">Query result type</typeparam>
        /// <param name="get">Getter</param>
        /// <param name="tparams">Table parameters</param>
        /// <returns>Getter result</returns>
        public TResult FromTableParams<TResult>(Func<TResult> get, params TableParam[] tparams)
        {
            // mConnection must be set when no transaction is open; neither branch checks for null.
            return mTransaction != null ? mTransaction.FromTableParams(get, tparams) : mConnection.FromTableParams(get, tparams);
        }

        /// <summary>Use table variables defined on TVP parameters</summary>
        /// <seealso cref="MsSqlDbConnectionInfo.SetTvp(TableParam[])"/>
        /// <param name="action">Action</param>
        /// <param name="tparams">Table parameters</param>
        public void WithTableParams(Action action, params TableParam[] tparams)
        {
            if (mTransaction != null) mTransaction.WithTableParams(action, tparams);
            else mConnection.WithTableParams(action, tparams);
        }

        /// <summary>Use table variables defined on TVP parameters</summary>
        /// <seealso cref="MsSqlDbConnectionInfo.SetTvp(TableParam[])"/>
        /// <typeparam name="T">Result row type</typeparam>
        /// <param name="invokeSp">Stored procedure expression</param>
        /// <param name="convertRow">Row converter</param>
        /// <param name="tparams">Table parameters</param>
        public List<T> WithTableParams<T>(Func<object, object> invokeSp, Func<object, T> convertRow, params TableParam[] tparams)
        {
            List<T> result = new List<T>();
            // The stored procedure is invoked inside the table-parameter scope, so the table
            // variables exist only while it runs.
            WithTableParams(() =>
            {
                // invokeSp gets a stored-procedure caller that converts each row with convertRow.
                // Its result must be disposable and enumerable as T, or the cast below throws.
                var rows = invokeSp(this.SP(convertRow));
                // All rows are copied into the list before the result is disposed, so the returned
                // list stays usable after the scope ends.
                using (rows)
                    ((IEnumerable<T>)rows).Iter(result.Add);
            }, tparams);
            return result;
        }

        #endregion

        #region Current user information

        /// <summary>Display name of the logged in user</summary>
        public string UserDisplayName
        {
            get { return mResolvedUserName.ToString(); }
        }

        /// <summary>User Id</summary>
        public int CurrentUser
        {
            get { return mUserId; }
        }

        /// <summary>
        /// This is the highest permission code that callers may use to index the permission array.
        /// </summary>
        const int MAX_USER_PERMISSION = 17;

        /// <summary>User permissions</summary>
        public bool[] UserPermissions
        {
            get
            {
                // Reading Dbcp records a dependency on the connection parameters, so dependents of
                // this property are refreshed when they change.
                DbConnectParameters dbcp = Dbcp;
                return mbUserPermissions;
            }
        }

        /// <summary>Is current user is administrator (includes CA access)</summary>
        public virtual bool IsCurrentUserAdministrator
        {
            get
            {
                // A null permission array, as with an empty database, is treated as "not
                // administrator" instead of throwing.
                return UserPermissions != null /* empty database */ && UserPermissions[(int)FPermissionCodes.Administrate];
            }
        }

        /// <summary>Is current user InfoSec administrator</summary>
        public bool IsCurrentUserInfoSec
        {
            get
            {
                // The user is InfoSec only when a user-role row links this user id to role 10.
                long count = ((dynamic)CurrentDbContext.Table(DataExtensions.DefaultTimeout)).SysUserRoles.Count().Where(idSysUser: mUserId, idSysRole: 10).Go();
                return count > 0;
            }
        }
        #endregion

        #region Constructor/destructor

        /// <summary>Default constructor</summary>
        public CADLibraryBase()
        {
            // The connection parameters and connecting flag are wrapped so that dependent values
            // are recomputed when they change.
            mDbcp = new Independent<DbConnectParameters>(null);
            mCommonCat = Common.Lang.Get("OBSCHIE", "Общие");
            mConnectionState = new Independent(null);
            mDbScriptNames = new Dictionary<string, List<string>>();
            isConnecting = false.ToIndependent();

            // Row 0 selects the classifier parameter sources and row 1 the file-classifier ones.
            // Column 0 holds the parameter query and column 1 the system parameters. cpWhere uses
            // the same row index, so both tables must stay in step.
            cpFrom = new Func<dynamic, dynamic>[,]
                                         {
                                             {
                                                 t => t.ClassifierParams(),
                                                 t => t.ClassifierSysParams
                                             },
                                             {
                                                 t => t.FileClassifierParams(),
                                                 t => t.FileClassifierSysParams
                                             }
                                         };
            // Index 0 filters by idClassifier and index 1 by idFileClassifier, matching the rows
            // of cpFrom.
            cpWhere =
                new Func<dynamic, int, dynamic>[]
                    {
                        (t, clsId) => t.Where(idClassifier: clsId),
                        (t, clsId) => t.Where(idFileClassifier: clsId)
                    };

            // Category lookup by name ignores case under the current culture, so names that differ
            // only in case map to one entry, and adding both throws.
            mCatListByName = new SortedList<string, CLibCategoryInfo>(StringComparer.CurrentCultureIgnoreCase);
            mCatListById = new SortedList<int, CLibCategoryInfo>();
            mImagesIndex = new SortedList<int, ImageInfo>();
            // The instance starts with no transaction, so the first commands run directly on the
            // connection.
            mTransaction = null;
            dmParamDefs = new dmParamDefs(() => this);
        }

        /// <summary>
        /// The script-name map supplied here replaces the empty one built by the default
        /// constructor, which runs first. The map is stored as given, not copied.
        /// </summary>
        public CADLibraryBase(Dictionary<string, List<string>> dbScriptNames)
            : this()
        {
            // This assignment to a readonly field is allowed because it happens inside a
            // constructor.
            mDbScriptNames = dbScriptNames;
        }

        #endregion

        #region IDEF0 scripts

        protected Independent<bool> mDBImporting = false.ToIndependent();

        #endregion

        #region Mapping categories to classifiers

        /// <summary>{@link #LibDirectory Library directory}</summary>
        protected string mDirectory;	// directory name (network/local)
        /// <summary>{@link #mCommonCat Default category}</summary>
        protected string mCommonCat; // default category

        /// <summary>Library directory</summary>
        public string LibDirectory
        {
            get { return mDirectory; }
        }

        #endregion

        #region Loaded projects

        private int m_nStructureDataCategory;
        private int m_nMiscCategory;
        /// <summary>
        /// Объектная модель данных
        /// </summary>
        public readonly dmParamDefs dmParamDefs;

        Dictionary<String, String> m_userProperties;
        Dictionary<String, String> m_dbProperties;
        int m_nObjectDataFileCategory;

        #endregion

        #region Nested transactions

        /// <summary>Count of nested transactions</summary>
        private int mnNestedTrans;

        #endregion Nested transactions

        #region Permissions
        /// <summary>User Id</summary>
        protected int mUserId;
        /// <summary>User permissions</summary>
        protected bool[] mbUserPermissions;
        #endregion

        #region Конфигурирование

        private int m_nStructureDataGroupParamId;
        private int m_nBinFileTypeId;
        private int m_nXMLFileTypeId;
        /// <summary>
        /// The value -1 marks this flag as not yet determined, which keeps it apart from the 0 and
        /// 1 results.
        /// </summary>
        private int m_nDbHasLands = -1;

        #endregion 

    }
}
