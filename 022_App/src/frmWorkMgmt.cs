/*
 * The main window builds its controls, a WorkMgmtModel and its WorkGanttView in the constructor,
 * makes itself Current for the column commands, and then fills the project and object lists.
 * Choosing a project in the list hands it to the shared vmWorkProject view model, and
 * CurrentProject reads it back from there, so the list box and the chart's project stay in step. A
 * right-click on the chart goes through MakeContextMenu. It either returns the one column menu,
 * whose items get their state and actions from Works by name, or builds a new menu whose items
 * call the view and the model directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CADLibControls;
using CADLibKernel;
using CADLibWorkMgmt;
using CADLibWorkMgmt.Facts;
using CymeVia;
using FLib;
using Gantt;
using LightweightDataAccess;
using NExtensions;
using ViewModels;

namespace App
{
    /// <summary>
    /// The main window: the library's projects (made, renamed and deleted with the name box and
    /// the buttons), its objects (dragged onto a work to attach them) and the Gantt chart of the
    /// chosen project. The chart's commands are in its context menus: on a work or below the
    /// works, on a day of the chart or of its time scale, and on a column header.
    /// </summary>
    public partial class frmWorkMgmt : Form, IListener
    {
        public readonly CADLibrary Library;
        public readonly WorkMgmtModel Model;
        public readonly WorkGanttView View;
        public readonly GanttChart Chart = new GanttChart { Dock = DockStyle.Fill };
        public readonly ListBox Projects = new ListBox { Dock = DockStyle.Fill, FormattingEnabled = true, IntegralHeight = false };
        public readonly TextBox ProjectName = new TextBox { Dock = DockStyle.Top };
        public readonly ListBox Objects = new ListBox { Dock = DockStyle.Fill, FormattingEnabled = true, IntegralHeight = false, SelectionMode = SelectionMode.MultiExtended };
        /// <summary>
        /// The header menu is built once and returned again each time; addWork is kept as a field
        /// so it can be enabled anew before each showing.
        /// </summary>
        readonly ContextMenuStrip columnMenu = new ContextMenuStrip();
        readonly ToolStripMenuItem addWork = new ToolStripMenuItem("Добавить работу");

        public frmWorkMgmt(CADLibrary library)
        {
            // This is set first, because the column commands in Works act on Current; OnFormClosed
            // clears it only while it still points here.
            Current = this;
            Library = library;
            Text = "CADLib: " + library.Dbcp.Database;
            Size = new Size(1200, 700);
            library.LoadUsers();
            // The connection is asked for on each call, so the storage gets None once the library
            // is disconnected; this form is passed as the listener whose OnError goes to the
            // library.
            Model = new WorkMgmtModel(new WorkMgmtStorage(() => Library.IsConnected ? Library.Connection.ToOption() : None<DbConnectionInfo>.Value, this));
            View = new WorkGanttView(Model, () => { }, () => !IsDisposed);
            View.ResourceAssignmentEdit += (s, e) => EditResources(e);
            // The sender is cast to DataGridView and e.Location is used both to hit-test and to
            // place the menu, so the point is in the grid's own coordinates.
            Chart.ShowContextMenu += (s, e) => MakeContextMenu(e, columnAt((DataGridView)s, e.Location)).Show((Control)s, e.Location);
            Chart.Drop += OnDrop;

            // Only the shown text changes; the items stay Project objects, so SelectedItem can be
            // cast back in selectProject.
            Projects.Format += (s, e) => e.Value = ((Project)e.ListItem).Caption.Value.ToString();
            Projects.SelectedIndexChanged += (s, e) => selectProject();
            Objects.Format += (s, e) => e.Value = ((CLibObjectInfo)e.ListItem).Name;
            Objects.MouseMove += (s, e) =>
            {
                // The drag starts on any move with the left button down and something selected;
                // OnDrop reads the ObjectDragInfo back by its type, and Link is the only effect
                // offered.
                if (e.Button == MouseButtons.Left && Objects.SelectedItems.Count > 0)
                    Objects.DoDragDrop(new DataObject(new ObjectDragInfo { Objects = Objects.SelectedItems.Cast<CLibObjectInfo>().ToList() }), DragDropEffects.Link);
            };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            buttons.Controls.Add(button("Создать", () => CreateProject(ProjectName.Text)));
            buttons.Controls.Add(button("Переименовать", () => RenameProject(ProjectName.Text)));
            buttons.Controls.Add(button("Удалить", () => DeleteProject()));
            buttons.Controls.Add(button("Обновить", () => { Library.Refresh(); LoadObjects(); }));
            var objects = new Panel { Dock = DockStyle.Bottom, Height = 250 };
            objects.Controls.AddRange(new Control[] { Objects, new Label { Text = "Объекты библиотеки", Dock = DockStyle.Top } });
            var left = new Panel { Dock = DockStyle.Left, Width = 300 };
            // WinForms docks controls in reverse order of the collection. The label, added last,
            // goes on top, then the name box, then the buttons, with the objects panel at the
            // bottom, and the project list fills what is left.
            left.Controls.AddRange(new Control[] { Projects, objects, buttons, ProjectName, new Label { Text = "Проекты", Dock = DockStyle.Top } });
            // Reverse order again: the left panel docks first, the splitter sits against it, and
            // the chart fills the rest.
            Controls.AddRange(new Control[] { Chart, new Splitter { Dock = DockStyle.Left }, left });

            columnMenu.Items.AddRange(new ToolStripItem[] { addWork, new ToolStripSeparator() });
            // Rows.Count() as the index puts the new work after the last row.
            addWork.Click += (s, e) => View.InsertWork(View.Rows.Count());
            // These items get only a Name and a Text here; the Name ties each one to its member in
            // Works (workmgmtaddattribute to __ui__workmgmtaddattribute), which supplies enabled
            // state and action.
            columnMenu.Items.Add(new CymeVia.WinForms.AppToolStripMenuItem { Name = "workmgmtaddattribute", Text = "Добавить столбец..." });
            columnMenu.Items.Add(new CymeVia.WinForms.AppToolStripMenuItem { Name = "workmgmteditcolumn", Text = "Изменить столбец..." });
            // This item has no action of its own, only enabled state, so deleting takes a second
            // click on its sub-item.
            var delete = new CymeVia.WinForms.AppToolStripMenuItem { Name = "workmgmtdeletecolumnmenu", Text = "Удалить столбец" };
            delete.DropDownItems.Add(new CymeVia.WinForms.AppToolStripMenuItem { Name = "workmgmtdeletecolumn", Text = "Удалить столбец и его значения" });
            columnMenu.Items.Add(delete);
            columnMenu.Items.Add(new CymeVia.WinForms.AppToolStripMenuItem { Name = "workmgmtmovecolumnleft", Text = "Сдвинуть влево" });
            columnMenu.Items.Add(new CymeVia.WinForms.AppToolStripMenuItem { Name = "workmgmtmovecolumnright", Text = "Сдвинуть вправо" });

            Chart.View = View;
            // Loading comes after the handlers are attached, so a selection made while filling the
            // list reaches selectProject.
            LoadProjects();
            LoadObjects();
        }

        static Button button(string text, Action action)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += (s, e) => action();
            return b;
        }

        /// <summary>
        /// The storage's errors are the library's.
        /// </summary>
        public void OnError(Exception e) => Library.ReportError(e);

        /// <summary>
        /// The chosen project, or null.
        /// </summary>
        public Project CurrentProject => Main.GetViewModel<vmWorkProject>().CurrentProject.FirstOrError;

        public void LoadProjects()
        {
            // The model's project collection is replaced by the storage's list before the list box
            // is redrawn from it.
            Model.Projects.Replace(Model.Storage.LoadProjectList(Model));
            showProjects();
        }

        public void LoadObjects()
        {
            // Clearing first keeps the Refresh button from adding the objects a second time.
            Objects.Items.Clear();
            Objects.Items.AddRange(Library.GetObjectsList("SELECT " + CADLibraryBase.cstrObjectFields + " FROM Objects O ORDER BY O.Name").ToArray());
        }

        void showProjects()
        {
            // The chosen project is taken before the items are cleared, and it is restored only if
            // the model still holds it, as after a delete it is gone and nothing is selected.
            var current = CurrentProject;
            Projects.Items.Clear();
            Projects.Items.AddRange(Model.Projects.ToArray());
            Projects.SelectedItem = Model.Projects.Contains(current) ? current : null;
        }

        void selectProject()
        {
            var project = (Project)Projects.SelectedItem;
            // A null selection is passed on as well, so the view model loses its project; the name
            // box keeps its text then, ready for Create.
            Main.GetViewModel<vmWorkProject>().CurrentProject = project.ToFirst<Project, IWorkItem>();
            if (project != null)
                ProjectName.Text = project.Caption.Value;
        }

        /// <summary>
        /// Setting SelectedItem raises SelectedIndexChanged when the index changes, which runs
        /// selectProject.
        /// </summary>
        public void SelectProject(Project project) => Projects.SelectedItem = project;

        public void CreateProject(string caption)
        {
            var project = Model.CreateProject(caption.Trim());
            // The list is redrawn first, because SelectedItem can only pick an item already in the
            // list.
            showProjects();
            SelectProject(project);
        }

        public void RenameProject(string caption)
        {
            // The list is redrawn only when the model reports that the rename took.
            if (CurrentProject != null && Model.RenameProject(CurrentProject, caption.Trim()))
                showProjects();
        }

        public void DeleteProject()
        {
            // With no project chosen, nothing is asked. The model is called only after the user
            // agrees, and the list is redrawn only when the delete succeeds.
            if (CurrentProject != null && Library.Ask("Удалить проект '{0}' со всеми его работами?".With(CurrentProject.Caption.Value)) && Model.DeleteProject(CurrentProject))
                showProjects();
        }

        /// <summary>
        /// Objects dragged from the library's list onto a work are attached to it.
        /// </summary>
        public void OnDrop(object sender, DropEventArgs e)
        {
            // Drag data of any other type gives null here and is ignored, as is a drop on a
            // read-only view.
            var info = e.Data.GetData(typeof(ObjectDragInfo)) as ObjectDragInfo;
            if (info != null && View.AllowEdit)
                e.Row.Do(row => { if (View.RowExists(row)) View.AttachObjects(row, info.Objects); });
        }

        /// <summary>
        /// The users who do the work, picked from the library's users.
        /// </summary>
        public void EditResources(WorkGanttView.ResourceAssignmentEditEventArgs e)
        {
            // The dialog gets all users and the ids of those already on the work; using disposes
            // it once it is closed.
            using (var dialog = new frmWorkResources(Global.AccessControlModel.Users, e.Work.ItemResources.Select(r => r.Resource.Id)))
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    e.HasChanged = true;
                    // The new list holds every checked user, each tied to e.Work. On Cancel, e is
                    // left as it was.
                    e.ResourceAssignedNew = dialog.Checked.Select(user => new ResourceAssigned { Work = e.Work, Resource = user }).ToArray();
                }
        }

        static string columnAt(DataGridView grid, Point location)
        {
            var hit = grid.HitTest(location.X, location.Y);
            // HitTest gives -1 outside any column, such as on the row header. The null this
            // returns makes MenuColumnIndex -1, which disables the column commands.
            return hit.ColumnIndex >= 0 ? grid.Columns[hit.ColumnIndex].Name : null;
        }

        static readonly System.Globalization.CultureInfo ru = new System.Globalization.CultureInfo("ru-RU");
        /// <summary>
        /// Each position here is cast to the view's enum (0 is "Факт"), so the order must follow
        /// WorkGanttView.EMode; corrections follows ECorrection the same way, and scaleNames runs
        /// parallel to scales.
        /// </summary>
        static readonly string[] modes = { "Факт", "Факт и план", "План", "План и факт" };
        static readonly TimeScale[] scales = { TimeScale.Month, TimeScale.HalfMonth, TimeScale.Decade, TimeScale.Day };
        static readonly string[] scaleNames = { "Месяц", "Полмесяца", "Декада", "День" };
        static readonly string[] corrections = { "Перемещать последующие работы", "Менять запаздывания", "Не менять запаздывания", "Спрашивать" };

        /// <summary>
        /// The context menu of the chart: adding a work and the column commands on a column header
        /// or the new row (column is the identity of the column under the mouse); otherwise the work commands on a work (or
        /// adding one below the works), the rest-day commands on a day, the pending change's
        /// commit or cancel, the view's mode, time scale and correction, and the swap of the
        /// planned and actual periods.
        /// </summary>
        public ContextMenuStrip MakeContextMenu(GanttEventArgs e, string column)
        {
            var edit = View.AllowEdit;
            if (!e.Row.HasValue && !e.Date.HasValue)
            {
                // The column is stored for MenuColumnIndex, which the column items' enabled
                // functions in Works read when the menu is shown.
                menuColumn.Value = column;
                addWork.Enabled = edit && CurrentProject != null;
                return columnMenu;
            }
            // Every other menu is built anew, so its items reflect the state at the moment of the
            // click.
            var menu = new ContextMenuStrip();
            var items = menu.Items;
            Action<ToolStripItemCollection, string, bool, Action> add = (to, text, enabled, action) =>
                to.Add(new ToolStripMenuItem(text, null, (s, a) => action()) { Enabled = enabled });
            e.Row.Do(row =>
            {
                var work = (Work)View.GetItem(row);
                // The clicked work is requested as the current row, because the two level commands
                // act on the current item and not on row.
                View.RequestChangeCurrentRow(((object)work).ToOption());
                add(items, "Вставить работу", edit && View.CanInsertRow(row), () => View.InsertWork(row));
                add(items, "Удалить работу", edit, () => View.Delete(row));
                add(items, "Уровень выше", edit && Model.CanMoveItemUpLevel(work), View.MoveCurrentItemUpLevel);
                add(items, "Уровень ниже", edit && Model.CanMoveItemDownLevel(work), View.MoveCurrentItemDownLevel);
                if (work.Objects.Any())
                {
                    var detach = new ToolStripMenuItem("Открепить объект");
                    // Each detach item captures its own object o.
                    work.Objects.Values.ToList().Iter(o => add(detach.DropDownItems, o.Name, edit, () => Model.DetachObject(work, o.Id)));
                    add(detach.DropDownItems, "Все объекты", edit, () => Model.ClearObjects(work));
                    items.Add(detach);
                }
            }, () => add(items, "Добавить работу", edit && CurrentProject != null, () => View.InsertWork(View.Rows.Count())));
            add(items, "Пронумеровать коды", edit && View.Rows.Any(), UpdateCodes);
            e.Date.Do(date =>
            {
                // set is true on a working day, so every item below makes that day a rest day; on
                // a rest day the items make it a working day.
                var set = !Model.WorkCalendar.IsHoliday(date);
                items.Add(new ToolStripSeparator());
                Action<string, IRestday> restday = (text, day) => add(items, (set ? "Выходной: " : "Рабочий день: ") + text, edit,
                    () => View.RequestRestdayChange(None<DateTime>.Value, None<DateTime>.Value, day, set));
                // There are three scopes for the same day: its weekday every week, its day and
                // month every year, and that single date. A working Monday offers "Выходной: по
                // дням недели: понедельник".
                restday("по дням недели: " + date.ToString("dddd", ru), new WeekendRestday(date.DayOfWeek));
                restday("ежегодно: " + date.ToString("d MMMM", ru), new HolidayRestday(date.Month, date.Day));
                restday(date.ToString("d MMMM yyyy", ru), new OneTimeHolidayRestday(date));
            });
            // These items appear only while a change is pending. Moving the following works and
            // cancelling are always enabled; the two lag options are enabled as the dependent
            // modification allows.
            if (Model.IndependentModification.HasModifications)
            {
                items.Add(new ToolStripSeparator());
                add(items, "Переместить последующие работы", true, View.CommitPeriodMove);
                add(items, "Изменить запаздывания", Model.DependentModification.CanApplyLagCorrection, View.CommitLagCorrection);
                add(items, "Не перемещать и не менять запаздывания", Model.DependentModification.CanPreserveLags, View.CommitNoPeriodMoveNoLagCorrection);
                add(items, "Отменить изменение", true, View.CancelPendingUpdate);
            }
            items.Add(new ToolStripSeparator());
            Action<string, IEnumerable<string>, int, Action<int>> choice = (text, names, current, choose) =>
            {
                var sub = new ToolStripMenuItem(text);
                names.Select((name, i) => new ToolStripMenuItem(name, null, (s, a) => choose(i)) { Checked = i == current }).Iter(item => sub.DropDownItems.Add(item));
                items.Add(sub);
            };
            choice("Режим", modes, (int)View.Mode, i => View.Mode = (WorkGanttView.EMode)i);
            // IndexOf gives -1 when the view's scale is none of the four, and then no scale is
            // checked.
            choice("Масштаб", scaleNames, Array.IndexOf(scales, View.TimeScale), i => View.TimeScale = scales[i]);
            choice("Перенос сроков", corrections, (int)View.Correction, i => View.Correction = (WorkGanttView.ECorrection)i);
            items.Add(new ToolStripSeparator());
            add(items, "Факт = план", edit && CurrentProject != null, Model.ReplaceActualWithPlanned);
            add(items, "План = факт", edit && CurrentProject != null, Model.ReplacePlannedWithActual);
            return menu;
        }

        /// <summary>
        /// Codes 1, 1.1, 1.2, 2, ... by the works' places in the tree.
        /// </summary>
        public void UpdateCodes()
        {
            // n++ numbers the roots 1, 2, 3 in their order, and each stack starts with its root's
            // number.
            var n = 1;
            foreach (var root in Model.Roots.ToList())
                Model.UpdateCodes(root, new Stack<int>(new[] { n++ }));
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // A window opened later may already be Current, so Current is cleared only if it still
            // points to this one.
            if (Current == this)
                Current = null;
        }
    }
}
