/*
 * Start-date column. It shows the first current period's start, or the current time when there is
 * none. On edit it moves the start and recomputes the end from the old length.
 */
using System;
using System.Linq;
using CoSql.StdLib;

namespace CADLibWorkMgmt.Columns
{
	class StartDate : Date
	{
		public StartDate(WorkGanttView view) : 
			base(view, "StartDate__SYSTEM", Common.Lang.Get("NACHALO", "Начало"))
		{
		}

        public override object GetValue(int nRow)
		{
			var periods = mView.CurrentPeriods(getEditableItem(nRow));

			return periods.Count() != 0
                   		? periods.First().Start
                   		: DateTime.Now;
		}

		public override void SetValue(int nRow, object value)
		{
			if(value != null)
			{
				DateTime newDate;
				newDate = (DateTime)value;

				setDates(nRow, (start, end) =>
				               {
				               		// duration в дельту со знаком
				               		var dur = mView.Model.WorkCalendar.WorkingDaysDiff(end, start, WorkCalendar.IsCurrentHoliday) + 1;
				               		return Tuple.Create(newDate, mView.Model.WorkCalendar.End(newDate, dur));
				               	});
			}
		}
	}
}
