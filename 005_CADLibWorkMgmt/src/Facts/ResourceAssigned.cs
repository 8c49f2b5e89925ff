/*
 * Fact pairing a work with an access subject assigned to it.
 */
using CADLib.AccessControl;

namespace CADLibWorkMgmt.Facts
{
	public class ResourceAssigned
	{
		public Work Work;
		public IAccessSubject Resource;
	}
}
