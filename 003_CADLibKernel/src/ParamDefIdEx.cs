/*
 * Pairs a parameter definition id with a path and orders instances by id first, then by
 * culture-sensitive comparison of paths.
 */
using System;

namespace CADLibKernel
{
	public class ParamDefIdEx : IComparable
	{
        private int mId;
		private string mStrPath;

        public ParamDefIdEx(int nId, string strPath)
        {
            mId = nId;
			// A null path is stored as an empty string, so CompareTo never dereferences a null
			// path.
			mStrPath = strPath == null ? "" : strPath;
        }

		public ParamDefIdEx(int nId)
        {
            mId = nId;
			mStrPath = "";
        }

		public int Id
		{
			get {return mId;}
		}

		public string Path
		{
			get {return mStrPath;}
		}

		public int CompareTo(object obj)
		{
			var other = obj as ParamDefIdEx;
			var nCompareRes = mId - other.mId;
			return nCompareRes == 0 ? mStrPath.CompareTo(other.mStrPath) : nCompareRes;
		}
	}
}
