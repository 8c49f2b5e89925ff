/*
 * A header cell for one calendar day that shows its day-of-month number and sits at its ordinal
 * times the day column width.
 */
using System;
using System.Drawing;

namespace Gantt.Area {
	internal class Day : Cell {
		public Day(TimeScaleArea owner, DateTime day, int nOrdinal) : base(owner) {
			mDay= day.Date;
			mDayNumberString= day.Day.ToString();
			mOrdinal= nOrdinal;
			}
		public DateTime Date { get { return mDay; } }
		public override string Text { get{return mDayNumberString; } }

		/// <summary>
		/// Only X and Width are set. With ordinal 3 and a 20-pixel day column, X is 60.
		/// </summary>
		protected override Rectangle calcBounds() {
			return new Rectangle() { X= mOrdinal*mOwner.ColumnWidth(TimeScale.Day), Width= mOwner.ColumnWidth(TimeScale.Day) };
			}	// calcBounds

		private readonly DateTime mDay;
		private readonly string mDayNumberString;
		private readonly int mOrdinal;
		}	// Day
	}   // Gantt.Area
