/*
 * Attaches one stored file to each given library object, asking a caller-supplied callback how to
 * settle conflicts. For each object it first looks for a linked file with the same title, then,
 * when the file's category is marked unique, for any file already in that category. Each conflict
 * ends by removing the old link, skipping the object, or returning false. The name-conflict answer
 * is passed by ref so an "all" answer carries over to later calls, while the category answer lasts
 * only for this call.
 */
using System;
using System.Collections.Generic;
using FLib;
using System.Data.SqlClient;
using NData;
using System.Collections;
using System.Linq;
using System.Web;
using System.Data;
using LightweightDataAccess;

namespace CADLibKernel
{
        public partial class CADLibraryBase: IObjectTreeQuery
        {
          #region Objects
          /// <summary>
          /// Returns false when the category query finds no row or a conflict answer is neither a
          /// leave nor a replace, otherwise true.
          /// </summary>
          private bool DoAttachFileToObjects(int nFile,IEnumerable<CLibObjectInfo> activeObjects,string strFileTitle,Func<dynamic,dynamic>fileCategories,GetFileReplaceAction fra,ref EFileReplaceAction actionNameCurrent,ProgressAction pa,object data)
          {
            // The row gives the category id, its uniqueness flag and its caption; with no row the
            // null default makes vals null.
            var vals=CurrentDbContext.QuerySingleOrDefault(
              db=>fileCategories(db),
              row=>new Tuple<int,bool,string>(row.idFileCategory,(bool)Connection.DbBool(row.IsUnique),row.Caption),null
            );
            if (vals==null) return false;
            int nIFileCategoryUnique=vals.Item1;
            bool bIFactual=vals.Item2;
            string strFileCategoryUnique=vals.Item3;
           
            // Starting at Cancel means the first category conflict always goes to the callback.
            EFileReplaceAction eFileCategoryAction=EFileReplaceAction.Cancel;
            int nTotalObjects=activeObjects.Count();
            int nPercentCurrent=0;
            int n=0;
            foreach(CLibObjectInfo o in activeObjects)
            {
              int nPercentNew;
              if (pa!=null)
              {
                // With 4 objects, n=0 gives 0% and nothing is reported, n=1 gives 25% and is
                // reported, so each report names the object about to be processed; the loop body
                // only runs when the count is above zero.
                nPercentNew=(n*100)/nTotalObjects;
                if (nPercentNew>nPercentCurrent)
                {
                  nPercentCurrent=nPercentNew;
                  pa(o,nPercentCurrent,data);
                }
                ++n;
              }

              //чиним имя файла, проверяем все категории
              if (ObjectHasFile(o.idObject,strFileTitle))
              {
                // LeaveAll skips the object without asking again.
                if (actionNameCurrent==EFileReplaceAction.LeaveAll) continue;
                if (actionNameCurrent==EFileReplaceAction.ReplaceAll)
                {
                  RemoveFileByName(o.idObject,strFileTitle);
                }
                else
                {
                  // The callback gets the title as both the existing and the new name, and its
                  // answer is kept for later objects.
                  actionNameCurrent=fra(o,strFileTitle,strFileTitle,strFileCategoryUnique,EFileReplaceContext.UniqueName);
                }
                
                switch(actionNameCurrent)
                {
                  case EFileReplaceAction.Leave:
                  case EFileReplaceAction.LeaveAll:
                    continue;
                  case EFileReplaceAction.Replace:
                  case EFileReplaceAction.ReplaceAll:
                    RemoveFileByName(o.idObject,strFileTitle);
                    break;
                  // Any other answer, such as Cancel, rolls back and stops the whole attach.
                  default:
                    RollbackTransaction();
                    return false;
                }
              }

              //проверяем категорию, если файл должен быть уникальным
              string strFileName_FileCategoryUnique;
              if (bIFactual)
              {
                // The out value is the name of the file already in the unique category, shown to
                // the callback below.
                if (ObjectGetFileOfCategory(o.idObject,nIFileCategoryUnique,out strFileName_FileCategoryUnique))
                {
                  if (eFileCategoryAction==EFileReplaceAction.LeaveAll) continue;
                  if (eFileCategoryAction==EFileReplaceAction.ReplaceAll)
                  {
                    RemoveFilesByCategoryId(o.idObject,nIFileCategoryUnique,false);
                  }
                  else
                  {
                    eFileCategoryAction=fra(o,strFileName_FileCategoryUnique,strFileTitle,strFileCategoryUnique,EFileReplaceContext.UniqueCategory);
                  }
                  switch(eFileCategoryAction)
                  {
                    case EFileReplaceAction.Leave:
                    case EFileReplaceAction.LeaveAll:
                      continue;
                    case EFileReplaceAction.Replace:
                    case EFileReplaceAction.ReplaceAll:
                      RemoveFilesByCategoryId(o.idObject,nIFileCategoryUnique,false);
                      break;
                    default:
                      return false;
                  }
                }
              }

              // The link is made only once both checks have passed or been resolved by removal.
              DoAttachObjectFile(o.idObject,nFile);
            }
            return true;
          }

          private void RemoveFileByName(int nObject,string strFileTitle)
          {
            SP().spRemoveObjectFileByName(idObject:nObject,FileName:strFileTitle);
          }
          private bool ObjectHasFile(int nIdObject,string strFileTitle)
          {
            // Files whose name matches the title ignoring case are joined to their object links
            // for this object; one matching row is enough.
            return CurrentDbContext.QueryFirstOrDefault(db=>db.Files().Where(FileName:Case.Insensitive(strFileTitle)).idFile.idFile.ObjectFiles().Where(idObject:nIdObject),(f,of)=>(int?)f.idFile,new QueryOptions(){Limit=1}).HasValue;
          }
          #endregion
        }
}
