/*
 * Shared base for the start and end date columns. It formats values as short dates and ties
 * editing to the Dates permission. Validation checks that input parses as a date and, when the
 * view shows planned periods, that it is not a holiday in the model's work calendar. withDates
 * resolves a row to its owning work item, that item's current periods and the period being edited.
 * setDates passes those dates to a subclass function and sends the result to the view as a period
 * update.
 */
using System;
using System.Linq;

using CADLibWorkMgmt.Facts;
using CoSql.StdLib;
using FLib;

namespace CADLibWorkMgmt.Columns
{
	abstract class Date : ViewColumn
	{
		private readonly string mCaption;

		public Date(WorkGanttView view, string strIdentity, string strCaption) : 
			base(view, strIdentity, typeof(DateTime), 66)
		{
			mCaption = strCaption;
		}

		public override string Caption
		{
			get { return mCaption; }
		}

		public override string FormatValue(object value)
		{
			if (value == null)
				return "";

			var dt = (DateTime)value;
			return dt.ToShortDateString();
		}

		public override bool AllowEdit(int nRow)
		{
			return getEditableItem(nRow).AllowEdit(EditableFields.Dates);
		}

        public override Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
        { 
			DateTime dt;
			// Null is checked as the current time, so in planned mode an empty value fails on a
			// holiday.
			if (value == null)
				dt = DateTime.Now;
			else if (! DateTime.TryParse(value.ToString(), out dt))
                return Option.ToOption<string>(CoSql.StdLib.Common.Lang.Get("VVEDYONNOE", "Введённое значение не является датой"));

            if (mView.Periods == EPeriods.Planned)
            {
                if(mView.Model.WorkCalendar.IsHoliday(dt))
                    return Option.ToOption<string>(CoSql.StdLib.Common.Lang.Get("PERIOD", "Период должен начинаться и заканчиваться в рабочий день"));
            }

            return None<string>.Value;
        }

        public override object AppendRow(int nRow)
        {
            // Walks upward from the row above until it finds an item whose Operations include
            // AddPeriod. For example, with nRow 5, if row 4 lacks the flag and row 3 has it, a
            // period is created under row 3 from that item's current periods. With no such row,
            // the view appends a row instead.
            int parentRow = nRow - 1;
            while(parentRow >= 0 && (mView.GetItem(parentRow).Operations & EWorkItemOperations.AddPeriod) == 0)
                parentRow--;

            if (parentRow >= 0)
            {
                var parent = mView.GetItem(parentRow);
                return mView.Model.CreatePeriod(parent, mView.CurrentPeriods(parent));
            }

            return mView.AppendRow(nRow);
        }

		protected void setDates(int nRow, Func<DateTime, DateTime, Tuple<DateTime, DateTime>> getDates)
		{
			withDates(nRow, (parent, periods, period, start, end) => 
			{
				var newDates = getDates(start, end);
				mView.RequestPeriodUpdate(parent, periods, period, newDates.Item1, newDates.Item2);
			});
		}

		protected void withDates(int nRow, Action<IWorkItem, IPeriodsCollection, Period, DateTime, DateTime> action)
		{
			var item = getEditableItem(nRow);

			// A work row edits its first current period. With none, the action gets a null period
			// and the current time for both dates.
			if(item is Work)
			{
				var periods = mView.CurrentPeriods(item);

				if(periods.Any())
					action(item, periods, periods.First(), periods.First().Start, periods.First().End);
				else
					action(item, periods, null, DateTime.Now, DateTime.Now);
			}
			else if(item is IPeriod)
			{
				var period = (Period)item;
				// A period row edits itself; its parent comes from the model, and the parent's
				// current periods are passed along with it.
				var parent = mView.Model.GetParent(item).ValueOrError();
				var periods = mView.CurrentPeriods(parent);
				action(parent, periods, period, period.Start, period.End);
			}
			else
				throw new InvalidOperationException("Date.withDates()");
		}
	}
}
