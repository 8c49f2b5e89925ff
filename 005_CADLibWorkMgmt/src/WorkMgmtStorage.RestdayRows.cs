/*
 * Keeps rest-day rows in a given table, each keyed by field/value pairs and spanning StartDate to
 * EndDate, where a NULL bound leaves that side open. One helper adds a range; the other removes a
 * single date by deleting each matching range containing it and re-inserting the parts on either
 * side. Both run on the caller's transaction command and bind values to positional placeholders,
 * so parameter order must follow placeholder order.
 */
using FLib;
using LightweightDataAccess;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NExtensions;
using NData;
using System.Diagnostics.Contracts;
using System.Data.Common;
using CymeVia;
using CADLibKernel;
using CoSql;

namespace CADLibWorkMgmt
{
	public partial class WorkMgmtStorage : IStorage, IDisposable
	{
		private void removeOneTimeRestday(
			DbTransactionInfo txn, string strTable, DateTime date, 
			IEnumerable<string> fields, IEnumerable<object> values) {

			// The two date placeholders come first, so the two @Date entries must lead the
			// parameter list; NULL bounds count as open, so unbounded ranges also match.
			var strCond = "(StartDate IS NULL OR StartDate <= ?) AND (? <= EndDate OR EndDate IS NULL) AND ({0})"
				.With(
					fields.Select(field => "{0} = ?".With(field)).JoinWithAnd());

			var objValues = fields.ZipPairwise(values, f => "@" + f, v => v).ToList();

			var objParams =
				new object[] { "@Date", date, "@Date", date }
				.Concat(objValues).ToList();

			// Bounds are read before the delete because they are needed to rebuild what remains of
			// each range.
			var dates =
				"SELECT StartDate, EndDate FROM {0} WHERE {1}"
				.With(strTable, strCond)
				.ToDynamicEnumerable(new DMakeDbParamCommandInfo(txn.Command), row => new {
					StartDate = row.StartDate,
					EndDate = row.EndDate
				},
				objParams).ToList();

			"DELETE FROM {0} WHERE {1}"
			.With(strTable, strCond)
			.NonQuery(new DMakeDbParamCommandInfo(txn.Command), -1, objParams);

			Action<IEnumerable<object>> insert = vals =>
				"INSERT INTO {0} (StartDate, EndDate, {1}) VALUES (?, ?, {2})"
				.With(strTable, fields.JoinWithComma(true), "?".Inf().Take(fields.Count()).JoinWithComma(true))
				.NonQuery(new DMakeDbParamCommandInfo(txn.Command), -1, vals);

			// Example: range 1–10 with date 5 becomes 1–4 and 6–10, while range 5–5 leaves
			// nothing.
			dates
			.Where(p => p.StartDate == null || p.StartDate < date || date < p.EndDate || p.EndDate == null)
			.Iter(p => {
				if (p.StartDate == null || p.StartDate < date)
					insert(
						new object[] { "@StartDate", p.StartDate ?? (object)DBNull.Value, "@EndDate", date.AddDays(-1) }
						.Concat(objValues));

				if (p.EndDate == null || date < p.EndDate)
					insert(
						new object[] { "@StartDate", date.AddDays(1), "@EndDate", p.EndDate ?? (object)DBNull.Value }
						.Concat(objValues));
			});

		}

		/// <summary>
		/// An empty Option becomes DBNull, leaving that side open; values pair with fields by
		/// position.
		/// </summary>
		private void setRestday(
			DbTransactionInfo txn, string strTable, Option<DateTime> startDate, Option<DateTime> endDate, 
			IEnumerable<string> fields, IEnumerable<object> values) {
			
			"INSERT INTO {0} (StartDate, EndDate, {1}) VALUES (?, ?, {2})"
			.With(strTable, fields.JoinWithComma(true), "?".Inf().Take(fields.Count()).JoinWithComma(true))
			.NonQuery(new DMakeDbParamCommandInfo(txn.Command), -1,
				new[] { 
					"@StartDate", startDate.Select<object>(start => start, DBNull.Value),
					"@EndDate", endDate.Select<object>(end => end, DBNull.Value) }
					.Concat(
						fields
						.Select(v => "@" + v)
						.Zip(values, Tuple.Create)
						.UnzipPairwise()));
		}
	}
}
