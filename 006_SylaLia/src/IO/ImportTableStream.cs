/*
 * Reads files written by ExportTableStream. The constructor checks the 11-byte ASCII signature and
 * the 4-byte version from mfStream, then a Unicode BinaryReader over mStream serves every typed
 * read. Tables yields CDETable objects one after another from the current position until
 * CDETable.FromStream returns null.
 */
namespace SylaLia.IO {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Text;
    using FLib;

    public class ImportTableStream : TableStream {
        readonly CdeStreamVersion mVersion;

        protected readonly BinaryReader mReader;
        
        public ImportTableStream(String path) : base(path, FileMode.Open, FileAccess.Read, System.IO.Compression.CompressionMode.Decompress) {
            // Проверяем формат файла
            var data = new byte[11];
            // A short read or any other signature rejects the file before a reader is created.
            if (mfStream.Read(data, 0, 11) < 11 || Encoding.ASCII.GetString(data) != "CADLIB_DATA")
                throw new Exception(Common.Lang.Get("NEVERNYI", "Неверный формат файла экспорта"));

            // The 11-byte buffer is reused; only its first 4 bytes feed ToInt32.
            if (mfStream.Read(data, 0, 4) < 4)
                throw new Exception(Common.Lang.Get("NEVERNYI", "Неверный формат файла экспорта"));

            mVersion = new CdeStreamVersion(BitConverter.ToInt32(data, 0));
            mReader = new BinaryReader(this.mStream, Encoding.Unicode);
        }

        public CdeStreamVersion Version { get { return mVersion; } }

        /// <summary>
        /// Instead of throwing when the read fails, for example at end of stream, returns false
        /// with an empty string.
        /// </summary>
        public bool Read(out string s) {
            try {
                s = mReader.ReadString();
                return true;
            } catch (System.Exception) {
                s = "";
                return false;
            }
        }

        public int ReadInt32() {
            return mReader.ReadInt32();
        }

        public short ReadInt16() {
            return mReader.ReadInt16();
        }

        public byte ReadByte() {
            return mReader.ReadByte();
        }

        public bool ReadBool() {
            return mReader.ReadBoolean();
        }

        public string ReadString() {
            return mReader.ReadString();
        }

        public double ReadDouble() {
            return mReader.ReadDouble();
        }

        public long ReadLong() {
            return mReader.ReadInt64();
        }

        public byte[] ReadBytes(int nCount) {
            return mReader.ReadBytes(nCount);
        }

        /// <summary>
        /// Same layout as ExportTableStream.WriteBinary and the Guid writer: an Int32 count, then
        /// that many bytes.
        /// </summary>
        internal byte[] ReadBinary() {
            var nCount = ReadInt32();
            return ReadBytes(nCount);
        }

        public Guid ReadGuid() {
            return new Guid(ReadBinary());
        }

        public Option<int> ReadDbVersion() {
            // Stream versions without database versioning carry no such field, so nothing is read
            // and no bytes are consumed.
            if (StreamVersion.SupportsDatabaseVersioning(this.Version))
                return Option.Create(ReadInt32(), true);
            return None<int>.Value;
        }

        public IEnumerable<CDETable> Tables() {
            while (true) {
                var table = CDETable.FromStream(this);
                if (table == null)
                    break;
                yield return table;
            }
        }
    }
}
