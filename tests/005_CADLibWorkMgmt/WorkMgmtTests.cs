/*
 * In-memory tests of the work calendar, task links and the Gantt view's editable columns, using a
 * model whose storage accepts every call and saves nothing. Each test instance builds a new
 * project with works A, B, C and C's child D, each with equal planned and actual periods, plus a
 * WorkGanttView over it. Tests edit through the view's columns, then inspect the model's pending
 * modifications and the periods before and after a commit or cancel. WorkGanttChartTests reuses
 * that setup to check the pixel layout of a real GanttChart on a form.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using CADLibWorkMgmt;
using CADLibWorkMgmt.Facts;
using FLib;
using Gantt;
using Xunit;

namespace Tests
{
	public class WorkMgmtTests
	{
		// A storage that accepts every change and stores nothing.
		class AcceptingStorage : RealProxy
		{
			public AcceptingStorage() : base(typeof(IStorage)) { }
			/// <summary>
			/// Answers every call made through the proxied interface: bool methods get true, other
			/// value types their default value, and reference types and void get null.
			/// </summary>
			public override IMessage Invoke(IMessage msg)
			{
				var call = (IMethodCallMessage)msg;
				var type = ((MethodInfo)call.MethodBase).ReturnType;
				var result = type == typeof(bool) ? true : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
				return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
			}
		}

		static DateTime D(int day) => new DateTime(2024, 1, day); // 2024-01-01 is a Monday

		// Rows: 1 A (Jan 2-3), 2 B (Jan 10-11), 3 C with 4 D (Jan 2-4) under it; every day works.
		WorkMgmtModel model = new WorkMgmtModel((IStorage)new AcceptingStorage().GetTransparentProxy());
		/// <summary>
		/// Internal so that the chart test can take the view from a new instance of this class.
		/// </summary>
		internal WorkGanttView view;
		Work a, b, c, d;

		public WorkMgmtTests()
		{
			var project = Either.ToFirst<Project, IWorkItem>(new Project(new idProject(1), "P"));
			// Planned and actual periods get the same dates, so either view mode starts from the
			// same layout.
			Func<Either<Project, IWorkItem>, string, int, int, Work> insert = (parent, name, start, end) =>
			{
				var work = (Work)model.InsertWork(parent, None<IWorkItem>.Value, name, name);
				model.ChangePeriod(work.PlannedPeriods.First(), D(start), D(end));
				model.ChangePeriod(work.ActualPeriods.First(), D(start), D(end));
				return work;
			};
			a = insert(project, "A", 2, 3);
			b = insert(project, "B", 10, 11);
			c = insert(project, "C", 2, 4);
			d = insert(Either.ToSecond<Project, IWorkItem>(c), "D", 2, 4);
			view = new WorkGanttView(model, () => { }, () => false);
		}

		/// <summary>
		/// Built-in columns are looked up by their identity plus the "__SYSTEM" suffix.
		/// </summary>
		IDataColumn column(string identity) => view.Columns.Single(col => col.Identity == identity + "__SYSTEM");
		/// <summary>
		/// Returns null when the text is accepted, otherwise the error text. The row argument is
		/// 0-based while numbers inside the text are 1-based: on row 1 (B), "1" names A and "3"
		/// names C.
		/// </summary>
		string validate(int row, string links) => column("Predecessors").ValidateAndReturnErrorText(row.ToOption(), links).ValueOr(null);
		void link(IWorkItem pred, IWorkItem succ) => model.LinkUnlinkTasks(new[] { new TaskLink(pred, Endpoint.Finish, succ, Endpoint.Start, 0) }, new TaskUnlink[0]);
		/// <summary>
		/// Only the first period of the collection is compared.
		/// </summary>
		static Tuple<DateTime, DateTime> dates(IPeriodsCollection periods) => Tuple.Create(periods.First().Start, periods.First().End);

		[Fact]
		public void CalendarCountsWorkingDaysAroundWeekendsAndHolidays()
		{
			var cal = new WorkCalendar();
			cal.SetAllTimeWeekend(DayOfWeek.Saturday, true);
			cal.SetAllTimeWeekend(DayOfWeek.Sunday, true);
			cal.SetAllTimeYearlyHoliday(1, 1, true);
			// D(1) is a Monday, so D(6)-D(7) is the first weekend; the yearly holiday also covers
			// 1 January of another year.
			Assert.True(cal.IsHoliday(D(1)) && cal.IsHoliday(new DateTime(2030, 1, 1)));
			Assert.Equal(D(2), cal.NextWorkingDay(D(1)));
			// End(D(4), 3) counts D(4), D(5) and, past the weekend, D(8) as three working days;
			// Start counts back from D(8) to D(4).
			Assert.Equal(Tuple.Create(D(8), D(4)), Tuple.Create(cal.End(D(4), 3), cal.Start(D(8), 3)));
			// Working days are counted from the earlier date up to but not including the later
			// one: D(2)..D(5) gives 4, and swapping the arguments gives -4.
			Assert.Equal(Tuple.Create(4, -4), Tuple.Create(cal.WorkingDaysDiff(D(8), D(2), WorkCalendar.IsCurrentHoliday), cal.WorkingDaysDiff(D(2), D(8), WorkCalendar.IsCurrentHoliday)));
			// Two working days after Friday D(5) are D(8) and D(9), and starting on Saturday D(6)
			// also gives D(9); the custom predicate makes D(8) a holiday as well, which pushes the
			// result to D(10).
			Assert.Equal(D(9), cal.AddWorkingDays(D(5), 2));
			Assert.Equal(D(9), cal.AddWorkingDays(D(6), 2));
			Assert.Equal(D(10), cal.AddWorkingDays(D(6), 2, (day, holiday) => holiday || day == D(8)));
		}

		[Fact]
		public void CalendarRangesSplitWhenOneDayIsCancelled()
		{
			var cal = new WorkCalendar();
			// Fridays from D(15) onward: D(12) comes before that, D(19) after.
			cal.SetFutureWeekend(D(15), DayOfWeek.Friday, true);
			Assert.False(cal.IsHoliday(D(12)));
			Assert.True(cal.IsHoliday(D(19)));
			// Cancelling the single Friday D(26) keeps the Fridays after it, such as the next one
			// in February.
			cal.SetOneYearHoliday(D(26), false);
			Assert.False(cal.IsHoliday(D(26)));
			Assert.True(cal.IsHoliday(new DateTime(2024, 2, 2)));
			// A one-year holiday holds only in its own year, so the same day of the previous year
			// stays a working day.
			cal.SetOneYearHoliday(D(3), true);
			Assert.True(cal.IsHoliday(D(3)));
			Assert.False(cal.IsHoliday(new DateTime(2023, 1, 3)));
			// Mondays up to D(14): D(8) is included, D(15) is past the end.
			cal.SetPastWeekend(D(14), DayOfWeek.Monday, true);
			Assert.True(cal.IsHoliday(D(8)));
			Assert.False(cal.IsHoliday(D(15)));
		}

		[Fact]
		public void LinkLagsCountWorkingDaysBetweenTheLinkedEnds()
		{
			// Lag counts working days from the predecessor's endpoint to the successor's, where a
			// Finish endpoint is the day after the end date. A finishes on D(3), so Finish-Start
			// counts D(4)..D(9) = 6, Start-Start D(2)..D(9) = 8, Finish-Finish D(4)..D(11) = 8 and
			// Start-Finish D(2)..D(11) = 10.
			Assert.Equal(6, new TaskLink(a, Endpoint.Finish, b, Endpoint.Start, 0).Lag);
			Assert.Equal(8, new TaskLink(a, Endpoint.Start, b, Endpoint.Start, 0).Lag);
			Assert.Equal(8, new TaskLink(a, Endpoint.Finish, b, Endpoint.Finish, 0).Lag);
			Assert.Equal(10, new TaskLink(a, Endpoint.Start, b, Endpoint.Finish, 0).Lag);
			model.WorkCalendar.SetAllTimeWeekend(DayOfWeek.Saturday, true);
			model.WorkCalendar.SetAllTimeWeekend(DayOfWeek.Sunday, true);
			// With Saturdays and Sundays off, only D(4), D(5), D(8) and D(9) remain between A's
			// finish and B's start: 4.
			Assert.Equal(4, new TaskLink(a, Endpoint.Finish, b, Endpoint.Start, 0).Lag);
			// Requested lags that ask B to move by the same amount agree; others contradict.
			Assert.True(model.ValidateAddedPredecessors(new[] { new TaskLink(a, Endpoint.Finish, b, Endpoint.Start, 1), new TaskLink(c, Endpoint.Finish, b, Endpoint.Start, 0) }));
			Assert.False(model.ValidateAddedPredecessors(new[] { new TaskLink(a, Endpoint.Finish, b, Endpoint.Start, 2), new TaskLink(c, Endpoint.Finish, b, Endpoint.Start, 2) }));
		}

		[Fact]
		public void PredecessorTextIsParsedAndChecked()
		{
			// Spaces and lower-case type letters are accepted; the type and the +lag after a row
			// number are optional, and ";" separates the links.
			Assert.Null(validate(1, "1ОН+1;3"));
			Assert.Null(validate(1, " 1 нн + 8 ; 3 оо + 7 "));
			Assert.Null(validate(1, ""));
			Assert.Equal("Номер строки не может быть больше количества строк", validate(1, "9"));
			Assert.Equal("Неправильный тип связи", validate(1, "1ХН"));
			Assert.Equal("Неправильный формат связи", validate(1, "1ОН+2x"));
			Assert.Equal("Неправильный формат связи", validate(1, "x"));
			// "1" and "1НН" name the same predecessor row, which counts as a repeated link even
			// with a different type.
			Assert.Equal("Связь может указываться только один раз", validate(1, "1;1НН"));
			// Without weekends the current lags are 6 from A and 5 from C, so +2 asks B to move by
			// -4 and by -3 at once.
			Assert.Equal("Противоречивые запаздывания", validate(1, "1+2;3+2"));
			// Row 3 is D, and "3" names its parent C; row 2 is C, and "4" names its child D.
			Assert.Equal("Работа-предок не может быть предшественником", validate(3, "3"));
			Assert.Equal("Работа-потомок не может быть предшественником", validate(2, "4"));
			link(a, b);
			// Once A precedes B, B cannot precede A (row 0), and B cannot precede itself (row 1).
			Assert.Equal("Циклическая связь", validate(0, "2"));
			Assert.Equal("Циклическая связь", validate(1, "2"));
		}

		[Fact]
		public void AddedPredecessorsMoveTheSuccessorOnlyWhenCommitted()
		{
			view.Mode = WorkGanttView.EMode.Planned;
			// The cell only stages the change: B stays unlinked, and its moved period waits in
			// IndependentModification. Lags 6→1 from A and 5→0 from C both move B by -5, from
			// D(10)-D(11) to D(5)-D(6).
			column("Predecessors").SetValue(1, "1ОН+1;3");
			Assert.True(view.PendingUpdate);
			Assert.Empty(b.Predecessors);
			var future = model.IndependentModification.ChangedPeriods.Single();
			Assert.Same(b, future.Owner);
			Assert.Equal(Tuple.Create(D(5), D(6)), Tuple.Create(future.Start, future.End));
			view.CommitPeriodMove();
			Assert.False(view.PendingUpdate);
			Assert.Equal(Tuple.Create(D(5), D(6)), dates(b.PlannedPeriods));
			// After the commit, row 0 lists row 1 as its successor, and the cell reads back
			// without the type letters, as "1+1;3".
			Assert.Equal(1, view.GetSuccessorRows(0).Single().SuccRow);
			Assert.Equal("1+1;3", column("Predecessors").GetValue(1));
		}

		[Fact]
		public void MovingALinkedWorkOffersToMoveItsSuccessor()
		{
			link(a, b);
			view.Mode = WorkGanttView.EMode.Planned;
			// Moving A's start to D(4) proposes A at D(4)-D(5) and B shifted by two days to D(12)
			// to keep the lag; nothing changes until a commit.
			column("StartDate").SetValue(0, D(4));
			Assert.True(view.PendingUpdate);
			Assert.Equal(Tuple.Create(D(2), D(3)), dates(a.PlannedPeriods));
			Assert.Equal(new[] { D(4), D(12) }, model.IndependentModification.ChangedPeriods.Select(p => p.Start).OrderBy(s => s));
			Assert.True(model.DependentModification.CanApplyLagCorrection);
			// Lag correction keeps B in place and shortens the lag instead: from A's finish
			// endpoint D(6) to D(10) is 4.
			view.CommitLagCorrection();
			Assert.Equal(Tuple.Create(D(4), D(5)), dates(a.PlannedPeriods));
			Assert.Equal(Tuple.Create(D(10), D(11)), dates(b.PlannedPeriods));
			Assert.Equal(4, b.Predecessors.Single().Lag);
			column("StartDate").SetValue(0, D(6));
			// Cancelling discards the pending move, so A stays at D(4)-D(5).
			view.CancelPendingUpdate();
			Assert.Equal(Tuple.Create(D(4), D(5)), dates(a.PlannedPeriods));
			// With MoveTasks the change applies at once: A goes to D(6)-D(7), and B, keeping lag 4
			// from D(8), lands on D(12)-D(13).
			view.Correction = WorkGanttView.ECorrection.MoveTasks;
			column("StartDate").SetValue(0, D(6));
			Assert.Equal(Tuple.Create(D(12), D(13)), dates(b.PlannedPeriods));
		}

		[Fact]
		public void NewRestdayStretchesPeriodsThatCrossIt()
		{
			view.Mode = WorkGanttView.EMode.Planned;
			// Wednesdays D(3) and D(10) become rest days: A keeps its two working days by ending
			// on D(4), and B, which started on D(10), shifts to D(11)-D(12).
			view.RequestRestdayChange(None<DateTime>.Value, None<DateTime>.Value, new WeekendRestday(DayOfWeek.Wednesday), true);
			var modification = model.IndependentModification;
			Assert.Equal(new[] { D(3), D(10) }, modification.AddedRestdays(D(1), D(12)));
			Assert.True(modification.IsHoliday(D(10), false));
			Assert.Equal(Tuple.Create(D(2), D(4)), modification.ChangedPeriods.Where(p => p.Owner == a).Select(p => Tuple.Create(p.Start, p.End)).Single());
			Assert.Equal(Tuple.Create(D(11), D(12)), modification.ChangedPeriods.Where(p => p.Owner == b).Select(p => Tuple.Create(p.Start, p.End)).Single());
			// The commit writes the weekend into the calendar for later weeks too (D(17)), and the
			// modification then reports no added rest days.
			view.CommitPeriodMove();
			Assert.True(model.WorkCalendar.IsHoliday(D(17)));
			Assert.Equal(Tuple.Create(D(2), D(4)), dates(a.PlannedPeriods));
			Assert.Empty(modification.AddedRestdays(D(1), D(12)));
		}

		[Fact]
		public void DurationAndDateCellsKeepPeriodsInOrder()
		{
			// A negative duration counts back from the end (-3 gives D(9)-D(11), read back as 3),
			// a positive one from the start (5 gives D(9)-D(13)), and a new start keeps the length
			// (D(15)-D(19)).
			column("Duration").SetValue(1, "-3");
			Assert.Equal(Tuple.Create(D(9), D(11)), dates(b.ActualPeriods));
			Assert.Equal(3.0, column("Duration").GetValue(1));
			column("Duration").SetValue(1, "5");
			Assert.Equal(Tuple.Create(D(9), D(13)), dates(b.ActualPeriods));
			column("StartDate").SetValue(1, D(15));
			Assert.Equal(Tuple.Create(D(15), D(19)), dates(b.ActualPeriods));
			// An end before the start is rejected, and setting it anyway leaves the end at D(19).
			Assert.Equal("Дата окончания не может быть раньше даты начала", column("EndDate").ValidateAndReturnErrorText(1.ToOption(), D(14)).ValueOr(null));
			column("EndDate").SetValue(1, D(14));
			Assert.Equal(D(19), column("EndDate").GetValue(1));
			model.WorkCalendar.SetAllTimeWeekend(DayOfWeek.Sunday, true);
			view.Mode = WorkGanttView.EMode.Planned;
			// With Sundays off, Sunday D(14) is rejected in planned mode, and A's planned duration
			// reads 2.
			Assert.Equal("Период должен начинаться и заканчиваться в рабочий день", column("StartDate").ValidateAndReturnErrorText(1.ToOption(), D(14)).ValueOr(null));
			Assert.Equal(2.0, column("Duration").GetValue(0));
			view.Mode = WorkGanttView.EMode.Actual;
			// Deleting by the start date D(15) removes B's only actual period.
			view.DeletePeriods(1, new[] { D(15) });
			Assert.Empty(b.ActualPeriods);
		}

		[Fact]
		public void HolidayFromTheModelMovesPeriodsStartingOnIt()
		{
			// With no range, month 1 and day 10 give a yearly holiday that also holds in another
			// year; B, which started on that day, moves to D(11)-D(12), and A is untouched.
			model.SetHoliday(None<DateTime>.Value, None<DateTime>.Value, 1, 10);
			Assert.True(model.WorkCalendar.IsHoliday(new DateTime(2031, 1, 10)));
			Assert.Equal(Tuple.Create(D(11), D(12)), dates(b.PlannedPeriods));
			Assert.Equal(Tuple.Create(D(2), D(3)), dates(a.PlannedPeriods));
			// A holiday on D(3) stretches A, D and C, which all cross it, by one day.
			model.SetHoliday(None<DateTime>.Value, None<DateTime>.Value, 1, 3);
			Assert.Equal(Tuple.Create(D(2), D(4)), dates(a.PlannedPeriods));
			Assert.Equal(Tuple.Create(D(2), D(5)), dates(d.PlannedPeriods));
			Assert.Equal(Tuple.Create(D(2), D(5)), dates(c.PlannedPeriods));
		}
	}

	/// <summary>
	/// Tests in the same xUnit collection never run in parallel with each other.
	/// </summary>
	[Collection("WinForms")]
	public class WorkGanttChartTests
	{
		[Fact]
		public void ChartLaysOutTheWorksByTheViewsTimeScale()
		{
			Ui.Run(() =>
			{
				const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
				var view = new WorkMgmtTests().view;
				using (var form = new Form { Width = 1000, Height = 600 })
				{
					var chart = new GanttChart { Dock = DockStyle.Fill, Parent = form };
					form.Show();
					chart.View = view;
					// ganttGrid is a private field, read by reflection.
					var gantt = (DataGridView)typeof(GanttChart).GetField("ganttGrid", all).GetValue(chart);
					// Returns the tags of the scale header rows, the first column's width, and B's
					// bar left edge and width in pixels, after pumping so the chart can relayout.
					Func<int, string> layout = scales =>
					{
						Ui.Pump(20);
						var tag = gantt.Rows[scales + 1].Tag; // work B, Jan 10-11; the range starts on Jan 2
						var bar = ((IEnumerable)tag.GetType().GetProperty("Bars", all).GetValue(tag)).Cast<object>().Single();
						var bounds = (Rectangle)bar.GetType().GetField("rcBounds").GetValue(bar);
						return string.Join(",", gantt.Rows.Cast<DataGridViewRow>().Take(scales).Select(r => r.Tag)) + " " + gantt.Columns[0].Width + " " + bounds.X + "+" + bounds.Width;
					};
					Assert.Equal("Month,HalfMonth,Decade 60 17+2", layout(3));
					view.TimeScale = TimeScale.Day;
					// At day scale a day is 20 px: B starts 8 days after the range start (160) and
					// lasts 2 days (40); at 6-hour scale a day is 80 px, giving 640 and 160.
					Assert.Equal("Month,HalfMonth,Decade,Day 200 160+40", layout(4));
					view.TimeScale = TimeScale.Hour_6;
					Assert.Equal("Month,HalfMonth,Decade,Day,Hour_12,Hour_6 800 640+160", layout(6));
				}
			});
		}
	}
}
