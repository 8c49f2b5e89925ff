/*
 * Edits parameter definitions in the library database. The bulk path matches existing definitions
 * against updated ones by upper-cased name, then hands the ids to delete, the changed and new
 * definitions, their category links, value variants and categories as data readers to a further
 * UpdateParamDefs overload. Single-definition edits go through stored procedures:
 * SetParamDefProperties writes a definition and its categories, and variants are replaced by
 * deleting all values and adding the new list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common;
using LightweightDataAccess;
using NExtensions;
using FLib;

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		public bool UpdateParamDefs(IList<CLibParamDefInfo> existingParamDefs, IList<CLibParamDefInfo> updatedParamDefs, 
			Dictionary<string, CLibParamCategoryInfo> categories, Dictionary<string, List<CLibParamValue>> paramVariantsModified, bool logChanges, bool updateExisting = true)
		{
			// Runs the static overload on the current context; any exception is reported and
			// turned into a false result instead of propagating.
			try
			{
				UpdateParamDefs(CurrentDbContext, existingParamDefs, updatedParamDefs, categories, paramVariantsModified, updateExisting, logChanges);
				return true;
			}
			catch (Exception E)
			{
				ReportError(E);
				return false;
			}
		}

		public static void UpdateParamDefs(DbContext dbContext, IList<CLibParamDefInfo> existingParamDefs, IList<CLibParamDefInfo> updatedParamDefs,
			Dictionary<string, CLibParamCategoryInfo> categories, Dictionary<string, List<CLibParamValue>> paramVariantsModified, bool updateExisting, bool logChanges)
		{
			var paramDefsForceDeleted = new List<CLibParamDefInfo>();
			var paramDefsForceUpdated = new List<CLibParamDefInfo>();

			var paramDefsModified = new Dictionary<string, CLibParamDefInfo>(updatedParamDefs.Count + 1);

			// Keys are upper-cased names, so two updated definitions differing only in case make
			// Add throw.
			foreach (var pd in updatedParamDefs)
				paramDefsModified.Add(pd.mstrName.ToUpper(), pd);

			foreach (var existingParamDef in existingParamDefs)
			{
				var key = existingParamDef.mstrName.ToUpper();

				CLibParamDefInfo modParam;
				// A matched entry is removed, so whatever stays in paramDefsModified after the
				// loop has no existing counterpart and is sent as a new definition; existing names
				// with no match are scheduled for deletion.
				if (paramDefsModified.TryGetValue(key, out modParam))
				{
					// An unchanged definition is still resent when its variants changed. Example:
					// existing A, B and updated B (changed), C give delete A, update B, insert C.
					if (!existingParamDef.IsEqual(modParam) || paramVariantsModified.ContainsKey(key))
						paramDefsForceUpdated.Add(modParam);

					paramDefsModified.Remove(key);
				}
				else
					paramDefsForceDeleted.Add(existingParamDef);
			}

			// Incremented inside the lazy Select, so variants are numbered 1, 2, 3… across all
			// parameters in the order the reader enumerates them.
			var paramValueNum = 1;

			// Measure unit ids below 1 are passed as null and Readonly as a 0/1 short, the same
			// mapping SetParamDefProperties uses.
			UpdateParamDefs(dbContext,
				new IntSeqDataReader(paramDefsForceDeleted.Select(p => p.midParamDef)),
				new RecordDataReader<CLibParamDefInfo>(
					paramDefsForceUpdated.Concat(paramDefsModified.Values),
					pd => pd.midType, pd => pd.mstrName, pd => pd.mstrCaption, pd => pd.mnSize, 
					pd => (short)(pd.mbReadonly ? 1 : 0), pd => pd.mstrDefaultValue, pd => pd.mstrDefaultValueComment, 
					pd => pd.midMeasureUnitBase < 1 ? null : (object)pd.midMeasureUnitBase, pd => pd.midMeasureUnit < 1 ? null : (object)pd.midMeasureUnit, 
					pd => pd.mnAccuracy, pd => pd.mnValueType
					),
				new RecordDataReader<Tuple<string, CLibParamCategoryInfo>>(
					paramDefsForceUpdated.Concat(paramDefsModified.Values).SelectMany(p => p.mCategories.Select(c => TupleExtensions.Tuple(p.mstrName, c))),
					pc => pc.Item1, pc => pc.Item2.mstrName, pc => pc.Item2.idParamOrder, pc => pc.Item2.idCategoryOrder),
				new RecordDataReader<Tuple<string, CLibParamValue, int>>(
					paramVariantsModified.SelectMany(kv => kv.Value.Select((pv,ord) => TupleExtensions.Tuple(kv.Key, pv, paramValueNum++))),
					pv => pv.Item3, pv => pv.Item1, pv => pv.Item2.mValue, pv => pv.Item2.mstrComment),
				new RecordDataReader<CLibParamCategoryInfo>(categories.Values, pc => pc.mstrName, pc => pc.idCategoryOrder),
				updateExisting, logChanges, true
				);
		}

		public void UpdateParamDefVariants(string strParamName, List<CLibParamValue> variants)
		{
			var n = GetParamDefId(strParamName);

			// A name whose id is not positive is ignored without error.
			if (n <= 0)
			{
				return;
			}

			UpdateParamDefVariants(n, variants);
		}

		public void UpdateParamDefVariants(int nParamDef, List<CLibParamValue> variants)
		{
			dynamic paramValues = CurrentDbContext.Table(DataExtensions.DefaultTimeout).ParamValues;

			// All stored values are removed first, so the given list replaces them; each value is
			// stored as its ToString text.
			paramValues.Delete(idParamDef: nParamDef);

			foreach (var v in variants)
			{
				SP(0).spParamDefAddValue(idParamDef: nParamDef, Value: v.mValue.ToString(), Comment: v.mstrComment);
			}
		}

		public void UpdateParamDef(CLibParamDefInfo p)
		{
			SetParamDefProperties(p, 1);
		}

		public void DeleteParamDef(CLibParamDefInfo p)
		{
			// The structure data group definition cannot be deleted; the user gets an error
			// message and nothing is removed.
			if (p.midParamDef == StructureDataGroupParamId)
			{
				ReportUserError(Lang.Get("SYS_PARAM_DEL_DENY", "Невозможно удалить системное определение параметра") + " " + SYS_CATEGORY_GROUP);
				return;
			}

			SP(0).spParamDefDelete(name: p.mstrName);
		}

		public void CreateParamDef(CLibParamDefInfo p)
		{
			// Creating and updating both call the same procedure with clean set to 1; only
			// creation stores the returned id back on the object.
			p.midParamDef = SetParamDefProperties(p, 1);
		}

		private int SetParamDefProperties(CLibParamDefInfo p, short clean)
		{
			var setParamDefResult = SP<int>(row => (int)row.idParamDef, 0).spParamDefUpdate(Type: p.midType, Name: p.mstrName, Caption: p.mstrCaption, Size: 
				p.mnSize, Readonly: p.mbReadonly ? (short)1 : (short)0, DefaultValue: p.mstrDefaultValue, DefaultValueComment: 
				p.mstrDefaultValueComment, Clean: clean, idMeasureUnitBase: p.midMeasureUnitBase < 1 ? null : (object)p.midMeasureUnitBase, idMeasureUnit: p.midMeasureUnit < 1 ? null : (object)p.midMeasureUnit, Accuracy: 
				p.mnAccuracy, ValueType: p.mnValueType);
			int nParamDef;

			// The result must hold exactly one row, otherwise Single throws; it is disposed after
			// the id is read.
			using (var dispSetParamDefRow = (IDisposable)setParamDefResult)
				nParamDef = ((IEnumerable<int>)setParamDefResult).Single();

			foreach (var cat in p.mCategories)
			{
				// Categories are attached after the definition is written because they need its
				// id.
				SP(0).spParamDefAddCategory(idParamDef: nParamDef, CatName: cat.mstrName, ParamOrder: cat.idParamOrder, CategoryOrder: cat.idCategoryOrder);
			}

			return nParamDef;
		}

	}
}
