/*
 * End-date column. It shows the end of a row's first current period, or the current time when
 * there is none, and on edit moves only the end while keeping the start. Validation adds one rule
 * to the shared date checks: the end may not fall before the start.
 */
using System;
using System.Linq;

using CADLibWorkMgmt.Facts;
using CoSql.StdLib;
using FLib;

namespace CADLibWorkMgmt.Columns
{
	class EndDate : Date
	{
		public EndDate(WorkGanttView view) : 
			base(view, "EndDate__SYSTEM", Common.Lang.Get("OKONCHANIE", "Окончание"))
		{
		}

        public override Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
        {
            var errors = base.ValidateAndReturnErrorText(rowNumber, value);
            if (errors.HasValue)
				return errors;
			
			DateTime dt;
			if (value == null || ! DateTime.TryParse(value.ToString(), out dt))
				return errors;

			// The start comparison needs a row, so with no row number only the base checks apply.
			rowNumber.Do(nRow =>
				withDates(nRow, (parent, periods, period, start, end) =>
				{
					if (dt.Date < start.Date)
						errors = Option.ToOption<string>(Common.Lang.Get("DATA", "Дата окончания не может быть раньше даты начала"));
				}));
            
			return errors;
        }

		public override object GetValue(int nRow)
		{
			var periods = mView.CurrentPeriods(getEditableItem(nRow));

			return periods.Count() != 0
                   		? periods.First().End
                   		: DateTime.Now;
		}

		public override void SetValue(int nRow, object value)
		{
			if(value != null)
			{
				var newDate = (DateTime)value;

				// Example: with a start of 10 March and a new end of 8 March, this returns (start,
				// old end), so the update is requested with unchanged dates.
				setDates(nRow, (start, end) => Tuple.Create(start, start.Date <= newDate.Date ? newDate : end));
			}
		}
	}
}
