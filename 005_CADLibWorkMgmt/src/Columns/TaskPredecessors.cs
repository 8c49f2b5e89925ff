/*
 * Shows and edits a work item's predecessor links as text in a grid column. The text is split on
 * semicolons and has its whitespace removed, and each part is matched by a regex into a Link
 * holding a row number, a dependency type, an optional lag sign and an optional lag.
 * ValidateAndReturnErrorText checks the parsed links against the rows and the work hierarchy.
 * SetValue parses the text again, and makeAddedRemovedLinks compares the links with the work's
 * current predecessors. The resulting TaskLink additions and TaskUnlink removals are sent to the
 * view in a single RequestLinkUnlinkTasks call. Row numbers are one-based in the text and
 * zero-based inside the class.
 */
using CADLibWorkMgmt.Facts;
using FLib;
using CymeVia;
using NAlgorithms;
using NExtensions;
using System;
using Gantt;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace CADLibWorkMgmt.Columns
{
	class TaskPredecessors : ViewColumn
	{
		/// <summary>
		/// Group 1 holds the predecessor row digits, group 2 the type letters (possibly empty),
		/// group 3 one optional non-word character taken as the sign, and group 4 the optional lag
		/// digits. The pattern is not anchored and only the first match is used, so any leftover
		/// text is caught later by the canonical-string check.
		/// </summary>
		static readonly Regex sLinkPattern
			= new Regex(@"(\d+)\s*(\p{L}*)\s*(\W?)\s*(\d+)?");

		/// <summary>
		/// Type codes are compared against the upper-cased input. In each code the first letter is
		/// the predecessor endpoint and the second is the successor endpoint, as EndpointFromString
		/// reads them.
		/// </summary>
		static readonly IList<string> sDependencyTypes
			= new[]
			{
				Common.Lang.Get("NN", "НН"),
				Common.Lang.Get("NO", "НО"),
				Common.Lang.Get("ON", "ОН"),
				Common.Lang.Get("OO", "ОО"),
			};

		/// <summary>
		/// nPos 0 reads the predecessor endpoint and nPos 1 reads the successor endpoint. An empty
		/// type string gives the default finish-to-start pair.
		/// </summary>
		static Endpoint EndpointFromString(string strEndpoints, int nPos)
		{
			if (nPos < 0 || nPos > 1) {
				throw new ArgumentException("nPos");
			}
			if (strEndpoints.Length > 2) {
				throw new ArgumentException("strEndpoints");
			}
			if (strEndpoints.Length == 0) {
				return nPos == 0 ? Endpoint.Finish : Endpoint.Start;
			}
			if (strEndpoints.Substring(nPos, 1).ToUpper() == Common.Lang.Get("N", "Н")) {
				return Endpoint.Start;
			}
			else if (strEndpoints.Substring(nPos, 1).ToUpper() == Common.Lang.Get("O", "О")) {
				return Endpoint.Finish;
			}
			else {
				throw new ArgumentException("strEndpoints");
			}
		}

		/// <summary>
		/// One semicolon-separated entry after parsing. RowNumber is zero-based and has no value
		/// when the row does not exist. Original keeps the whitespace-free text so validation can
		/// compare it with CanonicalString.
		/// </summary>
		class Link
		{
			public string Original;
			public Option<int> RowNumber;
			public string DependencyType;
			public Option<string> LagSign;
			public Option<int> Lag;

			/// <summary>
			/// Rebuilds the entry text from its parts, using the one-based row. Example: the text
			/// "3+2" gives RowNumber 2, type "", sign "+" and lag 2, which rebuilds to "3+2". The
			/// flag only decides how a missing sign is written.
			/// </summary>
			public string CanonicalString(bool bIncludePositiveLagSign)
			{
				return (RowNumber.ValueOrError() + 1)
					 + DependencyType
					 + LagSign.ValueOr(bIncludePositiveLagSign ? "+" : "")
					 + Lag.Select(nLag => nLag.ToString(), string.Empty);
			}

			/// <summary>
			/// Lag holds only the magnitude, and the sign is checked separately. Example: an
			/// existing lag of 2 with the text "3-2" keeps the magnitude 2, but the sign "-" is
			/// neither "+" nor empty, so the link counts as changed. With an existing lag of -2,
			/// the text "3+2" differs because 2 != -2.
			/// </summary>
			public bool DiffersFrom(TaskLink taskLink)
			{
				int nRequestedLag = taskLink.RequestedLag;
				return taskLink.PredecessorEndpoint != EndpointFromString(DependencyType, 0)
					|| taskLink.SuccessorEndpoint != EndpointFromString(DependencyType, 1)
					|| (
						Lag.ValueOr(0) != nRequestedLag
						? true
						: nRequestedLag < 0
						? LagSign.ValueOr("") != "-"
						: nRequestedLag > 0
						? LagSign.ValueOr("") != "+" && LagSign.ValueOr("") != ""
						: false
					);
			}
		}

		public TaskPredecessors(WorkGanttView view)
			:base(view, "Predecessors__SYSTEM", typeof (string), 150)
		{
		}

		public override string Caption
		{
			get { return Common.Lang.Get("PREDSHESTVENNIKI", "Предшественники"); }
		}

		public override bool AllowEdit(int nRow)
		{
			// Editability is decided by the row's item for the Predecessors field.
			return getEditableItem(nRow).AllowEdit(EditableFields.Predecessors);
		}

		public override object GetValue(int nRow)
		{
			return mView.GetItemView(nRow).TaskPredecessors;
			// здесь не стоит использовать getEditableItem потому, что вложенные работы не могут 
			// иметь предецессоры, но через выделение вложенных работ и работ верхнего уровня можно
			// добавить некоторые связи так, что часть связей будет показана вложенным работам,
			// а другие только работам верхнего уровня
		}

		/// <summary>
		/// Parsed links are matched with existing predecessors by predecessor item only. A changed
		/// link is returned in both lists: its old TaskLink is unlinked and a new one is added.
		/// Links that match exactly appear in neither list. Every RowNumber must have a value.
		/// </summary>
		private Tuple<List<TaskLink>, List<TaskUnlink>> makeAddedRemovedLinks(IWorkItem work, IEnumerable<Link> links)
		{
			// This query is lazy, so getEditableItem runs again each time it is enumerated by the
			// queries below.
			var resolvedLinks
				= from link in links
				  select new { Link = link, Predecessor = getEditableItem(link.RowNumber.ValueOrError()) };
			var updatedLinks
				= resolvedLinks
				. Where(link => work.Predecessors.Any(pred => pred.Predecessor == link.Predecessor && link.Link.DiffersFrom(pred)))
				. ToList();
			var replacedLinks
				= (
					from pred in work.Predecessors
					where updatedLinks.Any(link => pred.Predecessor == link.Predecessor)
					select pred
				)
				.ToList();
			var addedLinks
				= resolvedLinks
				. Where(link => !work.Predecessors.Any(pred => pred.Predecessor == link.Predecessor));
			var removedLinks
				= from pred in work.Predecessors
				  where !resolvedLinks.Any(link => pred.Predecessor == link.Predecessor)
				  select pred;

			// The signed lag is built from the magnitude and the sign, for example lag 2 with "-"
			// gives -2. A missing lag gives 0.
			return Tuple.Create(
				addedLinks
					.Concat(updatedLinks)
					.ToList()
					.Select(add => new TaskLink(add.Predecessor, EndpointFromString(add.Link.DependencyType, 0),
						work, EndpointFromString(add.Link.DependencyType, 1), add.Link.Lag.ValueOr(0) * (add.Link.LagSign.ValueOr("") == "-" ? -1 : 1)
					))
					.ToList(),
				removedLinks
					.Concat(replacedLinks)
					.ToList()
					.Select(rem => new TaskUnlink(rem))
					.ToList()
			);
		}

		public override void SetValue(int nRow, object value)
		{
			// The row is assumed to hold a Work.
			var work = (Work) getEditableItem(nRow);

			// A null value removes all existing predecessors.
			if (value == null) {
				mView.RequestLinkUnlinkTasks(
					Empty<TaskLink>.Seq,
					work.Predecessors.Select(pred => new TaskUnlink(pred))
				);
				return;
			}

			// The text is expected to have passed validation already. Entries with no regex match
			// are dropped without error.
			var links = parseLinks(value.ToString());
			var addedRemovedLinks = makeAddedRemovedLinks(work, links);

			mView.RequestLinkUnlinkTasks(addedRemovedLinks.Item1, addedRemovedLinks.Item2);
		}

		/// <summary>
		/// Whitespace is removed before matching, so "3 + 2" becomes "3+2". Empty entries from
		/// extra semicolons match nothing and are dropped. Row numbers are made zero-based and kept
		/// only if mView.RowExists accepts them.
		/// </summary>
		IList<Link> parseLinks(string strLinks)
		{
			return strLinks
				.ToString()
				.Split(';')
				.Select(strLink => strLink.Remove(char.IsWhiteSpace))
				.ToList()
				.Select(strLink => new { Original = strLink, Match = sLinkPattern.Matches(strLink).ToOption(m => m.Count != 0, m => m[0]) })
				.Where(m => m.Match.HasValue)
				.Select(m => new { m.Original, Match = m.Match.ValueOrError() })
				.Select(m => new Link
					{
						Original = m.Original,
						RowNumber = (int.Parse(m.Match.Groups[1].Value) - 1).ToOption(mView.RowExists),
						DependencyType = m.Match.Groups[2].Value,
						LagSign = m.Match.Groups[3].Value.ToOption(sign => new[] { "", "+", "-" }.Contains(sign), sign => sign),
						Lag = m.Match.Groups[4].Value.ToOption(lag => lag != "", lag => int.Parse(lag)),
					}
				)
				.ToList();
		}

		/// <summary>
		/// Checks run in order: unknown rows, unknown type, empty or non-canonical text,
		/// duplicates, non-work predecessors, cycles, then row-specific checks. The first failing
		/// check returns its message, and None means the text is accepted.
		/// </summary>
		public override FLib.Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value)
		{
			if (value == null || string.IsNullOrWhiteSpace(value.ToString())) {
				return None<string>.Value;
			}

			var links = parseLinks(value.ToString());

			if (links.Any(link => !link.RowNumber.HasValue)) {
				return Common.Lang.Get("NOMER", "Номер строки не может быть больше количества строк").ToOption();
			}

			if (links.Any(link => link.DependencyType != "" && !sDependencyTypes.Contains(link.DependencyType.ToUpper()))) {
				return Common.Lang.Get("NEPRAVILNYI", "Неправильный тип связи").ToOption();
			}

			// Example: "3+2x" matches as "3+2", which is not equal to the original, so it is
			// rejected. Text with no digits yields no links and also fails here.
			if (
				links.Count() == 0
				||
				links.Any(link => link.Original != link.CanonicalString(false) && link.Original != link.CanonicalString(true))
			)
			{
				return Common.Lang.Get("NEPRAVILNYI_FORMAT", "Неправильный формат связи").ToOption();
			}

			{
				var predecessors = links.Select(link => getEditableItem(link.RowNumber.ValueOrError()));
				var groups       = predecessors.GroupBy(item => item);
				// An item can be a predecessor only if its operations include HaveSuccessors.
				var operational  = predecessors.Where(item => (item.Operations & EWorkItemOperations.HaveSuccessors) != 0);

				if (groups.Any(u => u.Count() > 1)) {
					return Common.Lang.Get("SVYAZ", "Связь может указываться только один раз").ToOption();
				}

				if (predecessors.Count() != operational.Count()) {
					return Common.Lang.Get("SVYAZI", "Связи могут существовать только между работами").ToOption();
				}

				// The cycle check runs only when the edited row is known.
				if (
					rowNumber.SelectOrFalse(nRow =>
						predecessors.Any(p => ((Work) getEditableItem(nRow)).IsCyclicDependency(p))
					)
				) {
					return Common.Lang.Get("CIKLICHESKAYA", "Циклическая связь").ToOption();
				}

				if (rowNumber.HasValue)
				{
					var work = getEditableItem(rowNumber.ValueOrError());
					var addedRemovedLinks = makeAddedRemovedLinks(work, links);
					if (!mView.Model.ValidateAddedPredecessors(addedRemovedLinks.Item1)) {
						return Common.Lang.Get("CONTRADICTORY_LAGS", "Противоречивые запаздывания").ToOption();
					}
					// Walks up through Parent to collect the ancestors of the edited work.
					if (work.GetReversedPath2(w => w.Parent.FirstOrDefault()).ToArray().Intersect(predecessors).Any()) {
						return Common.Lang.Get("RABOTAPREDOK", "Работа-предок не может быть предшественником").ToOption();
					}
					if (work.Descendants(subitems => subitems.Subitems).Select(w => w.Item1).Intersect(predecessors).Any()) {
						return Common.Lang.Get("RABOTAPOTOMOK", "Работа-потомок не может быть предшественником").ToOption();
					}
					return None<string>.Value;
				}
			}

			return None<string>.Value;
		}
	}
}
