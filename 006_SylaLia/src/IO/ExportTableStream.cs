/*
 * Writes a table export file in a fixed layout. An ASCII signature and an int version go straight
 * to mfStream. Every later value goes through a Unicode BinaryWriter over mStream, on a base
 * opened for writing in compress mode. Callers chain small writer objects in order:
 * WriteStreamHeader gives a DatabaseVersionWriter, whose Write gives a TableHeaderWriter, which
 * gives a TableDataWriter; each table's data write returns a new TableHeaderWriter for the next
 * table. Row values reach the stream through RecordWriter, which each column type calls back with
 * its value.
 */
namespace SylaLia.IO {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using System.Data;

    using FLib;

    internal class ExportTableStream : TableStream {
        /// <summary>
        /// Null until Start runs, and every Write overload dereferences it, so no value can be
        /// written before the signature.
        /// </summary>
        protected BinaryWriter mWriter;

        public ExportTableStream(string path)
            : base(path, FileMode.Create, FileAccess.Write, System.IO.Compression.CompressionMode.Compress) {
        }

        /// <summary>
        /// Writes the signature at once, so a stream made this way must not also call
        /// WriteStreamHeader, which would write it a second time.
        /// </summary>
        public ExportTableStream(string path, int nFilever)
            : base(path, FileMode.Create, FileAccess.Write, System.IO.Compression.CompressionMode.Compress) {
            this.Start(nFilever);
        }

        public DatabaseVersionWriter WriteStreamHeader(int nStreamVersion) {
            // Пишем сигнатуру файла
            Start(nStreamVersion);
            return new DatabaseVersionWriter(this);
        }


        /// <summary>
        /// The signature and version bypass mWriter and go to mfStream, matching the 11-byte and
        /// 4-byte reads in the ImportTableStream constructor; only after that is mWriter created
        /// over mStream.
        /// </summary>
        protected void Start(int nFilever) {
            byte[] data = Encoding.ASCII.GetBytes("CADLIB_DATA");
            mfStream.Write(data, 0, data.Length);
            data = BitConverter.GetBytes(nFilever);
            mfStream.Write(data, 0, data.Length);
            // Unicode must match the encoding of ImportTableStream's BinaryReader, or strings from
            // Write(string) read back wrong.
            mWriter = new BinaryWriter(this.mStream, Encoding.Unicode);
        }

        /// <summary>
        /// Closing mWriter also closes mStream beneath it, BinaryWriter's default, before
        /// base.Close runs; nulling the field makes a repeated Close skip it.
        /// </summary>
        public override void Close() {
            if (mWriter != null) {
                mWriter.Close();
                mWriter = null;
            }
            base.Close();
        }

        public void Write(int data) {
            mWriter.Write(data);
        }

        public void Write(string data) {
            mWriter.Write(data);
        }

        public void Write(byte data) {
            mWriter.Write(data);
        }

        public void Write(bool data) {
            mWriter.Write(data);
        }

        public void Write(byte[] data) {
            mWriter.Write(data);
        }

        public void Write(short data) {
            mWriter.Write(data);
        }

        public void Write(double data) {
            mWriter.Write(data);
        }

        public void Write(long data) {
            mWriter.Write(data);
        }


        /// <summary>
        /// Записать в поток поток, определенных в столбце nColumn в резутлтате чтения из базы
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="nColumn"></param>
        public void WriteBinary(IDataRecord reader, int nColumn) {
            // The byte count must come before the bytes, but IDataRecord.GetBytes gives no length
            // up front, so the field is first copied to a temp file in 64 KB chunks while nBytes
            // totals them. Example: a 70000-byte field reads 65536 and then 4464 bytes, and the
            // next call returns 0, ending the loop with nBytes at 70000.
            long nBytes = 0;
            long nCurrBlock = 0;
            
            //  Сначала сохранем потом во временый поток, потому что сразу мы не узнаем чситву байт потока
            string strTempFileName = Path.GetTempFileName();

            using (FileStream ftemp = new FileStream(strTempFileName, FileMode.Open, FileAccess.Write)) {
                byte[] data = new byte[0x10000];

                do {
                    nCurrBlock = reader.GetBytes(nColumn, nBytes, data, 0, data.Length);
                    if (nCurrBlock == 0) break;
                    ftemp.Write(data, 0, (int)nCurrBlock);
                    nBytes += nCurrBlock;
                } while (true);
            }

            // Записываем сначало размер потока
            using (FileStream fRead = new FileStream(strTempFileName, FileMode.Open, FileAccess.Read)) {
                byte[] data = new byte[0x10000];

                // The count goes to mStream as a 4-byte int, matching
                // ImportTableStream.ReadBinary, which reads an Int32 and then that many bytes.
                byte[] dataCount = BitConverter.GetBytes((int)nBytes);
                mStream.Write(dataCount, 0, dataCount.Length);

                do {
                    nCurrBlock = fRead.Read(data, 0, data.Length);
                    if (nCurrBlock == 0) break;
                    mStream.Write(data, 0, (int)nCurrBlock);
                } while (true);
            }
            // A failure to delete the temp file is swallowed, so it cannot fail an export whose
            // bytes are already written.
            try {
                File.Delete(strTempFileName);
            } catch {}
        }

