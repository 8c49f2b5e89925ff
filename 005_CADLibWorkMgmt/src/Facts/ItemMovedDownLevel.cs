/*
 * Fact pairing a newly created work with an item moved under it.
 */
namespace CADLibWorkMgmt.Facts
{
	public class ItemMovedDownLevel<T> 
	{
		public ItemCreated<Work> NewWork;
		public ItemMoved<T> ItemMovedToNewWork;
	}
}
