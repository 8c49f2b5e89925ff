using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using CymeVia;
using LightweightDataAccess;
using NordeNia;
using SyleVik;

namespace App
{
    /// <summary>
    /// Start of the program: the connect dialog, then an open connection.
    /// </summary>
    public static class Program
    {
        public static string SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CADLib", "connection.xml");

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Start();
            CymeVia.Main.OnException += ex => MessageBox.Show(ex.Message, "CADLib", MessageBoxButtons.OK, MessageBoxIcon.Error);
            using (var connection = Connect())
            {
                // The main window comes later.
            }
        }

        public static void Start()
        {
            CymeVia.Main.Initialize(CymeVia.WinForms.FormManager.Initialize(), new MainOptions { SkipLoaderExceptions = true });
            NordeNia.Module.ErrorIcon = SystemIcons.Error.ToBitmap();
            NordeNia.Module.WarningIcon = SystemIcons.Warning.ToBitmap();
            NordeNia.Module.LoadConnectionParameters = LoadConnectionParameters;
            NordeNia.Module.SaveConnectionParameters = SaveConnectionParameters;
        }

        /// <summary>
        /// Shows the connect dialog; on OK returns the open connection it describes, else null.
        /// </summary>
        public static DbConnectionInfo Connect()
        {
            if (!CymeVia.FormManager.OkCancel("frmDbConnect"))
                return null;
            // The dialog's binding created the view model on the UI thread.
            var connection = CymeVia.Main.GetViewModel<vmDbConnect>().MakeConnectionParameters().CreateConnection();
            connection.Open();
            return connection;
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
