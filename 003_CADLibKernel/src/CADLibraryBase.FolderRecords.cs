/*
 * Creates and deletes catalog records for two parallel trees: the object tree (Folders,
 * Directories, Classifiers) and the file tree (FileFolders, FileDirectories, FileClassifiers).
 * Each record ID is reserved through GetNewID before the insert that uses it. Directory creation
 * runs inside doTrans and follows a fixed order: insert the directory row, add a root folder row
 * pointing to it, then call UpdateFolder or UpdateFileFolder to get the caption. Filter conditions
 * are bulk-inserted through a temporary table parameter. DeleteFolder picks a delete routine by
 * folder type inside its own transaction.
 */
using Common;
using FLib;
using LightweightDataAccess;
using NExtensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;

namespace CADLibKernel
{
	public partial class CADLibraryBase
	{
		#region Реализация IObjectTreeQuery

		/// <summary>
		/// bFileMode picks the table. The file branch stores the flags as int and ignores
		/// resultSetType, while the object branch also stores ResultSetType. One ID is reserved per
		/// call, and it is both written and returned.
		/// </summary>
		private int CreateFolderRecord(bool bFileMode, int? nParentCatalog, string strCatName, int? nDirectory, eFolderFlags nFlags, EResultSetType resultSetType)
		{
			int nCatalog;
			if (bFileMode)
			{
				nCatalog = GetNewID("FileFolders", 1);

                CurrentDbContext.Table(DataExtensions.DefaultTimeout).FileFolders.Insert(idFileFolder: nCatalog, idParentFolder: nParentCatalog, Name: strCatName, idFileDirectory: nDirectory, FolderFlags: (int)nFlags);
			}
			else
			{
				nCatalog = GetNewID("Folders", 1);

                CurrentDbContext.Table(DataExtensions.DefaultTimeout).Folders.Insert(idFolder: nCatalog, idParentFolder: nParentCatalog, Name: strCatName, idDirectory: nDirectory, FolderFlags: nFlags, ResultSetType: resultSetType);
			}

			return nCatalog;
		}

		/// <summary>
		/// A zero parent or directory becomes NULL, so 0 means "no parent" (a root folder). For
		/// example, nParentCatalog 0 gives idParentFolder NULL.
		/// </summary>
		private int CreateFolderRecord(int nParentCatalog, string strCatName, int nDirectory, eFolderFlags nFlags, EResultSetType resultSetType)
		{
			return CreateFolderRecord(false, nParentCatalog == 0 ? (int?)null : nParentCatalog, strCatName, nDirectory == 0 ? (int?)null : nDirectory, nFlags, resultSetType);
		}

		/// <summary>
		/// Same zero-to-NULL mapping as the object overload, but always in file mode with rsMain.
		/// </summary>
		private int CreateFileFolderRecord(int nParentCatalog, string strCatName, int nDirectory, eFolderFlags nFlags)
		{
			return CreateFolderRecord(true, nParentCatalog == 0 ? (int?)null : nParentCatalog, strCatName, nDirectory == 0 ? (int?)null : nDirectory, nFlags, EResultSetType.rsMain);
		}

		/// <summary> Создание файловой директории </summary>
		public CLibCatalogFilterItem CreateFileDirectory(string strSysName, string strCaption, string strNotes, eFolderFlags nFlags = eFolderFlags.None)
		{
			CLibCatalogFilterItem lcfi = null;
			// lcfi is set only inside the delegate; when doTrans reports failure the method
			// returns null instead.
			if (doTrans(delegate(DbTransactionInfo txn)
			{
				string caption;
				// The directory row is inserted first so the folder row created next can reference
				// its ID.
				int nDirectory = GetNewID("FileDirectories", 1);

                ((DbContext)txn).Table(DataExtensions.DefaultTimeout).FileDirectories.Insert(idFileDirectory: nDirectory, SysName: strSysName, Notes: strNotes);
				int nFolder = CreateFileFolderRecord(0, strCaption, nDirectory, nFlags);

				string strPath = String.Empty;
				string tableName = String.Empty;
				// The strPath and tableName outputs are discarded. Only the returned caption is
				// kept, and it becomes the second text argument of the item. Parent 0 makes the
				// folder a root.
				caption = UpdateFileFolder(nFolder, strCaption, 0, nDirectory, null, ref strPath, ref tableName);

				// The directory has no parent item, and the true argument differs from the false
				// passed by CreateDirectory.
				lcfi = new CLibCatalogFilterItem(null, nFolder, strCaption, caption, nDirectory, true, nFlags, EResultSetType.rsMain);
			}))
				return lcfi;
			return null;
		}

