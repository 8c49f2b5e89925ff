/*
 * Holds requested edits not yet stored: at most one moved period, added and removed task links,
 * and rest-day changes. Reads go through mSentry.OnGet and writes through OnSet, so values derived
 * from this object see new requests and Clear. Calendar questions layer the pending rest-day
 * changes over the model's calendar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADLibWorkMgmt.Facts;
using Dependency;
using FLib;
using NAlgorithms;
using NExtensions;

namespace CADLibWorkMgmt {
	/// <summary>
	/// Changes asked for but not yet stored (a moved period, added and removed links, set and
	/// cancelled rest days); the future periods of every work are worked out from them.
	/// </summary>
	public class IndependentModification {
		class RestdayChange {
			public Option<DateTime> Start, End;
			public IRestday Day;
			public bool Set;
			/// <summary>
			/// A missing Start or End leaves that side open. Example: Start on the 1st, no End, a
			/// Saturday rule: a later Saturday is covered, but an earlier one or any Friday is not.
			/// </summary>
			public bool Covers(DateTime date) { return Start.Select(s => s <= date, true) && End.Select(e => date <= e, true) && Day.Match(date); }
		}

		readonly Independent mSentry = new Independent();
		readonly Dependent<List<FuturePeriod>> mChangedPeriods;
		Option<PeriodChanged> mPeriodChanged = None<PeriodChanged>.Value;
		readonly List<TaskLink> mAddedLinks = new List<TaskLink>();
		readonly List<TaskUnlink> mRemovedLinks = new List<TaskUnlink>();
		readonly List<RestdayChange> mRestdayChanges = new List<RestdayChange>();

		public IndependentModification(WorkMgmtModel model) {
			Model = model;
			// Walks every root depth-first through Subitems and keeps each future period whose
			// IsDifferent is set; the result is a list, not a lazy query.
			mChangedPeriods = new Dependent<List<FuturePeriod>>(() =>
				Model.Roots.SelectMany(root => TreeGraph.DepthFirst(root, item => item.Subitems, (item, level) => item))
				.SelectMany(item => item.FuturePeriods).Cast<FuturePeriod>().Where(p => p.IsDifferent).ToList());
		}
		public WorkMgmtModel Model { get; }
		public bool HasModifications { get { return IndependentPeriodChanged.HasValue || AddedLinks.Any() || RemovedLinks.Any() || HasRestdayChanges; } }
		/// <summary>
		/// True when a period other than the one moved directly would move too.
		/// </summary>
		public bool HasDependentChangedPeriods { get { return ChangedPeriods.Any(p => !IsIndependentlyChangedPeriod(p.CurrentPeriod)); } }
		public bool HasRestdayChanges { get { mSentry.OnGet(); return mRestdayChanges.Any(); } }
		public IEnumerable<TaskLink> AddedLinks { get { mSentry.OnGet(); return mAddedLinks; } }
		public IEnumerable<TaskUnlink> RemovedLinks { get { mSentry.OnGet(); return mRemovedLinks; } }
		public IEnumerable<FuturePeriod> ChangedPeriods { get { return mChangedPeriods.Value; } }
		public Option<PeriodChanged> IndependentPeriodChanged { get { mSentry.OnGet(); return mPeriodChanged; } }
		public bool IsIndependentlyChangedPeriod(Period period) { return IndependentPeriodChanged.SelectOrFalse(c => c.Period == period); }
		/// <summary>
		/// The latest pending change that covers the date decides; without one the calendar's answer stands.
		/// </summary>
		public bool IsHoliday(DateTime date, bool bCurrentHoliday) {
			mSentry.OnGet();
			// LastOrDefault lets the latest request win. For example, setting Saturday as a rest
			// day and then cancelling Saturdays leaves Saturdays as working days.
			var change = mRestdayChanges.LastOrDefault(c => c.Covers(date));
			return change != null ? change.Set : bCurrentHoliday;
		}
		public IEnumerable<DateTime> AddedRestdays(DateTime d1, DateTime d2) { return changedRestdays(d1, d2, true); }
		public IEnumerable<DateTime> RemovedRestdays(DateTime d1, DateTime d2) { return changedRestdays(d1, d2, false); }
		private IEnumerable<DateTime> changedRestdays(DateTime d1, DateTime d2, bool bHoliday) {
			var calendar = Model.WorkCalendar;
			// Keeps the days whose current calendar answer differs from bHoliday but matches it
			// once IsHoliday is applied. For AddedRestdays, these are working days the requests
			// turn into days off. Without rest-day changes, no day is scanned.
			return HasRestdayChanges
				? d1.Days(d2).Where(d => calendar.IsHoliday(d) != bHoliday && calendar.IsHoliday(d, IsHoliday) == bHoliday).ToList()
				: Empty<DateTime>.Seq;
		}
		public IEnumerable<T> FutureDates<T>(Func<DateTime, DateTime, T> select) { return ChangedPeriods.Select(p => select(p.Start, p.End)); }
		public void ApplyRestdayChanges() {
			// Applies the changes in request order over a copy, so changes to the list while
			// applying do not disturb the loop; the requests stay until Clear.
			mRestdayChanges.ToList().Iter(c => { if (c.Set) c.Day.Set(Model, c.Start, c.End); else c.Day.Cancel(Model, c.Start, c.End); });
		}
		public void LinkUnlinkTasks(IEnumerable<TaskLink> added, IEnumerable<TaskUnlink> removed) {
			mSentry.OnSet();
			mAddedLinks.AddRange(added);
			mRemovedLinks.AddRange(removed);
		}
		public void RequestRestdayChange(Option<DateTime> start, Option<DateTime> end, IRestday day, bool bSet) {
			mSentry.OnSet();
			mRestdayChanges.Add(new RestdayChange { Start = start, End = end, Day = day, Set = bSet });
		}
		public void RequestPeriodChange(Period period, DateTime newStart, DateTime newEnd) {
			mSentry.OnSet();
			// Only one period change is kept; a new request replaces the previous one.
			mPeriodChanged = new PeriodChanged(period.Owner, WorkMgmtModel.GetContainerOf(period.Owner, period), period, newStart, newEnd).ToOption();
		}
		public void Clear() {
			mSentry.OnSet();
			mPeriodChanged = None<PeriodChanged>.Value;
			mAddedLinks.Clear();
			mRemovedLinks.Clear();
			mRestdayChanges.Clear();
		}
	}
}
