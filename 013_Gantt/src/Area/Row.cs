/*
 * Base class for a header row: indexed access to its cells, and date-to-X mapping that throws
 * NotSupportedException unless a row overrides it.
 */
namespace Gantt.Area
{
    using System;
    using System.Collections.Generic;
    using FLib;

    abstract class Row
    {
        protected readonly TimeScaleArea mOwner;

        public abstract Cell this[int index] { get; }
        public abstract IEnumerable<Cell> Cells { get; }

        public Row(TimeScaleArea owner)
        {
            mOwner = owner;
        }

        /// <summary>
        /// DayRow, DayOfWeekRow and MonthRow override both mappings; QuarterRow and YearRow keep
        /// these throwing versions.
        /// </summary>
        public virtual int AbscissFromDate(DateTime date, bool bAtStart) { throw new NotSupportedException(); }
        public virtual DateTime DateFromAbsciss(DateTime start, int x) { throw new NotSupportedException(); }
    }
}
