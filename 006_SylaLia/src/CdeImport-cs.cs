/*
 * Describes the in-memory rows and tables for the "cdeimport" schema: exchange tables, the columns
 * of those tables, and key-substitution columns. Each row class keeps its data in public fields
 * and exposes them twice through oper.access, once as static functions taking a row and once as
 * instance methods. Rows also render themselves for dumps as separator-joined cells, an HTML
 * property grid and a parenthesised ToString. Each nested TABLE binds a row type to a schema and
 * table name and publishes a column array whose getters read those same fields. Column rows hold
 * two lazy references that resolve the owning table and the column type through lookups on the
 * top-level CdeImport instance.
 */
namespace SylaLia
{
    using System;
    using System.Collections.Generic;
    using System.Transactions;
    using CoSql.Runtime;
    using FLib;
    using NData;
    using NExtensions;
    using NLog;
    using NBuild;
    using NAlgorithms;
    public partial class CdeImport
    {
        public partial class SCHEMA__cdeimport
        {
            public partial class ROW__exchange_table_info : System.IEquatable<SCHEMA__cdeimport.ROW__exchange_table_info>, CoSql.Runtime.IMemoryTableRow
            {
                /// <summary>
                /// Memory table of exchange table rows, registered under schema "cdeimport" and
                /// table name "exchange_table_info" by the base constructor call.
                /// </summary>
                public class TABLE : MemoryTable<ROW__exchange_table_info>
                {
                    /// <summary>
                    /// One column per row field, each named with an "@" prefix. The order here must
                    /// match ColumnNames, because the two are read side by side. max_version is
                    /// read as int? and primary_key_column_count as plain int, so only max_version
                    /// can yield null among the typed getters.
                    /// </summary>
                    public readonly TableColumn<ROW__exchange_table_info>[] columns =  new TableColumn<ROW__exchange_table_info>[]{new TableColumn<ROW__exchange_table_info>("@table_name"){GetValue = (ROW__exchange_table_info row) => oper.access(row.table_name)}, new TableColumn<ROW__exchange_table_info>("@is_param_table"){GetValue = (ROW__exchange_table_info row) => oper.access(row.is_param_table)}, new TableColumn<ROW__exchange_table_info>("@max_version"){GetValue = (ROW__exchange_table_info row) => oper.access<int?>(row.max_version)}, new TableColumn<ROW__exchange_table_info>("@is_disabled"){GetValue = (ROW__exchange_table_info row) => oper.access(row.is_disabled)}, new TableColumn<ROW__exchange_table_info>("@is_outdated"){GetValue = (ROW__exchange_table_info row) => oper.access<CoSql.Runtime.IntBool>(row.is_outdated)}, new TableColumn<ROW__exchange_table_info>("@is_skipped"){GetValue = (ROW__exchange_table_info row) => oper.access<CoSql.Runtime.IntBool>(row.is_skipped)}, new TableColumn<ROW__exchange_table_info>("@primary_key_column_count"){GetValue = (ROW__exchange_table_info row) => oper.access<int>(row.primary_key_column_count)}, new TableColumn<ROW__exchange_table_info>("@single_pk_column_is_ref"){GetValue = (ROW__exchange_table_info row) => oper.access<CoSql.Runtime.IntBool>(row.single_pk_column_is_ref)}, new TableColumn<ROW__exchange_table_info>("@staging_table_name"){GetValue = (ROW__exchange_table_info row) => oper.access<string>(row.staging_table_name)}, new TableColumn<ROW__exchange_table_info>("@free_keys_table_name"){GetValue = (ROW__exchange_table_info row) => oper.access<string>(row.free_keys_table_name)}, new TableColumn<ROW__exchange_table_info>("@columns_def"){GetValue = (ROW__exchange_table_info row) => oper.access<string>(row.columns_def)}, new TableColumn<ROW__exchange_table_info>("@create_table_stmt"){GetValue = (ROW__exchange_table_info row) => oper.access<string>(row.create_table_stmt)}};
                    public TABLE() : base("cdeimport", "exchange_table_info")
                    {
                    }
                    
                    /// <summary>
                    /// Returns the same array instance on every call, so a caller that changes an
                    /// element changes it for every later caller.
                    /// </summary>
                    public CoSql.Runtime.TableColumn[] Columns()
                    {
                        return this.columns;
                    }
                    
