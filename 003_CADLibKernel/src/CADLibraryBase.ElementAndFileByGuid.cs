/*
 * Builds element trees from the database by recursing down parent ids, extracts the link part of
 * hyperlink text that follows the protocol prefix, and looks files up by UID. Both tree loaders
 * work the same way: they query a parent's children, collect the created elements and their ids in
 * parallel lists, then recurse into each child once the query has returned. Each file lookup
 * builds a command through CreateDbCommand with a single UID parameter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;
using SylaLia;
using System.Drawing.Imaging;
using LightweightDataAccess;
using NExtensions;

namespace CADLibKernel
{
	public partial class CADLibraryBase : IObjectTreeQuery
	{
		#region Primary Object Data
		private void DownloadElementMS(ElementMS res, Int32 idParentObject)
		{
			List<Int32> objectIds = new List<Int32>();
			res.Parameters = GetObjectParameters(idParentObject);
			res.Elements = new List<ElementMS> { };
			// Children come back sorted by nElementOrder, so they keep that order in res.Elements.
			// DownloadElement below does not sort its children.
			CurrentDbContext.QuerySet(db => db.Objects().Where(idParentObject: idParentObject).OrderBy(nElementOrder: true).idObjectCategory.idObjectCategory.ObjectCategories()
				, (o, oc) => CreateElementMS(o, oc), rows => rows.Iter(r =>
				{
					// Ids and elements are appended together, so objectIds[i] always belongs to
					// res.Elements[i]. The recursive loop below relies on this pairing.
					objectIds.Add(r.Item2);    // Id (Remember this order)
					res.Elements.Add(r.Item1); // Object	// Remember this order
				}), null);
			// The recursion starts only after QuerySet has returned, so each child's query runs on
			// its own and not while the parent's rows are being read.
			for (int i = 0, n = objectIds.Count; i < n; i++) DownloadElementMS(res.Elements[i], objectIds[i]);
		}

		private void DownloadElement(Element res, Int32 idParentObject)
		{
			List<Int32> objectIds = new List<Int32>();
			res.Parameters = GetObjectParameters(idParentObject);
			res.Elements = new List<Element> { };
			CurrentDbContext.QuerySet(db => db.Objects().Where(idParentObject: idParentObject).idObjectCategory.idObjectCategory.ObjectCategories()
				, (o, oc) => CreateElement(o, oc), rows => rows.Iter(r =>
				{
					objectIds.Add(r.Item2);    // Id (Remember this order)
					res.Elements.Add(r.Item1); // Object	// Remember this order
				}), null);
			for (int i = 0, n = objectIds.Count; i < n; i++) DownloadElement(res.Elements[i], objectIds[i]);
		}

		public static string GetHyperlinkData(string strHyperlinkText, out string strHyperlinkType)
		{
			strHyperlinkType = null;
			string strProtocolString = CADLIB_PROTOCOL_STRING; // by design only one instance and it has to be equal to CADLIB_PROTOCOL_STRING
			int nStartIndex = strHyperlinkText.IndexOf(strProtocolString);
			if (nStartIndex < 0)
				return null;
			nStartIndex += strProtocolString.Length;
			// Any text between the prefix and the first '/' becomes the lower-cased type. For
			// example, prefix + "Obj/{abc}" sets the type to "obj" and returns "{abc}".
			int nEqualsIndex = strHyperlinkText.IndexOf('/', nStartIndex);
			if (nEqualsIndex > -1)
			{
				strHyperlinkType = strHyperlinkText.Substring(nStartIndex, nEqualsIndex - nStartIndex).ToLower();
				nStartIndex = nEqualsIndex + 1;
			}
			int nEndIndex = strHyperlinkText.IndexOf('}', nStartIndex);
			// With no closing '}', the method returns null, but strHyperlinkType may already have
			// been set.
			if (nEndIndex == -1)
				return null;

			return strHyperlinkText.Substring(nStartIndex, nEndIndex + 1 - nStartIndex);
		}

		#endregion Primary Object Data


		#region General Support Methods


		#region File (object) methods
		public int GetFileIdByGUID(String strUID)
		{
			try
			{
				using (DbCommandInfo cmd = CreateDbCommand("select F.idFile from  Files F where F.UID=?", true, "@UID", strUID))
				{
					Object idFileObject = cmd.ExecuteScalar();
					// A missing row or a NULL id gives 0. A thrown exception is reported and also
					// gives 0.
					return ((idFileObject == null) || (idFileObject == DBNull.Value)) ? 0 : Convert.ToInt32(idFileObject);
				}
			}
			catch (Exception e)
			{
				ReportError(e);
				return 0;
			}
		}

		public DataFile GetFileByGUID(String strUID)
		{
			// Uses the uncompressed form by default.
			return GetFileByGUID(strUID, false);
		}

		public DataFile GetFileByGUID(String strUID, bool bCompressed)
		{
			StringBuilder strQ = new StringBuilder("select F.FileName, FC.SysName, F.Data, F.UID ");
			strQ.Append("from (Files F inner join FileCategories FC on F.idFileCategory=FC.idFileCategory) ");
			strQ.Append("where F.UID=?");
			using (DbCommandInfo cmd = CreateDbCommand(strQ.ToString(), true, "@UID", strUID))
				using (System.Data.Common.DbDataReader r = cmd.ExecuteReader())
				{
					// Only the first matching row is read. If no row matches, the method returns
					// null.
					return r.Read() ?
						new DataFile
						{
							name = r.GetString(0),
							category = r.GetString(1),
							Data = bCompressed ? GetFileCompressed(r, 2) : GetFileUncompressed(r,2),  // Get physical (finaly uncompressed) format of file
							UID = r.GetGuid(3)
						}
					: null;
				}
		}


		#endregion File (object) methods


		#endregion General Support Methods
	}

}
