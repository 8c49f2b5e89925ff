/*
 * Immutable fact naming one deleted work item of type T.
 */
using CoSql.StdLib;

namespace CADLibWorkMgmt.Facts 
{
	public class ItemDeleted<T> where T : IWorkItem
	{
		public readonly T Item;

		public ItemDeleted(T item)
		{
			this.Item = item;
		}
	}
}
