/*
 * Runs the LightweightDataAccess and NData helpers against PostgreSQL, most tests once through
 * each client. The tests cover dynamic table edits and counts, built queries and joins, stored
 * functions with outputs or rows, temporary table parameters, GO batch splitting, semicolon CSV
 * reading, and rewriting SQL text for a server dialect. Db opens and prepares a connection and
 * remembers it, Dispose releases every remembered connection before dropping the schema, and Fill
 * loads the rows the query tests count on.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using LightweightDataAccess;
using NData;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test works in a schema of its own (dropped afterwards) holding item(id, name, qty) and
	/// tag(item_id, tag), through ODBC as the main connection does or Npgsql as the native one.
	/// </summary>
	public class LightweightDataAccessTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own schema name from
		/// the first 12 hex digits of a fresh Guid.
		/// </summary>
		readonly string schema = "t019_" + Guid.NewGuid().ToString("N").Substring(0, 12);
		readonly List<DbConnectionInfo> connections = new List<DbConnectionInfo>();

		DbConnectionInfo Db(string client)
		{
			var db = new DbConnectionInfo(client == "odbc" ? (DbConnection)TestDb.OpenOdbc() : TestDb.OpenNpgsql(), EServerType.PGSQL);
			// The connection is remembered for Dispose before the setup runs. The setup sets
			// search_path, which lasts only for this session, so every connection runs it, and IF
			// NOT EXISTS lets a second Db call in one test reuse the schema and tables.
			connections.Add(db);
			$@"CREATE SCHEMA IF NOT EXISTS {schema}; SET search_path = {schema};
				CREATE TABLE IF NOT EXISTS item (id int primary key, name varchar(20), qty int);
				CREATE TABLE IF NOT EXISTS tag (item_id int, tag varchar(20));".NonQuery(db.Command);
			return db;
		}

		public void Dispose()
		{
			// The test connections are closed first; the schema is then dropped over a new Npgsql
			// connection, and CASCADE also removes the tables and functions created inside it.
			connections.ForEach(db => db.Dispose());
			using (var conn = TestDb.OpenNpgsql())
				new Npgsql.NpgsqlCommand($"DROP SCHEMA IF EXISTS {schema} CASCADE", conn).ExecuteNonQuery();
		}

		static void Fill(DbConnectionInfo db)
		{
			// The rows are: 1 'Ab' with qty 5, 2 'ab' with qty 7, and 3 'cd' with qty null. Item 2
			// gets tags y and x, item 3 gets z, and item 1 gets none.
			var item = db.Table().item;
			item.Insert(id: 1, name: "Ab", qty: 5);
			item.Insert(id: 2, name: "ab", qty: 7);
			item.Insert(id: 3, name: "cd", qty: null);
			db.Table("tag").Insert(item_id: 2, tag: "y");
			db.Table("tag").Insert(item_id: 2, tag: "x");
			db.Table("tag").Insert(item_id: 3, tag: "z");
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void Table_InsertUpdateDeleteCount(string client)
		{
			var db = Db(client);
			Assert.Equal(1, (int)db.Table().item.Insert(id: 1, name: "a", qty: 1));
			db.Table().item.Insert(id: 2, name: "b", qty: 1);
			db.Table().item.Insert(id: 3, name: "c", qty: null);
			// Update's named values become the SET list and Where's become the filter, so only row
			// 2 (qty 1) changes, to qty 9 and name B.
			Assert.Equal(1, (int)db.Table().item.Update(qty: 9, name: "B").Where(id: 2, qty: 1));
			Assert.Equal(1, (int)db.Table().item.Delete(id: 1));
			Assert.Equal(1, Convert.ToInt32(db.Table().item.Count().Where(qty: 9).Go()));
			// Row 3 must match qty: null, so a null argument has to compare as IS NULL; a plain =
			// NULL would match nothing.
			Assert.Equal(1, Convert.ToInt32(db.Table().item.Count().Where(qty: null, name: "c").Go()));
			Assert.Equal(2, Convert.ToInt32(db.Table().item.Count().Go()));
			Assert.Equal("B", "SELECT name FROM item WHERE qty = 9".Scalar(db.Command));
			using (var txn = db.BeginTransaction())
			{
				txn.Table().item.Insert(id: 7, name: "t");
				// The insert is visible inside the transaction (3 rows) and gone after Rollback (2
				// rows).
				Assert.Equal(3, Convert.ToInt32(txn.Table().item.Count().Go()));
				txn.Rollback();
			}
			Assert.Equal(2, Convert.ToInt32(db.Table().item.Count().Go()));
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void Query_WhereOrderByCaseLimitAndJoin(string client)
		{
			var db = Db(client);
			Fill(db);
			// Case.Insensitive("AB") matches 'Ab' and 'ab', and OrderBy(id: false) sorts
			// descending, giving 2 then 1; with qty >= 5 the same two rows match and Limit 1 keeps
			// 2.
			Assert.Equal(new[] { 2, 1 }, db.QuerySet(d => d.item.Where(name: Case.Insensitive("AB")).OrderBy(id: false),
				row => (int)row.id, rows => rows.ToArray()));
			Assert.Equal(new[] { 2 }, db.QuerySet(d => d.item.Where(qty: Greater.Equal(5)).OrderBy(id: false),
				row => (int)row.id, rows => rows.ToArray(), new QueryOptions { Limit = 1 }));
			Assert.Equal(3, db.QuerySingle(d => d.item.Where(qty: null), row => (int)row.id));
			// item.id.item_id.tag joins item.id to tag.item_id. The inner join drops item 1, which
			// has no tag, and ordering by tag gives x, y, z.
			Assert.Equal(new[] { "ab:x", "ab:y", "cd:z" }, db.QuerySet(d => d.item.id.item_id.tag(eJoin.Inner).OrderBy(tag: true),
				(i, t) => (string)i.name + ":" + (string)t.tag, rows => rows.ToArray()));
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void SP_and_SPOut_call_functions(string client)
		{
			var db = Db(client);
			@"CREATE FUNCTION item_put(p_id int, p_name varchar) RETURNS void AS $$ INSERT INTO item (id, name) VALUES (p_id, p_name) $$ LANGUAGE sql;
			  CREATE FUNCTION item_stat(p_min int, OUT n bigint, OUT top_name varchar) AS $$ SELECT count(*), max(name) FROM item WHERE id >= p_min $$ LANGUAGE sql;
			  CREATE FUNCTION item_names(p_min int) RETURNS TABLE (id int, name varchar) AS $$ SELECT id, name FROM item WHERE id >= p_min ORDER BY id $$ LANGUAGE sql;"
				.NonQuery(db.Command);
			// Arguments bind by name, so giving p_name first still stores id 4 with name q.
			db.SP().item_put(p_name: "q", p_id: 4);
			db.SP().item_put(p_id: 5, p_name: "r");
			long n = 0;
			string top = null;
			// Outputs are picked by name and copied into the ref variables in that order: ids 4
			// and 5 give a count of 2 and a max name of r.
			db.SPOut().item_stat(p_min: 4).n.top_name.Out(ref n, ref top);
			Assert.Equal(2L, n);
			Assert.Equal("r", top);
			Assert.Equal(new[] { "4q", "5r" }, ((IEnumerable<string>)db.SP(row => (int)row.id + (string)row.name).item_names(p_min: 4)).ToArray());
			Assert.Throws<DbCommandException>(() => db.SP().item_put(p_id: 4, p_name: "dup"));
		}

		[Theory, InlineData("odbc", true), InlineData("npgsql", true), InlineData("npgsql", false)]
		public void TableParam_loads_in_bulk_or_by_insert(string client, bool bulk)
		{
			var db = Db(client);
			var sum = db.FromTableParams(() => "SELECT sum(v) + count(s) FROM #tp".Scalar(db.Command),
				new TableParam("tp", new[] { "v int not null", "s varchar(10) null" },
					new TupleSeqDataReader(2, new[] { new object[] { 1, "a" }, new object[] { 2, null }, new object[] { 30, "c" } }), bulk));
			// sum(v) is 1 + 2 + 30 = 33 and count(s) skips the null, giving 2, so the result is
			// 35; the second query shows tp is gone once FromTableParams returns.
			Assert.Equal(35, Convert.ToInt32(sum));
			Assert.Equal(0, Convert.ToInt32("SELECT count(*) FROM pg_tables WHERE tablename = 'tp'".Scalar(db.Command)));
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void WrongColumn_gives_DbCommandException(string client)
		{
			var db = Db(client);
			Assert.Throws<DbCommandException>(() => db.Table().item.Insert(id: 1, nosuch: 2));
			Assert.Throws<DbCommandException>(() => db.QuerySet(d => d.item, row => (int)row.nosuch, rows => rows.ToList()));
		}

		[Fact]
		public void SqlBatchParser_splits_at_GO_and_drops_comments()
		{
			var db = Db("odbc");
			var file = Path.GetTempFileName();
			File.WriteAllText(file, "-- header\r\nINSERT INTO item (id) VALUES (1);\r\ngo\r\n/* note\r\n   GO */\r\nINSERT INTO item (id)\r\n  VALUES (2);\r\nGO\r\nGO\r\nUPDATE item SET qty = 1 -- all\r\n", Encoding.UTF8);
			var batches = new SqlBatchParser(file, Encoding.UTF8).GetBatches("GO");
			File.Delete(file);
			// Lowercase go splits as well, the GO inside the block comment does not, and the empty
			// batch between the two GO lines is dropped, which leaves three batches.
			Assert.Equal(3, batches.Count);
			// The continuation line loses its leading blanks and is joined with
			// Environment.NewLine.
			Assert.Equal("INSERT INTO item (id)" + Environment.NewLine + "VALUES (2);", batches[1]);
			batches.ForEach(b => b.NonQuery(db.Command));
			Assert.Equal(2, Convert.ToInt32("SELECT sum(qty) FROM item".Scalar(db.Command)));
		}

		[Fact]
		public void CsvEnumerable_reads_semicolon_separated_quoted_fields()
		{
			var file = Path.GetTempFileName();
			File.WriteAllText(file, "id;name\r\n1;\"a;\"\"b\"\"\"\r\n2;\r\n", Encoding.UTF8);
			var rows = new CsvEnumerable(new FileInfo(file), Encoding.UTF8).ToList();
			File.Delete(file);
			// The quoted field keeps its semicolon and turns each doubled quote into one, and the
			// separator that ends the last line gives an empty second field.
			Assert.Equal(new[] { "id", "name", "1", "a;\"b\"", "2", "" }, rows.SelectMany(r => r));
			Assert.Equal(new[] { 2, 2, 2 }, rows.Select(r => r.Count));
		}

		// Shaped on CsvImportBuildEx.cs, ParameterStorageBuild.cs and CADLibraryBase.ObjectQueries.cs/ShapesInfo.cs.
		const string DualSql = @"insert into t (a, b, c)
    select
        --/*ms
        @idUser --*/
        /*pg
        :idUser --*/
        , '#x @y [z]', @now from
