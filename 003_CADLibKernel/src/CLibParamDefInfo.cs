/*
 * Holds one library parameter definition. It can be built empty, from a ParamDef structure, from a
 * positional data reader row or from a dynamic row object. Definitions are compared either by
 * every stored field plus their category lists, or through EqByName by name alone, ignoring case.
 * The reader and dynamic constructors leave categories null, and UpdateExtendedData fills them
 * later by querying the category tables for midParamDef, so it must run after that id is set.
 * MakeCorrectName rewrites a name into a restricted character set and length, and AddParamDef and
 * AddParamDefIfNotExists append new definitions with one category to a list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using CoSql;
using LightweightDataAccess;
using System.Data.Common;
using System.Data;
using NLog;
using System.Windows.Forms;
namespace CADLibKernel
{
    public class CLibParamDefInfo
    {
        /// <summary>
        /// Compares definitions by name only, ignoring case under the current culture. A null
        /// argument or a null name on either side never counts as equal. The hash comes from the
        /// upper-cased name, so names that differ only in case hash alike.
        /// </summary>
        public class EqByName : IEqualityComparer<CLibParamDefInfo>
        {
            #region IEqualityComparer<CLibParamDefInfo> Members

            public bool Equals(CLibParamDefInfo x, CLibParamDefInfo y)
            {
                return x != null && y != null && x.mstrName != null && y.mstrName != null && x.mstrName.Equals(y.mstrName, StringComparison.CurrentCultureIgnoreCase);
            }

            public int GetHashCode(CLibParamDefInfo obj)
            {
                return obj.mstrName.ToUpper().GetHashCode();
            }

            #endregion
        }

        public int midParamDef;
        public int midType;
        public int midParamTable;
        public string mstrParamTable;
        public string mstrName;
        public string mstrCaption;
        public int mnSize;
        public bool mbReadonly;
        public string mstrDefaultValue;
        public string mstrDefaultValueComment;
        public bool mbCatHidden;
        public bool mbCatReadOnly;
        public int midDependency;
        public int midMeasureUnitBase;
        public int midMeasureUnit;
        public int mnAccuracy;
        public int mnValueType;

        //Информация о категориях, в которые входит параметр
        public List<CLibParamCategoryInfo> mCategories;

        /// <summary>
        /// Null and objects of other types give false. Otherwise IsEqual decides, so this can also
        /// throw for a definition of type 15.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CLibParamDefInfo && IsEqual((CLibParamDefInfo)obj);
        }
        /// <summary>
        /// Returns true and rewrites strName only when a transliteration, character replacement
        /// or shortening happened.
        /// </summary>
        public static bool MakeCorrectName(ref string strName)
        {
            bool bFix = false;
            StringBuilder sb = new StringBuilder(strName);
            // Both transliteration passes work on the same builder, ISO first and then Greek, and
            // a change reported by either one sets bFix.
            bFix = Transliteration.Front(sb, Transliteration.TransliterationType.ISO);
            bFix |= Transliteration.Front(sb, Transliteration.TransliterationType.Greek);
            for (int i = 0; i < sb.Length; i++)
            {
                char ch = sb[i];
                // Control characters below 32, anything above 'z' (which includes the remaining
                // non-ASCII letters and '~'), and the listed punctuation including space all
                // become '_'. For example, "a b.c" becomes "a_b_c".
                if (ch < 32 || ch > 'z' || "'\"@$&*()[]{}.,:;?/\\<>| ".IndexOf(ch) >= 0)
                {
                    bFix = true;
                    sb[i] = '_';
                }
            }
            // Names longer than 255 keep their first three characters and their tail, with '_'
            // between. For 300 characters, 50 are removed from index 3, leaving 250, and the
            // inserted '_' makes 251. The cut also sets bFix.
            if (sb.Length > 255)
            {
                bFix = true;
                sb.Remove(3, sb.Length - 250);
                sb.Insert(3, "_");
            }
            // The caller's string is replaced only when something changed, so a name that is
            // already valid keeps its original instance.
            if (bFix)
                strName = sb.ToString();
            return bFix;
        }

        public override string ToString()
        {
            return mstrName.ToUpper();
        }


        public override int GetHashCode()
        {
            // The hash is case-sensitive and uses only the name. Definitions equal under IsEqual
            // have exactly the same name and therefore the same hash.
            return mstrName.GetHashCode();
        }

        /// <summary>
        /// Size and accuracy default to -1 and value type to 1, and categories stay null until they
        /// are assigned or loaded.
        /// </summary>
        public CLibParamDefInfo()
        {
            midParamDef = 0;
            midType = 0;
            midParamTable = 0;
            mstrName = "";
            mstrCaption = "";
            mnSize = -1;
            mbReadonly = false;
            mbCatHidden = false;
            mbCatReadOnly = false;
            midDependency = 0;
            mstrDefaultValue = "";
            mstrDefaultValueComment = "";
            mCategories = null;
            midMeasureUnitBase = 0;
            midMeasureUnit = 0;
            mnAccuracy = -1;
            mnValueType = 1;
        }

        /// <summary>
        /// Конструктор на основе соответствующей структуры ParamDef.
        /// </summary>
        public CLibParamDefInfo(ParamDef def)
        {
            // A ParamDef carries no database ids, so they start at 0. The category list is always
            // created, even when empty, which makes IsEqual compare it item by item.
            midParamDef = 0;
            midType = def.type;
            midParamTable = 0;
            mstrName = def.name;
            mstrCaption = def.caption ?? string.Empty;
            mnSize = def.size;
            mbReadonly = def.isReadonly;
            mbCatHidden = false;
            mbCatReadOnly = false;
            midDependency = 0;
            mstrDefaultValue = def.defaultValue;
            mstrDefaultValueComment = def.defaultComment;
            midMeasureUnitBase = 0;
            midMeasureUnit = 0;
            mnAccuracy = def.precision;
            mnValueType = def.valueType;

            mCategories = new List<CLibParamCategoryInfo>();
            foreach (ParamDefCategory category in def.Categories)
            {
                mCategories.Add(new CLibParamCategoryInfo(category));
            }
        }

        /// <summary>
        /// Reads columns by position: 0 id, 1 type, 2 name, 3 caption, 4 table id, 5 size, 6
        /// read-only as a 16-bit value, 7 and 8 default value and its comment, 9 category
        /// read-only, 10 category hidden, 11 dependency. A null type becomes 1 and a null size
        /// becomes 0. Measure units, accuracy and value type are not read and get fixed defaults.
        /// </summary>
        public CLibParamDefInfo(System.Data.Common.DbDataReader reader)
        {
            mCategories = null;

            midParamDef = reader.GetInt32(0);
            if (reader.IsDBNull(1))
                midType = 1;
            else
                midType = reader.GetInt32(1);
            mstrName = reader.GetString(2);
            mstrCaption = reader.GetString(3);
            if (reader.IsDBNull(4))
                midParamTable = 0;
            else
                midParamTable = reader.GetInt32(4);
            if (reader.IsDBNull(5))
                mnSize = 0;
            else
                mnSize = reader.GetInt32(5);
            mbReadonly = (reader.GetInt16(6) != 0);
            mstrDefaultValue = reader.GetString(7);
            mstrDefaultValueComment = reader.GetString(8);
            mbCatReadOnly = (reader.GetInt32(9) != 0);
            mbCatHidden = (reader.GetInt32(10) != 0);
            midDependency = reader.IsDBNull(11) ? 0 : reader.GetInt32(11);
            midMeasureUnitBase = 0;
            midMeasureUnit = 0;
            mnAccuracy = -1;
            mnValueType = 1;
            // The check runs after every field is assigned, so a row of type 15 aborts
            // construction with an exception.
            if (midType == 15) // указатель на другую систему классификации
                throw new Exception("FAIL!");
        }
        /// <summary>
        /// Reads named members of a dynamic row. Nullable members fall back to type 1 and to 0 for
        /// table, size, dependency and both units. When bFromParamDefsVW is false, the &amp;&amp;
        /// short-circuits, so IsGrpReadOnly and IsGrpHidden are never read and both flags stay
        /// false.
        /// </summary>
        public CLibParamDefInfo(dynamic paramDef, bool bFromParamDefsVW)
        {
            mCategories = null;

            midParamDef = paramDef.idParamDef;
            midType = paramDef.idType ?? 1;
            mstrName = paramDef.Name;
            mstrCaption = paramDef.Caption;
            midParamTable = paramDef.idParamTable ?? 0;
            mnSize = paramDef.Size ?? 0;
            mbReadonly = (paramDef.Readonly != 0);
            mstrDefaultValue = paramDef.DefaultValue;
            mstrDefaultValueComment = paramDef.DefaultValueComment;
            mbCatReadOnly = bFromParamDefsVW && (paramDef.IsGrpReadOnly != 0);
            mbCatHidden = bFromParamDefsVW && (paramDef.IsGrpHidden != 0);
            midDependency = paramDef.idDependency ?? 0;
            midMeasureUnitBase = paramDef.idMeasureUnitBase ?? 0;
            midMeasureUnit = paramDef.idMeasureUnit ?? 0;
            mnAccuracy = paramDef.Accuracy;
            mnValueType = paramDef.ValueType;
            if (midType == 15) // указатель на другую систему классификации
                throw new Exception("FAIL!");
        }

        public bool IsEqual(CLibParamDefInfo param)
        {
            if (midType == 15) // указатель на другую систему классификации
                throw new Exception("FAIL!");

            // Every field must match except midParamDef, midParamTable and the two category flags.
            // The string fields use ordinal, case-sensitive comparison.
            if (midType == param.midType && mstrName == param.mstrName
                    && mstrCaption == param.mstrCaption
                    && mnSize == param.mnSize && mbReadonly == param.mbReadonly
                    && mstrDefaultValue == param.mstrDefaultValue
                    && mstrDefaultValueComment == param.mstrDefaultValueComment
                    && midDependency == param.midDependency
                    && midMeasureUnitBase == param.midMeasureUnitBase
                    && midMeasureUnit == param.midMeasureUnit
                    && mnAccuracy == param.mnAccuracy
                    && mnValueType == param.mnValueType
                )
            {
                // A null category list counts as equal to an empty one: null against an empty list
                // passes, while null against a list of three categories fails.
                if (mCategories == null)
                {
                    if (param.mCategories != null && param.mCategories.Count != 0)
                        return false;
                }
                else if (param.mCategories == null)
                {
                    if (mCategories != null && mCategories.Count != 0)
                        return false;
                }
                else if (param.mCategories != null && mCategories != null)
                {
                    // Lists are compared in order, on name and parameter order only, so the same
                    // categories in a different order are unequal.
                    if (mCategories.Count != param.mCategories.Count)
                        return false;

                    for (int i = 0, icount = mCategories.Count; i < icount; i++)
                    {
                        CLibParamCategoryInfo category1 = mCategories[i];
                        CLibParamCategoryInfo category2 = param.mCategories[i];

                        if (category1.mstrName != category2.mstrName
                            || category1.idParamOrder != category2.idParamOrder)
                            return false;
                    }
                }

                return true;
            }
            return false;
        }
        internal void UpdateExtendedData(CADLibraryBase lib)
        {
            // Параметр участствует в категориях
            mCategories = new List<CLibParamCategoryInfo>();

            // Replaces any existing category list. The query joins ParamCategory with
            // ParamCategories through idParamCategory, keeps the rows for this midParamDef and
            // orders them by name. Each row becomes a CLibParamCategoryInfo holding the category
            // name and order and this parameter's order within that category.
            using (var l = lib.CurrentDbContext.Table<CLibParamCategoryInfo>
                (
                (dynamic pc, dynamic pcs) =>
                {
                    CLibParamCategoryInfo result = new CLibParamCategoryInfo();
                    result.mstrName = pc.Name;
                    result.idCategoryOrder = pc.CategoryOrder;
                    result.idParamOrder = pcs.ParamOrder;
                    return result;
                }
                )
                .ParamCategory()
                .OrderBy(Name: true)
                .idParamCategory
                .idParamCategory
                .ParamCategories()
                .Where(idParamDef: midParamDef)
                .Go()
            )
            mCategories.AddRange(Enumerable.Cast<CLibParamCategoryInfo>(l));
        }
        // добавление параметра в массив если такого не было раньше.
        // Дубликатом считается параметр с тем же именем без учёта регистра
        public static bool AddParamDefIfNotExists(List<CLibParamDefInfo> paramDefs, string strParamDefName, string strCaption,
                int nType, bool bReadonly, string strCategory)
        {
            // Uses the same case-insensitive name test as EqByName. The return value tells the
            // caller whether a definition was appended.
            bool bNotExist = !paramDefs.Any(p => p.mstrName.Equals(strParamDefName, StringComparison.CurrentCultureIgnoreCase));
            if (bNotExist)
                AddParamDef(paramDefs, strParamDefName, strCaption, nType, bReadonly, strCategory);

            return bNotExist;
        }

        public static void AddParamDef(List<CLibParamDefInfo> paramDefs, string strParamDefName, string strCaption,
                int nType, bool bReadonly, string strCategory)
        {
            // Starts from the default constructor, so ids stay 0, accuracy stays -1 and value type
            // stays 1. Only the given fields and a single category built from strCategory are set.
            CLibParamDefInfo pdefinfo = new CLibParamDefInfo();
            pdefinfo.mCategories = new List<CLibParamCategoryInfo>();
            pdefinfo.midType = nType;
            pdefinfo.mstrName = strParamDefName;
            pdefinfo.mstrCaption = strCaption;
            pdefinfo.mnSize = -1;
            pdefinfo.mbReadonly = bReadonly;
            pdefinfo.mstrDefaultValue = "";
            pdefinfo.mstrDefaultValueComment = "";
            pdefinfo.mCategories.Add(new CLibParamCategoryInfo(strCategory));

            // No duplicate check is made here; AddParamDefIfNotExists does that check before
            // calling this method.
            paramDefs.Add(pdefinfo);
        }
    }
}
