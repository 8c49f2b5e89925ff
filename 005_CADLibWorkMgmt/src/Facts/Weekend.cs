/*
 * Calendar facts: a weekday treated as a rest day, optionally within a date range, and a
 * cancellation that wraps it.
 */
using System;
using FLib;

namespace CADLibWorkMgmt.Facts
{
	public class Weekend 
	{
		public readonly Option<DateTime> StartDate;
		public readonly Option<DateTime> EndDate;
		public readonly DayOfWeek DayOfWeek;

		public Weekend(Option<DateTime> startDate, Option<DateTime> endDate, DayOfWeek dayOfWeek)
		{
			// In debug builds, a start date without an end date fails this assertion.
			if (startDate.HasValue) System.Diagnostics.Debug.Assert(endDate.HasValue);

			StartDate = startDate;
			EndDate = endDate;
			DayOfWeek = dayOfWeek;
		}
	}

	public class CanceledWeekend
	{
		public readonly Weekend Weekend;

		public CanceledWeekend(Weekend weekend)
		{
			this.Weekend = weekend;
		}
	}
}
