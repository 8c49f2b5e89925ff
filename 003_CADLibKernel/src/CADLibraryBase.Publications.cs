/*
 * Deletes folder, directory and publication records through stored procedures and table helpers,
 * and creates, updates or reads rows of the Publications table. GetOrCreatePublicationId looks for
 * an existing publication tied to the source file first and inserts a new row only when none is
 * found. GetPublicationProperties turns missing or null columns into -1 so callers get plain ints.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using NBuild;
using LightweightDataAccess;
namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
		
        protected void DeleteFileFolder(int nFolderID)
        {
            SP(0).spDeleteFileFolder(p_idFolder: nFolderID);
        }
        protected void DeleteDirectory(int nDir)
        {
            SP(0).spDeleteDirectory(p_idDirectory: nDir);
        }       

        protected void DeleteFileDirectory(int nDir)
        {
            // no signal which files were deleted
            SP(0).spDeleteFileDirectory(p_idDirectory: nDir);

        }


        public void DeletePublication(int nPubId)
        {
            
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).Publications.Delete(idPublication: nPubId);


        }

        public void SetPublicationState(int nPubId, int nIdState)
        {
            
            // Only the state column changes, on the row whose idPublication matches.
            CurrentDbContext.Table(DataExtensions.DefaultTimeout).Publications.
                Update(idPublicationState: nIdState).
                Where(idPublication: nPubId);

            
        }

		/// <summary>
		/// A file or object id of zero or less means none; such ids are written as SQL null.
		/// </summary>
		public int GetOrCreatePublicationId(string strDefName = "", int nIdSourceFile = -1, int  nIdObject = -1)  
		{
            int nID;
            if(nIdSourceFile > 0)
            {
                // A result of zero or less counts as not found and falls through to the insert.
                nID = (int)SelectSingleLong( string.Format("select idPublication from Publications where idFile={0}",nIdSourceFile));
                if(nID>0)
                    return nID;
            }
        
			// The insert supplies idPublication explicitly, so the id is taken from here.
			nID = GetNewID("Publications", 1);           
            
			
			// Single quotes in the name are doubled to keep the SQL literal valid, e.g. Bob's
			// becomes 'Bob''s'; new rows start in state 1.
			ExecuteNonResultQuery(string.Format("insert into Publications(idPublication,idSysUser,Name,idPublicationState,idFile,idObject) values({0},{1},'{2}',1,{3},{4})",
                nID,mUserId,strDefName.Replace("'","''"),nIdSourceFile<=0 ? "null": nIdSourceFile.ToString(), nIdObject<=0? "null": nIdObject.ToString() ), 0);
            return nID;
		}


        public bool GetPublicationProperties(int pubId, out int nStatus, out int nUserId, out int idFile, out int idObject)
        {
            var result = this.CurrentDbContext.QuerySingleOrDefault<Tuple<int, int?, int?, int?>>(
                db => db.Publications.Where(idPublication: pubId),
                row => new Tuple<int, int?, int?, int?>(row.idPublicationState, row.idSysUser, row.idFile, row.idObject),
                null);
            if (result != null)
            {
                nStatus = result.Item1;
                // Null columns map to -1, e.g. a publication with no file yields idFile = -1.
                nUserId = result.Item2.HasValue ? result.Item2.Value : -1;
                idFile = result.Item3.HasValue ? result.Item3.Value : -1;
                idObject = result.Item4.HasValue ? result.Item4.Value : -1;
                return true;
            }
            // With no matching row, every output is -1 and the result is false.
            nStatus = -1;
            nUserId = -1;
            idFile = -1;
            idObject = -1;
            return false;
        }

        /// <summary>
        /// The base version returns the filter unchanged; derived classes can override it to extend
        /// the filter.
        /// </summary>
        protected virtual string AddStructureObjectsExcludeToWhere(string strWhere)
        {            
            return strWhere;
        }
    }
}
