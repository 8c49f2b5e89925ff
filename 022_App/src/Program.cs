using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CADLibWorkMgmt;
using CymeVia;
using LightweightDataAccess;
using NordeNia;
using SyleVik;

namespace App
{
    /// <summary>
    /// Start of the program: the connect dialog, then the library it names, opened (with --create,
    /// made first) on the main window.
    /// </summary>
    public static class Program
    {
        public static string SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CADLib", "connection.xml");

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Start();
            CymeVia.Main.OnException += ex => MessageBox.Show(ex.Message, "CADLib", MessageBoxButtons.OK, MessageBoxIcon.Error);
            var library = new CADLibrary();
            if (!Connect(library, args.Contains("--create")))
                return;
            Application.Run(new frmWorkMgmt(library));
            library.Disconnect();
        }

        public static void Start()
        {
            CymeVia.Main.Initialize(CymeVia.WinForms.FormManager.Initialize(), new MainOptions { SkipLoaderExceptions = true });
            NordeNia.Module.ErrorIcon = SystemIcons.Error.ToBitmap();
            NordeNia.Module.WarningIcon = SystemIcons.Warning.ToBitmap();
            NordeNia.Module.LoadConnectionParameters = LoadConnectionParameters;
            NordeNia.Module.SaveConnectionParameters = SaveConnectionParameters;
            CymeVia.Main.AddControlConfigurer(new ConfigureControlHolder(frmWorkMgmt.Works).ConfigureControl);
        }

        /// <summary>
        /// Shows the connect dialog (in its create mode with create) and on OK opens the library it
        /// names, made first with create, and renamed when the dialog asks; false when cancelled or
        /// the library does not open.
        /// </summary>
        public static bool Connect(CADLibrary library, bool create)
        {
            var dialog = CymeVia.Main.GetViewModel<vmDbConnect>();
            dialog.CreateMode = create;
            if (!CymeVia.FormManager.OkCancel("frmDbConnect"))
                return false;
            var dbcp = dialog.MakeConnectionParameters();
            if (!(create ? library.Create(dbcp) : library.Connect(dbcp)))
                return false;
            if (dbcp.RenameDatabase)
                library.RenameLibrary(dbcp.NewDatabaseName);
            return library.IsConnected;
        }

        /// <summary>
        /// Defaults to PostgreSQL on localhost:5432 when there is no settings file yet.
        /// </summary>
        private static DbConnectParameters LoadConnectionParameters()
        {
            var x = File.Exists(SettingsPath) ? XElement.Load(SettingsPath) : new XElement("connection");
            var dbcp = DbConnectParameters.Create((EServerType)Enum.Parse(typeof(EServerType), (string)x.Attribute("serverType") ?? "PGSQL"),
                (string)x.Attribute("server") ?? "localhost", (string)x.Attribute("database") ?? "", (string)x.Attribute("user") ?? "", "");
            dbcp.Port = new DbServerPort((int?)x.Attribute("port") ?? 5432);
            return dbcp;
        }

        /// <summary>
        /// The password is not stored; a blank user means OS authentication.
        /// </summary>
        private static void SaveConnectionParameters(DbConnectParameters dbcp)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            new XElement("connection", new XAttribute("serverType", dbcp.ServerType), new XAttribute("server", dbcp.Server),
                new XAttribute("port", dbcp.Port.Value), new XAttribute("database", dbcp.Database),
                new XAttribute("user", dbcp.IsOSAuthentication ? "" : dbcp.FromParameters((s, p, d, u, pw) => u.ToString()))).Save(SettingsPath);
        }
    }
}
