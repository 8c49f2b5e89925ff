/*
 * Represents one level of a hierarchical-list classifier in the catalog tree, tied to a list
 * object and to a parameter whose values are matched by prefix. GetSublevel loads the list
 * object's children, sorted by name, as the next level, keeping the same category id, parent and
 * parameter settings. UpdateFilter builds the SQL fragment stored in CoreFilter: it joins the
 * parameter value table under a fixed alias, adds the parent's filter when there is one, and keeps
 * only rows whose parameter value starts with the list object's mask value, ignoring case.
 */
using System.Collections.Generic;
using System.Linq;
using CADLibKernel.Models;
using LightweightDataAccess;

namespace CADLibKernel
{
	/// <summary>
	/// Категория "Иерархический классификатор"
	/// </summary>
	public class HierListClassifier : CLibCatalogFilterItem
	{
		public readonly int Level;
		public readonly int idObjectHList;
		public readonly string maskParamName;
		public readonly int idParamDef;


		public HierListClassifier(int level, int idClassifier, CLibCatalogFilterItem parentFolder, int idObjectHList, string maskParamName, int idParamDef)
		{
			this.Level = level;
			this.nCatID = idClassifier;
			this.Parent = parentFolder;
			this.idObjectHList = idObjectHList;
			this.maskParamName = maskParamName;
			this.idParamDef = idParamDef;
		}



		/// <summary>
		/// Создает запрос для выборки дочерних классификаторов в иерархическом классификаторе
		/// </summary>
		public IEnumerable<HierListClassifier> GetSublevel(CADLibraryBase lib)
		{
			// Children keep this level's Parent rather than this item, so every sublevel hangs off
			// the same folder.
			return lib.CurrentDbContext.QuerySet(db => db.Objects.Where(idParentObject: this.idObjectHList).OrderBy(Name: true),
				row => new HierListClassifier(Level + 1, nCatID, Parent, row.idObject, maskParamName, idParamDef)
				{
					mStrName = row.Name
				},
				rows => rows.ToArray(),
				null);
		}

		protected override FolderType GetFolderType()
		{
			return FolderType.ftHierListClassifier;
		}

		public override void UpdateFilter(CADLibraryBase lib)
		{
			const string tableAlias = "hlc000";
			var paramTable = lib.GetParamValuesTable(false, idParamDef);
			var paramColumn = paramTable.MakeTableDataColumnName(paramTable.ColumnName);
			var maskValue = lib.GetObjectParameterValue(idObjectHList, maskParamName);


			var matchingTables = CADLibraryBase.MainTableInfo[false];

			var parentClassifierValuesFilter = "";
			var parentConditions = "";
			// Without a parent, both parent parts stay empty and the where clause starts directly
			// with the join condition.
			if (Parent != null)
				lib.BuildFilter(Parent.nCatID, 0, ref parentClassifierValuesFilter, ref parentConditions);

			// The fragment opens with a comma so it can follow the main table in a FROM list. The
			// mask has its single quotes doubled and a % appended, e.g. O'K becomes like
			// lower('O''K%'). A null mask gives like lower('%'), which matches any value.
			CoreFilter = $", {paramTable.TableName} {tableAlias}{parentClassifierValuesFilter} where {parentConditions}"
							+ $"{paramTable.MakeParamTableJoin(matchingTables, tableAlias, IsLinkedObjectParam.False)} AND "
							+ $"{string.Join(" AND ", paramTable.MakeParamConditionWhere(matchingTables, tableAlias))} AND "
							+ $"lower({tableAlias}.{paramColumn}) like lower('{maskValue?.ToString().Replace("'", "''")}%') /*cadlib-hlc194*/";
		}
	}
}
