/*
 * Reads a version-control XML file and, for five tracked quantities, records the current number
 * from a root attribute, the name of a database property, and a sorted table of upgrade scripts
 * keyed by version code. CLibUpgradeInfoFile builds five UpgradeInfoElement descriptors, loads the
 * file and initializes each one from the document element. The EUpgradeInfo indexer maps directly
 * to array position, so the enum order must match the array order. Version strings become integer
 * codes by multiplying by 100 and rounding. ActualScripts finds the database's current code among
 * the script keys and returns that script and every later one, skipping blank entries.
 */
using FLib;
using NExtensions;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Linq;


namespace CADLibKernel
{
    public class UpgradeInfoElement
    {
        internal Str NumberAttribute;
        internal Str DbInfoPropertyAttribute;
        internal Str ScriptNameElement;

        public Str CurrentNumberString;
        public int CurrentNumber;
        public Str DbInfoProperty;
        public readonly SortedList<int, string> Scripts = new SortedList<int, string>();

        public void Initialize(XmlElement root, Func<string, int> GetVersionCode)
        {
            if (!NumberAttribute.IsEmptyOrWhiteSpace)
                CurrentNumberString = (Str)root.GetAttribute(NumberAttribute);
            // This runs even when no attribute name is configured; a value that does not parse as
            // a number yields code 0.
            CurrentNumber = GetVersionCode((string)CurrentNumberString);
            if (!DbInfoPropertyAttribute.IsEmptyOrWhiteSpace)
                DbInfoProperty = (Str)root.GetAttribute(DbInfoPropertyAttribute);
            if (!ScriptNameElement.IsEmptyOrWhiteSpace)
            {
                var iterator = 1;
                // GetElementsByTagName matches descendants at any depth, not just direct children
                // of the root.
                foreach (XmlElement node in root.GetElementsByTagName(ScriptNameElement))
                {
                    var strVersion = node.GetAttribute("version");
                    if (!string.IsNullOrWhiteSpace(strVersion))
                    {
                        var nVersionCode = GetVersionCode(strVersion);
                        // When two elements share a version code, the first script is kept and
                        // later ones are ignored.
                        if (!Scripts.ContainsKey(nVersionCode))
                            Scripts.Add(nVersionCode, node.GetAttribute("script"));
                    }
                    else  //for backward compatibility 
                        // Now we have to set version for upgrade in the script, but in the 14.2 and versions below  we used the sequential number of the script
                        Scripts.Add(iterator, node.GetAttribute("script"));
                    // The counter advances for every matched element, versioned or not, so an
                    // unversioned script is keyed by its position. A key that collides with an
                    // existing one makes Add throw.
                    iterator++;
                }
            }
        }
    }

    public class CLibUpgradeInfoFile
    {
        private UpgradeInfoElement[] elements;
        public CLibUpgradeInfoFile(string strScriptPath)
        {
            // The last two descriptors name only a number attribute, so they carry no property
            // name and no scripts.
            elements =
                new[]
                    {
                        new UpgradeInfoElement
                            {
                                NumberAttribute = "currentVersion",
                                DbInfoPropertyAttribute = "versionProperty",
                                ScriptNameElement = "upgrade",
                            },

                        new UpgradeInfoElement
                            {
                                NumberAttribute = "currentRevision",
                                DbInfoPropertyAttribute = "revisionProperty",
                                ScriptNameElement = "revision"
                            },

                        new UpgradeInfoElement
                            {
                                NumberAttribute = "currentSessionAPIRevision",
                                DbInfoPropertyAttribute = "sessionAPIRevisionProperty",
                                ScriptNameElement = "sessionAPIRevision"
                            },

                        new UpgradeInfoElement
                            {
                                NumberAttribute = "minimumVersion"
                            },

                        new UpgradeInfoElement
                            {
                                NumberAttribute = "minimumRevision"
                            },
                    };
            var xFile = new XmlDocument();
            xFile.Load(strScriptPath);
            elements.Iter(e => e.Initialize(xFile.DocumentElement, GetVersionCode));
        }

        public UpgradeInfoElement this[EUpgradeInfo index]
        {
            get { return elements[(int)index]; }
        }

        /// <summary>
        /// Uses en-US rules, so the dot is the decimal separator. For example, "14.2" gives 1420
        /// and "14.25" gives 1425; an unparsable string gives 0.
        /// </summary>
        public static int GetVersionCode(string strV)
        {
            var cultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

            double dVersion;
            return double.TryParse(strV, System.Globalization.NumberStyles.Float, cultureInfo, out dVersion)
                        ? (int)Math.Round(dVersion * 100)
                        : 0;
        }

        public int ScriptsCount(EUpgradeInfo upgradeInfo)
        {
            return this[upgradeInfo].Scripts.Count;
        }

        public int GetFirstScript(EUpgradeInfo upgradeInfo, int nCurrentVerCode)
        {
            int firstScript;
            try
            {
                // IndexOfKey returns -1 for an absent key; the catch also turns an out-of-range
                // enum index into -1.
                firstScript = this[upgradeInfo].Scripts.IndexOfKey(nCurrentVerCode);
            }
            catch (Exception)
            {

                firstScript = -1;
            }
            // Throws when the current code is not a script key; the localized message blames a
            // newer database or an incomplete control file.
            if (firstScript < 0)
                throw new Exception(Common.Lang.Get("BAZA", "База имеет более позднюю версию чем приложение или неполная информация в файле контроля версий."));
            return firstScript;
        }

        public string GetScript(EUpgradeInfo upgradeInfo, int nScript)
        {
            // nScript is a position in key order, not a version code.
            return this[upgradeInfo].Scripts.Values[nScript];
        }

        public IEnumerable<string> ActualScripts(EUpgradeInfo upgradeInfo, int nCurrentVerCode)
        {
            var firstScript = GetFirstScript(upgradeInfo, nCurrentVerCode);
            // GetFirstScript runs eagerly, so a missing version throws at the call rather than
            // during enumeration. For example, keys 1410, 1420 and 1430 with a current code of
            // 1420 give positions 1 and 2, which are the scripts for 1420 and 1430.
            return Enumerable.Range(firstScript, ScriptsCount(upgradeInfo) - firstScript)
                                .Select(n => GetScript(upgradeInfo, n))
                                .Where(s => s != null && !string.IsNullOrWhiteSpace(s));
        }

    }
}
