/*
 * Holds application-wide static state: icon images, database host, port and name settings,
 * connection-parameter load and save delegates, and one shared CurrentVars instance. Each setting
 * property reads and writes the Value of a static readonly Independent wrapper, which itself is
 * never replaced.
 */
using System.Drawing;
using Dependency;
using SyleVik;

namespace NordeNia
{
	public static class Module
	{
		// Image resources
		public static Image WarningIcon;
		public static Image ErrorIcon;

		// View model dependencies
		static readonly Independent<DbServerHost> mDbHostName = new Independent<DbServerHost>(default(DbServerHost), null);
		public static DbServerHost DbHostName { get { return mDbHostName.Value; } set { mDbHostName.Value = value; } }
		/// <summary>
		/// The port starts at 5432, while the host and database name start as their types'
		/// defaults.
		/// </summary>
		static readonly Independent<DbServerPort> mDbPort = new Independent<DbServerPort>(new DbServerPort(5432), null);
		public static DbServerPort DbPort { get { return mDbPort.Value; } set { mDbPort.Value = value; } }
		static readonly Independent<DbName> mDbName = new Independent<DbName>(default(DbName), null);
		public static DbName DbName { get { return mDbName.Value; } set { mDbName.Value = value; } }

        // Connection parameter serialization methods
        public static System.Func<DbConnectParameters> LoadConnectionParameters;
		/// <summary>
		/// Like LoadConnectionParameters, this delegate is null until assigned, so invoking it
		/// before then throws NullReferenceException.
		/// </summary>
		public static System.Action<DbConnectParameters> SaveConnectionParameters;

        // Global instance of class for storing connection-specific application-wide variables.
		public static readonly CurrentVars Current = new CurrentVars ();
		public class CurrentVars
		{
		}

	}
}
