/*
 * Unit tests for kernel helper types that need no database: XML attribute readers and writers,
 * color text conversion, upgrade-info parsing, element trees saved to XML, CSV export rows, SQL
 * filter text per server, parameter-name shortening and parameter synchronizing. Two tests switch
 * the thread culture to one with a decimal comma and restore it in finally, so values must be
 * written and read without depending on culture. Each test builds its own inputs; the one shared
 * helper writes upgrade XML to a temporary file.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using CADLib;
using CADLib.XmlExtension;
using CADLibKernel;
using LightweightDataAccess;
using ModelStudio.Graphics3D;
using Xunit;

namespace Tests
{
	public class KernelTypesTests
	{
		[Fact]
		public void XmlExtension_ValuesRoundTripUnderACommaDecimalCulture()
		{
			var saved = Thread.CurrentThread.CurrentCulture;
			// ru-RU formats 1.5 as "1,5", so a writer that used the current culture would fail the
			// "1.5" check below.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
			try
			{
				var e = new XElement("e");
				e.SetAttrUniValue("f", 1.5f);
				e.SetAttrUniValue("d", -2.25);
				e.SetAttrUniValue("b", true);
				e.SetAttrUniValue("i", 42);
				e.SetAttrUniValue("en", FolderType.ftMRU);
				e.SetAttrUniValue("c", Color.FromArgb(128, 1, 2, 3));
				e.SetAttrUniValue("v", new CSVectorD3(1.5, -2, 3.25));
				// Reparsing the serialized text makes every getter read the attribute strings
				// rather than anything the element held in memory.
				e = XElement.Parse(e.ToString());

				Assert.Equal("1.5", e.Attribute("f").Value);
				Assert.Equal(1.5f, e.GetAttrUniFloat("f"));
				Assert.Equal(-2.25, e.GetAttrUniDbl("d"));
				Assert.True(e.GetAttrUniBool("b"));
				Assert.Equal(42, e.GetAttrUniInt("i"));
				Assert.Equal(FolderType.ftMRU, e.GetAttrUniEnum<FolderType>("en"));
				// Compared through ToArgb because Color equality also compares name and
				// known-color state, which a parsed color may not share with one built by
				// FromArgb.
				Assert.Equal(Color.FromArgb(128, 1, 2, 3).ToArgb(), e.GetAttrUniColor("c").ToArgb());
				var v = e.GetAttrUniVectorD("v");
				Assert.Equal(new[] { 1.5, -2, 3.25 }, new[] { v.x, v.y, v.z });
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = saved;
			}
		}

		[Fact]
		public void XmlExtension_MissingOrBadValuesGiveTheDefaultOrThrowWithoutOne()
		{
			// Three bad attributes: a non-number, an enum name in the wrong case, and a color word
			// that does not parse.
			var e = XElement.Parse("<e i='x' en='FTFOLDER' c='nocolor' />");
			Assert.Equal(7, e.GetAttrUniInt("i", 7));
			// Without a default the bad int surfaces as FormatException; with one, as with 7
			// above, the default is returned.
			Assert.Throws<FormatException>(() => e.GetAttrUniInt("i"));
			Assert.Equal(3, e.GetAttrUniInt("missing", 3));
			Assert.Equal("", e.GetAttrUniString("missing", ""));
			// xUnit's Throws checks the exact type, so the getters without defaults must throw
			// plain Exception, not a subclass.
			Assert.Throws<Exception>(() => e.GetAttrUniString("missing"));
			// "FTFOLDER" still maps to ftFolder, so enum reading ignores case.
			Assert.Equal(FolderType.ftFolder, e.GetAttrUniEnum<FolderType>("en"));
			Assert.Equal(Color.Blue, e.GetAttrUniColor("c", Color.Blue));
			Assert.Throws<Exception>(() => e.GetAttrUniColor("c"));
		}

		[Theory]
		[InlineData(255, 255, 255, 255)]
		[InlineData(255, 1, 2, 3)]
		[InlineData(128, 1, 2, 3)]
		[InlineData(0, 0, 0, 0)]
		public void ColorExtension_NameAndHtmlStringsParseBackToTheSameColor(int a, int r, int g, int b)
		{
			// The cases cover opaque white, opaque and half-transparent colors, and fully
			// transparent black with alpha 0.
			var color = Color.FromArgb(a, r, g, b);
			foreach (var text in new[] { color.ColorToNameString(), color.ColorToHtmlString() })
			{
				Assert.True(text.TryParseColor(out Color back), text);
				Assert.Equal(color.ToArgb(), back.ToArgb());
			}
		}

		[Fact]
		public void ColorExtension_HtmlStringDropsOpaqueAlphaAndParsingReadsHexDecimalAndNames()
		{
			// Alpha 255 is dropped, leaving six hex digits; alpha 128 is kept as the leading 80,
			// giving #AARRGGBB.
			Assert.Equal("#010203", Color.FromArgb(255, 1, 2, 3).ColorToHtmlString());
			Assert.Equal("#80010203", Color.FromArgb(128, 1, 2, 3).ColorToHtmlString());
			// Plain decimal is read as RGB: 16711680 is 0xFF0000, opaque red, and the out flag
			// reports that no alpha was given.
			Assert.True(ColorExtension.TryParseColor("16711680", out Color red, out bool alpha));
			Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), red.ToArgb());
			Assert.False(alpha);
			// A '$' prefix is read as hex with alpha: 0x80 is 128, and the flag is set.
			Assert.True(ColorExtension.TryParseColor("$80FF0000", out Color half, out alpha));
			Assert.Equal(128, half.A);
			Assert.True(alpha);
			Assert.True(ColorExtension.TryParseColor("#Red", out Color named, out alpha));
			Assert.Equal(Color.Red.ToArgb(), named.ToArgb());
			// Transparent is refused even though it is a known color name.
			Assert.False("Transparent".TryParseColor(out _));
			Assert.False("nocolor".TryParseColor(out _));
		}

		/// <summary>
		/// The temporary file is deleted as soon as the constructor returns, so the tests rely on
		/// the constructor reading everything from it at once.
		/// </summary>
		static CLibUpgradeInfoFile upgradeInfo(string xml)
		{
			var path = Path.GetTempFileName();
			try
			{
				File.WriteAllText(path, xml);
				return new CLibUpgradeInfoFile(path);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void UpgradeInfo_OrdersScriptsByVersionFromTheDatabaseVersion()
		{
			// Upgrades are listed out of order and 14.3 has an empty script, to check sorting and
			// that an empty script yields nothing.
			var info = upgradeInfo(@"<UpgradeInfo currentVersion='14.3' versionProperty='DBVERSION' currentRevision='2' revisionProperty='DBREV' minimumVersion='14.1'>
				<upgrade version='14.2' script='u142.sql' /><upgrade version='14.1' script='u141.sql' /><upgrade version='14.3' script='' />
				<revision script='r1.sql' /><revision script='r2.sql' /></UpgradeInfo>");

			Assert.Equal(1430, info[EUpgradeInfo.Version].CurrentNumber);
			Assert.Equal("DBVERSION", (string)info[EUpgradeInfo.Version].DbInfoProperty);
			Assert.Equal(1410, info[EUpgradeInfo.MinimumVersion].CurrentNumber);
			// Scripts at or above the given code come back in ascending order: from 1410 both u141
			// and u142, from 1420 only u142.
			Assert.Equal(new[] { "u141.sql", "u142.sql" }, info.ActualScripts(EUpgradeInfo.Version, 1410).ToArray());
			Assert.Equal(new[] { "u142.sql" }, info.ActualScripts(EUpgradeInfo.Version, CLibUpgradeInfoFile.GetVersionCode("14.2")).ToArray());
			// Revisions without a version are numbered by position.
			Assert.Equal(new[] { "r2.sql" }, info.ActualScripts(EUpgradeInfo.Revision, 2).ToArray());
			// A kind with no entries counts 0.
			Assert.Equal(0, info.ScriptsCount(EUpgradeInfo.SessionAPIRevision));
			// A database version the file does not list (newer than the application) is refused.
			Assert.Throws<Exception>(() => info.ActualScripts(EUpgradeInfo.Version, 1500).ToArray());
			// The version code is the version times a hundred, rounded; 0 for one that is not a number.
			Assert.Equal((1420, 0), (CLibUpgradeInfoFile.GetVersionCode("14.2"), CLibUpgradeInfoFile.GetVersionCode("x")));
		}

		[Fact]
		public void CSElement_TreeSavedToXmlLoadsBackTheSame()
		{
			// Arguments are name, parent, id and uid, in the order the check below reads them
			// back; passing a parent attaches the new element to it.
			var root = new CSElement("Сборка", null, 1, 100);
			root.AddParameter("DIAM", "57", "Диаметр", "мм");
			var pipe = new CSElement("Труба", root, 2, 101);
			// Tag slot 0 is set to 5, which comes back below as the only tag.
			pipe.SetTag(0, 5);
			new CSElement("Отвод", pipe, 3, 102);
			var doc = new XDocument();
			root.SaveToXml(doc);

			var back = new CSElement();
			// Loading from reparsed text shows that Cyrillic names, ids, uids, parameters and tags
			// survive serialization.
			back.LoadFromXml(XElement.Parse(doc.ToString()));
			// RecoursiveView yields the root, then each descendant depth-first.
			Assert.Equal(new[] { "Сборка:1:100", "Труба:2:101", "Отвод:3:102" }, back.RecoursiveView().Select(e => e.Name + ":" + e.Id + ":" + e.Uid).ToArray());
			var p = back.GetParameter("DIAM");
			Assert.Equal(new[] { "57", "Диаметр", "мм" }, new[] { p.Value, p.Caption, p.Comment });
			Assert.Equal(new[] { 5 }, back.GetChild(0).GetTags().ToArray());

			// Without id and uid an element loads with 0; a null parent detaches it.
			var bare = new CSElement();
			// An empty Tag element loads as 0, as do the missing id and uid.
			bare.LoadFromXml(XElement.Parse("<Element name='x'><Tags><Tag /></Tags></Element>"));
			Assert.Equal(new[] { 0, 0, 0 }, new[] { bare.Id, bare.Uid, bare.GetTags().Single() });
			var child = back.GetChild(0);
			// Detaching must also remove the child from its old parent's list, hence the count of
			// 0.
			child.ChangeParent(null);
			Assert.Null(child.Parent);
			Assert.Equal(0, back.GetChildCount());
		}

		[Fact]
		public void CSVExportObject_WritesPathNameCaptionAndValueRowsWithQuoting()
		{
			// The name contains ';', the separator, so it must come out quoted.
			var obj = new CLibCSVExportObject("1", new CLibObjectInfo("Труба; 57"));
			obj.mParameters.Add(new CLibObjectParamValue("DIAM", "Диаметр", "57", ""));
			// The caption holds quotes and the value a CRLF, to check quote doubling and
			// line-break handling.
			obj.mParameters.Add(new CLibObjectParamValue("NOTE", "Примечание \"А\"", "a\r\nb", ""));
			var node = new CLibCSVExportObject(5, "Узел", 12);
			var ms = new MemoryStream();
			// Disposing the writer flushes it before the stream is read; MemoryStream.ToArray
			// still works after the stream is closed.
			using (var w = new StreamWriter(ms))
			{
				foreach (Action<CLibCSVExportObject, bool> row in new Action<CLibCSVExportObject, bool>[] { (o, f) => o.WritePath(w, f), (o, f) => o.WriteParamNames(w, f), (o, f) => o.WriteParamCaptions(w, f), (o, f) => o.WriteParamValues(w, f) })
				{
					// The bool marks the first object on a row: it writes no leading ';', while
					// the second writes one, as in "1;1;1" then ";N5_12".
					row(obj, true);
					row(node, false);
					// '|' separates the four rows in the captured text.
					w.Write("|");
				}
			}
			// The first object repeats its path once per column, three times here; the node built
			// from (5, "Узел", 12) writes N5_12. Values with ';', quotes or line breaks are quoted
			// with inner quotes doubled, and CRLF becomes LF.
			Assert.Equal(string.Join("|", "1;1;1;N5_12", "SYS_OBJECT_NAME;DIAM;NOTE;SYS_OBJECT_NAME",
				CADLibraryBase.SYS_NAME_CAPTION + ";Диаметр;\"Примечание \"\"А\"\"\";" + CADLibraryBase.SYS_NAME_CAPTION, "\"Труба; 57\";57;\"a\nb\";Узел", ""),
				System.Text.Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF'));
		}

		/// <summary>
		/// A date-only value compares the day through CONVERT style 112 on char(8); a value with a
		/// time uses style 120 on char(16), to the minute. Both shift the stored time by the
		/// server's offset from UTC before comparing.
		/// </summary>
		[Theory]
		[InlineData(EServerType.MSSQL, "2024-01-02", "(CAST(CONVERT(char(8), DATEADD(hour, DATEDIFF(hour, GETUTCDATE(), GETDATE()), T.O.ModifiedDate), 112) AS DATETIME))  >=  CONVERT(datetime, '2024-01-02', 120)")]
		[InlineData(EServerType.MSSQL, "2024-01-02 10:30", "(CAST(CONVERT(char(16), DATEADD(hour, DATEDIFF(hour, GETUTCDATE(), GETDATE()), T.O.ModifiedDate), 120) AS DATETIME))  >=  CONVERT(datetime, '2024-01-02 10:30', 120)")]
		[InlineData(EServerType.PGSQL, "2024-01-02", "(T.O.ModifiedDate + (now() - timezone('UTC', now()))::interval)::date  >=  '2024-01-02'")]
		public void FilterItem_DateConditionIsWrittenForTheServer(EServerType server, string value, string expected)
		{
			// Field -4 comes out as ModifiedDate, with alias "O" after the prefix "T.".
			Assert.Equal(expected, new CLibFilterItem(-4, ">=", value).GetDateFilterExpression(server, "O", "T."));
		}

		[Fact]
		public void CatalogFilterItem_FragmentsPerServer()
		{
			// Each tuple gives a fragment the server's SQL must contain, one it must not, and the
			// prefix for its scalar functions.
			foreach (var (server, present, absent, dbo) in new[] { (EServerType.MSSQL, "TOP(1)", "limit 1", "dbo."), (EServerType.PGSQL, "limit 1", "TOP(1)", "") })
			{
				// The quote in the name is doubled inside the SQL literal.
				string sql = CLibCatalogFilterItem.GetQueryForRelationType("Child's").AdaptSyntax(server);
				Assert.Contains(present, sql);
				Assert.DoesNotContain(absent, sql);
				Assert.Contains("UPPER(Name)=UPPER('Child''s')", sql);
				// Each step of the path becomes a nested getFirstChildObject call: by name for
				// child('Деталь') and by id for child(12).
				var collision = new CLibFilterItemCollision(1, "=", "x", "child('Деталь').child(12)");
				// SQL comments and all whitespace are removed before comparing, so only the
				// structure of the expression is checked.
				Assert.Equal(dbo + "getFirstChildObject(" + dbo + "getFirstChildObject(O.idObject,'Деталь',-1),'',12)=5",
					Regex.Replace(collision.UpdateObjectCondition(collision, "O.idObject = 5").AdaptSyntax(server), @"--.*|\s", ""));
			}

			// With RootFilter and user id 7, owner and top-level conditions are appended to the
			// filter.
			var folder = new CLibCatalogFilterItem(null, 1, "f", " where O.idObjectCategory = 3", 0, false, eFolderFlags.None, EResultSetType.rsMain, 7) { RootFilter = true };
			Assert.Equal(" where O.idObjectCategory = 3 AND O.idSysUser=7 AND O.idParentObject IS NULL", folder.FullFilter);
			// With the sixth argument true, the appended condition is only 1 = 1.
			Assert.Equal(" where F.idFileCategory = 2 AND 1 = 1", new CLibCatalogFilterItem(null, 2, "f", " where F.idFileCategory = 2", 0, true, eFolderFlags.None, EResultSetType.rsMain) { RootFilter = true }.FullFilter);
			Assert.False(new CLibCatalogFilterItem(null, 3, "f", " WHERE ").FullFilterInfo.HasValue);
		}

		[Fact]
		public void CatalogFilterItem_ObjectCategoryFilterMatchesTheWholeId()
		{
			// 31 contains the digit 3, so a plain text search would also match 3; the check has to
			// see the whole number.
			var folder = new CLibCatalogFilterItem(null, 1, "f", " where O.idObjectCategory = 31");
			Assert.True(folder.ContainsObjectCategoryFilter(31));
			Assert.False(folder.ContainsObjectCategoryFilter(3));
		}

		[Fact]
		public void ParamDefInfo_AnOverLongNameIsShortened()
		{
			string name = new string('a', 300);
			// Returns true because the name changed; 300 characters come out as 251.
			Assert.True(CLibParamDefInfo.MakeCorrectName(ref name));
			Assert.Equal(251, name.Length);
		}

		[Fact]
		public void ParamsOwner_SynchronizedDoubleIsInvariantUnderACommaDecimalCulture()
		{
			var saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var owner = new CParamsOwner();
				double f = 1.5;
				// The parameter does not exist yet, so Synchronize stores the variable, written as
				// invariant "1.5".
				Assert.True(owner.Synchronize("W", ref f));
				Assert.Equal("1.5", owner.GetParameter("W").Value);
				owner.SetParameter("D", "2.5");
				// Now the parameter exists, so its "2.5" is read back into the variable.
				Assert.True(owner.Synchronize("D", ref f));
				Assert.Equal(2.5, f);
			}
			finally { Thread.CurrentThread.CurrentCulture = saved; }
		}
	}
}
