/*
 * Reads the leading parts of an import table stream: an optional database version, one table
 * description and its column list. Which fields are read depends on the stream's version flags.
 */
using System;
using FLib;
using CoSql.Runtime;
using SyleVik;
using NBuild;
using NLog;
using NLog.Targets;
using System.Collections.Generic;
using SylaLia.IO;
namespace SylaLia
{
    internal static class cde
    {
        public static int? read_db_version(ImportTableStream stream)
        {
            // Reads only when the version supports it, so skipping it leaves the stream position
            // unchanged.
            if (StreamVersion.SupportsDatabaseVersioning(stream.Version))
            {
                return stream.ReadInt32();
            }
            return null; 
        }


        public class CdeTableInfo
        {
            public string table_name;
            public int version;
            public int row_count;
            public bool is_param_table;
        }

        public static IEnumerable<CdeTableInfo> LOAD__table_info(ImportTableStream stream)
        {
            // The object initializer runs in textual order, which fixes the read order: the flag
            // (only for extended-table versions), then name, version and row count. Nothing is
            // read until the sequence is enumerated.
            yield return new CdeTableInfo
                {
                    is_param_table = StreamVersion.SupportsExtendedTables(stream.Version) ? stream.ReadBool() : false,
                    table_name = stream.ReadString(),
                    version = stream.ReadInt32(),
                    row_count = stream.ReadInt32()
                };
        }  
        
        public class CdeColumn
        {
            public int ordinal;
            public string column_name;
            public int type_code;
        }

        public static IEnumerable<CdeColumn> LOAD__column_info(ImportTableStream stream)
        {
            // The count comes first, and zero or a negative count yields no columns. Ordinals
            // start at 1, so three columns get 1, 2 and 3.
            int nc = stream.ReadInt32();
            for (int i = 0; i < nc; i++)
            {

                yield return new CdeColumn
                {
                    ordinal = i + 1,
                    column_name = stream.ReadString(),
                    type_code = stream.ReadInt32()
                };

            }
        }



        public static IEnumerable<int> LOAD__with_cde_stream(
            CdeImport.SCHEMA__cdeimport.ROW__input_file_info ifi, Action<CdeImport.SCHEMA__cdeimport.ROW__input_file_info, ImportTableStream> read_cde)
        {
            // The stream is disposed as soon as read_cde returns, so read_cde must finish
            // enumerating any lazy loader on it before returning. Being an iterator, this method
            // opens the file only when enumerated, and its single 0 marks completion.
            using (ImportTableStream stream = new ImportTableStream(ifi.path))
            {
                read_cde(ifi, stream);
            }
            yield return 0;
        }
    }
}
