/*
 * Declares shared work-management enums and IPeriod, and provides localization. Lang.Get loads a
 * language map on its first call and returns the default text whenever no non-blank translation
 * exists. The map comes from an ini file in a Scripts folder found from the assembly location. Its
 * language is read from an XML setting file, first in the user's application-data folder and then
 * in Scripts, falling back to "RUS". The localized attributes resolve their text through Lang when
 * they are constructed.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.Collections.Generic;
using Common;
using System.Runtime.CompilerServices;

namespace CADLibWorkMgmt
{
	public enum EPeriods
	{
		Actual,
		Planned,
	}

	/// <summary>
	/// Bit flags, so several fields can be combined and tested in one value.
	/// </summary>
	[Flags]
	public enum EditableFields
	{
		Names = 1 << 0,
		Dates = 1 << 1,
		Predecessors = 1 << 2,
		PercentComplete = 1 << 3,
		Duration = 1 << 4,
	}

	/// <summary>
	/// All is 0x1f, which equals 1+2+4+8+16, the union of the five single-bit operations.
	/// </summary>
	[Flags]
	public enum EWorkItemOperations
	{
		None             = 0       ,
		AddWork          = 1 << 0  ,
		AddTask          = 1 << 1  ,
		AddPeriod        = 1 << 2  ,
		HaveSuccessors   = 1 << 3  ,
		AttachObjects    = 1 << 4  ,
		All              = 0x1f    ,
	}

	public enum EWorkMgmtObject
	{
		Work,
		Task,
	}

	public interface IPeriod
	{
		DateTime Start { get; }
		DateTime End { get; }
		double Duration(EPeriods periods);
	}
}

namespace Common
{
	/// <summary>
	/// The text is looked up once, in the constructor, and the getter returns that stored text.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	class LocalizedDisplayNameAttribute : System.ComponentModel.DisplayNameAttribute
	{
		public LocalizedDisplayNameAttribute(string strTextId, string strDefaultText)
			:base(Lang.Get(strTextId, strDefaultText))
		{
		}

		public override string DisplayName
		{
			get
			{
				return base.DisplayName;
			}
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	class LocalizedDescriptionAttribute : System.ComponentModel.DescriptionAttribute
	{
		public LocalizedDescriptionAttribute(string strTextId, string strDefaultText)
			:base(Lang.Get(strTextId, strDefaultText))
		{
		}

		public override string Description
		{
			get
			{
				return base.Description;
			}
		}
	}

	[AttributeUsage(AttributeTargets.All)]
	class LocalizedCategoryAttribute : System.ComponentModel.CategoryAttribute
	{
		public LocalizedCategoryAttribute(string strTextId, string strDefaultText)
			:base(Lang.Get(strTextId, strDefaultText))
		{
		}

		/// <summary>
		/// Returns the text already resolved through Lang instead of a lookup on the raw value.
		/// </summary>
		protected override string GetLocalizedString(string value)
		{
			return Category;
		}

	}

	static class Lang
	{
		/// <summary>
		/// The map is built once, on the first Get call, and reused afterwards.
		/// </summary>
		private static readonly Lazy<LocalizedStringMap> sMap
			= new Lazy<LocalizedStringMap>(loadMap);

		public static string Get(string strTextId, string strDefaultText)
		{
			return sMap.Value[strTextId, strDefaultText];
		}

		/// <summary>
		/// Any failure to locate or read the file leaves the line list empty, so every Get returns
		/// its default text.
		/// </summary>
		private static LocalizedStringMap loadMap()
		{
			var mapLines = new string[0];
			try {
				var strLangFilePath = getLangFilePath();
				if (strLangFilePath != null && File.Exists(strLangFilePath)) {
					mapLines = File.ReadAllLines(strLangFilePath);
				}
			}
			catch {
			}
			return LocalizedStringMap.Parse(mapLines, GetLangSetting());
		}

		private static string getLangFilePath()
		{
			var assembly = Assembly.GetExecutingAssembly();
			var strScriptsDir = getScriptsDir();
			if (strScriptsDir == null) {
				return null;
			}
			// The file is named LANG_<assembly name>.ini.
			return Path.Combine(strScriptsDir, string.Format("LANG_{0}.ini", assembly.GetName().Name));
		}

		/// <summary>
		/// The XML root element must be named "lang", and its text is the language code. Any error
		/// or a missing file gives "RUS". DTDs are ignored and no external resolver is used.
		/// </summary>
		public static string GetLangSetting()
		{
			try
            {
				var strLangSettingPath = getLangSettingPath();
				if (strLangSettingPath != null && File.Exists(strLangSettingPath)) {
					try {
						var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
						using (var reader = XmlReader.Create(strLangSettingPath, settings)) {
							var doc = XDocument.Load(reader);
							if (doc != null) {
								var langs = doc.Elements("lang");
								if (langs.Any()) {
									return langs.First().Value;
								}
							}
						}
					}
					catch
                    {
					}
				}
			}
			catch (Exception)
            {
			}
			return "RUS";
		}

		private static string getLangSettingPath()
		{
			// проверяем есть ли файл в пользовательских настройках
			var userSettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ZenvaLia\Model Studio CS", @"CADLibLang.xml");
			if (File.Exists(userSettingsPath)) {
				return userSettingsPath;
			}

			// проверяем есть ли файл в директории скриптов
			var strScriptsDir = getScriptsDir();
			if (strScriptsDir == null) {
				return null;
			}
			return Path.Combine(strScriptsDir, @"CADLibLang.xml");
		}

		/// <summary>
		/// Cuts the assembly path just after the backslash before the last "\bin\" and appends
		/// Scripts. Example: "C:\App\bin\x.dll" becomes "C:\App\Scripts". Without "\bin\" the cut
		/// starts at 0 and the result is just "Scripts".
		/// </summary>
		private static string getScriptsDir()
		{
			if (typeof(Lang).Assembly != null) {
				var strLocation = typeof(Lang).Assembly.Location;
				int nRemoveStart = strLocation.LastIndexOf("\\bin\\") + 1;
				return Path.Combine(strLocation.Remove(nRemoveStart, strLocation.Length - nRemoveStart), "Scripts");
			}
			return null;
		}
	}

	class LocalizedStringMap
	{
		public class ParseError
		{
			public int    Line;
			public string Source;
			public string Message;

			public override string ToString()
			{
				return string.Format("@{0}: {1} --> {2}", Line, Message, Source);
			}
		}

		private readonly Dictionary<string, string> mMap;
		private readonly List<ParseError>           mParseErrors;

		/// <summary>
		/// Ids are upper-cased to match the parser, and blank translations fall back to the default
		/// text.
		/// </summary>
		public string this[string strTextId, string strDefaultText]
		{
			get
			{
				string strValue;
				return mMap.TryGetValue(strTextId.ToUpper(), out strValue) && !string.IsNullOrWhiteSpace(strValue)
					? strValue
					: strDefaultText;
			}
		}

		public IEnumerable<ParseError> Errors
		{
			get { return mParseErrors; }
		}

		/// <summary>
		/// Section names are text ids and keys are language codes. Only entries for the selected
		/// language are kept, and the first one per id wins.
		/// </summary>
		public static LocalizedStringMap Parse(IEnumerable<string> iniLines, string strSelectLang)
		{
			var map = new Dictionary<string, string>();
			var parseErrors = new List<ParseError>();

			strSelectLang = strSelectLang.ToUpper();
			string strLastId = null;

			Parse(
				iniLines,
				/*bExpandEscapedChars*/ true,
				/*startSection*/ (string section) => { strLastId = section; },
				/*putString*/ (lang, text) => { if (lang == strSelectLang && !map.ContainsKey(strLastId)) map.Add(strLastId, text); },
				/*putError*/ (line, source, message) => parseErrors.Add(new ParseError { Line = line, Source = source, Message = message })
			);

			return new LocalizedStringMap(map, parseErrors);
		}

		/// <summary>
		/// Line numbers are one-based and blank lines are skipped. A "[" line starts a section, and
		/// if "]" is missing the rest of the line is used. Lines without "=" or before any section
		/// are reported as errors. Values are not trimmed.
		/// </summary>
		public static void Parse
		(
			IEnumerable<string>       iniLines,
			bool                      bExpandEscapedChars,
			Action<string>            startSection,
			Action<string, string>    putString,
			Action<int, string, string> putError
		)
		{
			string strLastId = null;

			int nLine = 0;
			foreach (var strLine in iniLines)
			{
				nLine++;
				int nStart = skipWS(strLine);

				if (nStart == strLine.Length) {
					continue;
				}

				if (strLine[nStart] == '[') { // found "[...]"
					var nEnd = strLine.IndexOf(']', nStart + 1);
					if (nEnd < 0) nEnd = strLine.Length;
					strLastId = strLine.Substring(nStart + 1, nEnd - nStart - 1).Trim().ToUpper();
					startSection.Invoke(strLastId);
					continue;
				}

				var eq = strLine.IndexOf('=', nStart);
				if (eq < 0) {
					putError(nLine, strLine, "Неправильный формат");
					continue;
				}

				if (strLastId == null) {
					putError(nLine, strLine, "Отсутствует идентификатор локализованной строки");
					continue;
				}

				var strId = strLine.Substring(nStart, eq - nStart).Trim().ToUpper();
				var strValue = strLine.Substring(eq + 1, strLine.Length - eq - 1);
				var strAdjustedValue = bExpandEscapedChars ? parseText(strValue) : strValue;
				putString(strId, strAdjustedValue);
			}
			
			// After the last line, a null section is sent to signal that input has ended.
			startSection(null);
		}

		private LocalizedStringMap(Dictionary<string, string> map, List<ParseError> parseErrors)
		{
			mMap         = map;
			mParseErrors = parseErrors;
		}

		private static int skipWS(string s)
		{
			for (var pos = 0; pos < s.Length; pos++) {
				if (!char.IsWhiteSpace(s, pos)) {
					return pos;
				}
			}
			return s.Length;
		}

		/// <summary>
		/// Expands \n, \r and \t. Any other escaped character is kept without its backslash, so
		/// "\\" gives "\". A lone trailing backslash is kept as it is.
		/// </summary>
		private static string parseText(string strText)
		{
			var b = new System.Text.StringBuilder(strText.Length);
			for (var i = 0; i < strText.Length; ++i)
			{
				var c = strText[i];
				if ((c == '\\') && (i + 1 < strText.Length))
				{
					switch (c = strText[++i])
					{
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
					}
				}
				b.Append(c);
			}
			return b.ToString();
		}
	}
}
