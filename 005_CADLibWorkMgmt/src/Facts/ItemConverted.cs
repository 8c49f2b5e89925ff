/*
 * Fact recording an item replaced: one deletion plus one creation.
 */
using CoSql.StdLib;

namespace CADLibWorkMgmt.Facts 
{
	public class ItemConverted<T, U>
		where T : IWorkItem
		where U : IWorkItem
	{
		public ItemDeleted<T> DeletedItem;
		public ItemCreated<U> CreatedItem;
	}
}
