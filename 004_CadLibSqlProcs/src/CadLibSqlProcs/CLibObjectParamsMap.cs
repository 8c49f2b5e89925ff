/*
 * Buffers parameter values for objects in memory and writes them to the database in one Commit
 * call, using the caller's connection and transaction. SetParameter resolves each parameter name
 * to a definition, loaded once from ParamDefs and then cached. A value whose definition has no
 * parameter table goes into one of three typed lists, which are bulk-copied into Parameters_STR,
 * Parameters_INT or Parameters_DBL. A value whose definition belongs to a parameter table is
 * collected into a row per object, inserted into that table, and linked through ObjectTablesMap.
 * Commit first creates definitions that were not found, then writes the values, then clears them,
 * keeping the cached definitions for the next batch.
 */
using System;
using System.Collections.Generic;
    using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;   // for SqlInt32
using System.Data.SqlClient;
using System.Data;   // for System.Data.DataTable
using System.Linq;
using System.Text;   // for StringBuilder

namespace CadLibSqlProcs
{
    /// <summary>
    /// Definitions and table layouts persist for the life of the instance, while value lists are
    /// emptied after every Commit or ResetValues.
    /// </summary>
    class CLibObjectParamsMap
    {
        /// <summary>
        /// Identifies a parameter by name alone, so a probe built from just a name can find a full
        /// definition through List.IndexOf. The type id decides the storage kind: 2 and 18 are
        /// integer, 3 and 19 are double, and any other id is string.
        /// </summary>
        public class CLibParamDefItem : IComparable<CLibParamDefItem>
        {
            private string m_strParamName;
            private string m_strParamCaption;
            private int m_nIdTable;
            private int m_nIdParamDef;
            private int m_nIdType;
            /// <summary>
            /// A table id of 0 means the parameter has no parameter table and is stored as an
            /// extended value. An id of 0 for the definition means it is not yet in ParamDefs.
            /// </summary>
            public CLibParamDefItem(int nIdParamDef, int nIdType, string pszName, string pszCaption, int nIdTable)
            {
                m_strParamName = pszName;
                m_strParamCaption = pszCaption;
                m_nIdTable = nIdTable;
                m_nIdParamDef = nIdParamDef;
                m_nIdType = nIdType;
            }
            public CLibParamDefItem(string pszName):this(0, 0, pszName, string.Empty, 0){}
            /// <summary>
            /// Equality ignores case, so "Width" and "WIDTH" compare as 0. When the names differ in
            /// more than case, order falls back to the default string comparison.
            /// </summary>
            public int CompareTo(CLibParamDefItem other)
            {
                if (other == null) return -1;
                if(m_strParamName.Equals(other.m_strParamName, StringComparison.InvariantCultureIgnoreCase)) return 0;
                return m_strParamName.CompareTo(other.m_strParamName);
            }
            public override bool Equals(object obj)
            {
                CLibParamDefItem pDef = obj as CLibParamDefItem;
                if(pDef!=null)
                {
                    return CompareTo(pDef) == 0;
                }
                return base.Equals(obj);
            }
            public override int GetHashCode()
            {
                return m_strParamName.GetHashCode();
            }
            public int GetTable()
            {
                return m_nIdTable;
            }
            public int GetDbTypeId(){return m_nIdType;}
            public int GetIdParamDef(){return m_nIdParamDef;}
            /// <summary>
            /// Called by RegisterParameters after the definition row is created. Value items hold
            /// this same object, so they see the new id before bulk copy.
            /// </summary>
            public void SetIdParamDef(int n) { m_nIdParamDef = n; }
            public String GetParamName(){return m_strParamName;}
            public String GetParamCaption(){ return m_strParamCaption; }
        }

