/*
 * Keeps, for each date period, a set of values that hold during it, and answers whether a value
 * holds on a given date. A period is a DateRange whose missing low or high bound leaves that side
 * open. Add reuses a period with the same bounds or appends a new one. The Remove variants take a
 * value out of the periods that cover the affected dates and then re-add it over the day-granular
 * remainders before or after, splitting a period instead of shrinking it in place.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using FLib;
using NAlgorithms;
using NExtensions;

namespace CADLibWorkMgmt {
    internal class DateMap<T> {
        private readonly List<DateRange<T>> mPeriods = new List<DateRange<T>>();

        public bool Contains(DateTime date, T value) =>
            mPeriods.Any(p => p.Contains(date) && p.ContainsValue(value));

        public void Add(T value) =>
            Add(None<DateTime>.Value, None<DateTime>.Value, value);

        public void Add(DateTime low, DateTime high, T value) =>
            Add(low.ToOption(), high.ToOption(), value);

        public void Add(Option<DateTime> low, Option<DateTime> high, T value) {
            // Merging on equal bounds keeps one value set per distinct period rather than one
            // period per Add call.
            var p = mPeriods.Find(g => g.Equals(low, high));

            if (p == null) {
                p = new DateRange<T>(low, high);
                mPeriods.Add(p);
            }

            p.AddValue(value);
        }

        public void AddFutureValue(DateTime fromDate, T value) {
            var p = from p2 in mPeriods
                    where p2.Low.SelectOrFalse(d => d == fromDate) && !p2.High.HasValue
                    select p2;

            // Only an open-ended period starting exactly on fromDate is reused; any other
            // overlapping period is left as is.
            if (p.Any()) {
                p.First().AddValue(value);
            }
            else {
                Add(fromDate.ToOption(), None<DateTime>.Value, value);
            }
        }

        public void AddPastValue(DateTime tillDate, T value) {
            var p = from p2 in mPeriods
                    where !p2.Low.HasValue && p2.High.SelectOrFalse(d => d == tillDate)
                    select p2;

            if (p.Any()) {
                p.First().AddValue(value);
            }
            else {
                Add(None<DateTime>.Value, tillDate.ToOption(), value);
            }
        }


        public void Remove(T value) => periodsContainingValue(value).Iter(p => p.RemoveValue(value));

        public void Remove(DateTime date, T value) =>
            periodsContainingDateAndValue(date, value).Iter(p => p.RemoveValue(value));

        public void RemoveOneTimeValue(DateTime date, T value) {
            var beforeDate = date.AddDays(-1);
            var afterDate = date.AddDays(+1);

            // ToList fixes the matching periods before the Add calls below append to mPeriods;
            // enumerating the live query while adding would throw InvalidOperationException.
            var ps = periodsContainingDateAndValue(date, value).ToList();

            ps.Iter(p => p.RemoveValue(value));

            // Example: a value held over day 1 to day 10 and removed on day 5 is re-added over day
            // 1 to day 4 here and over day 6 to day 10 below; an open low bound passes the test as
            // true.
            ps.Where(p => p.Low.Select(low => low <= beforeDate, true)).Iter(p => {
                Add(p.Low, beforeDate.ToOption(), value);
            });

            ps.Where(p => p.High.Select(high => afterDate <= high, true)).Iter(p => {
                Add(afterDate.ToOption(), p.High, value);
            });
        }

        public void RemoveFutureValue(DateTime fromDate, T value) {
            var beforeFromDate = fromDate.AddDays(-1);

            var ps = (from p in mPeriods
                      let h = p.High
                      where h.Select(high => fromDate <= high, true) && p.ContainsValue(value)
                      select p).ToList();

            ps.Iter(p => p.RemoveValue(value));

            // A period starting after the day before fromDate gets no remainder, so the value is
            // dropped from it entirely; day 1 to day 10 with fromDate day 5 leaves day 1 to day 4.
            ps.Where(p => p.Low.Select(low => low <= beforeFromDate, true)).Iter(p => {
                Add(p.Low, beforeFromDate.ToOption(), value);
            });
        }

        public void RemovePastValue(DateTime tillDate, T value) {
            var afterTillDate = tillDate.AddDays(+1);

            var ps = (from p in mPeriods
                      let l = p.Low
                      where l.Select(low => low <= tillDate, true) && p.ContainsValue(value)
                      select p).ToList();

            ps.Iter(p => p.RemoveValue(value));

            ps.Where(p => p.High.Select(high => afterTillDate <= high, true)).Iter(p => {
                Add(afterTillDate.ToOption(), p.High, value);
            });
        }

        private IEnumerable<DateRange<T>> periodsContainingValue(T value) =>
            mPeriods.Where(p => p.ContainsValue(value));

        private IEnumerable<DateRange<T>> periodsContainingDateAndValue(DateTime date, T value) =>
            mPeriods.Where(p => p.Contains(date) && p.ContainsValue(value));
    }

    /// <summary>
    /// The values sit in a HashSet, so adding one twice stores it once and removing an absent one
    /// does nothing.
    /// </summary>
    internal class DateRange<T> : InfRange<DateTime> {
        private readonly HashSet<T> mValues = new HashSet<T>();

        public DateRange(Option<DateTime> low, Option<DateTime> high) : base(low, high) {
        }

        public bool ContainsValue(T value) => mValues.Contains(value);

        public void AddValue(T value) => mValues.Add(value);

        public void RemoveValue(T value) => mValues.Remove(value);
    }
}
