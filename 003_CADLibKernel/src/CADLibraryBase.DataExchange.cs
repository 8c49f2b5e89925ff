/*
 * Adds to CADLibraryBase the database reads and commands that data exchange relies on. PExec runs
 * one of a fixed set of named SQL commands after text substitution. The three Get...(names)
 * methods load definitions by name. GetParamDefs and GetObjectCategories first build a
 * case-insensitive dictionary from one query. Further queries then append to each entry's lists,
 * and rows whose name is not in the dictionary are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
	// Members the exchange, upload and FENSATEC files call but no file of the first commit holds.
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		// Categories the FENSATEC adapter lists parameters for; "*" first means all.
		public List<Dependencies.ObjectCategory> ObjectCategories;

		// The named table commands of the user registry import; "{p1}" takes the argument of that name.
		static readonly Dictionary<string, string> sNamedCommands = new Dictionary<string, string>
		{
			{ "#TableCommand_UpdateSysUsers", "update SysUsers set {p1} from #tt_SysUsers u where lower(SysUsers.Name) = lower(u.Name)" },
			{ "#TableCommand_InsertSysUsers", "insert into SysUsers ({p1}) select distinct {p1} from #tt_SysUsers u where u.Name <> '' and not exists (select 1 from SysUsers su where lower(su.Name) = lower(u.Name))" },
			{ "#TableCommand_PopulateSysGroupUsers", @"insert into SysGroupUsers (idSysGroup, idSysUser) select distinct g.idSysGroup, su.idSysUser from #tt_SysGroupUsers g
cross join #tt_SysUsers u inner join SysUsers su on lower(su.Name) = lower(u.Name)
where not exists (select 1 from SysGroupUsers x where x.idSysGroup = g.idSysGroup and x.idSysUser = su.idSysUser)" },
		};

		/// <summary>
		/// Looks up strCommand in sNamedCommands, so a name outside the table throws
		/// KeyNotFoundException. Each public property of args replaces the placeholder of the same
		/// name, for example new { p1 = "Name, Caption" } fills both "{p1}" spots of the insert
		/// command. A null property value becomes "" through Convert.ToString, and a placeholder
		/// with no matching property stays as written. The text is then adapted to the server type,
		/// and NonQuery's result is returned.
		/// </summary>
		public int PExec(string strCommand, object args = null)
		{
			var sql = sNamedCommands[strCommand];
			if (args != null)
				foreach (var p in args.GetType().GetProperties())
					sql = sql.Replace("{" + p.Name + "}", Convert.ToString(p.GetValue(args)));
			return sql.AdaptSyntax(CurrentDbContext.ServerType).NonQuery(new DMakeDbCommandInfo(Command));
		}

		// The definitions, object and file categories named (case-insensitively), as the catalog upload sends them.
		public List<ParamDef> GetParamDefs(string[] names)
		{
			// A null idType becomes 1, a null Size becomes 0, and any nonzero Readonly becomes
			// true. ToDictionary throws if two fetched names differ only by case.
			var defs = CurrentDbContext.QuerySet(db => db.ParamDefs,
				row => new ParamDef(row.Name, row.Caption, row.idType ?? 1, row.Size ?? 0, row.Readonly != 0, row.DefaultValue, row.DefaultValueComment) { precision = row.Accuracy, valueType = row.ValueType },
				rows => rows.Where(d => names.Contains(d.name, StringComparer.CurrentCultureIgnoreCase)).ToDictionary(d => d.name, StringComparer.CurrentCultureIgnoreCase));
			// Each row pairs a parameter name with one of its categories; rows for definitions
			// outside defs are skipped.
			CurrentDbContext.QuerySet(db => db.ParamCategory().idParamCategory.idParamCategory.ParamCategories().idParamDef.idParamDef.ParamDefs(),
				(pc, pcs, pd) => Tuple.Create((string)pd.Name, new ParamDefCategory(pc.Name, pc.CategoryOrder, pcs.ParamOrder)),
				rows => rows.Where(r => defs.ContainsKey(r.Item1)).Iter(r => defs[r.Item1].Categories.Add(r.Item2)));
			// Ordering by idParamValue keeps each definition's Variants list in stored order.
			CurrentDbContext.QuerySet(db => db.ParamValues().OrderBy(idParamValue: true).idParamDef.idParamDef.ParamDefs(),
				(pv, pd) => Tuple.Create((string)pd.Name, new ParamDefVariant(pv.Value, pv.Comment)),
				rows => rows.Where(r => defs.ContainsKey(r.Item1)).Iter(r => defs[r.Item1].Variants.Add(r.Item2)));
			return defs.Values.ToList();
		}

		public List<ObjectCategory> GetObjectCategories(string[] names)
		{
			// Categories are keyed case-insensitively so the later lookups match whatever case the
			// parameter queries return.
			var cats = "select OC.Name, OC.Caption, I.Name, OC.IsNameCalculated, OC.NameFormula from ObjectCategories OC left join Icons I on I.idIcon = OC.idIcon where UPPER(OC.Name) in ( {0} )"
				.Fmt(makeInList(names)).ToEnumerable(new DMakeDbCommandInfo(Command), ReadObjectCategory).ToDictionary(c => c.name, StringComparer.CurrentCultureIgnoreCase);
			CurrentDbContext.QuerySet(ParametersDefaultQuery, ParameterDefaultEntry,
				rows => rows.Where(r => cats.ContainsKey(r.Item1)).Iter(r => cats[r.Item1].DefaultParameters.Add(r.Item2)));
			// Parameter names are appended in ColumnOrder, so TableRepresentation lists the table
			// columns left to right.
			CurrentDbContext.QuerySet(db => db.ParamDefs().idParamDef.idParamDef.CatTableDefs().OrderBy(ColumnOrder: true).idObjectCategory.idObjectCategory.ObjectCategories(),
				(pd, ctd, oc) => Tuple.Create((string)oc.Name, (string)pd.Name),
				rows => rows.Where(r => cats.ContainsKey(r.Item1)).Iter(r => cats[r.Item1].TableRepresentation.Add(r.Item2)));
			return cats.Values.ToList();
		}

		public List<FileCategory> GetFileCategories(string[] names)
		{
			// Unlike the other two loaders, file categories need no further lists and come back in
			// query order.
			return "select FC.SysName, FC.Caption, FC.IsUnique, FC.IsAutonomous, I.Name from FileCategories FC left join Icons I on I.idIcon = FC.idIcon where UPPER(FC.SysName) in ( {0} )"
				.Fmt(makeInList(names)).ToEnumerable(new DMakeDbCommandInfo(Command), ReadFileCategory).ToList();
		}
	}
}
