/*
 * Models one work item as a tree node: it keeps its child items, the links to its predecessors and
 * successors, its attached objects and resources, and actual and planned date periods. Values that
 * depend on children are computed through Dependency objects rather than stored. A branch's
 * percent complete is the average over its children. Its actual and planned periods become one
 * span over the children's periods. A leaf keeps its own stored values. Structural moves and
 * deletions go through WorkMgmtModel; the add, insert and remove methods here only update the
 * child list and set or clear each child's Parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CADLib.AccessControl;
using CADLibControls;
using CADLibKernel;
using CADLibWorkMgmt.Facts;
using CoSql.StdLib;
using DependencyCollections;
using FLib;
using Gantt;
using NExtensions;

namespace CADLibWorkMgmt {
	public class Work : IWorkItem, IDisposable {
		/// <summary>
		/// Builds a top-level work under the project, with no code or name, zero percent complete
		/// and no dates, so both periods start and end today.
		/// </summary>
		public Work( WorkMgmtModel ownerModel, Project proj) : this( ownerModel, proj.ToFirst<Project,IWorkItem>(), null, null, 0, null, null, null, null) 
		{
		}
		/// <summary>
		/// The model's hidden root, under which the top-level items hang.
		/// </summary>
		public Work( WorkMgmtModel ownerModel) : this( ownerModel, (Project)null)
		{
		}
		/// <summary>
		/// Values are addressed by index and stay null until set; the list grows on demand in
		/// SetCustomAttributeValue.
		/// </summary>
		private readonly List<object>	customAttributeValues = new List<object>();
		public readonly ItemCreated<Work> mCreationFact;
		private readonly WorkMgmtModel mOwnerModel;
		private readonly IndependentList<IWorkItem> mSubitems = new IndependentList<IWorkItem>();
		/// <summary>
		/// A link sits in the predecessor list of its successor and the successor list of its
		/// predecessor; IsCyclicDependency follows the successor side.
		/// </summary>
		internal readonly IndependentList<TaskLink>				mPredecessors = new IndependentList<TaskLink>();
		internal readonly IndependentList<TaskLink>				mSuccessors = new IndependentList<TaskLink>();
		public string mCode;
		public string mName;
		public Dictionary<int, LinkedObjectInfo> mObjects = new Dictionary<int, LinkedObjectInfo>();
		internal readonly Dictionary<int, IAccessSubject> mItemResources = new Dictionary<int, IAccessSubject>();
		private readonly PeriodsCollection mActualPeriods;
		private readonly PeriodsCollection mPlannedPeriods;
		private readonly FuturePeriods mFuturePeriods;
		/// <summary>
		/// The stored percentage is reported only for a leaf; for a branch the dependent average
		/// over the subitems is used instead.
		/// </summary>
		private readonly Dependency.Independent<double>	mPercentComplete;
		private readonly Dependency.Dependent<double?>	mDependentPercentComplete;
		/// <summary>
		/// Index 0 holds the actual duration and index 1 the planned one; Duration indexes this
		/// array with the EPeriods value.
		/// </summary>
		private readonly Dependency.Dependent<double>[] mDurations;
		private static Icon	sFolderIcon, sLeafIcon;
		private		int		SubitemsCount	{ get { return mSubitems.Count; } }

		/// <summary>
		/// The two icons are created once and shared by every Work; the Icon property picks between
		/// them.
		/// </summary>
		static Work() {
			sFolderIcon = Icon.FromHandle(Resources.folder_wrench.GetHicon());
			sLeafIcon = Icon.FromHandle(Resources.Tools.GetHicon());
		}

		public Work(WorkMgmtModel ownerModel, FLib.Either<Project, IWorkItem> parent, string strCode, string strName, double percentComplete, DateTime? plannedStart, DateTime? plannedEnd, DateTime? actualStart, DateTime? actualEnd, List<object> customAttributeValues = null) {
			// The date alone, without time of day, serves as the start and end of any period whose
			// dates were not given.
			DateTime	now = DateTime.Now.Date;

			mCreationFact = new ItemCreated<Work>(parent, this, strCode, strName);

			mOwnerModel = ownerModel;
			mCode = strCode;
			mName = strName;
			// Each collection gets the selector for its own kind of period so it can read the same
			// kind from the subitems when deriving a span.
			mActualPeriods  = new PeriodsCollection(this, item => item.ActualPeriods);
			mPlannedPeriods = new PeriodsCollection(this, item => item.PlannedPeriods);
			mFuturePeriods = new FuturePeriods(ownerModel, this, item => item.PlannedPeriods);

			// Both ends must be given to use them; if either is missing, the period is one day
			// long on today.
			if (plannedStart.HasValue && plannedEnd.HasValue)
				mPlannedPeriods.Add(new Period(mOwnerModel, this, plannedStart.Value, plannedEnd.Value, item => item.PlannedPeriods));
			else
				mPlannedPeriods.Add(new Period(mOwnerModel, this, now, now, item => item.PlannedPeriods));

			if (actualStart.HasValue && actualEnd.HasValue)
				mActualPeriods.Add(new Period(mOwnerModel, this, actualStart.Value, actualEnd.Value, item => item.ActualPeriods));
			else
				mActualPeriods.Add(new Period(mOwnerModel, this, now, now, item => item.ActualPeriods));
			
			mPercentComplete = new Dependency.Independent<double>(percentComplete);
			mDependentPercentComplete = new Dependency.Dependent<double?>(calcPercentComplete);
			mDurations = new Dependency.Dependent<double>[] {
				new Dependency.Dependent<double>(() => calcDuration(ActualPeriods, EPeriods.Actual)),
				new Dependency.Dependent<double>(() => calcDuration(PlannedPeriods, EPeriods.Planned)),
																										   };

			if (customAttributeValues != null) {
				this.customAttributeValues = customAttributeValues;
			}
		}
		public void Dispose() {
			mSubitems.Clear();
			}
			public override string ToString() {
			return "{0} ({1})".With(mCode, mName);
		}
		/// <summary>
		/// Walks the parents recorded at creation, not the current Parent, until one of them is a
		/// project. A later move to another parent does not change the result.
		/// </summary>
		public Project Project {
			get { 
				Either<Project, IWorkItem>	parent = mCreationFact.InitialParent;

				while (parent.IsSecond)
					parent = ((Work)parent.SecondOrError).mCreationFact.InitialParent;

				return parent.FirstOrError;
			}
		}
		public IEnumerable<Work> Subworks {
			get { return Subitems.OfType<Work>(); }
		}
		/// <summary>
		/// True if the candidate is this work or can be reached by following successor links from
		/// it. Making it a predecessor would then close a loop.
		/// </summary>
		public bool IsCyclicDependency(IWorkItem predecessor) {
			return this == predecessor || mSuccessors.Any(s => ((Work)s.Successor).IsCyclicDependency(predecessor));
		}
		private void setParent(IWorkItem item) {
			item.Parent = optref.to_optref<IWorkItem>(this);
		}
		public void AddItem(IWorkItem item) {
			mSubitems.Add(item);
			setParent(item);
		}
		/// <summary>
		/// With no item to insert before, the new item goes to the end of the list.
		/// </summary>
		public void InsertItemBefore(IWorkItem item, Option<IWorkItem> insertBefore) {
			insertBefore.Do(
				before =>
				{
					mSubitems.Insert(mSubitems.IndexOf(before), item);
				},
				() =>
				{
					mSubitems.Add(item);
				});
			setParent(item);
			}

		/// <summary>
		/// With no item to insert after, the new item goes to the front, unlike InsertItemBefore.
		/// </summary>
		public void InsertItemAfter(IWorkItem item, Option<IWorkItem> insertAfter) {
			if (insertAfter.HasValue) {
				int	iAfter = mSubitems.IndexOf(insertAfter.ValueOrError());
				mSubitems.Insert(iAfter + 1, item);
			} else {
				mSubitems.Insert(0, item);
			}
			setParent(item);
			}
		public Option<IWorkItem> GetItemBefore(IWorkItem item) {
			// IndexOf gives -1 for a missing item and 0 for the first, and both fail n > 0, so
			// only an item at index 1 or later has a predecessor sibling.
			return mSubitems.IndexOf(item).ToOption(n => n > 0, n => mSubitems[n - 1]);
		}
		public IEnumerable<IWorkItem> GetItemsAfter(IWorkItem item) {
			// A missing item gives index -1, so Skip(0) returns every subitem.
			int	iItem = mSubitems.IndexOf(item);
			return mSubitems.Skip(iItem + 1);
		}
		public void RemoveItem(IWorkItem item) {
			// Every occurrence of the item is removed, then its Parent is cleared.
			mSubitems.RemoveAll(w => w == item);
			item.Parent = optref<IWorkItem>.none;
			}
		public void SetPeriod(Period period, DateTime start, DateTime end) {
			period.Start = start;
			period.End = end;
		}
		#region implementation of IWorkItem
		public object CreationFact {
			get { return mCreationFact; }
		}
		public optref<IWorkItem>	Parent		{ get; set; }
		public string Code {
			get { return mCode; }
			set { mCode = value; }
			}

		public string Name {
			get { return mName; }
			set { mName = value; }
			}
		public object CustomAttributeValue(int caIndex) {
			// An index past the end reads as null, the same as a slot that was padded but never
			// set.
			if (caIndex >= customAttributeValues.Count) {
				return null;
			} else {
				return customAttributeValues[caIndex];
			}	
		}

		public void SetCustomAttributeValue(int caIndex, object value) {
			// Pads with nulls so the index exists. With 2 values and index 4, three nulls are
			// added, giving 5 slots, then slot 4 is set.
			customAttributeValues.AddRange(Enumerable.Repeat<object>(null, caIndex < customAttributeValues.Count? 0: (caIndex - customAttributeValues.Count + 1)));
			customAttributeValues[caIndex] = value;
		}
		public IEnumerable<IWorkItem> Subitems {
			get { return mSubitems; }
			set { mSubitems.Replace(value); }
			}
		public void Delete(WorkMgmtModel model) {
			model.DeleteWork(this);
			}
		public EWorkItemOperations	Operations		{ get { return EWorkItemOperations.AddWork | EWorkItemOperations.HaveSuccessors | EWorkItemOperations.AttachObjects; } }
		public IPeriodsCollection	ActualPeriods	{ get { return mActualPeriods; } }
		public IPeriodsCollection	PlannedPeriods	{ get { return mPlannedPeriods; } }
		public FuturePeriods		FuturePeriods	{ get { return mFuturePeriods; } }
		public IDictionary<int, LinkedObjectInfo> Objects { get { return mObjects; } }
		/// <summary>
		/// A null assignment stores 0. For a branch, the setter changes only the stored value,
		/// which the getter ignores while subitems exist.
		/// </summary>
		public double? PercentComplete {
			get {
				if (!Subitems.Any()) {
					return mPercentComplete;
				} else {
					return mDependentPercentComplete.Value;
				}
			}
			set { mPercentComplete.Value = value ?? 0; }
		}
		private double? calcPercentComplete() {
			if (!Subitems.Any())
				return PercentComplete;
				
			// Enumerable.Sum skips null percentages, but Count counts every subitem. Children at
			// 40 and 60 give 50; children at 40 and null give 20.
			double?	result = Subitems.Sum(work => work.PercentComplete);
			return result.HasValue? result.Value / Subitems.Count(): (double?)null;
		}
		/// <summary>
		/// An empty collection counts as a duration of 1; otherwise only the first period's
		/// duration is used.
		/// </summary>
		private double calcDuration(IPeriodsCollection ps, EPeriods periods) {
			if (!ps.Any()) {
				return 1;
			} else {
				return ps.First().Duration(periods);
			}
		}
		public double Duration(EPeriods periods) {
			return mDurations[(int)periods];
		}
		public DragDropEffects GetDropEffect(int nRow, IDataObject data) {
			// Dragged objects must carry ObjectDragInfo. Linking is offered while at least one
			// dragged object is not yet attached, and refused once all are.
			if (!((ObjectDragInfo)data.GetData(typeof(ObjectDragInfo))).Objects.All(libObject => mObjects.ContainsKey(libObject.idObject)))
				return DragDropEffects.Link;
			return DragDropEffects.None;
		}
		/// <summary>
		/// Any subwork makes a branch bar. A non-zero period index shown in its own kind draws as
		/// in progress. Remaining actual periods are regular and planned ones are future.
		/// </summary>
		public BarAppearance	GetBarAppearance(int nPeriod, EPeriods owner, EPeriods forDisplay) {
			if (Subworks.Any())
				return BarAppearance.Branch;
			if (nPeriod != 0 && owner == forDisplay)
				return BarAppearance.Inprogress;
			if (owner == EPeriods.Actual)
				return BarAppearance.Regular;
			return BarAppearance.Future;
		}
		private T BranchOrLeaf<T>(T branch, T leaf) {
			return Subworks.Any()? branch: leaf; 
			}
			public		Icon					Icon		{ get { return BranchOrLeaf(sFolderIcon, sLeafIcon); } }
		public IEnumerable<TaskLink>			Predecessors	{ get { return mPredecessors; } }
		public IEnumerable<TaskLink>			Successors		{ get { return mSuccessors; } }
		/// <summary>
		/// Only resources whose id matches a user currently in the access control model are
		/// reported; others stay stored but hidden.
		/// </summary>
		public IEnumerable<ResourceAssigned>	ItemResources	{ get { return mItemResources.Values.Where(res => Global.AccessControlModel.Users.SingleOrDefault(u => res.Id == u.Id) != null).Select( res => new ResourceAssigned { Work = this, Resource = res}); } }
		public void AddResource(IAccessSubject res) {
			// Keyed by the resource id, so adding the same id twice throws.
			mItemResources.Add(res.Id, res);
			}
			public void RemoveResource(IAccessSubject res) {
			// First throws if the resource is not assigned.
			int	resId = mItemResources.Values.First(r => r == res).Id;
			mItemResources.Remove(resId);
			}
			public bool AllowEdit(EditableFields fields) {
			// names always may be edited
			// a folder does not have editable period, but may have successors
			// a work item may edit both
			return BranchOrLeaf(((fields & EditableFields.Names) == EditableFields.Names || (fields & EditableFields.Predecessors) == EditableFields.Predecessors), true);
		}
		public bool CanMoveDownLevel(WorkMgmtModel model)	{ return model.CanMoveWorkDownLevel(this); }
		public bool CanMoveDownToPeriod(WorkMgmtModel model) { return model.CanMoveWorkDownToPeriod(this); }

		/// <summary>
		/// The getPeriods selector is not used; the model performs the move.
		/// </summary>
		public Option<IWorkItem> MoveUpLevel(WorkMgmtModel model, Func<IWorkItem, IPeriodsCollection> getPeriods)
		{
			Option<IWorkItem> moved = model.MoveWorkUpLevel(this);
			return moved;
		}

		public Option<IWorkItem> MoveDownLevel(WorkMgmtModel model)
		{
			Option<IWorkItem> moved = model.MoveItemDownLevel(this);
			return moved;
		}
		public Option<IWorkItem> MoveDownToPeriod(WorkMgmtModel model, Func<IWorkItem, IPeriodsCollection> getPeriods) { throw new NotImplementedException(); }
		#endregion
		#region nested types
		/// <summary>
		/// Exposes the actual or planned periods of a work. When any subitem has periods of the
		/// same kind, it yields one derived period that spans them. Otherwise it yields the work's
		/// own periods. Add and Remove change only the work's own periods, so those changes stay
		/// hidden while a derived span exists.
		/// </summary>
		public class PeriodsCollection : IPeriodsCollection {
			private readonly Work								mOwningWork;
			private readonly Func<IWorkItem, IPeriodsCollection>	mGetPeriods;
			private readonly Dependency.Dependent<List<Period>>	mDependentPeriods;
			private readonly Dependency.Dependent<IWorkItem[]>	mSubitemsHavingPeriods;
			private readonly IndependentList<Period>			mIndependentPeriods = new IndependentList<Period>();

			private IWorkItem[] subitemsHavingPeriods { get { return mSubitemsHavingPeriods.Value; } }

			public PeriodsCollection(Work owningWork, Func<IWorkItem, IPeriodsCollection> getPeriods) {
				mOwningWork = owningWork;
				mGetPeriods = getPeriods;
				mDependentPeriods = new Dependency.Dependent<List<Period>>(() => makePeriods(item => getPeriods(item)));
				mSubitemsHavingPeriods = new Dependency.Dependent<IWorkItem[]>(calcSubitemsHavingPeriods);
			}
			public void Add(Period period) {
				mIndependentPeriods.Add(period);
				}
			public void Remove(Period period) {
				mIndependentPeriods.Remove(period);
				}
			/// <summary>
			/// When the work has its own periods, the given period is looked up among them and the
			/// model changes its dates. With none, the model creates a new period for this
			/// collection.
			/// </summary>
			public void SetDates(WorkMgmtModel model, Period period, DateTime start, DateTime end) {
				if (mIndependentPeriods.Any()) {
					mIndependentPeriods[mIndependentPeriods.IndexOf(period)] = period;
					model.ChangePeriod( period, start, end);
				} else {
					model.CreatePeriod(mOwningWork, this, start, end);
				}
				}
			public IEnumerator<Period>	GetEnumerator() {
				// The choice is made on every enumeration, so adding the first subitem with
				// periods switches a work from its own periods to the derived span.
				return subitemsHavingPeriods.Any() ? mDependentPeriods.Value.GetEnumerator(): mIndependentPeriods.GetEnumerator();
				}
			IEnumerator IEnumerable.GetEnumerator() {
				return GetEnumerator();
				}
			private IWorkItem[] calcSubitemsHavingPeriods() {
				// Keeps only the subitems whose collection of the same kind is not empty; subitems
				// without periods do not affect the span.
				return mOwningWork.Subitems.Where(item => mGetPeriods(item).Any()).ToArray();
				}
			private List<Period> makePeriods(Func<IWorkItem, IPeriodsCollection> getPeriods) {
				// The span runs from the earliest start to the latest end over those subitems.
				// Children spanning day 1–5 and day 3–10 give one period from day 1 to day 10.
				if (subitemsHavingPeriods.Any()) {
					return new Period( mOwningWork.mOwnerModel, mOwningWork, 
										subitemsHavingPeriods.Min(item => getPeriods(item).Min(p => p.Start)), 
										subitemsHavingPeriods.Max(item => getPeriods(item).Max(p => p.End)),
										getPeriods)
										.ToEnumerable()
										.ToList();
				}
				return Empty<Period>.Seq.ToList();
			}
		}
		#endregion	
	}
}
