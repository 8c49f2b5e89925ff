/*
 * Adds kernel helpers to CADLibraryBase. Small wrappers route calls to existing connection,
 * command and category methods. CreateObjectFromXML recursively rebuilds an object tree from XML.
 * Other members store and unpack files and compute the table-view columns shared by all categories
 * in a folder. UpdateParamDefs applies a full set of parameter-definition changes through one
 * stored procedure that reads five table parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using FLib;
using LightweightDataAccess;
using ModelStudio.Graphics3D;
using NExtensions;
using SyleVik;
using SylaLia;

namespace CADLibKernel
{
	// Members the kernel's files call but no file of the first commit holds.
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		// Key/value settings of the test graphics queries, kept in DbInfo as "<query>.<key>".
		const string GraphicsByObjIdWithBBSize = "SELECT SUBSTRING(DBPROPERTY, 27, 100), DBPROPValue FROM DbInfo WHERE DBPROPERTY LIKE 'GraphicsByObjIdWithBBSize.%'";
		/// <summary>
		/// The SUBSTRING start is one past the prefix, so the first column is the key after the
		/// dot. For example, 'GraphicsByGraphIdWithBBSize.' is 28 characters long, so the key
		/// starts at 29.
		/// </summary>
		const string GraphicsByGraphIdWithBBSize = "SELECT SUBSTRING(DBPROPERTY, 29, 100), DBPROPValue FROM DbInfo WHERE DBPROPERTY LIKE 'GraphicsByGraphIdWithBBSize.%'";

		/// <summary>
		/// The connection type is not passed on; func always runs through FromNativeConnection.
		/// </summary>
		T withConnectionType<T>(EConnectionType type, Func<DbConnectionInfo, T> func) => FromNativeConnection(func);

		DbCommandInfo MDbCommand(string strText) => Command(strText);

		public int GetCategoryByName(string strName) => GetObjectCategoryId(strName);

		// Shapes placed without rotation: their axes are the unit axes.
		List<CSShapeInfo> DoGetIDENTYObject3DShapesInfo(DbConnectionInfo conn)
		{
			// Matches only rows whose nine axis components equal the identity matrix exactly. The
			// list is built before the using block disposes the row source.
			using (var rows = conn.Table(shapeInfoFromDbRow).Graphics.Where(XAxis_X: 1, XAxis_Y: 0, XAxis_Z: 0, YAxis_X: 0, YAxis_Y: 1, YAxis_Z: 0, ZAxis_X: 0, ZAxis_Y: 0, ZAxis_Z: 1).Go())
				return Enumerable.ToList((IEnumerable<CSShapeInfo>)rows);
		}

		/// <summary>
		/// Records an "Import" entry with the owner id as an int and idStuff as text.
		/// </summary>
		void LogChange(DataExchange.ImportLogChange change, DMakeDbCommandInfo makeCommand, DID idStuffOwner, int idStuff) =>
			ChangeLog.AddRecord(SP(0), "Import", (int)idStuffOwner, null, idStuff.ToString());

		// Reverse of CreateElement: the element (attributes name, category, id, tag, uid), its
		// Parameters/Parameter and, below it, its Elements/Element.
		public int CreateObjectFromXML(XmlElement xmlElement, int idParent, ICadDataSource dataSource = null)
		{
			int nTag;
			// An id or tag attribute that is missing or not an integer becomes 0; the category is
			// resolved from its name.
			int idObject = CreateObjectRecord(xmlElement.GetAttribute("name"), GetCategoryByName(xmlElement.GetAttribute("category")), idParent,
				int.TryParse(xmlElement.GetAttribute("id"), out int nIdLocal) ? nIdLocal : 0, int.TryParse(xmlElement.GetAttribute("tag"), out nTag) ? nTag : 0, CurrentUser);
			string uid = xmlElement.GetAttribute("uid");
			// GetAttribute returns "" for a missing attribute, so the object's UID is set only
			// when the XML carries one.
			if (uid != "")
				CurrentDbContext.Table(DataExtensions.DefaultTimeout).Objects.Update(UID: uid).Where(idObject: idObject);
			foreach (XmlElement param in xmlElement.SelectNodes("Parameters/Parameter"))
			{
				// Parameters are set by name; a comment is written only when the attribute is
				// non-empty.
				SP(0).spSetObjectParameterValueByName(idObject: idObject, paramName: param.GetAttribute("name"), value: param.GetAttribute("value"));
				if (param.GetAttribute("comment") != "")
					SP(0).spSetObjectParameterComment(idObject: idObject, paramName: param.GetAttribute("name"), comment: param.GetAttribute("comment"));
			}
			foreach (XmlElement child in xmlElement.SelectNodes("Elements/Element"))
				CreateObjectFromXML(child, idObject, dataSource);
			return idObject;
		}

		// Stores a file of a downloaded object and attaches it to the object.
		public void UploadInternetFile(int idObject, DataFile dataFile, string uid, string strCacheDir, ICadDataSource dataSource = null, Guid? fileUid = null)
		{
			int nFile = DoCreateFile(dataFile.name, dataFile.category, Either.ToSecond<string, byte[]>(dataFile.Data), fileUid);
			// The file is attached only when storing it returned a positive id; otherwise the
			// exception names the file.
			if (nFile <= 0)
				throw new Exception(Common.Lang.Get("OSHIBKA_ZAGRUZKI_FAILA", "Не удалось сохранить файл {0}").With(dataFile.name));
			DoAttachObjectFile(idObject, nFile);
		}

		// An object's files come gzip-packed, as GetObject sends them; the file as it was stored.
		static DataFile Unpacked(DataFile dataFile)
		{
			// The whole file is decompressed into memory; name, category and UID are carried over
			// unchanged.
			using (var packed = new GZipStream(new MemoryStream(dataFile.Data), CompressionMode.Decompress))
			using (var data = new MemoryStream())
			{
				packed.CopyTo(data);
				return new DataFile { name = dataFile.name, category = dataFile.category, UID = dataFile.UID, Data = data.ToArray() };
			}
		}

		// Columns every category of the folder's objects shows in its table view, in the order of the first.
		public List<CLibTableViewColumn> GetCommonTableView(CLibCatalogFilterItem catId, IsLinkedObjectParam isLinkedObject)
		{
			// A null catId means no folder filter; subobjects are included only for the
			// all-objects folder.
			string strQry = GetObjectsQuery("Objects", catId == null ? None<FilterInfo>.Value : catId.FullFilterInfo, FilterInfo.E.Auto, mUserId, "O.idObjectCategory",
				PageData.Default, EGetObjectsQueryOrder.False, EObjectsQuerySort.Disallow, new IncludeSubobjects(catId != null && catId.IsAllObjectsFolder), "", "", isLinkedObject);
			List<CLibTableViewColumn> common = null;
			foreach (int idCategory in strQry.ToEnumerable(Command, row => Convert.ToInt32(row[0]), catId.FromOrEmpty(c => c.GetPathParameters())).Distinct().ToList())
			{
				var columns = CurrentDbContext.QuerySet(
					db => db.CatTableDefs().Where(idObjectCategory: idCategory).OrderBy(ColumnOrder: true).idParamDef.idParamDef.ParamDefs(),
					(ctd, row) => { var pd = new CLibParamDefInfo(row, false); return new CLibTableViewColumn(pd.midParamDef, pd.mstrName, pd.mstrCaption, pd.midType, pd.mbReadonly, pd.midDependency != 0); },
					rows => rows.ToList());
				// The first category fixes the column order, and each later one only removes
				// columns whose mIdParamDef it lacks. For example, [A,B,C] followed by [C,A]
				// leaves [A,C]. With no objects the loop never runs and null is returned.
				common = common == null ? columns : common.Where(c => columns.Any(x => x.mIdParamDef == c.mIdParamDef)).ToList();
			}
			return common;
		}

		// Applies a whole set of parameter definitions through spUpdateParamDefs, which reads the
		// tables tt_DeletedParamDefs, tt_ParamDefs, tt_ParamDefCategories, tt_ParamDefValues and tt_ParamCategories.
		public static void UpdateParamDefs(DbContext dbContext, IDataReader drDeleted, IDataReader drCreatedAndUpdated, IDataReader drCategories, IDataReader drValues,
			IDataReader drCategory, bool updateExisting, bool logChanges, bool deleteUnusedCategories)
		{
			// Each TableParam gives a table name, its column declarations and the reader that
			// supplies its rows. CsvImportBuild sends tt_ParamDefs rows of 11 values in the
			// declared column order.
			dbContext.WithTableParams(() => dbContext.SP().spUpdateParamDefs(updateExisting: updateExisting, logChanges: logChanges, deleteUnusedCategories: deleteUnusedCategories),
				new TableParam("tt_DeletedParamDefs", new[] { "idParamDef int not null" }, drDeleted, true),
				new TableParam("tt_ParamDefs", new[] { "idType int null", dbContext.DeclVarchar("Name", 255, false), dbContext.DeclVarchar("Caption", 255, true), "Size int null",
					"Readonly smallint null", dbContext.DeclVarchar("DefaultValue", 440, true), dbContext.DeclVarchar("DefaultValueComment", 1024, true),
					"idMeasureUnitBase int null", "idMeasureUnit int null", "Accuracy int null", "ValueType int null" }, drCreatedAndUpdated, true),
				new TableParam("tt_ParamDefCategories", new[] { dbContext.DeclVarchar("ParamName", 255, false), dbContext.DeclVarchar("CategoryName", 255, false),
					"ParamOrder int null", "CategoryOrder int null" }, drCategories, true),
				new TableParam("tt_ParamDefValues", new[] { "nValue int not null", dbContext.DeclVarchar("ParamName", 255, false), dbContext.DeclVarchar("Value", 440, true),
					dbContext.DeclVarchar("Comment", 1024, true) }, drValues, true),
				new TableParam("tt_ParamCategories", new[] { dbContext.DeclVarchar("Name", 255, false), "CategoryOrder int null" }, drCategory, true));
		}
	}
}
