/*
 * Keeps a cached dictionary of database info properties and writes changes through stored
 * procedures, optionally storing values as Base64 DES ciphertext. GetDbProperties fills the cache
 * from the DbInfo query only when it is empty, and the set and remove methods also touch the cache
 * after calling the database. Dependencies are checked by name, then created, updated, deleted or
 * linked to parameter definitions inside transactions. Parameter values are read through SQL
 * produced by the parameter-values table object for a definition. Most failures are caught, passed
 * to ReportError and turned into default results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Security.Cryptography;
using System.IO;
using LightweightDataAccess;
using SyleVik;
using NLog;
using FLib;

namespace CADLibKernel
{
    public partial class CADLibraryBase: IObjectTreeQuery
    {
        #region DB Properties List
        /// <summary>
        /// Loads lazily: the query runs only while the dictionary is empty, so bReload clears it to
        /// force a fresh read, and an empty DbInfo table means every call queries again. The query
        /// result replaces the field and matches keys case-insensitively, so "Version" and
        /// "VERSION" reach the same entry. Rows whose names differ only by case make ToDictionary
        /// throw, which lands in the catch. On any failure the current, possibly empty, dictionary
        /// is returned.
        /// </summary>
        public Dictionary<string, string> GetDbProperties(bool bReload = false)
        {
            if (m_dbProperties == null)
                m_dbProperties = new Dictionary<string, string>();
            if (bReload)
                m_dbProperties.Clear();
            // This if governs the whole try statement below, not just its first line.
            if(m_dbProperties.Count < 1)
            try
            {
                m_dbProperties = CurrentDbContext.QuerySet
                (
                    db=>db.DbInfo, 
                    row => new Tuple<string,string>((string)row.DBPROPERTY , (string)row.DBPROPValue), rows=>rows.ToDictionary( row => row.Item1, row => row.Item2, StringComparer.InvariantCultureIgnoreCase)
                );
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
            return m_dbProperties;
        }

        public void RemoveDbProperty(string strProp)
        {
            doTrans(txn=>SP().spClearDbInfo(key:strProp));
            // The ?. covers a cache that was never created; the next GetDbProperties call will
            // read from the database anyway.
            m_dbProperties?.Remove(strProp);
        }

        public void SetDbProperty(string strProp, string strValue)
        {
            // The cache is written only when doTrans reports success; if the cache was never
            // created, the next load picks the value up from the database.
            if (doTrans(txn => SP().spSetDbInfo(key: strProp, value:strValue)))
            {
                // Store in Map
                if (m_dbProperties != null)
                    m_dbProperties[strProp] = strValue;
            }
        }

        /// <summary>
        /// The key is the last 8 characters of strEnctKey as ASCII, which is the 8-byte DES key
        /// size. A key shorter than 8 characters makes Substring throw, which is reported and
        /// yields "". The text is encoded as UTF-8, encrypted with the fixed IV under the
        /// provider's default mode and padding, and returned as Base64.
        /// </summary>
        protected string Encrypt(string strText, string strEnctKey)
        {
            byte[] byKey, IV = { 223, 36, 84, 174, 250, 222, 35, 19 };

            try
            {
                byKey = System.Text.Encoding.ASCII.GetBytes(strEnctKey.Substring(strEnctKey.Length - 8, 8));
                var objDesProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
                using (MemoryStream objMS = new MemoryStream())
                {
                    var objCryptStream = new System.Security.Cryptography.CryptoStream(objMS, objDesProvider.CreateEncryptor(byKey, IV), CryptoStreamMode.Write);
                    byte[] byTextBuff = System.Text.Encoding.UTF8.GetBytes(strText);
                    objCryptStream.Write(byTextBuff, 0, byTextBuff.Length);
                    // Writes the padded final block; without it ToArray would return the
                    // ciphertext without its tail.
                    objCryptStream.FlushFinalBlock();
                    return Convert.ToBase64String(objMS.ToArray());
                }
            }
            catch (Exception e)
            {
                ReportError(e);
                return "";
            }
        }

        /// <summary>
        /// Mirrors Encrypt and must keep the same key derivation and IV to read what Encrypt wrote.
        /// Invalid Base64, a short key or a wrong key, which shows up as a padding error, is
        /// reported and returns "".
        /// </summary>
        protected string Decrypt(string strText, string strDectKey)
        {
            byte[] byKey, IV = { 223, 36, 84, 174, 250, 222, 35, 19 };
            try
            {
                {
                    byKey = System.Text.Encoding.ASCII.GetBytes(strDectKey.Substring(strDectKey.Length - 8, 8));
                    var objDEncProv = new System.Security.Cryptography.DESCryptoServiceProvider();
                    byte[] byEnc = Convert.FromBase64String(strText);
                    using (MemoryStream objMS = new MemoryStream())
                    {
                        var objCryptStream = new System.Security.Cryptography.CryptoStream(objMS, objDEncProv.CreateDecryptor(byKey, IV), CryptoStreamMode.Write);
                        objCryptStream.Write(byEnc, 0, byEnc.Length);
                        objCryptStream.FlushFinalBlock();
                        return System.Text.Encoding.UTF8.GetString(objMS.ToArray());
                    }
                }
            }
            catch (Exception e)
            {
                ReportError(e);
                return "";
            } 
        }

        /// <summary>
        /// The key material is CryptoNoise followed by the property name, and only its last 8
        /// characters are used. For "AdminPassword" the key is "Password", so the noise matters
        /// only for names shorter than 8. A null or empty stored value returns "" without
        /// decrypting.
        /// </summary>
        public string GetDbPropertyEncrypted(string strProp)
        {
            string sVal = GetDbProperty(strProp);
            if (!string.IsNullOrEmpty(sVal))
                return Decrypt(sVal, CryptoNoise + strProp);
            return "";
        }

        public void SetDbPropertyEncrypted(string strProp, string strVal)
        {
            // If Encrypt fails it returns "", and that empty string is what gets stored.
            SetDbProperty(strProp, Encrypt(strVal, CryptoNoise + strProp));
        }

        #endregion

        #region Dependencies
        /// <summary>
        /// Trimming affects only this check. The name must be non-empty and free of spaces and the
        /// listed punctuation, which includes '_' and '-'. It must also pass IsUnique on
        /// Dependencies.Name, with nDep passed in (0 for a new record). Each rule throws a
        /// localized exception.
        /// </summary>
        protected void ValidateDependency(int nDep, string strDep)
        {
            strDep = strDep.Trim();
            if (strDep.Length == 0)
                throw new Exception(Common.Lang.Get("NAZVANIE_ZAVISIMOSTI", "Название зависимости не должно быть пустым."));

            if (strDep.IndexOfAny(new char[] { ' ', '~', '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '+', '|', '\\', '=', '-', '{', '}', '[', ']', ':', '"', ';', '\'', '<', '>', ',', '.', '?', '/', '`', '}', ')', '>', '=' }) >= 0)
                throw new Exception(Common.Lang.Get("NAZVANIE_ZAVISIMOSTI_NE", "Название зависимости не должно содержать пробелов и символов  ~!@#$%^&*()_+|\\=-{}[]:\";'<>, .?/`."));

            if (!IsUnique("Dependencies", "idDependency", "Name", nDep, strDep, false))
                throw new Exception(Common.Lang.Get("NAZVANIE_ZAVISIMOSTI_DOLZHNO", "Название зависимости должно быть уникальным."));

        }

        /// <summary>
        /// Returns the new id, or 0 after reporting any validation or database error.
        /// </summary>
        public int CreateDependency(string strDep)
        {
            try
            {
                ValidateDependency(0, strDep);
                BeginTransaction();
                int nNewID;
                using (var dep = SP<int>(row => (int)row.idDepNew).spCreateDependency(name: strDep))
                    nNewID = ((IEnumerable<int>)dep).Single();
                CommitTransaction();
                return nNewID;
            }
            catch (Exception ex)
            {
                RollbackTransaction();
                ReportError(ex);
                return 0;
            }

        }

        /// <summary>
        /// Same flow as CreateDependency, but it reports success as true or false.
        /// </summary>
        public bool UpdateDependency(int nDep, string strDep)
        {
            try
            {
                ValidateDependency(nDep, strDep);
                BeginTransaction();
                SP().spUpdateDependency(idDep: nDep, name: strDep);
                CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                RollbackTransaction();
                ReportError(ex);
                return false;
            }
        }

        /// <summary>
        /// The result is whatever doTrans returns for the delete procedure.
        /// </summary>
        public bool DeleteDependency(int nDep)
        {
            return doTrans(txn=>txn.SP().spDeleteDependency(idDep: nDep));
        }

        public bool SetParameterDependency(int nParam, int nDependency)
        {
            return doTrans(txn => txn.SP().spSetParamDependency(idDependency: nDependency, idParamDef: nParam));
        }
        #endregion Dependencies

        /// <summary>
        /// The SQL is adapted to the connection's server type before running. The first column of
        /// the first row is returned, and on error the result is 0, not null.
        /// </summary>
        public object GetParameterValue(int nIdObject, int nParamDefId)
        {
            try
            {
                string strSql = GetParamValuesTable(false, nParamDefId).MakeGetParamValue(nIdObject);
                using (var cmd = CreateDbCommand(strSql.AdaptSyntax(Dbcp.ServerType)))
                 return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                ReportError(ex);
                return 0;
            }          
        }

        /// <summary>
        /// Получить значение параметра объекта
        /// </summary>
        /// <param name="nIdObject">ID объекта</param>
        /// <param name="strParamDef">Имя параметра</param>
        /// <returns>значение параметра</returns>
        public object GetParameterValue(int nIdObject, string strParamDef)
        {
            try
            {
                var tParamValues = GetParamValuesTable(false, strParamDef);
                // An unknown parameter name gives no table, so null is returned without running a
                // query.
                if (tParamValues == null) 
                    return null;
                string currentQuery = tParamValues.MakeGetParamValue(nIdObject);
                using (var cmd = CreateDbCommand(currentQuery))
                    return cmd.ExecuteScalar();
            }
            catch (Exception ex)
            {
                ReportError(ex);
                return null;
            }
        }
 
        public int GetParamDependency(string strDep)
        {
            try
            {
                // A missing ParamDefs row and a null idDependency both give 0, so 0 means no
                // dependency, no such name, or an error.
                return CurrentDbContext.QueryFirstOrDefault<int>(db => db.ParamDefs.Where(Name: strDep), row => (int?)row.idDependency ?? 0);
            }
            catch (Exception ex)
            {
                ReportError(ex);
                return 0;
            }
        }

        /// <summary>
        /// nIdType receives the table's DataType, and each result row contributes its first column.
        /// On error nIdType is 0 and the FLib empty list is returned.
        /// </summary>
        public List<object> GetParamValues(int nParamDefId, out int nIdType)
        {
            try
            {
                var tParam = GetParamValuesTable(false, nParamDefId);
                nIdType = tParam.DataType;
                return tParam.MakeGetAllParamValues().ToEnumerable<object>(Command, row => row[0]).ToList();
            }
            catch (Exception ex)
            {
                nIdType = 0;
                ReportError(ex);
                return FLib.Empty<object>.List;
            }
        }

     }
}
