using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using FLib;
using NExtensions;
using static System.Environment;

namespace LightweightDataAccess
{
  /// <summary>
  /// For SQL Server: prepend '#' for TableName unless PermanentTable is set.
  /// For PGSQL: use table without prefixes, created as TEMP unless PermanentTable is set.
  /// Tables are dropped after call unless deleteTable is cleared.
  /// </summary>
  public class TableParam
  {
    public readonly string TableName;
    public readonly IList<string> ColumnsDef;
    public readonly string PrimaryKeySpec;
    public readonly IDataReader Rows;

    internal readonly bool UseBulkCopy;
    private readonly bool deleteTable;
    public readonly bool PermanentTable;

    /// <summary>
    /// The debug flag drops the "#" so a debug script creates an ordinary table on SQL Server.
    /// </summary>
    public static string Prefix( EServerType serverType, bool debug = false )
    {
      return ( serverType == EServerType.PGSQL || debug ) ? string.Empty : "#";
    }

    public TableParam( string tableName, IList<string> columnsDef, string primaryKeySpec, IDataReader rows,
      bool useBulkCopy = true, bool deleteTable = true, bool permanentTable = false )
    {
      // The reader's column count must match the column definitions, since upload and scripts use
      // both by position.
      if( rows.FieldCount != columnsDef.Count() )
        throw new ArgumentException( "Table parameter '{0}': number of columns does not match row size".With( tableName ) );

      TableName = tableName;
      ColumnsDef = columnsDef;
      PrimaryKeySpec = primaryKeySpec;
      Rows = rows;
      UseBulkCopy = useBulkCopy;
      this.deleteTable = deleteTable;
      PermanentTable = permanentTable;
    }

    public TableParam( string tableName, IList<string> columnsDef, IDataReader rows, bool useBulkCopy = true )
      : this( tableName, columnsDef, null, rows, useBulkCopy ) { }

    public TableParam( string tableName, IList<string> columnsDef )
      : this( tableName, columnsDef, null, new TupleSeqDataReader( columnsDef.Count, Empty<object[]>.Seq ) ) { }

    public override string ToString()
    {
      return "{0} ({1})".With( TableName, ColumnsDef.JoinWithComma() );
    }

    public void UploadData( DbConnectionInfo conn, DbTransactionInfo txn )
    {
      if( !UseBulkCopy ) {
        DbContext.uploadTableParamData( this, conn, txn );
      }
      else {
        var sqlconn = conn.Connection as SqlConnection;
        if( sqlconn != null ) {
          // use exclusive table lock to ensure BulkCopy sneaks in before OPENQUERY blocks
          var flags = SqlBulkCopyOptions.TableLock;
          using( var copy = new SqlBulkCopy( sqlconn, flags, txn != null ? (SqlTransaction)txn.Transaction : null ) ) {
            copy.BulkCopyTimeout = DataExtensions.DefaultTimeout;
            DbContext.uploadTableParamData( this, copy );
          }
        }
        else if( conn.Connection is Npgsql.NpgsqlConnection ) {
          // Each definition's first word is taken as the column name, e.g. "id int not null" gives
          // "id".
          var cols = ColumnsDef.Select( c => c.Split( ' ' ).First() ).JoinWithComma();
          var copyStmt = $"COPY {TableName} ({cols}) FROM STDIN (FORMAT BINARY)";
          using( var copy = ((Npgsql.NpgsqlConnection) conn.Connection).BeginBinaryImport( copyStmt ) ) {
            DbContext.uploadTableParamData( this, copy );
            copy.Complete();
          }
        }
        else {
          DbContext.uploadTableParamData( this, conn, txn ); // fallback to INSERT (for SQLite, PGSQL)
        }
      }
    }

    public static Str MakeDebugScript( EServerType serverType, params TableParam[] tparams )
    {
      return new[] { NewLine,
        "----==== TableParam script begin ====----",
        tparams.Select( tp => tp.MakeDebugScript( serverType ) ).JoinWithNewLine(),
        tparams.Select( tp => serverType == EServerType.PGSQL ? "DROP TABLE IF EXISTS {0};".With( tp.TableName )
          : "DROP TABLE #{0};".With( tp.TableName ) ).JoinWithNewLine(),
        "----==== TableParam script end ====----", NewLine }.JoinWithNewLine();
    }

