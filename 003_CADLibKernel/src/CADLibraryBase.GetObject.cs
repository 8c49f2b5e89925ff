/*
 * Turns date keywords into SQL Server or PostgreSQL date expressions, and loads library objects by
 * UID or id on behalf of a user. A UID lookup first resolves the numeric id, adding a visibility
 * filter unless the user holds role 1. The object's structure is then read from the database,
 * XML-serialized and gzip-compressed into ObjectData.Data, and its files are attached through
 * GetObjectFiles. The "MS" variants take the same path using ElementMS instead of Element.
 */
using System;
using System.Linq;
using LightweightDataAccess;
using NExtensions;
using System.IO;
using System.Data;
using System.IO.Compression;
using System.Xml.Serialization;
using FLib;

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		#region Date predicates

		/// <summary>
		/// Compares the lowercased value against the date keyword constants and returns an
		/// expression relative to today's UTC date; for example, the last-week keyword yields
		/// DATEADD(DAY, -7, ...). Any other value becomes a quoted literal with its single quotes
		/// doubled, so O'x becomes 'O''x'.
		/// </summary>
		internal static string ConvertDateValueToTSql(string strVal)
		{
			string strDateFunc = strVal.ToLower();
			// Conversion style 112 produces yyyymmdd text, so casting it back to DATETIME drops
			// the time of day and leaves midnight of the current UTC date.
			string strCurrentDate = "CAST(CONVERT(char(8), GETUTCDATE(), 112) as DATETIME)";

			//VALUE might be a function like last_day(), last_week() or last_month()
			if (strDateFunc == PRED_DATE_NOW_INTERNATIONAL || strDateFunc == PRED_DATE_NOW) {
				return strCurrentDate;
			} else if (strDateFunc == PRED_DATE_LAST_DAY_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_DAY) {
				return "DATEADD(DAY, -1, " + strCurrentDate + ")";
			} else if (strDateFunc == PRED_DATE_LAST_WEEK_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_WEEK) {
				return "DATEADD(DAY, -7, " + strCurrentDate + ")";
			} else if (strDateFunc == PRED_DATE_LAST_MONTH_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_MONTH) {
				return "DATEADD(MONTH, -1, " + strCurrentDate + ")";
			} else if (strDateFunc == PRED_DATE_LAST_YEAR_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_YEAR) {
				return "DATEADD(YEAR, -1, " + strCurrentDate + ")";
			} else {
				return "'" + strVal.Replace("'", "''") + "'";
			}
		}

		/// <summary>
		/// Builds the PostgreSQL counterpart of ConvertDateValueToTSql using the same keywords and
		/// the same quoting for other values.
		/// </summary>
		internal static string ConvertDateValueToPgSql(string strVal)
		{
			string strDateFunc = strVal.ToLower();
			string strCurrentDate = "timezone('UTC', now())::date";

			//VALUE might be a function like last_day(), last_week() or last_month()
			if (strDateFunc == PRED_DATE_NOW_INTERNATIONAL || strDateFunc == PRED_DATE_NOW) {
				return strCurrentDate;
			} else if (strDateFunc == PRED_DATE_LAST_DAY_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_DAY) {
				// In PostgreSQL, subtracting an integer from a date subtracts days, so the day and
				// week cases use integers, while the month and year cases need intervals.
				return "({0} - integer '{1}')".With(strCurrentDate, "1");
			} else if (strDateFunc == PRED_DATE_LAST_WEEK_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_WEEK) {
				return "({0} - integer '{1}')".With(strCurrentDate, "7");
			} else if (strDateFunc == PRED_DATE_LAST_MONTH_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_MONTH) {
				return "({0} - interval '{1} {2}')".With(strCurrentDate, "1", "month");
			} else if (strDateFunc == PRED_DATE_LAST_YEAR_INTERNATIONAL || strDateFunc == PRED_DATE_LAST_YEAR) {
				return "({0} - interval '{1} {2}')".With(strCurrentDate, "1", "year");
			} else {
				return "'" + strVal.Replace("'", "''") + "'";
			}
		}

		#endregion

		#region IObjectTreeQuery Members

		/// <summary>
		/// Ids of zero or less return true without querying the database. Any other user can see
		/// everything only if SysUserRoles links them to role 1.
		/// </summary>
		private bool canUserSeeAllObjects(int idUser)
		{
			if (idUser > 0) {
				return DataExtensions.ToEnumerable("SELECT 1 FROM SysUserRoles WHERE idSysUser = ? AND idSysRole = 1", new DMakeDbParamCommandInfo(Command), row => row.GetInt32(0), new object[] { "@idSysUser", idUser })
					.ToArray()
					.Any();
			} else {
				return true;
			}
		}

		public long GetObjectIdByUID(string strObjectUID, int nUser)
		{
			// Trims spaces, braces and brackets from both ends and doubles single quotes, because
			// the value is concatenated into SQL. Braces are added back on the next line, so
			// "{abc}" and "abc" build the same query.
			strObjectUID = strObjectUID.Trim(new char[] { ' ', '{', '}', '[', ']' }).Replace("'", "''"); //some injection prevention
			string strExp = "select idObject from Objects where UID='{" + strObjectUID + "}'";
			if (!canUserSeeAllObjects(nUser)) {
				// Restricted users only match their own objects or objects whose idSysStatus is
				// below 3; for user 5 this appends "AND ((idSysUser=5)OR(idSysStatus<3))".
				strExp = strExp + " AND ((idSysUser=" + nUser.ToString() + ")OR(idSysStatus<3))";
			}
			return SelectSingleLong(strExp);
		}

		public ObjectData GetObjectMS(string strObjectUID, int nUser)
		{
			return GetObject2MS(strObjectUID, nUser, true); //default impl: object files included
		}
		public ObjectData GetObject(string strObjectUID, int nUser)
		{
			return GetObject2(strObjectUID, nUser, true); //default impl: object files included
		}
		public ObjectData GetObject2MS(string strObjectUID, int nUser, bool bGetObjectFiles)
		{
			// The callers treat a result of 0 from the id lookup as meaning no visible object.
			long idObj = GetObjectIdByUID(strObjectUID, nUser);
			if (idObj == 0) {
				return null; //object not found?
			} else {
				ObjectData objData = GetObjectMS(idObj, bGetObjectFiles);
				objData.uid = strObjectUID; //default impl: keep it; override it in the derived functions, if needed.
				return objData;
			}
		}
		public ObjectData GetObject2(string strObjectUID, int nUser, bool bGetObjectFiles)
		{
			long idObj = GetObjectIdByUID(strObjectUID, nUser);
			if (idObj == 0) {
				return null; //object not found?
			} else {
				ObjectData objData = GetObject(idObj, bGetObjectFiles);
				objData.uid = strObjectUID; //default impl: keep it; override it in the derived functions, if needed.
				return objData;
			}
		}

		public ObjectData GetObjectMS(CLibObjectInfo obj)
		{
			// The uid is not part of the structure result, so it is read back with a separate
			// query on the same id.
			ObjectData ret = GetObjectMS((long)obj.idObject, true);
			ret.uid = GetObjectUIDById(obj.idObject);
			return ret;
		}
		public ObjectData GetObject(CLibObjectInfo obj)
		{
			ObjectData ret = GetObject((long)obj.idObject, true);
			ret.uid = GetObjectUIDById(obj.idObject);
			return ret;
		}
		public string GetObjectUIDById(int nId)
		{
			return CurrentDbContext.QuerySingleOrDefault(
				/*with|*/db => db.Objects.Where(idObject: nId),
				/*from*/row => row.UID.ToString()
			);
		}

		private ObjectData GetObjectMS(long nObj, bool bGetObjectFiles)
		{
			ObjectData objectData = new ObjectData();

			using (MemoryStream ms = new MemoryStream()) {
				// The true argument keeps ms open after the gzip stream is disposed. The gzip
				// stream must be closed before ms is read so that all compressed output, including
				// the trailer, has been written.
				using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true)) {
					XmlSerializer s = new XmlSerializer(typeof(ElementMS));

					ElementMS su = GetObjectStructureMS(Either.ToFirst<long, Guid>(nObj));
					s.Serialize(gzip, su);

					gzip.Close();
				}
				// Rewinds to the start so the whole compressed buffer is copied into Data.
				ms.Position = 0;
				objectData.Data = new byte[ms.Length];
				ms.Read(objectData.Data, 0, (int)ms.Length);
			}
			// Files are fetched separately from the structure, and the flag is passed through
			// unchanged.
			objectData.Files = GetObjectFiles(nObj, bGetObjectFiles); //true=get file i.o.
			return objectData;
		}
		private ObjectData GetObject(long nObj, bool bGetObjectFiles)
		{
			ObjectData objectData = new ObjectData();

			using (MemoryStream ms = new MemoryStream()) {
				using (GZipStream gzip = new GZipStream(ms, CompressionMode.Compress, true)) {
					XmlSerializer s = new XmlSerializer(typeof(Element));

					Element su = GetObjectStructure(Either.ToFirst<long, Guid>(nObj));
					s.Serialize(gzip, su);

					gzip.Close();
				}
				ms.Position = 0;
				objectData.Data = new byte[ms.Length];
				ms.Read(objectData.Data, 0, (int)ms.Length);
			}
			objectData.Files = GetObjectFiles(nObj, bGetObjectFiles); //true=get file i.o.
			return objectData;
		}

		/// <summary>
		/// Looks the object up either by numeric id or by GUID and joins it to its object category
		/// to build a tuple holding the element and an integer. Only when a row is found does
		/// DownloadElementMS fill in the element using that integer; otherwise the method returns
		/// null.
		/// </summary>
		public ElementMS GetObjectStructureMS(Either<long, Guid> nObj)
		{
			Tuple<ElementMS, int> e = CurrentDbContext.QuerySingleOrDefault(
				/*with|*/db => nObj.Select<dynamic>(id => db.Objects().Where(idObject: id), uid => db.Objects().Where(UID: uid)).idObjectCategory.idObjectCategory.ObjectCategories(),
				/*from*/(o, oc) => CreateElementMS(o, oc)
			);

			if (e != null)
				DownloadElementMS(e.Item1, e.Item2);

			return e != null ? e.Item1 : null;
		}
		#endregion
	}
}