		/// <summary> Создание директории </summary>
		public CLibCatalogFilterItem CreateDirectory(CLibCatalogFilterItem parentDir, string strSysName, string strCaption, string strNotes, eFolderFlags flags = eFolderFlags.None)
		{
			CLibCatalogFilterItem lcfi = null;
			if (doTrans(delegate(DbTransactionInfo txn)
			{
				string caption;
				int nDirectory = GetNewID("Directories", 1);

                ((DbContext)txn).Table(DataExtensions.DefaultTimeout).Directories.Insert(idDirectory: nDirectory, SysName: strSysName, Notes: strNotes);
				// A null parentDir becomes 0, which CreateFolderRecord turns into a NULL parent,
				// so the folder is created at root level.
				int nFolder = CreateFolderRecord(parentDir == null ? 0 : parentDir.nCatID, strCaption, nDirectory, flags, EResultSetType.rsMain);

				string strPath = String.Empty;
				string tableName = String.Empty;
				caption = UpdateFolder(nFolder, strCaption, parentDir == null ? 0 : parentDir.nCatID, nDirectory, null, EResultSetType.rsMain, ref strPath, ref tableName);

				lcfi = new CLibCatalogFilterItem(parentDir, nFolder, strCaption, caption, nDirectory, false, flags, EResultSetType.rsMain);
			}))
				return lcfi;

			return null;
		}

