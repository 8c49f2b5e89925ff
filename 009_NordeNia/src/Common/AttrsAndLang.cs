/*
 * Supplies localized text for component-model display names, descriptions and categories by
 * looking up an id in a language table read from an INI-style file. Lang builds that table lazily
 * on the first lookup. It finds a LANG_<assembly>.ini file in a Scripts folder derived from the
 * assembly location, reads the selected language from an XML setting file, and hands both to
 * LocalizedStringMap.Parse. The attributes resolve their text once, in their constructors, so the
 * table is read when the first localized attribute is constructed. A missing file or a read error
 * leaves the table empty, and every lookup then returns the caller's default text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;

namespace Common
{
    [AttributeUsage(AttributeTargets.All)]
    class LocalizedDisplayNameAttribute: DisplayNameAttribute
    {
        /// <summary>
        /// Text is resolved here, once per attribute instance; the DisplayName getter below only
        /// returns the stored result.
        /// </summary>
        public LocalizedDisplayNameAttribute(string strTextId, string strDefaultText) :
            base(Lang.Get(strTextId, strDefaultText))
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
    class LocalizedDescriptionAttribute: DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string strTextId, string strDefaultText) :
            base(Lang.Get(strTextId, strDefaultText))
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
    class LocalizedCategoryAttribute: CategoryAttribute
    {
        public LocalizedCategoryAttribute(string strTextId, string strDefaultText) :
            base(Lang.Get(strTextId, strDefaultText))
        {
        }

        /// <summary>
        /// Returns the text already resolved in the constructor instead of the base lookup of
        /// standard category names.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            return this.Category;
        }
    }

    static class Lang
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the map once, on the first Get, even if several
        /// threads call at the same time.
        /// </summary>
        private static readonly Lazy<LocalizedStringMap> sMap =
            new Lazy<LocalizedStringMap>(loadMap);

        /// <summary>
        /// Example: Get("Title", "Name") returns the selected language's entry under section
        /// [TITLE], or "Name" if there is none.
        /// </summary>
        public static string Get(string strTextId, string strDefaultText)
        {
            return sMap.Value[strTextId, strDefaultText];
        }

        private static LocalizedStringMap loadMap()
        {
            // Stays empty if the path is unknown, the file is absent or reading throws, so the
            // parsed map has no entries and every lookup falls back to its default.
            string[] iniLines = new string[0];
            try
            {
                string strLangFile = getLangFilePath();
                if (strLangFile != null && File.Exists(strLangFile))
                    iniLines = File.ReadAllLines(strLangFile);
            }
            catch
            {
            }
            return LocalizedStringMap.Parse(iniLines, GetLangSetting());
        }

        private static string getLangFilePath()
        {
            Assembly assemblyThis = Assembly.GetExecutingAssembly();
            string strScriptsDir = getScriptsDir();
            if (strScriptsDir == null)
                return null;
            string strAssemblyName = assemblyThis.GetName().Name;
            // E.g. an assembly named Foo gives <Scripts>\LANG_Foo.ini.
            return Path.Combine(strScriptsDir, "LANG_" + strAssemblyName + ".ini");
        }

        /// <summary>
        /// Reads the text of a root element named lang from the settings XML; a missing file, a
        /// load error or a different root name yields the fixed default code below.
        /// </summary>
        public static string GetLangSetting()
        {
            try
            {
                string path = getLangSettingPath();
                if (path != null && File.Exists(path))
                {
                    try
                    {
                        var document = System.Xml.Linq.XDocument.Load(path);
                        if (document != null)
                        {
                            var elements = document.Elements("lang");
                            if (elements.Any())
                                return elements.First().Value;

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
            // The per-user application data copy wins. Otherwise the Scripts folder path is
            // returned without checking that it exists, because GetLangSetting checks that.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"ZenvaLia\Model Studio CS", "CADLibLang.xml");
            if (File.Exists(path))
                return path;
            string strScriptsDir = getScriptsDir();
            if (strScriptsDir == null)
                return null;
            return Path.Combine(strScriptsDir, "CADLibLang.xml");
        }

        private static string getScriptsDir()
        {
            if (typeof(Lang).Assembly != null)
            {
                string strLocation = typeof(Lang).Assembly.Location;
                const string strSuffix = @"\bin\";
                // cnt points just past the backslash before bin, so everything from bin onward is
                // cut; e.g. C:\App\bin\Debug\X.dll becomes C:\App\ and then C:\App\Scripts.
                int cnt = strLocation.LastIndexOf(strSuffix) + 1;
                return Path.Combine(strLocation.Remove(cnt, strLocation.Length - cnt), @"Scripts");
            }
            return null;
        }
    }

    class LocalizedStringMap
    {
        /// <summary>
        /// Keys are upper-cased section names; values are the texts for the single language chosen
        /// at parse time.
        /// </summary>
        private readonly Dictionary<string, string> mMap;
        private readonly List<ParseError> mParseErrors;

        public string this[string strTextId, string strDefaultText]
        {
            get
            {
                string strText;
                // Ids match regardless of case because both sides are upper-cased; an entry
                // holding only whitespace counts as missing, so the default is returned.
                if (!mMap.TryGetValue(strTextId.ToUpper(), out strText) || string.IsNullOrWhiteSpace(strText))
                    return strDefaultText;
                return strText;
            }
        }

        public IEnumerable<ParseError> Errors
        {
            get
            {
                return mParseErrors;
            }
        }

        /// <summary>
        /// Keeps only lines whose language key equals strSelectLang, ignoring case; if a section
        /// repeats a language, the first text wins.
        /// </summary>
        public static LocalizedStringMap Parse(IEnumerable<string> iniLines, string strSelectLang)
        {
            Dictionary<string, string> map = new Dictionary<string, string>();
            List<ParseError> parseErrors = new List<ParseError>();

            strSelectLang = strSelectLang.ToUpper();
            string strLastId = null;

            LocalizedStringMap.Parse(iniLines, true, section =>
            {
                strLastId = section;
            },
            (lang, text) =>
            {
                if (lang == strSelectLang)
                {
                    if (!map.ContainsKey(strLastId))
                        map.Add(strLastId, text);
                }
            },
            (line, source, message) =>
            {
                parseErrors.Add(new ParseError
                {
                    Line = line,
                    Source = source,
                    Message = message
                });
            });

            return new LocalizedStringMap(map, parseErrors);
        }

        /// <summary>
        /// Streams lines to the three callbacks: section headers go to startSection, key=value
        /// lines go to putString as (upper-cased key, text), and malformed lines go to putError
        /// with a 1-based line number. Blank lines are skipped.
        /// </summary>
        public static void Parse(IEnumerable<string> iniLines, bool bExpandEscapedChars,
            Action<string> startSection, Action<string, string> putString, Action<int, string, string> putError)
        {
            string strSection = null;
            int cntLine = 0;
            foreach (var strLineText in iniLines)
            {
                cntLine++;
                int startpos = skipWS(strLineText);
                if (startpos == strLineText.Length)
                    continue;
                if (strLineText[startpos] == '[')
                {
                    // A header without a closing bracket takes the rest of the line as its name.
                    int endpos = strLineText.IndexOf(']', startpos + 1);
                    if (endpos < 0)
                        endpos = strLineText.Length;
                    strSection = strLineText.Substring(startpos + 1, endpos - startpos - 1).Trim().ToUpper();
                    startSection(strSection);
                }
                else
                {
                    // Only the first '=' splits the line, so the text may itself contain '=' and
                    // keeps its leading and trailing spaces; e.g. " rus = a=b" gives key "RUS" and
                    // text " a=b".
                    int eq_pos = strLineText.IndexOf('=', startpos);
                    if (eq_pos < 0)
                        putError(cntLine, strLineText, @"Неправильный формат");
                    else
                    {
                        // Key lines that come before any header are reported as errors and not
                        // stored.
                        if (strSection == null)
                            putError(cntLine, strLineText, @"Отсутствует идентификатор локализованной строки");
                        else
                        {
                            string strLang = strLineText.Substring(startpos, eq_pos - startpos).Trim().ToUpper();
                            string strText = strLineText.Substring(eq_pos + 1, strLineText.Length - eq_pos - 1);
                            string strTextParsed = bExpandEscapedChars ? parseText(strText) : strText;
                            putString(strLang, strTextParsed);
                        }
                    }
                }
            }
            // Signals the end of input, which closes the last section.
            startSection(null);
        }

        private LocalizedStringMap(Dictionary<string, string> map, List<ParseError> parseErrors)
        {
            mMap = map;
            mParseErrors = parseErrors;
        }

        private static int skipWS(string s)
        {
            for (int i = 0; i < s.Length; i++)
            {
                if (!char.IsWhiteSpace(s, i))
                    return i;
            }
            return s.Length;
        }

        /// <summary>
        /// Expands \n, \r and \t; any other escaped char is kept without its backslash, and a lone
        /// trailing backslash stays. E.g. a\tb\\c becomes a, tab, b, one backslash, c.
        /// </summary>
        private static string parseText(string strText)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(strText.Length);
            for (int i = 0; i < strText.Length; i++)
            {
                char c = strText[i];
                if (c == '\\' && i + 1 < strText.Length)
                {
                    c = strText[++i];
                    switch (c)
                    {
                        case 'n':
                            c = '\n';
                            break;
                        case 'r':
                            c = '\r';
                            break;
                        case 't':
                            c = '\t';
                            break;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public class ParseError
        {
            public int Line;
            public string Source;
            public string Message;

            public override string ToString()
            {
                // Formats the error as @<line>: <message> --> <source line>.
                return "@" + Line + ": " + Message + " --> " + Source;
            }
        }
    }
}
