/*
 * Shows a GanttChart in a form on the shared UI thread over a fixed three-row view, then inspects
 * its two inner grids through reflection. The tests cover built columns and rows, bar and link
 * geometry, painting, validated cell edits, collapsing a parent, and mapping a right click to a
 * row and a date. GanttTestView supplies the rows, periods and link, and GanttTestColumn serves
 * values and records the edits the chart pushes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FLib;
using Gantt;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Reads values through the Get delegate and, instead of storing edits, records each (row,
	/// value) pair in Pushed; an empty string fails validation with the text the edit test expects.
	/// </summary>
	class GanttTestColumn : IDataColumn
	{
		public string Identity { get; set; }
		public string Caption => Identity;
		public int MaximumWidth => 100;
		public Type DataType { get; set; }
		public int Alignment => -1;
		public Func<int, object> Get;
		public readonly List<Tuple<int, object>> Pushed = new List<Tuple<int, object>>();
		public object GetValue(int nRow) => Get(nRow);
		public void SetValue(int nRow, object value) => Pushed.Add(Tuple.Create(nRow, value));
		public void InvokeCellEditor(int nRow) { }
		public string FormatValue(object value) => value.ToString();
		public bool AllowEdit(int nRow) => true;
		public object AppendRow(int nRow) => null;
		public Option<string> ValidateAndReturnErrorText(Option<int> rowNumber, object value) => Equals(value, "") ? "empty name".ToOption() : None<string>.Value;
		public bool IsButtonColumn => false;
	}

	// Three rows (B is A's child), two periods each, one finish-to-start link A -> C.
	class GanttTestView : IGanttView
	{
		public static readonly DateTime Start = new DateTime(2024, 1, 1);
		static readonly string[] rows = { "A", "B", "C" };
		public readonly GanttTestColumn Name = new GanttTestColumn { Identity = "Name", DataType = typeof(string), Get = r => rows[r] };
		public readonly GanttTestColumn Begin = new GanttTestColumn { Identity = "Begin", DataType = typeof(DateTime), Get = r => Start.AddDays(r) };
		/// <summary>
		/// End is inclusive: period(10, 5) runs from Start plus 10 days to Start plus 14 days.
		/// </summary>
		static TimePeriod period(int from, int days) => new TimePeriod { Start = Start.AddDays(from), End = Start.AddDays(from + days - 1) };

		public IEnumerable<TimeScale> TimeScales => new[] { TimeScale.Year, TimeScale.Quarter, TimeScale.Month, TimeScale.Day };
		public IEnumerable<object> Rows => rows;
		public IEnumerable<IDataColumn> Columns => new IDataColumn[] { Name, Begin };
		public void GetLayout() { }
		public Tuple<DateTime, DateTime> DateRange => Tuple.Create(Start, Start.AddDays(59));
		public int GetLevel(int nRow) => nRow == 1 ? 1 : 0;
		public bool ContainsSubrows(object identity) => "A".Equals(identity);
		public DragDropEffects GetDropEffect(int nRow, IDataObject data) => DragDropEffects.None;
		/// <summary>
		/// Each row's periods start at ten times its index, so A starts on day 0, B on day 10 and C
		/// on day 20, each with a five-day period and a two-day period starting seven days later.
		/// </summary>
		public IEnumerable<TimePeriod> GetTimePeriods(object identity) { int i = Array.IndexOf(rows, identity) * 10; return new[] { period(i, 5), period(i + 7, 2) }; }
		public IEnumerable<SpecialDate> GetSpecialDates(DateTime start, DateTime end) => new SpecialDate[0];
		public Icon GetIcon(int nRow) => null;
		public void KeyDown(bool bGantt, KeyEventArgs e) { }
		public void DoAction(int nRow, int nColumn) { }
		public void SelectPeriod(Option<Tuple<int, DateTime>> rowAndDate) { }
		public Option<CellLocation> CurrentCell => None<CellLocation>.Value;
		public void RequestChangeCurrentCell(Option<CellLocation> newCurrentCell) { }
		public Option<object> CurrentRow => None<object>.Value;
		public void RequestChangeCurrentRow(Option<object> newCurrentRow) { }
		public IEnumerable<object> SelectedRows => new object[0];
		public void RequestSelectRows(IEnumerable<object> selected) { }
		public IDictionary<int, HashSet<TimePeriod>> SelectedPeriods { get; } = new Dictionary<int, HashSet<TimePeriod>>();
		public void DeletePeriods(int nRow, IEnumerable<DateTime> startDates) { }
		public IEnumerable<LinkRow> GetSuccessorRows(int nRow) => nRow == 0 ? new[] { new LinkRow { SuccRow = 2, PredEndpoint = LinkEndpoint.Finish, SuccEndpoint = LinkEndpoint.Start } } : new LinkRow[0];
		public object AppendRow(int nRow) => null;
		public bool RowExists(int nRow) => nRow >= 0 && nRow < rows.Length;
		public bool AllowEdit => true;
	}

	[Collection("WinForms")]
	public class GanttTests
	{
		const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		/// <summary>
		/// Reads a member by name, public or not: the field first, then a property of that name
		/// when no such field is found or the field holds null.
		/// </summary>
		static object member(object o, string name) => (object)o.GetType().GetField(name, All)?.GetValue(o) ?? o.GetType().GetProperty(name, All).GetValue(o);
		static int count(object o, string name) => ((ICollection)member(o, name)).Count;
		static int visibleRows(DataGridView g) => g.Rows.GetRowCount(DataGridViewElementStates.Visible);

		/// <summary>
		/// Everything runs inside Ui.Run so all control work stays on the STA thread. After View is
		/// set, messages are pumped 20 times before the test body gets the private tableGrid and
		/// ganttGrid.
		/// </summary>
		static void withChart(Action<GanttChart, GanttTestView, DataGridView, DataGridView> test)
		{
			Ui.Run(() =>
			{
				using (var form = new Form { Width = 1000, Height = 600 })
				{
					var chart = new GanttChart { Dock = DockStyle.Fill };
					form.Controls.Add(chart);
					form.Show();
					var view = new GanttTestView();
					chart.View = view;
					Ui.Pump(20);
					test(chart, view, (DataGridView)member(chart, "tableGrid"), (DataGridView)member(chart, "ganttGrid"));
				}
			});
		}

		[Fact]
		public void ViewBuildsColumnsHeaderRowsRowsBarsAndLinks()
		{
			withChart((chart, view, table, gantt) =>
			{
				Assert.Equal(new[] { "Вс", "Пн", "Вт", "Ср", "Чт", "Пт", "Сб" }, chart.ShortDaysOfWeek);
				Assert.Equal(new[] { "Name", "Begin" }, table.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
				Assert.IsType<CalendarColumn>(table.Columns[1]);
				// Grid rows 0 to 3 carry the four time scales as tags and rows 4 to 6 carry data
				// rows A, B and C, so data row n is grid row n + 4.
				Assert.Equal(new object[] { TimeScale.Year, TimeScale.Quarter, TimeScale.Month, TimeScale.Day, "A", "B", "C" },
					table.Rows.Cast<DataGridViewRow>().Take(7).Select(r => r.Tag is TimeScale ? r.Tag : member(r.Tag, "Identity")));
				Assert.True(table.Rows[3].Frozen && gantt.Rows[3].Frozen && !table.Rows[4].Frozen);
				Assert.Equal(table.RowCount, gantt.RowCount);
				Assert.Equal("B", table.Rows[5].Cells[0].Value);
				Assert.Equal("02.01.2024", table.Rows[5].Cells[1].FormattedValue);

				var bars = ((IEnumerable)member(gantt.Rows[5].Tag, "Bars")).Cast<object>().Select(b => (Rectangle)member(b, "rcBounds"));
				// The expected numbers fit 20 pixels per day from Start: B's periods start on days
				// 10 and 17 and last 5 and 2 days, giving X 200 with width 100 and X 340 with
				// width 40.
				Assert.Equal(new[] { Tuple.Create(200, 100), Tuple.Create(340, 40) }, bars.Select(r => Tuple.Create(r.X, r.Width)));
				// The A to C link leaves A's row with a corner, crosses B's row as a vertical
				// segment and ends in C's row with an arrow.
				Assert.Equal(1, count(gantt.Rows[4].Tag, "EndCornerSegments"));
				Assert.Equal(1, count(gantt.Rows[5].Tag, "VerticalLinkSegments"));
				Assert.Equal(1, count(gantt.Rows[6].Tag, "VerticalArrowSegments"));
			});
		}

		[Fact]
		public void EveryDataRowIsPainted()
		{
			withChart((chart, view, table, gantt) =>
			{
				using (var bmp = new Bitmap(table.Width, table.Height))
				{
					table.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
					var cell = table.GetCellDisplayRectangle(0, 6, false);
					// At least one pixel in C's name cell must be dark (R + G + B below 200),
					// which shows its text was drawn.
					Assert.Contains(Enumerable.Range(cell.Left, cell.Width).SelectMany(x => Enumerable.Range(cell.Top, cell.Height).Select(y => bmp.GetPixel(x, y))), c => c.R + c.G + c.B < 200);
				}
			});
		}

		[Fact]
		public void CellEditIsValidatedByTheColumnAndPushed()
		{
			withChart((chart, view, table, gantt) =>
			{
				table.CurrentCell = table.Rows[5].Cells[0];
				Assert.True(table.BeginEdit(true));
				table.EditingControl.Text = "";
				// The column rejects the empty name, so EndEdit fails, the row shows the column's
				// error text and nothing is pushed.
				Assert.False(table.EndEdit());
				Assert.Equal("empty name", table.Rows[5].ErrorText);
				Assert.Empty(view.Name.Pushed);

				table.EditingControl.Text = "Bee";
				Assert.True(table.EndEdit());
				// Grid row 5 is data row 1, so the accepted value is pushed for row 1 and the
				// row's error text is cleared.
				Assert.Equal(Tuple.Create(1, (object)"Bee"), view.Name.Pushed.Single());
				Assert.Equal("", table.Rows[5].ErrorText);
			});
		}

		[Fact]
		public void CollapseAndExpandChangeTheShownRowsInBothGrids()
		{
			withChart((chart, view, table, gantt) =>
			{
				int rows = visibleRows(table);
				// Collapsing A hides its only child B in both grids, leaving one row fewer;
				// expanding shows it again.
				chart.ExpandDataRow(0, false, false);
				Assert.Equal(rows - 1, visibleRows(table));
				Assert.Equal(rows - 1, visibleRows(gantt));
				Assert.False(table.Rows[5].Visible);
				chart.ExpandDataRow(0, true, false);
				Assert.Equal(rows, visibleRows(table));
				Assert.Equal(rows, visibleRows(gantt));
			});
		}

		[Fact]
		public void RightClickOnTheTimelineReportsRowAndDateUnderThePoint()
		{
			withChart((chart, view, table, gantt) =>
			{
				GanttEventArgs args = null;
				chart.ShowContextMenu += (s, e) => args = e;
				gantt.HorizontalScrollingOffset = 0;
				var cell = gantt.GetCellDisplayRectangle(0, 6, false);
				// With the scroll offset at 0, x = 45 falls within day 2, which spans pixels 40 to
				// 59 at 20 pixels per day, and grid row 6 is data row 2.
				var click = new MouseEventArgs(MouseButtons.Right, 1, cell.Left + 45, cell.Top + 2, 0);
				// OnMouseClick is protected, so it is invoked through reflection to raise the
				// click without real mouse input.
				typeof(Control).GetMethod("OnMouseClick", All).Invoke(gantt, new object[] { click });
				Assert.NotNull(args);
				Assert.Equal(2, args.Row.ValueOrError());
				Assert.Equal(GanttTestView.Start.AddDays(2), args.Date.ValueOrError());
			});
		}
	}
}
