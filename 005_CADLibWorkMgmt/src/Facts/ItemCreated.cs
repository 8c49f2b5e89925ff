using FLib;

namespace CADLibWorkMgmt.Facts
{
	/// <summary>
	/// Records creation of Item together with the values it was created with.
	/// </summary>
	public class CreatedFact<TItem, T1, T2>
	{
		public readonly TItem Item;
		public readonly T1 InitialFirst;
		public readonly T2 InitialSecond;

		public CreatedFact(TItem item, T1 first, T2 second)
		{
			Item = item;
			InitialFirst = first;
			InitialSecond = second;
		}
	}

	/// <summary>
	/// Records creation of a work item under a project or another item, with its code and name.
	/// </summary>
	public class ItemCreated<T> : CreatedFact<T, string, string>
	{
		public readonly Either<Project, IWorkItem> InitialParent;

		public ItemCreated(Either<Project, IWorkItem> parent, T item, string code, string name) : base(item, code, name)
		{
			InitialParent = parent;
		}

		public string InitialCode { get { return InitialFirst; } }
		public string InitialName { get { return InitialSecond; } }
	}
}
