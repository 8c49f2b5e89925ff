/*
 * Fact for an item moved between parents, where either parent may be absent and is then given as
 * None.
 */
using FLib;

namespace CADLibWorkMgmt.Facts
{
	public class ItemMoved<T>
	{
		public readonly T Item;
		public readonly Option<IWorkItem> OldParent = None<IWorkItem>.Value;
		public readonly Option<IWorkItem> NewParent = None<IWorkItem>.Value;

		public ItemMoved(T item, Option<IWorkItem> oldParent, Option<IWorkItem> newParent)
		{
			Item = item;
			OldParent = oldParent;
			NewParent = newParent;
		}
	}
}
