/*
 * Dependency between two work items, linking a chosen endpoint (start or finish) of the
 * predecessor to one of the successor. The current lag is not stored but recalculated on demand
 * through a Dependent value, using both items' first planned periods. The lag asked for at
 * creation is kept separately in RequestedLag. Links compare equal by predecessor and successor
 * alone, so endpoints and lag do not affect equality.
 */
using System;
using System.Linq;
using Dependency;
using NExtensions;

namespace CADLibWorkMgmt.Facts
{
	public class TaskLink
	{
		public readonly IWorkItem Predecessor;
		public readonly Endpoint PredecessorEndpoint;
		public readonly IWorkItem Successor;
		public readonly Endpoint SuccessorEndpoint;
		
		public readonly Dependent<int> mLag;
		public readonly int RequestedLag;

		public TaskLink(IWorkItem predecessor, Endpoint predecessorEndpoint, IWorkItem successor, Endpoint successorEndpoint, int requestedLag)
		{
			Predecessor = predecessor;
			PredecessorEndpoint = predecessorEndpoint;
			Successor = successor;
			SuccessorEndpoint = successorEndpoint;
			
			this.mLag = new Dependent<int>(calcLag);
			this.RequestedLag = requestedLag;
		}

		public override string ToString() 
		{
			// Positive lag gets a plus sign, as in "(lag=+2)"; zero prints "(lag=0)" and negatives
			// carry their own minus.
			return "'{0}' --> '{1}' (lag={2}{3})".With(Predecessor, Successor, Lag > 0 ? "+" : "", Lag);
		}

		public int Lag { get { return mLag; } }

		public override bool Equals(object obj)
		{
			var link = obj as TaskLink;
			return link != null && this.Predecessor.Equals(link.Predecessor) && this.Successor.Equals(link.Successor);
		}

		public override int GetHashCode()
		{
			// Because the predecessor's hash is scaled by 17, swapping predecessor and successor
			// generally gives a different hash.
			return Predecessor.CreationFact.GetHashCode() * 17 + Successor.CreationFact.GetHashCode();
		}

		public bool Equals(TaskLink link)
		{
			// Here == is reference comparison, both for the link and for the two items.
			return this == link || (Predecessor == link.Predecessor && Successor == link.Successor);
		}

		public bool StartFinish { get { return PredecessorEndpoint == Endpoint.Start && SuccessorEndpoint == Endpoint.Finish; } }
		public bool StartStart { get { return PredecessorEndpoint == Endpoint.Start && SuccessorEndpoint == Endpoint.Start; } }
		public bool FinishStart { get { return PredecessorEndpoint == Endpoint.Finish && SuccessorEndpoint == Endpoint.Start; } }
		public bool FinishFinish { get { return PredecessorEndpoint == Endpoint.Finish && SuccessorEndpoint == Endpoint.Finish; } }


		private int calcLag()
		{
			var predecessorPeriods = Predecessor.PlannedPeriods;
			var successorPeriods = Successor.PlannedPeriods;
            // If either item has no planned periods, the lag is 0.
            if (!predecessorPeriods.Any() || !successorPeriods.Any()) 
                return 0;

            var p = predecessorPeriods.First();
            var s = successorPeriods.First();
            DateTime from, to;
            int delta = 0;
            // The offset depends on which endpoints are compared: start-finish adds 1,
            // finish-start subtracts 1, and links between matching endpoints add nothing.
            if (StartFinish) 
            {
                from = p.Start;
                to = s.End;
                delta = 1;
            }
            else if (StartStart) 
            {
                from = p.Start;
                to = s.Start;
            }
            else if (FinishStart) 
            {
                from = p.End;
                to = s.Start;
                delta = -1;
            }
            else
            {    // Finish-Finish
                from = p.End;
                to = s.End;
            }

            // The working-day count uses the calendar of the predecessor's first future period.
            // For example, a finish-start link with a difference of 1 gives a lag of 0.
            return ((FuturePeriod)Predecessor.FuturePeriods.First()).calendar.WorkingDaysDiff(to, from, WorkCalendar.IsCurrentHoliday) + delta;
		}
	}
}