        /// <summary>
        /// One value for one object, keyed by object id first and then by the definition's name.
        /// </summary>
        private class CLibParamValueItem : IComparable<CLibParamValueItem>
        {
            private CLibParamDefItem m_pDef;
            private int m_idObject;
            private Object m_value;
            private string m_comment;
            /// <summary>
            /// The raw string is converted once here, so the bulk copy and table insert later
            /// receive typed values.
            /// </summary>
            public CLibParamValueItem(CLibParamDefItem pDef, int idObject, string pszValue, string pszComment)
            {
                m_pDef = pDef;
                m_idObject = idObject;
                m_comment = pszComment;
                switch (pDef.GetDbTypeId())
                {
                    case 2:
                    case 18:
                        int i;
                        // A failed parse leaves 0. For example, "3.5" under type 2 is rejected by
                        // NumberStyles.Integer and is stored as 0.
                        int.TryParse(pszValue, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out i);
                        m_value = i;
                        break;
                    case 3:
                    case 19:
                        double d;
                        // This parse uses the invariant culture without AllowThousands, so "3.5"
                        // gives 3.5 while "3,5" fails and is stored as 0.0.
                        double.TryParse(pszValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d);
                        m_value = d;
                        break;
                    // Any other type id keeps the original string, which SetExtendedParams later
                    // cuts to 512 characters.
                    default: m_value = pszValue; break;
                }
            }
            public int CompareTo(CLibParamValueItem other)
            {
                if (other == null) return -1;
                if (m_idObject != other.m_idObject) return m_idObject.CompareTo(other.m_idObject);
                return m_pDef.CompareTo(other.m_pDef);
            }
            public override bool Equals(object obj)
            {
                CLibParamValueItem pObj = obj as CLibParamValueItem;
                if (pObj != null)
                {
                    return CompareTo(pObj) == 0;
                }
                return base.Equals(obj);
            }
            /// <summary>
            /// The hash is the name hash multiplied by the object id, so every item for object 0
            /// hashes to 0.
            /// </summary>
            public override int GetHashCode()
            {
                return m_pDef.GetHashCode() * m_idObject;
            }
            public CLibParamDefItem GetParamDef() { return m_pDef; }
            public int GetObject() { return m_idObject;  }
            public string GetComment() { return m_comment; }
            public Object GetValue() { return m_value;  }
        }

        /// <summary>
        /// One row of a parameter table. Values has one slot per column, in the same order as the
        /// table's column list, and an empty slot means the parameter was not given for that
        /// object.
        /// </summary>
        private class CLibParamValuesTableRecord:IComparable<CLibParamValuesTableRecord>
        {
            private int m_idObject;
            private CLibParamValueItem[] m_arrValues;
            public CLibParamValuesTableRecord(int idObject, int nCount)
            {
                m_idObject = idObject;
                m_arrValues = new CLibParamValueItem[nCount];
            }
            public int CompareTo(CLibParamValuesTableRecord other)
            {
                if (other == null) return -1;
                return m_idObject.CompareTo(other.m_idObject);
            }
            public override bool Equals(object obj)
            {
                CLibParamValuesTableRecord pObj = obj as CLibParamValuesTableRecord;
                if (pObj != null)
                {
                    return CompareTo(pObj) == 0;
                }
                return base.Equals(obj);
            }
            public override int GetHashCode()
            {
                return m_idObject;
            }
            public CLibParamValueItem[] Values { get { return m_arrValues; } }
            public int GetIdObject() { return m_idObject; }

        }
        /// <summary>
        /// Collects rows for one parameter table, identified by table id, which is all that Equals
        /// and the hash compare. Columns are fixed when GetValuesTable loads them, and then rows
        /// are added through AddValue.
        /// </summary>
        private class CLibParamValuesTable:IComparable<CLibParamValuesTable>
        {
            private int m_idTable;
            private string m_strName;
            /// <summary>
            /// Holds the object id of the row being filled. -1 means no row has been started since
            /// construction or Reset.
            /// </summary>
            private int m_idObjectCurrent;
            private List<CLibParamValuesTableRecord> m_records = new List<CLibParamValuesTableRecord>();
            /// <summary>
            /// Column order here drives the Values slot index, the query text and the SQL parameter
            /// order, so all three must stay aligned.
            /// </summary>
            private List<CLibParamDefItem> m_tableDef = new List<CLibParamDefItem>();
            public CLibParamValuesTable(int idTable, string pszName="")
            {
                m_strName = pszName;
                m_idTable = idTable;
                m_idObjectCurrent = -1;
            }

