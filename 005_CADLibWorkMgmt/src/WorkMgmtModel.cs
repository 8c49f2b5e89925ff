/*
 * Keeps the in-memory work breakdown of a project in step with an IStorage backend. Most mutators
 * first hand the storage a fact object (item renamed, period created, tasks linked, holiday set)
 * and change the Work tree, periods, links, attached objects or calendar only when that call
 * returns true. mRoots is a root Work whose Subitems are the top-level items. The parent map and
 * the text-filtered view are Dependent values built from that tree by makeParents and
 * makeFilteredItems. Readers touch mSentry with OnGet and writers call OnSet on it. Load fills the
 * tree and Clear empties it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FLib;
using System.Runtime.CompilerServices;
using Dependency;
using DependencyCollections;
using LightweightDataAccess;

using NAlgorithms;
using NExtensions;
using CSharp = Microsoft.CSharp;
using CADLibControls;
using CADLibWorkMgmt.Facts;


namespace CADLibWorkMgmt
{
	public class WorkMgmtModel
	{
		/// <summary>
		/// Set true by Load, even when the storage is closed and nothing was read, and false by
		/// Clear. Read through IsLoaded.
		/// </summary>
		private bool mLoaded;

		private IStorage mStorage;

		#region Model data

		/// <summary>
		/// Root Work whose Subitems are the top-level items. getParentWork returns it for any item
		/// that has no entry in mParents.
		/// </summary>
		private Work mRoots;

		/// <summary>
		/// Child-to-parent map built by makeParents. Top-level items have no entry, which is how
		/// GetParent tells them apart.
		/// </summary>
		private readonly Dependent<Dictionary<IWorkItem, IWorkItem>> mParents;

		private readonly IndependentModification mIndependentModification;
		private readonly DependentModification mDependentModification;

		/// <summary>
		/// Yields the item first, then each ancestor up to a top-level item. For C under B under A
		/// it yields C, B, A. Each step looks up the parent map twice.
		/// </summary>
		public IEnumerable<IWorkItem> ReversedPath(IWorkItem item)
		{
			while (true)
			{
				yield return item;
				if (!GetParent(item).HasValue)
				{
					break;
				}
				else
				{
					item = GetParent(item).ValueOrError();
				}
			}
		}
		
		#endregion

		/// <summary>
		/// Change signal shared by the whole model. Writers call OnSet, and readers such as Roots,
		/// IsLoaded and CanMove* call OnGet.
		/// </summary>
		private readonly Independent mSentry = new Independent();
		/// <summary>
		/// Replaced as a whole by Load. The holiday and weekend methods change it in place.
		/// </summary>
		private WorkCalendar mWorkCalendar = new WorkCalendar();


		public DependencyCollections.IndependentList<Project> Projects = new DependencyCollections.IndependentList<Project>("WorkMgmtModel.Projects");
		
		/// <summary>
		/// When it holds an item, Roots returns only that item, whatever the text filter says.
		/// </summary>
		private readonly Independent<Option<IWorkItem>> mFilter = new Independent<Option<IWorkItem>>(FLib.None<IWorkItem>.Value);
		/// <summary>
		/// Stored lowercased by the TextFilter setter, so makeFilteredItems can compare it with
		/// lowercased names.
		/// </summary>
		private readonly Independent<Option<string>> mTextFilter = new Independent<Option<string>>(FLib.None<string>.Value);

		public Stack<TaskLink> LinkStack = new Stack<TaskLink>();

		private readonly Dependent<FilteredItems> mFilteredItems;
		
		/// <summary>
		/// Set by every access-control reload. CheckReload reads it, tying the caller to those
		/// reloads.
		/// </summary>
		readonly Independent reload = new Independent();
		
		/// <summary>
		/// Roots holds the distinct top-level ancestors of the items that match. Items holds those
		/// matches together with every ancestor on their paths.
		/// </summary>
		private class FilteredItems
		{
			public List<IWorkItem> Roots = new List<IWorkItem>();
			public HashSet<IWorkItem> Items = new HashSet<IWorkItem>();
		}
		
		/// <summary>
		/// Node of a depth-first walk that keeps the walk parent of each work item.
		/// makeFilteredItems treats Path.Last() as the top-level item.
		/// </summary>
		private class Item
		{
			public Item Parent;
			public IWorkItem WorkItem;

			public IEnumerable<IWorkItem> Path
			{
				get
				{
					return
						from item in NAlgorithms.TreeGraph.GetReversedPath(this, item => FLib.Option.ToOption(item.Parent, FLib.Option.IsNotNull))
						select item.WorkItem;
				}
			}
		}

		/// <summary>
		/// mIndependentModification must exist before mDependentModification, which receives it as
		/// an argument. The Dependent values get only their factory methods here.
		/// </summary>
		public WorkMgmtModel(IStorage storage)
		{
			mStorage = storage;
			mRoots = new Work(this);
			mParents = new Dependent<Dictionary<IWorkItem, IWorkItem>>(makeParents);
			mIndependentModification = new IndependentModification(this);
			mDependentModification = new DependentModification(mIndependentModification);
			mFilteredItems = new Dependent<FilteredItems>(makeFilteredItems);

			// Each reload of the global access-control model signals reload. CheckReload lets a
			// reader depend on that.
			Global.AccessControlModel.Reloaded += () => reload.OnSet();

		}

		public void CheckReload()
		{
			reload.OnGet();
		}

		public IStorage Storage { get { return mStorage; } }

		/// <summary>
		/// Also disposes the root Work. Load calls this method and afterwards assigns new Subitems
		/// to the same mRoots.
		/// </summary>
		public void Clear()
		{
			mSentry.OnSet();

			Filter = FLib.None<IWorkItem>.Value;
			mLoaded = false;
			mRoots.Dispose();
		}

		readonly IndependentList<CustomAttribute> customAttributes = new IndependentList<CustomAttribute>();
		public IEnumerable<CustomAttribute> CustomAttributes()
		{
			return customAttributes;
		}

		/// <summary>
		/// The storage creates the attribute and returns it with its id. It is appended to the
		/// local list, and that id is returned.
		/// </summary>
		public int AddCustomAttribute(Project workProject, string sysName, eCustomAttributeDataType dataType, string caption)
		{
			var newAttr = mStorage.AddCustomAttribute(workProject.idProject, sysName, dataType, caption);
			customAttributes.Add(newAttr);
			return newAttr.idAttr.Value;
		}

		public void AddCustomAttribute(string sysName, eCustomAttributeDataType dataType, string caption)
		{
			// The attribute is created in the project currently selected in the work-project view
			// model.
			var workProjectModel = CymeVia.Main.GetViewModel<ViewModels.vmWorkProject>(true);
			var newAttr = mStorage.AddCustomAttribute(workProjectModel.CurrentProject.FirstOrError.idProject, sysName, dataType, caption);
			customAttributes.Add(newAttr);
		}

		public void UpdateCustomAttribute(idCustomAttribute id, string sysName, string caption)
		{
#pragma warning disable 219 // https://bugzilla.xamarin.com/show_bug.cgi?id=32307
			var workProjectModel = CymeVia.Main.GetViewModel<ViewModels.vmWorkProject>(true);
#pragma warning restore 219
			mStorage.UpdateCustomAttribute(id, sysName, caption);
			// The storage is updated first, then the local attribute is changed in place. Single
			// throws unless exactly one attribute has this id.
			CustomAttribute updatedAttr = customAttributes.Single(a => a.idAttr == id);
			updatedAttr.SysName = sysName;
			updatedAttr.Caption = caption;
		}

		public void DeleteCustomAttribute(idCustomAttribute id)
		{
#pragma warning disable 219 // https://bugzilla.xamarin.com/show_bug.cgi?id=32307
			var workProjectModel = CymeVia.Main.GetViewModel<ViewModels.vmWorkProject>(true);
#pragma warning restore 219

			mStorage.DeleteCustomAttribute(id);
			// Matches by comparing idAttr.Value with the id cast to int.
			customAttributes.Remove(customAttributes.Single(a => a.idAttr.Value == (int)id));
		}

		/// <summary>
		/// Only the sign of move matters. The local list swaps the attribute with one neighbour.
		/// With the attribute at index 3, a move of -1 swaps indexes 2 and 3, and a move of 0
		/// leaves the list as it is. The index is taken before the storage call, and the storage
		/// result is not checked.
		/// </summary>
		public void MoveCustomAttribute(idCustomAttribute id, int move)
		{
			int ind = customAttributes.IndexOf(customAttributes.Single(a => a.idAttr == id));

			mStorage.MoveCustomAttribute(id, move);
			if (move < 0)
			{
				customAttributes.Swap(ind - 1, ind);
			}
			else if (move > 0)
			{
				customAttributes.Swap(ind, ind + 1);
			}
		}

		public IndependentModification IndependentModification { get { return mIndependentModification; } }

		public DependentModification DependentModification { get { return mDependentModification; } }

		/// <summary>
		/// Returns None for top-level items and for items not in the tree.
		/// </summary>
		public Option<IWorkItem> GetParent(IWorkItem item)
		{
			IWorkItem parent;
			if (mParents.Value.TryGetValue(item, out parent))
			{
				return parent.ToOption();
			}

			return FLib.None<IWorkItem>.Value;
		}

		/// <summary>
		/// Casts the parent to Work. Items without a parent map to mRoots, so callers always get a
		/// container to insert into or remove from.
		/// </summary>
		private Work getParentWork(IWorkItem item)
		{
			IWorkItem parent;

			if (mParents.Value.TryGetValue(item, out parent))
			{
				return (Work)parent;
			}
			else
			{
				return mRoots;
			}
		}

		/// <summary>
		/// Both ends are inclusive.
		/// </summary>
		static bool contains(Tuple<DateTime, DateTime> p, DateTime d)
		{
			return p.Item1 <= d && d <= p.Item2;
		}

		/// <summary>
		/// Closed intervals overlap if either holds an endpoint of the other. Ranges from 1 to 5
		/// and from 5 to 9 intersect on 5; ranges from 1 to 3 and from 4 to 6 do not.
		/// </summary>
		static bool intersection(Tuple<DateTime, DateTime> p, Tuple<DateTime, DateTime> q)
		{
			return contains(p, q.Item1) || contains(p, q.Item2) || contains(q, p.Item1) || contains(q, p.Item2);
		}

		/// <summary>
		/// Compares calendar days only. 23:00 on one day minus 01:00 on the day before gives
		/// exactly one day, not 22 hours.
		/// </summary>
		public static TimeSpan Subtract(DateTime a, DateTime b)
		{
			return a.Date - b.Date;
		}

		/// <summary>
		/// nCorrection is added to the whole-day difference. If a is three days after b and the
		/// correction is 1, the result is 4.
		/// </summary>
		public static int DaysDiff(DateTime a, DateTime b, int nCorrection)
		{
			return (int)Subtract(a, b).TotalDays + nCorrection;
		}

		/// <summary>
		/// Actual periods come first, then planned ones.
		/// </summary>
		internal static IEnumerable<IPeriod> AllPeriods(IWorkItem item)
		{
			return item.ActualPeriods.Concat(item.PlannedPeriods);
		}

		/// <summary>
		/// Actual periods are checked first. A period found in neither collection raises
		/// ArgumentException.
		/// </summary>
		internal static IPeriodsCollection GetContainerOf(IWorkItem item, IPeriod period)
		{
			if (item.ActualPeriods.Contains(period))
			{
				return item.ActualPeriods;
			}
			else if (item.PlannedPeriods.Contains(period))
			{
				return item.PlannedPeriods;
			}
			else
			{
				throw new ArgumentException("period does not belong to item");
			}
		}

		public bool AllowEdit { get { return mStorage.IsOpen; } }

		/// <summary>
		/// Earliest start and latest end over the periods that getPeriods picks. Only the items
		/// returned by Roots are scanned, so the current filters and the top level decide the
		/// range.
		/// </summary>
		public Tuple<DateTime, DateTime> DateRange(Func<IWorkItem, IEnumerable<IPeriod>> getPeriods)
		{
			var start = getBoundingDate(p => p.Start, getPeriods, ss => ss.Min);
			var end = getBoundingDate(p => p.End, getPeriods, ss => ss.Max);
			return Tuple.Create(start, end);
		}

		/// <summary>
		/// aggregate picks Min or Max of the collected dates.
		/// </summary>
		private DateTime getBoundingDate(Func<IPeriod, DateTime> getDate, Func<IWorkItem, IEnumerable<IPeriod>> getPeriods, Func<IEnumerable<DateTime>, Func<DateTime>> aggregate)
		{
			mSentry.OnGet();
			return Period.GetBoundingDate(this.Roots.SelectMany(getPeriods), getDate, aggregate);
		}

		/// <summary>
		/// The walk goes down only through items whose Operations include AttachObjects. An item is
		/// kept if its Objects holds every id. An empty id list returns nothing; without that
		/// check, All would match every item.
		/// </summary>
		public IEnumerable<IWorkItem> CommonWorksOfObjects(IEnumerable<int> objectIds)
		{
			mSentry.OnGet();
			if (objectIds.Any())
			{
				return (
					from root in mRoots.Subitems
					from item in NAlgorithms.TreeGraph.DepthFirst(
						root,
						item => (item.Operations & EWorkItemOperations.AttachObjects) != 0 ? item.Subitems : FLib.Empty<IWorkItem>.Seq,
						(item, _) => item)
					where objectIds.All(objId => item.Objects.ContainsKey(objId))
					select item).ToList();
			}
			else
			{
				return FLib.Empty<IWorkItem>.Seq;
			}
		}

		/// <summary>
		/// Updates the code of a work item.
		/// </summary>
		/// <param name="itemCode">The new item code.</param>
		public void UpdateItem(ItemCode itemCode)
		{
			// Only Work items go to the storage. Any other item leaves success false, and nothing
			// changes.
			bool success = false;
			if (itemCode.Item is Work)
			{
				success = mStorage.UpdateWork(itemCode);
			}

			if (success)
			{
				mSentry.OnSet();

				{
					itemCode.Item.Code = itemCode.Code;
				}
			}
		}

		/// <summary>
		/// Updates the name of a work item.
		/// </summary>
		/// <param name="itemName">The new item name.</param>
		public void UpdateItem(ItemName itemName)
		{
			bool success = false;
			if (itemName.Item is Work)
			{
				success = mStorage.UpdateWork(itemName);
			}

			if (success)
			{
				mSentry.OnSet();

				itemName.Item.Name = itemName.Name;
			}
		}

		/// <summary>
		/// Updates the percent complete of a work.
		/// </summary>
		/// <param name="percentComplete">The percent complete change.</param>
		public void UpdatePercentComplete(PercentCompleteChanged percentComplete)
		{
			// The new percentage is applied only after the storage accepts the change.
			if (mStorage.UpdateWork(percentComplete))
			{
				mSentry.OnSet();

				percentComplete.Work.PercentComplete = percentComplete.NewValue;
			}
		}
		/// <summary>
		/// Stores a text custom value of a work.
		/// </summary>

		public void UpdateCustomValue(int work, int idAttr, object value)
		{
			// Always stores the value as Text. Neither the in-memory item nor mSentry is touched.
			mStorage.UpdateCustomValue(work, idAttr, eCustomAttributeDataType.Text, value);
		}
		/// <summary>
		/// Updates a custom attribute value of a work item.
		/// </summary>


		public void UpdateCustomValue(IWorkItem work, idCustomAttribute idAttr, int valueIndex, object value)
		{
			// The data type comes from the local attribute list. Single throws unless exactly one
			// attribute has this id.
			var customAttribute = customAttributes.Where(a => a.idAttr == idAttr).Single();
			if (mStorage.UpdateCustomValue(work, idAttr, customAttribute.DataType, value))
			{
				mSentry.OnSet();

				work.SetCustomAttributeValue(valueIndex, value);
			}
		}


		/// <summary>
		/// Returns the resources assigned to a work item.
		/// </summary>

		public IEnumerable<CADLibWorkMgmt.Facts.ResourceAssigned> GetWorkResources(IWorkItem work)
		{
			return work.ItemResources;
		}
		/// <summary>
		/// Adds and removes resources of work items.
		/// </summary>

		public void UpdateResources(System.Collections.Generic.IEnumerable<CADLibWorkMgmt.Facts.ResourceAdded> added, System.Collections.Generic.IEnumerable<CADLibWorkMgmt.Facts.ResourceRemoved> removed)
		{
			// Once the storage accepts the change, removals are applied to the works before
			// additions.
			if (mStorage.UpdateResources(added, removed))
			{
				mSentry.OnSet();
				removed.Iter(res =>
				{
					res.Work.RemoveResource(res.Resource);
				});
				added.Iter(res =>
				{
					res.Work.AddResource(res.Resource);
				});
			}
		}
		#region Links and lags

		/// <summary>
		/// First planned period start. The item must have at least one planned period, or First
		/// throws.
		/// </summary>
		static DateTime start(IWorkItem item)
		{
			return item.PlannedPeriods.First().Start;
		}

		/// <summary>
		/// Last planned period end. Needs a non-empty PlannedPeriods, like start.
		/// </summary>
		static DateTime end(IWorkItem item)
		{
			return item.PlannedPeriods.Last().End;
		}

		/// <summary>
		/// For each link, counts working days between the successor and predecessor dates that the
		/// link's endpoints pick through Rules.Date. ToList fixes the results so they are computed
		/// once.
		/// </summary>
		private IEnumerable<AutoLag> CalcLags(IEnumerable<TaskLink> predecessors, int nOffset)
		{
			return predecessors.Select(pred => new AutoLag(pred, mWorkCalendar.WorkingDaysDiff(
						pred,
						Rules.Date[pred.SuccessorEndpoint](pred.Successor),
						Rules.Date[pred.PredecessorEndpoint](pred.Predecessor),
						WorkCalendar.IsCurrentHoliday), nOffset)).ToList();
		}

		internal static bool AnyLagSpecified(IEnumerable<TaskLink> links)
		{
			return links.Any(link => link.RequestedLag != 0);
		}

		/// <summary>
		/// Predecessors without planned periods are ignored. The result is true if none remain, or
		/// if the successor of the first remaining link has no planned periods. Otherwise the links
		/// are valid when no lag was requested or all computed offsets are equal. Offsets 2 and 2
		/// pass; 2 and 3 fail once any link requests a lag.
		/// </summary>
		public bool ValidateAddedPredecessors(IEnumerable<TaskLink> addedPredecessors)
		{
			var predecessors = addedPredecessors.Where(link => link.Predecessor.PlannedPeriods.Any());
			if (!predecessors.Any())
			{
				return true;
			}
			if (!predecessors.First().Successor.PlannedPeriods.Any())
			{
				return true;
			}

			var lags = CalcLags(predecessors, 0).ToList();
			var offsets = lags.Select(d => d.Offset).ToList();
			return
				!AnyLagSpecified(predecessors) ||
				offsets.All(off => off == (offsets).First());
		}

		/// <summary>
		/// Latest of the successor's own date and, for links ending at succEndpoint, the
		/// predecessor's start or end plus Lag. Successor date day 10 and predecessor end day 8
		/// with lag 3 give day 11.
		/// </summary>
		private static DateTime max(IEnumerable<TaskLink> links, Endpoint succEndpoint, Func<IWorkItem, DateTime> getSuccDate)
		{
			var succ = links.First().Successor;
			return Enumerable.Concat(getSuccDate(succ).ToEnumerable(), links.Where(link => link.SuccessorEndpoint == succEndpoint)
				.Select(link =>
					(link.PredecessorEndpoint == Endpoint.Start ? start(link.Predecessor) : end(link.Predecessor)).AddDays(link.Lag))).Max();
		}

		/// <summary>
		/// Aggregate throws on an empty sequence. On equal starts the later element in the sequence
		/// wins.
		/// </summary>
		private static Period earliestPeriod(IEnumerable<Period> periods)
		{
			return periods.Aggregate((Period p, Period q) => p.Start < q.Start ? p : q);
		}

		/// <summary>
		/// On equal ends the later element in the sequence wins, as in earliestPeriod.
		/// </summary>
		private static Period latestPeriod(IEnumerable<Period> periods)
		{
			return periods.Aggregate((Period p, Period q) => p.End > q.End ? p : q);
		}

		static Period earliestPlannedPeriod(IWorkItem item)
		{
			return earliestPeriod(item.PlannedPeriods);
		}

		static Period latestPlannedPeriod(IWorkItem item)
		{
			return latestPeriod(item.PlannedPeriods);
		}

		#endregion
		/// <summary>
		/// The new period starts one month after the latest end in the collection, or one month
		/// from now if the collection is empty, and lasts one month.
		/// </summary>
		public IPeriod CreatePeriod(IWorkItem item, IPeriodsCollection periods)
		{
			var itm = (Work)item;
			DateTime maxPeriodDate = periods.Any() ? periods.Max(p => p.End) : DateTime.Now;
			DateTime start = maxPeriodDate.AddMonths(1);
			DateTime end = start.AddMonths(1);

			return CreatePeriod(item, periods, start, end);
		}

		/// <summary>
		/// Returns null when the storage refuses the period.
		/// </summary>
		public IPeriod CreatePeriod(IWorkItem item, IPeriodsCollection periods, DateTime start, DateTime end)
		{
			var itm = (Work)item;

			var newPeriod = new Period(this, itm, start, end, owner => periods);
			if (CreatePeriod(newPeriod))
			{
				return newPeriod;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The period is added to the collection that its creation fact gives for its parent, and
		/// only after the storage accepts it.
		/// </summary>
		public bool CreatePeriod(Period newPeriod)
		{
			if (mStorage.CreatePeriod(newPeriod.mCreationFact))
			{
				mSentry.OnSet();

				newPeriod.mCreationFact.GetPeriods(newPeriod.mCreationFact.Parent).Add(newPeriod);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Unlike most mutators, this one signals a change before the storage call. The Work
		/// changes only if the storage accepts.
		/// </summary>
		public void ChangePeriod(Period period, DateTime start, DateTime end)
		{
			mSentry.OnSet();

			var parentItem = period.Owner;
			var periods = GetContainerOf(parentItem, period);
			if (mStorage.UpdatePeriod(new PeriodChanged(parentItem, periods, period, start, end)))
				{
					((Work)period.Owner).SetPeriod(period, start, end);
				}
		}

		/// <summary>
		/// The container is looked up once for the fact and again for the removal.
		/// </summary>
		public void DeletePeriod(Period period)
		{
			var parent = (Work)period.Owner;

			var periods = GetContainerOf(parent, period);

			if (mStorage.DeletePeriod(new PeriodDeleted
			{
				Owner = parent,
				Periods = periods,
				Period = period
			}))
			{
				mSentry.OnSet();

				GetContainerOf(parent, period).Remove(period);
			}
		}

		/// <summary>
		/// Only objects not yet attached are sent. Once the storage accepts, one query fetches each
		/// new object's SYS_CATEGORY_GROUP parameter through two table parameters. Objects without
		/// that value get a null SysCategoryGroup.
		/// </summary>
		public void AttachObjects(Work work, IEnumerable<CADLibKernel.CLibObjectInfo> libObjects)
		{
			mSentry.OnSet();

			var newObjects = libObjects.Where(libObject => !work.Objects.ContainsKey(libObject.idObject));

			if (mStorage.AttachObjects(new ObjectsAttached
			{
				Work = work,
				ObjectIds = new ReadOnlyCollection<int>(newObjects.Select(libObject => libObject.idObject).ToList()
				)
			}))
			{
				var sysCatyGroup = new Dictionary<int, string>();
				mStorage.WithConnection(conn =>
					conn.WithTableParams(() =>
					{
						using (var rows = conn.SP<Tuple<int, string>>(
								row => new Tuple<int, string>(row.idObject, row.Value_STR),
								DataExtensions.DefaultTimeout).spGetObjectsParameters(
								objectsTableName: "#Objects",
								idObjectColumnName: "idObject"))
						{
							sysCatyGroup = ((IEnumerable<Tuple<int, string>>)rows).ToDictionary(row => row.Item1, row => row.Item2);
						}
					},
						new LightweightDataAccess.TableParam("ParamDefs", new string[] { "ParamName nvarchar(255) not null" },
							new LightweightDataAccess.StringSeqDataReader(new string[] { "SYS_CATEGORY_GROUP" }), true),
						new LightweightDataAccess.TableParam("Objects", new string[] { "idObject int not null " },
							new LightweightDataAccess.IntSeqDataReader(newObjects.Select(obj => obj.idObject)), true)));
				foreach (var newObject in newObjects)
				{
					work.Objects.Add(newObject.idObject, new LinkedObjectInfo
					{
						Id = newObject.idObject,
						Name = newObject.Name,
						SysCategoryGroup = sysCatyGroup.TryGet(newObject.idObject).ValueOr(null)
					});
				}
			}
		}

		/// <summary>
		/// Runs from the last index down, because each successful DetachObject removes the entry at
		/// the current index.
		/// </summary>
		public void ClearObjects(Work work)
		{
			for (int i = work.Objects.Count() - 1; i >= 0; --i)
			{
				DetachObject(work, work.Objects.ElementAt(i).Key);
			}
		}
		

		/// <summary>
		/// The object is removed locally only if the storage accepts the detachment.
		/// </summary>
		public void DetachObject(Work work, int idObject)
		{
			mSentry.OnSet();

			if (mStorage.DetachObject(new ObjectDetached { Work = work, ObjectId = idObject }))
			{
				work.Objects.Remove(idObject);
			}
		}

		/// <summary>
		/// newId is passed by ref, so the storage can set the id that the new Project gets.
		/// </summary>
		public Project CreateProject(FLib.Str caption)
		{
			var newId = new idProject(1);
			if (mStorage.CreateProject(caption, ref newId))
			{
				mSentry.OnSet();
				var newProject = new Project(newId, caption);
				Projects.Add(newProject);
				return newProject;
			}
			else
			{
				return null;
			}
		}

		public bool RenameProject(Project project, FLib.Str newCaption)
		{
			if (mStorage.RenameProject(project.idProject, newCaption))
			{
				mSentry.OnSet();
				project.Caption.Value = newCaption;
				return true;
			}
			else
			{
				return false;
			}
		}

		public bool DeleteProject(Project project)
		{
			if (mStorage.DeleteProject(project.idProject))
			{
				mSentry.OnSet();
				Projects.Remove(project);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// workcount is the total number of items plus one. Three top-level items with four
		/// children in all give 8. Code and name stay empty when bGenerateName is false.
		/// </summary>
		public object InsertWork(Either<Project, IWorkItem> parentWork, Option<IWorkItem> insertBefore, bool bGenerateName)
		{
			mSentry.OnSet();

			int workcount = mParents.Value.Count + mRoots.Subitems.Count() + 1;
			return InsertWork(parentWork, insertBefore,  bGenerateName ? Common.Lang.Get("NOV0", "Нов{0}").With(workcount) : "", bGenerateName ? "Новая {0}".With(workcount) : "");
			
		}

		/// <summary>
		/// The default date is the next working day after today. Under a work, planned and actual
		/// dates start at the end of that work's first period of each kind. Planned start and
		/// finish are both set to the same date.
		/// </summary>
		public object InsertWork(Either<Project, IWorkItem> parentWork, Option<IWorkItem> insertBefore, string strCode, string strName)
		{
			mSentry.OnSet();
			var i = mParents.Value.Count;
			DateTime end = WorkCalendar.NextWorkingDay(DateTime.Now.Date);

			var start = parentWork.Select(prj => end, w => w.PlannedPeriods.Any() ? w.PlannedPeriods.First().End : end);
			var actualStart = parentWork.Select(prj => end, w => w.ActualPeriods.Any() ? w.ActualPeriods.First().End : end);

			var newWork = new Work(this, parentWork, strCode, strName, 0, start, start, actualStart, actualStart, null);
			if (mStorage.CreateWork(newWork.mCreationFact, insertBefore, start, actualStart))
			{
				// Under a project, the work goes among the top-level items, before insertBefore or
				// at the end. Under a work, it goes into that work.
				parentWork.Do(
					prj =>
					{
						insertBefore.Do(
							before =>
							{
								mRoots.InsertItemBefore(newWork, before.ToOption());
							}, () =>
							{
								mRoots.AddItem(newWork);
							});
					},
					work =>
					{ ((Work)work).InsertItemBefore(newWork, insertBefore); }
						);
				return newWork;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The storage result is not examined, so the method always returns true, and the in-memory
		/// tree is not changed.
		/// </summary>
		public bool CreateWork(Project prj, out int workId, int workPrntId, string work, int seqId, DateTime start, DateTime finish, string code = "Code")
		{
			mStorage.CreateWorkBD(prj, out workId, workPrntId, work, seqId, start, finish, code);

			return true;
		}
		public bool CreateWrkDeapend(int idPredecessor, int predDate, int idSuccessor, int succDate)
		{
			mStorage.DbCreateWrkDeapend(idPredecessor, predDate, idSuccessor, succDate);

			return true;
		}
		/// <summary>
		/// One deletion fact is sent for the work and for each of its subworks, ordered by
		/// TopologicalSort over Subworks. Local removal happens only if the storage accepts them.
		/// </summary>
		public void DeleteWork(Work work)
		{
			if (mStorage.DeleteWorks(((Work)work).ToEnumerable().TopologicalSort(w => w.Subworks).Select(w => new ItemDeleted<Work>(w)).ToList()))
			{
				mSentry.OnSet();
				GetParent(work).Do(parent =>
				{
					((Work)parent).RemoveItem(work);
				},
				() =>
				{
					mRoots.RemoveItem(work);
				});
				deleteWork(work);
			}
		}

		private void deleteWork(Work work)
		{
			// The storage drops a deleted work's links with it; the linked works drop them too.
			work.Predecessors.ToList().Iter(link => ((Work)link.Predecessor).mSuccessors.RemoveAll(l => l.Successor == work));
			work.Successors.ToList().Iter(link => ((Work)link.Successor).mPredecessors.RemoveAll(l => l.Predecessor == work));
			work.Subworks.Iter(deleteWork);
		}

		/// <summary>
		/// Removals come before additions. A removal drops every link held by the predecessor to
		/// that successor, and every link held by the successor from that predecessor, matched by
		/// reference.
		/// </summary>
		public void LinkUnlinkTasks(IEnumerable<TaskLink> added, IEnumerable<TaskUnlink> removed)
		{
			mSentry.OnSet();
			if (mStorage.LinkUnlinkTasks(added, removed))
			{
				CollectionExtensions.Iter(removed.ToList(), rem =>
				{
					((Work)((TaskLink)rem.TaskLink).Predecessor).mSuccessors.RemoveAll(l => (object)l.Successor == (object)rem.TaskLink.Successor);
					((Work)((TaskLink)rem.TaskLink).Successor).mPredecessors.RemoveAll(l => (object)l.Predecessor == (object)rem.TaskLink.Predecessor);
				});
				CollectionExtensions.Iter(added.ToList(), add =>
				{
					((Work)((TaskLink)add).Predecessor).mSuccessors.Add(add as TaskLink);
					((Work)((TaskLink)add).Successor).mPredecessors.Add(add as TaskLink);
				});
			}
		}

		/// <summary>
		/// The item filter wins and yields just that item. Without it, an active text filter yields
		/// the filtered roots. Otherwise all top-level items are returned.
		/// </summary>
		public IEnumerable<IWorkItem> Roots
		{
			get
			{
				mSentry.OnGet();

				return mFilter.Value.Select(
					item => item.ToEnumerable(),
					TextFilter.Select(txt => (IEnumerable<IWorkItem>)mFilteredItems.Value.Roots, mRoots.Subitems));
			}
		}

		/// <summary>
		/// With a text filter, children are kept only if they are in the filtered set, so ancestors
		/// of matches stay visible.
		/// </summary>
		public Func<IWorkItem, IEnumerable<IWorkItem>> Subitems
		{
			get
			{
				if (TextFilter.HasValue)
				{
					return item => item.Subitems.Where(mFilteredItems.Value.Items.Contains);
				}
				else
				{
					return item => item.Subitems;
				}
			}
		}

		public bool CanMoveItemUpLevel(IWorkItem item)
		{
			mSentry.OnGet();
			return GetParent(item).HasValue;
		}

		public bool CanMoveItemDownLevel(IWorkItem item)
		{
			mSentry.OnGet();
			return item.CanMoveDownLevel(this);
		}

		/// <summary>
		/// A work with no previous sibling has no item to move under, so the answer is false. After
		/// the move, every item on the previous sibling's path becomes an ancestor of the work. The
		/// move is refused if any predecessor or successor of the work or its descendants lies on
		/// that path.
		/// </summary>
		public bool CanMoveWorkDownLevel(Work work)
		{
			mSentry.OnGet();

			Work parentWork = getParentWork(work);

			if (!parentWork.Subitems.Any())
			{
				return false;
			}
			else if (parentWork.Subitems.First() == work)
			{
				return false;
			}
			else
			{
				FLib.Option<IWorkItem> workBeforeMoved = parentWork.GetItemBefore(work);

				var parentPathBeforeMoved = workBeforeMoved.SelectOrEmpty(fp => fp.GetReversedPath2(w => w.Parent.FirstOrDefault())).ToArray();

				var descendantsAndSelfPreds = work.DescendantsAndSelf<IWorkItem>(w => w.Subitems).SelectMany(w => w.Predecessors).Select(l => l.Predecessor).ToArray();

				if (parentPathBeforeMoved.Intersect(descendantsAndSelfPreds).Any())
				{
					return false;
				}

				var descendantsAndSelfSuccs = work.DescendantsAndSelf<IWorkItem>(w => w.Subitems).SelectMany(w => w.Successors).Select(l => l.Successor).ToArray();

				if (parentPathBeforeMoved.Intersect(descendantsAndSelfSuccs).Any())
				{
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// True only when the work has a previous sibling that is a Work and has no links in either
		/// direction.
		/// </summary>
		public bool CanMoveWorkDownToPeriod(Work work)
		{
			mSentry.OnGet();
			Work parentWork = getParentWork(work);

			if (parentWork.Subitems.First() != work)
			{
				FLib.Option<IWorkItem> workBefore = parentWork.GetItemBefore(work);

				if (workBefore.SelectOrFalse(item => item is Work))
				{
					return !work.Predecessors.Any() && !work.Successors.Any();
				}
			}
			return false;
		}

		/// <summary>
		/// The work becomes the sibling right after its former parent, and its later siblings
		/// become its children. With P holding A, B and C, moving B leaves A in P and puts C under
		/// B, and B goes after P. The fact is built from the tree before any change.
		/// </summary>
		public Option<IWorkItem> MoveWorkUpLevel(Work movedWork)
		{
			mSentry.OnSet();
			Work parentWork = getParentWork(movedWork);

			var fact = new WorkMovedUpLevel();
			fact.MovedWork = new ItemMoved<Work>(movedWork, parentWork.ToOption<IWorkItem>(), GetParent(parentWork));
			fact.ItemsMovedToMovedWork = new ReadOnlyCollection<ItemMoved<IWorkItem>>(parentWork.GetItemsAfter(movedWork).Select(it => new ItemMoved<IWorkItem>(it, parentWork.ToOption<IWorkItem>(), movedWork.ToOption<IWorkItem>())).ToList());

			if (mStorage.MoveWorkUpLevel(fact))
			{
				Work grandfatherWork = getParentWork(parentWork);

				// Copied to a list first because RemoveItem changes the parent's collection.
				var itemsToMove = parentWork.GetItemsAfter(movedWork).ToList();
				itemsToMove.Iter(parentWork.RemoveItem);
				itemsToMove.Iter(movedWork.AddItem);
				parentWork.RemoveItem(movedWork);
				grandfatherWork.InsertItemAfter(movedWork, parentWork.ToOption<IWorkItem>());
				return movedWork.ToOption<IWorkItem>();
			}
			else
			{
				return FLib.None<IWorkItem>.Value;
			}
		}

		/// <summary>
		/// The previous sibling becomes the new parent. It loses its first planned and actual
		/// periods and its percent complete. If that sibling is not a Work, nothing moves, but the
		/// item is still returned.
		/// </summary>
		public Option<IWorkItem> MoveItemDownLevel<T>(T item) where T : IWorkItem
		{
			mSentry.OnSet();

			Work parent = getParentWork(item);

			IWorkItem itemBefore = parent.GetItemBefore(item).ValueOrError();

			if (itemBefore is Work)
			{
				var movedItem = new ItemMoved<T>(item, GetParent(item), parent.GetItemBefore(item));
				if (mStorage.MoveItem(movedItem))
				{
					Option<IWorkItem> np = movedItem.NewParent;
					np.Do(
						p =>
						{
							if (p.PlannedPeriods.Any())
							{
								p.PlannedPeriods.Remove(p.PlannedPeriods.First());
							}
							if (p.ActualPeriods.Any())
							{
								p.ActualPeriods.Remove(p.ActualPeriods.First());
							}
							p.PercentComplete = null;
						});

					parent.RemoveItem(item);
					((Work)itemBefore).AddItem(item);
				}
				return item.ToOption<IWorkItem>();
			}

			return item.ToOption<IWorkItem>();
		}

		/// <summary>
		/// A one-time holiday is sent as a holiday whose start and end are both that date.
		/// </summary>
		public void SetOneTimeHoliday(DateTime date)
		{
			if (mStorage.SetHoliday(new Holiday(date.ToOption(), date.ToOption(), date.Month, date.Day)))
			{
				mWorkCalendar.SetOneYearHoliday(date, true);
			}
		}

		public void CancelOneTimeHoliday(DateTime date)
		{
			if (mStorage.CancelOneTimeHoliday(new CanceledRestday(new OneTimeRestday(date))))
			{
				mWorkCalendar.SetOneYearHoliday(date, false);
			}
		}

		public void SetHoliday(Option<DateTime> start, Option<DateTime> end, int month, int day)
		{
			if (mStorage.SetHoliday(new Holiday(start, end, month, day)))
			{
				setHoliday(start, end, month, day, true);
			}
		}

		public void CancelHoliday(Option<DateTime> start, Option<DateTime> end, int month, int day)
		{
			if (mStorage.CancelHoliday(new CanceledHoliday(new Holiday(start, end, month, day))))
			{
				setHoliday(start, end, month, day, false);
			}
		}

		/// <summary>
		/// Affected periods and their planned durations are captured before the calendar changes.
		/// Afterwards each period is recomputed with the same duration. When both bounds are given,
		/// none of the three calendar branches runs, but periods are still corrected.
		/// </summary>
		private void setHoliday(Option<DateTime> start, Option<DateTime> end, int month, int day, bool bSet)
		{
			Func<DateTime, bool> match = date => date.Month == month && date.Day == day;

			var affectedPeriods = getPeriodsAffectedByRestday(start, end, match).Select(Period => new { Period, Duration = Period.Duration(EPeriods.Planned) }).ToList();

			if (!start.HasValue && !end.HasValue)
			{
				mWorkCalendar.SetAllTimeYearlyHoliday(month, day, bSet);
			}
			else if (!start.HasValue)
			{
				mWorkCalendar.SetPastYearlyHoliday(end.ValueOrError(), bSet);
			}
			else if (!end.HasValue)
			{
				mWorkCalendar.SetFutureYearlyHoliday(start.ValueOrError(), bSet);
			}

			affectedPeriods.Iter(p => correctPeriodByRestday(p.Period, (int)p.Duration, match, bSet));
		}

		public void SetWeekend(Option<DateTime> start, Option<DateTime> end, DayOfWeek weekday)
		{
			if (mStorage.SetWeekend(new Weekend(start, end, weekday)))
			{
				setWeekend(start, end, weekday, true);
			}
		}

		public void CancelWeekend(Option<DateTime> start, Option<DateTime> end, DayOfWeek weekday)
		{
			if (mStorage.CancelWeekend(new CanceledWeekend(new Weekend(start, end, weekday))))
			{
				setWeekend(start, end, weekday, false);
			}
		}

		/// <summary>
		/// Unlike setHoliday, no periods are recomputed here. When both bounds are given, the
		/// calendar is not changed.
		/// </summary>
		private void setWeekend(Option<DateTime> start, Option<DateTime> end, DayOfWeek weekday, bool bSet)
		{

			mSentry.OnSet();

			if (!start.HasValue && !end.HasValue)
			{
				mWorkCalendar.SetAllTimeWeekend(weekday, bSet);
			}
			else if (!start.HasValue)
			{
				mWorkCalendar.SetPastWeekend(end.ValueOrError(), weekday, bSet);
			}
			else if (!end.HasValue)
			{
				mWorkCalendar.SetFutureWeekend(start.ValueOrError(), weekday, bSet);
			}
		}

		/// <summary>
		/// A missing bound is replaced by the matching end of DateRange over planned periods.
		/// </summary>
		private IEnumerable<Period> getPeriodsAffectedByRestday(Option<DateTime> start, Option<DateTime> end, Func<DateTime, bool> match)
		{
			Func<IWorkItem, IPeriodsCollection> getPeriods = item => item.PlannedPeriods;
			Tuple<DateTime, DateTime> dateRange = DateRange(getPeriods);
			if (!start.HasValue && !end.HasValue)
			{
				return intersect(dateRange.Item1, dateRange.Item2, match, getPeriods).ToList();
			}
			else if (!start.HasValue)
			{
				return intersect(dateRange.Item1, end.ValueOrError(), match, getPeriods).ToList();
			}
			else if (!end.HasValue)
			{
				return intersect(start.ValueOrError(), dateRange.Item2, match, getPeriods).ToList();
			}
			else
			{
				return intersect(start.ValueOrError(), end.ValueOrError(), match, getPeriods).ToList();
			}
		}

		/// <summary>
		/// Clearing a day keeps the start and recomputes the end from nDur. Setting a day also
		/// moves a start that falls on it to the next working day after it. A 3-day period starting
		/// on the new holiday then starts on the next working day, and its end is recomputed from
		/// there.
		/// </summary>
		private PeriodChanged createPeriodCorrectedByRestday(Period period, int nDur, Func<DateTime, bool> match, bool bSet, Func<DateTime, bool, bool> isHoliday)
		{
			var parentItem = period.Owner;

			if (bSet == false)
			{
				DateTime periodEnd = mWorkCalendar.End(period.Start, nDur, isHoliday);
				return new PeriodChanged(parentItem, parentItem.PlannedPeriods, period, period.Start, periodEnd);
			}
			else
			{
				if (match(period.Start))
				{
					var newStart = mWorkCalendar.NextWorkingDay(period.Start.AddDays(1), isHoliday);
					var newEnd = mWorkCalendar.End(newStart, nDur, isHoliday);
					return new PeriodChanged(parentItem, parentItem.PlannedPeriods, period, newStart, newEnd);
				}
				else
				{
					DateTime periodEnd = mWorkCalendar.End(period.Start, nDur, isHoliday);

					return new PeriodChanged(parentItem, parentItem.PlannedPeriods, period, period.Start, periodEnd);
				}
			}
		}

		/// <summary>
		/// The new dates go straight to the planned periods through SetDates, with no separate
		/// storage call here.
		/// </summary>
		private void correctPeriodByRestday(Period period, int nDur, Func<DateTime, bool> match, bool bSet)
		{
			PeriodChanged pc = createPeriodCorrectedByRestday(period, nDur, match, bSet, (date, bHoliday) => bHoliday);

			pc.Parent.PlannedPeriods.SetDates(this, pc.Period, pc.NewStart, pc.NewEnd);
		}

		IEnumerable<Period> intersect(DateTime start, DateTime end, Func<DateTime, bool> match, Func<IWorkItem, IPeriodsCollection> getPeriods)
		{
			// Only periods of leaf items that overlap [start, end] and contain at least one
			// matching day are selected; a branch's period follows its subitems. Both bounds are
			// inclusive.
			return mRoots.Subitems.SelectMany(root => NAlgorithms.TreeGraph.DepthFirst(root, item => item.Subitems, (item, _) => item)).Where(item => !item.Subitems.Any()).SelectMany(getPeriods).Where(p => p.Start <= end && start <= p.End && p.Start.Days(p.End).Any(match));
		}

		private static Endpoint pointFromBoolean(bool bFinish)
		{
			return bFinish ? Endpoint.Finish : Endpoint.Start;
		}

		public FLib.Option<IWorkItem> Filter
		{
			get { return mFilter.Value; }
			set { mFilter.Value = value; }
		}

		/// <summary>
		/// The setter lowercases the text; None stays None.
		/// </summary>
		public FLib.Option<string> TextFilter
		{
			get { return mTextFilter.Value; }
			set { mTextFilter.Value = value.Select(v => v.ToLower().ToOption(), value); }
		}

		/// <summary>
		/// With no text filter, both sets are empty. Roots and Subitems do not read them then.
		/// </summary>
		private FilteredItems makeFilteredItems()
		{
			var textFilter = TextFilter;
			if (!textFilter.HasValue)
			{
				return new FilteredItems();
			}

			// Each match keeps its walk parent. Roots takes the distinct last element of each
			// match's Path, and Items takes every item on those paths.
			var filteredItems = (
					from root in mRoots.Subitems
					from item in root.DepthFirst(item => item.Subitems, (parent, item, pos) => new Item { Parent = parent, WorkItem = item },
												  (rt, pos) => new Item { WorkItem = rt })
					where item.WorkItem.Name.ToLower().Contains(TextFilter.ValueOrError())
					select item).ToList();

			return new FilteredItems
			{
				Roots = filteredItems.Select(item => item.Path.Last()).ToHashSet(Func.Identity).ToList(),
				Items = filteredItems.SelectMany(item => item.Path).ToHashSet(Func.Identity)
			};
		}

		/// <summary>
		/// Reading mSentry makes callers depend on changes, including those made by Clear and Load.
		/// </summary>
		public bool IsLoaded { get { mSentry.OnGet(); return mLoaded; } }

		/// <summary>
		/// After Clear, the loaded roots, calendar and attributes replace the old ones. If the
		/// storage is closed, the model is still marked loaded, with an empty tree.
		/// </summary>
		public void Load(Project project)
		{
			mSentry.OnSet();
			Clear();

			Filter = FLib.None<IWorkItem>.Value;

			if (mStorage.IsOpen)
			{
				var loadedData = mStorage.Load(this, project);
				// A failed load has gone to the storage's listener: the model stays empty.
				if (loadedData == null)
					return;
				mRoots.Subitems = loadedData.Roots;
				mWorkCalendar = loadedData.WorkCalendar;
				customAttributes.Replace(loadedData.CustomAttributes);
			}
			mLoaded = true;
		}

		/// <summary>
		/// After the storage swaps the dates, the whole current project is loaded again, so local
		/// state matches it.
		/// </summary>
		public void ReplaceActualWithPlanned()
		{
			var prj = CymeVia.Main.GetViewModel<ViewModels.vmWorkProject>(true).CurrentProject.FirstOrError;
			if (mStorage.ReplaceActualWithPlanned(prj))
			{
				Load(prj);
			}

		}

		public void ReplacePlannedWithActual()
		{
			var prj = CymeVia.Main.GetViewModel<ViewModels.vmWorkProject>(true).CurrentProject.FirstOrError;
			if (mStorage.ReplacePlannedWithActual(prj))
			{
				Load(prj);
			}

		}

		/// <summary>
		/// The walk pairs each root with itself, and those pairs are filtered out, so top-level
		/// items get no entry. Dictionary.Add throws if an item appears twice in the tree.
		/// </summary>
		Dictionary<IWorkItem, IWorkItem> makeParents()
		{
			var f = from root in mRoots.Subitems
					from item in root.DepthFirst(item => item.Subitems, (Parent, Item, Pos) => new { Parent = Parent.Item, Item }, (rt, pos) => new { Parent = rt, Item = rt })
					where item.Parent != item.Item
					select item;

			var ret = new Dictionary<IWorkItem, IWorkItem>();
			f.Iter(p => { ret.Add(p.Item, p.Parent); });

			return ret;
		}

		public WorkCalendar WorkCalendar { get { return mWorkCalendar; } }
		/// <summary>
		/// Assigns hierarchical codes to a work item and its subitems.
		/// </summary>
		/// <param name="workItem">The work item to start from.</param>
		/// <param name="levels">Positions of the item on each level of the task tree.</param>

		public void UpdateCodes(IWorkItem workItem, Stack<int> levels)
		{

			// The stack lists positions top first, so Reverse yields them outermost first. Pushing
			// 2 then 3 gives code "2.3". Children are numbered from 1, and each push is popped
			// after the recursive call, so the stack is restored on return. Only Work items are
			// stored, through UpdateItem.
			if ((workItem == null) || (levels == null))
				return;
			UpdateItem(new ItemCode
			{
				Item = workItem,
				Code = string.Join(".", levels.Reverse())
			});
			int c = 1;
			foreach (var subItem in workItem.Subitems)
			{
				levels.Push(c);
				UpdateCodes(subItem, levels);
				levels.Pop(); ;
				c++;
			}

		}
	}
}
