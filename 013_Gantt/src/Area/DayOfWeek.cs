/*
 * A header cell for one calendar day that shows its short weekday name and sits at its ordinal
 * times the day column width.
 */
using System;
using System.Drawing;

namespace Gantt.Area {
	internal class DayOfWeek : Cell {
		public DayOfWeek(TimeScaleArea owner, DateTime day, int nOrdinal) : base(owner){
			mDay= day.Date;
			// System.DayOfWeek counts from Sunday as 0, so ShortDaysOfWeek is read with Sunday at
			// index 0.
			mDayOfWeekString= mOwner.Owner.ShortDaysOfWeek[(int)day.DayOfWeek].ToString();
			mOrdinal= nOrdinal;
			}	// DayOfWeek
		public DateTime Date { get { return mDay; } }
		public override string Text { get{return mDayOfWeekString; } }

		protected override Rectangle calcBounds() {
			return new Rectangle() { X= mOrdinal*mOwner.ColumnWidth(TimeScale.Day), Width= mOwner.ColumnWidth(TimeScale.Day) };
			}	// calcBounds

		private readonly DateTime mDay;
		private readonly string mDayOfWeekString;
		private readonly int mOrdinal;
		}   // DayOfWeek
	}   // Gantt.Area
