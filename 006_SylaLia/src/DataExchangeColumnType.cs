/*
 * Keeps one DataExchangeColumnType per EColumnDataType in a static registry filled by the static
 * constructor through def. Each entry bundles two SQL type names, a SqlDbType, an XML type name, a
 * CLR type and two readers. Callers look a type up by enum, integer code, XML name or
 * parameter-definition code. They then call ReadStream to decode a field from an ImportTableStream
 * or GetValue to read a column of an IDataRecord. Both readers deal with null first and otherwise
 * pass the typed value to an IDataExchangeColumnVisitor. VoidVisitor ignores every call, which
 * lets SkipField consume a field without keeping it.
 */
using NExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace SylaLia
{
    using SylaLia.IO;

    public class DataExchangeColumnType
    {
        /// <summary>
        /// Filled only by def; Dictionary.Add throws if a type is defined twice.
        /// </summary>
        static readonly Dictionary<DataExchangeColumn.EColumnDataType, DataExchangeColumnType> types = new Dictionary<DataExchangeColumn.EColumnDataType, DataExchangeColumnType>();

        public static readonly VoidVisitor SkipVisitor = new VoidVisitor();
        public static readonly VoidVisitor VoidVisitor = new VoidVisitor();

        DataExchangeColumn.EColumnDataType mType;
        string[] mSqlType;
        SqlDbType mSqlDbType;
        string mXmlType;
        Type mSystemType;
        internal Action<ImportTableStream, IDataExchangeColumnVisitor> mReadStream;
        Action<IDataRecord, int, IDataExchangeColumnVisitor> mGetValue;
        int[] mParamDefTypeCodes;

        internal static DataExchangeColumnType FromDataType(DataExchangeColumn.EColumnDataType dtType)
        {
            // An enum value without an entry makes the indexer throw KeyNotFoundException.
            return types[dtType];
        }

        public static DataExchangeColumnType FromDataTypeCode(int nType)
        {
            // The int is cast without a range check: 4 maps to dtDouble, while a code outside the
            // enum fails in FromDataType.
            return DataExchangeColumnType.FromDataType((DataExchangeColumn.EColumnDataType)nType);
        }

        public static DataExchangeColumnType FromXmlType(string strXmlType)
        {
            // All registered XML names are distinct, so at most one entry matches.
            var e = types.Values.Where(c => c.mXmlType.EqualsNoCase(strXmlType));
            if (e.Count() != 0)
            {
                return e.First();
            }
            // Unknown names raise ArgumentException with a localized message.
            throw new ArgumentException(Common.Lang.Get("NEIZVESTNYI_TIP", "Неизвестный тип столбца: {0}").With(strXmlType));
        }

        /// <summary>
        /// Field initializers run before the static constructor body, so this array is ready when
        /// def receives it.
        /// </summary>
        static readonly int[] Empty = new int[0];
        static DataExchangeColumnType()
        {
            def(DataExchangeColumn.EColumnDataType.dtString, new[] { "NVARCHAR(4000)", "VARCHAR(4000)" }, SqlDbType.NVarChar, "string", typeof(string),
                (s, v) => v.Visit(s.ReadString()), (r, n, v) => v.Visit(r.GetString(n)), Empty);
            def(DataExchangeColumn.EColumnDataType.dtInt, new[] { "INT", "INT" }, SqlDbType.Int, "int", typeof(int),
                (s, v) => v.Visit(s.ReadInt32()), (r, n, v) => v.Visit(r.GetInt32(n)),
                new[] { 2, 18 });
            // Convert.ToInt16 accepts any convertible number but throws OverflowException outside
            // the short range, for example 40000.
            def(DataExchangeColumn.EColumnDataType.dtSmallint, new[] { "SMALLINT", "SMALLINT" }, System.Data.SqlDbType.SmallInt, "smallint", typeof(short),
                (s, v) => v.Visit(s.ReadInt16()), (r, n, v) => v.Visit(Convert.ToInt16(r.GetValue(n))), Empty);
            def(DataExchangeColumn.EColumnDataType.dtDouble, new[] { "FLOAT", "FLOAT" }, SqlDbType.Float, "double", typeof(double),
                (s, v) => v.Visit(s.ReadDouble()), (r, n, v) => v.Visit(r.GetDouble(n)),
                new[] { 3, 19 });            
            // Binary dates from the stream are made UTC: older stream versions are converted with
            // ToUniversalTime, newer ones are passed on unchanged. Dates from a data record are
            // passed on as read.
            def(DataExchangeColumn.EColumnDataType.dtDateTime, new[] { "DATETIME", "TIMESTAMP WITH TIME ZONE" }, SqlDbType.DateTime, "datetime", typeof(DateTime),
                (s, v) => { var dt = DateTime.FromBinary(s.ReadLong()); if (StreamVersion.ObjectAndFileModifiedDateIsUTC(s.Version)) v.Visit(dt); else v.Visit(dt.ToUniversalTime()); }, (r, n, v) => v.Visit(r.GetDateTime(n)), Empty);
            def(DataExchangeColumn.EColumnDataType.dtBit, new[] { "BIT", "BOOL" }, System.Data.SqlDbType.Bit, "bit", typeof(bool),
                (s, v) => v.Visit(s.ReadBool()), (r, n, v) => v.Visit(!r.IsDBNull(n) && (r.GetValue(n).ToString() == "1" || r.GetValue(n).ToString().ToLower() == "true")), Empty);
            def(DataExchangeColumn.EColumnDataType.dtGUID, new[] { "UNIQUEIDENTIFIER", "UUID" }, System.Data.SqlDbType.UniqueIdentifier, "guid", typeof(Guid),
                (s, v) => v.Visit(s.ReadGuid()), (r, n, v) => v.Visit(r.GetGuid(n)), Empty);
            // Binary values go to VisitBinary: from the stream as a byte array, from a record as
            // the row and column so the visitor reads them itself.
            def(DataExchangeColumn.EColumnDataType.dtBinary, new[] { "IMAGE", "BYTEA" }, System.Data.SqlDbType.Image, "binary", typeof(byte[]),
                (s, v) => v.VisitBinary(s.ReadBinary()), (r, n, v) => v.VisitBinary(r, n), Empty);
            // The (byte) cast unboxes, so it succeeds only when the record returns a boxed byte;
            // any other boxed type throws InvalidCastException.
            def(DataExchangeColumn.EColumnDataType.dtTinyint, new[] { "TINYINT", "***TINYINT***" }, System.Data.SqlDbType.TinyInt, "tinyint", typeof(byte),
                (s, v) => v.Visit(s.ReadByte()), (r, n, v) => v.Visit((byte)r.GetValue(n)), Empty);
            def(DataExchangeColumn.EColumnDataType.dtGeometry, new[] { "geometry", "geometry" }, System.Data.SqlDbType.VarBinary, "geometry", typeof(byte[]),
                (s, v) => v.VisitBinary(s.ReadBinary()), (r, n, v) => v.VisitBinary(r, n), Empty);
            // dtXml and dtMemo share their SQL names and SqlDbType with each other and use the
            // same readers as dtString; only the enum value and XML name tell them apart.
            def(DataExchangeColumn.EColumnDataType.dtXml, new[] { "NVARCHAR(MAX)", "VARCHAR" }, System.Data.SqlDbType.NVarChar, "xml", typeof(string),
                (s, v) => v.Visit(s.ReadString()), (r, n, v) => v.Visit(r.GetString(n)), Empty);                
            def(DataExchangeColumn.EColumnDataType.dtMemo, new[] { "NVARCHAR(MAX)", "VARCHAR" }, System.Data.SqlDbType.NVarChar, "memo", typeof(string),
                (s, v) => v.Visit(s.ReadString()), (r, n, v) => v.Visit(r.GetString(n)), Empty);
            
        }

        private static void def(DataExchangeColumn.EColumnDataType type, string[] sqlType, System.Data.SqlDbType sqlDbType, string xmlType, Type systemType,
            Action<ImportTableStream, IDataExchangeColumnVisitor> readStream, Action<IDataRecord, int, IDataExchangeColumnVisitor> getValue, int[] paramDefTypeCodes)
        {
            var dt = new DataExchangeColumnType();
            dt.mType = type;
            dt.mSqlType = sqlType;
            dt.mSqlDbType = sqlDbType;
            dt.mXmlType = xmlType;
            dt.mSystemType = systemType;
            dt.mReadStream = readStream;
            dt.mGetValue = getValue;
            dt.mParamDefTypeCodes = paramDefTypeCodes;
            DataExchangeColumnType.types.Add(type, dt);
        }

        public DataExchangeColumn.EColumnDataType DataType { get { return mType; } }
        public string[] SqlType { get { return mSqlType; } }
        public System.Data.SqlDbType SqlDbType { get { return mSqlDbType; } }
        public Type SystemType { get { return mSystemType; } }
        public string XmlType { get { return mXmlType; } }
        public bool IsStringType
        {
            get
            {
                // Among the registered types this holds only for dtString, dtXml and dtMemo, all
                // of which map to NVarChar.
                return this.SqlDbType == SqlDbType.NText
                    || this.SqlDbType == SqlDbType.NVarChar || this.SqlDbType == SqlDbType.Text || this.SqlDbType == SqlDbType.VarChar;
            }
        }

        public static DataExchangeColumnType FromParamDefType(int nParamDefType)
        {
            // Only dtInt (codes 2 and 18) and dtDouble (codes 3 and 19) list codes, so 19 gives
            // dtDouble and 5 falls back to dtString.
            var c = DataExchangeColumnType.types.Values.Where(dct => dct.mParamDefTypeCodes.Contains(nParamDefType));
            if (c.Count() == 0)
            {
                return FromDataType(DataExchangeColumn.EColumnDataType.dtString);
            }
            return c.First();
        }

        public void SkipField(ImportTableStream s)
        {
            // Reading into the ignoring visitor still advances the stream past the whole field.
            ReadStream(s, VoidVisitor);
        }

        public void ReadStream(ImportTableStream s, IDataExchangeColumnVisitor v)
        {
            // Each field starts with a byte where 0 means null; in that case no value bytes are
            // read.
            if (s.ReadByte() == 0)
            {
                v.VisitNull();
                return;
            }
            mReadStream(s, v);
        }

        public void GetValue(IDataRecord row, int column, IDataExchangeColumnVisitor v)
        {
            // Null columns never reach the type-specific reader, so those readers can assume a
            // value.
            if (row.IsDBNull(column))
            {
                v.VisitNull();
                return;
            }
            mGetValue(row, column, v);
        }

        /// <summary>
        /// Private, so instances come only from def.
        /// </summary>
        DataExchangeColumnType()
        {
        }

        public override string ToString()
        {
            return mType.ToString();
        }
    }    

    /// <summary>
    /// Every method does nothing, so values read into it are discarded.
    /// </summary>
    public class VoidVisitor : IDataExchangeColumnVisitor
    {
        public void VisitNull()
        {
        }

        public void Visit(string value)
        {
        }

        public void Visit(int value)
        {
        }

        public void Visit(short value)
        {
        }

        public void Visit(byte value)
        {
        }

        public void Visit(double value)
        {
        }

        public void Visit(DateTime value)
        {
        }

        public void Visit(bool value)
        {
        }

        public void Visit(Guid value)
        {
        }

        public void VisitBinary(byte[] data)
        {
        }

        public void VisitBinary(IDataRecord row, int column)
        {
        }
    }
}
