/*
 * Creation fact for a period. The base keeps the period with its initial start and end, and this
 * class adds the owning item and a function yielding that item's period collection.
 */
using System;

namespace CADLibWorkMgmt.Facts
{
	public class PeriodCreated : CreatedFact<Period, DateTime, DateTime>
	{
		public readonly IWorkItem Parent;
		public readonly Func<IWorkItem, IPeriodsCollection> GetPeriods;

		public PeriodCreated(IWorkItem parent, Period period, DateTime initialStart, DateTime initialEnd, Func<IWorkItem, IPeriodsCollection> getPeriods) : 
			base(period, initialStart, initialEnd) 
		{
			Parent = parent;
			GetPeriods = getPeriods;
		}

		/// <summary>
		/// These give names to the base's generic first and second values.
		/// </summary>
		public DateTime InitialStart { get { return InitialFirst; } }
		public DateTime InitialEnd { get { return InitialSecond; } }
	}
}
