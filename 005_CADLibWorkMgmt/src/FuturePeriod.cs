/*
 * Projects where a work item's period will start and end once the model's pending modifications
 * take effect: changed periods, added or removed links, added or removed rest days, moved parents
 * and children's future periods. Each endpoint gathers candidate dates from those sources, drops
 * those that do not move or are flagged to be ignored, and keeps the one that moves furthest from
 * the current period. With no candidate left, the current period's own date is kept. Linked
 * candidates read the future periods of the neighbouring items, so the model's LinkStack is pushed
 * and popped around each such calculation to mark cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dependency;

using NExtensions;
using FLib;
using NAlgorithms;

using CADLibWorkMgmt.Facts;

namespace CADLibWorkMgmt {

/// <summary>
/// Future view of one current Period: Start and End are derived from the model's pending
/// modifications rather than stored.
/// </summary>
public class FuturePeriod : IPeriod {
  public FuturePeriod(WorkMgmtModel model, Period currentPeriod) {
    CurrentPeriod = currentPeriod;
    mModel        = model;
    // Start and End are produced on demand by calcDate through Dependent wrappers and read back by
    // casting those wrappers.
    mStart        = new Dependent<DateTime>(() => calcDate(Endpoint.Start), null);
    mEnd          = new Dependent<DateTime>(() => calcDate(Endpoint.Finish), null);

    // Candidate lists are kept apart for the start endpoint and the finish endpoint, and both
    // lists feed the choice of either endpoint's date.
    mFutureStarts = new Dependent<List<IFutureEndpointDate>>(() => calcFutureEndpointDates(Endpoint.Start).ToList(), null);
    mFutureEnds   = new Dependent<List<IFutureEndpointDate>>(() => calcFutureEndpointDates(Endpoint.Finish).ToList(), null);
  }

  /// <summary>
  /// True as soon as either projected endpoint differs from the current period.
  /// </summary>
  public bool IsDifferent { get { return (Start != CurrentPeriod.Start)
                                      || (End   != CurrentPeriod.End); } }

  public override string ToString () { return "{0} - {1} ({2})".With(Start, End, Owner); }

  public IWorkItem       Owner       { get { return CurrentPeriod.Owner;           } }
  internal WorkCalendar  calendar    { get { return mModel.WorkCalendar;           } }
  private  IndependentModification modification { get { return mModel.IndependentModification; } }
 
  internal Func<DateTime, bool, bool> isHoliday { get { return modification.IsHoliday; } }

  public DateTime Start { get { return (DateTime)mStart; } }
  public DateTime End   { get { return (DateTime)mEnd;   } }

  /// <summary>
  /// Counts the days from Start to End that the work calendar, with the pending holiday changes,
  /// does not treat as holidays.
  /// </summary>
  public double Duration (EPeriods periods) {
    return (from day in Start.Days (End) where !calendar.IsHoliday (day, isHoliday) select day).Count ();
  }

  /// <summary>
  /// These drop every candidate built from excludeLink, or from a link that would close a cycle, so
  /// a neighbour can ask for this period's dates without that link's own influence.
  /// </summary>
  public DateTime CalcStart (TaskLink excludeLink) { return calcDateOfExtremePeriod (Endpoint.Start,  d => d.IsCalculatedFromLink (excludeLink)); }
  public DateTime CalcEnd   (TaskLink excludeLink) { return calcDateOfExtremePeriod (Endpoint.Finish, d => d.IsCalculatedFromLink (excludeLink)); }

  private readonly static List<IFutureEndpointDate> empty = Empty<IFutureEndpointDate>.List;

  internal readonly Period        CurrentPeriod;
  private readonly WorkMgmtModel  mModel;
  private readonly Dependent<DateTime>                mStart;
  private readonly Dependent<DateTime>                mEnd;
  private readonly Dependent<List<IFutureEndpointDate>> mFutureStarts;
  private readonly Dependent<List<IFutureEndpointDate>> mFutureEnds;

  /// <summary>
  /// Nothing is excluded here, so this is the date the Start and End properties report.
  /// </summary>
  private DateTime calcDate (Endpoint endpoint) {
    return calcDateOfExtremePeriod (endpoint, Func.False);
  }

  /// <summary>
  /// The two filters keep only candidates that actually move an endpoint and are not flagged to be
  /// ignored, since a zero shift should never beat the current date.
  /// </summary>
  private DateTime calcDateOfExtremePeriod (Endpoint endpoint, Func<IFutureEndpointDate, bool> exclude) {
    var negativeDeltas = (from  d in Seq.Create (mFutureStarts.Value) where !exclude (d) where d.StartDiff != 0 || d.EndDiff != 0 where !d.ShouldBeIgnored select d).ToList ();
    var positiveDeltas = (from  d in Seq.Create (mFutureEnds  .Value) where !exclude (d) where d.StartDiff != 0 || d.EndDiff != 0 where !d.ShouldBeIgnored select d).ToList ();

    // Aggregate needs at least one element, which the Any check guarantees. With start shifts of 3
    // and -5 the second candidate wins, because 5 > 3; on a full tie HasMoreWeightThan returns
    // false, so the later candidate is kept.
    if (negativeDeltas.Any () || positiveDeltas.Any ()) {
      var aggregated = negativeDeltas.Concat (positiveDeltas).Aggregate ((d, t) => d.HasMoreWeightThan (t) ? d : t);
      return Rules.Date2[endpoint] (aggregated.Start, aggregated.End);
    }

    // No candidate moves anything, so the endpoint stays where the current period has it.
    return Rules.Date[endpoint] (CurrentPeriod);
  }

  /// <summary>
  /// Builds every candidate date for one endpoint. An independently changed period overrides all
  /// other sources, and children are used only when nothing else applies.
  /// </summary>
  private IEnumerable<IFutureEndpointDate> calcFutureEndpointDates (Endpoint endpoint) {
    var result = new List<IFutureEndpointDate> (8);

    if (modification.IsIndependentlyChangedPeriod (CurrentPeriod)) {
      var d = modification.IndependentPeriodChanged.ValueOrError ();
      // The new period's working-day span plus one is passed as a fixed duration, so the derived
      // opposite endpoint keeps the new period's length rather than the planned one.
      result.Add (new FutureIndependentEndpointDate (this, endpoint, Rules.Date2[endpoint] (d.NewStart, d.NewEnd), calendar.WorkingDaysDiff (d.NewEnd, d.NewStart, modification.IsHoliday) + 1));
    }
    else { 
      // Skip(1) drops the first element of the path GetReversedPath2 builds, and the rest is used
      // below as the parent chain.
      var parentPath = Owner.GetReversedPath2 (w => w.Parent.FirstOrDefault()).Skip (1).ToArray ();

      // When the owner is the predecessor of an added link, the current period itself becomes a
      // candidate.
      if (modification.AddedLinks.Any (link => link.Predecessor.Equals (Owner))) {
        result.Add (new FutureIndependentEndpointDate (this, endpoint, Rules.Date2 [endpoint] (CurrentPeriod.Start, CurrentPeriod.End)));
      }
      // Calck for added or removed restdays
      if (modification.AddedRestdays (CurrentPeriod.Start, CurrentPeriod.End).Any () || modification.RemovedRestdays (CurrentPeriod.Start, CurrentPeriod.End).Any ()) {
        // Starts from the current start and keeps the planned duration, so added or removed rest
        // days inside the period only push or pull the end.
        var estimatedInitialStart = CurrentPeriod.Start;
        // A rest day added on the start day itself pushes the start to the next working day after
        // it.
        if (modification.AddedRestdays (CurrentPeriod.Start, CurrentPeriod.Start).Any ())
          estimatedInitialStart = calendar.NextWorkingDay (CurrentPeriod.Start.AddDays (1), isHoliday);
        var estimatedEnd = calendar.End (estimatedInitialStart, (int)CurrentPeriod.Duration (EPeriods.Planned), isHoliday);
        result.Add (new FutureIndependentEndpointDate (this, endpoint, Rules.Date2 [endpoint] (estimatedInitialStart, estimatedEnd)));
      }
      // calc for modified parents of children
      if (modification.HasModifications) {
        // Only parents tied to other items by existing or added links count as moved parents.
        var parentWithSuccs = parentPath.Where (parent => parent.Successors.Any ()).ToArray ();
        var parentWithPreds = parentPath.Where (parent => parent.Predecessors.Any ()).ToArray ();

        // Every sequence concatenated here comes from parentPath, so this test can only pass when
        // parentPath has an element for First to take.
        if (parentWithSuccs.Concat (parentWithPreds).Concat (parentPath.Where (parent => modification.AddedLinks.Any (link => link.Predecessor == parent || link.Successor == parent))).ToArray ().Any ()) {
          var firstBornParent = parentPath.First ().FuturePeriods.First ();
          var oldBornParent = parentPath.First ().PlannedPeriods.First ();
          // The shift is measured in working days between the first parent's future start and its
          // planned start, using the current holidays. The same shift is then applied to this
          // period's start.
          var nParentDiff = calendar.WorkingDaysDiff (firstBornParent.Start, oldBornParent.Start, WorkCalendar.IsCurrentHoliday);
          if (endpoint == Endpoint.Start) {
            var estimatedStart = calendar.AddWorkingDays (CurrentPeriod.Start, nParentDiff);
            result.Add (new FutureIndependentEndpointDate (this, endpoint, estimatedStart));
          }
          else {
            var estimatedStart = calendar.AddWorkingDays (CurrentPeriod.Start, nParentDiff);
            // For the finish endpoint the shifted start is extended by the planned duration. For
            // example, a shift of 2 moves both ends two working days later.
            var estimatedEnd = calendar.End (estimatedStart, (int)CurrentPeriod.Duration (EPeriods.Planned));
            result.Add (new FutureIndependentEndpointDate (this, endpoint, estimatedEnd));
          }
        }
      }
      // Calc for added links
      var addedLinks = Owner.Predecessors.Concat (modification.AddedLinks.Where (link => link.Successor.Equals (Owner))).Where (link => link.SuccessorEndpoint == endpoint);
      // Existing predecessor links, plus added links ending at the owner, are joined to this
      // endpoint with sign +1 and compare the owner's current date with the predecessor's extreme
      // future date.
      if (addedLinks.Any ()) {
  	    var a = addedLinks.Select (link => new FutureLinkedEndpointDate (this, link, endpoint, +1, () => Rules.Date[link.SuccessorEndpoint] (CurrentPeriod), () => Rules.FutureExtremeDate[link.PredecessorEndpoint] (link.Predecessor.FuturePeriods.Cast<FuturePeriod> (), link)));
        result.AddRange (a);
      }
      // Calc for removed links
      var removedLinks = Owner.Successors.Where (link => link.PredecessorEndpoint == endpoint);
      // Successor links leaving this endpoint use sign -1 and compare the successor's extreme
      // future date with the owner's current date.
      if (removedLinks.Any ()) {
  	    var a = removedLinks.Select (link => new FutureLinkedEndpointDate (this, link, endpoint, -1, () => Rules.FutureExtremeDate[link.SuccessorEndpoint] (link.Successor.FuturePeriods.Cast<FuturePeriod> (), link), () => Rules.Date[link.PredecessorEndpoint] (CurrentPeriod)));
        result.AddRange (a);
      }

      // foreach child, take the child's endpoints
      if (!modification.HasModifications && !addedLinks.Any () && !removedLinks.Any ()) {
        // Each child candidate is bound to the child's own FuturePeriod, so its StartDiff and
        // EndDiff are measured against the child's current period, not this one.
        foreach (var child in Owner.Subitems) {
          foreach (FuturePeriod period in child.FuturePeriods) {
            var estimatedPeriod = new FutureIndependentEndpointDate (period, endpoint, Rules.Date2[endpoint] (period.Start, period.End));
            result.Add (estimatedPeriod);
          }
        }
      }
    }

    return result;
  }

  /// <summary>
  /// A candidate stores one endpoint date and derives the other endpoint from the calendar and a
  /// duration in working days.
  /// </summary>
  private abstract class FutureEndpointDate : IFutureEndpointDate {

  	protected readonly FuturePeriod mFuturePeriod;
  	protected readonly Endpoint     mEndpoint;

    public FutureEndpointDate (FuturePeriod futurePeriod, Endpoint endpoint) {
      mFuturePeriod = futurePeriod;
      mEndpoint =  endpoint;
    }

    protected abstract DateTime date     { get; }
    protected abstract int      duration { get; }

    /// <summary>
    /// The stored date fills its own endpoint. The other endpoint is computed from it, which is why
    /// Start and End can call each other without looping.
    /// </summary>
    public DateTime Start { get { return (mEndpoint == Endpoint.Start)  ? date : mFuturePeriod.calendar.Start (End,   duration, mFuturePeriod.modification.IsHoliday); } }
    public DateTime End   { get { return (mEndpoint == Endpoint.Finish) ? date : mFuturePeriod.calendar.End   (Start, duration, mFuturePeriod.modification.IsHoliday); } }

  	/// <summary>
  	/// Diffs are whole calendar days, truncated toward zero, against the current period of the
  	/// FuturePeriod the candidate was built with.
  	/// </summary>
  	public int StartDiff { get { return (int)Start.Subtract (mFuturePeriod.CurrentPeriod.Start).TotalDays; } }
  	public int EndDiff   { get { return (int)End  .Subtract (mFuturePeriod.CurrentPeriod.End  ).TotalDays; } }

  	public abstract bool IsCalculatedFromLink (TaskLink link);

  	/// <summary>
  	/// Compares absolute start shifts first and uses absolute end shifts only on a tie. It casts
  	/// other to FutureEndpointDate, so every IFutureEndpointDate passed in must derive from that
  	/// class.
  	/// </summary>
  	public bool HasMoreWeightThan (IFutureEndpointDate other) {
      var absDiff1 = Math.Abs (StartDiff);
      var absDiff2 = Math.Abs (((FutureEndpointDate)other).StartDiff);
  	  		    if (absDiff1 > absDiff2) return true;
  		        if (absDiff1 < absDiff2) return false;

      var absDif1 = Math.Abs (EndDiff);
      var absDif2 = Math.Abs (((FutureEndpointDate)other).EndDiff);
	    if (absDif1 > absDif2) return true;
      return false;
  	}

  	public abstract bool ShouldBeIgnored { get; }
  }

  /// <summary>
  /// The common shape of candidate dates, kept private to FuturePeriod.
  /// </summary>
  private interface IFutureEndpointDate {
    DateTime Start    { get; }
    DateTime End      { get; }

    int StartDiff { get; }
    int EndDiff   { get; }

    bool IsCalculatedFromLink (TaskLink link);
    bool HasMoreWeightThan    (IFutureEndpointDate date);
    bool ShouldBeIgnored      { get; }
  }

  /// <summary>
  /// A candidate with a fixed date that is never tied to a link and never ignored.
  /// </summary>
  private class FutureIndependentEndpointDate : FutureEndpointDate {

    public FutureIndependentEndpointDate (FuturePeriod futurePeriod, Endpoint endpoint, DateTime date) : base (futurePeriod, endpoint) {
      mDate	   = date;
      // Without an explicit duration, the current period's planned duration is read each time it
      // is asked for.
      mDuration = () => (int)mFuturePeriod.CurrentPeriod.Duration(EPeriods.Planned);
    }

    public FutureIndependentEndpointDate (FuturePeriod futurePeriod, Endpoint endpoint, DateTime date, int duration) : base (futurePeriod, endpoint) {
      mDate = date;
      mDuration = () => duration;
    }

  	private readonly DateTime mDate;
    private readonly Func<int> mDuration;

  	protected override DateTime date     { get { return mDate; } }
    protected override int      duration { get { return mDuration(); } }

    public override bool IsCalculatedFromLink (TaskLink link) { return false; }

    public override bool ShouldBeIgnored { get { return false; } }

    public override string ToString () { return "[{0}] {1} - {2}".With (mEndpoint, Start.ToShortDateString (), End.ToShortDateString ()); }
  }

  /// <summary>
  /// A candidate that keeps a link's lag. The date is the owner's current endpoint moved by Offset
  /// working days.
  /// </summary>
  private class FutureLinkedEndpointDate : FutureEndpointDate {

    public FutureLinkedEndpointDate (FuturePeriod futurePeriod, TaskLink link, Endpoint endpoint, int sign, Func<DateTime> succDate,  Func<DateTime> predDate) : base (futurePeriod, endpoint) {     
      mLink	          = link;
      mSign           = sign;
      mSuccessorDate  = new Dependent<DateTime>(() => succDate (),  null);
      mPredecessorDate= new Dependent<DateTime>(() => predDate (),  null);
      // The future lag is the working-day gap the link would have between the two dates produced
      // by the succDate and predDate functions.
      mFutureLag      = new Dependent<int>(() => futurePeriod.calendar.WorkingDaysDiff (mLink, mSuccessorDate.Value, mPredecessorDate.Value, futurePeriod.isHoliday), null);
      mOffset         = new Dependent<int>(calcOffset, null);
      mDate           = new Dependent<DateTime> (calcDate, null);
    }

  	private readonly TaskLink	   mLink;

  	private readonly int                mSign;
    private readonly Dependent<DateTime>  mSuccessorDate;
    private readonly Dependent<DateTime>  mPredecessorDate;
  	private readonly Dependent<int>       mFutureLag;
    private readonly Dependent<int>       mOffset;
    private readonly Dependent<DateTime>  mDate;

    public override string ToString () { return "{0} - {1}".With (Start.ToShortDateString(), End.ToShortDateString()); }

    protected override DateTime date     { get { return mDate.Value; } }
    protected override int      duration { get { return (int)mFuturePeriod.CurrentPeriod.Duration(EPeriods.Planned); } }

    public int FutureLag { get { return mFutureLag.Value; } }
    public int Offset    { get { return mOffset.Value;    } }

    /// <summary>
    /// True when a link with the same predecessor and successor is already on the stack, meaning
    /// this calculation sits inside its own chain.
    /// </summary>
    private bool completesCycle { get { return mFuturePeriod.mModel.LinkStack.Any (l => l.Predecessor.Equals (mLink.Predecessor) && l.Successor.Equals (mLink.Successor)); } }

    public override bool IsCalculatedFromLink (TaskLink link) { return link.Equals (mLink) || completesCycle; }

    public override bool ShouldBeIgnored { get { return isCalculatedFromUnchangedSuccessorDate || startOrEndsAtAddedRestday; } }

    /// <summary>
    /// A candidate on the predecessor side is ignored when the successor date it was built from
    /// still equals the successor's current date.
    /// </summary>
    private bool isCalculatedFromUnchangedSuccessorDate { get { return (mEndpoint == mLink.PredecessorEndpoint) && mSuccessorDate.Value == Rules.Date[mLink.SuccessorEndpoint] (mLink.Successor); } }
    /// <summary>
    /// A candidate whose start or end would fall on a newly added rest day is also ignored.
    /// </summary>
    private bool startOrEndsAtAddedRestday              { get { return mFuturePeriod.modification.AddedRestdays (Start, Start).Any () || mFuturePeriod.modification.AddedRestdays (End, End).Any (); } }

    /// <summary>
    /// With sign +1, a current gap of 5 and a future lag of 2, the offset is (5 - 2) * 1 = 3; with
    /// sign -1, gaps of 2 and 5 give (2 - 5) * -1 = 3.
    /// </summary>
    private int calcOffset (int nCurrentDayDiff) { return (nCurrentDayDiff - FutureLag) * mSign; }

    private DateTime calcDate() {
      // The link stays on the stack while neighbour dates are evaluated, so completesCycle can
      // detect re-entry; the finally block pops it even if the calculation throws.
      mFuturePeriod.mModel.LinkStack.Push (mLink);

      try {
  	    return mFuturePeriod.calendar.AddWorkingDays (Rules.Date[mEndpoint] (mFuturePeriod.CurrentPeriod), Offset, mFuturePeriod.modification.IsHoliday);
      }
  	  finally {
        mFuturePeriod.mModel.LinkStack.Pop();
      }
  	}

    /// <summary>
    /// Picks the current gap that the future lag is measured against: the requested lag for added
    /// links, otherwise the gap between planned dates on the two sides.
    /// </summary>
    private int calcOffset () {
      if (mFuturePeriod.modification.AddedLinks.Contains (mLink))
      return calcOffset (mLink.RequestedLag);

      // The owner is the predecessor, so the successor side uses the extreme date over its planned
      // periods; with no planned periods there is nothing to compare and the offset is 0.
      if (mLink.Predecessor.Equals(mFuturePeriod.Owner)) {
        if (mLink.Successor.PlannedPeriods.Any ()) {
          return calcOffset (mFuturePeriod.calendar.WorkingDaysDiff(mLink, Rules.ExtremeDate[mLink.SuccessorEndpoint] (mLink.Successor.PlannedPeriods), Rules.Date[mLink.PredecessorEndpoint] (mFuturePeriod.CurrentPeriod), WorkCalendar.IsCurrentHoliday));
        }
        return 0;
      }

      // The owner is the successor: the mirror case, taking the extreme planned date on the
      // predecessor side.
      if (mLink.Successor.Equals(mFuturePeriod.Owner)) {
        if (mLink.Predecessor.PlannedPeriods.Any ()) {
          return calcOffset (mFuturePeriod.calendar.WorkingDaysDiff(mLink, Rules.Date[mLink.SuccessorEndpoint] (mFuturePeriod.CurrentPeriod), Rules.ExtremeDate[mLink.PredecessorEndpoint] (mLink.Predecessor.PlannedPeriods), WorkCalendar.IsCurrentHoliday));
        }
        return 0;
      }

      return 7;
  	}
  }
}
}
