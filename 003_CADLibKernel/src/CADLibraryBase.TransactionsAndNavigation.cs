/*
 * Adds database connection creation, file lookups, a nestable transaction wrapper around one ADO
 * transaction, and a small path language for walking the object tree. The transaction methods
 * share mTransaction and mnNestedTrans: BeginTransaction opens a real transaction only when none
 * exists, CommitTransaction commits only when the depth falls back to zero, and
 * RollbackTransaction discards the whole transaction at any depth. Navigation enters through
 * ChangeObjectContext, which calls ChangeContext once per @-step. Each step may read an index with
 * GetContextIndex and then run a parent, child or sibling query. The sibling, child and parent
 * queries carry both a SQL Server TOP form and a PostgreSQL LIMIT form, marked by ms and pg
 * comments.
 */
using SylaLia;
using LightweightDataAccess;
using NBuild;
using Npgsql;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Linq.Expressions;
using System.Windows.Forms;
using FLib;
using CADLib;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;
using Ionic.Zip;
using SyleVik;
using System.Security;
using Dependency;
using NLog;


namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Builds a new unopened connection wrapper for the configured server type and does not
        /// keep a reference to it, so the caller owns it. The shared mConnection used by the
        /// transaction methods is a separate object.
        /// </summary>
        public DbConnectionInfo CreateNativeConnection()
        {
            DbConnectionInfo conn = null;
            // Only SQL Server and PostgreSQL are mapped to a provider connection class. The server
            // type is passed into the wrapper as well, so later code can tell which dialect it
            // holds.
            switch (Dbcp.ServerType)
            {
                case EServerType.MSSQL: conn = new DbConnectionInfo(new SqlConnection(), Dbcp.ServerType); break;
                case EServerType.PGSQL: conn = new DbConnectionInfo(new NpgsqlConnection(), Dbcp.ServerType); break;
            }

            // The connection string is built from the same Dbcp settings that chose the provider,
            // so provider and string always match.
            conn.ConnectionString = Dbcp.MakeNativeConnectionString();
            return conn;
        }

        /// <summary>
        /// Handles state changes on the shared connection. Only an Open to Closed transition that
        /// was not announced through isPlannedDisconnect counts as a lost connection.
        /// </summary>
        private void mConnection_StateChange(object sender, StateChangeEventArgs e)
        {
            mConnectionState.OnSet();
            // An unplanned drop forces Disconnect(true, true) and then raises a warning. The
            // exception leaves this handler and goes to whatever call raised the state change.
            if (e.OriginalState == ConnectionState.Open && e.CurrentState == ConnectionState.Closed && !isPlannedDisconnect)
            {
                isPlannedDisconnect = false;
                Disconnect(true, true);
                throw new CLWarningException("Соединение с сервером БД потеряно");
            }
            // The planned flag is cleared after every state change, so setting it covers only the
            // next event.
            isPlannedDisconnect = false;
        }

        /// <summary>
        /// Возвращает уникальное имя файла на диске.
        /// Если указанное имя свободно, то оно и возвращается.
        /// В противном случае, к нему добавляется "_#", где '#' - свободный номер.
        /// Например, D:\PenWork\slb_PV862_22_3F6M.bmp занято, то будет возвращен D:\PenWork\slb_PV862_22_3F6M_1.bmp. 
        /// Максимально возможное # равно 100000.
        /// </summary>
        /// <param name="strFilePath">Желаемый путь к файлу.</param>
        public static string GetNotUsedFileName(string strFilePath)
        {
            // A free name is returned unchanged, so the directory check below runs only when the
            // file already exists.
            if (!File.Exists(strFilePath))
                return strFilePath;

            string strPath = Path.GetDirectoryName(strFilePath);
            string strName = Path.GetFileNameWithoutExtension(strFilePath);
            string strExt = Path.GetExtension(strFilePath);

            // The directory part is checked before the loop, because a missing folder would
            // otherwise look like an endless run of free names.
            if (!Directory.Exists(strPath))
                throw new Exception(Common.Lang.Get("KATALOG", "Каталог не найден: {0}").With(strPath));

            // Suffixes start at 1. If a.bmp and a_1.bmp both exist, the loop tries a_1 and then
            // returns a_2.
            int nFileNamePostfix = 1;
            do
            {
                // The parts are joined with a literal backslash instead of Path.Combine, so the
                // result keeps Windows separators.
                strFilePath = string.Format(@"{0}\{1}_{2}{3}", strPath, strName, nFileNamePostfix++, strExt);
                // The counter is incremented before this check. Building the _100000 name pushes
                // the counter to 100001 and throws before that name is tested, so the last suffix
                // actually checked is _99999.
                if (nFileNamePostfix > 100000)
                    throw new Exception(Common.Lang.Get("SLISHKOM", "Слишком много файлов с именем {0}{1}{2}").With(strPath, strName, strExt));
            }
            while (File.Exists(strFilePath));
            return strFilePath;
        }

        /// <summary>
        /// По идентификатору объекта возращает его имя из таблицы Files.
        /// </summary>
        /// <param name="nIdFile">Идентификатор объекта.</param>
        public string GetFileName(int nIdFile)
        {
            // Reads the FileName column of the Files row with this id through the typed data
            // context rather than raw SQL.
            try
            {
                return CurrentDbContext.QuerySingleOrDefault<string>(db => db.Files.Where(idFile: nIdFile), row => (string)row.FileName);
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            // Any query failure is reported through ReportError and turned into an empty string,
            // so callers get no exception.
            return "";
        }

        /// <summary>
        /// Определяет, является ли файл с указанным idFile валидным.
        /// Признаком валидности является заполненность данных этого файла и корректность ID файла.
        /// </summary>
        /// <param name="nIdFile">ID файла.</param>
        /// <returns>True, если файл валиден.</returns>
        public bool IsValidFile(int nIdFile)
        {
            // Returns true only when the query returns this same id, which requires the row to
            // exist and its Data to be non-null. The id is an int, so the interpolated SQL can
            // only hold an integer literal.
            return SelectSingleLong($"select idFile from Files where idFile={nIdFile} AND Data is not null") == nIdFile;
        }

        /// <summary>
        /// По идентификатору объекта возращает иконку из таблицы FileCategories.
        /// </summary>
        /// <param name="nIdFile">Идентификатор объекта.</param>
        public long GetFileIconId(int nIdFile)
        {
            try
            {
                // The file's icon comes from its category row, not from the Files row itself. A
                // file without a matching category yields no row.
                return SelectSingleLong($"select C.idIcon from Files F inner join FileCategories C on F.idFileCategory=C.idFileCategory where F.idFile={nIdFile}");
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            // Failures are reported and returned as 0, the same value the caller uses for no icon.
            return 0;
        }

        /// <summary>
        /// Находит(обрабатывает) все или корневые объекты, связанные с документом.
        /// </summary>
        public List<int> GetFileObjects(int nFileID, bool bRoot)
        {
            try
            {
                string strSQL;
                // With bRoot set, the query climbs from every object linked to the file up through
                // idParentObject until it reaches objects with no parent. Without it, the query
                // returns the directly linked objects.
                if (bRoot)
                {
                    // PostgreSQL requires the RECURSIVE keyword for a self-referencing CTE, while
                    // SQL Server rejects it. That is why two otherwise identical texts exist.
                    if (Dbcp.ServerType == EServerType.PGSQL)
                        strSQL = @"
WITH RECURSIVE CT(idObject, idParentObject) as ( 
    select O.idObject, O.idParentObject 
        from Objects O 
        inner join ObjectFiles F on O.idObject = F.idObject
        where F.idFile = ?
    UNION ALL 
    select O.idObject, O.idParentObject 
        from Objects O 
        inner join CT on CT.idParentObject = O.idObject
) SELECT idObject FROM CT WHERE idParentObject IS NULL";
                    else
                        strSQL = @"
WITH CT(idObject, idParentObject) as ( 
    select O.idObject, O.idParentObject 
        from Objects O 
        inner join ObjectFiles F on O.idObject = F.idObject
        where F.idFile = ?
    UNION ALL 
    select O.idObject, O.idParentObject 
        from Objects O 
        inner join CT on CT.idParentObject = O.idObject
) SELECT idObject FROM CT WHERE idParentObject IS NULL";
                }
                else
                    strSQL = "SELECT idObject FROM ObjectFiles WHERE idFile = ?";

                // The CTE uses UNION ALL without DISTINCT, so two linked objects under one root
                // produce that root twice in the list.
                var objectsID = new List<int>();
                // The "?" placeholder is bound from the name and value pair "@idFile", nFileID
                // through a command factory built on the shared Command.
                objectsID.AddRange(strSQL.ToEnumerable(new DMakeDbParamCommandInfo(Command), row => row.GetInt32(0), new object[] { "@idFile", nFileID }));
                return objectsID;
            }
            catch (Exception e)
            {
                ReportError(e);
            }
            // A query error gives null, while a file with no objects gives an empty list. Callers
            // must handle both.
            return null;
        }

        /// <summary>
        /// Директория с SQL скриптами для текущего сервера
        /// </summary>
        public DirectoryInfo ServerSpecificScriptsDir
        {
            get
            {
                // Appends the enum member name to the scripts folder. With the base GetScriptsDir
                // returning "", this is the relative directory "MSSQL" or "PGSQL".
                return new DirectoryInfo(Path.Combine(GetScriptsDir(), Dbcp.ServerType.ToString()));
            }
        }


        /// <summary>
        /// Возврашает путь к каталогу, в котором хранятся скрипты
        /// Должна быть перегружена в IPDMLib
        /// </summary>
        public virtual string GetScriptsDir()
        {
            // The base class has no scripts location. Derived libraries override this so that
            // ServerSpecificScriptsDir points somewhere real.
            return "";
        }

        public virtual string GetFileCacheDir()
        {
            // The base class returns an empty cache path and expects derived classes to supply a
            // real one.
            return "";
        }

        #region Forward Compatibility

        /// <summary>
        /// Открывает транзакцию ADO, если она не была открыта ранее. В случае вложенных транзакций
        /// счетчик вложенности транзакций увеличивается.
        /// </summary>
        public void BeginTransaction()
        {
            // Nested calls only deepen the counter and reuse the open transaction. Begin, Begin,
            // Commit, Commit therefore produces one real commit, on the last Commit.
            if (mTransaction != null)
            {
                mnNestedTrans++;
                return;
            }
            // The transaction comes from the shared mConnection, so that connection must already
            // be open.
            mTransaction = mConnection.BeginTransaction();
            mnNestedTrans = 1;
        }

        /// <summary>
        /// Открывает транзакцию ADO, если она не была открыта ранее. В случае вложенных транзакций
        /// счетчик вложенности транзакций увеличивается.
        /// </summary>
        /// <param name="isolationLevel">Уровень изолированности транзакций</param>
        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            if (mTransaction != null)
            {
                mnNestedTrans++;
                return;
            }
            // The isolation level applies only when this call opens the outer transaction. A
            // nested call ignores it and keeps the outer level.
            mTransaction = mConnection.BeginTransaction(isolationLevel);
            mnNestedTrans = 1;
        }


        /// <summary>
        /// Завершает вложенную транзакцию ADO. Фактически, выполняет вложенную транзакцию лишь при четном счетчике вложенности,
        /// то есть, по сути, завершает вложенную транзакцию лишь в том случае, если она была начата данным вызовом.
        /// </summary>
        public void CommitTransaction()
        {
            // With no open transaction, for example after a rollback, the counter is reset and the
            // call does nothing. An outer commit after an inner rollback is therefore silent.
            if (mTransaction == null)
            {
                mnNestedTrans = 0;
                return;
            }
            // The counter never goes below zero. A commit that leaves it above zero only closes
            // one nesting level.
            if (mnNestedTrans > 0)
                mnNestedTrans--;
            if (mnNestedTrans > 0) return;

            // The real commit happens only at depth zero. Disposing and nulling the field lets the
            // next BeginTransaction start fresh.
            mTransaction.Commit();
            mTransaction.Dispose(); mTransaction = null;
            mnNestedTrans = 0;
        }

        /// <summary>
        /// Откатывает транзакцию ADO.
        /// </summary>
        public void RollbackTransaction()
        {
            // Rollback ignores the depth and discards the whole outer transaction. Any enclosing
            // levels lose their work too, and their later commits become no-ops.
            if (mTransaction != null)
            {
                mTransaction.Rollback();
                mTransaction.Dispose(); mTransaction = null;
                mnNestedTrans = 0;
            }
        }

        /// <summary>
        /// Обрамляет выполнение указанного действия в транзакции ADO.
        /// </summary>
        /// <param name="action">Делегат, содержащий выполняемое в транзакции действие.</param>
        /// <returns>True, если действие завершилось без возбуждения исключения</returns>
        public bool doTrans(Action<DbTransactionInfo> action)
        {
            try
            {
                // Joins an open transaction as a nested level if one exists. In that case the
                // commit below only decrements the counter, and the real commit waits for the
                // outermost level.
                BeginTransaction();
                action(mTransaction);
                CommitTransaction();
                return true;
            }
            catch (Exception e)
            {
                // An exception at any depth rolls back the entire shared transaction. It is
                // reported and turned into false instead of being rethrown.
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }
        

        /// <summary>
        /// Обрамляет выполнение указанного действия в транзакции ADO.
        /// </summary>
        /// <param name="action">Делегат, содержащий выполняемое в транзакции действие.</param>
        /// <returns>True, если действие завершилось без возбуждения исключения</returns>
        protected T doTrans<T>(Func<DbTransactionInfo, T> fun, T errorValue)
        {
            try
            {
                // Same flow as the action form, but it returns the delegate's value on success and
                // errorValue after rolling back.
                BeginTransaction();
                var ret = fun(mTransaction);
                CommitTransaction();
                return ret;
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return errorValue;
            }
        }

        /// <summary>
        /// Обрамляет выполнение указанного действия в транзакции ADO.
        /// </summary>
        /// <param name="action">Делегат, содержащий выполняемое в транзакции действие.</param>
        /// <returns>True, если действие завершилось без возбуждения исключения</returns>
        protected bool rollbackOnError(Action action)
        {
            // Does not begin a transaction. It expects the caller to have opened one and only
            // makes sure a failure rolls it back.
            try
            {
                // On success nothing is committed, so the caller still owns the matching
                // CommitTransaction.
                action();
                return true;
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return false;
            }
        }
        /// <summary>
        /// Обрамляет выполнение указанного действия в транзакции ADO.
        /// </summary>
        /// <param name="action">Делегат, содержащий выполняемое в транзакции действие.</param>
        /// <returns>True, если действие завершилось без возбуждения исключения</returns>
        protected T rollbackOnError<T>(Func<T> fun, T errorValue)
        {
            try
            {
                // Like the action form: the caller's open transaction is left as is on success and
                // rolled back on failure, returning errorValue.
                return fun();
            }
            catch (Exception e)
            {
                RollbackTransaction();
                ReportError(e);
                return errorValue;
            }
        }

        /// <summary>
        /// Обрамляет выполнение указанного действия в транзакции ADO. 
        /// Если действие завершилось с исключениями, вызывает откат транзакции и возвращает false.
        /// Если действие завершилось успешно, вызывает завершение транзакции и возвращает true. 
        /// </summary>
        /// <param name="action">Делегат, содержащий выполняемое действие</param>
        /// <returns>True, если действие завершилось 
        /// </returns>
        protected bool commitOrRollback(Action action)
        {
            // Pairs with a BeginTransaction made earlier by the caller. Success closes one nesting
            // level, and failure rolls back everything.
            try
            {
                action();
                // At depth greater than one this commit only decrements the counter.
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

        #endregion
        /// <summary>
        /// Возвращает имя из строки подключений текущего соединения
        /// </summary>
        public string DatabaseDesc
        {
            // Produces text such as db@server from the connection parameters.
            get { return Dbcp.Database.ToString() + "@" + Dbcp.Server.ToString(); }
        }

        /// <summary>
        /// Проверяет, содержится ли указаная строка в указанном столбце таблицы
        /// </summary>
        protected bool DataTableContains(DataTable dts, string strVal, int nCol)
        {
            // The comparison is case-insensitive because both sides are upper-cased. A null strVal
            // throws here.
            string strUpperVal = strVal.ToUpper();

            foreach (DataRow dr in dts.Rows)
            {
                // DBNull converts to an empty string, so an empty strVal matches null cells.
                string strUpperColumnValue = dr[nCol].ToString().ToUpper();
                if (strUpperVal == strUpperColumnValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The base class always allows overwriting. Derived classes can override this to ask
        /// before replacing a database.
        /// </summary>
        protected virtual bool askDbOverwrite(string strDatabase)
        {
            return true;
        }

        /// <summary>
        /// Метод, разрешающий путь относительно родительских, дочерних объектов или сиблингов.
        /// Для восходящей навигации, можно передать контекст "@R" - корень, сам объект, "@P" - первый уровень родителя, "@P1" - второй уровень родителя и т.д
        /// Для нисходящей навигации, можно передать контекст "@F" - первый дочерний объект, "@L" - последний дочерний объект
        /// Также можно передать конквексты сиблингов "@A" - следующий, "@B" - предыдущий
        /// После контекста можно указать номер объекта, если таких объектов несколько на одном уровне. Например, детей - 13 штук, @F - первый, @F2 - второй
        /// Можно так-же сразу указать имя объекта, @P2[Name]. В этом случае, восходящая навигация будет продолжаться до тех пор, пока объект не найдет родителя с таким именем
        /// </summary>
        /// <param name="nIdObject">ID объекта</param>
        /// <param name="strParamName">Разрешаемый путь</param>
        /// <param name="bInherit">Флаг наследования</param>
        /// <param name="bComment">Флаг комментария</param>
        /// <param name="bIsName">Флаг множества имен</param>
        /// <returns></returns>
        int ChangeObjectContext(int nIdObject, ref string strParamName, out bool bInherit, out bool bComment, out bool bIsName, ObjectQueryCache cache = null)
        {
            // Defaults hold when the path has no @C or @? steps: inherited values on, comment mode
            // off.
            bInherit = true;
            bComment = false;
            try
            {
                int i = 0;
                // Steps are consumed until ChangeContext meets a character that is not a
                // recognised step. For "@R@F(2)Mark" the object becomes the root, then the root's
                // child at index 2, and the loop stops at 'M'.
                while (i < strParamName.Length)
                {
                    if (!ChangeContext(strParamName, ref i, ref nIdObject, ref bInherit, ref bComment, cache))
                        break;
                }
                // The unconsumed tail becomes the parameter name, so the example above leaves
                // "Mark". Any exception is swallowed, which leaves strParamName whole and
                // nIdObject at the last completed step.
                strParamName = strParamName.Substring(i);

            }
            catch (Exception)
            {
            }
            // "@P@NAME" first moves to the parent. The 'N' is rejected with the position left on
            // its '@', so the tail is "@NAME" and bIsName is true.
            bIsName = strParamName.ToUpper() == "@NAME";
            return nIdObject;
        }

        /// <summary>
        /// Reads an optional index right after a step letter. "(3)" gives the int 3, a quoted
        /// "Pump" gives the string Pump, and anything else gives null with the position unchanged.
        /// A letter at the very end of the path reads past the string and throws.
        /// </summary>
        bool GetContextIndex(string strParam, ref int nPos, out object idx)
        {
            if (strParam[nPos] == '(')
            {
                nPos++;
                int pos2 = nPos;
                // The position jumps to the closing bracket. If there is none, the step fails and
                // ChangeContext stops the walk.
                nPos = strParam.IndexOf(')', pos2);
                if (nPos < 0) { idx = null;  return false; }
                string strInd = strParam.Substring(pos2, nPos - pos2);
                nPos++;
                try
                {
                    // Text inside the brackets that is not an integer fails the step instead of
                    // being treated as a name.
                    idx = Convert.ToInt32(strInd);
                }
                catch (Exception)
                {
                    idx = null;
                    return false;
                }
                return true;
            }
            // A quoted index is kept as a string, which the navigation queries treat as a
            // case-insensitive object name.
            if (strParam[nPos] == '"')
            {
                nPos++;
                int pos2 = nPos;
                nPos = strParam.IndexOf('"', pos2);
                if (nPos < 0) { idx = null; return false; }
                string strInd = strParam.Substring(pos2, nPos - pos2);
                idx = strInd;
                nPos++; // пропускаем завершающий символ
                return true;
            }
            // No index is a valid outcome. Null selects the plain, cacheable form of each step.
            idx = null;
            return true;
        }

        /// <summary>
        /// Applies one step at nPos and advances past it. It returns false, without moving the
        /// object, for anything that is not an '@' followed by a known letter.
        /// </summary>
        bool ChangeContext(string strParam, ref int nPos, ref int nIdObject, ref bool bInherit, ref bool bComment, ObjectQueryCache cache = null)
        {
            if (strParam[nPos] != '@')
                return false;

            nPos++;
            object idx;
            // nPos has already passed the '@', so this reads the step letter. Each successful
            // branch leaves nPos on the next step.
            switch (strParam[nPos])
            {
                case 'R':
                    // Root lookups are cached per object. A cached value of zero or less counts as
                    // a miss, so a missing root is queried again on the next call.
                    if(cache != null)
                    {
                        var root = cache.GetCachedRelation(nIdObject, 'R');
                        if (root <= 0)
                        {
                            root = GetRootObject(nIdObject);
                            cache.SetCachedRelation(nIdObject, 'R', root);
                        }
                        nIdObject = root;
                    }
                    else
                        nIdObject = GetRootObject(nIdObject);
                    nPos++;
                    return true;
                // @C changes no object. It only switches off inheritance for the parameter named
                // after the path.
                case 'C':
                    bInherit = false;
                    nPos++;
                    return true;
                // @? changes no object. It only marks the parameter as a comment request.
                case '?':
                    bComment = true;
                    nPos++;
                    return true;
                // GetContextIndex moves nPos past any index. The cache is used only without an
                // index, because indexed lookups depend on the index value.
                case 'P':
                    nPos++;
                    if (!GetContextIndex(strParam, ref nPos, out idx))
                        return false;
                    // Relation cache entries are keyed by object id and step letter, so 'P' always
                    // means the immediate parent.
                    if (cache != null && idx == null)
                    {
                        var pos = cache.GetCachedRelation(nIdObject, 'P');
                        if (pos <= 0)
                        {
                            pos = GetParentObject(nIdObject);
                            cache.SetCachedRelation(nIdObject, 'P', pos);
                        }
                        nIdObject = pos;
                    }
                    else
                        nIdObject = GetParentObject(nIdObject, idx);
                    return true;
                case 'F':
                    nPos++;
                    if (!GetContextIndex(strParam, ref nPos, out idx))
                        return false;
                    if (cache != null && idx == null)
                    {
                        var pos = cache.GetCachedRelation(nIdObject, 'F');
                        if (pos <= 0)
                        {
                            // idx is always null in this branch, so this is the plain first-child
                            // query.
                            pos = GetFirstChild(nIdObject, idx);
                            cache.SetCachedRelation(nIdObject, 'F', pos);
                        }
                        nIdObject = pos;
                    }
                    else
                        nIdObject = GetFirstChild(nIdObject, idx);
                    return true;
                // @L mirrors @F but picks from the end of the child order.
                case 'L':
                    nPos++;
                    if (!GetContextIndex(strParam, ref nPos, out idx))
                        return false;
                    if (cache != null && idx == null)
                    {
                        var pos = cache.GetCachedRelation(nIdObject, 'L');
                        if (pos <= 0)
                        {
                            pos = GetLastChild(nIdObject, idx);
                            cache.SetCachedRelation(nIdObject, 'L', pos);
                        }
                        nIdObject = pos;
                    }
                    else
                        nIdObject = GetLastChild(nIdObject, idx);
                    return true;
                // @B moves to the previous sibling and @A to the next, both with the same caching
                // rule.
                case 'B':
                    nPos++;
                    if (!GetContextIndex(strParam, ref nPos, out idx))
                        return false;
                    if (cache != null && idx == null)
                    {
                        var pos = cache.GetCachedRelation(nIdObject, 'B');
                        if (pos <= 0)
                        {
                            pos = GetPrevSibling(nIdObject, idx);
                            cache.SetCachedRelation(nIdObject, 'B', pos);
                        }
                        nIdObject = pos;
                    }
                    else
                        nIdObject = GetPrevSibling(nIdObject, idx);
                    return true;
                case 'A':
                    nPos++;
                    if (!GetContextIndex(strParam, ref nPos, out idx))
                        return false;
                    if (cache != null && idx == null)
                    {
                        var pos = cache.GetCachedRelation(nIdObject, 'A');
                        if (pos <= 0)
                        {
                            pos = GetNextSibling(nIdObject, idx);
                            cache.SetCachedRelation(nIdObject, 'A', pos);
                        }
                        nIdObject = pos;
                    }
                    else
                        nIdObject = GetNextSibling(nIdObject, idx);
                    return true;
                default:
                    // An unknown letter steps back onto its '@', so the caller keeps the whole
                    // unknown token, such as @NAME, as the parameter name.
                    nPos--;
                    return false;
            }
        }

        /// <summary>
        /// Convenience overload that runs the sibling query through a command factory built on the
        /// shared Command.
        /// </summary>
        public int GetNextSibling(int nIdObject, object index)
        {
            return GetNextSibling(new DMakeDbParamCommandInfo(Command), nIdObject, index);
        }

        public int GetPrevSibling(int nIdObject, object index)
        {
            return GetPrevSibling(new DMakeDbParamCommandInfo(Command), nIdObject, index);
        }

        /// <summary>
        /// A null or numeric zero index gives the immediate next sibling, a string gives the next
        /// sibling with that name, and a positive number skips further along.
        /// </summary>
        public int GetNextSibling(DMakeDbParamCommandInfo makeCommand, int nIdObject, object index)
        {
            try
            {
                string strSQL;
                object [] args;
                // Convert accepts any numeric index here, but the numeric branch below unboxes
                // with (int) and so needs a boxed int such as the one GetContextIndex produces.
                if (index == null || (!(index is string) && Convert.ToInt32(index) == 0))
                {
                    // Siblings share idParentObject. The candidates are limited to ids greater
                    // than the current one and then ordered by nElementOrder and id. As written,
                    // TOP(1) is live and LIMIT 1 sits inside a comment.
                    strSQL = @"
SELECT 
--/*ms
TOP(1) --*/
  S1.idObject 
    from Objects S1 
    inner join Objects S2 on S1.idParentObject = S2.idParentObject 
    where S2.idObject = ? AND S1.idObject > S2.idObject order by S1.nElementOrder, S1.idObject
/*pg
LIMIT 1 --*/    
    ";
                    args = new object [] { "@idObject", nIdObject };
                }
                else if (index is string)
                {
                    // Adds a case-insensitive name match to the same next-sibling search.
                    strSQL = @"
SELECT 
--/*ms
TOP(1) --*/
  S1.idObject 
    from Objects S1 
    inner join Objects S2 on S1.idParentObject = S2.idParentObject
    where S2.idObject = ? AND S1.idObject > S2.idObject AND UPPER(S1.Name) = UPPER(?) order by S1.nElementOrder, S1.idObject
/*pg
LIMIT 1 --*/    
";
                    args = new object[] { "@idObject", nIdObject, "@index", index };

                }
                else
                {
                    // For index n the query takes up to n+1 siblings with a larger id, ordered by
                    // element order, and returns the largest id among them. Index 2 uses TOP(3).
                    int nParent = GetParentObject(nIdObject);
                    strSQL = (@"
SELECT idObject FROM Objects 
    WHERE idParentObject = ? 
    AND idObject = 
        (select max(idObject) from 
            (select 
                --/*ms
                TOP({0}) --*/
                idObject 
                from Objects where idParentObject = ? and idObject > ? order by nElementOrder, idObject
                /*pg
                LIMIT {0} --*/
            ) T
        )
").With((int)index + 1);
                    args = new object[] { "@idParentObject1", nParent, "@idParentObject2", nParent, "@idObject", nIdObject };

                }

                // No row and a NULL value both become 0, and so does any exception below, so 0
                // means no such object.
                int? rez = strSQL.ToEnumerable(makeCommand, row => row.IsDBNull(0) ? 0 : row.GetInt32(0), args).FirstOrDefault();
                return rez ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public int GetPrevSibling(DMakeDbParamCommandInfo makeCommand, int nIdObject, object index)
        {
            try
            {
                string strSQL; object[] args;
                // Mirrors GetNextSibling. It uses ids smaller than the current one and orders by
                // descending element order and id.
                if (index == null || (!(index is string) && Convert.ToInt32(index) == 0))
                {
                    strSQL = @"
SELECT 
    --/*ms
    TOP(1) --*/
    S1.idObject 
    from Objects S1 
    INNER JOIN Objects S2 ON S1.idParentObject = S2.idParentObject
    WHERE S2.idObject = ? AND S1.idObject < S2.idObject 
    ORDER BY S1.nElementOrder DESC, S1.idObject DESC
    /*pg
    LIMIT 1 --*/
    ";
                    args = new object[] { "@idObject", nIdObject };
                }
                else if (index is string)
                {
                    strSQL = @"
SELECT 
    --/*ms
    TOP(1) --*/ 
    S1.idObject 
    FROM Objects S1 
    INNER JOIN Objects S2 ON S1.idParentObject = S2.idParentObject
    WHERE S2.idObject = ? 
        AND S1.idObject < S2.idObject 
        AND UPPER(S1.Name) = UPPER(?) 
        ORDER BY S1.nElementOrder DESC, S1.idObject DESC
    /*pg
    LIMIT 1 --*/
    ";
                    args = new object[] { "@idObject", nIdObject, "@index", index.ToString() };
                }
                else
                {
                    int nParent = GetParentObject(nIdObject);
                    // For index n the query takes up to n+1 earlier siblings in descending order
                    // and returns the smallest id among them.
                    strSQL = @"
SELECT idObject 
    FROM Objects 
    WHERE idParentObject = ?
        AND idObject = 
        (select min(idObject) from 
            (select 
                --/*ms
                TOP({0}) --*/
                idObject from Objects where idParentObject = ? AND idObject < ? order by nElementOrder DESC, idObject DESC
                /*pg
                LIMIT {0} --*/
            ) T
        )
".With((int)index + 1);
                    args = new object[] { "@idParentObject1", nParent, "@idParentObject2", nParent, "@idObject", nIdObject };
                }

                // As with the next sibling, no row, a NULL value or an error all give 0.
                int? rez = strSQL.ToEnumerable(makeCommand, row => row.IsDBNull(0) ? 0 : row.GetInt32(0), args).FirstOrDefault();
                return rez ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Возвращает последний дочерний объект указанного объекта
        /// Если третий параметр - не число, то ищет последний дочерний объект с указанным именем
        /// </summary>
        private int GetLastChild(int nIdObject, object index)
        {
            // The object itself is the parent here, so every query filters on idParentObject =
            // nIdObject.
            try
            {
                string strSQL; object[] args;
                if (index == null || (!(index is string) && Convert.ToInt32(index) == 0))
                {
                    // Picks the child with the greatest nElementOrder. If several children share
                    // that order, the first row returned wins.
                    strSQL = "select idObject from Objects where idParentObject = ? AND nElementOrder = (select max(nElementOrder) from Objects where idParentObject = ?)";
                    args = new object[] { "@idParentObject1", nIdObject, "@idParentObject2", nIdObject };
                }
                else if (index is string)
                {
                    // The maximum order is computed only over children with the given name, and
                    // the outer filter repeats the name so that only such a child is returned.
                    strSQL = "select idObject from Objects where idParentObject = ? AND nElementOrder = (select max(nElementOrder) from Objects where idParentObject = ? AND UPPER(Objects.Name) = UPPER(?)) AND UPPER(Name) = UPPER(?)";
                    args = new object[] { "@idParentObject1", nIdObject, "@idParentObject2", nIdObject, "@Name", index.ToString(), "@Name2", index.ToString() };
                }
                else
                {
                    // For index n the query takes the first n+1 children by descending order and
                    // selects the child whose idElementLocal equals the smallest among them.
                    strSQL = @"
    select idObject from Objects where idParentObject = ? AND idElementLocal=(select min(T.idElementLocal) from (
            select 
            --/*ms
            TOP {0} --*/
            * from Objects where idParentObject = ? order by nElementOrder desc, idObject
            /*pg
            LIMIT {0} --*/
            ) T)".With((int)index + 1);
                    args = new object[] { "@idParentObject1", nIdObject, "@idParentObject2", nIdObject };
                }

                // Any failure, including a non-int boxed index, is caught and reported to the
                // caller as 0.
                int? rez = strSQL.ToEnumerable(new DMakeDbParamCommandInfo(Command), row => row.IsDBNull(0) ? 0 : row.GetInt32(0), args).FirstOrDefault();
                return rez ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Возвращает первый дочерний объект указанного объекта
        /// Если третий параметр - не число, то ищет первый дочерний объект с указанным именем
        /// </summary>
        private int GetFirstChild(int nIdObject, object index)
        {
            // Mirrors GetLastChild with ascending element order, so index 0 means the child with
            // the smallest nElementOrder.
            try
            {
                string strSQL; object[] args;
                if (index == null || (!(index is string) && Convert.ToInt32(index) == 0))
                {
                    // Children sharing the minimum order produce several rows, and FirstOrDefault
                    // keeps whichever comes first.
                    strSQL = "select idObject from Objects where idParentObject = ? AND nElementOrder = (select min(nElementOrder) from Objects where idParentObject = ?)";
                    args = new object[] { "@idParentObject1", nIdObject, "@idParentObject2", nIdObject };
                }
                else if (index is string)
                {
                    // Both the minimum and the outer filter require the name, so a child with a
                    // lower order but a different name is skipped.
                    strSQL = "select idObject from Objects where idParentObject = ? AND nElementOrder = (select min(nElementOrder) from Objects where idParentObject = ? AND UPPER(Objects.Name) = UPPER(?)) AND UPPER(Name) = UPPER(?)";
                    args = new object[] { "@idParentObject1", nIdObject, "@idParentObject2", nIdObject, "@Name", index.ToString(), "@Name2", index.ToString() };
                }
                else
                {
                    // For index n the query takes the first n+1 children by order and returns
                    // those with the greatest order among them. Index 1 gives the second child.
                    strSQL =
@"select idObject from Objects where idParentObject = ? AND nElementOrder = (select max(T.nElementOrder) from (
                        select 
                            --/*ms
                            TOP {0} --*/
                            * from Objects where idParentObject = ? order by nElementOrder, idObject
                            /*pg
                            LIMIT {0} --*/
                        ) T)".With((int)index + 1);
                    args = new object[] { "@idParentObject1", nIdObject, "@idParentObject2", nIdObject };
                }

                int? rez = strSQL.ToEnumerable(new DMakeDbParamCommandInfo(Command), row => row.IsDBNull(0) ? 0 : row.GetInt32(0), args).FirstOrDefault();
                return rez ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Возвращает родителя родительского объекта
        /// Или если третий параметр - имя объекта, то ищет родителя с указанным именем
        /// </summary>
        private int GetParentObject(int nIdObject, object index)
        {
            // Null or zero means the immediate parent, handled by the one-argument overload.
            // Unlike the sibling and child queries, this method has no try/catch, so errors reach
            // ChangeObjectContext's handler.
            if (index == null || (!(index is string) && Convert.ToInt32(index) == 0))
                return GetParentObject(nIdObject);

            string strSQL; object[] args;
            if (index is string)
            {
                // The CTE walks upward from the object itself, and the outer filter drops the
                // starting id. The result is therefore an ancestor with the given name, whichever
                // the query returns first. As written, RECURSIVE sits inside a pg comment.
                strSQL = @"
WITH /*pg RECURSIVE --*/
CT(idObject, idParentObject, Name) as (
    select O.idObject, O.idParentObject, O.Name 
        from Objects O 
        where idObject = ?
    UNION ALL 
    select O.idObject, O.idParentObject, O.Name 
        from Objects O 
        inner join CT on CT.idParentObject = O.idObject
) SELECT idObject from CT where idObject <> ? AND UPPER(Name) = UPPER(?)";
                args = new object[] { "@idObject1", nIdObject, "@idObject2", nIdObject, "@Name", index.ToString() };
            }
            else
            {
                // objLevel counts steps up the tree: 0 is the object, 1 its parent, 2 its
                // grandparent.
                strSQL = @"
WITH /*pg RECURSIVE --*/
CT(idObject, idParentObject, objLevel) as (
    select O.idObject, O.idParentObject, 0 
        from Objects O 
        where idObject = ?
    UNION ALL 
    select O.idObject, O.idParentObject, CT.objLevel + 1
        from Objects O 
        inner join CT on CT.idParentObject = O.idObject
) SELECT idObject from CT where objLevel = ?";
                // The index is shifted by one, so index 1 asks for level 2, the grandparent, while
                // index 0 was already answered as the parent above.
                args = new object[] { "@idObject", nIdObject, "@Level", (int)index + 1 };
            }

            // A chain shorter than the requested level returns no row, and that is mapped to 0.
            int? rez = strSQL.ToEnumerable(new DMakeDbParamCommandInfo(Command), row => row.IsDBNull(0) ? 0 : row.GetInt32(0), args).FirstOrDefault();
            return rez ?? 0;
        }
    }
}
