using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace Common // используется в других библиотеках - остаётся в namespace Common
{

	/// <summary>Локализованное имя для свойства класса.</summary>
	[AttributeUsage(AttributeTargets.All)]
	class LocalizedDisplayNameAttribute : DisplayNameAttribute
	{
		/// <summary>Создание атрибута.</summary>
		/// <param name="strTextId">Идентификатор локализованной строки.</param>
		/// <param name="strDefaultText">Текст по умолчанию.</param>
		public LocalizedDisplayNameAttribute(string strTextId, string strDefaultText)
			: base(Lang.Get(strTextId, strDefaultText))
		{
		}

		/// <summary>Локализованное краткое имя свойства.</summary>
		public override string DisplayName
		{
			// The text is looked up once, when the attribute is constructed; the first lookup
			// loads the whole map.
			get
			{
				return base.DisplayName; // значение задаётся в конструкторе базового класса
			}
		}
	}

	/// <summary>Локализованное описание свойства класса.</summary>
	[AttributeUsage(AttributeTargets.All)]
	class LocalizedDescriptionAttribute : DescriptionAttribute
	{
		/// <summary>Создание атрибута.</summary>
		/// <param name="strTextId">Идентификатор локализованной строки.</param>
		/// <param name="strDefaultText">Текст по умолчанию.</param>
		public LocalizedDescriptionAttribute(string strTextId, string strDefaultText)
			: base(Lang.Get(strTextId, strDefaultText))
		{
		}

		/// <summary>Локализованное описание свойства.</summary>
		public override string Description
		{
			get
			{
				return base.Description; // значение задаётся в конструкторе базового класса
			}
		}
	}

	/// <summary>Локализованная категория свойств.</summary>
	[AttributeUsage(AttributeTargets.All)]
	class LocalizedCategoryAttribute : CategoryAttribute
	{
		/// <summary>Создание атрибута.</summary>
		/// <param name="strTextId">Идентификатор локализованной строки.</param>
		/// <param name="strDefaultText">Текст по умолчанию.</param>
		public LocalizedCategoryAttribute(string strTextId, string strDefaultText)
			: base(Lang.Get(strTextId, strDefaultText))
		{
		}

		/// <summary>Локализация категории.</summary>
		/// <param name="value">Исходное значение категории.</param>
		/// <returns>Локализованная категория.</returns>
		protected override string GetLocalizedString(string value)
		{
			// Returns the text resolved in the constructor, so the base class's own category
			// lookup does not replace it.
			return this.Category; // значение задаётся в конструкторе базового класса
		}
	}

	/// <summary>Справочник текстов локализованных строк.</summary>
	static class Lang
	{
		/// <summary>Справочник строк: идентификатор локализованной строки -> ini-файл с текстами.</summary>
		static readonly Lazy<LocalizedStringMap> sMap = new Lazy<LocalizedStringMap>(loadMap);

		/// <summary>Получение локализованной строки.</summary>
		/// <param name="strTextId">Идентификатор локализованной строки (в верхнем регистре).</param>
		/// <param name="strDefaultText">Текст по умолчанию.</param>
		/// <returns>Локализованная строка.</returns>
		public static string Get(string strTextId, string strDefaultText)
		{
			return sMap.Value[strTextId, strDefaultText];
		}

		/// <summary>Загрузка справочника с текстами для локализации.</summary>
		/// <returns>Справочник с текстами.</returns>
		static LocalizedStringMap loadMap()
		{
			// Any failure locating or reading the file leaves no lines, so every lookup falls back
			// to its default text.
			string[] iniLines = new string[0];
			try
			{
				string strVariable = getLangFilePath();

				if (strVariable != null && File.Exists(strVariable))
					iniLines = File.ReadAllLines(strVariable);
			}
			catch
			{
			}

			return LocalizedStringMap.Parse(iniLines, GetLangSetting());
		}

		/// <summary>Определение пути к текущему ini-файлу с локализованными строками.</summary>
		/// <returns>Путь к файлу.</returns>
		static string getLangFilePath()
		{
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			string strScriptsDir = getScriptsDir();
			if (strScriptsDir == null)
				return null;

			// For an assembly named X, the file is LANG_X.ini in the scripts folder.
			return Path.Combine(strScriptsDir, string.Format("LANG_{0}.ini", executingAssembly.GetName().Name));
		}

		/// <summary>
		/// Выбранный язык для перевода
		/// </summary>
		/// <returns></returns>
		public static string GetLangSetting()
		{
			//путь к выбранному языку для перевода - для всех
			try
			{
				var strVariable = getLangSettingPath();

				if (strVariable != null && File.Exists(strVariable)) 
				{
					try
					{
						var xDoc = XDocument.Load(strVariable);
						if (xDoc != null)
						{
							// Elements on the document yields only the root, and only when it is
							// named lang. For <lang>eng</lang> the result is eng, which Parse
							// later uppercases.
							var xRoot = xDoc.Elements("lang");
							if (xRoot.Any())
							{
								return xRoot.First().Value;
							}
						}
					}
					catch { }
				}
			}
			catch (Exception )
			{
				//No lang path
			}
			// Used when the setting file is absent or unreadable, or its root is not lang.
			return "RUS"; // по умолчанию
		}

		/// <summary>
		/// Отдает путь к файлу настройки языка в данных приложения
		/// </summary>
		/// <returns></returns>
		static string getLangSettingPath()
		{
			// A setting under the user's application data takes priority over one in the scripts
			// folder.
			var strNewPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenvaLia", "Model Studio CS", "CADLibLang.xml");
			if (File.Exists(strNewPath))
			{
				return strNewPath;
			}
			//если в данных приложения ничего нет - отдаем в папку со скриптами
			var strScriptsDir = getScriptsDir();
			if (strScriptsDir == null)
				return null;
			return Path.Combine(strScriptsDir, "CADLibLang.xml");
		}

		/// <summary>
		/// Отдаёт путь в каталог со скриптами
		/// </summary>
		/// <returns></returns>
		static string getScriptsDir()
		{
			if (typeof(Lang).Assembly != null)
			{
				string strAssemblyLocation = typeof(Lang).Assembly.Location;
				// Keeps the path up to the separator before the last \bin\ and appends Scripts, so
				// C:\App\bin\Lib.dll gives C:\App\Scripts. Without \bin\ the index is -1 + 1 = 0,
				// the whole path is removed, and the result is the relative path Scripts.
				int nRemoveFromIndex = strAssemblyLocation.LastIndexOf("\\bin\\") + 1;
				return Path.Combine(strAssemblyLocation.Remove(nRemoveFromIndex, strAssemblyLocation.Length - nRemoveFromIndex), "Scripts");
			}
			return null;
		}
	}

	/// <summary>Справочник локализованных строк.</summary>
	class LocalizedStringMap
	{
		/// <summary>Локализованная ошибка анализа ini-файла со строками.</summary>
		public class ParseError
		{
			/// <summary>Номер строки, где возникла ошибка.</summary>
			public int Line = 0;
			/// <summary>Строка, где возникла ошибка.</summary>
			public string Source = null;
			/// <summary>Описание ошибки.</summary>
			public string Message = null;

			/// <summary>Создание строкового описания для ошибки анализа ini-файла.</summary>
			/// <returns>Строковое описание ошибки анализа.</returns>
			public override string ToString()
			{
				// Line is 1-based, giving for example "@3: message --> source".
				return string.Format("@{0}: {1} --> {2}", Line, Message, Source);
			}
		}

		/// <summary>Отображение: идентификатор локализованной строки -> локализованный текст.</summary>
		readonly Dictionary<string, string> mMap;
		/// <summary>Список ошибок, которые возникли при загрузке словаря.</summary>
		readonly List<ParseError> mParseErrors;

		/// <summary>Индексатор, выдающий локализованный текст по идентификатору.</summary>
		/// <param name="strTextId">Идентификатор локализованной строки.</param>
		/// <param name="strDefaultText">Текст по умолчанию.</param>
		/// <returns>Локализованный текст.</returns>
		public string this[string strTextId, string strDefaultText]
		{
			get
			{
				string strValue;
				// Ids are stored uppercase, so the lookup uppercases too. A missing, empty or
				// whitespace-only text yields the default.
				if (!mMap.TryGetValue(strTextId.ToUpper(), out strValue) || String.IsNullOrWhiteSpace(strValue))
					return strDefaultText;
				return strValue;
			}
		}

		/// <summary>Ошибки, которые возникли при загрузке словаря</summary>
		public IEnumerable<ParseError> Errors
		{
			get
			{
				return mParseErrors;
			}
		}

		/// <summary>Выделение строки с локализованным текстом из ini-файла.</summary>
		/// <param name="iniLines">Исходный файл.</param>
		/// <param name="strSelectLang">Выбранный язык.</param>
		/// <returns>Отображение идентификаторов в локализованные тексты.</returns>
		public static LocalizedStringMap Parse(IEnumerable<string> iniLines, string strSelectLang)
		{
			Dictionary<string, string> map = new Dictionary<string, string>();
			List<ParseError> parseErrors = new List<ParseError>();
			// Uppercased because Parse uppercases the variable names it is compared with.
			strSelectLang = strSelectLang.ToUpper();
			string strLastId = null;

			Parse(iniLines, true,
				section =>
				{
					strLastId = section;
				},
				(lang, text) =>
				{
					// strLastId is never null here, because value lines before any section are
					// reported as errors instead. The first text for an id wins, and later
					// duplicates are ignored.
					if (lang == strSelectLang && !map.ContainsKey(strLastId))
						map.Add(strLastId, text);
				},
				(line, source, message) =>
				{
					parseErrors.Add(new ParseError() { Line = line, Source = source, Message = message });
				});

			return new LocalizedStringMap(map, parseErrors);
		}

		/// <summary>Анализ ini-файла со строками. На основе этого же метода создаётся справочник с помощью Parse.</summary>
		/// <param name="iniLines">Исходный ini-файл.</param>
		/// <param name="bExpandEscapedChars">Разворачивать ли экранированные символы.</param>
		/// <param name="startSection">Обработчик начала раздела.</param>
		/// <param name="putString">Обработчик загрузки строки.</param>
		/// <param name="putError">Обработчик ошибки.</param>
		public static void Parse(IEnumerable<string> iniLines, bool bExpandEscapedChars, Action<string> startSection,
			Action<string, string> putString, Action<int, string, string> putError)
		{
			string strSection = null;
			int nLine = 0;

			foreach (string source in iniLines)
			{
				++nLine;

				string strLine = source; // комментарии не разрешаются

				// пропускаем ведущие пробелы
				int firstChar = skipWS(strLine);
				// There is no comment syntax, so a line starting with ';' is parsed like any
				// other.
				if (firstChar == strLine.Length) continue; // пустая строка

				// разбираем остальную строку
				if (strLine[firstChar] == '[') // начало нового раздела
				{
					// читаем название раздела
					int rightBracket = strLine.IndexOf(']', firstChar + 1);
					// Without a closing bracket the rest of the line is the section name, so "[
					// title " gives TITLE.
					if (rightBracket < 0) rightBracket = strLine.Length;
					strSection = strLine.Substring(firstChar + 1, rightBracket - firstChar - 1).Trim().ToUpper();

					startSection(strSection);
				}
				else // загружаемое значение
				{
					// читаем название переменной
					int equals = strLine.IndexOf('=', firstChar);
					if (equals < 0) // ошибка
					{
						putError(nLine, source, "Неправильный формат");
						continue;
					}

					if (strSection == null) // ошибка
					{
						putError(nLine, source, "Отсутствует идентификатор локализованной строки");
						continue;
					}

					string strVariable = strLine.Substring(firstChar, equals - firstChar).Trim().ToUpper();
					// Everything after the first '=' is kept as is, spaces included: "ENG= a=b "
					// gives the text " a=b ".
					string strText = strLine.Substring(equals + 1, strLine.Length - equals - 1);

					string strValue = bExpandEscapedChars ? parseText(strText) : strText;

					putString(strVariable, strValue);
				}
			}

			// A null section marks the end of input for the handler.
			startSection(null);
		}

		/// <summary>Конструктор.</summary>
		/// <param name="map">Отображение идентификаторов строк в локализованные тексты.</param>
		/// <param name="parseErrors">Ошибки, характерные для последнего чтения.</param>
		private LocalizedStringMap(Dictionary<string, string> map, List<ParseError> parseErrors)
		{
			mMap = map;
			mParseErrors = parseErrors;
		}

		/// <summary>Первый символ в строке, который не является пробелом.</summary>
		/// <param name="s">Строка.</param>
		/// <returns>Первый символ, не являющийся пробелом.</returns>
		private static int skipWS(string s)
		{
			for (int i = 0; i < s.Length; ++i)
				if (!char.IsWhiteSpace(s, i)) return i;
			return s.Length;
		}

		/// <summary>Распаковка экранированных символов в строке.</summary>
		/// <param name="strText">Строка.</param>
		/// <returns>Строка без экранированных символов.</returns>
		private static string parseText(string strText)
		{
			StringBuilder sb = new StringBuilder(strText.Length);

			for (int i = 0; i < strText.Length; ++i)
			{
				char cChar = strText[i];

				// проверяем экранированные символы
				if (cChar == '\\' && i + 1 < strText.Length)
				{
					// Only n, r and t after a backslash are translated. A backslash before any
					// other character yields that character, so \q gives q and a doubled backslash
					// gives one. A backslash ending the string is kept.
					switch (cChar = strText[++i])
					{
						case 'n': cChar = '\n'; break;
						case 'r': cChar = '\r'; break;
						case 't': cChar = '\t'; break;
					}
				}

				sb.Append(cChar);
			}

			return sb.ToString();
		}
	}
}
