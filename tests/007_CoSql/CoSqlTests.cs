/*
 * Tests the CoSql runtime in four areas: an ODBC round trip against a live PostgreSQL server, an
 * in-memory typed table, null-aware comparison operators, and the 0/1 IntBool type. The database
 * test reads its server settings from the PG* environment variables through Env. It sends SQL
 * through PgOnly, which wraps the text so that only the pgsql variant can run. The other tests
 * need no server and only check values returned by the oper helpers and the table types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoSql.Runtime;
using Xunit;

namespace Tests
{
    public class CoSqlTests
    {
        /// <summary>
        /// The default is used only when the variable is unset, because ?? replaces only null; an
        /// empty value is passed through as it is.
        /// </summary>
        static string Env(string name, string def) { return Environment.GetEnvironmentVariable(name) ?? def; }

        static SqlCommandInfo.Command Cmd(string text, params object[] args)
        {
            var c = new SqlCommandInfo.Command { Text = text };
            // Each name comes from the count before the add, so three arguments become p0, p1 and
            // p2.
            foreach (var a in args) c.Parameters.Add(new KeyValuePair<string, object>("p" + c.Parameters.Count, a));
            return c;
        }

        // Only the pgsql entry (second) is valid SQL, so running proves which variant is picked.
        static SqlCommandInfo PgOnly(string text, params object[] args)
        {
            var bad = new SqlCommandInfo.Variant { Named = Cmd("wrong variant"), Positional = Cmd("wrong variant") };
            // The pgsql variant's Named command is wrong too, so a pass also shows that its
            // Positional command is the one executed.
            return new SqlCommandInfo(bad, new SqlCommandInfo.Variant { Named = Cmd("wrong variant"), Positional = Cmd(text, args) }, bad);
        }

        [Fact]
        public void OdbcPostgresNonqueryAndPositionalQuery()
        {
            // The doubled braces produce the literal {PostgreSQL Unicode} that ODBC expects around
            // a driver name.
            var cs = $"Driver={{PostgreSQL Unicode}};Server={Env("PGHOST", "localhost")};Port={Env("PGPORT", "5432")};Database={Env("PGDATABASE", "cadlib_test")};Uid={Env("PGUSER", "cadlib")};Pwd={Env("PGPASSWORD", "cadlib")};";
            var h = OdbcDatabase.connect(cs, "pgsql");
            try
            {
                // connect must leave the new handle as dbhandle.current.
                Assert.Same(h, dbhandle.current);
                // A temp table lasts only for this session, so the disconnect in finally also
                // drops it.
                dbhandle.nonquery(h, "create temp table cosql_t(a int, b varchar(20))");
                // The four ? markers take p0 to p3 in order: (1, "one") and (2, "two").
                h.ExecuteNonQuery(PgOnly("insert into cosql_t values (?, ?), (?, ?)", 1, "one", 2, "two"));
                // LOAD__nonquery returns the affected-row count in an array; only the row with a =
                // 2 matches, giving { 1 }.
                Assert.Equal(new[] { 1 }, dbhandle.LOAD__nonquery(h, "update cosql_t set b = 'TWO' where a = 2"));
                var rows = new List<string>();
                // The callback gets the result rows indexed by column name; each row becomes
                // "a:b", in ascending a.
                h.ExecuteQuery(PgOnly("select a, b from cosql_t where a >= ? order by a", 1), t => rows.AddRange(t.Select(r => r["a"] + ":" + r["b"])));
                Assert.Equal(new[] { "1:one", "2:TWO" }, rows);
            }
            finally { dbhandle.disconnect(h); }
        }

        class Row { public int id; public string name; }
        class RowTable : MemoryTable<Row>
        {
            /// <summary>
            /// The base constructor receives "s" and "t"; ColumnNames joins the two column names
            /// with the separator it is given.
            /// </summary>
            public RowTable() : base("s", "t") { }
            public override string ColumnNames(string separator) { return "id" + separator + "name"; }
        }

        [Fact]
        public void MemoryTableAddsCountsIndexesAndEnumerates()
        {
            var t = new RowTable();
            t.Add(new Row { id = 1, name = "a" });
            // name is left null here so the dump formatting below has a null to print.
            t.Add(new Row { id = 2 });
            Assert.Equal(2, t.Count);
            // The indexer is zero-based, so t[1] is the second row added.
            Assert.Equal(2, t[1].id);
            Assert.Equal(new[] { 1, 2 }, t.Select(r => r.id));
            var col = new TableColumn<Row>("@name") { GetValue = r => oper.access(r.name) };
            // The null name of the second row formats as NULL, giving "a|NULL".
            Assert.Equal("a|NULL", string.Join("|", t.Select(r => MemoryTable.FormatDumpTableCell(col.GetValue(r)))));
            // A lazy value is evaluated when it is formatted, so its result 7 is printed.
            Assert.Equal("7", MemoryTable.FormatDumpTableCell(VarInit.CreateLazy(() => 7)));
            // LOAD__make_table turns a single row into a one-element sequence.
            Assert.Equal(new[] { t[0] }, oper.LOAD__make_table(t[0]));
        }

        [Fact]
        public void ComparisonsPutNullFirstAndEqualsNeverMatchesNull()
        {
            // In these comparisons null sorts before every value, for strings, objects and
            // nullable ints.
            Assert.True(oper.lessthan((string)null, "a"));
            Assert.True(oper.greaterthan("a", (string)null));
            // This holds only with a case-insensitive comparison; by ordinal code 'B' (66) sorts
            // before 'a' (97).
            Assert.True(oper.lessthan("a", "B"));
            Assert.True(oper.lessthan((object)null, (object)5));
            Assert.False(oper.greaterthan((object)null, (object)5));
            Assert.True(oper.lessthan((object)3, (object)5));
            Assert.True(oper.greaterthan((object)5, (object)null));
            Assert.True(oper.lessthan<int>((int?)null, 1));
            // equals follows SQL rules, where null never equals anything, null included;
            // equals_treat_nulls_equal is the variant that matches two nulls.
            Assert.False(oper.equals((string)null, (string)null));
            Assert.False(oper.equals((object)null, null));
            Assert.True(oper.equals_treat_nulls_equal(null, null));
            Assert.True(oper.equals("ABC", "abc"));
            Assert.True(oper.not_equals("a", null));
            Assert.True(oper.IsNull<int>((int?)null));
            Assert.False(oper.IsNull("x"));
        }

        [Fact]
        public void IntBoolConvertsAndEnumeratesAsCondition()
        {
            // IntBool converts implicitly from both int and bool.
            IntBool t = 1, f = false;
            Assert.True(t);
            Assert.Equal(0, (int)f);
            // Only 0 and 1 convert; 2 throws ArgumentException.
            Assert.Throws<ArgumentException>(() => (IntBool)2);
            Assert.True(t == 1 && f != 1);
            Assert.True(t.Equals(true) && t.Equals(1) && !t.Equals(0));
            // A true IntBool enumerates as one element and a false one as none, so it can act as a
            // filter inside a query.
            Assert.Single(t);
            Assert.Empty(f);
            var v = new OutputVar<IntBool> { Value = true };
            // The int is compared with the IntBool held by the OutputVar, so 1 matches true and 0
            // does not.
            Assert.True(oper.equals(1, v));
            Assert.False(oper.equals(0, v));
            Assert.Single(oper.LOAD__equals(1, v));
            // Against an int, any nonzero value counts as true: 5 matches true, and 3 does not
            // match false.
            Assert.True(oper.equals(true, 5));
            Assert.False(oper.equals(false, 3));
            IntBool x = false;
            // A boxed int 1 can be assigned to an IntBool, but a boxed long is rejected even when
            // its value is 1.
            oper.Assign(ref x, (object)1);
            Assert.True(x);
            Assert.Throws<ArgumentException>(() => oper.Assign(ref x, (object)1L));
            string text = null;
            // Assigning into a string stores the value's text, so 42 becomes "42".
            oper.Assign(ref text, (object)42);
            Assert.Equal("42", text);
        }
    }
}
