/*
 * Fact recording a read-only set of object ids attached to a work.
 */
namespace CADLibWorkMgmt.Facts
{
	public class ObjectsAttached
	{
		public Work Work;
		public System.Collections.ObjectModel.ReadOnlyCollection<int> ObjectIds;
	}
}