            public int CompareTo(CLibParamValuesTable other)
            {
                if (other == null) return -1;
                return m_idTable.CompareTo(other.m_idTable);
            }
            public override bool Equals(object obj)
            {
                CLibParamValuesTable pObj = obj as CLibParamValuesTable;
                if (pObj != null)
                {
                    return CompareTo(pObj) == 0;
                }
                return base.Equals(obj);
            }
            public override int GetHashCode()
            {
                return m_idTable;
            }

            /// <summary>
            /// Drops the rows but keeps the columns, so the table can be filled again for the next
            /// batch.
            /// </summary>
            public void Reset()
            {
                m_records.Clear();
                m_idObjectCurrent = -1;
            }
            public void AddValue(CLibParamValueItem pvi)
            {
                CLibParamValuesTableRecord record = null;
                // A new row starts whenever the object id differs from that of the last value
                // added. Values for one object must therefore arrive in a row: adding objects 5,
                // 7, 5 produces three records, and two of them are for object 5.
                if(m_idObjectCurrent == -1 || m_idObjectCurrent != pvi.GetObject() || m_records.Count == 0)
                {
                    m_idObjectCurrent = pvi.GetObject();
                    record = new CLibParamValuesTableRecord(m_idObjectCurrent, m_tableDef.Count);
                    m_records.Add(record);
                }
                else
                {
                    record = m_records.Last();
                }
                // The slot comes from the definition's position among the columns, matched by
                // name. This relies on the definition being one of the columns loaded by
                // GetValuesTable.
                record.Values[m_tableDef.IndexOf(pvi.GetParamDef())] = pvi;
            }
            public void AddColumn(CLibParamDefItem pDef)
            {
                if(!m_tableDef.Contains(pDef))
                    m_tableDef.Add(pDef);
            }
            public String FormatInsertionQuery()
            {
                StringBuilder sb = new StringBuilder();
                StringBuilder sbf = new StringBuilder();
                sb.AppendFormat("insert into [{0}](idObject",m_strName);
                sbf.Append(")values(@idObject");
                int p = 0;
                foreach(CLibParamDefItem pDef in m_tableDef)
                {
                    sb.Append(',');
                    sb.Append(pDef.GetParamName());
                    sb.Append(',');
                    sb.Append(pDef.GetParamName());
                    sb.Append("#COMMENT,");
                    sb.Append(pDef.GetParamName());
                    sb.Append("#DEFINED");
                    sbf.AppendFormat(",@P{0},@PC{0},@PDEF{0}",p++);
                }
                sb.Append(sbf);
                sb.Append(")");
                return sb.ToString();
            }
            /// <summary>
            /// Reuses one command for every row and only changes parameter values between
            /// executions.
            /// </summary>
            public void SaveValues(SqlConnection connection, SqlTransaction transaction)
            {
                using(SqlCommand cm = new SqlCommand(FormatInsertionQuery(),connection, transaction))
                {
                    // Parameters are added in the same order as the placeholders: @idObject at
                    // index 0, then @Pn, @PCn and @PDEFn for each column. The loop below fills
                    // them by position, so this order must not change.
                    cm.Parameters.Add("@idObject", SqlDbType.Int);
                    int p = 0;
                    foreach(CLibParamDefItem pDef in m_tableDef)
                    {
                        // The value parameter's SQL type follows the same type id rule used when
                        // the value was parsed.
                        switch (pDef.GetDbTypeId())
                        {
                            case 2:
                            case 18:
                                cm.Parameters.Add("@P"+p.ToString(), SqlDbType.Int);
                                break;
                            case 3:
                            case 19:
                                cm.Parameters.Add("@P"+p.ToString(), SqlDbType.Float);
                                break;
                            default: 
                                cm.Parameters.Add("@P"+p.ToString(), SqlDbType.NVarChar, 512);
                                break;
                        }
                        cm.Parameters.Add("@PC"+p.ToString(), SqlDbType.NVarChar);
                        cm.Parameters.Add("@PDEF"+p.ToString(), SqlDbType.Bit);
                        ++p;
                    }
                    // Each row's Values array is in column order, so a running index walks the
                    // parameter triples in step with the slots.
                    foreach(CLibParamValuesTableRecord rec in m_records)
                    {
                        p = 0;
                        cm.Parameters[p++].Value = rec.GetIdObject();
                        foreach(CLibParamValueItem pvi in rec.Values)
                        {
                            // A filled slot writes its value and comment and sets the defined flag
                            // to true.
                            if(pvi!=null)
                            {
                                cm.Parameters[p++].Value = pvi.GetValue();
                                cm.Parameters[p++].Value = pvi.GetComment();
                                cm.Parameters[p++].Value = true;
                            }
                            else
                            {
                                // An empty slot writes SQL NULL for the value and comment and sets
                                // the defined flag to false.
                                cm.Parameters[p++].Value = SqlInt32.Null;
                                cm.Parameters[p++].Value = SqlInt32.Null;
                                cm.Parameters[p++].Value = false;
                            }
                        }
                        cm.ExecuteNonQuery();
                    }
                }
            }
            /// <summary>
            /// Adds one ObjectTablesMap row per buffered record, linking its object id to this
            /// table id. Two records for the same object produce two links.
            /// </summary>
            public void UpdateObjectTableMap(SqlConnection connection, SqlTransaction transaction)
            {
                using(SqlCommand cm = new SqlCommand("insert into ObjectTablesMap(idObject,idParamTable) values(@idObject,@idParamTable)", connection, transaction))
                {
                    cm.Parameters.Add("@idObject", SqlDbType.Int);
                    cm.Parameters.Add("@idParamTable", SqlDbType.Int);
                    foreach(CLibParamValuesTableRecord rec in m_records)
                    {
                        cm.Parameters[0].Value = rec.GetIdObject();
                        cm.Parameters[1].Value = m_idTable;
                        cm.ExecuteNonQuery();
                    }
                }
            }
        }
        /// <summary>
        /// Every command, bulk copy and reader in this class runs on this connection and
        /// transaction.
        /// </summary>
        public SqlConnection m_connection;
        public SqlTransaction m_transaction;
        public CLibObjectParamsMap(SqlConnection connection, SqlTransaction transaction)
        {
            m_connection = connection;
            m_transaction = transaction;
        }

