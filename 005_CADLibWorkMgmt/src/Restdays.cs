using System;
using FLib;

namespace CADLibWorkMgmt {
	/// <summary>
	/// A day of the week off.
	/// </summary>
	public class WeekendRestday : IRestday {
		public readonly DayOfWeek Weekday;
		public WeekendRestday(DayOfWeek weekday) { Weekday = weekday; }
		public bool Match(DateTime date) { return date.DayOfWeek == Weekday; }
		public void Set(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end) { model.SetWeekend(start, end, Weekday); }
		public void Cancel(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end) { model.CancelWeekend(start, end, Weekday); }
	}

	/// <summary>
	/// A day off every year on the same day of the same month.
	/// </summary>
	public class HolidayRestday : IRestday {
		public readonly int Month, Day;
		public HolidayRestday(int month, int day) { Month = month; Day = day; }
		public bool Match(DateTime date) { return date.Month == Month && date.Day == Day; }
		public void Set(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end) { model.SetHoliday(start, end, Month, Day); }
		public void Cancel(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end) { model.CancelHoliday(start, end, Month, Day); }
	}

	/// <summary>
	/// A single day off; the bounds are not used.
	/// </summary>
	public class OneTimeHolidayRestday : IRestday {
		public readonly DateTime Date;
		public OneTimeHolidayRestday(DateTime date) { Date = date.Date; }
		public bool Match(DateTime date) { return date.Date == Date; }
		public void Set(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end) { model.SetOneTimeHoliday(Date); }
		public void Cancel(WorkMgmtModel model, Option<DateTime> start, Option<DateTime> end) { model.CancelOneTimeHoliday(Date); }
	}
}