                    public override string ColumnNames(string separator)
                    {
                        // With separator "," this yields
                        // "table_name,is_param_table,max_version,...,create_table_stmt": twelve
                        // names in the columns array order, without the "@" prefix.
                        return "table_name" + separator + "is_param_table" + separator + "max_version" + separator + "is_disabled" + separator + "is_outdated" + separator + "is_skipped" + separator + "primary_key_column_count" + separator + "single_pk_column_is_ref" + separator + "staging_table_name" + separator + "free_keys_table_name" + separator + "columns_def" + separator + "create_table_stmt";
                    }
                }
            }
            
            /// <summary>
            /// Row describing one column of an exchange table. IEquatable compares identity only,
            /// so two rows with equal field values are still unequal through that interface.
            /// </summary>
            public class ROW__exchange_column_info : System.IEquatable<SCHEMA__cdeimport.ROW__exchange_column_info>, CoSql.Runtime.IMemoryTableRow
            {
                public string table_name;
                public string column_name;
                /// <summary>
                /// IntBool flag fields default to default(IntBool) in the constructor, except
                /// is_nullable.
                /// </summary>
                public CoSql.Runtime.IntBool is_disabled;
                public string exchange_data_type;
                public CoSql.Runtime.IntBool is_primary_key;
                /// <summary>
                /// Starts as 1 in the constructor, so a new column counts as nullable until it is
                /// set otherwise.
                /// </summary>
                public CoSql.Runtime.IntBool is_nullable;
                /// <summary>
                /// Holds SQL text rather than a value; its initial value is the four-character
                /// literal "null", not a C# null reference.
                /// </summary>
                public string default_value_sql;
                /// <summary>
                /// Name of another table, or null when unset; the constructor leaves it null.
                /// </summary>
                public string references_table;
                public CoSql.Runtime.IntBool use_to_update_working_table;
                /// <summary>
                /// Resolved from table_name when first read, so table_name should hold its final
                /// value before anything reads this reference.
                /// </summary>
                public System.Lazy<SCHEMA__cdeimport.ROW__exchange_table_info> table_ref;
                /// <summary>
                /// Resolved from exchange_data_type through find_cde_column_type2 when first read,
                /// with the same ordering rule as table_ref.
                /// </summary>
                public System.Lazy<SCHEMA__cdeimport.ROW__cde_column_type> type_ref;
                
                /// <summary>
                /// Identity comparison: a copy of a row with identical fields does not compare
                /// equal here.
                /// </summary>
                bool System.IEquatable<SCHEMA__cdeimport.ROW__exchange_column_info>.Equals(SCHEMA__cdeimport.ROW__exchange_column_info other)
                {
                    return object.ReferenceEquals(this, other);
                }
                
                /// <summary>
                /// The static accessors take the row as a parameter so they can be passed as
                /// functions, for example as selectors over a table. The instance accessors further
                /// down return the same values.
                /// </summary>
                public static string _table_name(ROW__exchange_column_info row)
                {
                    return oper.access(row.table_name);
                }
                
                public static string _column_name(ROW__exchange_column_info row)
                {
                    return oper.access(row.column_name);
                }
                
                public static CoSql.Runtime.IntBool _is_disabled(ROW__exchange_column_info row)
                {
                    return oper.access(row.is_disabled);
                }
                
                public static string _exchange_data_type(ROW__exchange_column_info row)
                {
                    return oper.access(row.exchange_data_type);
                }
                
                public static CoSql.Runtime.IntBool _is_primary_key(ROW__exchange_column_info row)
                {
                    return oper.access(row.is_primary_key);
                }
                
                public static CoSql.Runtime.IntBool _is_nullable(ROW__exchange_column_info row)
                {
                    return oper.access(row.is_nullable);
                }
                
                public static string _default_value_sql(ROW__exchange_column_info row)
                {
                    return oper.access(row.default_value_sql);
                }
                
                public static string _references_table(ROW__exchange_column_info row)
                {
                    return oper.access(row.references_table);
                }
                
                public static CoSql.Runtime.IntBool _use_to_update_working_table(ROW__exchange_column_info row)
                {
                    return oper.access(row.use_to_update_working_table);
                }
                
                /// <summary>
                /// The field holds a Lazy&lt;T&gt; and this returns the unwrapped row, so the first
                /// read runs the find_exchange_table_info lookup.
                /// </summary>
                public static SCHEMA__cdeimport.ROW__exchange_table_info _table_ref(ROW__exchange_column_info row)
                {
                    return oper.access<SCHEMA__cdeimport.ROW__exchange_table_info>(row.table_ref);
                }
                
