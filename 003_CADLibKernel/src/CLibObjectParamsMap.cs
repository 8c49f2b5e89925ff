/*
 * Holds the parameter values of one library object, grouped by database table name into an
 * extended-parameter map and a data-parameter map, plus an index keyed by the upper-cased
 * parameter name. AddParameter must register a name before SetValue can assign to it, because
 * SetValue reads the index directly. Each item converts an assigned value by its type code, so
 * integer and real entries turn an empty string into DBNull. The name SYS_OBJECT_NAME is never
 * indexed; it only sets the object name and the name-changed flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CADLibKernel.Models;
using ModelStudio.Graphics3D;
using Common;

namespace CADLibKernel
{
    #region *** Класс CLibObjectParams представляет описание параметров библиотечного объекта  ***
    public class CLibObjectParamsMap
    {
        public class CLibParamsMapItem
        {
            public string mParamName = "";
            public string mParamDefName = "";
            /// <summary> Идентификатор таблицы в БД </summary>
            public int mIdTable;
            /// <summary> Идентификатор параметра в библиотеке </summary>
            public int mIdParamDef;
            private int mIdType;
            private Object mValue;
            public string Comment;

            public CLibParamsMapItem()
            {}

            /// <summary>  Тип параметра (1-строковый/2-целочисленный/3-вещественный) </summary>
            public int IdType
            {
                get { return mIdType; }
                set { mIdType = value; }
            }

            public Object Value
            {
                get { return mValue; }

                set
                {
                    if (value == null) { mValue = value; return; }
                    // Conversion depends on IdType, so IdType must be set before Value. For
                    // example, with the Real type, "1 234,5" passes through ToDbl and is stored as
                    // 1234.5, while any type not matched here is stored as its ToString().
                    switch (IdType)
                    {
                    case (int) CLTypeConstants.Integer:
                        // An empty string becomes DBNull. Otherwise spaces are stripped first, so
                        // "1 000" gives 1000, and a non-numeric string throws from
                        // Convert.ToInt32.
                        if (value is string && value.ToString().Length == 0)
                            mValue = DBNull.Value;
                        else
                            mValue = Convert.ToInt32(value.ToString().Replace(" ", ""));
                        break;
                    case (int) CLTypeConstants.Real:
                        if (value is string && value.ToString().Length == 0)
                            mValue = DBNull.Value;
                        else
                            mValue = value is string ? ToDbl(value) : Convert.ToDouble(value);
                        break;
                    default:
                        mValue = value.ToString();
                        break;
                    }
                }
            }

            private double ToDbl(Object v)
            {
                if (v is string)
                {
                    // Commas become dots and then en-US rules apply, so "1,000" is read as 1.0,
                    // not one thousand.
                    var strV = v.ToString().Replace(',', '.').Replace(" ", "");
                    var cultureInfo = CultureInfo.CreateSpecificCulture("en-US");
                    double retVal;
                    if (double.TryParse(strV, NumberStyles.Float, cultureInfo, out retVal))
                        return retVal;
                    // The exception message is localized and names the parameter definition whose
                    // value failed to parse.
                    throw new Exception(string.Format(Lang.Get("NEVOZMOZHNO", "Невозможно конвертировать в действительное число значение '{0}' для параметра {1}."), strV, mParamDefName));
                }
                return Convert.ToDouble(v);
            }
        }
        public Dictionary<string, List<CLibParamsMapItem>> mExtendedParams;
        public Dictionary<string, List<CLibParamsMapItem>> mDataParams;
        public bool mbNameChanged;
        public string mstrName;
        protected Dictionary<string, CLibParamsMapItem> mParamsIndex;

        public int ParamsCount {get { return mParamsIndex.Count; }}
        public CLibObjectParamsMap()
        {
            mExtendedParams = new Dictionary<string,List<CLibParamsMapItem>>();
            mDataParams = new Dictionary<string,List<CLibParamsMapItem>>();
            mParamsIndex = new Dictionary<string, CLibParamsMapItem>();
        }

        public void SetValue(string strParamName, Object value, string comment)
        {
            // This comparison ignores case, whereas AddParameter matches SYS_OBJECT_NAME only in
            // upper case.
            if (strParamName.ToUpper() == "SYS_OBJECT_NAME")
            {
                mbNameChanged = true;
                mstrName = value.ToString();
                return;
            }
            // The index lookup throws KeyNotFoundException if the name was not first registered
            // through AddParameter.
            var item = mParamsIndex[strParamName.ToUpper()];
            item.Value = value;
            item.Comment = comment;
        }

        public void ResetValues()
        {
            foreach (var item in mParamsIndex.Values)
            {
                // Null goes through the setter's early return, so every item is cleared whatever
                // its type.
                item.Value = null;
            }
            mstrName = "";
            mbNameChanged = false;
        }

        /// <summary>
        /// Returns true when the name is already indexed or is the system name. Returns false when
        /// the library yields no definition or yields a SystemParameter.
        /// </summary>
        public bool AddParameter(string strParamName, string strParamCaption, CADLibraryBase lib)
        {

            if (strParamName == "SYS_OBJECT_NAME")
            {
                mbNameChanged = true;
                mstrName = strParamName;
                return true;
            }
            if (mParamsIndex.ContainsKey(strParamName.ToUpper()))
                return true;

            //Дописываем в библиотеку описание отсутствующего параметра
            var param = lib.GetParamValuesTable(false, strParamName, false);
            // If the library has no definition, a string-typed one with an empty category list is
            // created, and the lookup is run again.
            if (param == null)
            {
                CLibParamDefInfo paramDefInfo = new CLibParamDefInfo();
                paramDefInfo.mstrName = strParamName;
                paramDefInfo.mstrCaption = strParamCaption;
                paramDefInfo.midType = (int)CLTypeConstants.String;
                paramDefInfo.mCategories = new List<CLibParamCategoryInfo>();
                lib.CreateParamDef(paramDefInfo);
                param = lib.GetParamValuesTable(false, strParamName, false);
            }
            if (param == null || param is SystemParameter)
                return false;

            // Extended parameters and data parameters are kept apart, each grouped by the table
            // that stores them.
            var map = param is ExtendedParameter ? mExtendedParams : mDataParams;
            List<CLibParamsMapItem> l;
            if (map.ContainsKey(param.TableName))
                l = map[param.TableName];
            else
                map.Add(param.TableName, l = new List<CLibParamsMapItem>());
            // The same item instance goes into the table list and the index, so a value set
            // through SetValue is visible in the grouped maps.
            var item = param.MakeParameterMapItem();
            l.Add(item);
            mParamsIndex.Add(strParamName.ToUpper(), item);
            return true;
        }

    }
    #endregion //Класс CLibObjectParams
}
