/*
 * UI tests that drive frmWorkMgmt on the shared test library the way a user would: through its
 * context menus, table cells, column dialog and drop handler. The application is started only once
 * by the lazy init, and each test runs its body through Ui.Run, pumping messages between actions.
 * Each project a test makes is reopened in a new window to check what was stored, then deleted.
 * Library.Errors must be empty at the end.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App;
using CADLib.AccessControl;
using CADLibControls;
using CADLibKernel;
using CADLibWorkMgmt;
using CADLibWorkMgmt.Facts;
using FLib;
using Gantt;
using LightweightDataAccess;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The main window on the test library: its handlers and dialogs.
	/// </summary>
	[Collection("WinForms")]
	public class WorkMgmtWindowTests
	{
		/// <summary>
		/// Lazy makes Program.Start run only once, however many test instances are constructed.
		/// </summary>
		static readonly Lazy<bool> init = new Lazy<bool>(() => { Ui.Run(App.Program.Start); return true; });
		/// <summary>
		/// Errors are cleared for each test, so the final check sees only that test's errors.
		/// </summary>
		public WorkMgmtWindowTests() { _ = init.Value; Library.Errors.Clear(); }

		static TestLibrary Library => TestLibrary.Shared;

		/// <summary>
		/// Without a caption, a project with a unique caption is created; otherwise the project
		/// with that caption is selected, and Single fails if it is missing or repeated.
		/// </summary>
		static frmWorkMgmt open(string project = null)
		{
			var window = new frmWorkMgmt(Library);
			window.Show();
			if (project == null)
				window.CreateProject("Window " + Guid.NewGuid());
			else
				window.SelectProject(window.Model.Projects.Single(p => p.Caption.Value == project));
			Ui.Pump();
			return window;
		}

		/// <summary>
		/// Each option is marked present only when its argument is given; the default value fills
		/// the unused slot.
		/// </summary>
		static GanttEventArgs at(int? row, DateTime? date = null) =>
			new GanttEventArgs(Option.Create(row ?? 0, row.HasValue), Option.Create(date ?? default(DateTime), date.HasValue), None<TimeScale>.Value, Point.Empty);

		static void click(ContextMenuStrip menu, string item)
		{
			menu.Show(Point.Empty);
			Ui.Pump();
			// Searches top-level items and one level of submenus, matching by text or by name; the
			// parent drop-down is opened first so the item can be clicked.
			var found = menu.Items.OfType<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>().Concat(new[] { i })).Single(i => i.Text == item || i.Name == item);
			(found.OwnerItem as ToolStripMenuItem)?.ShowDropDown();
			Ui.Pump();
			// A disabled item fails the test, with the item as the message.
			Assert.True(found.Enabled, item);
			found.PerformClick();
			menu.Close();
			Ui.Pump();
		}

		const BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		static DataGridView grid(frmWorkMgmt window, string name) => (DataGridView)typeof(GanttChart).GetField(name, all).GetValue(window.Chart);

		/// <summary>
		/// Types text into the table's cell and presses Enter, which moves to the row below (the new
		/// row below the last).
		/// </summary>
		static void type(frmWorkMgmt window, int row, string column, string text)
		{
			var table = grid(window, "tableGrid");
			table.Focus();
			// Rows are counted from the bottom: the last row is the new row and the view's rows
			// sit just above it. With 6 table rows and 3 view rows, row 0 is at index 6 - 3 - 1 +
			// 0 = 2.
			table.CurrentCell = table.Rows[table.Rows.Count - window.View.Rows.Count() - 1 + row].Cells[column];
			table.BeginEdit(true);
			table.EditingControl.Text = text;
			// Calls DataGridView's non-public key handler directly, so Enter commits the edit and
			// moves down as a real key press would.
			typeof(DataGridView).GetMethod("ProcessDialogKey", all).Invoke(table, new object[] { Keys.Enter });
			Ui.Pump(5);
		}

		static string rows(frmWorkMgmt window, string name) =>
			string.Join(" ", grid(window, name).Rows.Cast<DataGridViewRow>().Select(r => r.IsNewRow ? "new" : r.Tag?.ToString()));

		static string tree(WorkMgmtModel model) => string.Join(" ", model.Roots.SelectMany(root => NAlgorithms.TreeGraph.DepthFirst(root, w => w.Subitems, (w, level) =>
			w.Code + string.Concat(w.Predecessors.Select(l => "<" + l.Predecessor.Code)))));

		static T core<T>(Form f, string name) where T : Control => f.Controls.Find(name, true)[0].Controls.OfType<T>().Single();

		/// <summary>
		/// Runs the column menu's command on the column (custom column index, -1 none); a dialog it
		/// shows is filled with caption, system name and type (an index of the type list) and accepted.
		/// </summary>
		static void column(frmWorkMgmt window, int column, string command, string caption = null, string sysName = null, int type = 0)
		{
			Exception error = null;
			// The dialog is handled by a timer started before the click, which polls every 50 ms
			// for a visible column dialog and fills it in. An exception inside the tick is stored,
			// the dialog is hidden so the click can return, and the exception is rethrown after
			// the click.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				var d = Application.OpenForms.OfType<frmWorkMgmtColumn>().FirstOrDefault(f => f.Visible);
				if (d == null) return;
				timer.Stop();
				try
				{
					Ui.Pump(5);
					core<TextBox>(d, "workmgmtcustomattributecaption").Text = caption;
					core<TextBox>(d, "workmgmtcustomattributesysname").Text = sysName;
					var types = core<ComboBox>(d, "workmgmtcustomattributedatatype");
					if (types.Enabled) types.SelectedIndex = type;
					Ui.Pump(2);
					core<CymeVia.WinForms.ButtonBase>(d, "workmgmtcustomattributeaccept").PerformClick();
				}
				catch (Exception x) { error = x; d.Hide(); }
			};
			timer.Start();
			try
			{
				// -1 opens the menu with no column; otherwise it opens with the identity of that
				// custom column.
				click(window.MakeContextMenu(at(null), column < 0 ? null : window.View.CustomColumns[column].Identity), command);
				if (error != null) throw new Exception("In the dialog: " + error.Message, error);
			}
			finally { timer.Dispose(); }
		}

		static string columns(frmWorkMgmt window) =>
			string.Join(" ", window.View.CustomColumns.Select(c => c.Caption + "=" + c.GetValue(0)));

		[Fact]
		public void CustomColumnsAreMadeChangedMovedAndDeletedFromTheColumnMenuAndDialog()
		{
			Ui.Run(() =>
			{
				var window = open();
				var project = window.CurrentProject.Caption.Value.ToString();
				try
				{
					click(window.MakeContextMenu(at(null), null), "Добавить работу");
					// Type index 1 makes MASS an Integer column, as the check after reopening
					// shows; NOTE keeps index 0, Text.
					column(window, -1, "workmgmtaddattribute", "Масса", "MASS", 1);
					window.View.CustomColumns[0].SetValue(0, "5");
					column(window, -1, "workmgmtaddattribute", "Примечание", "NOTE");
					window.View.CustomColumns[1].SetValue(0, "n");
					// Editing column 1 changes its caption to "Заметка" and keeps the system name
					// NOTE.
					column(window, 1, "workmgmteditcolumn", "Заметка", "NOTE");
					Assert.Equal("Масса=5 Заметка=n", columns(window));
					column(window, 1, "workmgmtmovecolumnleft");
					Assert.Equal("Заметка=n Масса=5", columns(window));
					window.Close();

					// In the reopened window, the column order and the values come from the
					// library.
					window = open(project);
					Assert.Equal("Заметка=n Масса=5", columns(window));
					// The data types are listed in the moved order: NOTE first, then MASS.
					Assert.Equal(new[] { eCustomAttributeDataType.Text, eCustomAttributeDataType.Integer }, window.Model.CustomAttributes().Select(a => a.DataType).ToArray());
					column(window, 0, "workmgmtdeletecolumn");
					Assert.Equal("Масса=5", columns(window));
				}
				finally
				{
					window.DeleteProject();
					window.Close();
				}
			});
			Assert.Empty(Library.Errors);
		}

		[Fact]
		public void AProjectMadeInTheWindowKeepsItsWorksLinksObjectsAndCalendarWhenOpenedAgain()
		{
			var day = new DateTime(2095, 1, 1).AddDays(new Random().Next(2000));
			var objectName = "Object " + Guid.NewGuid();
			var idObject = Library.CreateObjectRecord(objectName, 0, 0, 0, 0, 0);
			try
			{
				Ui.Run(() =>
				{
					var window = open();
					var project = window.CurrentProject.Caption.Value.ToString();
					// Three works are added; row 2 is moved a level lower, so after renumbering
					// the codes it becomes 2.1 under work 2.
					for (int i = 0; i < 3; i++)
						click(window.MakeContextMenu(at(null), null), "Добавить работу");
					click(window.MakeContextMenu(at(2), null), "Уровень ниже");
					click(window.MakeContextMenu(at(0, day), null), "Пронумеровать коды");
					// Typing "1" into row 2's predecessors leaves a pending update, which the next
					// menu command on row 2 commits by moving the successors; afterwards both
					// grids list the same rows.
					type(window, 2, "Predecessors__SYSTEM", "1");
					Assert.True(window.View.PendingUpdate);
					click(window.MakeContextMenu(at(2), null), "Переместить последующие работы");
					Assert.Equal(rows(window, "ganttGrid"), rows(window, "tableGrid"));
					// The item's text ends with the clicked date formatted in Russian as day,
					// month name and year, so it is built the same way here.
					click(window.MakeContextMenu(at(0, day), null), "Выходной: " + day.ToString("d MMMM yyyy", new System.Globalization.CultureInfo("ru-RU")));
					var dropped = new ObjectDragInfo { Objects = window.Objects.Items.Cast<CLibObjectInfo>().Where(o => o.idObject == idObject).ToList() };
					// Dropping the object record on row 2 at the chosen day attaches the object to
					// that work.
					window.OnDrop(window.Chart, new DropEventArgs(2.ToOption(), day.ToOption(), Point.Empty, new DataObject(dropped)));
					Assert.Equal("1 2 2.1<1", tree(window.Model));
					window.RenameProject(project += " renamed");
					window.Close();

					var again = open(project);
					Assert.Equal("1 2 2.1<1", tree(again.Model));
					Assert.True(again.Model.WorkCalendar.IsHoliday(day));
					Assert.False(again.Model.WorkCalendar.IsHoliday(day.AddDays(1)));
					Assert.True(again.View.GetItem(2).PlannedPeriods.First().Start > again.View.GetItem(0).PlannedPeriods.First().End);
					Assert.Equal(objectName, ((Work)again.View.GetItem(2)).Objects[idObject].Name);
					click(again.MakeContextMenu(at(2), null), objectName);
					Assert.Empty(((Work)again.View.GetItem(2)).Objects);
					// The project reloads with the users; a user it names has gone: the error is the library's.
					var user = Global.AccessControlModel.Users.Single(u => u.Id == Library.CurrentUser);
					again.Model.UpdateResources(new[] { new ResourceAdded { Work = (Work)again.View.GetItem(2), Resource = user } }, new ResourceRemoved[0]);
					// With no users loaded, the view empties and the library logs one error; once
					// the users are loaded again, the rows and the resource return.
					Global.AccessControlModel.Reload(new User[0]);
					Ui.Pump();
					Assert.Empty(again.View.Rows);
					Assert.Single(Library.Errors);
					Library.Errors.Clear();
					Library.LoadUsers();
					Ui.Pump();
					Assert.Equal(user.Caption, ((Work)again.View.GetItem(2)).ItemResources.Single().Resource.Caption);
					// Deleting row 0 removes work 1 and the link to it, which leaves "2 2.1".
					click(again.MakeContextMenu(at(0, day), null), "Удалить работу");
					Assert.Equal("2 2.1", tree(again.Model));
					again.DeleteProject();
					// The deleted project no longer appears in the window's project list.
					Assert.Empty(again.Projects.Items.Cast<Project>().Where(p => p.Caption.Value == project));
					again.Close();
				});
				Assert.Empty(Library.Errors);
			}
			finally
			{
				"DELETE FROM WrkHoliday WHERE StartDate = ?".NonQuery(Library.CurrentDbContext.Command, -1, new object[] { "@d", day });
				"DELETE FROM Objects WHERE idObject = ?".NonQuery(Library.CurrentDbContext.Command, -1, new object[] { "@id", idObject });
			}
		}
	}
}
