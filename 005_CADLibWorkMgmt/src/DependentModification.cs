/*
 * Works out how a pending schedule modification changes the working-day lag of task links, and
 * writes the changed periods back to the model. Changed periods are split into those the
 * IndependentModification changed directly and those that moved as a consequence. Each set's
 * owning work items feed one of two lag calculators, whose merged and de-duplicated results are
 * held in a LagCorrectionData inside a Dependent. The Can properties read those lags, while the
 * Apply methods write only the independently changed periods and then any rest-day changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CADLibWorkMgmt.Facts;
using Dependency;
using NExtensions;

namespace CADLibWorkMgmt {
    public class DependentModification {
        public DependentModification(IndependentModification modification) {
            mModification = modification;
            mLagCorrectionData = new Dependent<LagCorrectionData>(calcLagCorrectionData, null);
        }
        /// <summary>
        /// True when at least one link touching a changed period gets a recalculated lag; no
        /// changed periods gives false.
        /// </summary>
        public bool CanApplyLagCorrection {
            get { return mLagCorrectionData.Value.FutureLags.Any(); }
        }
        /// <summary>
        /// False as soon as any link's new lag is smaller than its current Link.Lag; equal or
        /// longer lags pass, and an empty lag list gives true.
        /// </summary>
        public bool CanPreserveLags {
            get {
                return
                    !mLagCorrectionData.Value.FutureLags.Where(lag => lag.NewLag < lag.Link.Lag).Any();
            }
        }
        /// <summary>
        /// Writes each independently changed period's start and end into the model, then applies
        /// rest-day changes; periods that moved only as a consequence are not written.
        /// </summary>
        public void ApplyLagCorrection() {
            mLagCorrectionData.Value.FuturePeriods.Iter(
                p => {
                    model.ChangePeriod(p.CurrentPeriod, p.Start, p.End);
                });
            if (model.IndependentModification.HasRestdayChanges) {
                model.IndependentModification.ApplyRestdayChanges();
            }
        }
        /// <summary>
        /// Takes the same steps as ApplyLagCorrection: independent periods first, then rest-day
        /// changes when present.
        /// </summary>
        public void ApplyPreserveLags() {
            mLagCorrectionData.Value.FuturePeriods.Iter(
                p => {
                    model.ChangePeriod(p.CurrentPeriod, p.Start, p.End);
                });
            if (model.IndependentModification.HasRestdayChanges) {
                model.IndependentModification.ApplyRestdayChanges();
            }
        }
        /// <summary>
        /// For each item, incoming links (predecessors plus added links ending at it) and outgoing
        /// links (successors plus added links starting at it) are grouped by whether the other end
        /// is also in the set. A link leaving the set measures this item's future periods against
        /// the other end's planned ones.
        /// </summary>
        IEnumerable<FutureLag> calcFutureLagsFromIndependent(IEnumerable<IWorkItem> independentWorkItems) {
            return independentWorkItems.SelectMany(item => {
                var taskLinks =
                   item.Predecessors.Concat(
                       model.IndependentModification.AddedLinks.Where(
                           link => link.Successor.Equals(item))).GroupBy(
                        link => independentWorkItems.Contains(link.Predecessor));
                var dependentTaskLinks =
                    item.Successors.Concat(
                        model.IndependentModification.AddedLinks.Where(
                            link => link.Predecessor.Equals(item))).GroupBy(
                        link => independentWorkItems.Contains(link.Successor));

                // Incoming link from outside: this item, as successor, uses FuturePeriods; the
                // outside predecessor keeps PlannedPeriods.
                return taskLinks.Where(links => !links.Key)
                    .SelectMany(links => links.Select(link => new FutureLag {
                        Link = link,
                        NewLag = model.WorkCalendar.WorkingDaysDiff(
                            link,
                            s => s.FuturePeriods,
                            p => p.PlannedPeriods,
                            model.IndependentModification.IsHoliday)
                    }))
                    .Concat(
                        dependentTaskLinks.Where(links => !links.Key).SelectMany(links => links.Select(link => new FutureLag {
                            Link = link,
                            NewLag = model.WorkCalendar.WorkingDaysDiff(
                                link,
                                s => s.PlannedPeriods,
                                p => p.FuturePeriods,
                                model.IndependentModification.IsHoliday)
                        })))
                    .Concat((taskLinks.Where(links => links.Key).Concat(dependentTaskLinks.Where(links => links.Key)))
                        .SelectMany(
                            links => links.Select(link => new FutureLag {
                                Link = link,
                                NewLag = model.WorkCalendar.WorkingDaysDiff(
                                    link,
                                    s => s.FuturePeriods,
                                    p => p.FuturePeriods,
                                    model.IndependentModification.IsHoliday)
                            })));
            });
        }
        /// <summary>
        /// Mirrors calcFutureLagsFromIndependent with roles swapped: the item in this set is
        /// measured on PlannedPeriods and the outside end on FuturePeriods. Links with both ends in
        /// this set produce no entry.
        /// </summary>
        IEnumerable<FutureLag> calcFutureLagsFromDependent(IEnumerable<IWorkItem> dependentWorkItems) {
            return dependentWorkItems.SelectMany(item => {
                var taskLinks =
                   item.Predecessors.Concat(
                       model.IndependentModification.AddedLinks.Where(
                           link => link.Successor.Equals(item))).GroupBy(
                        link => dependentWorkItems.Contains(link.Predecessor));
                var dependentTaskLinks =
                    item.Successors.Concat(
                        model.IndependentModification.AddedLinks.Where(
                            link => link.Predecessor.Equals(item))).GroupBy(
                        link => dependentWorkItems.Contains(link.Successor));

                return taskLinks.Where(links => !links.Key)
                    .SelectMany(links => links.Select(link => new FutureLag {
                        Link = link,
                        NewLag = model.WorkCalendar.WorkingDaysDiff(
                            link,
                            s => s.PlannedPeriods,
                            p => p.FuturePeriods,
                            model.IndependentModification.IsHoliday)
                    }))
                    .Concat(
                        dependentTaskLinks.Where(links => !links.Key).SelectMany(links => links.Select(link => new FutureLag {
                            Link = link,
                            NewLag = model.WorkCalendar.WorkingDaysDiff(
                                link,
                                s => s.FuturePeriods,
                                p => p.PlannedPeriods,
                                model.IndependentModification.IsHoliday)
                        })));
            });
        }
        /// <summary>
        /// FuturePeriods holds only independently changed periods, which the Apply methods write;
        /// FutureLags holds lags from both calculators.
        /// </summary>
        class LagCorrectionData {
            public List<FuturePeriod> FuturePeriods;
            public List<FutureLag> FutureLags;
        }
        LagCorrectionData calcLagCorrectionData() {
            var independentPeriods = model.IndependentModification.ChangedPeriods.Where(p => mModification.IsIndependentlyChangedPeriod(p.CurrentPeriod)).ToList();
            var dependentPeriods = model.IndependentModification.ChangedPeriods.Where(p => !mModification.IsIndependentlyChangedPeriod(p.CurrentPeriod)).ToList();

            // Owners are de-duplicated so an item with several changed periods is visited once;
            // Distinct drops entries equal in both Link and NewLag, so a link can stay twice if
            // its two lags differ.
            var futureLags =
                    calcFutureLagsFromIndependent(
                        independentPeriods.Select(
                            p => p.CurrentPeriod.Owner).Distinct()).Concat(
                    calcFutureLagsFromDependent(
                        dependentPeriods.Select(
                            p => p.CurrentPeriod.Owner).Distinct())).Distinct(new FutureLag()).ToList();
            return new LagCorrectionData {
                FuturePeriods = independentPeriods,
                FutureLags = futureLags
            };
        }
        /// <summary>
        /// Serves both as a lag record and, through a blank instance, as its own comparer; hashing
        /// by Link alone agrees with Equals, since equal entries share a Link.
        /// </summary>
        class FutureLag : IEqualityComparer<FutureLag> {
            public TaskLink Link;
            public int NewLag;

            public bool Equals(FutureLag a, FutureLag b) {
                return a.Link.Equals(b.Link) && a.NewLag == b.NewLag;
            }

            public int GetHashCode(FutureLag lag) {
                return lag.Link.GetHashCode();
            }
        }
        readonly IndependentModification mModification;
        readonly Dependent<LagCorrectionData> mLagCorrectionData;
        WorkMgmtModel model {
            get { return mModification.Model; }
        }
        WorkCalendar workCalendar {
            get { return model.WorkCalendar; }
        }
    }
}
