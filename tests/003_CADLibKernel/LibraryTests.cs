/*
 * Integration tests of the library class on a PostgreSQL server, mostly through one shared
 * connected library. Tests that change shared state, such as the DBVERSION property, restore it in
 * finally, and extra connections use their own TestLibrary instances. TestLibrary records progress
 * lines, questions asked and errors, and its Answer decides how questions are answered, which the
 * upgrade and create tests steer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FLib;
using LightweightDataAccess;
using SyleVik;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The program's library class makes and opens library databases: connect, version, session,
	/// users and properties.
	/// </summary>
	public class LibraryTests
	{
		/// <summary>
		/// Every test here uses the same connected instance, so changes one test makes are visible
		/// to the others.
		/// </summary>
		static TestLibrary Library => TestLibrary.Shared;

		static object Scalar(CADLibKernel.CADLibraryBase library, string sql, params object[] args) =>
			sql.Scalar2(library.CurrentDbContext.Command, args);

		[Fact]
		public void TheProgramMakesTheLibraryWithItsScriptsAndOpensItAsARegisteredUser()
		{
			Assert.True(Library.IsConnected);
			// Creation ran eight scripts, and the last one sets the version.
			Assert.Contains("8/8 init95_version.sql", Library.Progress);
			Assert.True(Library.CurrentUser > 0);
			Assert.Equal(TestDb.User, Library.GetUserName(Library.CurrentUser));
			Assert.True(Library.IsCurrentUserAdministrator);
			Assert.False(Library.IsCurrentUserInfoSec);
			Assert.Equal("1.0", Library.GetDbProperty("DBVERSION", true));
		}

		[Fact]
		public void AnOlderLibraryIsUpgradedAndANewerOneRefused()
		{
			var other = new TestLibrary();
			try
			{
				// Lowering the stored version makes the next connection treat the database as
				// older and ask once whether to upgrade.
				Library.SetDbProperty("DBVERSION", "0.5");
				Assert.True(other.Connect(TestLibrary.Parameters(TestLibrary.SharedName)), string.Join("; ", other.Errors));
				Assert.Single(other.Questions);
				// One upgrade script runs and brings the version back to 1.0.
				Assert.Contains("1/1 ../init95_version.sql", other.Progress);
				Assert.Equal("1.0", other.GetDbProperty("DBVERSION", true));
				other.Disconnect();

				Library.SetDbProperty("DBVERSION", "0.5");
				// Declining the question refuses the connection and leaves the version unchanged.
				other.Answer = false;
				Assert.False(other.Connect(TestLibrary.Parameters(TestLibrary.SharedName)));
				Assert.Equal("0.5", Library.GetDbProperty("DBVERSION", true));

				Library.SetDbProperty("DBVERSION", "9.0");
				// Cleared so the check below sees only this attempt's errors.
				other.Errors.Clear();
				Assert.False(other.Connect(TestLibrary.Parameters(TestLibrary.SharedName)));
				// 9.0 is above the program's version, so connecting fails with this message and no
				// upgrade runs.
				Assert.Contains(other.Errors, e => e.Contains("более новая"));
				Assert.False(other.IsConnected);
			}
			finally
			{
				Library.SetDbProperty("DBVERSION", "1.0");
			}
		}

		[Fact]
		public void ADatabaseThatIsNotALibraryIsRefused()
		{
			var other = new TestLibrary();
			// An ordinary database lacks the session function, whose name appears in the error.
			Assert.False(other.Connect(TestLibrary.Parameters(TestDb.Database)));
			Assert.Contains(other.Errors, e => e.Contains("sysopensession"));
			other.Disconnect(false);
		}

		[Fact]
		public void ALibraryIsMadeOverAnExistingOneWhenAllowedRenamedAndDropped()
		{
			string name = TestLibrary.SharedName + "_a", renamed = TestLibrary.SharedName + "_b";
			var other = new TestLibrary();
			Assert.True(other.Create(TestLibrary.Parameters(name)), string.Join("; ", other.Errors));
			other.Disconnect();
			other.Questions.Clear();
			other.Answer = false;
			// Creating over an existing database asks first; declining fails without changes.
			Assert.False(other.Create(TestLibrary.Parameters(name)));
			Assert.Single(other.Questions);
			other.Answer = true;
			Assert.True(other.Create(TestLibrary.Parameters(name)));
			Assert.Equal(2, other.Questions.Count);

			// Renaming keeps the connection open, now on the renamed database.
			other.RenameLibrary(new DbName(renamed));
			Assert.True(other.IsConnected);
			Assert.Equal(renamed, Scalar(other, "select current_database()"));
			Assert.True(other.DropDatabase(dbcp => { }));
			// count(*) is bigint in PostgreSQL, hence 0L.
			Assert.Equal(0L, Scalar(Library, "select count(*) from pg_database where datname in (?, ?)", "@a", name, "@b", renamed));
		}

		[Fact]
		public void UsersAreAddedWithTheirProfileAndDropped()
		{
			// A random suffix keeps logins unique across runs.
			var login = "cadlib_t_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// A password given as an option makes a database role, checked in pg_roles; the plain
			// string in the second call instead stores an md5 hash in SysInetUsers.
			var id = Library.AddUserToDatabase(login, "pw".ToOption(), new[] { new KeyValuePair<string, string>("Alias", "Ann"), new KeyValuePair<string, string>("Mail", "ann@x") });
			Assert.True(id > 0, string.Join("; ", Library.Errors));
			Assert.Equal(login, Library.GetUserName(id));
			Assert.Equal("Ann ann@x", Scalar(Library, "select Alias || ' ' || Mail from SysUsers where idSysUser = ?", "@id", id));
			Assert.Equal(1L, Scalar(Library, "select count(*) from pg_roles where rolname = ?", "@n", login));
			Assert.True(Library.DropUser(id, login), string.Join("; ", Library.Errors));
			Assert.Equal(0L, Scalar(Library, "select count(*) from pg_roles where rolname = ?", "@n", login));
			// Once dropped, the id no longer resolves to a name.
			Assert.Equal("", Library.GetUserName(id));

			var inet = Library.AddUserToDatabase(login + "i", "secret", new[] { new KeyValuePair<string, string>("Alias", "Web") });
			Assert.True(inet > 0, string.Join("; ", Library.Errors));
			Assert.Equal("Web", Scalar(Library, "select Alias from SysUsers where idSysUser = ?", "@id", inet));
			Assert.Equal(1L, Scalar(Library, "select count(*) from SysInetUsers where idSysUser = ? and PasswordHash = md5('secret')", "@id", inet));
			Assert.True(Library.DropUser(inet, login + "i"));
		}

		[Fact]
		public void UserAndDatabasePropertiesRoundTripPlainAndEncrypted()
		{
			// 1500 characters are stored as 1023.
			Assert.True(Library.SetUserProperty("t.width", new string('w', 1500)));
			Assert.True(Library.SetUserPropertyEncrypted("t.secret", "s3cret"));
			Library.GetUserProperties(true);
			Assert.Equal(1023, Library.GetUserProperty("t.width").Length);
			Assert.Equal("s3cret", Library.GetUserPropertyEncrypted("t.secret"));
			// The stored value of an encrypted property differs from its plain text.
			Assert.NotEqual("s3cret", Library.GetUserProperty("t.secret"));
			Library.RemoveUserProperty("t.width");
			Assert.False(Library.GetUserProperties(true).ContainsKey("t.width"));

			Library.SetDbProperty("dbUpdateUserGroups", "0");
			Library.SetDbPropertyEncrypted("t.key", "k");
			Assert.Equal("k", Library.GetDbPropertyEncrypted("t.key"));
			Assert.Equal("0", Library.LoadDbInfo()[EDbInfo.dbUpdateUserGroups]);
			Library.RemoveDbProperty("t.key");
			Assert.Equal("none", Library.GetDbPropertyDefault("t.key", "none", true));
		}

		[Fact]
		public void NewIdsAreReservedInBlocks()
		{
			// Asking for 3 reserves first to first+2, so the next two calls return first+3 and
			// first+4.
			var first = Library.GetNewID("Objects", 3);
			Assert.Equal(first + 3, Library.GetNewID("Objects"));
			Assert.Equal(first + 4, Library.GetNewID("Objects"));
		}

		[Fact]
		public void TransactionsCommitOrRollBackAndNativeConnectionsOpen()
		{
			// doTrans commits when the delegate returns normally.
			Assert.True(Library.doTrans(txn => txn.SP().spSetDbInfo(key: "t.trans", value: "1")));
			Library.BeginTransaction();
			Library.SP().spSetDbInfo(key: "t.trans", value: "2");
			Library.RollbackTransaction();
			Assert.Equal("1", Library.GetDbProperty("t.trans", true));
			// When the delegate throws, doTrans returns false and rolls back, leaving "1".
			Assert.False(Library.doTrans(txn => { txn.SP().spSetDbInfo(key: "t.trans", value: "3"); throw new InvalidOperationException("no"); }));
			Assert.Equal("1", Library.GetDbProperty("t.trans", true));

			Assert.Equal("0", Library.FromNativeConnection(conn => "select current_setting('cadlib.disable_undo_log')".Scalar(conn.Command)));
			// WithSqlTransaction rolls back and hands the exception back as its result instead of
			// throwing it.
			var error = Library.FromNativeConnection(conn => Library.WithSqlTransaction(conn, txn =>
			{
				txn.SP().spSetDbInfo(key: "t.trans", value: "4");
				throw new InvalidOperationException("no");
			}));
			Assert.IsType<InvalidOperationException>(error);
			Assert.Equal("1", Library.GetDbProperty("t.trans", true));
		}
	}
}
