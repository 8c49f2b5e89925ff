/*
 * Covers parameter values through the kernel's API on the five-object tree from ObjectTests.Tree.
 * Values are written by name, id, UID, parameter map and stored procedure, and read by name, with
 * @-paths, comments and defaults. The tests also cover deletion and cleanup, and the same work
 * after parameters move into a data table. Modify wraps ModifyObjectParameters with empty
 * dictionaries for the kinds left out. DataTable runs the storage build and is reused by other
 * test classes. The path assertions show that t[1] "a", t[2] "b" and t[3] "c" are children of t[0]
 * in that order, and that t[4] "d" is a child of t[2].
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADLibKernel;
using LightweightDataAccess;
using SylaLia;
using Xunit;
using static Tests.ObjectTests;

namespace Tests
{
	/// <summary>
	/// Parameter values of objects, in Parameters_STR/_INT/_DBL and in the parameter data tables
	/// that 008's ParameterStorageBuild makes: set, read by name and by @-path, deleted.
	/// </summary>
	public class ParameterValueTests
	{
		static TestLibrary Library => TestLibrary.Shared;

		/// <summary>A new parameter definition of the type given.</summary>
		static string Param(int idType, out int id, string defaultValue = "")
		{
			var name = Unique("T21P").ToUpper();
			id = Library.EnsureParamExists(name, name.ToLower(), "t21", true);
			// An object linked to the parameter without a value of its own reads this default and
			// the comment 'dflt', as t[2] does below.
			Scalar("update ParamDefs set idType = ?, DefaultValue = ?, DefaultValueComment = 'dflt' where idParamDef = ?", "@t", idType, "@v", defaultValue, "@id", id);
			return name;
		}

		/// <summary>
		/// Groups a flat list into name → (value, comment) triples, e.g. Values(d, "1,5", "about").
		/// A trailing partial triple is ignored, and a repeated name throws from ToDictionary.
		/// </summary>
		static Dictionary<string, CLibParamValue> Values(params object[] nameValueComment) =>
			Enumerable.Range(0, nameValueComment.Length / 3).ToDictionary(i => (string)nameValueComment[3 * i], i => new CLibParamValue(nameValueComment[3 * i + 1], (string)nameValueComment[3 * i + 2]));

		static bool Modify(CLibObjectInfo[] objects, Dictionary<string, CLibParamValue> added = null, Dictionary<string, CLibParamValue> modified = null,
			Dictionary<string, CLibParamValue> comments = null, Dictionary<string, CLibParamValue> erased = null) =>
			Library.ModifyObjectParameters(objects.ToList(), new Dictionary<string, string>(), added ?? Values(), modified ?? Values(), comments ?? Values(), erased ?? Values());

		/// <summary>The parameters given moved into a new data table of the library by the storage build.</summary>
		internal static string DataTable(CADLibraryBase lib, string name, params int[] paramDefIds)
		{
			// The build gets three callbacks (one returns null, one lists the schemas through the
			// library's command, one does nothing) plus the library's context, command factory,
			// table name and parameter ids. Execute(Start) runs it to the end.
			var build = new SyleVik.ParameterStorageBuild(() => null, () => ExtendedTable.QuerySchemas(lib.Command, FLib.None<string>.Value).ToList(), () => { })
			{
				library = lib.CurrentDbContext, makeCommand = lib.Command, ParamTableName = name, paramDefIds = paramDefIds
			};
			build.Execute(build.Start);
			return name;
		}

		[Fact]
		public void ValuesOfEachTypeAreSetReadAndDeleted()
		{
			var t = Tree();
			var s = Param(1, out var sId);
			var i = Param(2, out var iId, "7");
			var d = Param(3, out var dId);
			Assert.Equal(sId, Library.SetParameter(new List<CLibObjectInfo> { t[0], t[1] }, s, "s", "t21", "text"));
			Library.AddParameterToObject(t[1], i, "42");
			// Linking the same parameter twice without a value is accepted, and t[2] then reads
			// the default 7.
			Library.AddParameterToObject(t[2], iId);
			Library.AddParameterToObject(t[2], iId);
			// The comma decimal "1,5" is read back as 1.5.
			Assert.True(Modify(new[] { t[3], t[4] }, added: Values(d, "1,5", "about")));
			// This sets only a comment of i on t[4], which has no value of i; "@C@?" reads that
			// comment from t[4] alone.
			Assert.True(Modify(new[] { t[4] }, modified: Values(d, "2.25", null), comments: Values(i, "", "note")));
			Library.SetObjectParameter(Library.GetLibraryObject(t[2].idObject).UID, s, "by uid", "c2");
			// An empty value stored by id reads as DBNull through GetParameterValue, which is the
			// last item checked below.
			Library.SP().spSetObjectParameterValueById(idObject: t[3].idObject, idParamDef: iId, value: "");
			// An int given for a real parameter comes back as the double 3.0.
			Library.SetParameter(new List<CLibObjectInfo> { t[1] }, d, "", "t21", 3);
			Assert.Equal(3.0, Library.GetObjectParameterValue(t[1].idObject, d));

			Assert.Equal(new object[] { "text", 42, 7, "dflt", 1.5, "about", 2.25, "note", "by uid", "c2", null },
				new[] { Library.GetObjectParameterValue(t[1].idObject, s), Library.GetObjectParameterValue(t[1].idObject, i), Library.GetObjectParameterValue(t[2].idObject, i),
					Library.GetObjectParameterValue(t[2].idObject, "@?" + i), Library.GetParameterValue(t[3].idObject, dId), Library.GetObjectParameterValue(t[3].idObject, "@?" + d),
					Library.GetParameterValue(t[4].idObject, d), Library.GetObjectParameterValue(t[4].idObject, "@C@?" + i), Library.GetObjectParameterValue(t[2].idObject, s),
					Library.GetObjectParameterValue(t[2].idObject, "@?" + s), Library.GetParameterValue(t[3].idObject, i) is DBNull ? null : "?" });
			// A value not on the object is inherited from its parents, unless asked for with @C.
			Assert.Equal("text", Library.GetObjectParameterValue(t[3].idObject, s));
			Assert.Null(Library.GetObjectParameterValue(t[3].idObject, "@C" + s));
			// Three objects hold s but the list has two entries, so equal values appear once. The
			// type returned is the definition's type, 1.
			Assert.Equal(new[] { "by uid", "text" }, Library.GetParamValues(sId, out var type).OrderBy(v => v));
			Assert.Equal(1, type);
			// No inheritance here: t[3] has no value of its own and maps to null.
			Assert.Equal(new Dictionary<int, string> { { t[0].idObject, "text" }, { t[3].idObject, null } }, Library.GetObjectStringParamValues(s, new[] { t[0].idObject, t[3].idObject }));
			Assert.Equal(t[0].idObject, Library.GetObjectIdFromParamValue_STR(s, "text"));
			Assert.Equal(0, Library.GetObjectIdFromParamValue_STR(s, "none"));
			Assert.Equal("by uid", Library.GetParamValueFromObjectId_STR(t[2].idObject, s));
			// An object without the value gives "", while a value held by no object gives 0 above.
			Assert.Equal("", Library.GetParamValueFromObjectId_STR(t[3].idObject, s));
			var system = Library.GetObjectSystemProperties(Library.GetLibraryObject(t[1].idObject).UID.ToString());
			// Index 0 holds t[1]'s name, and index 2 holds its category's system name.
			Assert.Equal(new[] { "a", Library.GetObjectCategory(t[1].idObjectCategory).mSysName }, new[] { system[0].value, system[2].value });

			// After this, t[1] reads t[0]'s "text" again, which is the first item checked below.
			Library.DeleteParameter(t[1].idObject, s);
			Library.DeleteObjectParameters(new[] { new idObject(t[3].idObject), new idObject(t[4].idObject) }, new[] { new idParamDef(dId) });
			// Erasing removes the link as well, so t[2] no longer reads the default.
			Assert.True(Modify(new[] { t[2] }, erased: Values(i, "", null)));
			Assert.Equal(new object[] { "text", null, null, 42 }, new[] { t[1], t[3], t[2], t[1] }.Zip(new[] { s, d, i, i }, (o, n) => Library.GetObjectParameterValue(o.idObject, n)));
			Library.RemoveAllParams(t[1]);
			Library.CleanupParams(t[0].idObject);
			Assert.Equal(0L, Scalar("select (select count(*) from Parameters_STR where idObject in (?, ?)) + (select count(*) from Parameters_INT where idObject = ?)",
				"@a", t[0].idObject, "@b", t[1].idObject, "@c", t[1].idObject));
			Assert.Null(Library.GetLibraryObject(t[0].idObject));
		}

		[Fact]
		public void PathsReachRootParentsChildrenAndSiblings()
		{
			var t = Tree();
			var p = Param(1, out _);
			foreach (var o in t)
				Library.AddParameterToObject(o, p, o.Name);
			string at(int obj, string path) => (string)Library.GetObjectParameterValue(t[obj].idObject, path);
			// @R is the root, @P the parent, @A and @B the next and previous sibling, and @F and
			// @L the first and last child. An index or a quoted name picks further, e.g. @A"C"
			// from a reaches c and @P(1) from d reaches the root. @NAME reads the name itself.
			Assert.Equal(new[] { t[0].Name, t[0].Name, "b", "c", "b", "a", "c", "b", "b", "c", t[0].Name, t[0].Name, "d", t[0].Name },
				new[] { at(4, "@R" + p), at(1, "@P" + p), at(4, "@P" + p), at(1, "@A(1)" + p), at(1, "@A" + p), at(2, "@B" + p), at(0, "@L" + p),
					at(0, "@F(1)" + p), at(0, "@L(1)" + p), at(1, "@A\"C\"" + p), at(4, "@P(1)" + p), at(4, $"@P\"{t[0].Name}\"" + p), at(4, "@NAME"), at(4, "@R@NAME") });
			Assert.Equal("a", at(0, "@F" + p));
			Assert.Null(at(3, "@A" + p));
			// A child named in @F or @L is found by its name when a sibling shares its order.
			Scalar("update Objects set nElementOrder = (select nElementOrder from Objects where idObject = ?) where idObject = ?", "@c", t[3].idObject, "@a", t[1].idObject);
			Assert.Equal(new[] { "c", "a" }, new[] { at(0, "@F\"c\"" + p), at(0, "@L\"a\"" + p) });
		}

		[Fact]
		public void DataTablesTakeTheValuesOfTheirParametersAndGiveThemBack()
		{
			var t = Tree();
			var s = Param(1, out var sId);
			var i = Param(2, out var iId);
			Library.SetParameter(new List<CLibObjectInfo> { t[1] }, s, "", "t21", "before");
			Library.SP().spSetObjectParameterComment(idObject: t[1].idObject, paramName: s, comment: "kept");
			var table = DataTable(Library, Unique("t21_sp"), sId, iId);
			Assert.Equal(table, Scalar("select T.TableName from ParamDefs D join ParamTables T on T.idParamTable = D.idParamTable where D.idParamDef = ?", "@id", iId));
			// The string rows of s are gone from Parameters_STR, yet the value and comment below
			// still read.
			Assert.Equal(0L, Scalar("select count(*) from Parameters_STR where idParamDef = ?", "@id", sId));
			Assert.Equal(new object[] { "before", "kept" }, new[] { Library.GetObjectParameterValue(t[1].idObject, s), Library.GetObjectParameterValue(t[1].idObject, "@?" + s) });

			Library.SetParameter(new List<CLibObjectInfo> { t[2], t[3] }, i, "", "t21", "5");
			// Adding over the 5 set just before replaces it with 6 and the comment "six".
			Assert.True(Modify(new[] { t[2] }, added: Values(i, "6", "six")));
			var v = Param(3, out _);
			var map = new CLibObjectParamsMap();
			// v stays in Parameters_DBL, so the map writes into both storages at once.
			Assert.True(map.AddParameter(s, "", Library) && map.AddParameter(i, "", Library) && map.AddParameter(v, "", Library));
			map.SetValue(s, "mapped", "m");
			map.SetValue(i, 9, null);
			map.SetValue(v, "0,5", "half");
			Library.SetObjectParameters(t[4].idObject, map);
			Assert.Equal(new object[] { 0.5, "half" }, new[] { Library.GetObjectParameterValue(t[4].idObject, v), Library.GetObjectParameterValue(t[4].idObject, "@?" + v) });
			// An object's parameters from both storages, by its id or its UID.
			Assert.Equal(new[] { i + "=9/", s + "=mapped/m", v + "=" + 0.5 + "/half" }.OrderBy(x => x),
				Library.GetObjectParameters(Library.GetLibraryObject(t[4].idObject).UID.ToString(), Library.CurrentUser).Select(p => $"{p.name}={p.value}/{p.comment}").OrderBy(x => x));
			// Asking only for Parameters_DBL leaves just v.
			Assert.Equal(new[] { v }, Library.FromNativeConnection(_ => Library.QueryParameters(new[] { "Parameters_DBL" }, new[] { t[4].idObject }, null))[t[4].idObject].Select(p => p.name));
			Library.DeleteParameter(t[3].idObject, i);
			Assert.Equal(new object[] { 6, "six", null, "mapped", 9, null }, new[] { Library.GetObjectParameterValue(t[2].idObject, i), Library.GetObjectParameterValue(t[2].idObject, "@?" + i),
				Library.GetObjectParameterValue(t[3].idObject, "@C" + i), Library.GetObjectParameterValue(t[4].idObject, s), Library.GetObjectParameterValue(t[4].idObject, i),
				Library.GetObjectParameterValue(t[3].idObject, "@C" + s) });
			// These read through the connection opened last: here the library's own.
			Assert.Equal(new[] { 0.5.ToString(), "6", "9", "before", "mapped" },
				Library.FromNativeConnection(_ => Library.QueryParameters2020(new[] { t[1].idObject, t[2].idObject, t[4].idObject })).SelectMany(kv => kv.Value.Select(v => v.Value.ToString())).OrderBy(v => v));
			Assert.Equal(new[] { "6", "9" }, Library.FromNativeConnection(_ => Library.QueryParametersLim(new[] { t[2].idObject, t[4].idObject }, new[] { iId })).SelectMany(kv => kv.Value.Select(v => v.Value.ToString())).OrderBy(v => v));
			Assert.Equal(new object[] { "before", "kept" }, Library.GetObjectsParameters(new[] { t[1].idObject })[t[1].idObject].Select(v => new object[] { v.Value, v.Comment }).Single());
			Assert.Equal(new object[] { 6, 9 }, Library.GetObjectsParameters(new[] { t[2].idObject, t[4].idObject }, new[] { iId }).OrderBy(kv => kv.Key).Select(kv => kv.Value.Single().Value));
			// A path reads the value of another object: here the parent's.
			var byPath = Library.GetObjectsParameters(new[] { t[4].idObject }, new[] { new ParamDefIdEx(iId), new ParamDefIdEx(iId, "(select idParentObject from Objects where idObject = {0})") });
			Assert.Equal(new object[] { 9, 6 }, byPath[t[4].idObject].OrderBy(p => p.Path.Length).Select(p => p.Value));
			// The logging triggers the build made write the change log.
			Assert.Equal(1L, Scalar("select count(*) from ChangeLog where TableName = ? and ColumnName = ? and Operation = 'U' and NewValue = '6'", "@t", table, "@c", i));

			Library.RemoveAllParams(t[4]);
			// Removing every parameter of t[4] also deletes its row in the data table.
			Assert.Equal(0L, Scalar($"select count(*) from {table} where idObject = ?", "@o", t[4].idObject));
			// Rebuilding the existing table with i alone returns s to Parameters_STR with its
			// value and comment, and i still reads 6.
			var rebuilt = new SyleVik.ParameterStorageBuild(() => null, () => null, () => { })
			{
				library = Library.CurrentDbContext, makeCommand = Library.Command, ParamTableName = table,
				idParamTable = (int)Scalar("select idParamTable from ParamTables where TableName = ?", "@n", table), paramDefIds = new[] { iId }
			};
			rebuilt.Execute(rebuilt.Start);
			Assert.Equal(new object[] { "before", "kept", 6 }, new[] { Library.GetObjectParameterValue(t[1].idObject, s), Library.GetObjectParameterValue(t[1].idObject, "@?" + s),
				Library.GetObjectParameterValue(t[2].idObject, i) });
			Assert.Equal(1L, Scalar("select count(*) from Parameters_STR where idParamDef = ?", "@id", sId));
		}

		[Fact]
		public void AFailingChangeLeavesEveryObjectAsItWas()
		{
			var t = Tree();
			var s = Param(1, out _);
			var d = Param(3, out _);
			Library.SetParameter(t.ToList(), s, "", "t21", "v");
			Library.Errors.Clear();
			// The erase of s and the add of an unparseable real fail together. Errors are reported
			// and every object still holds its own s.
			Assert.False(Modify(t, erased: Values(s, "", null), added: Values(d, "not a number", null)));
			Assert.NotEmpty(Library.Errors);
			Assert.All(t, o => Assert.Equal("v", Library.GetObjectParameterValue(o.idObject, "@C" + s)));
			// A parameter name without a definition makes the stored procedure throw.
			Assert.Throws<DbCommandException>(() => Library.SP().spSetObjectParameterValueByName(idObject: t[0].idObject, paramName: Unique("none"), value: "x"));
		}
	}
}
