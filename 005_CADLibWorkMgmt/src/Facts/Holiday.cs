/*
 * Calendar facts: a holiday given by month and day, optionally limited to a date range, and a
 * cancellation that wraps the holiday it undoes.
 */
using System;
using FLib;

namespace CADLibWorkMgmt.Facts 
{
	public class Holiday
	{
		public readonly Option<DateTime> StartDate;
		public readonly Option<DateTime> EndDate;
		
		public readonly int Day;
		public readonly int Month;

		public Holiday (Option<DateTime> startDate, Option<DateTime> endDate, int month, int day)
		{
			// In debug builds, a start date without an end date fails this assertion.
			if (startDate.HasValue) System.Diagnostics.Debug.Assert(endDate.HasValue);

			StartDate = startDate;
			EndDate = endDate;
			Day = day;
			Month = month;
		}
	}

	public class CanceledHoliday
	{
		public readonly Holiday Holiday;

		public CanceledHoliday(Holiday holiday)
		{
			this.Holiday = holiday;
		}
	}
}
