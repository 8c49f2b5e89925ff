using FLib;
using Ionic.Zip;
using LightweightDataAccess;
using NExtensions;
using System;
using System.Linq;
using System.Windows;

namespace CADLibKernel
{
    /// <summary>
    /// Base class for constructor classes of the kernel component - expected to be expanded by inheriting component-specific member callbacks.
    /// </summary>
    public partial class CADLibraryBase : IObjectTreeQuery
    {
        /// <summary>
        /// Copies the directory contents of the source folder to the destination folder.
        /// </summary>
        /// <param name="nDirSrc">The source folder ID.</param>
        /// <param name="nDirDest">The destination folder ID.</param>
        /// <returns>The number of successfull copy operations</returns>
        public int CopyDirectoryContents(int nDirSrc, int nDirDest)
        {
            // The count comes back through the procedure's output parameter nSelected.
            return doTrans(delegate(DbTransactionInfo txn) { int nSelected = 0; ((DbContext)txn).SPOut(DataExtensions.DefaultTimeout).spDirectoryCopyContent(nSource: nDirSrc, nDest: nDirDest).nSelected.Out(ref nSelected); return nSelected; }, 0);
        }

        /// <summary>
        /// Copies the file directory contents.
        /// </summary>
        /// <param name="nDirSrc">The source folder ID.</param>
        /// <param name="nDirDest">The destination folder ID.</param>
        /// <returns>The number of successfull copy operations</returns>
        public int CopyFileDirectoryContents(int nDirSrc, int nDirDest)
        {
            return doTrans(delegate(DbTransactionInfo txn) { int nSelected = 0; ((DbContext)txn).SPOut(DataExtensions.DefaultTimeout).spFileDirectoryCopyContent(nSource: nDirSrc, nDest: nDirDest).nSelected.Out(ref nSelected); return nSelected; }, 0);
        }

        /// <summary>
        /// Removes all items stored in the specified folder.
        /// </summary>
        /// <param name="nDir">The folder ID.</param>
        public void ClearDirectory(int nDir)
        {
            doTrans(delegate(DbTransactionInfo txn) { ((DbContext)txn).Table(DataExtensions.DefaultTimeout).DirectoryObjects.Delete(idDirectory: nDir);});
        }

        /// <summary>
        /// Removes all file items stored in the specified folder.
        /// </summary>
        /// <param name="nDir">The folder ID.</param>
        public void ClearFileDirectory(int nDir)
        {
            doTrans(delegate(DbTransactionInfo txn) { ((DbContext)txn).Table(DataExtensions.DefaultTimeout).DirectoryFiles.Delete(idFileDirectory: nDir); });
        }
        
        /// <summary>
        /// Removes all parameters of the specified object and then deletes the objects.
        /// </summary>
        /// <param name="nObjectID">The object ID.</param>
        public void CleanupParams(int nObjectID)
        {
            doTrans(delegate(DbTransactionInfo txn) { ((DbContext)txn).SP(DataExtensions.DefaultTimeout).spCleanupParameters(idObject: nObjectID); });
        }
        
        /// <summary>
        /// Removes all parameters of the specified file and then deletes the file.
        /// </summary>
        /// <param name="nFileID">The file ID.</param>
        public void CleanupFileParams(int nFileID)
        {
            doTrans(delegate(DbTransactionInfo txn) { ((DbContext)txn).SP(DataExtensions.DefaultTimeout).spCleanupFileParameters(idFile: nFileID); });
        }
        
        /// <summary>
        /// Removes all parameters of the specified object.
        /// </summary>
        /// <param name="nObjectID">The object ID.</param>
        protected void RemoveAllParams(int nObjectID)
        {
            // This runs without a transaction of its own, so it joins whatever context is current.
            SP().spDeleteAllParameters(idObject: nObjectID);
        }

        /// <summary>
        /// Removes all parameters of the specified file.
        /// </summary>
        /// <param name="nFileID">The file ID.</param>
        protected void RemoveAllFileParams(int nFileID)
        {
            SP().spDeleteAllFileParameters(idFile: nFileID);
        }

        /// <summary>
        /// Deletes the specified object.
        /// </summary>
        /// <param name="nObjectID">The object ID.</param>
        protected void DeleteObject(int nObjectID)
        {
            // Files attached only to the deleted object become unattached here and are removed by
            // the sweep.
            SP().objDelete(idObject: nObjectID);
            DoRemoveUnusedFiles();
        }

