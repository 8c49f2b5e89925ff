using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CADLibKernel;
using CADLibKernel.DataExchangeUnit;
using CADLibKernel.XmlWrappers;
using FLib;
using LightweightDataAccess;
using SylaLia;
using SyleVik;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Each test works in a database of its own holding the few kernel tables the exchange reads, and
	/// plain stand-ins for the kernel procedures it calls (they store what the import hands them).
	/// </summary>
	public class DataExchangeUnitTests : IDisposable
	{
		readonly string db = "t003x_" + Guid.NewGuid().ToString("N").Substring(0, 12);
		readonly Lib lib;

		class Lib : CADLibraryBase
		{
			public readonly List<Exception> Errors = new List<Exception>();
			public Lib(DbConnectionInfo conn, string db)
			{
				mConnection = conn;
				Dbcp = DbConnectParameters.Create((Str)$"server={TestDb.Host};port={TestDb.Port};database={db};user={TestDb.User};password={TestDb.Password}", (Str)"PGSQL", Str.Empty);
			}
			public override void ReportError(Exception e) => Errors.Add(e);
		}

		class Progress : IProgress<ProgressInfo>
		{
			public readonly List<ProgressInfo> Reports = new List<ProgressInfo>();
			public void Report(ProgressInfo value) => Reports.Add(value);
			public string Exceptions => string.Join("|", Reports.Where(r => r.Key == EDataExchangeProgress.Exception).Select(r => r.Value));
		}

		public DataExchangeUnitTests()
		{
			using (var conn = TestDb.OpenNpgsql())
				new Npgsql.NpgsqlCommand($"CREATE DATABASE {db}", conn).ExecuteNonQuery();
			var odbc = new System.Data.Odbc.OdbcConnection(TestDb.OdbcConnectionString.Replace($"Database={TestDb.Database}", $"Database={db}"));
			odbc.Open();
			lib = new Lib(new DbConnectionInfo(odbc, EServerType.PGSQL), db);
			@"CREATE TABLE ParamDefs (idParamDef serial, idType int, Name varchar(255), Caption varchar(255), idParamTable int, Size int, Readonly smallint,
				DefaultValue varchar(440), DefaultValueComment varchar(1024), idMeasureUnitBase int, idMeasureUnit int, Accuracy int, ValueType int);
			CREATE TABLE ParamCategory (idParamCategory serial, Name varchar(255), CategoryOrder int);
			CREATE TABLE ParamCategories (idParamDef int, idParamCategory int, ParamOrder int);
			CREATE TABLE ParamValues (idParamValue serial, idParamDef int, Value varchar(440), Comment varchar(1024));
			CREATE TABLE Measurements (idMeasurement int, SysName varchar(50), Caption varchar(50));
			CREATE TABLE MeasureUnits (idMeasureUnit int, idMeasurement int, SysName varchar(50), LongName varchar(50), ShortName varchar(50), Coefficient float,
				Comment varchar(50), ToBaseFunction varchar(50), FromBaseFunction varchar(50));
			CREATE TABLE Objects (idObject int, idParentObject int, Name varchar(255));
			CREATE TABLE Parameters_STR (idObject int, idParamDef int, Value varchar(448));
			CREATE TABLE SysUsers (idSysUser serial, Name varchar(255), Email varchar(255));
			CREATE TABLE SysGroupUsers (idSysGroup int, idSysUser int);
			CREATE FUNCTION spEnableChangeLog(enable boolean) RETURNS void AS $$ $$ LANGUAGE sql;
			CREATE FUNCTION IsChangeLogEnabled(OUT enabled boolean) AS $$ SELECT false $$ LANGUAGE sql;
			CREATE FUNCTION spUpdateParamDefs(updateExisting boolean, logChanges boolean, deleteUnusedCategories boolean) RETURNS void AS $$ BEGIN
				INSERT INTO ParamDefs (idType, Name, Caption, Size, Readonly, DefaultValue, DefaultValueComment, idMeasureUnitBase, idMeasureUnit, Accuracy, ValueType)
					SELECT idType, Name, Caption, Size, Readonly, DefaultValue, DefaultValueComment, idMeasureUnitBase, idMeasureUnit, Accuracy, ValueType FROM tt_ParamDefs;
				INSERT INTO ParamCategory (Name, CategoryOrder) SELECT Name, min(CategoryOrder) FROM tt_ParamCategories GROUP BY Name;
				INSERT INTO ParamCategories SELECT d.idParamDef, c.idParamCategory, t.ParamOrder FROM tt_ParamDefCategories t
					JOIN ParamDefs d ON d.Name = t.ParamName JOIN ParamCategory c ON c.Name = t.CategoryName;
				INSERT INTO ParamValues (idParamDef, Value, Comment) SELECT d.idParamDef, t.Value, t.Comment FROM tt_ParamDefValues t
					JOIN ParamDefs d ON d.Name = t.ParamName ORDER BY t.nValue; END $$ LANGUAGE plpgsql;
			CREATE FUNCTION spSetObjectParameterMOMP(input_table_name varchar, input_delete_name varchar) RETURNS void AS $$ BEGIN
				EXECUTE format('INSERT INTO Parameters_STR SELECT idObject, idParamDef, Value_STR FROM %s WHERE SetValue', input_table_name); END $$ LANGUAGE plpgsql;".NonQuery(lib.Command);
		}

		string[] Rows(string sql) => sql.ToEnumerable(lib.Command, r => r.GetString(0)).OrderBy(v => v, StringComparer.Ordinal).ToArray();

		public void Dispose()
		{
			lib.Connection.Close();
			Npgsql.NpgsqlConnection.ClearAllPools();
			using (var conn = TestDb.OpenNpgsql())
				new Npgsql.NpgsqlCommand($"DROP DATABASE IF EXISTS {db} WITH (FORCE)", conn).ExecuteNonQuery();
		}

		[Fact]
		public void ParamDefs_XmlExportImportRoundTrip()
		{
			@"INSERT INTO Measurements VALUES (1, 'LENGTH', 'Length');
			INSERT INTO MeasureUnits VALUES (10, 1, 'MM', 'millimetre', 'mm', 0.5, '', '', '');
			INSERT INTO ParamDefs (idType, Name, Caption, Size, Readonly, DefaultValue, idMeasureUnitBase, idMeasureUnit, Accuracy, ValueType)
				VALUES (3, 'LEN', 'Length', 8, 0, '100', 10, 10, 2, 1), (1, 'MAT', 'Material', 64, 1, 'Steel', NULL, NULL, -1, 1);
			INSERT INTO ParamCategory (Name, CategoryOrder) VALUES ('Geometry', 1), ('Common', 2);
			INSERT INTO ParamCategories VALUES (1, 1, 1), (2, 2, 5);
			INSERT INTO ParamValues (idParamDef, Value, Comment) VALUES (2, 'Steel', 'S'), (2, 'Copper', '');".NonQuery(lib.Command);
			Func<string> export = () =>
			{
				var doc = new XDocument();
				ParamDefsXmlImport.ExportParameters(lib, X_PARAMETERS.CreateNew(doc));
				return doc.ToString();
			};
			var xml = export();
			Assert.Contains("sysNameMeasureUnitBase=\"MM\"", xml);
			Assert.Contains("<DATA>Copper</DATA>", xml);

			"TRUNCATE ParamDefs, ParamCategory, ParamCategories, ParamValues RESTART IDENTITY".NonQuery(lib.Command);
			ParamDefsXmlImport.ImportParameters(lib, "Common", X_PARAMETERS.Create(XDocument.Parse(xml).Root), false);
			Assert.Empty(lib.Errors);
			Assert.Equal(xml, export());
		}

		[Fact]
		public void ImportCsv_ParametersMode_SetsValuesAndFormulasOfKeyedObjects()
		{
			"INSERT INTO Objects VALUES (1, NULL, 'A'), (2, NULL, 'B'), (3, NULL, 'C')".NonQuery(lib.Command);
			var file = new FileInfo(Path.GetTempFileName());
			var options = new CsvImport.Options
			{
				CsvFile = file, CsvEncoding = Encoding.UTF8,
				GetParamRefs = f => new[] { f.Split('*')[0] },
				EvaluateFormula = (f, get, cur) => int.Parse((string)get(f.Split('*')[0])) * int.Parse(f.Split('*')[1]),
			};
			try
			{
				// Only one of the two header lines: a format error, nothing is written.
				File.WriteAllText(file.FullName, "SYS_OBJECT_NAME;LEN\r\n");
				var progress = new Progress();
				Assert.True(CsvImport.ImportCsv(eCsvImportMode.Parameters, lib, null, options, progress), progress.Exceptions);
				Assert.Contains(progress.Reports, r => r.Key == EDataExchangeProgress.Fail && r.Value is string s && s.Contains("не менее 2 строк"));
				Assert.Equal(0L, "SELECT count(*) FROM ParamDefs".Scalar(lib.Command));

				File.WriteAllText(file.FullName, "SYS_OBJECT_NAME;LEN;LEN2\r\n;;LEN*2\r\nA;5;0\r\nC;7;\r\n");
				progress = new Progress();
				Assert.True(CsvImport.ImportCsv(eCsvImportMode.Parameters, lib, null, options, progress), progress.Exceptions);
				Assert.DoesNotContain(progress.Reports, r => r.Key == EDataExchangeProgress.Fail);
				Assert.Equal(new[] { "A.LEN2=10", "A.LEN=5", "C.LEN2=14", "C.LEN=7" },
					Rows("SELECT O.Name || '.' || D.Name || '=' || P.Value FROM Parameters_STR P JOIN Objects O USING (idObject) JOIN ParamDefs D USING (idParamDef)"));
			}
			finally { file.Delete(); }
		}

		[Fact]
		public void UserRegistry_ImportCsv_UpdatesInsertsAndGroupsUsers()
		{
			"INSERT INTO SysUsers (Name, Email) VALUES ('ALICE', 'old@x'), ('carol', 'c@x')".NonQuery(lib.Command);
			var file = new FileInfo(Path.GetTempFileName());
			try
			{
				File.WriteAllText(file.FullName, "alice;a@x\r\nbob;b@x\r\n");
				UserRegistryExchange.ImportCsv(lib, file, Encoding.UTF8, true, false, false,
					new[] { new KeyValuePair<string, int>("Name", 0), new KeyValuePair<string, int>("Email", 1) }, new[] { 7 });
				Assert.Empty(lib.Errors);
				Assert.Equal(new[] { "alice:a@x:7", "bob::7", "carol:c@x:" },
					Rows("SELECT U.Name || ':' || coalesce(U.Email, '') || ':' || coalesce(G.idSysGroup::text, '') FROM SysUsers U LEFT JOIN SysGroupUsers G USING (idSysUser)"));
			}
			finally { file.Delete(); }
		}
	}
}
