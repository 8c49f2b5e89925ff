/*
 * Looks up object parameter values, walking up the object tree when an object has no value of its
 * own. It also finds root objects, imports parameter definitions from XML and rebuilds the
 * category lookup tables. Parameter lookup consults the optional ObjectQueryCache first and writes
 * found values back into it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LightweightDataAccess;
using NLog;
using CADLibKernel.DataModels;
using SyleVik;
using CADLibKernel.Models;
using CADLibKernel.XmlWrappers;
using CADLibKernel.DataExchangeUnit;

namespace CADLibKernel
{
	public partial class CADLibraryBase:IObjectTreeQuery
	{
		private int GetParentObject(int nIdObject)
	 	{
	 		try
	 		{
	 		    // A missing row or a null parent both become 0, and any exception also returns 0,
	 		    // so callers treat 0 as "no parent".
	 		    var nIdParent = CurrentDbContext.QuerySingleOrDefault<int?>(db => db.Objects.Where(idObject: nIdObject), 
			 	                                                       row => row.idParentObject);
	 			return nIdParent ?? 0;
	 		}
	 		catch(Exception)
	 		{
	 		    return 0;
	 		}
	    }
		
	 	private int GetRootObject(int nIdObject)
	 	{
	 		try
	 		{
				// The recursive CTE starts at the given object and repeatedly joins each row's
				// parent. The row whose parent is null is the root.
				const string strObjectsRootQuery =
				@"
WITH 
/*pg
RECURSIVE
--*/
CT(idObject, idParentObject) as (
    select idObject, idParentObject 
        from Objects 
        where Objects.idObject = ?
    UNION ALL
    select J.idObject, J.idParentObject 
            from Objects J 
            inner join CT on J.idObject = CT.idParentObject
) SELECT idObject from CT where idParentObject is null";

                object[] prms = new object[] { "@idObject", nIdObject };
                var nIdRoot = LightweightDataAccess.DataExtensions.ToEnumerable(strObjectsRootQuery,
									new DMakeDbParamCommandInfo(this.Command),
									row => row.IsDBNull(0) ? 0 : row.GetInt32(0),prms).FirstOrDefault();
				return nIdRoot ;
			}
			catch(Exception)
			{
	 		    return 0;
			}
	 	 }
		
		/// <summary>
		/// A leading '@' lets ChangeObjectContext redirect the object, turn off recursion or mark
		/// the name as a base property or object value. Otherwise the query runs per object and
		/// climbs parents. For example, if object 5 has no value but its parent 3 does, 3's value
		/// is returned and cached under id 3, not 5.
		/// </summary>
		public object GetObjectParameterValue(int nIdObject, string strParamName, ObjectQueryCache cache = null)
		{
			//if ObjectId < 0 then is virtual root
			bool bRecursive = true;
		    bool bIsBaseProp = false; 
            bool bIsObject = false;

            //modify object context
            if (strParamName[0] == '@')
            {
                nIdObject = ChangeObjectContext(nIdObject, ref strParamName, out bRecursive, out bIsObject, out bIsBaseProp,
                cache);
            }

            //custom caching layer
	 		if(cache != null)
	 		{
	 			// Base properties share the SYS_NAME cache key. A cached null looks the same as a
	 			// miss, so null values are queried again.
	 			object res = cache.GetCachedParameterValue(nIdObject, bIsBaseProp ? CADLibraryBase.SYS_NAME : strParamName, bIsObject);
				if(res != null)
					return res;
	 		}

            //base property

            if (bIsBaseProp)
            {
                try
                {
                    object value = this.CurrentDbContext.QuerySingle<string>(
                        db => db.Objects.Where(idObject: nIdObject),
                        row => row.Name);

                    if (cache != null)
                        cache.SetCachedParameterValue(nIdObject, CADLibraryBase.SYS_NAME, value, false);

                    return value;
                }
                catch (Exception)
                {
                }
                // Failures reading the name are swallowed and yield null.
                return null;
            }

            // from parameters list
            var paramInfo = GetParamValuesTable(false, strParamName, bIsObject);

            // An unknown parameter name yields null without querying.
            if (paramInfo == null)
                return null;


            string strObjectValueQuery = paramInfo.MakeObjectParameterValueQuery();
	 			
	 		try
	 		{
                 do //if object not has value - goto parrent object 
	 			{
	 				using (DbCommandInfo cmd = CreateDbCommand(
	 					strObjectValueQuery.AdaptSyntax(Dbcp.ServerType, true, false), 
	 					true, 
	 					new object[]{"@idObject", nIdObject}
	 					))
	 				using(DbDataReader dreader = cmd.ExecuteReader())
	 				{
	 				   
	 					// Only the first column of the first row is used.
	 					if(dreader.Read())
                        {
							object value =  dreader.GetValue(0);
							if(cache != null)
							    cache.SetCachedParameterValue(nIdObject, strParamName, value, bIsObject);
							return  value;
						}
	 				}

                     // A parent id of 0 or less ends the loop at the root.
                     nIdObject = GetParentObject(nIdObject, null);
	 				
	 			}
	 			while(bRecursive && nIdObject > 0 );
	 		}
	 		catch(Exception exept)
	 		{
	 			// Errors are reported and the method falls through to return null.
	 			ReportError(exept);
	 		}
	 			
	 		
            return null;
        }
		
		public void ImportParameters(string strParamsFile, bool bCheckExist)
		{
			 XDocument xdoc = XDocument.Load(strParamsFile);
			 XmlWrappers.X_PARAMETERS xparams = X_PARAMETERS.Create(xdoc.Root);
             ParamDefsXmlImport.ImportParameters(this, mCommonCat, xparams, bCheckExist);
			 // Parameter definitions are reloaded so the imported definitions become visible.
			 dmParamDefs.Load();
		}
	    public void UpdateCategoriesList()
	    {
	        try
	        {
	            mCatListByName.Clear();
	            mCatListById.Clear();
	            // These ids are reset so values from a previous load are not kept when a category
	            // is gone.
	            m_nStructureDataCategory = m_nObjectDataFileCategory = m_nBinFileTypeId = 0;

	            CurrentDbContext.QuerySet<CLibCategoryInfo>(
	                db => db.ObjectCategories, 
                    row => new CLibCategoryInfo(row),
	                cats =>
	                {
	                    foreach (CLibCategoryInfo catinf in cats )
	                    {
	                        // For duplicate captions the first category wins.
	                        if(!mCatListByName.ContainsKey(catinf.mCaption))
	                            mCatListByName.Add(catinf.mCaption, catinf);

	                        // A duplicate id throws here, and the exception is reported at the
	                        // catch, leaving the lists only partly filled.
	                        mCatListById.Add(catinf.idCategory, catinf);
	                        
							if(catinf.mSysName.Equals(SYS_CAT_STRUCTURE_DATA, StringComparison.InvariantCultureIgnoreCase))
								m_nStructureDataCategory = catinf.idCategory;
	                    }
	                }
	                );
	            
	        }
	        catch (Exception ex )
	        {
                ReportError(ex);
	        }
	    }

	    /// <summary>
	    /// Returns the live list that UpdateCategoriesList clears and refills.
	    /// </summary>
	    public SortedList<string, CLibCategoryInfo> GetCategoriesList()
	    {
	        return mCatListByName;
	    }
	}
}
