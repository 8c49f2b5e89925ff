/*
 * Rebuilds the stored filter strings of two folder trees, the folders and the file folders.
 * RebuildFolders reads every top-level row of each tree: rows linked to a directory go to the
 * minidir path, and the rest get a full rebuild. The full rebuild threads two filter strings by
 * ref through UpdateFolder or UpdateFileFolder, then writes the classifier filters and updates the
 * subfolders. The minidir path builds one filter from the directory and writes it straight into
 * the Filter column. AddUserToDatabase creates a database user and then writes extra columns for
 * that user, all inside rollbackOnError.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FLib;
using NData;
using NBuild;
using SylaLia;
using NLog;
using Ionic.Zip;
using NAlgorithms;

using NExtensions;

using LightweightDataAccess;


namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        protected internal void RebuildFolders()
        {
           #region Folders

            if (true)
            {
                // Only rows with no parent folder are read, each as (idFolder, idDirectory); a
                // non-null directory id sends the row to RebuildMinidir instead of RebuildFolder.
                CurrentDbContext.QuerySet(
                    db => db.Folders.Where(idParentFolder: null),
                    row => new Tuple<Int32, Int32?>(row.idFolder, row.idDirectory),
                    rows => rows.Iter(row =>
                    {
                       if (row.Item2 != null) RebuildMinidir(row.Item1,row.Item2.Value);
                       else RebuildFolder(row.Item1);
                    }
                    ));
            }
            // Runs after every top-level folder has been rebuilt, so the root classifiers are
            // indexed against the new filters.
            UpdateRootClassifiers();
           #endregion //Folders

           #region Files

            if (true)
            {
                CurrentDbContext.QuerySet(
                    db => db.FileFolders.Where(idParentFolder: null),
                    row => new Tuple<Int32, Int32?>(row.idFileFolder, row.idFileDirectory),
                    rows => rows.Iter(row =>
                    {
                        if (row.Item2 != null) RebuildFileMinidir(row.Item1, row.Item2.Value);
                        else RebuildFileFolder(row.Item1);
                    }
                    ));              
            }
            UpdateFileRootClassifiers();

           #endregion //Files
        }

        private void UpdateRootClassifiers()
        {
            SP(0).spIndexFolderClassifiers(idFolder: 0);
        }

        private void UpdateFileRootClassifiers()
        {         
            SP(0).spIndexFileFolderClassifiers(idFolder: 0);
        }

        public void RebuildFolder(Int32 nFolder)
        {
            String strFilter = "";
            String strCatalogFilter = "";
            // The folder's stored ResultSetType, cast to the enum, drives both UpdateFolder and
            // the later subfolder pass.
            var resultSetType = (EResultSetType)CurrentDbContext.QuerySingle(
                db => db.Folders.Where(idFolder: nFolder),
                row => row.ResultSetType
            );

            // Starts at the root with an empty path and depth 0; the two filters are filled in by
            // ref, so UpdateClassifierFilters must come after this call.
            UpdateFolder(nFolder, "", nFolder, 0, null, resultSetType, ref strFilter, ref strCatalogFilter);

            UpdateClassifierFilters(nFolder, strFilter, strCatalogFilter);

            UpdateSubfolderFilters(nFolder, resultSetType);
        }

        public void RebuildFileFolder(Int32 nFolder)
        {
            String strFilter = "";
            String strCatalogFilter = "";           

            UpdateFileFolder(nFolder, "", nFolder, 0, null, ref strFilter, ref strCatalogFilter);      
            UpdateFileClassifierFilters(nFolder, strFilter, strCatalogFilter);
            UpdateFileSubfolderFilters(nFolder);
        }
                       
        /// <summary>
        /// strFolder and strIdFolder are the table and key-column names formatted into the SQL,
        /// while the built filter is bound as a parameter.
        /// </summary>
        private void DoRebuildMinidir(String strFolder, String strIdFolder, bool bIsFile, Int32 nFolder, Int32 nDir)
        {   
            String strFilter = "";
            String strCatalogFilter = "";
            
            String strFullFilter;
            List<CLibFilterItem> filterItem = new List<CLibFilterItem>();
            if (bIsFile)
            {
                // The directory is built from level 0 with both filters starting empty, and the
                // collected filter items are not used further here.
                BuildFileFilter(0, nDir, filterItem, null, ref strFilter, ref strCatalogFilter);
                strFullFilter = GetFileCatalogFilter(strFilter, strCatalogFilter);
            }
            else
            {
                BuildFilter(0, nDir, filterItem, (Dictionary<String, String>)null, ref strFilter, ref strCatalogFilter);
                // Folder filters always use rsMain here, whatever the folder's own ResultSetType
                // is.
                strFullFilter = GetCatalogFilter(strFilter, strCatalogFilter, EResultSetType.rsMain);
            }
                
            
            ExecuteDbCommand(
                String.Format("update {0} set Filter = ? where {1} = {2}", strFolder, strIdFolder, nFolder), true,
                "p_filter", strFullFilter);
        }

        private void RebuildMinidir(Int32 nFolder, Int32 nDir)
        {
                                
            DoRebuildMinidir("Folders", "idFolder", false, nFolder, nDir);
        }

        private void RebuildFileMinidir(Int32 nFolder, Int32 nDir)
        {
            
            DoRebuildMinidir("FileFolders", "idFileFolder", true, nFolder, nDir);
        }

        protected virtual void initExchangeProgress(DataExchange dataExchange)
        {
        }

        public static bool IsWindowsLogin(String strUserName)
        {
            return strUserName.Contains("\\");
        }

        public Int32 AddUserToDatabase( 
            String strLogin, 
            String strPassword, 

            IEnumerable<KeyValuePair<String, String>> props
        )
        {
            return rollbackOnError(new Func<Int32>(() =>
            {
                // The new user id is the first column of the first row that sysInetUserAdd
                // returns; FirstOrDefault gives 0 if no row comes back.
                Int32 nUser = ((IEnumerable<Int32>)SP(
                    row => (Int32)row[0], 0
                ).sysInetUserAdd(dbuser: strLogin, dbpwd: strPassword)).FirstOrDefault();

                // Name/value pairs follow the order of the ? placeholders, with the SET columns
                // first and the key last: props {Email: x} gives ["@Email", x, "@idSysUser",
                // nUser].
                object[] parameters = props.SelectMany(p => new object[] { "@" + p.Key, p.Value}).Concat(new object[] { "@idSysUser", nUser}).ToArray();

                // With no props no UPDATE runs; column names come from the property keys, so only
                // their values are parameters.
                if (props.Any())
                ("UPDATE \r\n" +
                 "                        --/*ms\r\n" +
                 "                        dbo --*/\r\n" +
                 "                        /*pg\r\n" +
                 "                        public --*/\r\n" +
                 "                        .SysUsers SET " + props.Select(p => p.Key + " = ?").JoinWithComma(true) + @" WHERE idSysUser = ?")
                    .NonQuery(new DMakeDbParamCommandInfo(Command), 0, parameters, default(Str));
                
                return nUser;
            }), 0);
        }
        
    }
}
