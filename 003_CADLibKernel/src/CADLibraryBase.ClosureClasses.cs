using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Data;
using LightweightDataAccess;
using SqlObjLib;
using Cde.Backup;
using Cde.DataAccess;
using DP = DataParameter;
using NExtensions;
using FLib;

namespace CADLibKernel
{
	public partial class CADLibraryBase: IObjectTreeQuery
	{
		private sealed partial class ia
		{
			/// <summary>
			/// Builds a CLibParamDef from a dynamic row by looking up data type, name and caption
			/// through sysp with the row's idParamDef; in file mode the linked-object flag is
			/// always false and the relation type is always none.
			/// </summary>
			internal CLibClassifier.CLibParamDef cdn(dynamic cp)
			{
				// The relation type is wrapped in opt only when the row's idObjectRelationType is
				// non-null; otherwise opt.none is passed.
				return new CLibClassifier.CLibParamDef(cp.idParamDef, sysp(cp.idParamDef).DataType, sysp(cp.idParamDef).Name, sysp(cp.idParamDef).Caption,
					new IsLinkedObjectParam(!bFileMode && (bool)(cdl.Connection.DbBool(cp.IsLinkedObjectParam))),
					!bFileMode && cp.idObjectRelationType != null ? new opt<idObjectRelationType>(new idObjectRelationType(cp.idObjectRelationType)) : opt<idObjectRelationType>.none);
			}
		}

		private sealed class kc
		{
			public List<ObjectCategory> categories;
			public Action<Tuple<string, ParameterDefault>> addDefaultParameterAction;
			public Action<Tuple<string, string>> addTableRepresentationAction;
			/// <summary>
			/// Feeds each row to AddDefaultParameter; the delegate is created on the first call and
			/// cached in addDefaultParameterAction for later calls.
			/// </summary>
			internal void cjc(IEnumerable<Tuple<string, ParameterDefault>> rows)
			{
				rows.Iter(addDefaultParameterAction ?? (addDefaultParameterAction = new Action<Tuple<string, ParameterDefault>>(AddDefaultParameter)));
			}

			internal void AddDefaultParameter(Tuple<string, ParameterDefault> row)
			{
				// Item1 holds the category name; only the first match by EqualsCCIC receives the
				// row, and rows naming no category are dropped.
				var oc = categories.FirstOrDefault(c => c.name.EqualsCCIC(row.Item1));
				if (oc != null)
					oc.DefaultParameters.Add(row.Item2);
			}

			internal void cje(IEnumerable<Tuple<string, string>> rows)
			{
				rows.Iter(addTableRepresentationAction ?? (addTableRepresentationAction = new Action<Tuple<string, string>>(AddTableRepresentation)));
			}

			internal void AddTableRepresentation(Tuple<string, string> row)
			{
				// The tuple order is reversed here: Item2 is the category name and Item1 is the
				// value added to TableRepresentation.
				var oc = categories.FirstOrDefault(c => c.name.EqualsCCIC(row.Item2));
				if (oc != null)
					oc.TableRepresentation.Add(row.Item1);
			}
		}

		private sealed class kg
		{
			public List<ParamDef> defs;
			public Action<Tuple<string, ParamDefCategory>> addCategoryAction;
			public Action<Tuple<string, ParamDefVariant>> addVariantAction;
			/// <summary>
			/// Passes each row to AddCategory through a delegate cached on first use, the same
			/// pattern as kc.
			/// </summary>
			internal void ckh(IEnumerable<Tuple<string, ParamDefCategory>> rows)
			{
				rows.Iter(addCategoryAction ?? (addCategoryAction = new Action<Tuple<string, ParamDefCategory>>(AddCategory)));
			}

			internal void AddCategory(Tuple<string, ParamDefCategory> row)
			{
				// Rows whose Item1 matches no ParamDef name are ignored, and with duplicate names
				// only the first def is updated.
				var pd = defs.FirstOrDefault(d => d.name.EqualsCCIC(row.Item1));
				if (pd != null)
					pd.Categories.Add(row.Item2);
			}

			internal void ckj(IEnumerable<Tuple<string, ParamDefVariant>> rows)
			{
				rows.Iter(addVariantAction ?? (addVariantAction = new Action<Tuple<string, ParamDefVariant>>(AddVariant)));
			}

			internal void AddVariant(Tuple<string, ParamDefVariant> row)
			{
				var pd = defs.FirstOrDefault(d => d.name.EqualsCCIC(row.Item1));
				if (pd != null)
					pd.Variants.Add(row.Item2);
			}
		}

		private sealed partial class ld
		{
			public IDataReader drDeleted;
			public DbContext dbContext;
			public IDataReader drCreatedAndUpdated;
			public IDataReader drCategories;
			public IDataReader drValues;
			public IDataReader drCategory;
			public bool logChanges;
			public bool updateExisting;
			internal TableParam cna()
			{
				// Exposes drDeleted as the tt_DeletedParamDefs table parameter with a single
				// non-null int idParamDef column.
				return new TableParam("tt_DeletedParamDefs", new[] {"idParamDef int not null"}, drDeleted, true);
			}
		}
	}
}
