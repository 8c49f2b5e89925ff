/*
 * Defines two row types of the cdeimport in-memory schema. The first describes one column: its
 * position, owning table name, type code, a link to its table row, and a link to its column type
 * row that is looked up from type_code through the top-level CdeImport object. The second pairs a
 * table name and column name with a table row. Each row type has a nested TABLE that names its
 * table and exposes per-field getter delegates. Each also implements IMemoryTableRow, so generic
 * table code can print a row as separated values, as an HTML property grid or as one key
 * attribute. Field order is repeated in ToString, the column array, ColumnNames, SeparatedValues
 * and the property grid, so adding or reordering a field means editing all five together.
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
    public partial class CdeImport
    {
        #region Cdestreaming

        

        public partial class  SCHEMA__cdeimport
        {
            public partial class  ROW__cde_table_info
            {
            }

            /// <summary>
            /// Row describing one column. The column type is not stored directly but looked up on
            /// demand from type_code. The table link is a plain reference that starts null and is
            /// set by the code that fills the row.
            /// </summary>
            public  class  ROW__cde_column_info : IEquatable<ROW__cde_column_info>, IMemoryTableRow
            {
                
                public override string ToString()
                {
                    // Builds a debug string with one parenthesised name-value pair per field, in
                    // declaration order, with no separator between the pairs.
                    return "" 
                        +"("+"ordinal"+" " +StringConvertor.to_string(ordinal ) +")"  
                        +"("+"table_name"+" " +StringConvertor.to_string(table_name ) +")"  
                        +"("+"column_name"+" " +StringConvertor.to_string(column_name ) +")"  
                        +"("+"type_code"+" " +StringConvertor.to_string(type_code ) +")"  
                        +"("+"type_ref"+" " +StringConvertor.to_string(type_ref ) +")"  
                        +"("+"table_ref"+" " +StringConvertor.to_string(table_ref ) +")"   
                    ;	             
                }
                
                public class TABLE : MemoryTable<ROW__cde_column_info> 
                { 
                    /// <summary>
                    /// Registers the table under schema cdeimport with table name cde_column_info
                    /// through the MemoryTable base constructor.
                    /// </summary>
                    public TABLE() : base("cdeimport", "cde_column_info") {  }  
                    
                    /// <summary>
                    /// Getter delegates in field order. These names carry an @ prefix while
                    /// ColumnNames lists them bare, so the two lists must stay matched by position.
                    /// type_ref is handed to oper.access as its Lazy wrapper and comes back typed
                    /// as the column type row.
                    /// </summary>
                    public readonly TableColumn<ROW__cde_column_info>[] columns = new TableColumn<ROW__cde_column_info>[] 
                    {  
                        new TableColumn<ROW__cde_column_info> ("@ordinal") {GetValue = (row => oper.access<int>(row.ordinal))},
                        new TableColumn<ROW__cde_column_info> ("@table_name") {GetValue = (row => oper.access<string>(row.table_name))},
                        new TableColumn<ROW__cde_column_info> ("@column_name") {GetValue = (row => oper.access<string>(row.column_name))},
                        new TableColumn<ROW__cde_column_info> ("@type_code") {GetValue = (row => oper.access<int>(row.type_code))},
                        new TableColumn<ROW__cde_column_info> ("@type_ref") {GetValue = (row => oper.access<ROW__cde_column_type>(row.type_ref))},
                        new TableColumn<ROW__cde_column_info> ("@table_ref") {GetValue = (row => oper.access<ROW__cde_table_info>(row.table_ref))}
                    };
                    
                    public TableColumn[] Columns()  
                    {  
                        // Returns the shared array itself, viewed as TableColumn[] through array
                        // covariance, so any change to its elements is seen by every later caller.
                        TableColumn[] columns = this.columns; 
                        return columns; 
                    }
                    public override string ColumnNames(string separator) 
                    { 
                        // Bare names in the same order as columns and SeparatedValues, so a header
                        // line built from this lines up with each row's SeparatedValues output.
                        return "ordinal" + separator +  "table_name" + separator +  "column_name" + separator +  "type_code" + separator +  "type_ref" + separator +  "table_ref";
                    }
                }

                string IMemoryTableRow.SeparatedValues(string separator)
                {
                    // Each field is converted to text and passed through FormatDumpTableCell
                    // before joining. This gives six cells to match the six names in ColumnNames,
                    // with no separator after the last cell.
                    return 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(ordinal))+ separator+ 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(table_name))+ separator+ 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(column_name))+ separator+ 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(type_code))+ separator+ 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(type_ref))+ separator+ 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(table_ref)) ;
                }

                KeyValuePair<string, string> IMemoryTableRow.DefaultAttribute()
                { 
                    // Reports ordinal as the row's representative name-value pair.
                    return new KeyValuePair<string, string>("ordinal", StringConvertor.to_string(ordinal)); 
                }

                string IMemoryTableRow.HtmlPropertyGrid()
                {
                    // Builds a two-column HTML table with one row per field. Unlike
                    // SeparatedValues, the raw field values go to FormatDumpTableCell without
                    // passing through StringConvertor first.
                    return  "<table class='propgrid'>" 
                    + "<tr class='propgridheader'><td>column name</td><td>value</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>ordinal</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(ordinal) +  "</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>table_name</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(table_name) +  "</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>column_name</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(column_name) +  "</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>type_code</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(type_code) +  "</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>type_ref</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(type_ref) +  "</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>table_ref</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(table_ref) +  "</td></tr>" 
                    +"</table>";
                }
                
                public  int  ordinal   ;
                public  string  table_name   ;
                public  string  column_name   ;
                public  int  type_code   ;
                /// <summary>
                /// Holds a factory built in the constructor from type_code rather than a stored
                /// row.
                /// </summary>
                public  Lazy<CdeImport.SCHEMA__cdeimport.ROW__cde_column_type>  type_ref   ;
                /// <summary>
                /// Starts null and must be assigned after construction to link the row to its
                /// table.
                /// </summary>
                public  ROW__cde_table_info  table_ref   ;
                /// <summary>
                /// Compares references only, so two rows holding identical values are equal only if
                /// they are the same object.
                /// </summary>
                bool  IEquatable<ROW__cde_column_info>.Equals(ROW__cde_column_info other)
                { 
                    return   this  == other; 
                }
                
                /// <summary>
                /// Static getters take the row as an argument so they can be passed as method
                /// groups; the instance getters below return the same fields.
                /// </summary>
                public  static  int  _ordinal  (ROW__cde_column_info row)
                {
                    return  oper.access<int>(((ROW__cde_column_info)(row)).ordinal);
                }
                
                public  static  string  _table_name  (ROW__cde_column_info row)
                {
                    return  oper.access<string>(((ROW__cde_column_info)(row)).table_name);
                }
                
                public  static  string  _column_name  (ROW__cde_column_info row)
                {
                    return  oper.access<string>(((ROW__cde_column_info)(row)).column_name);
                }
                
                public  static  int  _type_code  (ROW__cde_column_info row)
                {
                    return  oper.access<int>(((ROW__cde_column_info)(row)).type_code);
                }
                
                public  static  CdeImport.SCHEMA__cdeimport.ROW__cde_column_type  _type_ref  (ROW__cde_column_info row)
                {
                    return  oper.access<CdeImport.SCHEMA__cdeimport.ROW__cde_column_type>(((ROW__cde_column_info)(row)).type_ref);
                }
                
                public  static  ROW__cde_table_info  _table_ref  (ROW__cde_column_info row)
                {
                    return  oper.access<ROW__cde_table_info>(((ROW__cde_column_info)(row)).table_ref);
                }
                
                public  int  _ordinal  ()
                {
                    return  oper.access<int>(ordinal);
                }
                
                public  string  _table_name  ()
                {
                    return  oper.access<string>(table_name);
                }
                
                public  string  _column_name  ()
                {
                    return  oper.access<string>(column_name);
                }
                
                public  int  _type_code  ()
                {
                    return  oper.access<int>(type_code);
                }
                
                public  CdeImport.SCHEMA__cdeimport.ROW__cde_column_type  _type_ref  ()
                {
                    return  oper.access<CdeImport.SCHEMA__cdeimport.ROW__cde_column_type>(type_ref);
                }
                
                public  ROW__cde_table_info  _table_ref  ()
                {
                    return  oper.access<ROW__cde_table_info>(table_ref);
                }
                
                /// <summary>
                /// The type_ref lambda captures both this row and __topLevel__, so the row keeps
                /// its CdeImport instance reachable for as long as it lives.
                /// </summary>
                public  ROW__cde_column_info(CdeImport  __topLevel__)
                { 
                    // Both int fields receive 0 cast to long before oper.Assign stores it.
                    oper.Assign(ref  ordinal  ,  (long)  oper.access<int>( 0 ))  ; 
                    oper.Assign(ref  table_name  ,  oper.access<string>( (string)null ))  ; 
                    oper.Assign(ref  column_name  ,  oper.access<string>( (string)null ))  ; 
                    oper.Assign(ref  type_code  ,  (long)  oper.access<int>( 0 ))  ; 
                    // The lambda reads type_code when it runs, not now. Because Lazy<T> caches its
                    // first result, the lookup uses whatever type_code holds at the first read.
                    // For example, a row later given type_code 7 resolves find_cde_column_type(7),
                    // and changing type_code after that first read leaves type_ref as it was.
                    type_ref = VarInit.CreateLazy<CdeImport.SCHEMA__cdeimport.ROW__cde_column_type>((() => __topLevel__.cdeimport.find_cde_column_type(oper.access<int>(type_code))));;
                    oper.Assign<ROW__cde_table_info>(ref  table_ref  ,  oper.access<ROW__cde_table_info>( (ROW__cde_table_info)null )); 
                }

                }

            /// <summary>
            /// Row pairing a table name and column name with their table row. It has no ordinal, no
            /// type and no lazy field.
            /// </summary>
            public  class  ROW__read_column_info : IEquatable<ROW__read_column_info>, IMemoryTableRow
            {
                
                public override string ToString()
                {
                    return "" 
                        +"("+"table_name"+" " +StringConvertor.to_string(table_name ) +")"  
                        +"("+"column_name"+" " +StringConvertor.to_string(column_name ) +")"  
                        +"("+"cde_table_ref"+" " +StringConvertor.to_string(cde_table_ref ) +")"   
                    ;	             
                }
                
                public class TABLE : MemoryTable<ROW__read_column_info> 
                { 
                    /// <summary>
                    /// Registers the table under schema cdeimport with table name read_column_info.
                    /// </summary>
                    public TABLE() : base("cdeimport", "read_column_info") {  }  
                    
                    /// <summary>
                    /// Three getter delegates in field order, matched by position with ColumnNames
                    /// and SeparatedValues.
                    /// </summary>
                    public readonly TableColumn<ROW__read_column_info>[] columns = new TableColumn<ROW__read_column_info>[] 
                    {  
                        new TableColumn<ROW__read_column_info> ("@table_name") {GetValue = (row => oper.access<string>(row.table_name))},
                        new TableColumn<ROW__read_column_info> ("@column_name") {GetValue = (row => oper.access<string>(row.column_name))},
                        new TableColumn<ROW__read_column_info> ("@cde_table_ref") {GetValue = (row => oper.access<ROW__cde_table_info>(row.cde_table_ref))}
                    };
                    
                    public TableColumn[] Columns()  
                    {  
                        TableColumn[] columns = this.columns; 
                        return columns; 
                    }
                    public override string ColumnNames(string separator) 
                    { 
                        return "table_name" + separator +  "column_name" + separator +  "cde_table_ref";
                    }
                }

                string IMemoryTableRow.SeparatedValues(string separator)
                {
                    return 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(table_name))+ separator+ 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(column_name))+ separator+ 
MemoryTable.FormatDumpTableCell(StringConvertor.to_string(cde_table_ref)) ;
                }

                KeyValuePair<string, string> IMemoryTableRow.DefaultAttribute()
                { 
                    // Uses table_name as the representative attribute, so all rows of one table
                    // report the same value.
                    return new KeyValuePair<string, string>("table_name", StringConvertor.to_string(table_name)); 
                }

                string IMemoryTableRow.HtmlPropertyGrid()
                {
                    return  "<table class='propgrid'>" 
                    + "<tr class='propgridheader'><td>column name</td><td>value</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>table_name</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(table_name) +  "</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>column_name</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(column_name) +  "</td></tr>" 
                    + "<tr class='propgridrow'><td class='propname'>cde_table_ref</td><td class='propvalue'>" + MemoryTable.FormatDumpTableCell(cde_table_ref) +  "</td></tr>" 
                    +"</table>";
                }
                
                public  string  table_name   ;
                public  string  column_name   ;
                public  ROW__cde_table_info  cde_table_ref   ;
                /// <summary>
                /// Reference equality, as in the column info row.
                /// </summary>
                bool  IEquatable<ROW__read_column_info>.Equals(ROW__read_column_info other)
                { 
                    return   this  == other; 
                }
                
                public  static  string  _table_name  (ROW__read_column_info row)
                {
                    return  oper.access<string>(((ROW__read_column_info)(row)).table_name);
                }
                
                public  static  string  _column_name  (ROW__read_column_info row)
                {
                    return  oper.access<string>(((ROW__read_column_info)(row)).column_name);
                }
                
                public  static  ROW__cde_table_info  _cde_table_ref  (ROW__read_column_info row)
                {
                    return  oper.access<ROW__cde_table_info>(((ROW__read_column_info)(row)).cde_table_ref);
                }
                
                public  string  _table_name  ()
                {
                    return  oper.access<string>(table_name);
                }
                
                public  string  _column_name  ()
                {
                    return  oper.access<string>(column_name);
                }
                
                public  ROW__cde_table_info  _cde_table_ref  ()
                {
                    return  oper.access<ROW__cde_table_info>(cde_table_ref);
                }
                
                /// <summary>
                /// Starts with both names and the table link null; the caller fills them after
                /// construction.
                /// </summary>
                public  ROW__read_column_info(CdeImport  __topLevel__)
                { 
                    oper.Assign(ref  table_name  ,  oper.access<string>( (string)null ))  ; 
                    oper.Assign(ref  column_name  ,  oper.access<string>( (string)null ))  ; 
                    oper.Assign<ROW__cde_table_info>(ref  cde_table_ref  ,  oper.access<ROW__cde_table_info>( (ROW__cde_table_info)null )); 
                }

                }

            }
    }

     #endregion Cdestreaming

}
