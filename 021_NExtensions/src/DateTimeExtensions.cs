/*
 * Date helpers for truncating to seconds, listing days, picking the later or earlier date, and
 * formatting for compact names and SQL literals.
 */
using System;
using System.Collections.Generic;

namespace NExtensions
{
	public static class DateTimeExtensions
	{
		/// <summary>
		/// The remainder of ticks below one second is subtracted, so 12:00:05.750 becomes 12:00:05;
		/// Kind is kept.
		/// </summary>
		public static DateTime DropMilliseconds( this DateTime d ) { return new DateTime( d.Ticks - d.Ticks % TimeSpan.TicksPerSecond, d.Kind ); }

		public static IEnumerable<DateTime> Days( this DateTime start, DateTime end ) {
			// Both ends are included and the time of day is dropped; an end before start yields
			// nothing.
			for( var day = start.Date; day <= end.Date; day = day.AddDays( 1 ) ) yield return day;
		}
		/// <summary>
		/// These are infinite, so callers must limit them; AddDays throws once it passes the
		/// DateTime range.
		/// </summary>
		public static IEnumerable<DateTime> DaysForward( this DateTime start ) { for( var day = start; ; day = day.AddDays( 1 ) ) yield return day; }
		public static IEnumerable<DateTime> DaysBackward( this DateTime start ) { for( var day = start; ; day = day.AddDays( -1 ) ) yield return day; }

		public static DateTime Max( this DateTime a, DateTime b ) { return a > b ? a : b; }
		public static DateTime Min( this DateTime a, DateTime b ) { return a < b ? a : b; }

		/// <summary>
		/// Fourteen digits on the 24-hour clock, with no separators.
		/// </summary>
		public static string FormatSeparatorless( this DateTime d ) { return d.ToString( "yyyyMMddHHmmss" ); }
		// ISO 8601 reads the same under any server language (MS SQL) and in PostgreSQL.
		public static string FormatSQL( this DateTime d, bool withMilliseconds ) { return d.ToString( withMilliseconds ? "yyyy-MM-ddTHH:mm:ss.fff" : "yyyy-MM-ddTHH:mm:ss" ); }
	}
}
