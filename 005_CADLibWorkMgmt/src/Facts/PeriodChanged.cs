/*
 * Immutable fact requesting new start and end dates for one period inside a parent's period
 * collection. Equality through Comparer is by period identity only, so two changes to the same
 * period match whatever their dates.
 */
using System;
using System.Collections.Generic;
using NExtensions;

namespace CADLibWorkMgmt.Facts
{
	public class PeriodChanged
	{
		public readonly IWorkItem Parent;
		public readonly IPeriodsCollection Periods;
		public readonly Period Period;
		public readonly DateTime NewStart;
		public readonly DateTime NewEnd;

		public PeriodChanged(IWorkItem parent, IPeriodsCollection periods, Period period, DateTime newStart, DateTime newEnd) 
		{
			Parent = parent;
			Periods = periods;
			this.Period = period;
			NewStart = newStart;
			NewEnd = newEnd;
		}

		/// <summary>
		/// Computes the end from the start; for example, a function adding five days yields a
		/// NewEnd five days after NewStart.
		/// </summary>
		public PeriodChanged(IWorkItem parent, IPeriodsCollection periods, Period period, DateTime start, Func<DateTime, DateTime> calcEnd) : 
			this(parent, periods, period, start, calcEnd(start))
		{

		}

		public override string ToString() 
		{
            return "CHANGED {0} -> {1} - {2}".With(Period, NewStart.ToShortDateString(), NewEnd.ToShortDateString());
        }

        public override int GetHashCode()
        {
            // Hashes the period's creation fact, so facts that Comparer finds equal always share a
            // hash.
            return Period.CreationFact.GetHashCode();
        }

        public static readonly IEqualityComparer<PeriodChanged> Comparer = new _Comparer();
        private class _Comparer : IEqualityComparer<PeriodChanged>
        {
            public bool Equals(PeriodChanged x, PeriodChanged y)
            {
                // Compares only the Period references; dates, parent and collection are ignored.
                return object.ReferenceEquals(x.Period, y.Period);
            }

            public int GetHashCode(PeriodChanged obj)
            {
                return obj.GetHashCode();
            }
        }
	}
}