    public Str MakeDebugScript( EServerType serverType )
    {
      var bld = new StringBuilder();
      // Reads the rows to the end, so the same TableParam can no longer upload its data
      // afterwards.
      while( Rows.Read() )
      {
        bld.AppendFormat( "INSERT INTO {0}{1} VALUES (", Prefix( serverType ), TableName );
        for( int i = 0; i < Rows.FieldCount; ++i )
        {
          if( i > 0 )
            bld.Append( ", " );
          var val = Rows[ i ];
          if( val is string )
            val = ( (string)val ).Quote( '\'' );
          else if( val is DateTime )
            val = ( (DateTime)val ).FormatSQL( true ).ToString().Quote( '\'' );
          else if( val is bool )
            val = ( (bool)val ) ? 1 : 0;
          else if( val is double )
            val = ( (double)val ).ToString( CultureInfo.InvariantCulture.NumberFormat );
          else if( val is float )
            val = ( (float)val ).ToString( CultureInfo.InvariantCulture.NumberFormat );
          else if( val is System.Guid )
            val = ( (System.Guid)val ).ToString().Quote( '\'' );
          else if( val is byte[] )
            val = "NULL"; // not yet supported
          else if( val == null || val == DBNull.Value )
            val = "NULL";
          bld.Append( val );
        }
        bld.AppendLine( ");" );
      }

      return new[] { "CREATE {0} TABLE {1}{2} ({3});"
        .With( serverType == EServerType.PGSQL ? "TEMP" : "", Prefix( serverType ), TableName, ColumnsDef.JoinWithComma() ),
        bld.ToString() }.JoinWith( Environment.NewLine.Inf() );
    }

    /// <summary>
    /// Column types written in T-SQL, as PostgreSQL names them.
    /// </summary>
    static readonly Tuple<Regex, string>[] sPgTypes = new[] {
      Tuple.Create( new Regex( @"\bn?varchar\s*\(\s*max\s*\)", RegexOptions.IgnoreCase ), "varchar" ),
      Tuple.Create( new Regex( @"\bnvarchar\b", RegexOptions.IgnoreCase ), "varchar" ),
      Tuple.Create( new Regex( @"\buniqueidentifier\b", RegexOptions.IgnoreCase ), "uuid" ),
      Tuple.Create( new Regex( @"\bbit\b", RegexOptions.IgnoreCase ), "bool" ),
      Tuple.Create( new Regex( @"\btinyint\b", RegexOptions.IgnoreCase ), "smallint" ),
      Tuple.Create( new Regex( @"\bdatetime2?\b", RegexOptions.IgnoreCase ), "timestamp" ),
      Tuple.Create( new Regex( @"\bvarbinary\s*\(\s*max\s*\)", RegexOptions.IgnoreCase ), "bytea" ) };

    private string makeColumnsDef( EServerType serverType = EServerType.MSSQL )
    {
      var columns = ColumnsDef.Select( c => serverType != EServerType.PGSQL ? c
        : sPgTypes.Aggregate( c, ( def, t ) => t.Item1.Replace( def, t.Item2 ) ) ).JoinWithComma();
      if( !string.IsNullOrWhiteSpace( PrimaryKeySpec ) )
        columns += ", " + PrimaryKeySpec;
      return columns;
    }

    internal static void withTableParams( DMakeDbCommandInfo makeCommand, Action action, params TableParam[] tparams )
    {
      fromTableParams<int>( makeCommand, () => { action(); return 0; }, tparams );
    }

    internal static TResult fromTableParams<TResult>( DMakeDbCommandInfo makeCommand, Func<TResult> get, params TableParam[] tparams )
    {
      // create tables manually, because prepared query will be executed linked to a remote server
      // and no connections will be opened
      var cmd = makeCommand( string.Empty );
      cmd.Dispose();
      Exception ex = null;
      try
      {
        if( cmd.ServerType == EServerType.PGSQL ) {
          // PostgreSQL tables get no prefix and are TEMP unless PermanentTable is set.
          tparams.Iter( tp => DataExtensions.NonQuery(
            "CREATE {3} TABLE {0}{1} ({2});".With( string.Empty, tp.TableName, tp.makeColumnsDef( EServerType.PGSQL ),
                          (tp.PermanentTable ? string.Empty : "TEMP") ), makeCommand ) );
        }
        else if( cmd.ServerType == EServerType.MSSQL ) {
          // SQL Server tables get "#" and become session temp tables unless PermanentTable is set.
          tparams.Iter( tp => DataExtensions.NonQuery(
            "CREATE TABLE {0}{1} ({2});".With( (tp.PermanentTable ? string.Empty : Prefix( EServerType.MSSQL )), tp.TableName, tp.makeColumnsDef() ), makeCommand ) );
        }
        return get();
      }
      catch( Exception tex ) {
        ex = tex;
        throw;
      }
      finally {
        // Tables are dropped even when get fails; if dropping also fails, the first error is the
        // one rethrown.
        try {
          if( cmd.ServerType == EServerType.PGSQL ) {
            tparams.Iter( tp => 
              { if( tp.deleteTable ) 
                  DataExtensions.NonQuery( "DROP TABLE IF EXISTS {0};".With( tp.TableName ), makeCommand ); } );
          }
          else if( cmd.ServerType == EServerType.MSSQL ) {
            tparams.Iter( tp => { if( tp.deleteTable ) DataExtensions.NonQuery( tp.PermanentTable
              ? "if object_id('{0}') is not null DROP TABLE {0};".With( tp.TableName )
              : "if object_id('tempdb..#{0}') is not null DROP TABLE #{0};".With( tp.TableName ), makeCommand ); } );
          }
        }
        catch {
          if( ex != null ) throw ex;
          throw;
        }
        // Rethrowing here keeps the error from get even when the drop succeeded, although the
        // catch above already threw it.
        if( ex != null ) throw ex;
      }
    }
  }

