using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CADLib.AccessControl;
using CADLibControls;
using CADLibKernel;
using CymeVia;
using LightweightDataAccess;
using NExtensions;
using NordeNia;
using SyleVik;

namespace App
{
    /// <summary>
    /// The program's library: the kernel over a library database, with the program's scripts,
    /// messages, questions and progress window.
    /// </summary>
    public class CADLibrary : CADLibraryBase
    {
        public CADLibrary()
        {
            OnRefresh += set => LoadUsers();
        }

        /// <summary>
        /// The library's users (SysUsers) into 023's access control model: on connect and on
        /// every refresh.
        /// </summary>
        public void LoadUsers()
        {
            if (IsConnected)
                Global.AccessControlModel.Reload("SELECT idSysUser, Name, Alias FROM SysUsers ORDER BY Name".ToDynamicEnumerable(CurrentDbContext.Command,
                    row => new User { Id = row.idSysUser, Caption = row.Alias ?? row.Name, Alias = (string)row.Alias }).ToList());
        }

        /// <summary>
        /// The Scripts folder beside the program.
        /// </summary>
        public override string GetScriptsDir() => Path.Combine(Path.GetDirectoryName(typeof(CADLibrary).Assembly.Location), "Scripts");

        public override void ReportError(string msg) => MessageBox.Show(msg, "CADLib", MessageBoxButtons.OK, MessageBoxIcon.Error);

        public override void ReportUserError(string msg) => MessageBox.Show(msg, "CADLib", MessageBoxButtons.OK, MessageBoxIcon.Warning);

        protected internal virtual bool Ask(string question) =>
            MessageBox.Show(question, "CADLib", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        /// <summary>
        /// Runs the work with the progress window shown.
        /// </summary>
        protected virtual void WithProgress(Action<vmProgress> work)
        {
            var form = FormManager.ShowNonModal("frmProgress");
            try { work(Main.GetViewModel<vmProgress>()); }
            finally { form.Hide(); }
        }

        /// <summary>
        /// A login the server lets in is registered as a user of the library; its rights are read
        /// with the session.
        /// </summary>
        protected override bool OpenSession(bool bAutoRegister)
        {
            if (!OpenUserSession(true))
                return false;
            CheckUserPermissions();
            return true;
        }

        protected override bool ConfirmDbUpgrade(DbConnectParameters dbcp) =>
            Ask("База данных '{0}' создана более старой версией программы. Обновить её?".With(dbcp.Database));

        /// <summary>
        /// 008's upgrade runs the scripts UpgradeInfo.xml names for this database, in one transaction.
        /// </summary>
        protected override bool UpgradeDatabase(CLibUpgradeInfoFile upgradeInfo, int nCurrentVerCode, string strScrDir)
        {
            var scripts = upgradeInfo[EUpgradeInfo.Version].Scripts.Where(s => s.Key >= nCurrentVerCode).Select(s => s.Value).ToList();
            var done = false;
            WithProgress(progress =>
            {
                progress.OverallMax.Value = scripts.Count;
                progress.Overall.Value = 0;
                progress.PrimaryText.Value = scripts.JoinWithComma(true);
                Application.DoEvents();
                done = doTrans(txn =>
                {
                    var build = new UpgradeDatabaseBuild(txn, null, () => true);
                    build.Execute(build.Upgrade);
                });
                progress.Overall.Value = scripts.Count;
            });
            return done;
        }

        protected override bool askDbOverwrite(string strDatabase) =>
            Ask("База данных '{0}' уже есть на сервере. Удалить её и создать новую библиотеку?".With(strDatabase));

        /// <summary>
        /// Makes the library database that dbcp names, then opens it.
        /// </summary>
        public bool Create(DbConnectParameters dbcp)
        {
            Dbcp = dbcp;
            return createDatabase(dbcp.Database.ToString()) && Connect(dbcp);
        }

        /// <summary>
        /// A new library: the database, made through the server's system database (an existing one
        /// only when askDbOverwrite agrees), then the creation scripts in their order.
        /// </summary>
        protected override bool createDatabase(string strMDB)
        {
            var dbcp = Dbcp;
            try
            {
                var exists = fromMaster(dbcp, conn => conn.ChooseSqlSyntax("SELECT 1 FROM sys.databases WHERE name = ?", "SELECT 1 FROM pg_database WHERE datname = ?")
                    .ToEnumerable(conn.Command, row => 1, "@name", strMDB).Any());
                if (exists && !askDbOverwrite(strMDB))
                    return false;
                withMaster(dbcp, conn =>
                {
                    if (exists)
                        "DROP DATABASE \"{0}\"".With(strMDB).NonQuery(conn.CommandBy());
                    "CREATE DATABASE \"{0}\"".With(strMDB).NonQuery(conn.CommandBy());
                });
                var scripts = new List<string>();
                GetDatabaseCreationScripts(scripts);
                withDifferentDatabase(dbcp, new DbName(strMDB), conn => WithProgress(progress =>
                {
                    progress.OverallMax.Value = scripts.Count;
                    for (int i = 0; i < scripts.Count; i++)
                    {
                        progress.Overall.Value = i;
                        progress.PrimaryText.Value = scripts[i];
                        Application.DoEvents();
                        foreach (var batch in new SqlBatchParser(Path.Combine(ServerSpecificScriptsDir.FullName, scripts[i]), Encoding.UTF8).GetBatches("GO"))
                            batch.NonQuery(conn.CommandBy());
                    }
                    progress.Overall.Value = scripts.Count;
                }));
                return true;
            }
            catch (Exception e)
            {
                ReportError(e);
                return false;
            }
        }
    }
}
