/*
 * Exposes one imported table as an IDataReader. Each Read pulls the next record from the shared
 * ImportTableStream. RecordReader walks the schema's columns in order; each column type reads its
 * value from the stream and calls back a Visit method, which stores it in the slot of the current
 * field. Getters then serve values by index from that array until the table's Length records have
 * been read.
 */
namespace SylaLia.IO {
    using System;
    using System.Data;

    using System.Collections.Generic;
    using System.Linq;


    using FLib;

    internal class RecordReader : IDataExchangeColumnVisitor {
        /// <summary>
        /// One array is reused for every record, so the next ReadRecord overwrites the previous
        /// row's values; callers must copy them before calling Read again.
        /// </summary>
        public readonly object[] mRecord;
        private int mField;

        public RecordReader(int nFields) {
            mRecord = new object[nFields];
        }

        /// <summary>
        /// mField advances only after ReadStream returns, because each Visit callback writes to the
        /// slot mField points at during that call.
        /// </summary>
        public void ReadRecord(ImportTableStream stream, IEnumerable<CDEColumn> columns) {
            mField = 0;
            foreach (var column in columns) {
                column.Type.ReadStream(stream, this);
                mField++;
            }
        }

        public void VisitNull() {
            // Nulls become DBNull.Value, which IsDBNull tests for by reference.
            mRecord[mField] = DBNull.Value;
        }

        public void Visit(string value) {
            mRecord[mField] = value;
        }

        public void Visit(int value) {
            mRecord[mField] = value;
        }

        public void Visit(short value) {
            mRecord[mField] = value;
        }

        public void Visit(byte value) {
            mRecord[mField] = value;
        }

        public void Visit(double value) {
            mRecord[mField] = value;
        }

        public void Visit(DateTime value) {
            mRecord[mField] = value;
        }

        public void Visit(bool value) {
            mRecord[mField] = value;
        }

        public void Visit(Guid value) {
            mRecord[mField] = value;
        }

        public void VisitBinary(byte[] value) {
            mRecord[mField] = value;
        }

        /// <summary>
        /// Binary values arrive as whole arrays through the overload above; this record-based form
        /// throws.
        /// </summary>
        public void VisitBinary(IDataRecord row, int column) {
            throw new NotSupportedException();
        }
    }


    public class ImportTableStreamReader : IDataReader {
        protected ImportTableStream mStream;

        readonly CDETable mTable;
        readonly RecordReader mRecordReader;

        protected int mnRecordCurrent;
        protected object[] mRecord;

        public ImportTableStreamReader(ImportTableStream ts, CDETable table) {
            mStream = ts;
            mTable = table;
            mnRecordCurrent = 0;
            mRecord = null;
            // The field count is fixed from the schema here and sizes the reused record array.
            mRecordReader = new RecordReader(table.Schema.Columns.Count());
        }

        public virtual int RowCountFactor { get { return 1; } }

        private void readRecord() {
            mRecordReader.ReadRecord(mStream, mTable.Schema.Columns);
            mRecord = mRecordReader.mRecord;
            ++mnRecordCurrent;
        }

        #region IDataReader Members

        /// <summary>
        /// Only drops references; the ImportTableStream itself is not closed here.
        /// </summary>
        public void Close() {
            mStream = null;
            mRecord = null;
        }

        public int Depth {
            get {
                return 0;
            }
        }

        public DataTable GetSchemaTable() {
            return null;
        }

        public bool IsClosed {
            get {
                return false;
            }
        }

        public bool NextResult() {
            return false;
        }

        public virtual bool Read() {
            // mnRecordCurrent counts records already read, so Read returns false once it reaches
            // the table's Length, without touching the stream.
            if (mnRecordCurrent >= mTable.Length)
                return false;

            readRecord();
            return true;
        }

