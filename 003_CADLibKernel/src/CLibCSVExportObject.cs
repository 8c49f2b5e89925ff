/*
 * Holds one exported object or node element with its parameter list, and writes that object's
 * cells for four kinds of semicolon-separated row: paths, parameter names, captions and values.
 * Each Write method emits one cell for the object itself and then one cell per parameter. A
 * leading separator is written unless bFirst is set, so objects written one after another on a row
 * line up column by column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;

namespace CADLibKernel
{
	public class CLibCSVExportObject
	{
		public bool mIsNode;
		public int idObject;
		public string mStrPath;
		public string mObjectName;
		public List<CLibObjectParamValue> mParameters;

		public CLibCSVExportObject(string strPath, CLibObjectInfo Obj)
		{
			mStrPath = strPath;
			idObject = Obj.idObject;
			mObjectName = Obj.Name;
			mIsNode = false;
			mParameters = new List<CLibObjectParamValue>();
		}

		public CLibCSVExportObject(int nNodeId, string strElementName, int nElementId)
		{
			// Node elements get a path built from the node and element ids, e.g. node 5 and
			// element 12 give N5_12.
			mStrPath = "N" + nNodeId.ToString() + "_" + nElementId.ToString();
			idObject = nElementId;
			mObjectName = strElementName;
			mIsNode = true;
			mParameters = new List<CLibObjectParamValue>();
		}

		static readonly char[] SpecialChars = new[] { ';', '"', '\r', '\n' };
		/// <summary>
		/// Quotes a value only when it contains a semicolon, double quote or line break: a"b
		/// becomes "a""b", and CRLF is reduced to LF inside the quotes. Other values pass through
		/// unchanged.
		/// </summary>
		protected string PrepareString(string p)
		{
			if ( p.IndexOfAny(SpecialChars) != -1 )
			{
				p = p
						.Replace("\"", "\"\"")
						.Replace("\r\n", "\n")
						.Insert(0, "\"") + "\"";
			}
			return p;
		}

		/// <summary>
		/// Repeats the path over all 1 + parameter-count columns of this object so each parameter
		/// column can be traced to its object; with two parameters the path is written three times.
		/// </summary>
		internal void WritePath(StreamWriter sw, bool bFirst)
		{
			int nParameters = mParameters.Count;
			if ( !bFirst )
				sw.Write(";");
			sw.Write(mStrPath);
			for ( int i = 0; i < nParameters; i++ )
			{
				sw.Write(";");
				sw.Write(mStrPath);
			}
		}
		internal void WriteParamNames(StreamWriter sw, bool bFirst)
		{
			int nParameters = mParameters.Count;
			if ( !bFirst )
				sw.Write(";");
			// The first column of every object has this fixed header, matching the object-name
			// cell that WriteParamValues writes in the same position.
			sw.Write("SYS_OBJECT_NAME");
			foreach ( var param in mParameters )
			{
				sw.Write(";");
				sw.Write(PrepareString(param.mName));
			}
		}
		internal void WriteParamCaptions(StreamWriter sw, bool bFirst)
		{
			int nParameters = mParameters.Count;
			if ( !bFirst )
				sw.Write(";");
			sw.Write(CADLibraryBase.SYS_NAME_CAPTION);
			foreach ( var param in mParameters )
			{
				sw.Write(";");
				sw.Write(PrepareString(param.mCaption));
			}
		}
		internal void WriteParamValues(StreamWriter sw, bool bFirst)
		{
			int nParameters = mParameters.Count;
			if ( !bFirst )
				sw.Write(";");
			sw.Write(PrepareString(mObjectName));
			foreach ( var param in mParameters )
			{
				sw.Write(";");
				sw.Write(PrepareString(param.mValue));
			}
		}
	}

	public class CLibObjectParamValue
	{
		public string mName;
		public string mCaption;
		public string mValue;
		public string mComment;

		public CLibObjectParamValue(string n, string c, string v, string comment)
		{
			mName = n;
			mCaption = c;
			mValue = v;
			mComment = comment;
		}

		public override string ToString()
		{
			return $"{mName} = {mValue} ({mComment})";
		}
	}
}
