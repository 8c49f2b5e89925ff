/*
 * Finds a named catalog folder row and rewrites its SQL filter fragment according to the folder's
 * system name. GetFilterFolder parses a "type:name?param" path, reads the matching row from
 * Folders or FileFolders under the given parent, and builds a CHierarchyFolder for "H" or a
 * CHierarchyObjects for "HF". Create turns the raw parameters into FolderParams, then looks up a
 * handler in ParamsFilter by system name. Handlers overwrite CoreFilter and may append a
 * parent-object condition. GetFilterByParameters takes extra conditions from ParamsConditions,
 * which CHierarchyObjects overrides together with its own handler table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel.CustomFolders
{
	#region CHierarchyFolder

	public class CHierarchyFolder : CLibCatalogFilterItem
	{
		/// <summary>
		/// Signature shared by every ParamsFilter handler: it receives the library, the filter item
		/// to rewrite and the parsed parameters, and returns the item to use.
		/// </summary>
		public delegate CLibCatalogFilterItem HierarchyFilter(CADLibraryBase lib, CLibCatalogFilterItem fltRoot, TFolderParams tFParams);

		/// <summary>
		/// Parameter definition names that are resolved to ids through GetParamDefId.
		/// </summary>
		protected struct StructParamDefs
		{
			internal const string SYS_CATEGORY_GROUP = "SYS_CATEGORY_GROUP";
			internal const string SURFACE_COMMENT = "SURFACE_COMMENT";
			internal const string PROJECT_DOC_FOLDER_TYPE = "PROJECT_DOC_FOLDER_TYPE";
			internal const string PANORAMA_COORDS = "PANORAMA_COORDS";
		}

		/// <summary>
		/// Folder name that GetFilterFolder serves without reading a folder row.
		/// </summary>
		protected struct StructObjectsTypes
		{
			internal const string ProjectPanorams = "ProjectPanorams";
		}

		#region Свойства

		/// <summary>Свойство, содержащее последние параметры запроса 
		/// на основании которых был собран данный объект</summary>
		public TFolderParams FolderParams { get; set; }
		
		/// <summary>
		/// Source of extra conditions for GetFilterByParameters; because it is bound to the virtual
		/// method, a subclass override is the one called.
		/// </summary>
		public virtual Func<CADLibraryBase, TFolderParams, List<CLibFilterItem>> ParamsConditions { get; set; }

		public virtual Dictionary<string, HierarchyFilter> ParamsFilter { get; set; }

		#endregion Свойства

		#region Конструкторы

		/// <summary>
		/// This constructor leaves ParamsConditions and ParamsFilter unassigned, so a caller must
		/// set them before calling Create.
		/// </summary>
		public CHierarchyFolder(CLibCatalogFilterItem parent, int nID, string strName, string nFilter) :
			base(parent, nID, strName, nFilter) { }

		public CHierarchyFolder(IDataReader reader) : base(null, reader)
		{
			ParamsConditions = GetParamsConditions;
			ParamsFilter = GetParamsFilter;
		}

		#endregion Конструкторы

		/// <summary>
		/// Builds a new dictionary on every read, with each handler bound to this instance.
		/// </summary>
		private Dictionary<string, HierarchyFilter> GetParamsFilter
		{
			get
			{
				return new Dictionary<string, HierarchyFilter>
					   	{
							{"ProjectHierarchy_SYS, CustomHierarchy_SYS, StructureHierarchy_SYS, ProjectDocs_SYS", GetHierarchy},
							{"Surfaces_SYS", GetFilterByParameters},
					   	};
			}
		}

		/// <summary>
		/// Метод создания фильтра для узла
		/// </summary>
		/// <param name="oFolderParams">strParentName:id</param>
		public CLibCatalogFilterItem Create(CADLibraryBase lib, CLibCatalogFilterItem fltRoot, params object[] oFolderParams)
		{
			// Stored before dispatch because GetHierarchy, AddParentCondition and
			// GetFilterHierarchyObjects read FolderParams directly rather than their parameter
			// argument.
			FolderParams = ParamsConvert(lib, oFolderParams);
			var node = this;
			// Keys hold comma-separated lists of system names, and the name must equal one of them.
			// The first key that matches wins, and its handler's result is returned. If no key
			// matches, this folder comes back with its filter unchanged.
			foreach (var item in ParamsFilter.Keys.Where(item => item.Split(',').Select(n => n.Trim()).Contains(FolderParams.SysName)))
				return ParamsFilter[item].Invoke(lib, node, FolderParams);
			return node;
		}

		protected CLibCatalogFilterItem GetHierarchy(CADLibraryBase lib, CLibCatalogFilterItem flt, TFolderParams tFolder)
		{
			// Reads the filter source rows of folders whose Name equals SysName ignoring case,
			// maps each row to a parameter/condition/value item, and has lib.CreateFilter combine
			// them. The flag is true when direct or recursive children are requested. Only
			// CoreFilter is copied onto flt.
			var fltResult = lib.CurrentDbContext.QuerySet(db => db.FilterSource().idFolder.idFolder.Folders().Where(Name: Case.Insensitive(FolderParams.SysName)),
			                                              (fs, f) => new CLibFilterItem(fs.idParameter, fs.Condition, fs.Value),
			                                              rows => lib.CreateFilter(rows.ToList(),
			                                                                       tFolder.RecursiveChildren ||
			                                                                       tFolder.IncludeChildren));
			flt.CoreFilter = fltResult.CoreFilter;
			if (tFolder.IncludeChildren)
				flt = AddParentCondition(flt);
			return flt;
		}

		/// <summary>
		/// Добавляет условие выборки по родительскому объекту (FolderParams.ParentId)
		/// </summary>
		/// <param name="flt">CLibCatalogFilterItem</param>
		private CLibCatalogFilterItem AddParentCondition(CLibCatalogFilterItem flt)
		{
			// Casts the main table info so it can build the SQL condition on the parent object id.
			var table = (ObjectTableInfo) CADLibraryBase.MainTableInfo[false];
			flt.CoreFilter += " AND " + table.GetParentCondition(FolderParams.ParentId);
			return flt;
		}

		public static CLibCatalogFilterItem GetFilterFolder(CLibCatalogFilterItem parent, CADLibraryBase lib, string strFolderParam, bool bFilesFolders)
		{
			// For "H:ProjectHierarchy_SYS?5", strType is "H" and strFParams is
			// ["ProjectHierarchy_SYS", "5"]. The whole array goes to Create, so the name becomes
			// SysName and "5" becomes the parent id. A path without ':' throws
			// IndexOutOfRangeException.
			string[] sFolders = strFolderParam.Split(':');
			string strType = sFolders[0];
			string[] strFParams = sFolders[1].Split('?');

#region Для панорам временно

			string strFName = strFParams.Length > 0 ? strFParams[0].ToString() : string.Empty;
			// Returns null when the PANORAMA_COORDS definition has id 0. Otherwise it uses a fixed
			// filter for top-level objects with a parameter row, and Create sends
			// "ProjectPanorams" to GetFilterByParameters.
			if (strFName == StructObjectsTypes.ProjectPanorams)
				if (lib.GetParamDefId("PANORAMA_COORDS") == 0)
					return null;
				else
					return new CHierarchyObjects(null, 0, strFName,
					                             ", Parameters_STR PT0 where ((O.idObjectCategory = 1)) "
					                             + "AND (PT0.idObject = O.idObject) AND (O.idParentObject is null)").
						Create(lib, parent, strFParams);
#endregion

			string strSD =
				string.Format(
					"select {0}, Name, Filter, {1}, FolderFlags from {2} where idParentFolder",
					bFilesFolders ? "idFileFolder" : "idFolder",
					bFilesFolders ? "idFileDirectory" : "idDirectory",
					bFilesFolders ? "FileFolders" : "Folders");

			// Top-level folders have a null idParentFolder, and "= NULL" never matches in SQL.
			if (parent == null)
				strSD += " is null";
			else
				strSD = strSD + '=' + parent.nCatID;
			
			// The name is bound as a command parameter and compared case-insensitively.
			strSD += " AND Upper(Name)=Upper(?)";
			using (DbCommandInfo cmdSubDirs = lib.CreateDbCommand(strSD, true, "Name", strFName))
			using (DbDataReader readerSD = cmdSubDirs.ExecuteReader())
			{
				// Only the first matching row is used. With no row the method returns null, and an
				// unknown type throws only when a row was found.
				if (readerSD.Read())
					switch (strType)
					{
						case "H":
							return new CHierarchyFolder(readerSD).Create(lib, parent, strFParams);
						case "HF":
							return new CHierarchyObjects(readerSD).Create(lib, parent, strFParams);
						default:
							throw new Exception("Invalid path format");
					}
			}
			return null;
		}

		public CLibCatalogFilterItem GetFilterByParameters(CADLibraryBase mBase, CLibCatalogFilterItem flt, TFolderParams tFolder)
		{
			// When the "structure_data" category exists, the objects are first limited by a
			// condition with id -2 on that category's caption.
			int catId = mBase.GetObjectCategoryId("structure_data");
			var conditions = new List<CLibFilterItem>();
			if (catId > 0)
				conditions.Add(new CLibFilterItem(-2, "=", mBase.GetCategoryInfo(catId, false, false, false).mCaption));
			// Conditions with positive ids go to CreateFilterString. Id 0 marks raw SQL fragments,
			// which are appended to filterSelect afterwards. Negative ids from ParamsConditions
			// are dropped.
			List<CLibFilterItem> parametrs = ParamsConditions(mBase, tFolder);
			if (parametrs.Count > 0)
				conditions.AddRange(parametrs.Where(x => x.nParamID > 0));

			string hierarchySelect;
			string filterSelect;

			mBase.CreateFilterString(out hierarchySelect, out filterSelect, conditions,
									 tFolder.RecursiveChildren || tFolder.IncludeChildren);
			if(parametrs.Any(x => x.nParamID == 0))
				filterSelect += parametrs.Where(x => x.nParamID == 0).Select(x => x.mStrValue).JoinWithTab();
			// The combined text goes through a throwaway filter item, and only its CoreFilter is
			// kept.
			var fltObj = new CLibCatalogFilterItem(null, 0, "", hierarchySelect + filterSelect);
			flt.CoreFilter = fltObj.CoreFilter;
			var table = (ObjectTableInfo) CADLibraryBase.MainTableInfo[false];
			// Reads FolderParams rather than tFolder; through Create both are the same object.
			if (tFolder.IncludeChildren)
				flt.CoreFilter += " AND " + table.GetParentCondition(FolderParams.ParentId);
			return flt;
		}

		private TFolderParams ParamsConvert(CADLibraryBase mBase, params object[] folderParams)
		{
			//По умолчанию отображает один уровень
			string sbCondition = string.Empty;
			var iParentId = 0;
			var bRecursiveChildren = false;
			// With no parameters, SysName is empty and no ParamsFilter key contains an empty
			// entry, so Create returns the folder unchanged.
			if ( folderParams.Length > 0 )
				sbCondition = folderParams[0].ToString();
			if ( folderParams.Length > 1 )
			{
				// The same element is parsed both as a bool and as an int. "true" sets recursion
				// with parent id 0, while "5" gives parent id 5, a flag from iParentId > 0, and no
				// recursion.
				bool.TryParse(folderParams[1].ToString(), out bRecursiveChildren);
				int.TryParse(folderParams[1].ToString(), out iParentId);
			}
			return new TFolderParams(sbCondition, iParentId, iParentId > 0, bRecursiveChildren);
		}

		/// <summary>
		/// Only "Surfaces_SYS" yields conditions here; any other name gets an empty list.
		/// </summary>
		public virtual List<CLibFilterItem> GetParamsConditions(CADLibraryBase mBase, TFolderParams tFolder)
		{
			var parametrs = new List<CLibFilterItem>();
			#region Для поверхностей

			if (tFolder.SysName == "Surfaces_SYS")
			{
				var filterGetGroup = new CLibFilterItem(mBase.GetParamDefId(StructParamDefs.SYS_CATEGORY_GROUP), " = ", "Поверхность");
                var filterGetComment = new CLibFilterItem(mBase.GetParamDefId(StructParamDefs.SURFACE_COMMENT), " = ", "Классификатор поверхностей");
				// With a parent id, objects are filtered by the surface comment value; without
				// one, by the category group.
				if (tFolder.IncludeChildren)
					parametrs.Add(filterGetComment);
				else
					parametrs.Add(filterGetGroup);
				// Adds a raw id-0 fragment that ORs "object has no parent" with "a PT0 row of this
				// object holds the comment parameter with the same value". GetFilterByParameters
				// appends it verbatim.
				if (tFolder.RecursiveChildren)
				{
					var hierarchy = new QueryString("PT0.");
					parametrs.Add(new CLibFilterItem(0, "", new List<string>
					                                 	{
					                                 		new List<string>
					                                 			{
					                                 				string.Empty,
					                                 				hierarchy.Condition("O.idParentObject is null"),
					                                 			}.JoinWithAnd(),
					                                 		hierarchy.
					                                 			Inner(new List<string>
					                                 			      	{
					                                 			      		hierarchy.Condition("{0}idObject = O.idObject"),
					                                 			      		hierarchy.Condition("{0}idParamDef = " + filterGetComment.nParamID),
					                                 			      		hierarchy.Condition("{0}Value" + filterGetComment.mStrCondition +
                                                                                             filterGetComment.mStrValue.Quote()),
					                                 			      	}.JoinWithAnd())
					                                 	}.JoinWithOr()));
				}
			}
			#endregion
			return parametrs;
		}

		#region Вложенный класс QueryString

		/// <summary>
		/// Класс для комфортной работы с запросами к БД.
		/// </summary>
		public class QueryString
		{
			public string TableAlias { get; set; }

			public QueryString(string strTableAlias)
			{
				TableAlias = strTableAlias;
			}

			/// <summary>
			/// Вставляет TableAlias в запрос
			/// </summary>
			/// <param name="condition">Условие запроса</param>
			/// <returns>Логически завершенное условие</returns>
			public string Condition(string condition)
			{
				// The alias fills {0}, so with "PT0." the text "{0}idObject = O.idObject" becomes
				// "(PT0.idObject = O.idObject)". Any other brace in the condition makes
				// string.Format throw.
				return Inner(string.Format(condition, TableAlias));
			}

			/// <summary>
			/// Заключает  в скобки
			/// </summary>
			/// <param name="condition">Условие запроса</param>
			public string Inner(string condition)
			{
				return condition.Insert(0, "(") + ")";
			}
		}
		#endregion
	}

	#endregion CHierarchyFolder

	#region CHierarchyObjects

	/// <summary>
	/// Filters objects through ObjectsRelations to linked objects that carry a hierarchy level
	/// parameter, and routes documents and panoramas through parameter conditions.
	/// </summary>
	public class CHierarchyObjects : CHierarchyFolder
	{
		private string mRelTypeName;

		#region Свойства

		public string RelTypeName
		{
			get { return mRelTypeName; }
			set { mRelTypeName = value; }
		}

		#endregion Свойства

		#region Конструкторы

		/// <summary>
		/// Unlike the matching base constructor, this one assigns both delegate properties, so the
		/// panorama path in GetFilterFolder can call Create at once.
		/// </summary>
		public CHierarchyObjects(CLibCatalogFilterItem parent, int nID, string strName, string nFilter)
			: base(parent, nID, strName, nFilter)
		{
			ParamsConditions = GetParamsConditions;
			ParamsFilter = GetParamsFilter;
		}

		public CHierarchyObjects(IDataReader reader) : base(reader)
		{
			ParamsConditions = GetParamsConditions;
			ParamsFilter = GetParamsFilter;
		}

		#endregion Конструкторы

		/// <summary>
		/// Pairs each hierarchy system name with the parameter definition name its linked objects
		/// must carry. A new array is built on every read.
		/// </summary>
		private string[][] GetFolderParamDef
		{
			get
			{
				return new[]
				{
					new[] {"ProjectHierarchy_SYS", "BUILDINGS_STRUCT_LEVEL"},
					new[] {"StructureHierarchy_SYS", "PROJECT_STRUCT_LEVEL"},
					new[] {"CustomHierarchy_SYS", "PROJECT_CUSTOM_H_LEVEL"},
				};
			}
		}

		/// <summary>
		/// "ProjectDocs_SYS" and "ProjectPanorams" use the base GetFilterByParameters, which takes
		/// its conditions from the override below.
		/// </summary>
		private Dictionary<string, HierarchyFilter> GetParamsFilter
		{
			get
			{
				return new Dictionary<string, HierarchyFilter>
				{
					{"ProjectHierarchy_SYS, CustomHierarchy_SYS, StructureHierarchy_SYS", GetFilterHierarchyObjects},
					{"ProjectDocs_SYS, ProjectPanorams", GetFilterByParameters},
					{"Collisions_SYS", GetHierarchy},
				};
			}
		}

		public CLibCatalogFilterItem GetFilterHierarchyObjects(CADLibraryBase lib, CLibCatalogFilterItem flt, TFolderParams tFolder)
		{
			// If SysName has no row in the table, the folder's filter is left unchanged. Only the
			// three hierarchy names are routed here through ParamsFilter.
			string paramDefValue = GetFolderParamDef.FirstOrDefault(x => x[0] == FolderParams.SysName)?[1];
			if (!string.IsNullOrEmpty(paramDefValue))
			{
				var link = new[] {string.Empty, string.Empty, paramDefValue, };
				// With ParentId 12, "spGetObjectHierarchyEx(12,'BuildingHierarchyBlockToRoom')
				// SEL_BH," is added as a row source, and the linked object must appear in it.
				if (FolderParams.ParentId > 0)
				{
					link[0] = string.Format("spGetObjectHierarchyEx({0},'BuildingHierarchyBlockToRoom') SEL_BH,", FolderParams.ParentId);
					link[1] = "AND (LINKED_BH.idObject2=SEL_BH.idObject)";
				}
				// The fragment begins with a comma and relies on the alias O from the enclosing
				// query. It replaces CoreFilter entirely, excludes objects of the structure data
				// category, and adds no parent condition.
				flt.CoreFilter = string.Format(
					", ObjectsRelations LINKED_BH, {0} Parameters_STR PS, ParamDefs PD where (LINKED_BH.idObject1=O.idObject) {1} AND" +
					" (O.idObjectCategory <> {3}) AND (PS.idObject=LINKED_BH.idObject2) AND (PS.idParamDef = PD.idParamDef)" +
					" AND (PD.Name='{2}')",
					link[0], link[1], link[2], lib.StructureDataCategoryId);
			}
			return flt;
		}

		public override List<CLibFilterItem> GetParamsConditions(CADLibraryBase mBase, TFolderParams tFolder)
		{
			var parametrs = new List<CLibFilterItem>();

			#region Условия по папкам
			// Documents are matched by their category group, and panoramas by a PANORAMA_COORDS
			// value that is not empty. Other names get no conditions.
			switch (tFolder.SysName)
			{
				case "ProjectDocs_SYS":
					parametrs.Add(new CLibFilterItem(mBase.GetParamDefId(StructParamDefs.SYS_CATEGORY_GROUP), " = ", "Документы проекта"));
					break;
				case StructObjectsTypes.ProjectPanorams:

						parametrs.Add(new CLibFilterItem(mBase.GetParamDefId(StructParamDefs.PANORAMA_COORDS), " <> ", string.Empty));
					break;
			}
			#endregion Условия по папкам
			return parametrs;
		}
	}
	#endregion CHierarchyObjects
}
