/*
 * Enumerations for database client libraries, join kinds and server dialects.
 */
namespace LightweightDataAccess
{
	public enum eDbClient
	{
		Odbc,
		OleDb,
		SqlClient,
		Npgsql
	}
	public enum eJoin 
	{
		None = 0,
		Inner = 1,
		Left = 2
	}
	public enum EServerType 
	{
		MSSQL = 0, 
		PGSQL = 1,
		MAX
	}
}
