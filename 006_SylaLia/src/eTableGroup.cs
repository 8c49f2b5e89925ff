/*
 * Enumerates table groupings; main is the first member, so it has value zero.
 */
using FLib;
using NBuild;
using LightweightDataAccess;
using SyleVik;
using NData;

namespace SylaLia
{
	/// <summary> Table groupings. </summary>
	public enum eTableGroup {
		main,
		user_groups,
		folders,
		users,
		SecuritySpaces,
		SystemTables,
		UserCatalogs
	}
}
