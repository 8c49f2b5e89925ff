/*
 * Fact for a single non-working date, plus a cancellation that wraps the rest day it undoes.
 */
using System;

namespace CADLibWorkMgmt.Facts
{
	public class OneTimeRestday
	{
		public readonly DateTime Date;

		public OneTimeRestday(DateTime date)
		{
			Date = date;
		}
	}

	public class CanceledRestday
	{
		public readonly OneTimeRestday Restday;
		public CanceledRestday(OneTimeRestday restday)
		{
			this.Restday = restday;
		}
	}
}
