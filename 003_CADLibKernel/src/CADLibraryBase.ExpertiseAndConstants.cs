/*
 * Reads and edits database-backed data for the library: land surface triangles as one bracketed
 * text, ids of objects linked to a tag, and expertise notes that can be listed, inserted inside a
 * transaction or partly updated. It also holds static captions, predicate words and category keys,
 * most localized through Common.Lang.Get with a Russian fallback, plus small helpers that read a
 * file category row, merge exchange info and query extended schemas. Several methods return early
 * when not connected, and most catch exceptions, pass them to ReportError and return null, 0 or
 * false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;
using SylaLia;
using Common;
using SyleVik;
using FLib;
using LightweightDataAccess;
using NData;
using NExtensions;
using NLog;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        private static readonly Logger LOG = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Picks the main table description by a flag: false gives ObjectTableInfo, true gives
        /// FileTableInfo.
        /// </summary>
        public static readonly Dictionary<bool, MainTableInfo> MainTableInfo =
            new Dictionary<bool, MainTableInfo> { { false, new ObjectTableInfo() }, { true, new FileTableInfo() } };

        private CADLibraryBase GetSelf()
        {
            return this;
        }

        public string GetLandSurface(int idLand)
        {
            try {
                // Older MSSQL servers, where the first element of ServerVersion is below 11, get
                // the variant that joins with +; every other case uses concat_ws. Both variants
                // return one row per surface triangle: the nine coordinates of its three points,
                // each rounded to two decimals and joined by commas.
                string selectList = (Dbcp.ServerType == EServerType.MSSQL && Connection.ConnectionInfo.ServerVersion[0] < 11)
                    ? @"
                    SELECT 
                        (
                        cast(cast(P1.X as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P1.Y as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P1.Z as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P2.X as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P2.Y as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P2.Z as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P3.X as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P3.Y as decimal(18,2)) as varchar) + ',' +
                        cast(cast(P3.Z as decimal(18,2)) as varchar))
                        as triangle
                    FROM LandSurface S, LandPoints P1, LandPoints P2, LandPoints P3
                    WHERE S.idLand = {0} 
                        AND	S.idLand=P1.idLand AND S.pt1=P1.idLandPoint
                        AND S.idLand=P2.idLand AND S.pt2=P2.idLandPoint
                        AND S.idLand=P3.idLand AND S.pt3=P3.idLandPoint
                    ;"
                    : @"
                    SELECT 
                        concat_ws(',',
                        cast(cast(P1.X as decimal(18,2)) as varchar),
                        cast(cast(P1.Y as decimal(18,2)) as varchar),
                        cast(cast(P1.Z as decimal(18,2)) as varchar),
                        cast(cast(P2.X as decimal(18,2)) as varchar),
                        cast(cast(P2.Y as decimal(18,2)) as varchar),
                        cast(cast(P2.Z as decimal(18,2)) as varchar),
                        cast(cast(P3.X as decimal(18,2)) as varchar),
                        cast(cast(P3.Y as decimal(18,2)) as varchar),
                        cast(cast(P3.Z as decimal(18,2)) as varchar))
                        as triangle
                    FROM LandSurface S, LandPoints P1, LandPoints P2, LandPoints P3
                    WHERE S.idLand = {0} 
                        AND	S.idLand=P1.idLand AND S.pt1=P1.idLandPoint
                        AND S.idLand=P2.idLand AND S.pt2=P2.idLandPoint
                        AND S.idLand=P3.idLand AND S.pt3=P3.idLandPoint
                    ;";

                // The result is a flat array of numbers. For example, two rows "0.00,0.00,1.00,…"
                // and "2.00,…" give "[0.00,0.00,1.00,…,2.00,…]", so a reader must split it into
                // groups of nine itself. No rows give "[]". The 1 MiB starting capacity cuts down
                // reallocation for large surfaces.
                var sb = new StringBuilder("[", 1024 * 1024);
                // idLand is put into the {0} placeholder of the chosen query text.
                using (var cmd = this.CreateDbCommand(selectList.With(idLand))) {
                    using (var reader = cmd.ExecuteReader()) {
                        int i = 0;
                        while (reader.Read()) {
                            // A comma goes before every row except the first, so the array has no
                            // leading or trailing comma.
                            if (i++ != 0) sb.Append(',');
                            sb.Append(reader.GetString(0));
                        }
                    }
                }
                return sb.Append(']').ToString();
            } catch (Exception ex) { ReportError(ex); }
            // Reached only after an error, so null means failure, while "[]" means a land with no
            // triangles.
            return null;
        }


        public int[] GetLinkedTagObjects(int nKeyTagId)
        {
            // Returns an empty array, not null, when not connected. This method has no catch, so
            // query errors reach the caller.
            if (!IsConnected) return Empty<int>.Array;
            // DISTINCT makes an object tagged more than once appear only once.
            const string q = "SELECT distinct idObject from UserTaggingObjects WHERE idTag = {0}";
            return q.With(nKeyTagId).ToEnumerable(new DMakeDbParamCommandInfo(Command), row => row.GetInt32(0)).ToArray();
        }


        /// <summary>
        /// idParentNote picks the filter. A negative value adds no WHERE and lists every note. Zero
        /// gives "WHERE idParentNote IS NULL", the top-level notes. A positive value such as 5
        /// gives "WHERE idParentNote = 5", its direct children. Rows come back ordered by idNote.
        /// </summary>
        public ExpertiseItem[] GetExpertiseItems(int idParentNote)
        {
            if (!IsConnected) return null;

            string q = "SELECT idNote, idParentNote, Status, Date, Message, Comment, idObject, idFile FROM Expertise" +
                (idParentNote < 0 ? "" : " WHERE idParentNote {0}".With(idParentNote > 0 ? "= {0}".With(idParentNote) : "IS NULL")) +
                " ORDER BY idNote";
            try {
                // NULL ids are mapped to 0 and NULL texts to null. Date and Message are read with
                // no NULL check, so a NULL in either makes the read throw, and the method returns
                // null through the catch.
                return q.ToEnumerable(new DMakeDbCommandInfo(Command), row =>
                    new ExpertiseItem {
                        idNote = row.GetInt32(0),
                        idParentNote = row.IsDBNull(1) ? 0 : row.GetInt32(1),
                        Status = row.IsDBNull(2) ? null : row.GetString(2),
                        Date = row.GetDateTime(3),
                        Message = row.GetString(4),
                        Comment = row.IsDBNull(5) ? null : row.GetString(5),
                        idObject = row.IsDBNull(6) ? 0 : row.GetInt32(6),
                        idFile = row.IsDBNull(7) ? 0 : row.GetInt32(7)
                    }
                ).ToArray();
            } catch (Exception ex) { ReportError(ex); }
            return null;
        }

        /// <summary>
        /// Returns the new idNote, or 0 when not connected or when the insert fails.
        /// </summary>
        public int AddExpertiseItem(int idParentNote, string status, string message, string comment, int idObject = 0, int idFile = 0)
        {
            if (!IsConnected) return 0;

            // A note must carry either a message or a link to an object or file. This throw
            // happens before the try block, so it reaches the caller and is not reported.
            if (idObject == 0 && idFile == 0 && string.IsNullOrEmpty(message)) {
                throw new Exception("Необходимо указать текст записи экспертизы");
            }

            try {
                BeginTransaction();
                // The id is taken inside the transaction, so taking the id and inserting the row
                // are committed or rolled back together.
                int idNote = GetNewID("Expertise", 1);
                // Zero or negative ids and empty strings are stored as NULL, which matches how
                // GetExpertiseItems maps NULL back to 0 or null.
                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Expertise.Insert(
                    idNote: idNote,
                    idParentNote: (idParentNote > 0 ? (object)idParentNote : null),
                    Status: (string.IsNullOrEmpty(status) ? null : status),
                    Date: DateTime.Now.DropMilliseconds(),
                    Message: message,
                    Comment: (string.IsNullOrEmpty(comment) ? null : comment),
                    idObject: (idObject > 0 ? (object)idObject : null),
                    idFile: (idFile > 0 ? (object)idFile : null)
                );
                CommitTransaction();
                return idNote;
            } catch (Exception ex) {
                // The transaction is rolled back before the error is reported, so a failed insert
                // leaves no partial row.
                RollbackTransaction();
                ReportError(ex);
            }
            return 0;
        }

        /// <summary>
        /// Only non-empty strings and positive ids are written. Empty values and 0 mean "leave
        /// unchanged", so this method cannot clear a field to NULL. Unlike the insert, it does not
        /// check IsConnected.
        /// </summary>
        public bool UpdateExpertiseItem(int idNote, string status, string message = null, string comment = null, int idObject = 0, int idFile = 0)
        {
            if (string.IsNullOrEmpty(status) && string.IsNullOrEmpty(message) && string.IsNullOrEmpty(comment) && idObject <= 0 && idFile <= 0) {
                return false;
            }

            try {
                var pars = new List<object>();
                var sql = new StringBuilder();
                sql.Append("update Expertise set ");
                // s is the separator. It stays empty until the first assignment is added, so the
                // SET list never starts with a comma. For example, status plus idFile = 9 for note
                // 7 gives "update Expertise set Status=?, idFile=? where idNote=7".
                string s = "";
                if (!string.IsNullOrEmpty(status)) {
                    sql.Append("Status=?");
                    // pars holds name and value pairs in the same order as the ? markers in the
                    // SQL text, so the two must be appended together.
                    pars.Add("@Status");
                    pars.Add(status);
                    s = ", ";
                }
                if (!string.IsNullOrEmpty(message)) {
                    sql.Append(s);
                    sql.Append("Message=?");
                    pars.Add("@Message");
                    pars.Add(message);
                    s = ", ";
                }
                if (!string.IsNullOrEmpty(comment)) {
                    sql.Append(s);
                    sql.Append("Comment=?");
                    pars.Add("@Comment");
                    pars.Add(comment);
                    s = ", ";
                }
                if (idObject > 0) {
                    sql.Append(s);
                    sql.Append("idObject=?");
                    pars.Add("@idObject");
                    pars.Add(idObject);
                    s = ", ";
                }
                if (idFile > 0) {
                    sql.Append(s);
                    sql.Append("idFile=?");
                    pars.Add("@idFile");
                    // s is not updated here because idFile is always the last assignment.
                    pars.Add(idFile);
                }
                // idNote is an int, so it is written straight into the SQL text without quoting.
                sql.AppendFormat(" where idNote={0}", idNote);
                using (var cmd = this.CreateDbCommand(sql.ToString(), true, pars.ToArray())) {
                    cmd.ExecuteNonQuery();
                }
                // True means the statement ran. The affected row count is ignored, so an idNote
                // that matches no row still returns true.
                return true;
            } catch (Exception ex) { ReportError(ex); }
            return false;
        }




        /// <summary>
        /// Each localized predicate word has a matching fixed, non-localized token below, for
        /// example PRED_IN and PRED_IN_INTERNATIONAL.
        /// </summary>
        public static readonly string PRED_EXISTS = Common.Lang.Get("ZADAN", "задан");
        public static readonly string PRED_NOT_EXISTS = Common.Lang.Get("NE_ZADAN", "не задан");
        public static readonly string PRED_LIKE = Common.Lang.Get("POKHOZH", "похож на");
        public static readonly string PRED_NOT_LIKE = Common.Lang.Get("NE_POKHOZH", "не похож на");
        public static readonly string PRED_IN = Common.Lang.Get("ODIN_IZ", "один из");

        /// <summary>
        /// These tokens are not passed through Lang.Get, so they stay the same in every language.
        /// </summary>
        public static readonly string PRED_IN_INTERNATIONAL = "in";
        public static readonly string PRED_IN_INTERNATIONAL_NO_PARSE = "in_set";
        public static readonly string PRED_EQUALS = "=";
        public static readonly string SYS_NAME_CAPTION = Common.Lang.Get("IMYA", "Имя объекта");
        public static readonly string SYS_CATEGORY_CAPTION = Common.Lang.Get("KATEGORIYA", "Категория");
        public static readonly string SYS_GRAPHICS_CAPTION = Common.Lang.Get("GRAFIKA", "Графика");
        public static readonly string SYS_USER_CAPTION = Common.Lang.Get("POLZOVATEL", "Пользователь");
        public static readonly string SYS_MODIFIED_CAPTION = Common.Lang.Get("DATA", "Дата и время модификации");
        public static readonly string SYS_MODIFIED_SHORTDATE_CAPTION = Common.Lang.Get("SHORTDATA", "Дата модификации");
        public static readonly string SYS_STATUS_CAPTION = Common.Lang.Get("STATUS", "Статус");
        public static readonly string SYS_ELEMENT_INDEX_CAPTION = Common.Lang.Get("INDEKS", "Индекс элемента");
        public static readonly string SYS_SHAPE_COLOR_CAPTION = Common.Lang.Get("COLOR", "Цвет");
        public static readonly string SYS_FILE_NAME_CAPTION = Common.Lang.Get("IMYA_DOKUMENTA", "Имя файла");
        public static readonly string SYS_FILE_TYPE_CAPTION = Common.Lang.Get("TIP", "Тип файла");
        public static readonly string SYS_FILE_CATEGORY_CAPTION = Common.Lang.Get("KATEGORIYA_DOKUMENTA", "Категория файла");
        public static readonly string SYS_FILE_MODIFIED_CAPTION = Common.Lang.Get("DATA_MODIFIKACII", "Дата модификации файла");
        public static readonly string SYS_FILE_UID_CAPTION = Common.Lang.Get("UNIKALNYI", "Уникальный идентификатор файла");
        /// <summary>
        /// The SYS_CAT_* names are fixed keys. The matching *_CAPTION fields hold their localized
        /// display texts.
        /// </summary>
        public static readonly string SYS_CAT_NAME = "SYS_CAT_NAME";
        public static readonly string SYS_CAT_CAPTION = "SYS_CAT_CAPTION";
        public static readonly string SYS_CAT_ICON = "SYS_CAT_ICON";
        public static readonly string SYS_CAT_ICON_CAPTION = Common.Lang.Get("ZNACHOK", "Значок");
        public static readonly string SYS_CAT_TABLE_DEF = "SYS_CAT_TABLE_DEF";
        public static readonly string SYS_CAT_TABLE_DEF_CAPTION = Common.Lang.Get("PARAMETRY", "Параметры табличного представления");
        public static readonly string SYS_CAT_PARAMS_DEFAULT = "SYS_CAT_PARAMS_DEFAULT";
        public static readonly string SYS_CAT_PARAMS_DEFAULT_CAPTION = Common.Lang.Get("PARAMETRY_PO", "Параметры по умолчанию");
        public static readonly string SYS_CAT_CALCULATED = "SYS_CAT_CALCULATED";
        public static readonly string SYS_CAT_FORMULA = "SYS_CAT_FORMULA";
        public static readonly string SYS_CAT_CALCULATED_CAPTION = Common.Lang.Get("VYCHISLYAEMOE", "Вычисляемое имя объекта");
        public static readonly string SYS_CAT_FORMULA_CAPTION = Common.Lang.Get("FORMULA", "Формула для вычисления");

       public static readonly string PRED_DATE_NOW = Common.Lang.Get("SEGODNYA", "сегодня");
        public static readonly string PRED_DATE_NOW_INTERNATIONAL = "now";
        public static readonly string PRED_DATE_LAST_DAY = Common.Lang.Get("ZA", "за день");
        public static readonly string PRED_DATE_LAST_DAY_INTERNATIONAL = "day_before";
        public static readonly string PRED_DATE_LAST_WEEK = Common.Lang.Get("ZA_NEDELYU", "за неделю");
        public static readonly string PRED_DATE_LAST_WEEK_INTERNATIONAL = "week_before";
        public static readonly string PRED_DATE_LAST_MONTH = Common.Lang.Get("ZA_MESYAC", "за месяц");
        public static readonly string PRED_DATE_LAST_MONTH_INTERNATIONAL = "month_before";
        public static readonly string PRED_DATE_LAST_YEAR = Common.Lang.Get("ZA_GOD", "за год");
        public static readonly string PRED_DATE_LAST_YEAR_INTERNATIONAL = "year_before";
        /// <summary>
        /// Lists only the localized relative-date words, in the order now, day, week, month, year.
        /// The *_INTERNATIONAL tokens are not included.
        /// </summary>
        public static readonly string[] RelativeCalendar = new string[] {
            PRED_DATE_NOW, PRED_DATE_LAST_DAY, PRED_DATE_LAST_WEEK, PRED_DATE_LAST_MONTH, PRED_DATE_LAST_YEAR };

        public static readonly string SYS_CATEGORY_NAME = Common.Lang.Get("SISTEMNYE", "Системные");


        /// <summary>
        /// Expects the columns in this order: two strings, two values converted with
        /// Connection.DbBool, and a fifth value turned into text with ToString.
        /// </summary>
        FileCategory ReadFileCategory(IDataRecord row)
        {
            return new FileCategory(row.GetString(0), row.GetString(1), Connection.DbBool(row.GetValue(2)).Value, Connection.DbBool(row.GetValue(3)).Value, row.GetValue(4).ToString());
        }

        XElement MakeMergedExchangeInfo()
        {
            // Merges the exchange info with the content found in the scripts directory returned by
            // GetScriptsDir.
            return DataExchange.MakeMergedExchange((FLib.Str)GetScriptsDir(), GetExchangeInfo());
        }

        IList<XElement> QueryExtendedSchemas()
        {
            // ToList runs the schema query at once, so the command has finished before the list is
            // returned.
            return SylaLia.ExtendedTable.QuerySchemas(new DMakeDbCommandInfo(Command), None<string>.Value).ToList();
        }
    }
}
