/*
 * Fact pairing a work with an access subject added as a resource.
 */
using CADLib.AccessControl;

namespace CADLibWorkMgmt.Facts
{
	public class ResourceAdded  
	{
		public Work Work;
		public IAccessSubject Resource;
	}
}
