/*
 * Duration column in days. It reads the item's duration for the view's current period kind. On
 * edit it recomputes one endpoint of the first current period, or of the period row itself,
 * through the model's work calendar, then asks the view to update the period. Positive values keep
 * the start and move the end, negative values keep the end and move the start, and zero changes
 * nothing.
 */
using System;
using System.Linq;
using CADLibWorkMgmt.Facts;
using FLib;

namespace CADLibWorkMgmt.Columns
{
	class Duration : ViewColumn
	{
		public Duration(WorkGanttView view) : 
			base(view, "Duration__SYSTEM",typeof(Double), 80)
		{
		}

		public override string Caption
		{
			get { return CoSql.StdLib.Common.Lang.Get("DLITELNOST", "Длительность, дней"); }
		}

		public override int Alignment
		{
			get { return 1; }
		}

		public override object GetValue(int nRow)
		{
            var item = getEditableItem(nRow);
            return item.Duration(mView.Periods);
		}

		public override void SetValue(int nRow, object value)
		{
			// Null becomes 1. A non-null value that fails to parse becomes 0, because TryParse
			// sets its out value to zero on failure, so that edit is dropped.
			Int32 durationInDays = 1;
			if(value != null)
				Int32.TryParse(value.ToString(), out durationInDays);

			var item = getEditableItem(nRow);

			if(item is Work)
			{
				var periods = mView.CurrentPeriods(item);
				var period = periods.Any() ? periods.First() : null;
				// Without a period, both ends start from the current time and the null period is
				// passed to the view.
				var start = period != null ? period.Start : DateTime.Now;
				var end = period != null ? period.End : DateTime.Now;
				
				// Example: "5" keeps the start and sets the end to WorkCalendar.End(start, 5);
				// "-3" keeps the end and sets the start to WorkCalendar.Start(end, 3).
				if(durationInDays > 0) // меняем конец
					mView.RequestPeriodUpdate(item, periods, period,
					                          start,
					                          mView.Model.WorkCalendar.End(start, durationInDays));
				else if(durationInDays < 0) // меняем начало
					mView.RequestPeriodUpdate(item, periods, period,
					                          mView.Model.WorkCalendar.Start(end, -durationInDays),
					                          end);
			}
			else if(item is IPeriod)
			{
				// A period row updates itself inside its parent's current periods.
				var period = (Period)item;
				var parent = mView.Model.GetParent(item).ValueOrError();
				var periods = mView.CurrentPeriods(parent);

				if(durationInDays > 0) // меняем конец
					mView.RequestPeriodUpdate(parent, periods, period, period.Start, mView.Model.WorkCalendar.End(period.Start, durationInDays));
				else if(durationInDays < 0) // меняем начало
					mView.RequestPeriodUpdate(parent, periods, period, mView.Model.WorkCalendar.End(period.End, durationInDays), period.End);
			}
		}

		public override bool AllowEdit(int nRow)
		{
			return getEditableItem(nRow).AllowEdit(EditableFields.Duration);
		}

        public override Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
        {
			// Null passes, while non-integers and zero are rejected. Negative values are allowed
			// because SetValue uses the sign to choose which endpoint moves.
			if (value == null)
				return None<string>.Value;

			Int32 val;
			if (!Int32.TryParse(value.ToString(), out val))
				return Option.ToOption<string>(CoSql.StdLib.Common.Lang.Get("DLITELNOST_DOLZHNA", "Длительность должна быть числом"));

			if (val == 0)
				return Option.ToOption<string>(CoSql.StdLib.Common.Lang.Get("DLITELNOST_NE", "Длительность не может быть нулевой"));
			
			return None<string>.Value;
        }
	}
}
