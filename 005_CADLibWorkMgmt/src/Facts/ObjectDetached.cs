/*
 * Fact recording one object id detached from a work.
 */
namespace CADLibWorkMgmt.Facts
{
	public class ObjectDetached
	{
		public Work Work;
		public int ObjectId;
	}
}
