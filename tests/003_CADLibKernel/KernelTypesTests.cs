using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using CADLib;
using CADLib.XmlExtension;
using CADLibKernel;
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
				e = XElement.Parse(e.ToString());

				Assert.Equal("1.5", e.Attribute("f").Value);
				Assert.Equal(1.5f, e.GetAttrUniFloat("f"));
				Assert.Equal(-2.25, e.GetAttrUniDbl("d"));
				Assert.True(e.GetAttrUniBool("b"));
				Assert.Equal(42, e.GetAttrUniInt("i"));
				Assert.Equal(FolderType.ftMRU, e.GetAttrUniEnum<FolderType>("en"));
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
			var e = XElement.Parse("<e i='x' en='FTFOLDER' c='nocolor' />");
			Assert.Equal(7, e.GetAttrUniInt("i", 7));
			Assert.Throws<FormatException>(() => e.GetAttrUniInt("i"));
			Assert.Equal(3, e.GetAttrUniInt("missing", 3));
			Assert.Equal("", e.GetAttrUniString("missing", ""));
			Assert.Throws<Exception>(() => e.GetAttrUniString("missing"));
			Assert.Equal(FolderType.ftFolder, e.GetAttrUniEnum<FolderType>("en"));
			Assert.Equal(Color.Blue, e.GetAttrUniColor("c", Color.Blue));
			Assert.Throws<Exception>(() => e.GetAttrUniColor("c"));
		}

		[Theory]
		[InlineData(255, 255, 255, 255)]
		[InlineData(255, 255, 0, 0)]
		[InlineData(255, 1, 2, 3)]
		[InlineData(128, 1, 2, 3)]
		[InlineData(0, 0, 0, 0)]
		public void ColorExtension_NameAndHtmlStringsParseBackToTheSameColor(int a, int r, int g, int b)
		{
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
			Assert.Equal("#010203", Color.FromArgb(255, 1, 2, 3).ColorToHtmlString());
			Assert.Equal("#80010203", Color.FromArgb(128, 1, 2, 3).ColorToHtmlString());
			Assert.True(ColorExtension.TryParseColor("16711680", out Color red, out bool alpha));
			Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), red.ToArgb());
			Assert.False(alpha);
			Assert.True(ColorExtension.TryParseColor("$80FF0000", out Color half, out alpha));
			Assert.Equal(128, half.A);
			Assert.True(alpha);
			Assert.True(ColorExtension.TryParseColor("#Red", out Color named, out alpha));
			Assert.Equal(Color.Red.ToArgb(), named.ToArgb());
			Assert.False("Transparent".TryParseColor(out _));
			Assert.False("nocolor".TryParseColor(out _));
		}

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
			var info = upgradeInfo(@"<UpgradeInfo currentVersion='14.3' versionProperty='DBVERSION' currentRevision='2' revisionProperty='DBREV' minimumVersion='14.1'>
				<upgrade version='14.2' script='u142.sql' /><upgrade version='14.1' script='u141.sql' /><upgrade version='14.3' script='' />
				<revision script='r1.sql' /><revision script='r2.sql' /></UpgradeInfo>");

			Assert.Equal(1430, info[EUpgradeInfo.Version].CurrentNumber);
			Assert.Equal("DBVERSION", (string)info[EUpgradeInfo.Version].DbInfoProperty);
			Assert.Equal(1410, info[EUpgradeInfo.MinimumVersion].CurrentNumber);
			Assert.Equal(new[] { "u141.sql", "u142.sql" }, info.ActualScripts(EUpgradeInfo.Version, 1410).ToArray());
			Assert.Equal(new[] { "u142.sql" }, info.ActualScripts(EUpgradeInfo.Version, CLibUpgradeInfoFile.GetVersionCode("14.2")).ToArray());
			// Revisions without a version are numbered by position.
			Assert.Equal(new[] { "r2.sql" }, info.ActualScripts(EUpgradeInfo.Revision, 2).ToArray());
			Assert.Equal(0, info.ScriptsCount(EUpgradeInfo.SessionAPIRevision));
			// A database version the file does not list (newer than the application) is refused.
			Assert.Throws<Exception>(() => info.ActualScripts(EUpgradeInfo.Version, 1500).ToArray());
		}

		[Theory]
		[InlineData("14.2", 1420)]
		[InlineData("14.1", 1410)]
		[InlineData("9", 900)]
		[InlineData("x", 0)]
		public void UpgradeInfo_VersionCodeIsTheVersionTimesAHundred(string version, int code)
		{
			Assert.Equal(code, CLibUpgradeInfoFile.GetVersionCode(version));
		}
	}
}
