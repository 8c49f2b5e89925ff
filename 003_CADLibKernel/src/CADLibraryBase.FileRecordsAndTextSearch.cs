/*
 * Reads default parameter values for a file category, creates and replaces stored files inside a
 * transaction, approves objects, and builds SQL fragments for catalog filters and text search.
 * File creation calls a stored procedure for the row and then uploads the bytes under the same
 * transaction. Replacement looks up the file type by extension and updates the row before
 * uploading. Text search builds a derived table of matching object ids and joins it to the outer
 * Objects alias O, optionally narrowed by a parent filter.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using FLib;
using Dependency;
using LightweightDataAccess;
using NBuild;
using NExtensions;
using SyleVik;
using System.Linq;
using System.Text;
#endregion

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		#region Properties
		/// <summary>
		/// Maps each parameter definition id to its default value and comment, with database nulls
		/// turned into empty strings. On any failure, including a repeated idParamDef rejected by
		/// ToDictionary, the error is reported and null is returned.
		/// </summary>
		public Dictionary<int, CLibParamValue> GetFileCategoryDefaultParams(int nFileCatId)
		{
			try
			{
				return CurrentDbContext.QuerySet (
					db => db.FileParametersDefault.Where (idFileCategory: nFileCatId),
					row => new KeyValuePair<int, CLibParamValue> (row.idParamDef,
						new CLibParamValue (row.Value ?? "", row.Comment ?? "")),
					rows => rows.ToDictionary (p => p.Key, p => p.Value));
			}
			catch (Exception ex)
			{
				ReportError (ex);
				return null;
			}
		}
		#endregion
		

		#region File fields manipulations
		public int DoCreateFile (string strName, string strFileCat, FLib.Either<string, byte[]> urlOrData, Guid? uid = null)
		{
			int nIdFile = -1;
			try
			{
				BeginTransaction ();
				// The extension is the text after the last dot, so "a.b.dwg" gives "dwg"; with no
				// dot, LastIndexOf returns -1 and the whole name is used.
				string strExt = strName.Substring (strName.LastIndexOf ('.') + 1);
				// A URL is passed only when the Either holds a string; for byte data the URL is
				// null and the bytes are uploaded to the new id within the same transaction.
				SPOut (0).spFileCreate (name: strName, category: strFileCat, extension: strExt, uid: uid,
					url: urlOrData.Select (url => url, _ => (string)null)).idFile.Out (ref nIdFile);
				urlOrData.Do (_ => { }, 
					buffer => DoUploadFile (buffer, "Files", "Data", "idFile", nIdFile, mTransaction.Transaction));
				// A non-positive id means no row was created, so the work is rolled back, but that
				// id is still returned.
				if(nIdFile <= 0)
					RollbackTransaction ();
				else 
					CommitTransaction ();
			}
			catch (Exception ex)
			{
				RollbackTransaction ();
				ReportError (ex);
				nIdFile = -1;
			}
			// Returns -1 if an exception was raised.
			return nIdFile;
		}

		/// <summary>
		/// Opens no transaction of its own and uploads through mTransaction, so the caller must
		/// already have one open.
		/// </summary>
		protected int DoReplaceFile (int nIdFile, string strName, byte[] buffer)
		{
			string strExt = strName.Substring (strName.LastIndexOf ('.') + 1);
			int nIdFileType = 0;
			using (DbCommandInfo selFileTypeCmd = 
				CreateDbCommand ("select idFileType from FileTypes where UPPER(Extension)=UPPER(?)", true, "@name", strExt)) 
			{
				object idFileType = selFileTypeCmd.ExecuteScalar ();
				// An extension with no FileTypes row aborts the replacement before anything is
				// updated.
				if (idFileType == null || idFileType == DBNull.Value) 
					throw new Exception (Common.Lang.Get ("NEIZVESTNYI", "Неизвестный тип файла."));
				nIdFileType = Convert.ToInt32 (idFileType);
			}

			// The current-time SQL function differs by server, so PostgreSQL gets
			// current_timestamp instead.
			string strDateFn = "getutcdate()";
			if (Dbcp.ServerType == EServerType.PGSQL)
				strDateFn = "current_timestamp";
			using(DbCommandInfo update = 
				CreateDbCommand (string.Format("update Files set FileName=?, ModifiedDate={0}, idFileType={1} where idFile={2}", 
					strDateFn, nIdFileType, nIdFile),
					true, "@FileName", strName)) 
			{
				update.ExecuteNonQuery ();
				DoUploadFile (buffer, "Files", "Data", "idFile", nIdFile, mTransaction.Transaction);
			}

			return nIdFile;
		}
		#endregion

		/// <summary>
		/// Making standard object: approving it
		/// </summary>
		public bool MakeStandard (CLibObjectInfo obj)
		{
			// A non-positive status counts as already approved, so true is returned without
			// touching the database.
			if (obj.idSysStatus <= 0)
				return true;

			return doTrans (txn => 
				SP(0).objApprove (idObject: obj.idObject, 
					idUser: (obj.idSysUser <= 0) ? (int?)null : obj.idSysUser));
		}

		#region Comfortable filters

		#region Navigator

		public static string GetFileFilter (int nIdFile)
		{
			// Continues a FROM list that starts with Objects O and keeps only top-level objects
			// linked to the given file.
			return string.Format (", ObjectFiles OBJF where O.idObject=OBJF.idObject AND OBJF.idFile={0} AND O.idParentObject is null", nIdFile);
		}

		public CLibCatalogFilterItem CreateFileFilter (int nIdFile)
		{
			return new CLibCatalogFilterItem (null, 0, "", GetFileFilter (nIdFile), 0, false,
				eFolderFlags.None, EResultSetType.rsMain, 0);
		}

		protected CLibCatalogFilterItem CreateFilter (string strConditions)
		{
			// Conditions are separated by semicolons, and items that CreateFilterItem turns into
			// null are dropped.
			return CreateFilter (strConditions.Split (';')
				.Select (CreateFilterItem)
				.Where (fltItem => fltItem != null)
				.ToList(), false, 0);
		}

		#endregion

		#region Text search

		private void AddTextSearchCondition(StringBuilder strWhere, string strField, string strUpText, 
			bool bWholeWordOnly, bool bSystemParam)
		{
			string[] rgStrPatterns = new[]{ "%{0}%", "{0}", "% {0}", "% {0} %", "{0} %"};
			// Whole-word mode drops the substring pattern and keeps the other four: exact match,
			// then the word after a space, between spaces, or before a space. So "BOLT" matches
			// "M8 BOLT" but not "BOLTS".
			IEnumerable<string> rgFilteredPatterns = bWholeWordOnly ? rgStrPatterns.Skip (1) : rgStrPatterns.Take (1);  // Standard: '%{0}%'
			// Non-system fields are cast to varchar before UPPER, and the alternatives are joined
			// with OR.
			strWhere.Append(rgFilteredPatterns.Select ((pat, pos) => "UPPER(" + 
				(bSystemParam ? strField : Connection.CastAsVarchar (strField, MAX_STR_PARAM_LENGTH)) + 
				") {1} '{2}'".With (strField, 
					pat.Contains ('%') ? "LIKE" : "=",
					pat.With (strUpText))).JoinWithOr ());
		}

		public CLibCatalogFilterItem CreateTextSearchFilter (string strText, bool bUseName,
			bool bUseParameters, bool bWholeWordOnly, CLibCatalogFilterItem parent)
		{
			StringBuilder strWhere = new StringBuilder ();
			// Uppercased to match the UPPER comparisons, and single quotes are doubled so the text
			// stays inside a SQL literal.
			string strUpText = strText.ToUpper ().Replace ("'", "''");
			strWhere.Append (", (");
			if (bUseName)
			{
				strWhere.Append ("select idObject from Objects SO where ");
				AddTextSearchCondition (strWhere, "SO.Name", strUpText, bWholeWordOnly, true);
				strWhere.Append (" AND (SO.idParentObject is null)");
			}

			if (bUseParameters)
			{
				if (bUseName)
					strWhere.Append (" union ");

				strWhere.Append ("select distinct idObject from Parameters_STR EXTPARAMS where ");
				AddTextSearchCondition (strWhere, "EXTPARAMS.Value", strUpText, bWholeWordOnly, false);
				int nValue;
				// Numeric text also searches typed parameters; "12" adds both the integer and the
				// double branch.
				if (int.TryParse (strText, out nValue))
				{
					strWhere.Append (" union ");
					strWhere.Append ("select distinct idObject from Parameters_INT EXTPARAMSI where ");
					strWhere.AppendFormat (CultureInfo.InvariantCulture, "EXTPARAMSI.Value = {0} ", nValue);
				}
				double dValue;
				// The R format writes the double so that it round-trips, and NaN and infinity are
				// excluded.
				if (double.TryParse (strText, out dValue) && !double.IsNaN (dValue) && !double.IsInfinity (dValue))
				{
					strWhere.Append (" union ");
					strWhere.Append ("select distinct idObject from Parameters_DBL EXTPARAMSD where ");
					strWhere.AppendFormat (CultureInfo.InvariantCulture, "EXTPARAMSD.Value = {0:R} ", dValue);
				}
				AddTableParamsSearchConditions (strWhere, strUpText, bWholeWordOnly);
			}
			strWhere.Append (") SEARCHIDS");
			if (parent != null)
			{
				// Wraps the parent's full filter as a subquery, so results must also pass the
				// parent's conditions.
				strWhere.Append (", (select distinct O.idObject from Objects O");
				strWhere.Append (parent.FullFilter);
				strWhere.Append (") INH_FILTER");
			}

			strWhere.Append (" where O.idObject=SEARCHIDS.idObject ");
			if (parent != null)
				strWhere.Append ("AND(O.idObject=INH_FILTER.idObject)");
			strWhere.Append ("AND (O.idParentObject is null)");
			// Carries the parent's path values only when a parent filter was given.
			return new CLibCatalogFilterItem (null, 0, "", strWhere.ToString (), 0, false,
				eFolderFlags.None, EResultSetType.rsMain, 0)
			{
				ParentParamsValues = parent != null ? parent.GetPathValues (false).ToArray() : null
			};
		}
		#endregion
		#endregion
	}
}