  /// <summary>
  /// Read-only IDataReader over a sequence of arrays; every row must hold exactly the declared
  /// number of fields.
  /// </summary>
  public class TupleSeqDataReader : IDataReader
  {
    private object[] mValue;
    private int mFieldCount;
    private readonly IEnumerator<object[]> mSeq;

    public static TupleSeqDataReader Empty( int rowSize )
    {
      return new TupleSeqDataReader( rowSize, Enumerable.Empty<object[]>() );
    }

    public TupleSeqDataReader( int nFieldCount, IEnumerable<object[]> seq )
    {
      mSeq = seq.GetEnumerator();
      mFieldCount = nFieldCount;
    }

    public TupleSeqDataReader( IEnumerable<object[]> seq, int nFieldCount )
      : this( nFieldCount, seq )
    { }

    public bool Read()
    {
      if( mSeq.MoveNext() ) {
        mValue = mSeq.Current;
        // Each row is checked as it is read, so a wrong row length shows up only when that row is
        // reached.
        if( mValue.Length != mFieldCount )
          throw new InvalidOperationException( "Размер кортежа не соответствует заявленному" );
        return true;
      }

      return false;
    }

    #region IDataReader Members

    public void Close()
    {
      mSeq.Dispose();
    }

    public int Depth
    {
      get { return 0; }
    }

    public DataTable GetSchemaTable()
    {
      return null;
    }

    public bool IsClosed
    {
      get { return false; }
    }

    public bool NextResult()
    {
      return false;
    }

    public int RecordsAffected
    {
      get { return 0; }
    }
    #endregion

    #region IDisposable Members

    public void Dispose()
    {
      Close();
    }

    #endregion

    #region IDataRecord Members

    public int FieldCount
    {
      get { return mFieldCount; }
    }

    public bool GetBoolean( int i )
    {
      assertColumnIndex( i );

      return (bool)mValue[ i ];
    }

    public byte GetByte( int i )
    {
      assertColumnIndex( i );

      return (byte)mValue[ i ];
    }

    public long GetBytes( int nCol, long fieldOffset, byte[] buffer, int bufferoffset, int length )
    { throw new NotImplementedException(); }

    public char GetChar( int i )
    {
      assertColumnIndex( i );

      return (char)mValue[ i ];
    }

    public long GetChars( int nCol, long fieldoffset, char[] buffer, int bufferoffset, int length )
    { throw new NotImplementedException(); }

    public IDataReader GetData( int i )
    { throw new NotImplementedException(); }

    public string GetDataTypeName( int i )
    {
      assertColumnIndex( i );

      // Every column is reported as int whatever its values are.
      return typeof( int ).Name;
    }

    public DateTime GetDateTime( int i )
    {
      assertColumnIndex( i );

      return (DateTime)mValue[ i ];
    }

    public decimal GetDecimal( int i )
    {
      assertColumnIndex( i );

      return (decimal)mValue[ i ];
    }

    public double GetDouble( int i )
    {
      assertColumnIndex( i );

      return (double)mValue[ i ];
    }

    public virtual Type GetFieldType( int i )
    {
      assertColumnIndex( i );

      return typeof( int );
    }

    public float GetFloat( int i )
    {
      assertColumnIndex( i );

      return (float)mValue[ i ];
    }

    public Guid GetGuid( int i )
    {
      assertColumnIndex( i );

      return (Guid)mValue[ i ];
    }

    public short GetInt16( int i )
    {
      assertColumnIndex( i );

      return (short)mValue[ i ];
    }

    public virtual int GetInt32( int i )
    {
      assertColumnIndex( i );

      return (int)mValue[ i ];
    }

    public long GetInt64( int i )
    {
      assertColumnIndex( i );

      return (long)mValue[ i ];
    }

    public string GetName( int i )
    { throw new NotImplementedException(); }

    public int GetOrdinal( string name )
    { throw new NotImplementedException(); }

    public string GetString( int i )
    {
      assertColumnIndex( i );

      return (string)mValue[ i ];
    }

    public object GetValue( int i )
    {
      assertColumnIndex( i );

      return mValue[ i ];
    }

    public int GetValues( object[] values )
    { throw new NotImplementedException(); }

    public bool IsDBNull( int i )
    {
      assertColumnIndex( i );

      return ( mValue[ i ] == null || mValue[ i ] == DBNull.Value );
    }

    public object this[ string name ]
    {
      get { throw new NotImplementedException(); }
    }

    public object this[ int i ]
    {
      get
      {
        assertColumnIndex( i );

        return mValue[ i ];
      }
    }

    private void assertColumnIndex( int index )
    {
      // Column access before the first successful Read has no current row and fails on mValue.
      if( index < 0 || index >= mValue.Length )
        throw new ArgumentException( "Недопустимый индекс: {0}".With( index ) );
    }
    #endregion
  }
}
