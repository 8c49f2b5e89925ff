using System;
using System.Data.Odbc;
using Npgsql;

namespace Tests
{
	/// <summary>
	/// The PostgreSQL server of the tests: PGHOST, PGPORT, PGUSER, PGPASSWORD, PGDATABASE, by default
	/// localhost, 5432, cadlib, cadlib, cadlib_test. ODBC goes through the "PostgreSQL Unicode" driver.
	/// </summary>
	public static class TestDb
	{
		static string env(string name, string defaultValue) =>
			string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)) ? defaultValue : Environment.GetEnvironmentVariable(name);

		public static readonly string Host = env("PGHOST", "localhost"), Port = env("PGPORT", "5432"), User = env("PGUSER", "cadlib"),
			Password = env("PGPASSWORD", "cadlib"), Database = env("PGDATABASE", "cadlib_test");

		public static string OdbcConnectionString =>
			$"Driver={{PostgreSQL Unicode}};Server={Host};Port={Port};Database={Database};Uid={User};Pwd={Password}";
		public static string NpgsqlConnectionString =>
			$"Host={Host};Port={Port};Username={User};Password={Password};Database={Database}";

		public static OdbcConnection OpenOdbc()
		{
			var conn = new OdbcConnection(OdbcConnectionString);
			conn.Open();
			return conn;
		}

		public static NpgsqlConnection OpenNpgsql()
		{
			var conn = new NpgsqlConnection(NpgsqlConnectionString);
			conn.Open();
			return conn;
		}
	}
}
