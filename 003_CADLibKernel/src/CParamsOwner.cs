/*
 * Keeps an ordered list of named string parameters and provides typed read, write, copy, merge and
 * compare operations over it. Doubles and ints are written and read with the invariant culture,
 * and vectors go through CSVectorD3's full-string form and TryParse. Lookups are linear searches
 * by exact name that return the first match, and most setters update that entry in place or append
 * a new one at the end. Copy and merge routines walk another owner by index through GetParamsCount
 * and GetParameter, and both comparison methods match entries position by position, so list order
 * affects equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Globalization;
using ModelStudio.Graphics3D;

namespace CADLibKernel
{
    #region CParamsOwner
    public class CParamsOwner
    {
        /// <summary>
        /// Tells SetParameters how to treat a source parameter whose value fails
        /// string.IsNullOrEmpty, so an empty string is handled exactly like null.
        /// </summary>
        public enum eNullParamsPolicy
        {
            nppIgnore,    // не создавать параметр, значение которого NULL
            nppSet,       // создавать параметр и присваивать ему значение NULL
            nppSetExisting// присваивать NULL значение только тем параметрам, которые уже есть в объекте            
        }

        /// <summary>
        /// Insertion order is kept and matters for index access and comparison. Name uniqueness is
        /// not enforced everywhere: AddParameter(CSParameter), AddNewParameter and CopyParamsFrom
        /// append without a check, and name lookups then see only the first entry with that name.
        /// </summary>
        protected List<CSParameter> m_parameters = new List<CSParameter>();
        /// <summary>
        /// Returns the live list itself, so edits made through it skip every rule in this class.
        /// </summary>
        public List<CSParameter> Parameters { get { return m_parameters; } }

        /// <summary>
        /// Добавляет новую пару в список. Если уже существует пара с таким именем, то параметры добавляться не будут
        /// и тек.параметр возвращается в качестве результата
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public CSParameter AddParameter(string strName, string strValue, string strCaption, string strComment)
        {
            // The name check runs before anything is built, so an existing entry comes back with
            // its value, caption and comment unchanged, even if the arguments differ.
            CSParameter param = GetParameter(strName);
            if (param != null)
                return param;

            param = new CSParameter(strName, strValue, strCaption);
            param.Comment = strComment;
            m_parameters.Add(param);
            return param;
        }
        public void AddParameter(CSParameter param) 
        {
            // Appends the given instance with no name check, unlike the string overload above.
            m_parameters.Add(param);
        }

        /// <summary>
        /// Удаляет указанную пару из списка параметров
        /// </summary>
        /// <param name="strName">Имя (ключ) параметра для удаления</param>
        public void RemoveParameter(string strName)
        {
            // Removes only the first entry with this exact name; an unknown name leaves the list
            // unchanged.
            m_parameters.Remove(m_parameters.Find(param => param.Name == strName));
        }

        public void RemoveParameter(int nParam)
        {
            // An index outside 0..Count-1 makes List.RemoveAt throw ArgumentOutOfRangeException.
            m_parameters.RemoveAt(nParam);
        }

        /// <summary>
        /// Устанавливает значение для указанного параметра. Если такого еще нет, то он добавляется
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="strValue"></param>
        public void SetParameter(string strName, string strValue, string strCaption = "",string strComment="")
        {
            // On an existing entry the caption and comment are overwritten too, so calling with
            // the defaults resets both to empty strings; a missing name goes to AddParameter.
            CSParameter param = m_parameters.Find(parm => parm.Name == strName);
            if (param == null)
                AddParameter(strName, strValue,strCaption,strComment);
            else
            {
                param.Value = strValue;
                param.Caption = strCaption;
                param.Comment = strComment;
            }
        }

        public void SetParameter(string strName, double fValue, string strCaption = "",string strComment="")
        {
            // Invariant formatting keeps the decimal point, so 0.5 is stored as "0.5" under any
            // locale and the double GetParameterValue/GetValue read it back.
            string strParamValue = fValue.ToString(CultureInfo.InvariantCulture);
            CSParameter param = m_parameters.Find(parm => parm.Name == strName);
            if (param == null)
                AddParameter(strName, strParamValue, strCaption,strComment);
            else
            {
                param.Value = strParamValue;
                param.Caption = strCaption;
                param.Comment = strComment;
            }
        }

        public void SetParameter(string strName, int nValue, string strCaption="",string strComment = "")
        {
            string strParamValue = nValue.ToString(CultureInfo.InvariantCulture);
            CSParameter param = m_parameters.Find(parm => parm.Name == strName);
            if (param == null)
                AddParameter(strName, strParamValue, strCaption,strComment);
            else
            {
                param.Value = strParamValue;
                param.Caption = strCaption;
                param.Comment = strComment;
            }
        }

        public void SetParameter(string strName, Guid guid, string strCaption="",string strComment="")
        {
            // Guid.ToString uses the hyphenated "D" form, which Guid.Parse in GetValue accepts.
            string strParamValue = guid.ToString();
            CSParameter param = m_parameters.Find(parm => parm.Name == strName);
            if (param == null)
                AddParameter(strName, strParamValue, strCaption,strComment);
            else
            {
                param.Value = strParamValue;
                param.Caption = strCaption;
                param.Comment = strComment;
            }
        }

        public void SetParameter(string strName, CSVectorD3 vt, string strCaption="",string strComment="")
        {
            // Routed through the string overload, so the same update-or-append rules and
            // caption/comment reset apply.
            SetParameter(strName, vt.ToFullString(), strCaption,strComment);
        }

        /// <summary>
        /// Значения из owner копируются в этот объект.
        /// Если в owner значение какого-либо параметра отсутствует, то он (пара) в установленном порядке будет скопирован как NULL
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="bIgnoreNulls"></param>
        public void SetParameters(CParamsOwner owner, eNullParamsPolicy bIgnoreNulls = eNullParamsPolicy.nppIgnore)
        {
            // Example: source {A:"", B:"5"}, this owner {A:"x"}. nppIgnore skips A and sets B;
            // nppSetExisting also sets A to ""; nppSet has no case in the switch, so it falls
            // through and writes empty values whether or not they exist here.
            int nCount = owner.GetParamsCount();
            for (int i = 0; i < nCount; i++)
            {
                CSParameter param = owner.GetParameter(i);
                if (string.IsNullOrEmpty(param.Value))
                {
                    switch (bIgnoreNulls)
                    {
                        case eNullParamsPolicy.nppIgnore:
                            continue;

                        case eNullParamsPolicy.nppSetExisting:
                            if (GetParameter(param.Name) == null)
                                continue;
                            break;
                    }                    
                }
                // Uses SetParameter, so existing entries here also take the source caption and
                // comment.
                SetParameter(param.Name, param.Value, param.Caption, param.Comment);
            }
        }

        public void ApplyParameters(CParamsOwner ParamsOwner)
        {
            int nCount = ParamsOwner.GetParamsCount();
            for (int i = 0; i < nCount; i++)
                ApplyParameter(ParamsOwner.GetParameter(i));
        }

        public virtual void ApplyParameter(CSParameter param)
        {
            // Virtual so a derived class can intercept each parameter that ApplyParameters passes
            // in; the base version updates the existing entry's value, caption and comment or
            // appends a new one.
            if (m_parameters.Exists(parm => parm.Name == param.Name))
                SetParameter(param.Name, param.Value, param.Caption, param.Comment);
            else
                AddParameter(param.Name, param.Value, param.Caption, param.Comment);
        }

        /// <summary>
        /// An entry that exists returns its value even when empty; the default is used only when
        /// the name is absent.
        /// </summary>
        public string GetParameterValue(string strParamName, string strDefault = "")
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            if (param != null)
                return param.Value;
            return strDefault;
        }
        public double GetParameterValue(string strParamName, double fDefault)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            // The default covers only an absent name: a present value that does not parse throws a
            // FormatException, and a null value gives 0.
            if (param != null)
                return Convert.ToDouble(param.Value, CultureInfo.InvariantCulture);
            return fDefault;
        }
        public int GetParameterValue(string strParamName, int nDefault)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            if (param != null)
                return Convert.ToInt32(param.Value, CultureInfo.InvariantCulture);
            return nDefault;
        }
        public CSVectorD3 GetParameterValue(string strParamName, CSVectorD3 vtDefault)
        {
            CSVectorD3 vt;
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            // Unlike the double and int overloads, this returns the default both when the name is
            // absent and when TryParse fails.
            if (param != null && CSVectorD3.TryParse(param.Value, out vt))
                return vt;
            return vtDefault;
        }

        /// <summary>
        /// Each GetValue overload leaves the destination untouched and returns false when the name
        /// is absent, so the caller's prior value acts as the default; a present but malformed
        /// value throws instead.
        /// </summary>
        public bool GetValue(string strParamName, ref string strDest)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            if (param != null)
            {
                strDest = param.Value;
                return true;
            }
            return false;
        }
        public bool GetValue(string strParamName, ref int nDest)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            if (param != null)
            {
                nDest = Convert.ToInt32(param.Value, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }
        public bool GetValue(string strParamName, ref bool bDest)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            if (param != null)
            {
                // Convert.ToBoolean accepts "True" and "False" in any letter case and throws on
                // other text.
                bDest = Convert.ToBoolean(param.Value, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }
        public bool GetValue(string strParamName, ref double fDest)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            if (param != null)
            {
                fDest = Convert.ToDouble(param.Value, CultureInfo.InvariantCulture);
                return true;
            }
            return false;
        }
        /// <summary>
        /// When the name is absent the &amp;&amp; short-circuits and vtDest keeps its value;
        /// otherwise vtDest is whatever TryParse wrote.
        /// </summary>
        private bool GetValue(string strParamName, ref CSVectorD3 vtDest)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            return (param != null && CSVectorD3.TryParse(param.Value, out vtDest));
        }
        public bool GetValue(string strParamName, ref Guid uidDest)
        {
            CSParameter param = m_parameters.Find(parm => parm.Name == strParamName);
            if (param != null)
            {
                // Guid.Parse throws on a null or malformed value.
                uidDest = Guid.Parse(param.Value);
                return true;
            }
            return false;
        }

        public CSParameter GetParameter(string strName)
        {
            return m_parameters.Find(param => param.Name == strName);
        }

        public CSParameter GetParameter(int nParam)
        {
            // ElementAt on a List uses its indexer, so an out-of-range index throws.
            return m_parameters.ElementAt(nParam);
        }

        public void DeleteAllParams()
        {
            m_parameters.Clear();
        }

        /// <summary>
        /// копирует все настройки из указанного CParamsOwner
        /// </summary>
        /// <param name="srcEl"></param>
        public void CopyParamsFrom(CParamsOwner srcEl)
        {
            // Guards self-copy: clearing first would otherwise empty the source before it is read.
            if (srcEl == this)
                return;
            if (m_parameters.Count > 0)
                DeleteAllParams();

            int nElementsCount = srcEl.GetParamsCount();
            if (nElementsCount>0)
            {
                for (int i = 0; i < nElementsCount; i++)
                    m_parameters.Add(new CSParameter(srcEl.GetParameter(i)));
            }
        }

        /// <summary>
        /// Получает список параметров из объекта-источника.
        /// При этом производится синхронизация полученных значений параметров и исходных значений
        /// </summary>
        /// <param name="pSrcEl"></param>
        /// <returns></returns>
        public void MergeParamsFrom(CParamsOwner pSrcEl, bool bMergeEmptyValues,bool bSrcValuePriority)
        {
            // Example: here X="1", Y=""; source X="2", Y="3", Z="". With bMergeEmptyValues=false
            // and bSrcValuePriority=true, X stays "1", Y becomes "3", Z is skipped. With true and
            // false, X becomes "2", Y "3" and Z is appended empty.
            int nParamsCount = pSrcEl.GetParamsCount();
            // перебираем все параметры из источника
            for (int i = 0; i < nParamsCount; i++)
            {
                CSParameter srcparam = pSrcEl.GetParameter(i);
                if (!bMergeEmptyValues && string.IsNullOrEmpty(srcparam.Value))
                    continue;

                CSParameter dstparam = GetParameter(srcparam.Name);
                // если у нас есть такой параметр, то просматриваем его для присвоения значения по приоритету
                if (dstparam != null)
                {
                    if (bSrcValuePriority)
                    {
                        // In this branch a value already set here wins; only an empty value here
                        // is filled, and only from a non-empty source value.
                        if (string.IsNullOrEmpty(dstparam.Value) && !string.IsNullOrEmpty(srcparam.Value))
                        {
                            dstparam.Value = srcparam.Value;
                            dstparam.Caption = srcparam.Caption;
                            dstparam.Comment = srcparam.Comment;
                        }
                    }
                    else
                    {
                        // In this branch the source overwrites unconditionally, including with an
                        // empty value when bMergeEmptyValues lets one through.
                        dstparam.Value = srcparam.Value;
                        dstparam.Caption = srcparam.Caption;
                        dstparam.Comment = srcparam.Comment;
                    }
                }
                else // у нас нет такого параметра, значит добавляем его к себе
                    AddParamCopy(srcparam, false);
            }
        }

        private void AddParamCopy(CSParameter src, bool bCheckName)
        {
            // With bCheckName set, an existing name makes this a no-op instead of adding a
            // duplicate.
            if (bCheckName && (GetParameter(src.Name) != null))
                return;
            CSParameter newparam = new CSParameter(src.Name, src.Value, src.Caption);
            newparam.Comment = src.Comment;
            m_parameters.Add(newparam);
        }

        /// <summary>
        /// Возвращает количество параметров
        /// </summary>
        /// <returns></returns>
        public int GetParamsCount()
        {
            return m_parameters.Count;
        }

        /// <summary>
        /// Сравнение двух объектов базового класса. По умолчанию сравнивает объекты по настройкам.
        /// </summary>
        /// <param name="el"></param>
        /// <returns></returns>
        public bool CompareParameters(CParamsOwner el)
        {
            // Compares names and values with case-sensitive ordinal equality, ignores caption and
            // comment, and treats the same entries in a different order as unequal.
            int query_params_count = m_parameters.Count;
            int destn_params_count = el.GetParamsCount();

            if (query_params_count != destn_params_count)
                return false;

            for (int i = 0; i < query_params_count; i++)
            {
                CSParameter thisparam = m_parameters[i];
                CSParameter dstparam = el.GetParameter(i);
                if (thisparam.Name != dstparam.Name)
                    return false;
                if (thisparam.Value != dstparam.Value)
                    return false;
            }
            return true;
        }

        #region Synchronize
        /// <summary>
        /// Синхронизирует параметры объекта. При этом осуществляется установка параметра объекта в соответствии
        /// с полученным значением и также при этом полученное значение обновляется
        /// </summary>
        /// <param name="strParamName"></param>
        /// <param name="strValue"></param>
        /// <returns></returns>
        public bool Synchronize(string strParamName, ref string strValue, string strCaption="", bool bParamPrefered = true)
        {
            // When bParamPrefered is set and the entry exists, the stored value flows out into
            // strValue; otherwise strValue is written in, resetting the comment to empty. This
            // overload returns true on every path.
            if (bParamPrefered)
            {
                CSParameter param = GetParameter(strParamName);
                if (param != null)
                {
                    strValue = param.Value;
                    return true;
                }
            }
            SetParameter(strParamName, strValue, strCaption);
            return true;
        }
        public bool Synchronize(string strParamName, ref long lValue, string strCaption="", bool bParamPrefered = true)
        {
            if (bParamPrefered)
            {
                CSParameter param = GetParameter(strParamName);
                if (param != null)
                {
                    try
                    {
                        // Convert.ToInt64 without a culture uses the current culture. On a parse
                        // failure, false is returned, and lValue and the stored value are left as
                        // they were.
                        lValue = Convert.ToInt64(param.Value);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            // lValue.ToString() also uses the current culture, unlike the double overload below.
            SetParameter(strParamName, lValue.ToString(), strCaption);
            return true;
        }

        public bool Synchronize(string strParamName, ref double fValue, string strCaption="", bool bParamPrefered = true)
        {
            if (bParamPrefered)
            {
                CSParameter param = GetParameter(strParamName);
                if (param != null)
                {
                    try
                    {
                        // Reads with the invariant culture, matching the invariant text written
                        // below and by the double SetParameter.
                        fValue = Convert.ToDouble(param.Value, CultureInfo.InvariantCulture);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            SetParameter(strParamName, fValue.ToString(CultureInfo.InvariantCulture), strCaption);
            return true;
        }
        #endregion

        /// <summary>
        /// Same effect as AddParameter(CSParameter): appends the instance with no name check.
        /// </summary>
        public void AddNewParameter(CSParameter param)
        {
            m_parameters.Add(param);
        }

        /// <summary>
        /// Like CompareParameters it compares position by position, but String.Compare with
        /// ignoreCase true makes "Width"/"WIDTH" and values "abc"/"ABC" match.
        /// </summary>
        public bool IsEqualParameters(CParamsOwner parms)
        {
            int nCount = m_parameters.Count;
            if (nCount != parms.GetParamsCount())
                return false;
            for (int i = 0; i < nCount; i++)
            {
                CSParameter srcpar = parms.GetParameter(i);
                if (String.Compare(srcpar.Name, m_parameters[i].Name, true) != 0)
                    return false;
                if (String.Compare(srcpar.Value, m_parameters[i].Value, true) != 0)
                    return false;
            }
            return true;
        }
    }
    #endregion
}