        public void WriteByte(byte data) {
            mWriter.Write(data);
        }

        /// <summary>
        /// Turns each visited value into a presence byte of 1 followed by its payload, or a single
        /// 0 for null; RecordReader on the import side reads fields in the same order.
        /// </summary>
        private class RecordWriter : IDataExchangeColumnVisitor {
            private readonly ExportTableStream mStream;

            public RecordWriter(ExportTableStream stream) {
                mStream = stream;
            }

            public void VisitNull() {
                mStream.WriteByte(0);
            }

            public void Visit(String value) {
                mStream.WriteByte(1);
                mStream.Write(value);
            }

            public void Visit(int value) {
                mStream.WriteByte(1);
                mStream.Write(value);
            }

            public void Visit(short value) {
                mStream.WriteByte(1);
                mStream.Write(value);
            }

            public void Visit(byte value) {
                mStream.WriteByte(1);
                mStream.Write(value);
            }

            public void Visit(double value) {
                mStream.WriteByte(1);
                mStream.Write(value);
            }

            public void Visit(DateTime value) {
                mStream.WriteByte(1);
                mStream.Write(value.ToBinary());
            }

            public void Visit(bool value) {
                mStream.WriteByte(1);
                mStream.Write(value);
            }

            /// <summary>
            /// Written with a length prefix so the reader can load it through ReadBinary and hand
            /// the bytes to the Guid constructor.
            /// </summary>
            public void Visit(Guid value) {
                var data = value.ToByteArray();
                mStream.WriteByte(1);
                mStream.Write(data.Length);
                mStream.Write(data);
            }

            /// <summary>
            /// In-memory arrays are rejected; binary columns must arrive through the overload
            /// below, which streams them from the record.
            /// </summary>
            public void VisitBinary(byte[] data) {
                throw new NotSupportedException();
            }

            public void VisitBinary(IDataRecord row, int column) {
                mStream.WriteByte(1);
                mStream.WriteBinary(row, column);
            }
        }

        public class DatabaseVersionWriter {
            private readonly ExportTableStream mStream;

            public DatabaseVersionWriter(ExportTableStream stream) {
                mStream = stream;
            }

            public TableHeaderWriter Write(int nDbVersion) {
                mStream.Write(nDbVersion);
                return new TableHeaderWriter(mStream);
            }
        }


        public class TableHeaderWriter {
            private readonly ExportTableStream mStream;

            public TableHeaderWriter(ExportTableStream stream) {
                mStream = stream;
            }

            /// <summary>
            /// Writes bExtended first, then name, version, length, and the column list as a count
            /// followed by each string and int pair. columns is enumerated twice, once by Count and
            /// once by foreach, so it must yield the same items both times.
            /// </summary>
            public TableDataWriter Write(string strName, int nVersion, bool bExtended, int nLength, IEnumerable<Tuple<String, int>> columns) {
                mStream.Write(bExtended);
                mStream.Write(strName);
                mStream.Write(nVersion);
                mStream.Write(nLength);

                // Пишем структуру полей таблицы
                mStream.Write(columns.Count());
                foreach (var column in columns) {
                    mStream.Write(column.Item1);
                    mStream.Write(column.Item2);
                }

                return new TableDataWriter(mStream);
            }
        }


        public class TableDataWriter {
            private readonly ExportTableStream mStream;
            private readonly RecordWriter mRecordWriter;

            public TableDataWriter(ExportTableStream stream) {
                mStream = stream;
                mRecordWriter = new RecordWriter(stream);
            }

            /// <summary>
            /// Each row hands every column its zero-based position and the shared RecordWriter, so
            /// columns must come in the order declared in the header; rowsWritten reports how many
            /// rows were visited.
            /// </summary>
            public TableHeaderWriter Write(IEnumerable<IDataRecord> rows, IEnumerable<DataExchangeColumnType> columns, out int rowsWritten) {
                var nRows = 0;

                foreach (var row in rows) {
                    var nColumn = 0;
                    foreach (var column in columns) {
                        column.GetValue(row, nColumn++, mRecordWriter);
                    }
                    ++nRows;
                }

                rowsWritten = nRows;
                return new TableHeaderWriter(mStream);
            }
        }
    }
}
