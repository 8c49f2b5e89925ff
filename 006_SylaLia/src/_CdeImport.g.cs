using System;
using System.Linq;
using System.Data.SqlClient;
using System.Collections.Generic;
using CoSql.Runtime;
using L=NLog.Logger;
using oper=CoSql.Runtime.oper;




namespace SylaLia
{
    public partial class CdeImport
    {
        #region CdeImport
        public partial class SCHEMA__cdeimport
        {
            public class ROW__cde_column_type 
                : System.IEquatable<SCHEMA__cdeimport.ROW__cde_column_type>
	            , CoSql.Runtime.IMemoryTableRow
            {
        

		        bool System.IEquatable<SCHEMA__cdeimport.ROW__cde_column_type>.Equals(SCHEMA__cdeimport.ROW__cde_column_type other)
		        {
			        return object.ReferenceEquals( this , other );
		        }
        
                // FIELD_METHODS

		        public static int _type_code(ROW__cde_column_type row) { return oper.access<int>(row.type_code); }  

		        public static string _mssql_name(ROW__cde_column_type row) { return oper.access(row.mssql_name); }  

		        public static string _pgsql_name(ROW__cde_column_type row) { return oper.access(row.pgsql_name); }  

		        public static int _sqldb_type(ROW__cde_column_type row) { return oper.access<int>(row.sqldb_type); }  

		        public static string _exchange_type(ROW__cde_column_type row) { return oper.access(row.exchange_type); }  

		        public static System.Type _clr_type(ROW__cde_column_type row) { return oper.access<System.Type>(row.clr_type); }  

		        public static DStreamReader _read_stream(ROW__cde_column_type row) { return oper.access<DStreamReader>(row.read_stream); }  

		        public static DValueGetter _get_value(ROW__cde_column_type row) { return oper.access<DValueGetter>(row.get_value); }  





		        public int _type_code() { return oper.access<int>(this.type_code); }

		        public string _mssql_name() { return oper.access(this.mssql_name); }

		        public string _pgsql_name() { return oper.access(this.pgsql_name); }

		        public int _sqldb_type() { return oper.access<int>(this.sqldb_type); }

		        public string _exchange_type() { return oper.access(this.exchange_type); }

		        public System.Type _clr_type() { return oper.access<System.Type>(this.clr_type); }

                public DStreamReader _read_stream() { return oper.access<DStreamReader>(this.read_stream); }

                public DValueGetter _get_value() { return oper.access<DValueGetter>(this.get_value); }




                public int type_code;
		        public string mssql_name;
		        public string pgsql_name;
		        public int sqldb_type;
		        public string exchange_type;
		        public System.Lazy< System.Type > clr_type;
		        public System.Lazy< DStreamReader > read_stream;
		        public System.Lazy< DValueGetter > get_value;
                public ROW__cde_column_type( CdeImport __topLevel__ )
                {
                        oper.Assign( ref  this.type_code , oper.access( default(System.Int32) )  );
                        oper.Assign( ref  this.mssql_name , oper.access( default(System.String) )  );
                        oper.Assign( ref  this.pgsql_name , oper.access( default(System.String) )  );
                        oper.Assign( ref  this.sqldb_type , oper.access( default(System.Int32) )  );
                        oper.Assign( ref  this.exchange_type , oper.access( default(System.String) )  );

                        clr_type = VarInit.CreateLazy< System.Type >( () =>
                        {
                            return __topLevel__.clr_type( oper.access<int>( type_code ) );
                        } );

                        read_stream = VarInit.CreateLazy< DStreamReader >( () =>
                        {
                            return __topLevel__.reader( oper.access<int>( type_code ) );
                        } );

                        get_value = VarInit.CreateLazy< DValueGetter >( () =>
                        {
                            return __topLevel__.value_getter( oper.access<int>( type_code ) );
                        } );
                }

		        // IMemoryTableRow:
		        string  CoSql.Runtime.IMemoryTableRow . SeparatedValues(string separator)
		        {

                    return CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.type_code)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.mssql_name)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.pgsql_name)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.sqldb_type)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.exchange_type)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.clr_type)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.read_stream)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.get_value))
                                
                                ;
		        }
		        System.Collections.Generic.KeyValuePair< string , string >  CoSql.Runtime.IMemoryTableRow . DefaultAttribute()
		        {
			        return new System.Collections.Generic.KeyValuePair< string , string >( "type_code" , StringConvertor.to_string(this.type_code) );

		        }
		        string  CoSql.Runtime.IMemoryTableRow . HtmlPropertyGrid()
		        {
                    return  "<table class='propgrid'>"
                    + "<tr class='propgridheader'><td>column name</td><td>value</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>type_code</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.type_code) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>mssql_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.mssql_name) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>pgsql_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.pgsql_name) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>sqldb_type</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.sqldb_type) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>exchange_type</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.exchange_type) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>clr_type</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.clr_type) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>read_stream</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.read_stream) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>get_value</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.get_value) + "</td></tr>"
                    + "</table>";
		        }

		        public override string ToString() {  

                    
			        return 
			        "" + 
			         "(type_code " + StringConvertor.to_string(this.type_code) + ")" +
			         "(mssql_name " + StringConvertor.to_string(this.mssql_name) + ")" +
			         "(pgsql_name " + StringConvertor.to_string(this.pgsql_name) + ")" +
			         "(sqldb_type " + StringConvertor.to_string(this.sqldb_type) + ")" +
			         "(exchange_type " + StringConvertor.to_string(this.exchange_type) + ")" +
			         "(clr_type " + StringConvertor.to_string(this.clr_type) + ")" +
			         "(read_stream " + StringConvertor.to_string(this.read_stream) + ")" +
			         "(get_value " + StringConvertor.to_string(this.get_value) + ")" 

			        ;
		        }


		        
		        public class TABLE : CoSql.Runtime.MemoryTable< SCHEMA__cdeimport.ROW__cde_column_type >
		        {
			        public readonly CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >[] columns = new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >[]{ 
			    
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@type_code" )
				    {
					    GetValue=row=>(object)oper.access<int>(row.type_code)
				    },
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@mssql_name" )
				    {
					    GetValue=row=>(object)oper.access(row.mssql_name)
				    },
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@pgsql_name" )
				    {
					    GetValue=row=>(object)oper.access(row.pgsql_name)
				    },
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@sqldb_type" )
				    {
					    GetValue=row=>(object)oper.access<int>(row.sqldb_type)
				    },
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@exchange_type" )
				    {
					    GetValue=row=>(object)oper.access(row.exchange_type)
				    },
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@clr_type" )
				    {
					    GetValue=row=>(object)oper.access<System.Type>(row.clr_type)
				    },
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@read_stream" )
				    {
					    GetValue=row=>(object)oper.access<DStreamReader>(row.read_stream)
				    },
				    new CoSql.Runtime.TableColumn< SCHEMA__cdeimport.ROW__cde_column_type >( 
				        "@get_value" )
				    {
					    GetValue=row=>(object)oper.access<DValueGetter>(row.get_value)
				    }};

			        public TABLE() : base( "cdeimport" , "cde_column_type" )
				    {
                    
				    }

			        public CoSql.Runtime.TableColumn[] Columns()
			        { 
				        var returnValue = columns; return returnValue; 

			        }

			        public override string ColumnNames(string separator)
			        {
				        return "type_code" + separator +
"mssql_name" + separator +
"pgsql_name" + separator +
"sqldb_type" + separator +
"exchange_type" + separator +
"clr_type" + separator +
"read_stream" + separator +
"get_value" ;
			        }

		        }
		        
		        
            }
            
            public partial class ROW__exchange_table_info 
                : System.IEquatable<SCHEMA__cdeimport.ROW__exchange_table_info>
	            , CoSql.Runtime.IMemoryTableRow
            {
        

		        bool System.IEquatable<SCHEMA__cdeimport.ROW__exchange_table_info>.Equals(SCHEMA__cdeimport.ROW__exchange_table_info other)
		        {
			        return object.ReferenceEquals( this , other );
		        }
        
                // FIELD_METHODS

		        public static string _table_name(ROW__exchange_table_info row) { return oper.access(row.table_name); }  

		        public static CoSql.Runtime.IntBool _is_param_table(ROW__exchange_table_info row) { return (CoSql.Runtime.IntBool)oper.access(row.is_param_table); }  

		        public static System.Nullable< int > _max_version(ROW__exchange_table_info row) { return oper.access<System.Nullable< int >>(row.max_version); }  

		        public static CoSql.Runtime.IntBool _is_disabled(ROW__exchange_table_info row) { return (CoSql.Runtime.IntBool)oper.access(row.is_disabled); }  

		        public static CoSql.Runtime.IntBool _is_outdated(ROW__exchange_table_info row) { return oper.access<CoSql.Runtime.IntBool>(row.is_outdated); }  

		        public static CoSql.Runtime.IntBool _is_skipped(ROW__exchange_table_info row) { return oper.access<CoSql.Runtime.IntBool>(row.is_skipped); }  

		        public static int _primary_key_column_count(ROW__exchange_table_info row) { return oper.access<int>(row.primary_key_column_count); }  

		        public static CoSql.Runtime.IntBool _single_pk_column_is_ref(ROW__exchange_table_info row) { return oper.access<CoSql.Runtime.IntBool>(row.single_pk_column_is_ref); }  

		        public static string _staging_table_name(ROW__exchange_table_info row) { return oper.access<string>(row.staging_table_name); }  

		        public static string _free_keys_table_name(ROW__exchange_table_info row) { return oper.access<string>(row.free_keys_table_name); }  

		        public static string _columns_def(ROW__exchange_table_info row) { return oper.access<string>(row.columns_def); }  

		        public static string _create_table_stmt(ROW__exchange_table_info row) { return oper.access<string>(row.create_table_stmt); }  









		        public string _table_name() { return oper.access(this.table_name); }

		        public CoSql.Runtime.IntBool _is_param_table() { return (CoSql.Runtime.IntBool)oper.access(this.is_param_table); }

		        public System.Nullable< int > _max_version() { return oper.access<System.Nullable< int >>(this.max_version); }

		        public CoSql.Runtime.IntBool _is_disabled() { return (CoSql.Runtime.IntBool)oper.access(this.is_disabled); }

		        public CoSql.Runtime.IntBool _is_outdated() { return oper.access<CoSql.Runtime.IntBool>(this.is_outdated); }

		        public CoSql.Runtime.IntBool _is_skipped() { return oper.access<CoSql.Runtime.IntBool>(this.is_skipped); }

		        public int _primary_key_column_count() { return oper.access<int>(this.primary_key_column_count); }

		        public CoSql.Runtime.IntBool _single_pk_column_is_ref() { return oper.access<CoSql.Runtime.IntBool>(this.single_pk_column_is_ref); }

		        public string _staging_table_name() { return oper.access<string>(this.staging_table_name); }

		        public string _free_keys_table_name() { return oper.access<string>(this.free_keys_table_name); }

		        public string _columns_def() { return oper.access<string>(this.columns_def); }

		        public string _create_table_stmt() { return oper.access<string>(this.create_table_stmt); }




                public string table_name;
		        public CoSql.Runtime.IntBool is_param_table;
		        public System.Nullable< int > max_version;
		        public CoSql.Runtime.IntBool is_disabled;
		        public System.Lazy< CoSql.Runtime.IntBool > is_outdated;
		        public System.Lazy< CoSql.Runtime.IntBool > is_skipped;
		        public System.Lazy< int > primary_key_column_count;
		        public System.Lazy< CoSql.Runtime.IntBool > single_pk_column_is_ref;
		        public System.Lazy< string > staging_table_name;
		        public System.Lazy< string > free_keys_table_name;
		        public System.Lazy< string > columns_def;
		        public System.Lazy< string > create_table_stmt;
                public ROW__exchange_table_info( CdeImport __topLevel__ )
                {
                        oper.Assign( ref  this.table_name , oper.access( default(System.String) )  );
                        oper.Assign( ref  this.is_param_table , oper.access( default(CoSql.Runtime.IntBool) )  );
                        oper.Assign( ref  this.max_version , oper.access( default(System.Nullable< int >) )  );
                        oper.Assign( ref  this.is_disabled , oper.access( default(CoSql.Runtime.IntBool) )  );

                        is_outdated = VarInit.CreateLazy< CoSql.Runtime.IntBool >( () =>
                        {
                            bool outdated =
                                !oper.IsNull<int>( oper.access<System.Nullable< int >>( max_version ) )
                                && !oper.IsNull<int>( oper.access<System.Nullable< int >>( __topLevel__.exchange_version ) )
                                && (bool) oper.lessthan<int>( new System.Nullable< int >( oper.access<int>( max_version.Value ) ) , oper.access<System.Nullable< int >>( __topLevel__.exchange_version ) );
                            return (CoSql.Runtime.IntBool)( outdated ? 1 : 0 );
                        } );

                        is_skipped = VarInit.CreateLazy< CoSql.Runtime.IntBool >( () =>
                        {
                            bool skipped =
                                (bool) oper.equals( oper.access( is_disabled ) , 1 )
                                || (bool) oper.equals( oper.access<CoSql.Runtime.IntBool>( is_outdated ) , 1 );
                            return (CoSql.Runtime.IntBool)( skipped ? 1 : 0 );
                        } );

                        primary_key_column_count = VarInit.CreateLazy< System.Int32 >( () =>
                        {
                            return __topLevel__.primary_key_column_count( oper.access( table_name ) );
                        } );

                        single_pk_column_is_ref = VarInit.CreateLazy< CoSql.Runtime.IntBool >( () =>
                        {
                            bool isRef =
                                (bool) oper.equals<int>( oper.access<int>( primary_key_column_count ) , 1 )
                                && (bool) oper.equals( __topLevel__.single_pk_column_is_ref( oper.access( table_name ) ) , 1 );
                            return (CoSql.Runtime.IntBool)( isRef ? 1 : 0 );
                        } );

                        staging_table_name = VarInit.CreateLazy< System.String >( () =>
                        {
                            return string.Concat( oper.access( __topLevel__.staging_table_name_prefix ) , "tt_" , oper.access( table_name ) );
                        } );

                        free_keys_table_name = VarInit.CreateLazy< System.String >( () =>
                        {
                            return string.Concat( oper.access<string>( staging_table_name ) , "_FreeKeys" );
                        } );

                        columns_def = VarInit.CreateLazy< System.String >( () =>
                        {
                            return __topLevel__.columns_def( oper.access( table_name ) );
                        } );

                        create_table_stmt = VarInit.CreateLazy< System.String >( () =>
                        {
                            return "\r\ncreate table " + oper.access<string>( staging_table_name ) + "(\r\n"
                                + oper.access<string>( columns_def ) + "\r\n)\r\n";
                        } );
                }

		        // IMemoryTableRow:
		        string  CoSql.Runtime.IMemoryTableRow . SeparatedValues(string separator)
		        {

                    return CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.table_name)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.is_param_table)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.max_version)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.is_disabled)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.is_outdated)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.is_skipped)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.primary_key_column_count)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.single_pk_column_is_ref)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.staging_table_name)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.free_keys_table_name)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.columns_def)) +
                                separator + CoSql.Runtime.MemoryTable.FormatDumpTableCell(StringConvertor.to_string(this.create_table_stmt))
                                
                                ;
		        }
		        System.Collections.Generic.KeyValuePair< string , string >  CoSql.Runtime.IMemoryTableRow . DefaultAttribute()
		        {
			        return new System.Collections.Generic.KeyValuePair< string , string >( "table_name" , StringConvertor.to_string(this.table_name) );

		        }
		        string  CoSql.Runtime.IMemoryTableRow . HtmlPropertyGrid()
		        {
                    return  "<table class='propgrid'>"
                    + "<tr class='propgridheader'><td>column name</td><td>value</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>table_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.table_name) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>is_param_table</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.is_param_table) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>max_version</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.max_version) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>is_disabled</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.is_disabled) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>is_outdated</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.is_outdated) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>is_skipped</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.is_skipped) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>primary_key_column_count</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.primary_key_column_count) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>single_pk_column_is_ref</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.single_pk_column_is_ref) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>staging_table_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.staging_table_name) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>free_keys_table_name</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.free_keys_table_name) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>columns_def</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.columns_def) + "</td></tr>"
                    + "<tr class='propgridrow'><td class='propname'>create_table_stmt</td><td class='propvalue'>" + CoSql.Runtime.MemoryTable.FormatDumpTableCell(this.create_table_stmt) + "</td></tr>"
                    + "</table>";
		        }

		        public override string ToString() {  

                    
			        return 
			        "" + 
			         "(table_name " + StringConvertor.to_string(this.table_name) + ")" +
			         "(is_param_table " + StringConvertor.to_string(this.is_param_table) + ")" +
			         "(max_version " + StringConvertor.to_string(this.max_version) + ")" +
			         "(is_disabled " + StringConvertor.to_string(this.is_disabled) + ")" +
			         "(is_outdated " + StringConvertor.to_string(this.is_outdated) + ")" +
			         "(is_skipped " + StringConvertor.to_string(this.is_skipped) + ")" +
			         "(primary_key_column_count " + StringConvertor.to_string(this.primary_key_column_count) + ")" +
			         "(single_pk_column_is_ref " + StringConvertor.to_string(this.single_pk_column_is_ref) + ")" +
			         "(staging_table_name " + StringConvertor.to_string(this.staging_table_name) + ")" +
			         "(free_keys_table_name " + StringConvertor.to_string(this.free_keys_table_name) + ")" +
			         "(columns_def " + StringConvertor.to_string(this.columns_def) + ")" +
			         "(create_table_stmt " + StringConvertor.to_string(this.create_table_stmt) + ")" 

			        ;
		        }
 
            }
        }
        #endregion CdeImport

    }
}
