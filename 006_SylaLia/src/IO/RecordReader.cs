/*
 * Reads the records of one imported table from an ImportTableStream and exposes them through
 * IDataReader. RecordReader2 walks the column list. For each column it reads one flag byte from
 * the stream: zero means null, and any other value lets the column type's read_stream delegate
 * read the value and hand it to a visitor. RecordReader2 is its own default visitor and stores
 * each value into mRecord at position mField. ImportTableStreamReader2 calls it once per Read
 * until table_info.row_count records are consumed, then answers the typed getters from that shared
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Xml.Serialization;
using static SylaLia.CdeImport;

namespace SylaLia.IO
{
    /// <summary>
    /// Объект для чтения записи из потока импорта
    /// </summary>
    internal class RecordReader2 : IDataExchangeColumnVisitor
    {
        /// <summary>
        /// One array is reused for every record, so the values from a previous Read are overwritten
        /// by the next one.
        /// </summary>
        public readonly object[] mRecord;
        /// <summary>
        /// Index of the column being filled; the Visit methods write to mRecord at this index, so
        /// it must be advanced in step with the columns.
        /// </summary>
        int mField;
        public RecordReader2(int nFields)
        {
            mRecord = new object[nFields];
        }

        public void ReadRecord(ImportTableStream stream, IEnumerable<SCHEMA__cdeimport.ROW__cde_column_info> columns)
        {
            ReadRecord(stream, columns, this);
        }

        /// <summary>
        /// Columns are read strictly in the given order, each preceded by its flag byte. mField is
        /// advanced even when another visitor is passed, and any Visit call into this object throws
        /// if there are more columns than nFields.
        /// </summary>
        public void ReadRecord(ImportTableStream stream, IEnumerable<SCHEMA__cdeimport.ROW__cde_column_info> columns, IDataExchangeColumnVisitor visitor)
        {
            mField = 0;
            foreach (var cinfo in columns)
            {
                if (stream.ReadByte() == 0)
                {
                    visitor.VisitNull();
                }
                else
                {
                    cinfo.type_ref.Value.read_stream.Value(stream, visitor);
                }
                mField++;
            }
        }

        #region IDataExchangeColumnVisitor Members

        public void VisitNull()
        {
            // Nulls are stored as DBNull.Value, which is what IsDBNull compares against.
            mRecord[mField] = DBNull.Value;
        }

        public void Visit(string value)
        {
            mRecord[mField] = value;
        }

        public void Visit(int value)
        {
            mRecord[mField] = value;
        }

        public void Visit(short value)
        {
            mRecord[mField] = value;
        }

        public void Visit(byte value)
        {
            mRecord[mField] = value;
        }

        public void Visit(double value)
        {
            mRecord[mField] = value;
        }

        public void Visit(DateTime value)
        {
            mRecord[mField] = value;
        }

        public void Visit(bool value)
        {
            mRecord[mField] = value;
        }

        public void Visit(Guid value)
        {
            mRecord[mField] = value;
        }

        public void VisitBinary(byte[] value)
        {
            mRecord[mField] = value;
        }
        #endregion

        public void VisitBinary(IDataRecord row, int column)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>Объект для чтения записи из потока импорта</summary>
    public class ImportTableStreamReader2 : IDataReader, IDataRecord
    {
        protected ImportTableStream mStream;
        readonly SCHEMA__cdeimport.ROW__cde_table_info table_info;
        readonly IList<SCHEMA__cdeimport.ROW__cde_column_info> columns;
        readonly RecordReader2 mRecordReader;
        protected int mnRecordCurrent; // номер текущей записи
        protected object[] mRecord;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="ts">Поток обмена данными, откуда читаются записи</param>
        /// <param name="columns">Описания столбцов</param>
        public ImportTableStreamReader2(ImportTableStream ts, SCHEMA__cdeimport.ROW__cde_table_info table_info, IEnumerable<SCHEMA__cdeimport.ROW__cde_column_info> columns)
        {
            mStream = ts;
            this.table_info = table_info;
            // The columns are copied into an array so that ordinal access and Count do not
            // re-enumerate the source.
            this.columns = columns.ToArray();
            mnRecordCurrent = 0;
            mRecord = null;
            mRecordReader = new RecordReader2(columns.Count());
        }

        /// <summary>
        /// Always 1 here; it is virtual so derived readers can return another factor.
        /// </summary>
        public virtual int RowCountFactor { get { return 1; } }

        void readRecord()
        {
            mRecordReader.ReadRecord(mStream, columns);
            // Aliases the reader's buffer instead of copying it, so the getters see whatever the
            // last ReadRecord wrote.
            mRecord = mRecordReader.mRecord;
            mnRecordCurrent++;
        }

        /// <summary>
        /// Passing this shared visitor instead of the record reader reads the record from the
        /// stream without writing its values into mRecord.
        /// </summary>
        static readonly VoidVisitor skipper = new VoidVisitor();
        public void SkipRecord()
        {
            mRecordReader.ReadRecord(mStream, columns, skipper);
        }
        #region IDataReader implementation
        public void Close()
        {
            mStream = null;
            mRecord = null;
        }

        public int Depth
        {
            get
            {
                return 0;
            }
        }

        public DataTable GetSchemaTable()
        {
            return null;
        }

        public bool IsClosed
        {
            get
            {
                return false;
            }
        }

        public bool NextResult()
        {
            return false;
        }

        /// <summary>
        /// Stops before touching the stream once the count is reached. For example, with row_count
        /// 3, the first three calls read records and return true, and the fourth returns false.
        /// </summary>
        public virtual bool Read()
        {
            if (mnRecordCurrent >= table_info.row_count) return false;
            readRecord();
            return true;
        }

        public int RecordsAffected
        {
            get { return table_info.row_count; }
        }
        #endregion
        #region IDisposable Members

        public void Dispose()
        {
            Close();
        }
        #endregion

        #region IDataRecord Members
        public virtual int FieldCount
        {
            get { return columns.Count; }
        }

        public bool GetBoolean(int i)
        {
            return Convert.ToBoolean(mRecord[i]);
        }

        public byte GetByte(int i)
        {
            return Convert.ToByte(mRecord[i]);
        }

        /// <summary>
        /// Copies at most length bytes from the field, starting at fieldOffset, and stops at the
        /// end of the field. It returns the number actually copied. For example, a 10-byte field
        /// with fieldOffset 8 and length 5 copies 2 bytes and returns 2, and an offset at or past
        /// the end returns 0.
        /// </summary>
        public Int64 GetBytes(int nCol, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            byte[] fieldValue = (byte[])mRecord[nCol];
            int nFieldLenght = fieldValue.Length;
            Int64 i2 = 0;
            for (int i = 0; i < length; i++)
            {
                if (fieldOffset + i >= nFieldLenght) break;
                buffer[bufferoffset + i] = fieldValue[fieldOffset + i];
                i2++;
            }
            return i2;
        }

        public char GetChar(int i)
        {
            return Convert.ToChar(mRecord[i]);
        }

        /// <summary>
        /// Works like GetBytes but needs the stored value to be a char array.
        /// </summary>
        public Int64 GetChars(int nCol, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            char[] fieldValue = (char[])mRecord[nCol];
            int nFieldLenght = fieldValue.Length;
            Int64 i2 = 0;
            for (int i = 0; i < length; i++)
            {
                if (fieldoffset + i >= nFieldLenght) break;
                buffer[bufferoffset + i] = fieldValue[fieldoffset + i];
                i2++;
            }
            return i2;
        }

        public IDataReader GetData(int i)
        {
            return null;
        }

        public string GetDataTypeName(int i)
        {
            return GetFieldType(i).Name;
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime)mRecord[i];
        }

        public decimal GetDecimal(int i)
        {
            return (decimal)mRecord[i];
        }

        public double GetDouble(int i)
        {
            return (double)mRecord[i];
        }

        /// <summary>
        /// The type comes from the column description, not from the current value, so it is
        /// available before any Read.
        /// </summary>
        public virtual Type GetFieldType(int i)
        {
            var t = columns[i].type_ref.Value.clr_type.Value;
            return t;
        }

        public float GetFloat(int i)
        {
            return (float)mRecord[i];
        }

        public Guid GetGuid(int i)
        {
            return (Guid)(mRecord[i]);
        }

        public Int16 GetInt16(int i)
        {
            return Convert.ToInt16(mRecord[i]);
        }

        public virtual Int32 GetInt32(int i)
        {
            return Convert.ToInt32(mRecord[i]);
        }

        public Int64 GetInt64(int i)
        {
            return Convert.ToInt64(mRecord[i]);
        }

        public string GetName(int i)
        {
            return columns[i].column_name;
        }

        /// <summary>
        /// Matches the name exactly, including case, and First throws if no column has it. The
        /// stored ordinal starts at 1, hence the subtraction.
        /// </summary>
        public int GetOrdinal(string name)
        {
            return columns.Where(c => c.column_name == name).First().ordinal - 1;
        }

        public virtual string GetString(int i)
        {
            return mRecord[i].ToString();
        }

        public virtual object GetValue(int i)
        {
            return mRecord[i];
        }

        /// <summary>
        /// Copies every column, so values must hold at least FieldCount elements.
        /// </summary>
        public int GetValues(object[] values)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                values[i] = mRecord[i];
            }
            return columns.Count;
        }

        public bool IsDBNull(int i)
        {
            return mRecord[i] == DBNull.Value;
        }

        public object this[string name]
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Returns the raw stored value, which is DBNull.Value for a null column.
        /// </summary>
        public object this[int i]
        {
            get { return mRecord[i]; }
        }
        #endregion
    }
}