        /// <summary>
        /// Caches definitions, which are looked up by case-insensitive name. m_tables holds one
        /// value table per parameter table id.
        /// </summary>
        List<CLibParamDefItem> m_paramDefs = new List<CLibParamDefItem>();
        List<CLibParamValuesTable> m_tables = new List<CLibParamValuesTable>();

        /// <summary>
        /// Extended values are split by storage type here, since each kind goes to a different
        /// destination table.
        /// </summary>
        List<CLibParamValueItem> m_strExtendedParams = new List<CLibParamValueItem>();
        List<CLibParamValueItem> m_intExtendedParams = new List<CLibParamValueItem>();
        List<CLibParamValueItem> m_dblExtendedParams = new List<CLibParamValueItem>();
        /// <summary>
        /// Definitions not found in ParamDefs wait here until Commit creates them.
        /// </summary>
        List<CLibParamDefItem> m_undefinedParameters = new List<CLibParamDefItem>();

        /// <summary>
        /// RegisterParameters must run first, so that new definitions have real ids before
        /// SetExtendedParams copies those ids into rows.
        /// </summary>
        public void Commit()
        {
            RegisterParameters();
            SetExtendedParams();
            SetTableParams();
            ResetValues();
        }

        /// <summary>
        /// Clears only the buffered values. Cached definitions and table columns stay, so later
        /// batches need no lookup queries.
        /// </summary>
        public void ResetValues()
        {
            m_strExtendedParams.Clear();
            m_intExtendedParams.Clear();
            m_dblExtendedParams.Clear();
            foreach(CLibParamValuesTable pvt in m_tables)
            {
                pvt.Reset();
            }
        }
        /// <summary>
        /// Each typed list is written by its own SqlBulkCopy, and only when it is not empty. No
        /// column mappings are set, so the DataTable columns map by position and their order must
        /// match the destination table.
        /// </summary>
        private void SetExtendedParams()
        {
            if(m_strExtendedParams.Count>0)
            {
                System.Data.DataTable dt = new System.Data.DataTable("TempParameters");
                dt.Columns.Add("idParamDef",typeof(int));
                dt.Columns.Add("idObject",typeof(int));
                dt.Columns.Add("Value",typeof(string));
                dt.Columns.Add("Comment",typeof(string));
                foreach(CLibParamValueItem pvi in m_strExtendedParams)
                {
                    string strVal = ((string)pvi.GetValue());
                    // String values longer than 512 characters are cut, so a 600-character value
                    // is stored as its first 512 characters.
                    dt.Rows.Add(pvi.GetParamDef().GetIdParamDef(), pvi.GetObject(), strVal.Length>512? strVal.Substring(0, 512): strVal, pvi.GetComment());
                }
                using(var sbc = new SqlBulkCopy(m_connection, SqlBulkCopyOptions.Default, m_transaction))
                {
                    sbc.DestinationTableName = "Parameters_STR";
                    sbc.WriteToServer(dt);
                }
                dt.Clear();
            }

            if (m_intExtendedParams.Count > 0)
            {
                System.Data.DataTable dt = new System.Data.DataTable("TempParameters");
                dt.Columns.Add("idParamDef", typeof(int));
                dt.Columns.Add("idObject", typeof(int));
                dt.Columns.Add("Value", typeof(int));
                dt.Columns.Add("Comment", typeof(string));
                foreach (CLibParamValueItem pvi in m_intExtendedParams)
                {
                    // The cast is valid because AddExtendedParam puts a value in this list only
                    // for type ids 2 and 18, for which the constructor stored a boxed int.
                    dt.Rows.Add(pvi.GetParamDef().GetIdParamDef(), pvi.GetObject(), (int)pvi.GetValue(), pvi.GetComment());
                }
                using (var sbc = new SqlBulkCopy(m_connection, SqlBulkCopyOptions.Default, m_transaction))
                {
                    sbc.DestinationTableName = "Parameters_INT";
                    sbc.WriteToServer(dt);
                }
                dt.Clear();
            }
            if (m_dblExtendedParams.Count > 0)
            {
                System.Data.DataTable dt = new System.Data.DataTable("TempParameters");
                dt.Columns.Add("idParamDef", typeof(int));
                dt.Columns.Add("idObject", typeof(int));
                dt.Columns.Add("Value", typeof(double));
                dt.Columns.Add("Comment", typeof(string));
                foreach (CLibParamValueItem pvi in m_dblExtendedParams)
                {
                    // The cast is valid because this list holds only type ids 3 and 19, for which
                    // the constructor stored a boxed double.
                    dt.Rows.Add(pvi.GetParamDef().GetIdParamDef(), pvi.GetObject(), (double)pvi.GetValue(), pvi.GetComment());
                }
                using (var sbc = new SqlBulkCopy(m_connection, SqlBulkCopyOptions.Default, m_transaction))
                {
                    sbc.DestinationTableName = "Parameters_DBL";
                    sbc.WriteToServer(dt);
                }
                dt.Clear();
            }
        }
        /// <summary>
        /// Table rows are inserted before their ObjectTablesMap links, one table at a time, in the
        /// order the tables were first used.
        /// </summary>
        private void SetTableParams()
        {
            foreach(CLibParamValuesTable pvt in m_tables)
            {
                pvt.SaveValues(m_connection, m_transaction);
                pvt.UpdateObjectTableMap(m_connection, m_transaction);
            }
        }