        public int RecordsAffected {
            get {
                return mTable.Length;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose() {
            Close();
        }

        #endregion

        #region IDataRecord Members
        public virtual int FieldCount {
            get {
                return mTable.Schema.Columns.Count();
            }
        }

        public bool GetBoolean(int i) {
            return System.Convert.ToBoolean(mRecord[i]);
        }

        public byte GetByte(int i) {
            return System.Convert.ToByte(mRecord[i]);
        }

        /// <summary>
        /// Copies up to length bytes from fieldOffset and stops at the end of the stored array.
        /// Example: for a 10-byte value with fieldOffset 8 and length 5, it copies bytes 8 and 9
        /// and returns 2.
        /// </summary>
        public long GetBytes(int nCol, long fieldOffset, byte[] buffer, int bufferoffset, int length) {
            var data = (byte[])mRecord[nCol];
            var size = data.Length;
            long nBytesRead = 0;

            for (int i = 0; i < length; i++) {
                // Если вышли за размер массива - заканчиваем чтение
                if (fieldOffset + i >= size)
                    break;

                buffer[bufferoffset + i] = data[fieldOffset + i];
                ++nBytesRead;
            }

            return nBytesRead;
        }

        public char GetChar(int i) {
            return System.Convert.ToChar(mRecord[i]);
        }

        /// <summary>
        /// Same copy rule as GetBytes, but the field must hold a char[].
        /// </summary>
        public long GetChars(int nCol, long fieldoffset, char[] buffer, int bufferoffset, int length) {
            var data = (char[])mRecord[nCol];
            var size = data.Length;
            long nCharsRead = 0;

            for (int i = 0; i < length; i++) {
                // Если вышли за размер массива - заканчиваем чтение
                if (fieldoffset + i >= size)
                    break;

                buffer[bufferoffset + i] = data[fieldoffset + i];
                ++nCharsRead;
            }

            return nCharsRead;
        }

        public IDataReader GetData(int i) {
            return null;
        }

        public string GetDataTypeName(int i) {
            return GetFieldType(i).Name;
        }

        public DateTime GetDateTime(int i) {
            return (DateTime)mRecord[i];
        }

        public decimal GetDecimal(int i) {
            return (decimal)mRecord[i];
        }

        /// <summary>
        /// Unlike the Convert-based getters such as GetInt32, an unboxing cast needs the stored
        /// value to be exactly this type.
        /// </summary>
        public double GetDouble(int i) {
            return (double)mRecord[i];
        }

        public virtual Type GetFieldType(int i) {
            return mTable.Schema[i].Type.SystemType;
        }

        public float GetFloat(int i) {
            return (float)mRecord[i];
        }

        public Guid GetGuid(int i) {
            return (Guid)mRecord[i];
        }

        public short GetInt16(int i) {
            return System.Convert.ToInt16(mRecord[i]);
        }

        public virtual int GetInt32(int i) {
            return System.Convert.ToInt32(mRecord[i]);
        }

        public long GetInt64(int i) {
            return System.Convert.ToInt64(mRecord[i]);
        }

        public string GetName(int i) {
            return mTable.Schema[i].Name;
        }

        public int GetOrdinal(string name) {
            // Takes the Number of the first column whose Name matches exactly; First throws
            // InvalidOperationException when no column matches.
            return mTable.Schema.Columns.Number().Where(c => c.Item.Name == name).Select(c => c.Number).First();
        }

        public virtual string GetString(int i) {
            return mRecord[i].ToString();
        }

        public virtual object GetValue(int i) {
            return mRecord[i];
        }

        /// <summary>
        /// values must have room for every column; the number of columns copied is returned.
        /// </summary>
        public int GetValues(object[] values) {
            for (int i = 0; i < mTable.Schema.Columns.Count(); i++) {
                values[i] = mRecord[i];
            }
            return mTable.Schema.Columns.Count();
        }

        public bool IsDBNull(int i) {
            return mRecord[i] == DBNull.Value;
        }

        public object this[string name] {
            get { throw new NotSupportedException(); }
        }

        public object this[int i] {
            get {
                return mRecord[i];
            }
        }
        #endregion
    }
}