--/*ms
/*#*/#tt_Root --*/
/*pg
tt_Root --*/
    inner join [Objects] O on O.id = t.id and arr[i] = 1 and
    --/*ms
    O.Name like '%[^0-9]%' --*/
    /*pg
    O.Name similar to '%([0-9]+\Z)' -- */
";

		[Fact]
		public void AdaptSyntax_keeps_the_servers_block_and_forms()
		{
			Func<string, string> norm = s => Regex.Replace(s, @"\s+", " ").Trim();
			Assert.Equal(@"insert into t (a, b, c) select @idUser -- , '#x @y [z]', @now from /*#*/#tt_Root -- inner join [Objects] O on O.id = t.id and arr[i] = 1 and O.Name like '%[^0-9]%' --",
				norm(DualSql.AdaptSyntax(EServerType.MSSQL, true)));
			var pg = DualSql.AdaptSyntax(EServerType.PGSQL, true);
			// For PostgreSQL the other blocks are kept, @now becomes now, #tt_Root becomes
			// tt_Root, and [Objects] becomes a lower-case quoted name. A second pass returns the
			// same text, and without the second argument the bracketed name stays.
			Assert.Equal(@"insert into t (a, b, c) select :idUser -- , '#x @y [z]', now from tt_Root -- inner join ""objects"" O on O.id = t.id and arr[i] = 1 and O.Name similar to '%([0-9]+\Z)' --",
				norm(pg));
			Assert.Equal(pg, pg.AdaptSyntax(EServerType.PGSQL, true));
			Assert.Contains("[Objects]", DualSql.AdaptSyntax(EServerType.PGSQL));
		}

		[Fact]
		public void AdaptSyntax_leaves_quoted_identifiers_and_dollar_bodies()
		{
			const string sql = @"SELECT ""NAME#DEFINED"", ""@x"" FROM #tt_p WHERE f($b$ #a @b $b$) = @v";
			// Text inside double quotes and between the $b$ markers is left alone, while #tt_p and
			// @v outside them lose their marks.
			Assert.Equal(@"SELECT ""NAME#DEFINED"", ""@x"" FROM tt_p WHERE f($b$ #a @b $b$) = v", sql.AdaptSyntax(EServerType.PGSQL));
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void Name_markers_and_placeholders_bind_on_PostgreSQL(string client)
		{
			var db = Db(client);
			Fill(db);
			DMakeDbParamCommandInfo cmd = db.Command;
			// @name and @qty are passed in the opposite order to the SQL and still bind by name:
			// qty 7 and 'ab' give id 2.
			Assert.Equal(new[] { 2 }, "SELECT id FROM item WHERE qty = @qty AND name = @name".ToEnumerable(cmd, r => r.GetInt32(0), "@name", "ab", "@qty", 7).ToArray());
			// The ? placeholders bind by position, so the first value, 5, meets qty and 'Ab' meets
			// name, giving id 1.
			Assert.Equal(new[] { 1 }, "SELECT id FROM item WHERE qty = ? AND name = ?".ToEnumerable(cmd, r => r.GetInt32(0), "@a", 5, "@b", "Ab").ToArray());
			// Tag z belongs to item 3, so only item 3 gets qty 4 and one row is reported.
			Assert.Equal(1, "UPDATE item SET qty = @q FROM tag WHERE item.id = tag.item_id AND tag.tag = @t".NonQuery(cmd, 0, new object[] { "@t", "z", "@q", 4 }));
			Assert.Equal(4, Convert.ToInt32("SELECT qty FROM item WHERE id = 3".Scalar(db.Command)));
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void TableParam_takes_TSql_types_and_DateTime_rows(string client)
		{
			var db = Db(client);
			var when = new DateTime(2024, 5, 6, 7, 8, 9);
			var uid = Guid.NewGuid();
			var text = db.FromTableParams(() => "SELECT to_char(d, 'YYYY-MM-DD HH24:MI:SS') || u::text || f::text || s FROM tp".Scalar(db.Command),
				new TableParam("tp", new[] { "d datetime", "u UNIQUEIDENTIFIER NOT NULL", "f bit", "s nvarchar(max) null" },
					new TupleSeqDataReader(4, new[] { new object[] { when, uid, true, "x" } }), false));
			// The T-SQL column types are accepted for the PostgreSQL table, and the row reads back
			// as the formatted DateTime, the Guid, true and x.
			Assert.Equal("2024-05-06 07:08:09" + uid + "truex", text);
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void DbBool_and_SPOut_read_true_and_null_outputs(string client)
		{
			var db = Db(client);
			"CREATE FUNCTION flags(p int, OUT t bool, OUT n int) AS $$ SELECT p > 0, NULL::int $$ LANGUAGE sql;".NonQuery(db.Command);
			Assert.True(db.DbBool("SELECT true".Scalar(db.Command)));
			Assert.False(db.DbBool("SELECT false".Scalar(db.Command)));
			bool t = false;
			int? n = 5;
			db.SPOut().flags(p: 1).t.n.Out(ref t, ref n);
			Assert.True(t);
			Assert.Null(n);
			@"CREATE FUNCTION six_flags(p int, OUT a int, OUT b int, OUT c int, OUT d int, OUT e int, OUT f bool)
			  AS $$ SELECT p, NULL::int, p, p, p, p > 0 $$ LANGUAGE sql;".NonQuery(db.Command);
			int a = 0, b = -1, c = 0, d = 0, e = 0;
			bool f = false;
			// Output b is NULL and b held -1 before the call, so it stays -1, whereas the int? n
			// above becomes null.
			db.SPOut().six_flags(p: 1).a.b.c.d.e.f.Out(ref a, ref b, ref c, ref d, ref e, ref f);
			Assert.Equal(new[] { 1, -1, 1, 1, 1 }, new[] { a, b, c, d, e });
			Assert.True(f);
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void TableParam_inserts_decimal_rows(string client)
		{
			var db = Db(client);
			var sum = db.FromTableParams(() => "SELECT sum(v) FROM tp".Scalar(db.Command),
				new TableParam("tp", new[] { "v numeric(10,2) not null" },
					new TupleSeqDataReader(1, new[] { new object[] { 1.25m }, new object[] { 2.5m } }), false));
			Assert.Equal(3.75m, Convert.ToDecimal(sum));
		}

		[Theory, InlineData("odbc"), InlineData("npgsql")]
		public void SPOut_reads_six_outputs_and_Count_gives_an_int(string client)
		{
			var db = Db(client);
			Fill(db);
			@"CREATE FUNCTION six(a float8, OUT o1 float8, OUT o2 float8, OUT o3 float8, OUT o4 float8, OUT o5 float8, OUT o6 float8)
			  AS $$ SELECT a, a + 1, a + 2, a + 3, a + 4, a + 5 $$ LANGUAGE sql;".NonQuery(db.Command);
			double v1 = 0, v2 = 0, v3 = 0, v4 = 0, v5 = 0, v6 = 0;
			db.SPOut().six(a: 1.5).o1.o2.o3.o4.o5.o6.Out(ref v1, ref v2, ref v3, ref v4, ref v5, ref v6);
			Assert.Equal(new[] { 1.5, 2.5, 3.5, 4.5, 5.5, 6.5 }, new[] { v1, v2, v3, v4, v5, v6 });
			// Go's result is assigned straight to an int here; only row 2 has qty 7.
			int n = db.Table().item.Count().Where(qty: 7).Go();
			Assert.Equal(1, n);
		}

		[Fact]
		public void Commands_adapt_temp_tables_and_dialect_blocks_on_the_server()
		{
			var db = Db("odbc");
			Fill(db);
			Assert.Equal(2, Convert.ToInt32("SELECT count(*) FROM #item WHERE qty IS NOT NULL --/*ms\r\n AND 1 = 0 --*/".Scalar(db.Command)));
			Assert.Equal(7, Convert.ToInt32("SELECT max(qty) FROM #item /*pg\r\n LIMIT 1 --*/".Scalar(db.Command)));
			Assert.Equal(new[] { "Ab:5", "cd:" }, "SELECT id, name, qty FROM item WHERE id <> 2 ORDER BY id".ToDynamicEnumerable(db)
				.Select(row => (string)row.name + ":" + (int?)row.qty).ToArray());
			Assert.Equal("x varchar not null", db.DeclVarchar("x", 0, false));
		}
	}
}
