/*
 * Bundles a folder's system name, parent id and two child-inclusion flags into one immutable
 * value, with a named read-only property for each item.
 */
using System;

namespace CADLibKernel.CustomFolders
{
	/// <summary>
	/// Because it derives from Tuple, two instances with the same four values are equal and hash
	/// alike.
	/// </summary>
	public class TFolderParams : Tuple<string, int, bool, bool>
	{
		public TFolderParams(string mSysName, int nParentId, bool bIncludeChildren, bool bRecursiveChildren)
			: base(mSysName, nParentId, bIncludeChildren, bRecursiveChildren)
		{}

		public string SysName { get { return Item1; } }

		public int ParentId { get { return Item2; } }

		public bool IncludeChildren { get { return Item3; } }

		public bool RecursiveChildren { get { return Item4; } }

	}
}
