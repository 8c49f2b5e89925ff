/*
 * Integration tests against the PostgreSQL database named in TestDb. They cover connection
 * parameters and connection strings, the HTML report writer, object publishing, exchange
 * definition helpers, the change log triggers and the database upgrade. InSchema creates a
 * throwaway schema, points the connection's search_path at it, runs the test and drops the schema
 * again. The upgrade test writes its own scripts into the program's Scripts/PGSQL folder and puts
 * back any files it replaced.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FLib;
using LightweightDataAccess;
using SyleVik;
using Xunit;

namespace Tests
{
	public class SyleVikTests
	{
		/// <summary>
		/// Builds parameters that log in with a database user and password. The port comes from
		/// TestDb as a string, so a non-numeric value throws here.
		/// </summary>
		static DbConnectParameters Pg( string password )
		{
			var dbcp = DbConnectParameters.CreateWithDbmsAuth( false, EServerType.PGSQL, TestDb.Host, TestDb.Database, TestDb.User, password );
			dbcp.Port = new DbServerPort( int.Parse( TestDb.Port ) );
			return dbcp;
		}

		static object Scalar( DbContext db, string sql ) { using( var c = db.Command( sql ) ) return c.ExecuteScalar(); }

		/// <summary>Runs the test on a connection whose tables go to a fresh schema, dropped afterwards.</summary>
		static void InSchema( string schema, Action<DbConnectionInfo> test )
		{
			// The schema name is concatenated into SQL, so callers pass a plain identifier. DROP
			// ... IF EXISTS first clears a schema left by an aborted run, which would otherwise
			// make CREATE fail.
			using( var c = Pg( TestDb.Password ).CreateConnection() ) {
				c.Open();
				( "DROP SCHEMA IF EXISTS " + schema + " CASCADE; CREATE SCHEMA " + schema + "; SET search_path TO " + schema ).NonQuery( c.Command );
				// The finally block drops the schema even when an assertion inside the test fails.
				try { test( c ); } finally { ( "DROP SCHEMA " + schema + " CASCADE" ).NonQuery( c.Command ); }
			}
		}

		[Fact]
		public void DbmsAuthOpensTheTestDatabaseOverOdbcAndMasterWhileAWrongPasswordFails()
		{
			var dbcp = Pg( TestDb.Password );
			// The port set above must appear in the generated connection string.
			Assert.Contains( "Port=" + dbcp.Port, (string)dbcp.MakeConnectionString() );
			using( var c = dbcp.CreateConnection() ) {
				c.Open();
				Assert.Equal( TestDb.Database, Scalar( c, "select current_database()" ) );
			}
			object master = null;
			// UsingMaster opens a separate connection whose current database is "postgres", not
			// the test database.
			dbcp.UsingMaster( m => master = Scalar( m, "select current_database()" ) );
			Assert.Equal( "postgres", master );
			// The same parameters with a wrong password must fail on Open.
			Assert.ThrowsAny<Exception>( () => { using( var c = Pg( "wrong" ).CreateConnection() ) c.Open(); } );
		}

		[Fact]
		public void OdbcDriversListPostgreSqlUnicodeAndTimeoutsCountWholeSeconds()
		{
			Assert.Contains( "PostgreSQL Unicode", DbConnectParameters.GetOdbcDriverNames() );
			Assert.Equal( "PostgreSQL Unicode", DbConnectParameters.SelectOdbcDriver( EServerType.PGSQL, true ) );
			var ms = DbConnectParameters.CreateWithDbmsAuth( true, EServerType.MSSQL, "h", "d", "u", "p" );
			// A 90-second timeout is written as the whole number 90 in both the ODBC and the
			// native connection string.
			ms.ConnectTimeout = TimeSpan.FromSeconds( 90 );
			Assert.Contains( "Connect Timeout=90;", (string)ms.MakeConnectionString() );
			Assert.Contains( "Connect Timeout=90;", (string)ms.MakeNativeConnectionString() );
		}

		[Fact]
		public void HtmlReportEscapesTextAndClosesOpenTags()
		{
			var path = Path.GetTempFileName();
			// The asserted HTML shows that Dispose writes the closing td/tr/table/body/html tags
			// for whatever is still open. Text is HTML-escaped ("<" becomes "&lt;" and "&" becomes
			// "&amp;").
			using( var r = new CHTMLReport( path, "T" ) ) {
				r.WriteHeader( "H", 2 );
				r.BeginTable( 1 );
				r.BeginRow();
				r.WriteCell( "a<b&c" );
				r.WriteBoldCell( "x" );
			}
			var html = File.ReadAllText( path );
			File.Delete( path );
			Assert.Contains( "<title>T</title>", html );
			Assert.Contains( "<h2>H</h2><br/><table><tr><td>a&lt;b&amp;c</td><td><strong>x</strong></td></tr></table></body></html>", html );
		}

		[Fact]
		public void ObjectPublisherWritesFilteredObjectsPerCategoryOnPostgreSql()
		{
			var path = Path.GetTempFileName();
			InSchema( "t008_pub", c => {
				@"CREATE TABLE ObjectCategories (idObjectCategory int, Caption varchar(50));
CREATE TABLE ParamTables (idParamTable int, TableName varchar(50));
CREATE TABLE ParamDefs (idParamDef int, idType int, idParamTable int, Name varchar(50), Caption varchar(50));
CREATE TABLE CatTableDefs (idObjectCategory int, idParamDef int, ColumnOrder int);
CREATE TABLE Objects (idObject int, idObjectCategory int, Name varchar(50));
CREATE TABLE Parameters_INT (idObject int, idParamDef int, Value int);
CREATE TABLE Flt (id int);
INSERT INTO ObjectCategories VALUES (1, 'Pumps'), (2, 'Empty');
INSERT INTO ParamDefs VALUES (7, 2, NULL, 'Power', 'Power, kW');
INSERT INTO CatTableDefs VALUES (1, 7, 1);
INSERT INTO Objects VALUES (10, 1, 'P-1'), (11, 1, 'P-2'), (12, 2, 'E-1');
INSERT INTO Parameters_INT VALUES (10, 7, 55);
INSERT INTO Flt VALUES (10), (12);".NonQuery( c.Command );
				using( var r = new CHTMLReport( path, "Objects" ) )
					ObjectPublisher.PublishObjects( EServerType.PGSQL, c.Command, r, new TableColumnPair { TableName = "Flt", ColumnName = "id" }.to_optref() );
			} );
			var html = File.ReadAllText( path );
			File.Delete( path );
			// Anchors are numbered in caption order, not by category id: "Empty" (id 2) gets #1
			// and "Pumps" (id 1) gets #2.
			Assert.Contains( "<a href=\"#1\">Empty</a><br/><a href=\"#2\">Pumps</a>", html );
			Assert.Contains( "<td>Power, kW</td></tr><tr class='even'><td>55</td></tr><strong>Объектов: 1</strong>", html );
			Assert.Contains( "<tr class='even'><td>E-1</td></tr>", html );
			Assert.DoesNotContain( "P-2", html );
			Assert.Contains( "Всего объектов: 2", html );
		}

		/// <summary>
		/// A small definition with these traits: A has a disabled column, B references A and
		/// itself, C was formerly named OldC and its key references B. Only A and B belong to data
		/// unit u.
		/// </summary>
		static readonly XElement Exchange = XElement.Parse( @"<exchange><tables>
<table name='A'><column name='idA' primary='1' identity='1'/><column name='old' disabled='1'/></table>
<table name='B' logging='1'><column name='idB' primary='1'/><column name='idA' references='A'/><column name='idParent' references='B'/></table>
<table name='C' previousNames='OldC'><column name='idB' primary='1' references='B'/></table>
</tables><dataUnits><unit name='u'><table name='A'/><table name='B'/></unit></dataUnits></exchange>" );

		[Fact]
		public void ExchangeTablesFollowTheirReferences()
		{
			// Looking up the previous name OldC finds table C.
			XElement a = Exchange.Table( "A" ).ValueOrError(), b = Exchange.Table( "B" ).ValueOrError(), c = Exchange.Table( "OldC" ).ValueOrError();
			Assert.Equal( "C", c.name() );
			// The disabled column "old" is left out of A's column names.
			Assert.Equal( new[] { "idA" }, a.ColumnNames() );
			// B's self-reference through idParent is not listed, only A.
			Assert.Equal( new[] { "A" }, b.DirectlyReferencedTables().Select( t => t.name() ) );
			Assert.Equal( new[] { "B" }, a.DirectlyReferencingTables().Select( t => t.name() ) );
			Assert.True( b.IsRecursiveHierarchy() );
			Assert.Equal( "idParent", b.RecursiveParentColumn().ValueOrError().name() );
			// C's whole primary key is a reference, to B; B's key idB references nothing.
			Assert.True( c.ActualColumns().PrimaryKeyIsAllReferences() );
			Assert.False( b.ActualColumns().PrimaryKeyIsAllReferences() );
			// Names are sorted before comparing, so the path only has to contain A, B and C in any
			// order.
			Assert.Contains( a.ReferencingPaths(), p => p.Select( t => t.name() ).OrderBy( n => n ).SequenceEqual( new[] { "A", "B", "C" } ) );
			Assert.Equal( "SELECT COUNT(*) FROM A", Exchange.GetDestinationHasDataSql() );
		}

		[Fact]
		public void ChangeLogSwitchesTheSessionFlagAndTheLoggingTriggers()
		{
			InSchema( "t008_log", c => {
				@"CREATE TABLE B (n int);
CREATE FUNCTION f() RETURNS trigger AS $$ BEGIN RETURN NEW; END $$ LANGUAGE plpgsql;
CREATE TRIGGER trb AFTER INSERT ON B FOR EACH ROW EXECUTE FUNCTION f();".NonQuery( c.Command );
				// B carries logging='1'. pg_trigger.tgenabled reads 'D' when the trigger is
				// disabled and 'O' when it fires normally.
				var triggers = ChangeLog.CreateTriggerEnabler( EServerType.PGSQL, new XDocument( Exchange.Element( "tables" ) ).Root, new XElement[0] );
				triggers.EnableLoggingTriggers( false, c.Command );
				Assert.Equal( "D", Scalar( c, "SELECT tgenabled FROM pg_trigger WHERE tgname = 'trb'" ).ToString() );
				triggers.EnableLoggingTriggers( true, c.Command );
				Assert.Equal( "O", Scalar( c, "SELECT tgenabled FROM pg_trigger WHERE tgname = 'trb'" ).ToString() );
				ChangeLog.EnableChangeLog( false, EServerType.PGSQL, c.Command );
				// Turning the change log off sets a custom setting for this session to "1".
				Assert.Equal( "1", Scalar( c, "SELECT current_setting('cadlib.disable_triggers')" ) );
			} );
		}

		[Fact]
		public void UpgradeRunsPendingScriptsBatchByBatchThenInitialisesInternetSupport()
		{
			// The scripts folder sits under the parent of the directory that holds the assembly
			// with UpgradeDatabaseBuild.
			var scripts = Path.Combine( new FileInfo( typeof( UpgradeDatabaseBuild ).Assembly.Location ).Directory.Parent.FullName, "Scripts", "PGSQL" );
			Directory.CreateDirectory( Path.Combine( scripts, "Upgrade" ) );
			// The database starts at version 1.00 and revision 1; UpgradeInfo declares 1.01 and
			// revision 2. up100.sql runs its three GO-separated batches, and rev.sql raises the
			// revision. old.sql (0.50) must not run, since it would fail on its missing column.
			// Finally initInternetSupport.sql adds INTERNET. Ordered by property descending
			// (VERSION, REVISION, INTERNET), this gives "1.01|2|1".
			var files = new[] {
				Tuple.Create( @"Upgrade\UpgradeInfo.xml", "<u currentVersion='1.01' versionProperty='VERSION' currentRevision='2' revisionProperty='REVISION'><upgrade version='1.00' script='up100.sql'/><upgrade version='0.50' script='old.sql'/><revision script='rev.sql'/></u>" ),
				Tuple.Create( @"Upgrade\up100.sql", "CREATE TABLE T1 (n int)\nGO\nINSERT INTO T1 VALUES (1)\nGO\nUPDATE DbInfo SET DBPROPValue = '1.01' WHERE DBPROPERTY = 'VERSION'\n" ),
				Tuple.Create( @"Upgrade\old.sql", "SELECT no_such_column FROM DbInfo" ),
				Tuple.Create( @"Upgrade\rev.sql", "UPDATE DbInfo SET DBPROPValue = '2' WHERE DBPROPERTY = 'REVISION'" ),
				Tuple.Create( "initInternetSupport.sql", "INSERT INTO DbInfo VALUES ('INTERNET', '1')" ) };
			// The program's own scripts stand there too: they are put back afterwards.
			var saved = files.Select( f => Path.Combine( scripts, f.Item1.Replace( '\\', Path.DirectorySeparatorChar ) ) ).Where( File.Exists ).ToDictionary( f => f, File.ReadAllText );
			// Files that did not exist before are deleted again; replaced ones get their saved
			// text back.
			try {
				foreach( var f in files )
					File.WriteAllText( Path.Combine( scripts, f.Item1.Replace( '\\', Path.DirectorySeparatorChar ) ), f.Item2 );
				InSchema( "t008_upg", c => {
					"CREATE TABLE DbInfo (DBPROPERTY varchar(50), DBPROPValue varchar(50)); INSERT INTO DbInfo VALUES ('VERSION', '1.00'), ('REVISION', '1')".NonQuery( c.Command );
					using( var txn = c.BeginTransaction() ) {
						// The whole upgrade runs inside one transaction and becomes visible only
						// after Commit.
						var build = new UpgradeDatabaseBuild( txn, null, () => true );
						build.Execute( build.Upgrade );
						txn.Commit();
					}
					Assert.Equal( "1", Scalar( c, "SELECT count(*) FROM T1" ).ToString() );
					Assert.Equal( "1.01|2|1", Scalar( c, "SELECT string_agg(DBPROPValue, '|' ORDER BY DBPROPERTY DESC) FROM DbInfo" ) );
				} );
			} finally {
				foreach( var f in files )
					File.Delete( Path.Combine( scripts, f.Item1.Replace( '\\', Path.DirectorySeparatorChar ) ) );
				foreach( var f in saved )
					File.WriteAllText( f.Key, f.Value );
			}
		}
	}
}
