/*
 * A dated span of a work item, with start and end held as Independent values so that dependents
 * see edits. A period also acts as a work item row of its own. Most IWorkItem members return empty
 * or fixed answers, and appearance and icon come from the owner. Only dates and duration may be
 * edited. Its ActualPeriods and PlannedPeriods show the period alone, within whichever of the
 * owner's collections contains it, and pass changes on to that collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CADLibWorkMgmt.Facts;
using Dependency;
using FLib;
using Gantt;
using NExtensions;

namespace CADLibWorkMgmt {
	/// <summary>
	/// One period of a work item; a period after the first is also shown as a row of its own, so it
	/// is an item too.
	/// </summary>
	public class Period : IPeriod, IWorkItem {
		internal readonly PeriodCreated mCreationFact;
		private readonly WorkMgmtModel mModel;
		private readonly Independent<DateTime> mStart, mEnd;
		private FuturePeriods mFuturePeriods;

		public Period(WorkMgmtModel model, IWorkItem owner, DateTime start, DateTime end, Func<IWorkItem, IPeriodsCollection> getPeriods) {
			mModel = model;
			Owner = owner;
			mStart = new Independent<DateTime>(start);
			mEnd = new Independent<DateTime>(end);
			// The creation fact keeps the initial dates and the collection accessor, captured
			// before any later edit to Start or End.
			mCreationFact = new PeriodCreated(owner, this, start, end, getPeriods);
		}
		/// <summary>
		/// Without dates, the period starts and ends today, taken from the local clock.
		/// </summary>
		public Period(WorkMgmtModel model, IWorkItem owner, Func<IWorkItem, IPeriodsCollection> getPeriods) : this(model, owner, DateTime.Now.Date, DateTime.Now.Date, getPeriods) {
		}
		public IWorkItem Owner { get; }
		public DateTime Start { get { return mStart.Value; } set { mStart.Value = value; } }
		public DateTime End { get { return mEnd.Value; } set { mEnd.Value = value; } }
		/// <summary>
		/// Working days from start to end, both counted.
		/// </summary>
		public double Duration(EPeriods periods) {
			// Counts the days the model's calendar does not mark as holidays. Example: Friday to
			// Monday with Saturday and Sunday off gives 2.
			return Start.Days(End).Count(day => !mModel.WorkCalendar.IsHoliday(day));
		}
		public override string ToString() {
			return "{0} - {1}".With(Start.ToShortDateString(), End.ToShortDateString());
		}
		/// <summary>
		/// An empty sequence bounds to today.
		/// </summary>
		public static DateTime GetBoundingDate(IEnumerable<IPeriod> periods, Func<IPeriod, DateTime> getDate, Func<IEnumerable<DateTime>, Func<DateTime>> aggregate) {
			var dates = periods.Select(getDate).ToList();
			// The list is materialized first, so the sequence is read once. aggregate returns a
			// function that is called at once to produce the date.
			return dates.Any() ? aggregate(dates)() : DateTime.Now.Date;
		}
		public static DateTime GetBoundingDate(IEnumerable<DateTime> dates, Func<IEnumerable<DateTime>, Func<DateTime>> aggregate, DateTime seed) {
			// The seed is appended before aggregating, so an empty sequence yields the seed, and
			// the seed also competes with the dates. Example: with a maximum, dates on the 3rd and
			// 5th and a seed on the 10th give the 10th.
			return aggregate(dates.Concat(seed.ToEnumerable()))();
		}
		#region implementation of IWorkItem
		public object CreationFact { get { return mCreationFact; } }
		public optref<IWorkItem> Parent { get; set; }
		public string Code { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;
		public object CustomAttributeValue(int caIndex) { return null; }
		public void SetCustomAttributeValue(int caIndex, object value) { }
		public IEnumerable<IWorkItem> Subitems { get { return Empty<IWorkItem>.Seq; } }
		public void Delete(WorkMgmtModel model) { model.DeletePeriod(this); }
		public EWorkItemOperations Operations { get { return EWorkItemOperations.None; } }
		/// <summary>
		/// A period row shows itself among the periods of its own kind.
		/// </summary>
		public IPeriodsCollection ActualPeriods { get { return ownPeriods(Owner.ActualPeriods); } }
		public IPeriodsCollection PlannedPeriods { get { return ownPeriods(Owner.PlannedPeriods); } }
		public FuturePeriods FuturePeriods { get { return mFuturePeriods ?? (mFuturePeriods = new FuturePeriods(mModel, this, item => item.PlannedPeriods)); } }
		public IDictionary<int, LinkedObjectInfo> Objects { get; } = new Dictionary<int, LinkedObjectInfo>();
		public DragDropEffects GetDropEffect(int nRow, IDataObject data) { return DragDropEffects.None; }
		/// <summary>
		/// The owner's bar index is this row's index plus one, so period 0 of this row is drawn
		/// like the owner's period 1.
		/// </summary>
		public BarAppearance GetBarAppearance(int nPeriod, EPeriods owner, EPeriods forDisplay) { return Owner.GetBarAppearance(nPeriod + 1, owner, forDisplay); }
		public Icon Icon { get { return Owner.Icon; } }
		public double? PercentComplete { get; set; }
		public IEnumerable<TaskLink> Predecessors { get { return Empty<TaskLink>.Seq; } }
		public IEnumerable<TaskLink> Successors { get { return Empty<TaskLink>.Seq; } }
		public IEnumerable<ResourceAssigned> ItemResources { get { return Empty<ResourceAssigned>.Seq; } }
		/// <summary>
		/// Allowed only when no flag other than Dates and Duration is set; an empty set of fields
		/// is allowed too.
		/// </summary>
		public bool AllowEdit(EditableFields fields) { return (fields & ~(EditableFields.Dates | EditableFields.Duration)) == 0; }
		public bool CanMoveDownLevel(WorkMgmtModel model) { return false; }
		public bool CanMoveDownToPeriod(WorkMgmtModel model) { return false; }
		public Option<IWorkItem> MoveUpLevel(WorkMgmtModel model, Func<IWorkItem, IPeriodsCollection> getPeriods) { return None<IWorkItem>.Value; }
		public Option<IWorkItem> MoveDownLevel(WorkMgmtModel model) { return None<IWorkItem>.Value; }
		public Option<IWorkItem> MoveDownToPeriod(WorkMgmtModel model, Func<IWorkItem, IPeriodsCollection> getPeriods) { return None<IWorkItem>.Value; }
		public void Dispose() { }
		#endregion
		private IPeriodsCollection ownPeriods(IPeriodsCollection periods) {
			// When the owner's collection does not contain this period, the wrapper gets no
			// container and lists nothing.
			return new OwnPeriods(this, periods.Contains(this) ? periods : null);
		}
		/// <summary>
		/// The period alone, or nothing when it belongs to the other kind; changes go to the owner's
		/// collection.
		/// </summary>
		private class OwnPeriods : IPeriodsCollection {
			private readonly Period mPeriod;
			private readonly IPeriodsCollection mContainer;
			public OwnPeriods(Period period, IPeriodsCollection container) {
				mPeriod = period;
				mContainer = container;
			}
			public void Add(Period period) { mContainer.Add(period); }
			public void Remove(Period period) { mContainer.Remove(period); }
			public void SetDates(WorkMgmtModel model, Period period, DateTime start, DateTime end) { mContainer.SetDates(model, period, start, end); }
			/// <summary>
			/// Yields this period alone when a container exists, otherwise nothing, whatever else
			/// the container holds.
			/// </summary>
			public IEnumerator<Period> GetEnumerator() { return (mContainer != null ? mPeriod.ToEnumerable() : Empty<Period>.Seq).GetEnumerator(); }
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		}
	}
}