                /// <summary>
                /// Unwraps type_ref, running the column-type lookup on first read in the same way
                /// as _table_ref.
                /// </summary>
                public static SCHEMA__cdeimport.ROW__cde_column_type _type_ref(ROW__exchange_column_info row)
                {
                    return oper.access<SCHEMA__cdeimport.ROW__cde_column_type>(row.type_ref);
                }
                
                /// <summary>
                /// Instance forms of the static accessors above, reading the same fields through
                /// oper.access.
                /// </summary>
                public string _table_name()
                {
                    return oper.access(this.table_name);
                }
                
                public string _column_name()
                {
                    return oper.access(this.column_name);
                }
                
                public CoSql.Runtime.IntBool _is_disabled()
                {
                    return oper.access(this.is_disabled);
                }
                
                public string _exchange_data_type()
                {
                    return oper.access(this.exchange_data_type);
                }
                
                public CoSql.Runtime.IntBool _is_primary_key()
                {
                    return oper.access(this.is_primary_key);
                }
                
                public CoSql.Runtime.IntBool _is_nullable()
                {
                    return oper.access(this.is_nullable);
                }
                
                public string _default_value_sql()
                {
                    return oper.access(this.default_value_sql);
                }
                
                public string _references_table()
                {
                    return oper.access(this.references_table);
                }
                
                public CoSql.Runtime.IntBool _use_to_update_working_table()
                {
                    return oper.access(this.use_to_update_working_table);
                }
                
                public SCHEMA__cdeimport.ROW__exchange_table_info _table_ref()
                {
                    return oper.access<SCHEMA__cdeimport.ROW__exchange_table_info>(this.table_ref);
                }
                
                public SCHEMA__cdeimport.ROW__cde_column_type _type_ref()
                {
                    return oper.access<SCHEMA__cdeimport.ROW__cde_column_type>(this.type_ref);
                }
                
                /// <summary>
                /// The top-level CdeImport is captured only by the two lazy lookups, which reach
                /// its cdeimport member to find the referenced table and type rows.
                /// </summary>
                public ROW__exchange_column_info(CdeImport __topLevel__)
                {
                    // Every field is set through oper.Assign, including the nulls, so fields start
                    // from a defined value rather than from the CLR default alone.
                    oper.Assign(ref this.table_name, oper.access((string)null));
                    oper.Assign(ref this.column_name, oper.access((string)null));
                    oper.Assign(ref this.is_disabled, oper.access(default(CoSql.Runtime.IntBool)));
                    oper.Assign(ref this.exchange_data_type, oper.access((string)null));
                    oper.Assign(ref this.is_primary_key, oper.access(default(CoSql.Runtime.IntBool)));
                    // The int 1 is assigned into an IntBool field, so nullable is the default
                    // state of a new column.
                    oper.Assign(ref this.is_nullable, oper.access<int>(1));
                    // Default expression is the SQL keyword text "null", so emitting it into SQL
                    // gives a null default without a special case.
                    oper.Assign(ref this.default_value_sql, oper.access("null"));
                    oper.Assign(ref this.references_table, oper.access((string)null));
                    oper.Assign(ref this.use_to_update_working_table, oper.access(default(CoSql.Runtime.IntBool)));
                    // The lambda reads this.table_name when it runs, not when the constructor
                    // runs, so a table_name assigned after construction is still used for the
                    // lookup.
                    this.table_ref = VarInit.CreateLazy<SCHEMA__cdeimport.ROW__exchange_table_info>(() => __topLevel__.cdeimport.find_exchange_table_info.invoke(oper.access(this.table_name)));
                    // Keyed by exchange_data_type, read at evaluation time like table_ref, so
                    // setting the type after construction is still seen.
                    this.type_ref = VarInit.CreateLazy<SCHEMA__cdeimport.ROW__cde_column_type>(() => __topLevel__.cdeimport.find_cde_column_type2.invoke(oper.access(this.exchange_data_type)));
                }
                
