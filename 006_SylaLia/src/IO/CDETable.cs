/*
 * Reads one table header from an import stream in a fixed order: an extended flag (present only in
 * stream versions that support it), then name, version, row count and column count, then a name
 * and type code for each column.
 */
namespace SylaLia.IO {
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Header of one table in a CDE stream; the rows follow it in the stream.
    /// </summary>
    public class CDETable {
        public string Name;
        public int Version;
        public bool IsExtended;
        public int Length;
        public CDESchema Schema;

        /// <summary>
        /// Returns null at the end of the stream.
        /// </summary>
        public static CDETable FromStream(ImportTableStream stream) {
            bool bExtended;
            string strName;
            try {
                // When the stream version lacks extended tables, the && skips ReadBool, so no byte
                // is consumed and the flag is false. Running out of data at this point means no
                // tables remain.
                bExtended = StreamVersion.SupportsExtendedTables(stream.Version) && stream.ReadBool();
            } catch (EndOfStreamException) {
                return null;
            }
            if (!stream.Read(out strName))
                return null;
            // Object initializers run in order, so Version is read before Length, matching the
            // layout in the stream.
            var table = new CDETable { Name = strName, IsExtended = bExtended, Version = stream.ReadInt32(), Length = stream.ReadInt32() };
            var nColumns = stream.ReadInt32();
            table.Schema = new CDESchema();
            for (int i = 0; i < nColumns; i++)
                table.Schema.Add(new CDEColumn { Name = stream.ReadString(), Type = DataExchangeColumnType.FromDataTypeCode(stream.ReadInt32()) });
            return table;
        }
    }

    public class CDESchema : List<CDEColumn> {
        public IEnumerable<CDEColumn> Columns { get { return this; } }
    }

    public class CDEColumn {
        public string Name;
        public DataExchangeColumnType Type;
    }
}