        /// <summary>
        /// Detaches all files from the specified object and removes the files that are no longer attached to any object.
        /// </summary>
        /// <param name="nObj">The object ID.</param>
        protected void RemoveAllFiles(int nObj)
        {
            // The links are removed first, so the sweep that follows treats this object's files as
            // unattached. The sweep deletes every file with no object link in the whole table, not
            // only the files of this object.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).ObjectFiles.Delete(idObject: nObj);
            @"DELETE FROM Files
--/*ms
FROM Files LEFT JOIN ObjectFiles ON Files.idFile = ObjectFiles.idFile WHERE ObjectFiles.idObject IS NULL --*/
/*pg
WHERE idFile NOT IN (SELECT idFile FROM ObjectFiles) --*/".NonQuery(Command);
        }

        /// <summary>
        /// Deletes the first file of the specified object and then the object itself.
        /// </summary>
        /// <param name="nObjectID">The source object ID.</param>
        public void DeleteTemplateObject(int nObjectID)
        {
            this.BeginTransaction();
            try
            {

            // Only the first file is deleted. Any other files of the object are left to whatever
            // the object delete does.
            var fileInfo1 = this.GetObjectFileFirst(nObjectID, false);
            if (fileInfo1 != null)
            {
                // The record is looked up again by UID to get its file ID for the delete call.
                CLibFileInfo clibFileInfo = GetFileInfoByUID(fileInfo1.UID);
                SP(0).spFileDelete(idFile: clibFileInfo.midFile);
            }

            SP(0).objDelete(idObject: nObjectID);

            // If a step above throws, the transaction is rolled back and the error passed on.
            this.CommitTransaction();
            }
            catch (Exception)
            {
                this.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Selects a single 64-bit integer value using the specified SQL query string.
        /// </summary>
        /// <param name="strQry">The source SQL query string.</param>
        /// <param name="paramValues">The optional parameters of the SQL query string.</param>
        /// <returns>The result value.</returns>
        public long SelectSingleLong(string strQry, params object[] paramValues)
        {
            // Each value is bound under the name "p" plus its index, so two values give p0 and p1,
            // and the query text must refer to them by those names. A null scalar becomes 0
            // through Convert.ToInt64.
            return Convert.ToInt64(strQry.Scalar2(CurrentDbContext.Command, paramValues.SelectMany((object p, int i) => new[] {"p" + i, p}).ToArray()));
        }

        /// <summary>
        /// Gets a file existence query using the specified classifier.
        /// </summary>
        /// <param name="clsNew1">The source classifier.</param>
        /// <returns>A file existence query string</returns>
        protected string GetFileExistsQuery(CLibClassifierFilterItem clsNew1)
        {
            // As written, TOP 1 is live because "--" only hides the rest of its own line, while
            // LIMIT 1 sits inside a block comment. Keep each marker on its own line, or the SQL
            // around it changes. With no classifier, {0} is empty and any file row matches.
            return @"
SELECT 

--/*ms
TOP 1
--*/

F.idFile FROM Files F {0}

/*pg
LIMIT 1
--*/

".With(clsNew1 == null ? "" : clsNew1.FullFilter);
        }

        /// <summary>
        /// Gets an object existence query using the specified classifier.
        /// </summary>
        /// <param name="clsNew1">The source classifier.</param>
        /// <returns>An object existence query string.</returns>
        protected string GetObjectExistsQuery(CLibClassifierFilterItem clsNew1)
        {
            // The relation join is added only when the classifier is not itself a linked-object
            // parameter but has such a field.
            bool isLinkedQ = clsNew1 != null && !clsNew1.IsLinkedObjectParam && clsNew1.mClassifier.Fields.Any(f => f.IsLinkedObjectParam);
            string strR = isLinkedQ ? " AND ((O.idObject = RO.idObject1)AND(ORO.idObject = RO.idObject2))" : "";

            // The trailing comma is needed because this text goes in front of "Objects O" in the
            // FROM list.
            string strInc = isLinkedQ ? "ObjectsRelations RO, Objects ORO," : string.Empty;
            // The relation condition is appended with AND, so the filter must already supply the
            // WHERE clause. With no classifier, only objects without a parent match.
            string strFilter = (clsNew1 == null) ? (" WHERE O.idParentObject IS NULL" + strR) : (clsNew1.FullFilter + strR);

            // The same dialect markers apply as in the file query: TOP 1 is active and LIMIT 1
            // stays inside a comment.
            return @"
SELECT 

--/*ms
TOP 1 --*/

O.idObject 
    
    FROM 
/*0--*/  {0} /*--0*/
    Objects O    
/*1--*/  {1}/*--1*/

/*pg
LIMIT 1 --*/

".With(strInc, strFilter);
        }

        /// <summary>
        /// Deletes the parameter of the specified object.
        /// </summary>
        /// <param name="idObject">The source object ID.</param>
        /// <param name="strName">The name of the parameter to be deleted.</param>
        public void DeleteParameter(int idObject, string strName)
        {
            // The delete is wrapped in a transaction so it runs as one unit.
            this.doTrans((_) => this.DoDeleteParameter(idObject, strName));
        }
    }
}
