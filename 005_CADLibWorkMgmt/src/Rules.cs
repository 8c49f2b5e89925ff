/*
 * Holds lookup tables indexed by task endpoint (0 for start, 1 for finish) and defines three
 * positive integer id wrappers. The static constructor fills every table once. Callers index a
 * table with an Endpoint to get either a correction value or a function that picks the earliest
 * start or latest end from a set of periods or a work item. Some functions are built from others:
 * Date uses ExtremePlannedPeriod, which uses ExtremePeriod, so all entries exist before any of
 * them runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NData;
using NExtensions;
using CADLibWorkMgmt.Facts;
using Gantt;

namespace CADLibWorkMgmt
{
	class Rules
	{
		/// <summary>
		/// A 2x2 table read as [predecessor endpoint, successor endpoint]. The int indexer is
		/// internal and used only to fill it. The public one casts the Endpoint to int, so an
		/// endpoint value outside 0 and 1 throws IndexOutOfRangeException.
		/// </summary>
		public class LinkRule<T>
		{
			internal T this[int pred, int succ]
			{
				get { return mData[pred, succ]; }
				set { mData[pred, succ] = value; }
			}
			public T this[Endpoint pred, Endpoint succ] { get { return this[(int) pred, (int) succ]; } }
			T[,] mData = new T[2,2];
		}
		/// <summary>
		/// A two-entry table read by a single endpoint. The setter is internal, so only Rules fills
		/// it, and the public indexer casts the same way as LinkRule.
		/// </summary>
		public class EndpointRule<T>
		{
			internal T this[int endpoint]
			{
				get { return mData[endpoint]; }
				set { mData[endpoint] = value; }
			}
			public T this[Endpoint endpoint] { get { return this[(int) endpoint]; } }
			T[] mData = new T[2];
		}
		/// <summary>
		/// These raw indices give the intended entry only while they equal (int)Endpoint.Start and
		/// (int)Endpoint.Finish, because readers go through the casting indexers.
		/// </summary>
		const int Start = 0, Finish = 1;
		public static readonly LinkRule<int> DayDiffCorrection = new LinkRule<int>();
		public static readonly EndpointRule<Endpoint> OtherEndpoint = new EndpointRule<Endpoint>();
		public static readonly EndpointRule<Func<IEnumerable<IPeriod>, DateTime>> ExtremeDate = new EndpointRule<Func<IEnumerable<IPeriod>, DateTime>>();
		public static readonly EndpointRule<Func<IEnumerable<IPeriod>, IPeriod>> ExtremePeriod = new EndpointRule<Func<IEnumerable<IPeriod>, IPeriod>>();
		public static readonly EndpointRule<Func<IEnumerable<FuturePeriod>, TaskLink, DateTime>> FutureExtremeDate = new EndpointRule<Func<IEnumerable<FuturePeriod>, TaskLink, DateTime>>();
		public static readonly EndpointRule<Func<IEnumerable<FuturePeriod>, TaskLink, FuturePeriod>> FutureExtremePeriod = new EndpointRule<Func<IEnumerable<FuturePeriod>, TaskLink, FuturePeriod>>();
		public static readonly EndpointRule<Func<IWorkItem, IPeriod>> ExtremePlannedPeriod = new EndpointRule<Func<IWorkItem, IPeriod>>();
		public static readonly EndpointRule<Func<IWorkItem, DateTime>> Date = new EndpointRule<Func<IWorkItem, DateTime>>();
		public static readonly EndpointRule<Func<DateTime, DateTime, DateTime>> Date2 = new EndpointRule<Func<DateTime, DateTime, DateTime>>();
		static Rules()
		{
			// For example, a Finish predecessor linked to a Start successor reads [1,0] and gets
			// -1. Links between like endpoints get 0.
			DayDiffCorrection[Start, Start] = 0;
			DayDiffCorrection[Start, Finish] = 1;
			DayDiffCorrection[Finish, Start] = -1;
			DayDiffCorrection[Finish, Finish] = 0;

			OtherEndpoint[Start] = Endpoint.Finish;
			OtherEndpoint[Finish] = Endpoint.Start;

			// Aggregate has no seed, so an empty sequence throws InvalidOperationException. The
			// comparisons are strict, so ties keep the later element: for starts 3, 1, 1 the
			// second period with start 1 wins.
			ExtremePeriod[Start] = periods => periods.Aggregate((p, q) => p.Start <  q.Start ? p : q);
			ExtremePeriod[Finish] = periods => periods.Aggregate((p, q) => p.End > q.End ? p : q);

			// Same selection, but each period's start or end is computed for the given link by
			// CalcStart or CalcEnd. These are called afresh on both sides of every comparison, so
			// the kept period is evaluated again at each step.
			FutureExtremePeriod[Start] = (periods, link) => periods.Aggregate((p, q) => p.CalcStart(link) < q.CalcStart(link) ? p : q);
			FutureExtremePeriod[Finish] = (periods, link) => periods.Aggregate((p, q) => p.CalcEnd(link) > q.CalcEnd(link) ? p : q);

			// Returns the date of the period chosen above: its Start for the start endpoint, its
			// End for the finish endpoint.
			ExtremeDate[Start] = periods => ExtremePeriod[Start](periods).Start;
			ExtremeDate[Finish] = periods => ExtremePeriod[Finish](periods).End;

			// Recomputes CalcStart or CalcEnd on the chosen period to return its date, which is
			// the same value the selection compared.
			FutureExtremeDate[Start] = (periods, link) => FutureExtremePeriod[Start](periods, link).CalcStart(link);
			FutureExtremeDate[Finish] = (periods, link) => FutureExtremePeriod[Finish](periods, link).CalcEnd(link);

			// Applies to the item's PlannedPeriods, so an item with no planned periods throws.
			ExtremePlannedPeriod[Start] = item => ExtremePeriod[Start](item.PlannedPeriods);
			ExtremePlannedPeriod[Finish] = item => ExtremePeriod[Finish](item.PlannedPeriods);

			// Picks one of an existing start/end pair by endpoint and ignores the other argument.
			Date2[Start] = (start, end) => start;
			Date2[Finish] = (start, end) => end;
			Date[Start] = item => ExtremePlannedPeriod[Start](item).Start;
			Date[Finish] = item => ExtremePlannedPeriod[Finish](item).End;
		}
	}

	/// <summary>
	/// Wraps a project id. The constructor rejects zero and negatives with ArgumentException, but
	/// default(idProject) still holds 0 because a struct default skips the constructor. Conversion
	/// to int is implicit. Conversion from int is explicit because it can throw. Equals also
	/// requires the exact runtime type, while == compares values only.
	/// </summary>
	public struct idProject
	{
		readonly int value;
		[DebuggerHidden]
		public int Value { get { return value; } }
		public static readonly idProject MinValue = new idProject(1);
		[DebuggerHidden]
		public idProject(int val)
		{
			if (val <= 0) throw new ArgumentException("Non-positive idProject");
			value = val;
		}
		[DebuggerHidden]
		public static int Val(idProject val) { return val.Value; }
		[DebuggerHidden]
		public override string ToString() { return value.ToString(); }
		[DebuggerHidden]
		public override int GetHashCode() { return value.GetHashCode(); }
		[DebuggerHidden]
		public override bool Equals(object obj) { return obj != null && GetType() == obj.GetType() && value == ((idProject)obj).value; }
		[DebuggerHidden]
		public static bool operator == (idProject a, idProject b) { return a.value == b.value; }
		[DebuggerHidden]
		public static bool operator != (idProject a, idProject b) { return a.value != b.value; }
		[DebuggerHidden]
		public static implicit operator int(idProject val) { return val.Value; }
		[DebuggerHidden]
		public static explicit operator idProject(int val) { return new idProject(val); }
	}

	/// <summary>
	/// Same wrapper pattern as idProject, for work ids. Being a distinct type, it keeps work and
	/// project ids from being swapped without a cast.
	/// </summary>
	public struct idWork
	{
		readonly int value;
		[DebuggerHidden]
		public int Value { get { return value; } }
		public static readonly idWork MinValue = new idWork(1);
		[DebuggerHidden]
		public idWork(int val)
		{
			if (val <= 0) throw new ArgumentException("Non-positive idWork");
			value = val;
		}
		[DebuggerHidden]
		public static int Val(idWork val) { return val.Value; }
		[DebuggerHidden]
		public override string ToString() { return value.ToString(); }
		[DebuggerHidden]
		public override int GetHashCode() { return value.GetHashCode(); }
		[DebuggerHidden]
		public override bool Equals(object obj) { return obj != null && GetType() == obj.GetType() && value == ((idWork)obj).value; }
		[DebuggerHidden]
		public static bool operator == (idWork a, idWork b) { return a.value == b.value; }
		[DebuggerHidden]
		public static bool operator != (idWork a, idWork b) { return a.value != b.value; }
		[DebuggerHidden]
		public static implicit operator int(idWork val) { return val.Value; }
		[DebuggerHidden]
		public static explicit operator idWork(int val) { return new idWork(val); }
	}

	/// <summary>
	/// Same wrapper pattern, for custom attribute ids. MinValue is 1, the smallest value the
	/// constructor accepts.
	/// </summary>
	public struct idCustomAttribute
	{
		readonly int value;
		[DebuggerHidden]
		public int Value { get { return value; } }
		public static readonly idCustomAttribute MinValue = new idCustomAttribute(1);
		[DebuggerHidden]
		public idCustomAttribute(int val)
		{
			if (val <= 0) throw new ArgumentException("Non-positive idCustomAttribute");
			value = val;
		}
		[DebuggerHidden]
		public static int Val(idCustomAttribute val) { return val.Value; }
		[DebuggerHidden]
		public override string ToString() { return value.ToString(); }
		[DebuggerHidden]
		public override int GetHashCode() { return value.GetHashCode(); }
		[DebuggerHidden]
		public override bool Equals(object obj) { return obj != null && GetType() == obj.GetType() && value == ((idCustomAttribute)obj).value; }
		[DebuggerHidden]
		public static bool operator == (idCustomAttribute a, idCustomAttribute b) { return a.value == b.value; }
		[DebuggerHidden]
		public static bool operator != (idCustomAttribute a, idCustomAttribute b) { return a.value != b.value; }
		[DebuggerHidden]
		public static implicit operator int(idCustomAttribute val) { return val.Value; }
		[DebuggerHidden]
		public static explicit operator idCustomAttribute(int val) { return new idCustomAttribute(val); }
	}
}