        /// <summary>
        /// Routes one value to extended storage or to a parameter table, based on the definition's
        /// table id.
        /// </summary>
        public void SetParameter(int idObject, String strParamName, String pszCaption, String pszValue, String pszComment)
        {
            // The probe holds only a name, so the lookup matches a cached definition by name,
            // ignoring case.
            int i = m_paramDefs.IndexOf(new CLibParamDefItem(strParamName));
            CLibParamDefItem pDef = null;
            String strTableName = null;
            // On a cache miss, the definition row is read from ParamDefs, with the names compared
            // in upper case. If no row is found, the defaults stay: id 0, type 1 and table 0,
            // which makes the value an extended string value.
            if (i == -1)
            {
                int idParamDef = 0;
                int idType = 1;
                int idTable = 0;
                using (SqlCommand cm = new SqlCommand("select D.idParamDef,D.idType,T.idParamTable,T.TableName,D.Name from ParamDefs D left join ParamTables T ON D.idParamTable=T.idParamTable where UPPER(D.Name)=UPPER(@name)", m_connection, m_transaction))
                {
                    cm.Parameters.AddWithValue("@name", strParamName);
                    using (SqlDataReader dr = cm.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            idParamDef = dr.GetInt32(0);
                            idType = dr.GetInt32(1);
                            // A null table id from the left join leaves idTable at 0, so the
                            // parameter is treated as extended.
                            if (!dr.IsDBNull(2))
                            {
                                idTable = dr.GetInt32(2);
                                strTableName = dr.GetString(3);
                                String strPname = dr.GetString(4);
                            }
                        }
                    }
                }
                // The cached definition keeps the caller's spelling of the name and the caller's
                // caption, not those from the database.
                pDef = new CLibParamDefItem(idParamDef, idType, strParamName, pszCaption, idTable);
                m_paramDefs.Add(pDef);
                // An id of 0 marks the definition for creation at Commit.
                if (idParamDef == 0)
                {
                    m_undefinedParameters.Add(pDef);
                }
            }
            else
            {
                pDef = m_paramDefs[i];
            }
            if (pDef.GetTable() == 0)
            {
                AddExtendedParam(pDef, idObject, pszValue, pszComment);
            }
            else
            {
                AddTableParam(pDef, idObject, strTableName, pszValue, pszComment);
            }
        }
        /// <summary>
        /// Creates each pending definition and writes the new id into the shared definition object,
        /// then empties the queue so it is not created again on the next Commit.
        /// </summary>
        private void RegisterParameters()
        {
            foreach(CLibParamDefItem pDef in m_undefinedParameters)
            {
                int idParamDef = CreateObjectParamDef(pDef.GetParamName(), pDef.GetParamCaption(), pDef.GetDbTypeId());
                if (idParamDef >= 0)
                {
                    pDef.SetIdParamDef(idParamDef);
                }
            }
            m_undefinedParameters.Clear();
        }
        private int CreateObjectParamDef(string strName, string strCaption, int idType)
        {
            // Takes one id from the sequence procedure for ParamDefs.
            int newId = GetNewID(m_connection, "ParamDefs", 1, m_transaction);
            strName = strName.ToUpper();
            // The name is stored in upper case. The integer id and type go into the SQL text,
            // while the name and caption are passed as parameters, with fixed size, read-only flag
            // and default value.
            using (SqlCommand cm = new SqlCommand(String.Format("insert into [ParamDefs]([idParamDef],[idType],[Name],[Caption],[Size],[Readonly],[DefaultValue])values({0},{1},@name,@caption,-1,0,'')", newId, idType), m_connection, m_transaction))
            {
                cm.Parameters.AddWithValue("@name", strName);
                cm.Parameters.AddWithValue("@caption", strCaption);
                cm.ExecuteNonQuery();
            }
            // Assigns the new definition to a fixed category through a stored procedure, with
            // int.MaxValue for both orders.
            using (SqlCommand cm = new SqlCommand("spParamDefAddCategory", m_connection, m_transaction))
            {
                cm.CommandType = CommandType.StoredProcedure;
                cm.Parameters.AddWithValue("@idParamDef", newId);
                cm.Parameters.AddWithValue("@CatName", "Общие");
                cm.Parameters.AddWithValue("@ParamOrder", int.MaxValue);
                cm.Parameters.AddWithValue("@CategoryOrder", int.MaxValue);
                cm.ExecuteNonQuery();
            }
            return newId;
        }
        /// <summary>
        /// Places the value in the typed list that matches its type id, the same way the value
        /// constructor parses it.
        /// </summary>
        private void AddExtendedParam(CLibParamDefItem pDef, int idObject, String pszValue, String pszComment)
        {
            CLibParamValueItem pvi = new CLibParamValueItem(pDef, idObject, pszValue, pszComment);
            switch (pDef.GetDbTypeId())
            {
                case 2:
                case 18:
                    m_intExtendedParams.Add(pvi);
                    break;
                case 3:
                case 19:
                    m_dblExtendedParams.Add(pvi);
                    break;
                default:
                    m_strExtendedParams.Add(pvi);
                    break;
            }
            return;
        }
        /// <summary>
        /// Finds or creates the value table for the definition's table id and adds the value to it.
        /// If no table is returned, the value is dropped.
        /// </summary>
        private void AddTableParam(CLibParamDefItem pDef, int idObject, String pszTN, String pszValue, String pszComment)
        {
            CLibParamValuesTable pvt = GetValuesTable(pDef.GetTable(), pszTN, pDef);
            if (pvt == null)
            {
                return;
            }
            pvt.AddValue(new CLibParamValueItem(pDef, idObject, pszValue, pszComment));
        }
        /// <summary>
        /// Returns the cached table for this id, or else creates it and loads its columns from
        /// ParamDefs.
        /// </summary>
        private CLibParamValuesTable GetValuesTable(int lTableId, String pszTableName, CLibParamDefItem pDefCur=null)
        {
            // The probe table holds only an id, since table equality compares ids alone.
            int ip = m_tables.IndexOf(new CLibParamValuesTable(lTableId));
            if(ip!=-1)
            {
                return m_tables[ip];
            }
            CLibParamValuesTable tbl = new CLibParamValuesTable(lTableId, pszTableName);
            m_tables.Add(tbl);

                        // Columns are loaded ordered by idParamDef, so the column order, and with
                        // it the insert layout, follows definition id order.
                        using (SqlCommand cm = new SqlCommand(String.Format("select idParamDef,idType,[Name],[Caption] from ParamDefs where idParamTable={0} order by idParamDef", lTableId), m_connection, m_transaction))
                        {
                            using (SqlDataReader dr = cm.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    CLibParamDefItem item = null;
                                    int idParamDef = dr.GetInt32(0);
                                    // The caller's own definition object is reused for its column,
                                    // so later AddValue calls with it land in the right slot.
                                    if(pDefCur!=null && idParamDef == pDefCur.GetIdParamDef())
                                    {
                                        item = pDefCur;
                                    }
                                    else
                                    {
                                        int idType = dr.GetInt32(1);
                                        item = new CLibParamDefItem(idParamDef, idType, dr.GetString(2),
                                            dr.GetString(3), lTableId);
                                        // Other columns are added to the definition cache too, so
                                        // later SetParameter calls for them find them without a
                                        // query.
                                        m_paramDefs.Add(item);
                                    }
                                    tbl.AddColumn(item);
                                }
                            }
                        }
            return tbl;
        }
        public static int GetNewID(SqlConnection connection, string strTable, int nReserveCount = 1,
            System.Data.SqlClient.SqlTransaction trans = null)
        {
            using (SqlCommand cm = new SqlCommand("spGetNext" + strTable + "Id", connection, trans))
            {
                cm.CommandType = System.Data.CommandType.StoredProcedure;
                SqlParameter p = cm.Parameters.Add("@id", System.Data.SqlDbType.Int);
                p.Direction = System.Data.ParameterDirection.Output;
                // @nCount is sent only when more than one id is reserved.
                if(nReserveCount>1)
                {
                    cm.Parameters.AddWithValue("@nCount", nReserveCount);
                }
                cm.ExecuteScalar();
                int id = (int)p.Value;
                // When reserving several ids, the result is shifted back by nReserveCount - 1. For
                // example, an output of 110 with nReserveCount 5 returns 106.
                if (nReserveCount > 1)
                {
                    id = id - (nReserveCount - 1);
                }
                return id;
            }
        }
    }
}
