using System;
using System.Collections.Generic;
using LightweightDataAccess;
using NordeNia;
using SyleVik;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// The program's library class with its questions answered (yes, unless told otherwise), its
	/// messages kept instead of shown, and its progress followed without a window.
	/// </summary>
	internal class TestLibrary : App.CADLibrary
	{
		public readonly List<string> Errors = new List<string>();
		public readonly List<string> Questions = new List<string>();
		public readonly List<string> Progress = new List<string>();
		public bool Answer = true;

		public override void ReportError(string msg) => Errors.Add(msg);
		public override void ReportUserError(string msg) => Errors.Add(msg);
		protected override bool Ask(string question) { Questions.Add(question); return Answer; }

		protected override void WithProgress(Action<vmProgress> work)
		{
			var progress = new vmProgress();
			work(progress);
			Progress.Add($"{progress.Overall.Value}/{progress.OverallMax.Value} {progress.PrimaryText.Value}");
		}

		/// <summary>
		/// PostgreSQL of the tests (TestDb), as the connect dialog gives it for a database.
		/// </summary>
		public static DbConnectParameters Parameters(string database)
		{
			var dbcp = DbConnectParameters.CreateWithDbmsAuth(false, EServerType.PGSQL, TestDb.Host, database, TestDb.User, TestDb.Password);
			dbcp.Port = new DbServerPort(int.Parse(TestDb.Port));
			return dbcp;
		}

		/// <summary>
		/// The library database of this run (CADLIB_TEST_LIBRARY, by default cadlib_test_library),
		/// made by the program's creation path on first use and kept open for every test that uses it.
		/// </summary>
		public static TestLibrary Shared => shared.Value;
		public static readonly string SharedName = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CADLIB_TEST_LIBRARY"))
			? "cadlib_test_library" : Environment.GetEnvironmentVariable("CADLIB_TEST_LIBRARY");
		static readonly Lazy<TestLibrary> shared = new Lazy<TestLibrary>(() =>
		{
			var library = new TestLibrary();
			if (!library.Create(Parameters(SharedName)))
				throw new Exception("The test library was not made: " + string.Join("; ", library.Errors));
			library.Errors.Clear();
			return library;
		});
	}
}