		/// <summary>
		/// Создание таблиц условий отбора и их параметров
		/// </summary>
		protected void CreateFilterSource(bool bFileMode, string strFSTable, string strFSKey, string strFolderKey, List<CLibFilterItem> conditions, int nFolderID)
		{
			// Reserves one ID per condition; row i gets nMaxSource + i. For example, three
			// conditions with nMaxSource 50 get IDs 50, 51 and 52.
			int nMaxSource = GetNewID(strFSTable, conditions.Count);

			// These column definitions for the temporary table must match, in order, the object
			// arrays built per row below. Outside file mode three link columns are appended.
			string[] fields = new[] { strFSKey + " int not null", strFolderKey + " int not null", "idParameter int not null", ((DbContext)Connection).DeclVarchar("Condition", 64, true), ((DbContext)Connection).DeclVarcharMax("Value", true) }
				.Concat(bFileMode ? Empty<string>.Array : new[] { ((DbContext)Connection).DeclBool("IsLinkedObjectParam", false), "idObjectRelationType INT NULL", ((DbContext)Connection).DeclBool("ObjectLinkDirection", true) }).ToArray();

			// WithTableParams fills tt_FilterSource from the reader, then runs the INSERT ...
			// SELECT into the target table. As written, the #tt_FilterSource line is active SQL
			// and the pg line sits inside a block comment.
			WithTableParams(
				delegate()
				{
					("INSERT INTO {0} ({1}, {2}, idParameter, Condition, Value" + (bFileMode ? string.Empty : ", IsLinkedObjectParam, idObjectRelationType, ObjectLinkDirection")
					+ @")
                        SELECT {1}, {2}, idParameter, Condition, Value" + (bFileMode ? string.Empty : ", IsLinkedObjectParam, idObjectRelationType, ObjectLinkDirection ") + @" FROM 

                            --/*ms
                            #tt_FilterSource --*/
                            
                            /*pg
                            tt_FilterSource --*/

                            ")
						.With(strFSTable, strFSKey, strFolderKey).NonQuery(Command);
				},
				new TableParam("tt_FilterSource", fields, new TupleSeqDataReader(fields.Length,
					from c in conditions.Select((c, i) => new { c, i })
					select new object[]
										{
											nMaxSource + c.i, nFolderID, c.c.nParamID, c.c.mStrCondition, c.c.mStrValue
										}
					.Concat(bFileMode ? Empty<object>.Array :
					new object[]{((DbContext)Connection).MakeDbBool(c.c.idObjectRelationType.HasValue), c.c.idObjectRelationType.HasValue ? (object)c.c.idObjectRelationType.FromValue(ort => ort, 0) : null, c.c.idObjectRelationType.HasValue ? (object)((DbContext)Connection).MakeDbBool(true) : null}).ToArray()), true)
			);
		}

		/// <summary>
		/// Same routine for file folders, with the file-tree table and key names.
		/// </summary>
		protected void CreateFileFilterSource(List<CLibFilterItem> conditions, int nFolderID)
		{
			CreateFilterSource(true, "FileFilterSource", "idFileFilterSource", "idFileFolder", conditions, nFolderID);
		}

		/// <summary>
		/// Same routine for object folders, with the object-tree table and key names.
		/// </summary>
		protected void CreateFilterSource(List<CLibFilterItem> conditions, int nFolderID)
		{
			CreateFilterSource(false, "FilterSource", "idFilterSource", "idFolder", conditions, nFolderID);
		}

		/// <summary>
		/// Удалить выборку
		/// </summary>
		public bool DeleteFolder(CLibCatalogFilterItem lcfi)
		{
			// Search folders have no record of their own, so success is returned without opening a
			// transaction.
			if (lcfi.FolderType == FolderType.ftSearchFolder) return true;
			try
			{
				// Each branch runs inside this transaction. Any failure rolls it back, reports the
				// error and returns false.
				BeginTransaction();
				switch (lcfi.FolderType)
				{
					case FolderType.ftClassifier:
						DeleteClassifier(lcfi.nCatID);
						break;

					case FolderType.ftHierListClassifier:
						DeleteHierListClassifier(lcfi.nCatID);
						break;

					case FolderType.ftFolder:
						DeleteFolder(lcfi.nCatID);
						break;

					case FolderType.ftDirectory:
						// Directories are deleted by nDirectory, not by the folder ID nCatID.
						DeleteDirectory(lcfi.nDirectory);
						break;

					case FolderType.ftFileClassifier:
						DeleteFileClassifier(lcfi.nCatID);
						break;

					case FolderType.ftFileFolder:
						DeleteFileFolder(lcfi.nCatID);
						break;

					case FolderType.ftFileDirectory:
						DeleteFileDirectory(lcfi.nDirectory);
						break;
				}
				// Commit happens only after the chosen delete finished without throwing. An
				// unknown folder type deletes nothing but still commits and returns true.
				CommitTransaction();
				return true;
			}
			catch (Exception e) when (e.GetBaseException() is OdbcException ex)
			{
				RollbackTransaction();
				// An ODBC error, also when the SQL layer wraps it. Only the second ODBC error record
				// is checked, and native error 547 (on PostgreSQL the first record's SQLSTATE 23503)
				// is treated as a constraint conflict. That conflict is reported to the user as a
				// folder that still has sub-folders; any other ODBC error goes to ReportError.
				if (ex.Errors.Count > 1 && ex.Errors[1].NativeError == 547 || ex.Errors[0].SQLState == "23503")
					ReportUserError(Lang.Get("NEVOZMOZHNO_UDALIT", "Невозможно удалить выборку, так как она содержит вложенные выборки."));
				else
					ReportError(ex);
				return false;
			}
			catch (Exception ex)
			{
				// Non-ODBC failures are rolled back and reported the same way, with no special
				// message.
				RollbackTransaction();
				ReportError(ex);
				return false;
			}
		}

		/// <summary>
		/// Returns true only when no child folder and no child classifier names this folder as
		/// parent. The ID is passed twice because each half of the union has its own positional
		/// placeholder.
		/// </summary>
		public bool CanDeleteFolder(CLibCatalogFilterItem folder, bool isFileFolder)
		{
			return isFileFolder ? !DataExtensions.ToEnumerable(
			@"
select idParentFolder from FileFolders where idParentFolder = ?
union all
select idParentFolder from FileClassifiers where idParentFolder = ?",
			        new DMakeDbParamCommandInfo(Command), row => row[0], "@idFolder1", folder.nCatID, "@idFolder2", folder.nCatID).Any()
			: !DataExtensions.ToEnumerable(
@"
select idParentFolder from Folders where idParentFolder = ?
union all
select idParentFolder from Classifiers where idParentFolder = ?",
					new DMakeDbParamCommandInfo(Command), row => row[0], "@idFolder1", folder.nCatID, "@idFolder2", folder.nCatID).Any();
		}

		/// <summary> Удаление параметров классификатора </summary>
		protected void DoDeleteClassifierParams(string strClassifierParams, string strClassifierKey, int nClassifier)
		{
			// The table, key column and integer ID are formatted straight into the SQL text. Every
			// row of the table matching the ID is deleted.
			using (var dc = CreateDbCommand(
				string.Format(
					"delete from {0} where {1}={2}",
					strClassifierParams,
					strClassifierKey,
					nClassifier), true)
			)
			{
				dc.ExecuteNonQuery();
				dc.Dispose();
			}
		}

		/// <summary> Удаление классификатора параметров </summary>
		protected void DoDeleteClassifier(string strClassifier, string strIdClassifier, string strClassifierParams, string strClassifierSysParams, int nClassifier)
		{
			// Both parameter tables are emptied before the classifier row itself, so child rows go
			// first.
			DoDeleteClassifierParams(strClassifierParams, strIdClassifier, nClassifier);
			DoDeleteClassifierParams(strClassifierSysParams, strIdClassifier, nClassifier);
			using (var dc = CreateDbCommand(
				string.Format(
					"delete from {0} where {1}={2}",
					strClassifier,
					strIdClassifier,
					nClassifier), true
				)
			)
			{
				dc.ExecuteNonQuery();
				dc.Dispose();
			}
		}

		protected void DeleteClassifier(int nClassifier)
		{
			// Object-tree classifier: its parameters, system parameters and the Classifiers row
			// are deleted.
			DoDeleteClassifier("Classifiers", "idClassifier", "ClassifierParams", "ClassifierSysParams", nClassifier);
		}

		protected void DeleteHierListClassifier(int idClassifier)
		{
            // Hierarchical list classifiers are removed by a single table delete, with no
            // parameter tables involved.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).HierListClassifiers.Delete(idClassifier: idClassifier);
		}

		protected void DeleteFileClassifier(int nClassifier)
		{
			// File-tree counterpart of DeleteClassifier, using the FileClassifier tables.
			DoDeleteClassifier("FileClassifiers", "idFileClassifier", "FileClassifierParams", "FileClassifierSysParams", nClassifier);
		}

		protected void DeleteClassifierSource(int nClassifier)
		{
			// Removes only the ClassifierParams rows. The classifier row and its system parameters
			// stay.
			DoDeleteClassifierParams("ClassifierParams", "idClassifier", nClassifier);
		}

		/// <summary>  Удаление выборки </summary>
		protected void DeleteFolder(int nFolderID)
		{
			// Folder deletion is left entirely to the stored procedure spDeleteFolder. Its errors
			// reach the ODBC handler in DeleteFolder.
			SP(0).spDeleteFolder(p_idFolder: nFolderID);
		}
		#endregion
	}
}
