/*
 * Reads an object's name, modification date and category into display parameters, and converts
 * ObjectUpdate transfer arrays into kernel categories, parameter definitions and icons. Refresh
 * clears cached ids and property sets, reloads categories, then raises OnRefresh. Two
 * stored-procedure wrappers map between a string parameter value and an object id. IsLandsInDb
 * probes the database for land data once and memoizes the answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FLib;
using LightweightDataAccess;
using NExtensions;
using CADLibKernel.ObjectUpdate;

namespace CADLibKernel
{
    public partial class CADLibraryBase : IObjectTreeQuery
    {
		#region Ядровые
		public List<Parameter> GetObjectSystemProperties (string strUID)
		{
			var res = new List<Parameter>();
			try
			{
				// Joins the object found by UID to its category. A null result means no object
				// matched, and the method then returns an empty list.
				var ores = CurrentDbContext.QueryFirstOrDefault<Tuple<string, DateTime, string, string>>(
					db => db.Objects().Where(UID: strUID).idObjectCategory.idObjectCategory.ObjectCategories(),
					(o, oc) => new Tuple<string, DateTime, string, string>(o.Name, o.ModifiedDate, oc.Name, oc.Caption));

				if (ores != null)
				{
					res.Add(new Parameter(SYS_NAME, SYS_NAME_CAPTION, ores.Item1, "", ""));
					// The stored date is converted to local time and formatted using the current
					// culture.
					res.Add(new Parameter(SYS_MODIFIED, SYS_MODIFIED_CAPTION, ores.Item2.ToLocalTime().ToString(), "", ""));
					res.Add(new Parameter(SYS_CATEGORY, SYS_CATEGORY_CAPTION, ores.Item3, "", ""));
					res.Add(new Parameter(SYS_CAT_CAPTION, SYS_CATEGORY_CAPTION, ores.Item4, "", ""));
				}
			}
			catch (Exception e)
			{
				// Errors are reported rather than thrown, so the caller gets whatever was added
				// before the failure, usually an empty list.
				ReportError (e);
			}
			return res;
		}

		public static List<FileCategory> Deserialize (CADLibKernel.ObjectUpdate.FileCategory[] lst)
		{
			// A null array throws here. Null nested collections further down are skipped instead.
			var resLst =  new List<FileCategory>(lst.Length);
			foreach (CADLibKernel.ObjectUpdate.FileCategory fc in lst)
				resLst.Add(new FileCategory (fc.name, fc.caption, fc.isUnique, true, fc.icon));

			return resLst;
		}

		public static List<ObjectCategory> Deserialize (CADLibKernel.ObjectUpdate.ObjectCategory[] lst)
		{
			var resLst =  new List<ObjectCategory>(lst.Length);
			foreach (CADLibKernel.ObjectUpdate.ObjectCategory oc in lst)
			{
				ObjectCategory resCat = new ObjectCategory (oc.name, oc.caption, oc.icon, oc.nameCalculation, oc.nameFormula);

				// Missing defaults or table columns leave the new category's own collections
				// exactly as its constructor created them.
				if (oc.DefaultParameters != null)
					foreach (ObjectUpdate.ParameterDefault pd in oc.DefaultParameters)
						resCat.DefaultParameters.Add(new CADLibKernel.ParameterDefault (pd.name, pd.value, pd.comment));

				if (oc.TableRepresentation != null)
					foreach (string tr in oc.TableRepresentation)
						resCat.TableRepresentation.Add(tr);
				
				resLst.Add(resCat);
			}
			return resLst;
		}

		public static List<ParamDef> Deserialize (CADLibKernel.ObjectUpdate.ParamDef[] lst)
		{
			var resLst =  new List<ParamDef>(lst.Length);
			foreach (CADLibKernel.ObjectUpdate.ParamDef pd in lst)
			{
				ParamDef resPD = new ParamDef (pd.name, pd.caption, pd.type, pd.size, pd.isReadonly, pd.defaultValue, pd.defaultComment);

				if (pd.Variants != null)
					foreach (ObjectUpdate.ParamDefVariant pdv in pd.Variants)
						resPD.Variants.Add(new ParamDefVariant (pdv.value, pdv.comment));

				if (pd.Categories != null)
					foreach (ObjectUpdate.ParamDefCategory pdc in pd.Categories)
						resPD.Categories.Add(new ParamDefCategory (pdc.name, pdc.categoryOrder, pdc.paramOrder));

				resLst.Add(resPD);
			}
			return resLst;
		}

		public static List<IconData> Deserialize (CADLibKernel.ObjectUpdate.IconData[] lst)
		{
			// Select keeps the input order, so the result lines up index by index with lst.
			return lst.Select(icd => new IconData {name = icd.name, ImageSmall = icd.ImageSmall, ImageLarge = icd.ImageLarge}).ToList();
		}
		#endregion

		#region Отношения для клиента
		public event OnRefreshMethod OnRefresh;
		public void Refresh ()
		{
			// Subscribers are notified with usAll only after SubRefresh has reloaded the
			// categories.
			SubRefresh ();
			if (OnRefresh != null)
				OnRefresh (UpdatedSet.usAll);
		}
		protected virtual void CleanCache ()
		{
			m_nStructureDataCategory = 0;
			m_nObjectDataFileCategory = 0;
            m_nStructureDataGroupParamId = 0;
            m_nBinFileTypeId = 0;

            m_userProperties = null;
            m_dbProperties = null;
        }
        protected virtual void SubRefresh ()
		{
			// The cache is cleared first, so nothing cached before the refresh carries over into
			// the category reload.
			CleanCache ();
			UpdateCategoriesList ();
		}
		/// <summary>
		/// Lets derived code announce a narrower UpdatedSet without running SubRefresh.
		/// </summary>
		protected void InvokeRefresh (UpdatedSet updatedSet)
		{
			if (OnRefresh != null)
				OnRefresh (updatedSet);
		}
		#endregion

		#region Кэшированные константы
		public int? GetObjectIdFromParamValue_STR (Str strParamName, Str strParamValue)
		{
			int? nObjectId = 0;
			// The procedure's id_object output overwrites the initial 0 through the ref argument.
			SPOut(0).spGetObjectIdFromParamValue_STR (param_name: strParamName.ToString(), param_value: strParamValue.ToString()).id_object.Out(ref nObjectId);
			return nObjectId;
		}

		public string GetParamValueFromObjectId_STR (int idObject, Str strParamName)
		{
			// The ref argument starts as 512 spaces joined with "".Inf(). The procedure's
			// param_value output then replaces it.
			string strParamValue = Enumerable.Repeat(" ", 512).JoinWith("".Inf());
			SPOut(0).spGetParamValueFromObjectId_STR (id_object: idObject, param_name: strParamName.ToString()).param_value.Out(ref strParamValue);
			return strParamValue;
		}

		public bool IsLandsInDb ()
		{
			// The value -1 means no probe has run yet. After the first call the answer is cached,
			// and CleanCache does not reset it.
			if (m_nDbHasLands != -1)
				return m_nDbHasLands > 0;
			try
			{
				// The count itself is ignored; only whether the query succeeds matters, so any
				// exception is taken to mean there is no land data. PostgreSQL asks the catalog,
				// as a failed statement would abort an open transaction (the null of a missing
				// table fails the conversion).
				SelectSingleLong(@"
--/*ms
select count(*) from Land --*/
/*pg
select to_regclass('land')::oid::bigint --*/");
				m_nDbHasLands = 1;
			}
			catch (Exception)
			{
				m_nDbHasLands = 0;
			}
			return m_nDbHasLands > 0;
		}

		#endregion
	}
}
