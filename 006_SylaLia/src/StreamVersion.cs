[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace SylaLia
{
	/// <summary> CDE stream versions: 2 adds the database version, 3 the extended-table flag, 4 UTC dates. </summary>
	public static class StreamVersion
	{
		public const int Current = 4;

		public static bool SupportsDatabaseVersioning(CdeStreamVersion version) { return version >= 2; }
		public static bool SupportsExtendedTables(CdeStreamVersion version) { return version >= 3; }
		public static bool ObjectAndFileModifiedDateIsUTC(CdeStreamVersion version) { return version >= 4; }
	}
}
