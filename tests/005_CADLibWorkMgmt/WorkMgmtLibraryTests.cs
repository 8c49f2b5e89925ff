/*
 * Tests that work-management data written through WorkMgmtModel to the shared test library
 * database reads back unchanged in a second, newly built model. Each test creates its own project
 * with a random caption and a random far-future start date, and changes it through the model. It
 * then loads the project with NewModel and compares a text rendering of the work tree and calendar
 * queries. The finally blocks remove weekend rows by their start date and delete the project, so
 * cleanup runs even when an assertion fails.
 */
using System;
using System.Linq;
using CADLibControls;
using CADLibWorkMgmt;
using CADLibWorkMgmt.Facts;
using FLib;
using LightweightDataAccess;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Work management stored in the test library database.
	/// </summary>
	public class WorkMgmtLibraryTests
	{
		static TestLibrary Library => TestLibrary.Shared;

		/// <summary>
		/// Users are loaded before the model is built, and the project list is filled from storage
		/// so that a test can find its project by id.
		/// </summary>
		internal static WorkMgmtModel NewModel()
		{
			Library.LoadUsers();
			var model = new WorkMgmtModel(new WorkMgmtStorage(() => Library.Connection.ToOption(), null));
			model.Projects.Replace(model.Storage.LoadProjectList(model));
			return model;
		}

		static DateTime D(int day) => new DateTime(2031, 3, day); // 2031-03-03 is a Monday

		/// <summary>
		/// One token per work in depth-first order: level:code/name/planned start-end day/actual
		/// start day/links as predecessor code plus both endpoints/resource captions/first custom
		/// attribute value.
		/// </summary>
		static string tree(WorkMgmtModel model) => string.Join(" ", model.Roots.SelectMany(root => NAlgorithms.TreeGraph.DepthFirst(root, w => w.Subitems, (w, level) =>
			$"{level}:{w.Code}/{w.Name}/{w.PlannedPeriods.First().Start:dd}-{w.PlannedPeriods.First().End:dd}/{w.ActualPeriods.FirstOrDefault()?.Start:dd}" +
			$"/{string.Join(",", w.Predecessors.Select(l => l.Predecessor.Code + l.PredecessorEndpoint + l.SuccessorEndpoint))}" +
			$"/{string.Join(",", w.ItemResources.Select(r => r.Resource.Caption))}/{w.CustomAttributeValue(0)}")));

		[Fact]
		public void AProjectSavedInTheLibraryLoadsBackTheSame()
		{
			var model = NewModel();
			var caption = "Project " + Guid.NewGuid();
			var project = model.CreateProject(caption);
			// A random far-future start gives this run's weekend rows their own start date, which
			// the cleanup then uses to delete them.
			var start = new DateTime(2090, 1, 1).AddDays(new Random().Next(3000));
			try
			{
				var p = project.ToFirst<Project, IWorkItem>();
				var a = (Work)model.InsertWork(p, None<IWorkItem>.Value, "1", "A");
				var c = (Work)model.InsertWork(p, None<IWorkItem>.Value, "3", "C");
				// Passing C as the option places B before C, as the expected order A, B, C shows.
				var b = (Work)model.InsertWork(p, c.ToOption<IWorkItem>(), "2", "B");
				var d = (Work)model.InsertWork(c.ToSecond<Project, IWorkItem>(), None<IWorkItem>.Value, "3.1", "D");
				foreach (var w in new[] { a, b, c, d })
				{
					// Planned days depend on code length: codes "1", "2" and "3" give days 4-6 and
					// "3.1" gives 6-8. Actual starts follow the name's letter, from A on 10 to D
					// on 13, and all end on 14.
					model.ChangePeriod(w.PlannedPeriods.First(), D(3 + w.Code.Length), D(5 + w.Code.Length));
					model.ChangePeriod(w.ActualPeriods.First(), D(10 + w.Name[0] - 'A'), D(14));
				}
				model.LinkUnlinkTasks(new[] { new TaskLink(a, Endpoint.Finish, b, Endpoint.Start, 0) }, new TaskUnlink[0]);
				model.SetWeekend(start.ToOption(), None<DateTime>.Value, DayOfWeek.Saturday);
				var attr = model.AddCustomAttribute(project, "Cost", eCustomAttributeDataType.Text, "Стоимость");
				model.UpdateCustomValue(b, new idCustomAttribute(attr), 0, "100");
				var user = Global.AccessControlModel.Users.Single(u => u.Id == Library.CurrentUser);
				model.UpdateResources(new[] { new ResourceAdded { Work = d, Resource = user } }, new ResourceRemoved[0]);
				var expected = tree(model);
				// C's expected actual start is 13, the same as its child D, not the 12 set on C
				// itself.
				Assert.Equal($"0:1/A/04-06/10/// 0:2/B/04-06/11/1FinishStart//100 0:3/C/06-08/13/// 1:3.1/D/06-08/13//{user.Caption}/", expected);
				// Works and links imported in bulk are written straight to the library.
				Assert.True(model.CreateWork(project, out var e, 0, "E", 5, D(20), D(21), "5") & model.CreateWork(project, out var f, 0, "F", 6, D(24), D(25), "6"));
				Assert.True(model.CreateWrkDeapend(e, 1, f, 1));
				expected += " 0:5/E/20-21/20/// 0:6/F/24-25/24/5FinishFinish//";

				var other = NewModel();
				// A separate model reads the project back from the library, so every value
				// compared below has passed through storage.
				var loaded = other.Projects.Single(x => x.idProject.Value == project.idProject.Value);
				Assert.Equal(caption, loaded.Caption.Value.ToString());
				other.Load(loaded);
				Assert.Equal(expected, tree(other));
				Assert.Equal(new[] { "Стоимость" }, other.CustomAttributes().Select(x => x.Caption));
				// DayOfWeek counts Sunday as 0, so 6 - DayOfWeek reaches the Saturday of start's
				// week, on or after start and inside the open-ended weekend; -1 - DayOfWeek
				// reaches the Saturday before that week, before the weekend begins.
				Assert.True(other.WorkCalendar.IsHoliday(start.AddDays(6 - (int)start.DayOfWeek)));
				Assert.False(other.WorkCalendar.IsHoliday(start.AddDays(-1 - (int)start.DayOfWeek)));
			}
			finally
			{
				"DELETE FROM WrkWeekend WHERE StartDate = ?".NonQuery(Library.CurrentDbContext.Command, -1, new object[] { "@d", start });
				model.DeleteProject(project);
			}
		}

		[Fact]
		public void CancellingOneDayOfAnOpenEndedWeekendKeepsTheRestOfIt()
		{
			var model = NewModel();
			var project = model.CreateProject("Project " + Guid.NewGuid());
			var start = new DateTime(2090, 1, 1).AddDays(new Random().Next(3000));
			// 6 - DayOfWeek would be the first Saturday on or after start; 13 - DayOfWeek is one
			// week later.
			var day = start.AddDays(13 - (int)start.DayOfWeek); // the second Saturday from start
			try
			{
				model.SetWeekend(start.ToOption(), None<DateTime>.Value, DayOfWeek.Saturday);
				model.CancelOneTimeHoliday(day);

				var other = NewModel();
				other.Load(other.Projects.Single(x => x.idProject.Value == project.idProject.Value));
				// Only the cancelled Saturday turns into a working day; the Saturdays a week
				// before and a week after stay holidays.
				Assert.Equal(new[] { true, false, true }, new[] { day.AddDays(-7), day, day.AddDays(7) }.Select(d => other.WorkCalendar.IsHoliday(d)));
			}
			finally
			{
				"DELETE FROM WrkWeekend WHERE StartDate = ? OR StartDate = ?".NonQuery(Library.CurrentDbContext.Command, -1, new object[] { "@d", start, "@d2", day.AddDays(1) });
				model.DeleteProject(project);
			}
		}
	}
}
