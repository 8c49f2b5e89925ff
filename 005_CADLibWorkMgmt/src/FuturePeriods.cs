/*
 * Presents a work item's periods, as chosen by a supplied selector, as FuturePeriod objects that
 * can be enumerated as IPeriod.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DependencyCollections;
using NExtensions;

namespace CADLibWorkMgmt {
    public class FuturePeriods : IEnumerable<IPeriod> {
        public FuturePeriods(WorkMgmtModel model, IWorkItem item, Func<IWorkItem, IEnumerable<IPeriod>> getPeriods) {
            // Each period from getPeriods(item) is wrapped in a FuturePeriod keyed by its
            // CurrentPeriod; the cast requires every period to be a Period.
            mPeriods = new DependentList<IPeriod, FuturePeriod>(
                () => getPeriods(item),
                           futurePeriod => futurePeriod.CurrentPeriod,
                           period => new FuturePeriod(model, (Period) period));
        }
        public override string ToString() {
            if (!mPeriods.Any()) {
                return string.Empty;
            }
            // Shows only the first future period followed by an ellipsis.
            return "{0}, ...".With(mPeriods.First());
        }
        public IEnumerator<IPeriod> GetEnumerator() {
            return mPeriods.Value.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
        readonly DependentList<IPeriod, FuturePeriod> mPeriods;
    }
}
