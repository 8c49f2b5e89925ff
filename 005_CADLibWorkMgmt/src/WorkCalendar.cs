/*
 * Answers whether a date is a day off, using weekday weekends and yearly or one-off holidays
 * stored in DateMaps, and on that basis counts working days between dates and steps forward or
 * back by working days. Most queries take a callback that receives the date and the calendar's own
 * verdict and returns the final one; IsCurrentHoliday is the default and passes the verdict
 * through. Every change calls mSentry.OnSet and every lookup calls mSentry.OnGet, so the
 * dependency tracking sees calendar reads and writes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using CADLibControls;
using CADLibWorkMgmt.Facts;
using CoSql.StdLib;
using NExtensions;

namespace CADLibWorkMgmt {
	public class WorkCalendar {
	    /// <summary>
	    /// Returns the calendar's verdict unchanged, ignoring the date.
	    /// </summary>
	    public static bool IsCurrentHoliday(DateTime date,bool bCurrentHoliday)	{
			return bCurrentHoliday;
		}
		private readonly Dependency.Independent mSentry = new Dependency.Independent();
		private readonly DateMap<DayOfWeek>		mWeekends = new DateMap<DayOfWeek>();
		private readonly DateMap<DayAndMonth>	mHolidays = new DateMap<DayAndMonth>();
		/// <summary>
		/// Month and day without a year, so a yearly holiday matches the same date in every year.
		/// </summary>
		internal struct DayAndMonth {
			public readonly int	Month;
			public readonly int	Day;
			public DayAndMonth(DateTime date) {
				Month = date.Month;
				Day = date.Day;
			}
			public DayAndMonth(int nMonth, int nDay) {
				Month = nMonth;
				Day = nDay;
			}
		}
		public WorkCalendar() {
			}
		public int WorkingDaysDiff(TaskLink link, DateTime succ, DateTime pred, Func<DateTime, bool, bool> isHoliday) {
			// Adds the table correction for the link's pair of endpoints to the plain working-day
			// difference.
			return WorkingDaysDiff(succ, pred, isHoliday) + Rules.DayDiffCorrection[link.PredecessorEndpoint, link.SuccessorEndpoint];
			}
		public int WorkingDaysDiff(DateTime left, DateTime right, Func<DateTime, bool, bool> isHoliday) {
			// Positive when left is later than right, negative when earlier, 0 for equal dates;
			// the count is always done from the earlier date to the later one.
			if (left < right)
				return -workingDaysDiff(left, right, isHoliday);
			if (left > right)
				return +workingDaysDiff(right, left, isHoliday);
			return 0;
		}
		public int WorkingDaysDiff(TaskLink link, Func<IWorkItem, IEnumerable<IPeriod>> succPeriods, Func<IWorkItem, IEnumerable<IPeriod>> predPeriods, Func<DateTime, bool, bool> isHoliday) {
			// Each side's date is the extreme that Rules picks for the link endpoint from that
			// item's periods.
			return WorkingDaysDiff(link, Rules.ExtremeDate[link.SuccessorEndpoint](succPeriods(link.Successor)), Rules.ExtremeDate[link.PredecessorEndpoint](predPeriods(link.Predecessor)), isHoliday);
		}
		private int workingDaysDiff(DateTime low, DateTime high, Func<DateTime, bool, bool> isHoliday) {
			// Counts the non-holiday days that low.Days(high) yields, then subtracts one.
			return low.Days(high).Count(day => !IsHoliday(day, isHoliday)) - 1;
			}
		public DateTime NextWorkingDay(DateTime date) {
			return NextWorkingDay(date, IsCurrentHoliday);
			}
		public DateTime NextWorkingDay(DateTime date, Func<DateTime, bool, bool> isHoliday) {
			return date.DaysForward().First(day => !IsHoliday(day, isHoliday));
			}
		public DateTime PreviousWorkingDay(DateTime date) {
			// Uses only the calendar's own verdict; no callback is applied.
			return date.DaysBackward().First(day => !IsHoliday(day));
			}
		public DateTime AddWorkingDays(DateTime date, int nAddDays) {
			return AddWorkingDays(date, nAddDays, IsCurrentHoliday);
			}
		private DateTime addWorkingDays(DateTime date, int nAddDays, int nSkip, Func<DateTime, bool, bool> isHoliday) {
			DateTime	result;
			// Walks working days away from the date, drops nSkip of them and returns the last of
			// the next |nAddDays|; a count of 0 returns the date unchanged.
			if (nAddDays > 0)
				result = date.DaysForward().Where(day => !IsHoliday(day, isHoliday)).Skip(nSkip).Take(nAddDays).Last();
			else if (nAddDays < 0)
				result = date.DaysBackward().Where(day => !IsHoliday(day, isHoliday)).Skip(nSkip).Take(-nAddDays).Last();
			else
				result = date;
			return result;
			}
		public DateTime AddWorkingDays(DateTime date, int nAddDays, Func<DateTime, bool, bool> isHoliday) {
			// A start date that is a working day is skipped so it is not counted as one of the
			// added days; a holiday start has nothing to skip.
			return addWorkingDays(date, nAddDays, IsHoliday(date, isHoliday)? 0: 1, isHoliday);
			}
		public DateTime Start(DateTime end, int nDuration) {
			return Start(end, nDuration, IsCurrentHoliday);
			}
		public DateTime Start(DateTime end, int nDuration, Func<DateTime, bool, bool> isHoliday) {
			// Unlike AddWorkingDays these pass a skip of 0, so the first working day of the walk
			// counts as the first day of the duration.
			return addWorkingDays(end, -nDuration, 0, isHoliday);
			}
		public DateTime End(DateTime start, int nDuration) {
			return End(start, nDuration, IsCurrentHoliday);
			}
		public DateTime End(DateTime start, int nDuration, Func<DateTime, bool, bool> isHoliday) {
			return addWorkingDays(start, nDuration, 0, isHoliday);
			}
		public void SetAllTimeWeekend(DayOfWeek weekday, bool bSet) {
			// Marks or clears a weekday as a weekend for all dates; the dated variants below do
			// the same from or up to a given date.
			mSentry.OnSet();
			if (bSet)
				mWeekends.Add(weekday);
			else
				mWeekends.Remove(weekday);
		}
		public void SetFutureWeekend(DateTime fromDate, DayOfWeek weekday, bool bSet) {
			setWeekend(fromDate, weekday, bSet, mWeekends.AddFutureValue, mWeekends.RemoveFutureValue);
		}
		public void SetPastWeekend(DateTime tillDate, DayOfWeek weekday, bool bSet) {
			setWeekend(tillDate, weekday, bSet, mWeekends.AddPastValue, mWeekends.RemovePastValue);
		}
		private void setWeekend(DateTime date, DayOfWeek weekday, bool bSet, Action<DateTime, DayOfWeek> set, Action<DateTime, DayOfWeek> unset) {
			mSentry.OnSet();
			if (bSet)
				set(date, weekday);
			else
				unset(date, weekday);
			}
		public void SetAllTimeYearlyHoliday(int nMonth, int nDay, bool bSet) {
			mSentry.OnSet();
			DayAndMonth	dam = new DayAndMonth(nMonth, nDay);
			if (bSet)
				mHolidays.Add(dam);
			else
				mHolidays.Remove(dam);
		}
		public void SetFutureYearlyHoliday(DateTime fromDate, bool bSet) {
			setYearlyHoliday( fromDate, bSet, mHolidays.AddFutureValue, mHolidays.RemoveFutureValue);
		}
		public void SetPastYearlyHoliday(DateTime tillDate, bool bSet) {
			setYearlyHoliday( tillDate, bSet, mHolidays.AddPastValue, mHolidays.RemovePastValue);
		}
		private void setYearlyHoliday(DateTime date, bool bSet, Action<DateTime, DayAndMonth> set, Action<DateTime, DayAndMonth> unset) {
			mSentry.OnSet();
			DayAndMonth	dam = new DayAndMonth(date);
			if (bSet)
				set(date, dam);
			else
				unset(date, dam);
			}
		public void SetOneYearHoliday(DateTime date, bool bSet) {
			mSentry.OnSet();
			if (bSet)
			{
				mHolidays.Add(date, date, new DayAndMonth(date));
			}
			else
			{
				// Clearing a one-off date also clears a one-time weekend entry for that date's
				// weekday.
				mHolidays.RemoveOneTimeValue(date, new DayAndMonth(date));
				mWeekends.RemoveOneTimeValue(date, date.DayOfWeek);
			}
		}
		internal DateMap<DayOfWeek> Weekends { get { return mWeekends; } }
		internal DateMap<DayAndMonth> Holidays { get { return mHolidays; } }
		public bool IsHoliday(DateTime d) {
			mSentry.OnGet();
			// A date is a day off if its weekday is a weekend or its month and day are a holiday;
			// each DateMap decides whether its entry applies on that date.
			return mWeekends.Contains(d, d.DayOfWeek) || mHolidays.Contains(d, new DayAndMonth(d));
			}
		public bool IsHoliday(DateTime d, Func<DateTime, bool, bool> isHoliday) {
			mSentry.OnGet();
			// The calendar verdict is computed first and the callback may keep or override it.
			bool	regular = IsHoliday(d);
			return isHoliday(d, regular);
			}
		}
}