                string CoSql.Runtime.IMemoryTableRow.SeparatedValues(string separator)
                {
                    // Builds one dump line of eleven cells in the TABLE column order, each
                    // formatted by FormatDumpTableCell. The two reference columns go through the
                    // generic to_string overload instead of the object one.
                    return MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.table_name))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.column_name))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.is_disabled))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.exchange_data_type))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.is_primary_key))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.is_nullable))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.default_value_sql))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.references_table))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string((object)this.use_to_update_working_table))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string<SCHEMA__cdeimport.ROW__exchange_table_info>(this.table_ref))
                        + separator + MemoryTable.FormatDumpTableCell(StringConvertor.to_string<SCHEMA__cdeimport.ROW__cde_column_type>(this.type_ref));
                }
                
                KeyValuePair<string, string> CoSql.Runtime.IMemoryTableRow.DefaultAttribute()
                {
                    // Uses table_name as the key/value pair that identifies the row, so several
                    // columns of one table share the same attribute value.
                    return new KeyValuePair<string, string>("table_name", StringConvertor.to_string((object)this.table_name));
                }
                
                string CoSql.Runtime.IMemoryTableRow.HtmlPropertyGrid()
                {
                    // Header row, then one row per field in column order, each value formatted by
                    // FormatDumpTableCell. The class names propgrid, propgridheader, propgridrow,
                    // propname and propvalue are what any styling has to target.
                    return "<table class='propgrid'>"
                        + "<tr class='propgridheader'><td>column name</td><td>value</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>table_name</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.table_name) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>column_name</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.column_name) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>is_disabled</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.is_disabled) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>exchange_data_type</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.exchange_data_type) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>is_primary_key</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.is_primary_key) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>is_nullable</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.is_nullable) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>default_value_sql</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.default_value_sql) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>references_table</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.references_table) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>use_to_update_working_table</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(this.use_to_update_working_table) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>table_ref</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell<SCHEMA__cdeimport.ROW__exchange_table_info>(this.table_ref) + "</td></tr>"
                        + "<tr class='propgridrow'><td class='propname'>type_ref</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell<SCHEMA__cdeimport.ROW__cde_column_type>(this.type_ref) + "</td></tr>"
                        + "</table>";
                }
                
                public override string ToString()
                {
                    // Each field appears as "(name value)" with no separator, for example
                    // "(table_name t)(column_name c)(is_disabled ...)", ending with the two
                    // references.
                    return "(table_name " + StringConvertor.to_string((object)this.table_name) + ")"
                        + "(column_name " + StringConvertor.to_string((object)this.column_name) + ")"
                        + "(is_disabled " + StringConvertor.to_string((object)this.is_disabled) + ")"
                        + "(exchange_data_type " + StringConvertor.to_string((object)this.exchange_data_type) + ")"
                        + "(is_primary_key " + StringConvertor.to_string((object)this.is_primary_key) + ")"
                        + "(is_nullable " + StringConvertor.to_string((object)this.is_nullable) + ")"
                        + "(default_value_sql " + StringConvertor.to_string((object)this.default_value_sql) + ")"
                        + "(references_table " + StringConvertor.to_string((object)this.references_table) + ")"
                        + "(use_to_update_working_table " + StringConvertor.to_string((object)this.use_to_update_working_table) + ")"
                        + "(table_ref " + StringConvertor.to_string<SCHEMA__cdeimport.ROW__exchange_table_info>(this.table_ref) + ")"
                        + "(type_ref " + StringConvertor.to_string<SCHEMA__cdeimport.ROW__cde_column_type>(this.type_ref) + ")";
                }
                
                /// <summary>
                /// Memory table of exchange column rows, registered under schema "cdeimport" and
                /// table name "exchange_column_info".
                /// </summary>
                public class TABLE : MemoryTable<ROW__exchange_column_info>
                {
                    /// <summary>
                    /// Eleven columns, including the two reference columns, whose getters unwrap
                    /// the lazy values and so can run the lookups when a column value is read.
                    /// </summary>
                    public readonly TableColumn<ROW__exchange_column_info>[] columns =  new TableColumn<ROW__exchange_column_info>[]{new TableColumn<ROW__exchange_column_info>("@table_name"){GetValue = (ROW__exchange_column_info row) => oper.access(row.table_name)}, new TableColumn<ROW__exchange_column_info>("@column_name"){GetValue = (ROW__exchange_column_info row) => oper.access(row.column_name)}, new TableColumn<ROW__exchange_column_info>("@is_disabled"){GetValue = (ROW__exchange_column_info row) => oper.access(row.is_disabled)}, new TableColumn<ROW__exchange_column_info>("@exchange_data_type"){GetValue = (ROW__exchange_column_info row) => oper.access(row.exchange_data_type)}, new TableColumn<ROW__exchange_column_info>("@is_primary_key"){GetValue = (ROW__exchange_column_info row) => oper.access(row.is_primary_key)}, new TableColumn<ROW__exchange_column_info>("@is_nullable"){GetValue = (ROW__exchange_column_info row) => oper.access(row.is_nullable)}, new TableColumn<ROW__exchange_column_info>("@default_value_sql"){GetValue = (ROW__exchange_column_info row) => oper.access(row.default_value_sql)}, new TableColumn<ROW__exchange_column_info>("@references_table"){GetValue = (ROW__exchange_column_info row) => oper.access(row.references_table)}, new TableColumn<ROW__exchange_column_info>("@use_to_update_working_table"){GetValue = (ROW__exchange_column_info row) => oper.access(row.use_to_update_working_table)}, new TableColumn<ROW__exchange_column_info>("@table_ref"){GetValue = (ROW__exchange_column_info row) => oper.access<SCHEMA__cdeimport.ROW__exchange_table_info>(row.table_ref)}, new TableColumn<ROW__exchange_column_info>("@type_ref"){GetValue = (ROW__exchange_column_info row) => oper.access<SCHEMA__cdeimport.ROW__cde_column_type>(row.type_ref)}};
                    public TABLE() : base("cdeimport", "exchange_column_info")
                    {
                    }
                    
                    /// <summary>
                    /// Returns the shared columns array, not a copy.
                    /// </summary>
                    public CoSql.Runtime.TableColumn[] Columns()
                    {
                        return this.columns;
                    }
                    
                    public override string ColumnNames(string separator)
                    {
                        // Same eleven names and order as the columns array and SeparatedValues,
                        // without the "@" prefix.
                        return "table_name" + separator + "column_name" + separator + "is_disabled" + separator + "exchange_data_type" + separator + "is_primary_key" + separator + "is_nullable" + separator + "default_value_sql" + separator + "references_table" + separator + "use_to_update_working_table" + separator + "table_ref" + separator + "type_ref";
                    }
                }
            }
            
            public partial class ROW__key_substitution_column : System.IEquatable<SCHEMA__cdeimport.ROW__key_substitution_column>, CoSql.Runtime.IMemoryTableRow
            {
                /// <summary>
                /// Key-substitution rows carry only name, type, nullability and default text, with
                /// no table name and no lazy references, so nothing here is resolved against other
                /// tables.
                /// </summary>
                public string column_name;
                public string exchange_data_type;
                public CoSql.Runtime.IntBool is_nullable;
                public string default_value_sql;
                
                /// <summary>
                /// Identity comparison, as with exchange column rows.
                /// </summary>
                bool System.IEquatable<SCHEMA__cdeimport.ROW__key_substitution_column>.Equals(SCHEMA__cdeimport.ROW__key_substitution_column other)
                {
                    return object.ReferenceEquals(this, other);
                }
                
                /// <summary>
                /// Static accessors, usable as functions over rows; the instance methods below
                /// return the same fields.
                /// </summary>
                public static string _column_name(ROW__key_substitution_column row)
                {
                    return oper.access(row.column_name);
                }
                
                public static string _exchange_data_type(ROW__key_substitution_column row)
                {
                    return oper.access(row.exchange_data_type);
                }
                
                public static CoSql.Runtime.IntBool _is_nullable(ROW__key_substitution_column row)
                {
                    return oper.access(row.is_nullable);
                }
                
                public static string _default_value_sql(ROW__key_substitution_column row)
                {
                    return oper.access(row.default_value_sql);
                }
                
                public string _column_name()
                {
                    return oper.access(this.column_name);
                }
                
                public string _exchange_data_type()
                {
                    return oper.access(this.exchange_data_type);
                }
                
                public CoSql.Runtime.IntBool _is_nullable()
                {
                    return oper.access(this.is_nullable);
                }
                
                public string _default_value_sql()
                {
                    return oper.access(this.default_value_sql);
                }
                
                /// <summary>
                /// The top-level instance is accepted but unused, since this row has no lookups.
                /// </summary>
                public ROW__key_substitution_column(CdeImport __topLevel__)
                {
                    oper.Assign(ref this.column_name, oper.access((string)null));
                    oper.Assign(ref this.exchange_data_type, oper.access((string)null));
                    // Unlike exchange column rows, is_nullable starts as default(IntBool) here
                    // rather than 1.
                    oper.Assign(ref this.is_nullable, oper.access(default(CoSql.Runtime.IntBool)));
                    // Starts as a null reference, not the "null" SQL text used by exchange column
                    // rows, so code emitting this default has to handle the null case.
                    oper.Assign(ref this.default_value_sql, oper.access((string)null));
                }
            }
        }
    }
}
